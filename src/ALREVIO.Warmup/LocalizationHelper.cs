using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Diagnostics;
using System.Security;

namespace ALREVIO.Warmup
{
  /// <summary>
  /// This class helps to simplify loading and reading string resources from your application.
  /// </summary>
  public class LocalizationHelper
  {
    private const string ResourceFile = "ALREVIO.Warmup";

    [DebuggerStepThrough]
    public static string GetString(string resourceKey)
    {
      return GetString(resourceKey, ResourceFile);
    }

    public static string GetString(string resourceKey, string resourceFilename)
    {
      // try to get the value from the Resource file
      // return the Resource key when failing
      try
      {
        // Without a current web, as in a timer job or a test, the fixed LCID 1031 is used.
        uint language = (SPContext.Current == null || SPContext.Current.Web == null) ? 1031 : SPContext.Current.Web.Language;

        string result = SPUtility.GetLocalizedString("$Resources:" + resourceKey, resourceFilename, language);

        // An unresolved key comes back as the "$Resources:" token itself, so this prefix marks a
        // miss.
        if (result.StartsWith("$Resources:"))
        {
          Trace.WriteLine("Could not find a Resource with key '" + resourceKey + "' in Resource file '" + resourceFilename + "'");

          // Return Resource key instead of Resource (deleted, renamed, deployed to LCID folder which is missing on farm/server, etc)
          return resourceKey;
        }
        return result;
      }
      // revert back to Resource key
      catch (SecurityException ex)
      {
        Trace.WriteLine(ex.ToString());
        return resourceKey;
      }
    }
  }
}
