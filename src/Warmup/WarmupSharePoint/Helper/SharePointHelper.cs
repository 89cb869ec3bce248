using System.Linq;
using Microsoft.SharePoint.Administration;

namespace WarmupSharePoint.Helper
{
  public static class SharePointHelper
  {
    /// <summary>
    /// All alternate URLs of the web application.
    /// </summary>
    public static string[] GetAlternatUrlForWebApplication(this SPWebApplication webApplication)
    {
      return webApplication.AlternateUrls.Cast<SPAlternateUrl>().Select(u => u.IncomingUrl).ToArray();
    }
  }
}
