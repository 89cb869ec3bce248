/*
 * Calls the warmup program, the localization helper and the update check directly, against a
 * temporary farm and loopback servers.
 */
using System;
using System.IO;
using ALREVIO.Warmup.Update;
using Xunit;

namespace ALREVIO.Warmup.Tests
{
  public class WarmupTests
  {
    [Fact]
    public void CommandLineWarmupRequestsEveryWebAndReportsTheOneThatFails()
    {
      int port = TestFarm.FreePort();
      string url = "http://127.0.0.1:" + port;
      using (new TestFarm("http://127.0.0.1:8081", url))
      using (WebServer server = new WebServer(u => u.AbsolutePath == "/news" ? null : "warm", port))
      {
        StringWriter output = new StringWriter();
        Console.SetOut(output);

        Assert.Equal(0, WarmupSharePoint.Program.Main(new[] { url, "AllSites" }));
        // With /news answering 404, all three webs are still requested in order, but only two
        // count as read and the failing URL is reported.
        Assert.Equal(new[] { url + "/", url + "/news", url + "/sites/team" }, server.Requested);
        Assert.Contains("Read 2 webs.", output.ToString());
        Assert.Contains(url + "/news: ", output.ToString());

        // A second argument other than AllSites gives exit code 1 and the usage text.
        Assert.Equal(1, WarmupSharePoint.Program.Main(new[] { url, "OneSite" }));
        Assert.Contains("Usage: WarmupSharePoint.exe <url> AllSites", output.ToString());
      }
    }

    [Fact]
    public void LocalizationReadsTheResourceFileAndGivesAMissingKeyBack()
    {
      using (new TestFarm())
      {
        Assert.Equal("ALREVIO Warmup", LocalizationHelper.GetString("ApplicationPage_Title"));
        // A key that is absent from the copied resource file comes back unchanged.
        Assert.Equal("Missing_Key", LocalizationHelper.GetString("Missing_Key"));
      }
    }

    [Fact]
    public void LatestVersionComesFromTheFeedItemOfTheProduct()
    {
      const string rss = "<rss version=\"2.0\"><channel><title>Updates</title><item><title>{0}</title>"
        + "<description>1.2.0.0</description><pubDate>Tue, 01 Dec 2026 10:00:00 GMT</pubDate></item></channel></rss>";
      int port = TestFarm.FreePort();
      string product = "RH.Warmup";
      // The lambda reads product on each request, so the change below makes the feed item name a
      // different product, and the lookup must then fail with ErrorText.
      using (new WebServer(u => string.Format(rss, product), port))
      {
        Updates updates = new Updates("RH.Warmup", "http://127.0.0.1:" + port + "/feed", null);
        Assert.Equal(new Version(1, 2, 0, 0), updates.GetLatestVersion().Version);

        product = "RH.Other";
        Assert.Equal("No Versioninformation found.", updates.GetLatestVersion().ErrorText);
      }
    }
  }
}
