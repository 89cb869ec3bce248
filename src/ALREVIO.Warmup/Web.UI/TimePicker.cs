/*
 * A text box that holds a time of day and renders as a client-side time picker. In pre-render,
 * each instance fills unparsable Text from its web application's IIS recycle time. It then appends
 * its own init call to a script kept in HttpContext.Items and increments a shared counter there.
 * Only the instance whose count reaches ControlCount registers the script files and one loader
 * that runs every collected init call. ControlCount and WebApplicationId must therefore be set
 * before pre-render.
 */
using System;
using System.Web.UI.WebControls;
using System.DirectoryServices;
using System.Web;
using System.Text;
using System.Globalization;
using System.Web.UI;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Linq;
using ALREVIO.Warmup.Helper;

namespace ALREVIO.Warmup.Web.UI
{
  public class TimePicker : TextBox
  {
    /// <summary>
    /// Keys into HttpContext.Items shared by every picker in the same request: one holds the joined
    /// init scripts, the other the number of pickers seen so far.
    /// </summary>
    private const string CacheKeyStartScript = "ALREVIO.Warmup.Web.UI.TimePickerStartScript";
    private const string CacheKeyAlreadyAdded = "ALREVIO.Warmup.Web.UI.TimePicker.AlreadyAdded";

    /// <summary>
    /// Number of pickers on the page. The picker whose count reaches this value emits the single
    /// loader script, so a value of 0 or 1 makes the first picker do it.
    /// </summary>
    public int ControlCount { get; set; }

    public Guid WebApplicationId { get; set; }

    public TimePicker()
    {
      this.CssClass = "timePicker";
    }

    protected override void CreateChildControls()
    {
      base.CreateChildControls();
    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);

      // Value is MinValue when Text does not parse, so an empty or bad entry is replaced by the
      // IIS recycle time.
      if (this.Value == DateTime.MinValue)
        this.Text = this.GetRecycleTimeFromIIS().ToString(CultureInfo.InvariantCulture);

      string startupScript = string.Format("      $rhWarmup.$('#{0}').rhWarmupTimePicker({{'hour':{1},'minute':{2},'startjobtext':'{3}','startedjobtext':'{4}'}});\r\n", this.ClientID, this.Value.Hour, this.Value.Minute, LocalizationHelper.GetString("ApplicationPage_Javascript_StartJob"), LocalizationHelper.GetString("ApplicationPage_Javascript_StartedJob"));


      // Nachladen des Scripts aus dem HttpContext.Items für den Startup
      string scriptCache = this.Context.Items[CacheKeyStartScript] as string ?? string.Empty;
      scriptCache += startupScript;
      this.Context.UpdateOrInsertCache(CacheKeyStartScript, scriptCache);

      // Zählen wie viele man schon bei der Seite hinzugefügt hat.
      int alreadyAdded = this.Context.GetFromCache<int>(CacheKeyAlreadyAdded);
      alreadyAdded++;

      // With ControlCount 3, the first and second pickers store 1 and 2. The third reaches 3 and
      // registers the loader holding all three init calls.
      if (alreadyAdded < this.ControlCount)
      {
        this.Context.UpdateOrInsertCache(CacheKeyAlreadyAdded, alreadyAdded.ToString(CultureInfo.InvariantCulture));
      }
      else
      {
        this.AddJavaScript("jquery-1.9.1.js", "rhWarmupJquery.js", null);
        this.AddJavaScript("RHWarmup.js", "rhWarmup.js", "rhWarmupJquery.js");

        // The loader loads the jQuery file through Script On Demand, then rhWarmup.js. On document
        // ready it runs every init call gathered in scriptCache.
        StringBuilder loader = new StringBuilder(Environment.NewLine);
        loader.Append("EnsureScriptFunc('rhWarmupJquery.js');\r\n");
        loader.Append("ExecuteOrDelayUntilScriptLoaded(\r\n");
        loader.Append("  function() {\r\n");
        loader.Append("    EnsureScriptFunc('rhWarmup.js');\r\n");
        loader.Append("    ExecuteOrDelayUntilScriptLoaded(\r\n");
        loader.Append("      function() {\r\n");
        loader.Append("        $rhWarmup.$(document).ready(function() {\r\n");
        loader.Append(scriptCache);
        loader.Append("        });\r\n");
        loader.Append("      }\r\n");
        loader.Append("    ,\"rhWarmup.js\")\r\n");
        loader.Append("  }\r\n");
        loader.Append(",\"rhWarmupJquery.js\")\r\n");

        ScriptManager.RegisterStartupScript(this.Page, typeof(TimePicker), "ALREVIO.TimePicker", loader.ToString(), true);
      }
    }

