/*
 * Produces a downloadable command script that warms up the URLs of the local farm's web
 * applications. Page_Load gets the URL list from GetFarmUrls and turns each URL into one call
 * line. That line runs the assembly holding WarmupSharePoint.Warmup with the URL and AllSites.
 * Page_Load then writes the lines as a file attachment and ends the response.
 */
using System;
using Microsoft.SharePoint.WebControls;
using WarmupSharePoint.Helper;
using Microsoft.SharePoint.Administration;
using System.Web;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;

namespace ALREVIO.Warmup
{
  public partial class DownloadBatch : LayoutsPageBase
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      List<string> allUrls = GetFarmUrls();
      Assembly assm = typeof(WarmupSharePoint.Warmup).Assembly;

      // A URL U yields the line: call "<assembly path>" "U" AllSites.
      List<string> commands = allUrls.Select(u => string.Format("call \"{0}\" \"{1}\" AllSites", assm.Location, u)).ToList();

      HttpResponse response = HttpContext.Current.Response;
      response.Clear();
      response.Cache.SetCacheability(HttpCacheability.Private);
      response.CacheControl = "private";
      response.ContentType = "application/octet-stream";
      response.Charset = Encoding.UTF8.WebName;
      response.AddHeader("Content-Disposition", "attachment; filename=\"WarmupSharePoint.cmd\"");

      commands.ForEach(command => this.Page.Response.Output.WriteLine(command));

      response.Flush();
      // End stops the rest of the page lifecycle, so no page markup is appended to the script.
      response.End();
    }

    private static List<string> GetFarmUrls()
    {
      List<string> allUrls = new List<string>();

      SPWebService webService = SPFarm.Local.Services.GetValue<SPWebService>(string.Empty);
      foreach (SPWebApplication webApplication in webService.WebApplications)
      {
        string[] urls = SharePointHelper.GetAlternatUrlForWebApplication(webApplication);
        // Alle Alternates zur Liste für Filterung hinzufügen..
        allUrls.AddRange(urls);
      }

      return allUrls;
    }
  }
}
