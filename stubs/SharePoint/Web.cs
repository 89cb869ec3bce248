// Stand-in for SharePoint's Microsoft.SharePoint.Utilities and Microsoft.SharePoint.WebControls
// namespaces, not SharePoint itself: resource files are read from $SP_HIVE/Resources.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
  public enum SPRedirectFlags
  {
    Default
  }

  public static class SPUtility
  {
    /// <summary>Reads "$Resources:key" from the culture's resource file, then the neutral one; else gives the source back.</summary>
    public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
    {
      string key = source.Substring("$Resources:".Length);
      string folder = Path.Combine(Environment.GetEnvironmentVariable("SP_HIVE"), "Resources");
      foreach (string file in new[] { defaultResourceFile + "." + new CultureInfo((int)language).Name, defaultResourceFile })
      {
        string path = Path.Combine(folder, file + ".resx");
        XElement value = !File.Exists(path) ? null : XDocument.Load(path).Root.Elements("data")
          .Where(d => (string)d.Attribute("name") == key).Select(d => d.Element("value")).FirstOrDefault();
        if (value != null) return value.Value;
      }
      return source;
    }

    public static void Redirect(string url, SPRedirectFlags flags, HttpContext context)
    {
      context.Response.Redirect(url);
    }
  }
}

namespace Microsoft.SharePoint.WebControls
{
  public class LayoutsPageBase : Page { }

  public class EncodedLiteral : Literal
  {
    public EncodedLiteral()
    {
      Mode = LiteralMode.Encode;
    }
  }
}
