/*
 * Runs a scheduled warmup of one SharePoint web application, using settings stored as JSON in the
 * job's property bag. Execute finds the matching web application, warms each of its alternate URLs
 * in turn, collects the errors, and, if enabled, writes a summary to the event log. Any exception
 * is caught and logged, which ends the run.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Diagnostics;
using WarmupSharePoint;
using WarmupSharePoint.Helper;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using WarmupSharePoint.Server.Helpers;

namespace ALREVIO.Warmup.TimerJob
{
    [Guid("28E0F85D-8803-48B6-9798-A1BDA4B40AA1")]
    public class WarmupJob : SPJobDefinition
    {
        internal static string JobTitle = LocalizationHelper.GetString("TimerJob_Name");
        /// <summary>
        /// Key in Properties under which Execute reads the serialized Setting on every run.
        /// </summary>
        internal static string PropertyName = "ALREVIO.Warmup.WebApplication.Settings";

        public override string Description
        {
            get { return LocalizationHelper.GetString("TimerJob_Description"); }
        }

        public WarmupJob() { }

        public WarmupJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            Title = jobName;
        }

        public WarmupJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            Title = jobName;
        }

        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                base.Execute(targetInstanceId);

                var setting = JsonHelper.JsonDeserialize<Setting>(Convert.ToString(Properties[PropertyName]));

                SPWebService contentService = SPFarm.Local.Services.GetValue<SPWebService>("");
                // Only web applications whose Id equals the stored WebApplicationId are warmed;
                // with no match the loop body never runs.
                var webApplications = contentService.WebApplications.Where(wa => wa.Id == setting.WebApplicationId);
                foreach (var webApp in webApplications)
                {
                    var iisUrls = webApp.GetAlternatUrlForWebApplication();

                    var sbErrors = new StringBuilder();
                    int count = 0;
                    EventHandler<ProgressChangeEventArgs> progressHandler = null;
                    for (int index = 0; index < iisUrls.Length; index++)
                    {
                        string url = iisUrls[index];
                        // The same Setting object is reused and retargeted to each URL before a
                        // new Warmup is built from it.
                        setting.WebApplicationUrl = url;
                        var warmup = new WarmupSharePoint.Warmup(setting);
                        if (progressHandler == null)
                        {
                            // Built once and attached to every Warmup; the lambda reads the shared
                            // loop variable, so it always sees the current index.
                            progressHandler = (sender, args) =>
                            {
                                // With 2 URLs, index 1 and Progress at half of Overall, (0.5 + 1)
                                // / 3 gives 50; the divisor uses Length + 1, so the value stays
                                // below 100.
                                double overallProgress = ((double)args.Progress + index * args.Overall) / ((iisUrls.Length + 1) * args.Overall);
                                UpdateProgress((int)(overallProgress * 100));
                            };
                        }
                        warmup.ProgressChanged += progressHandler;
                        warmup.ReadAllSites();
                        sbErrors.Append(warmup.WarmupErrors);
                        // Overwritten on each pass, so the log reports the web count of the last
                        // URL.
                        count = warmup.WarmupWebsCount;
                    }
                    if (setting.EventLog)
                    {
                        var errors = sbErrors.ToString();
                        // WarmupWebsCount and WebApplicationUrl here both hold the values from the
                        // last URL in the loop.
                        var info = string.Format("Warmup results for '{0}'. Read {1} webs.", setting.WebApplicationUrl,
                                                 count);
                        if (string.IsNullOrEmpty(errors))
                        {
                            Eventlog.Write(info, EventLogEntryType.Information, 0);
                        }
                        else
                        {
                            Eventlog.Write(
                                string.Format("{0} Errors:{1}{2}", info, Environment.NewLine, errors),
                                EventLogEntryType.Error, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Eventlog.Write(ex.ToString(), EventLogEntryType.Error, 1);
            }

        }
    }
}
