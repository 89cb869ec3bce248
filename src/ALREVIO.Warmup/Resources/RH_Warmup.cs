using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace ALREVIO.Warmup.Resources
{
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  [DebuggerNonUserCode]
  internal class RH_Warmup
  {
    private static ResourceManager _resourceMan;
    private static CultureInfo _resourceCulture;

    internal RH_Warmup()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
      get
      {
        if (ReferenceEquals(_resourceMan, null))
        {
          ResourceManager temp = new ResourceManager("RH.Warmup.Resources.RH.Warmup", typeof(RH_Warmup).Assembly);

          _resourceMan = temp;
        }

        return _resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
      get { return _resourceCulture; }
      set { _resourceCulture = value; }
    }

    internal static string ApplicationPage_CurrentVersion
    {
      get { return ResourceManager.GetString("ApplicationPage_CurrentVersion", _resourceCulture); }
    }

    internal static string ApplicationPage_CurrentVersion_Error
    {
      get { return ResourceManager.GetString("ApplicationPage_CurrentVersion_Error", _resourceCulture); }
    }

    internal static string ApplicationPage_Javascript_StartedJob
    {
      get { return ResourceManager.GetString("ApplicationPage_Javascript_StartedJob", _resourceCulture); }
    }

    internal static string ApplicationPage_Javascript_StartJob
    {
      get { return ResourceManager.GetString("ApplicationPage_Javascript_StartJob", _resourceCulture); }
    }

    internal static string ApplicationPage_Settings_SearchKeyword
    {
      get { return ResourceManager.GetString("ApplicationPage_Settings_SearchKeyword", _resourceCulture); }
    }

    internal static string ApplicationPage_Title
    {
      get { return ResourceManager.GetString("ApplicationPage_Title", _resourceCulture); }
    }

    internal static string ApplicationPage_Version_UpdateAvailable
    {
      get { return ResourceManager.GetString("ApplicationPage_Version_UpdateAvailable", _resourceCulture); }
    }

    internal static string ApplicationPage_WebApplication_Description1
    {
      get { return ResourceManager.GetString("ApplicationPage_WebApplication_Description1", _resourceCulture); }
    }

    internal static string ApplicationPage_WebApplication_Description2
    {
      get { return ResourceManager.GetString("ApplicationPage_WebApplication_Description2", _resourceCulture); }
    }

    internal static string ApplicationPage_WebApplication_Description3
    {
      get { return ResourceManager.GetString("ApplicationPage_WebApplication_Description3", _resourceCulture); }
    }

    internal static string ApplicationPage_WebApplication_Description4
    {
      get { return ResourceManager.GetString("ApplicationPage_WebApplication_Description4", _resourceCulture); }
    }

    internal static string ApplicationPage_WebApplication_DownloadLink
    {
      get { return ResourceManager.GetString("ApplicationPage_WebApplication_DownloadLink", _resourceCulture); }
    }

    internal static string ApplicationPage_WebApplication_Title
    {
      get { return ResourceManager.GetString("ApplicationPage_WebApplication_Title", _resourceCulture); }
    }

    internal static string Schedule_Daily
    {
      get { return ResourceManager.GetString("Schedule_Daily", _resourceCulture); }
    }

    internal static string Schedule_Hourly
    {
      get { return ResourceManager.GetString("Schedule_Hourly", _resourceCulture); }
    }

    internal static string TimerJob_Description
    {
      get { return ResourceManager.GetString("TimerJob_Description", _resourceCulture); }
    }

    internal static string TimerJob_Name
    {
      get { return ResourceManager.GetString("TimerJob_Name", _resourceCulture); }
    }
  }
}
