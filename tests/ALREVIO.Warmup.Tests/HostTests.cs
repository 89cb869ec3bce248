/*
 * Starts a web host process on a temporary farm and checks two admin pages over plain HTTP. Host
 * is an xUnit class fixture, so one process serves every test in HostTests. Its constructor builds
 * the farm, launches the script and polls until the configuration page answers. The tests read the
 * page, post the form back through Submit, and then inspect farm.xml to see what the page saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ALREVIO.Warmup.Tests
{
  /// <summary>
  /// The stand-in web host started by stubs/start.sh on a temporary farm and free ports.
  /// </summary>
  public sealed class Host : IDisposable
  {
    internal readonly TestFarm Farm;
    internal readonly string[] Urls = { "http://127.0.0.1:" + TestFarm.FreePort(), "http://127.0.0.1:" + TestFarm.FreePort() };
    internal readonly string Admin = "http://127.0.0.1:" + TestFarm.FreePort() + "/_admin/ALREVIO.Warmup/";
    private readonly Process _process;

    public Host()
    {
      Farm = new TestFarm("http://127.0.0.1:8081", Urls[0], "http://127.0.0.1:8082", Urls[1]);
      ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(TestFarm.Root, "stubs", "start.sh")) { UseShellExecute = false };
      start.EnvironmentVariables["WARMUP_RUN"] = Path.Combine(Farm.Hive, "run");
      start.EnvironmentVariables["CA_PORT"] = new Uri(Admin).Port.ToString();
      _process = Process.Start(start);
      // Get returns null while nothing answers, so this waits up to 120 × 500 ms, that is 60
      // seconds, for the page; if it never answers, the constructor still returns and the tests
      // fail on their own asserts.
      for (int i = 0; i < 120 && Get("ConfigureWarmupJob.aspx") == null; i++) Thread.Sleep(500);
    }

    internal string Get(string page)
    {
      try
      {
        using (WebClient client = new WebClient()) return client.DownloadString(Admin + page);
      }
      catch (WebException)
      {
        return null;
      }
    }

    public void Dispose()
    {
      // kill with no signal option sends SIGTERM to the bash process; the second wait makes sure
      // it has exited before its hive is deleted.
      Process.Start("kill", _process.Id.ToString()).WaitForExit();
      _process.WaitForExit();
      Farm.Dispose();
    }
  }

  public class HostTests : IClassFixture<Host>
  {
    private readonly Host _host;

    public HostTests(Host host)
    {
      _host = host;
    }

    [Fact]
    public void ConfigureWarmupJobSavesTheActivatedRowAndReplacesItsTimerJob()
    {
      string page = _host.Get("ConfigureWarmupJob.aspx");
      Assert.Contains("SharePoint - 8081", page);
      Assert.Contains("SharePoint - 8082", page);
      // Expects the page's time picker to start at 3:00.
      Assert.Contains("rhWarmupTimePicker({'hour':3,'minute':0", page);

      // Submit reads the redirect target instead of following it, so a successful save shows up as
      // this Location value.
      Assert.Equal("/monitoring.aspx", Submit("24", "04:30"));
      string farm = _host.Farm.Xml;
      string settings = Regex.Match(farm, "<Property Key=\"RH.Warmup.Settings\">(.*)</Property>").Groups[1].Value;
      Assert.Contains("\"Name\":\"SharePoint - 8081\",\"QueryKeyword\":\"kw\",\"Schedule\":24", settings);
      // Submit activates only the first row, so the second web application must not appear in the
      // saved settings.
      Assert.DoesNotContain("8082", settings);
      Assert.Contains("Name=\"ALREVIO Warmup - 'SharePoint - 8081'\"", farm);
      Assert.Contains("Schedule=\"daily between 04:30:00 and 04:45:00\"", farm);
      Assert.Contains("<Property Key=\"ALREVIO.Warmup.WebApplication.Settings\">{\"Activated\":true,\"EventLog\":true", farm);

      // A second save with another schedule must leave exactly one job definition; the hourly
      // window is expected to run from minute 59 to 0.
      Submit("1", "04:59");
      farm = _host.Farm.Xml;
      Assert.Single(Regex.Matches(farm, "<JobDefinition ").Cast<Match>());
      Assert.Contains("Schedule=\"hourly between 59 and 0\"", farm);
    }

    [Fact]
    public void DownloadBatchCallsTheProgramForEveryAlternateUrl()
    {
      using (WebClient client = new WebClient())
      {
        string batch = client.DownloadString(_host.Admin + "DownloadBatch.aspx");
        Assert.Equal("attachment; filename=\"WarmupSharePoint.cmd\"", client.ResponseHeaders["Content-Disposition"]);
        // In multiline mode $ matches only before \n, so with CRLF line ends the capture keeps a
        // trailing \r, which TrimEnd drops; the expected lines follow the order of Urls.
        Assert.Equal(_host.Urls.Select(u => "\"" + u + "\" AllSites"), Regex.Matches(batch, "^call \".*WarmupSharePoint.exe\" (.*)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value.TrimEnd()));
      }
    }

    /// <summary>
    /// Posts the form back as a browser does, with the first row activated at the time and in the schedule given.
    /// </summary>
    private string Submit(string schedule, string time)
    {
      string page = _host.Get("ConfigureWarmupJob.aspx");
      Dictionary<string, string> form = new Dictionary<string, string>();
      // The two alternatives cover name-before-value and value-before-name; only one matches each
      // time, so the other's groups are empty, and joining groups 1 with 4 and 2 with 3 gives the
      // name and the value.
      foreach (Match input in Regex.Matches(page, "<input type=\"(?:text|hidden)\"[^>]* name=\"([^\"]*)\"[^>]* value=\"([^\"]*)\"|<input type=\"(?:text|hidden)\" value=\"([^\"]*)\" name=\"([^\"]*)\""))
      {
        form[input.Groups[1].Value + input.Groups[4].Value] = WebUtility.HtmlDecode(input.Groups[2].Value + input.Groups[3].Value);
      }
      // Takes the first option right after each select, whether or not it is marked selected.
      foreach (Match select in Regex.Matches(page, "<select name=\"([^\"]*)\"[^>]*>\\s*<option (?:selected=\"selected\" )?value=\"([^\"]*)\""))
      {
        form[select.Groups[1].Value] = select.Groups[2].Value;
      }
      // The prefix of the first row's control names, up to and including the last $, so the row's
      // other fields can be set by suffix.
      string row = Regex.Match(page, "name=\"([^\"]*\\$)ActivateWarmup\"").Groups[1].Value;
      // Checked boxes post "on" as a browser does; unchecked ones are left out of the form.
      form[row + "ActivateWarmup"] = form[row + "SearchWarmup"] = form[row + "Eventlog"] = "on";
      form[row + "WarmupTime"] = time;
      form[row + "WarmupSchedule"] = schedule;
      form[row + "SearchKeyword"] = "kw";
      form["ctl00$PlaceHolderMain$BtnSubmit"] = "OK";

      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_host.Admin + "ConfigureWarmupJob.aspx");
      request.Method = "POST";
      // Without this the client would follow the redirect and the Location header would be lost.
      request.AllowAutoRedirect = false;
      request.ContentType = "application/x-www-form-urlencoded";
      byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
      using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
      using (WebResponse response = request.GetResponse()) return response.Headers["Location"];
    }
  }
}