    public DateTime Value
    {
      get
      {
        DateTime thatTime;
        if (DateTime.TryParse(this.Text, new DateTimeFormatInfo(), DateTimeStyles.None, out thatTime))
          return thatTime;
        else
          return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Reads the app pool's PeriodicRestartSchedule from IIS, so "19:43" gives today at 19:44. Any
    /// failure gives today at 03:00, including no web application or several matching the id.
    /// </summary>
    private DateTime GetRecycleTimeFromIIS()
    {


      // This check sits outside the try, so a missing id propagates out of OnPreRender instead of
      // falling back.
      if (this.WebApplicationId == Guid.Empty)
        throw new InvalidOperationException("The WebApplicationID must not be null.");

      try
      {
        var webService = SPFarm.Local.Services.GetValue<SPWebService>("");
        SPWebApplication webApp = webService.WebApplications.Single(w => w.Id == this.WebApplicationId);
        SPApplicationPool appPool = webApp.ApplicationPool;

        string entPath = "IIS://localhost/W3SVC/AppPools/" + appPool.Name;
        using (DirectoryEntry appPoolEntry = new DirectoryEntry(entPath))
        {
          PropertyValueCollection periodicRestartSchedules = appPoolEntry.Properties["PeriodicRestartSchedule"];
          string periodicRestartSchedule = (string)periodicRestartSchedules.Value; // "19:43"
          string[] restartParts = periodicRestartSchedule.Split(new Char[] { ':' }); // [0] => Hour   [1] => Minute
          DateTime timeForJob = DateTime.Today.AddHours(int.Parse(restartParts[0]));
          timeForJob = timeForJob.AddMinutes(int.Parse(restartParts[1]));
          timeForJob = timeForJob.AddMinutes(1);
          return timeForJob;
        }
      }
      catch (Exception)
      {
        return DateTime.Today.AddHours(3);
      }
    }

    /// <summary>
    /// Without a sodKey the file is a plain include. With one it is registered for Script On
    /// Demand, plus a dependency when given. The key is built from all three names, so each pair is
    /// registered once per page.
    /// </summary>
    private void AddJavaScript(string javaScriptFileName, string sodKey, string sodKeyDependency)
    {
      string webPath = "/_admin/ALREVIO.Warmup/" + javaScriptFileName;

      if (string.IsNullOrEmpty(sodKey))
      {
        ScriptManager.RegisterClientScriptInclude(this, typeof(TimePicker), javaScriptFileName, webPath);
      }
      else
      {
        StringBuilder dependencyScript = new StringBuilder();
        dependencyScript.AppendFormat("RegisterSod('{0}', '{1}');{2}", sodKey, webPath, Environment.NewLine);
        if (!string.IsNullOrEmpty(sodKeyDependency))
        {
          dependencyScript.AppendFormat("RegisterSodDep('{0}', '{1}');{2}", sodKey, sodKeyDependency, Environment.NewLine);

        }

        ScriptManager.RegisterStartupScript(this, typeof(TimePicker), javaScriptFileName + sodKey + sodKeyDependency, dependencyScript.ToString(), true);
      }
    }
  }
}
