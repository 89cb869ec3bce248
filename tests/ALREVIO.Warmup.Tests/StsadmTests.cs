/*
 * Runs the command-line entry point in process against a fresh TestFarm, first for activating and
 * deactivating a feature, then for running timer jobs. The second test registers a warmup job with
 * its settings as a JSON property. It serves the farm's alternate URLs from a loopback WebServer
 * and reads back the event log files that the run writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ALREVIO.Warmup.TimerJob;
using Microsoft.SharePoint.Administration;
using WarmupSharePoint;
using WarmupSharePoint.Helper;
using Xunit;

namespace ALREVIO.Warmup.Tests
{
  public class StsadmTests
  {
    [Fact]
    public void ActivateAddsTheCustomActionFeatureOnceAndDeactivateRemovesIt()
    {
      const string receiver = "ALREVIO.Warmup.Features.AddCustomAction.AddCustomActionEventReceiver, ALREVIO.Warmup";
      const string feature = "2b2ed757-24ac-453b-b7fb-c514c0b05c64";
      using (TestFarm farm = new TestFarm())
      {
        Stsadm.Program.Main(new[] { "activatefeature", receiver });
        // Activating twice must still leave the feature id in farm.xml only once.
        Stsadm.Program.Main(new[] { "activatefeature", receiver });
        Assert.Single(Regex.Matches(farm.Xml, feature).Cast<Match>());

        Stsadm.Program.Main(new[] { "deactivatefeature", receiver });
        Assert.DoesNotContain(feature, farm.Xml);
      }
    }

    [Fact]
    public void RunJobsWarmsEveryAlternateUrlAndWritesTheEventLog()
    {
      int port1 = TestFarm.FreePort(), port2 = TestFarm.FreePort();
      string url1 = "http://127.0.0.1:" + port1, url2 = "http://127.0.0.1:" + port2;
      string missing = null;
      // The replacement turns the one alternate URL into two, both on ports the WebServer listens
      // on.
      using (TestFarm farm = new TestFarm("<AlternateUrl>http://127.0.0.1:8081</AlternateUrl>",
        "<AlternateUrl>" + url1 + "</AlternateUrl><AlternateUrl>" + url2 + "</AlternateUrl>"))
      using (WebServer server = new WebServer(u => u.AbsolutePath == missing ? null : "warm", port1, port2))
      {
        string eventLog = Path.Combine(farm.Hive, "eventlog");
        // Points Mono's event log at files under the hive so the entries can be read back below.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLog);
        SPWebApplication webApplication = SPFarm.Local.Services.GetValue<SPWebService>("").WebApplications.First();
        WarmupJob job = new WarmupJob("ALREVIO Warmup - test", webApplication) { Schedule = new SPHourlySchedule() };
        Setting setting = new Setting { WebApplicationId = webApplication.Id, WarmupSearch = true, QueryKeyword = "kw", EventLog = true };
        // Stored under the same key that the configuration page writes, as asserted in HostTests.
        job.Properties.Add("ALREVIO.Warmup.WebApplication.Settings", JsonHelper.JsonSerializer(setting));
        SPFarm.Local.TimerService.JobDefinitions.Add(job);

        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Assert.Equal(0, Stsadm.Program.Main(new[] { "runjobs" }));
        Assert.Contains("ALREVIO Warmup - test: 66%", output.ToString());
        Assert.Contains(url1 + "/sites/team", server.Requested);
        Assert.Contains(url2 + "/sites/team", server.Requested);
        Assert.Contains(url2 + "/_layouts/OSSSearchResults.aspx?k=kw", server.Requested);

        // From here on /news answers 404, so the second run must log an error for it on url1.
        missing = "/news";
        Stsadm.Program.Main(new[] { "runjobs" });
        // Reads every file below the log folder, whatever subfolders the log uses.
        string entries = string.Join("\n", Directory.GetFiles(eventLog, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
        Assert.Contains("Warmup results for '" + url2 + "'. Read 3 webs.", entries);
        Assert.Contains("Read 2 webs. Errors:", entries);
        Assert.Contains(url1 + "/news: ", entries);
      }
    }
  }
}
