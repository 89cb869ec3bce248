using ALREVIO.Warmup.TimerJob;
using Microsoft.SharePoint.WebControls;
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using ALREVIO.Warmup.Update;
using System.Web.UI;
using ALREVIO.Warmup.Helper;
using WarmupSharePoint.Helper;
using System.Collections.Generic;
using WarmupSharePoint;
using ALREVIO.Warmup.Web.UI;

namespace ALREVIO.Warmup
{
  /// <summary>
  /// Konfigurationsseite für den Warmup-Job.
  /// </summary>
  public class ConfigureWarmupJob : LayoutsPageBase
  {
    protected EncodedLiteral EncodedLiteral1;
    protected EncodedLiteral EncodedLiteral2;
    protected Label LabelMessage;
    protected Label LabelErrorMessage;
    protected ValidationSummary ValSummary;
    protected EncodedLiteral EncodedLiteral3;
    protected EncodedLiteral EncodedLiteral4;
    protected Repeater WarmupSettingsRepeater;
    protected EncodedLiteral EncodedLiteral5;
    protected EncodedLiteral EncodedLiteral6;
    protected HyperLink DownloadBatch;
    protected EncodedLiteral EncodedLiteral7;
    protected Button BtnSubmit;
    protected Label ProduktVersion;

    /// <summary>
    /// Holds every web application in the farm, activated or not. Only activated entries are
    /// persisted.
    /// </summary>
    private Settings _repeaterSettings;
    
    /// <summary>
    /// Set when a posted row cannot be read. It blocks the timer job rebuild and the redirect, so
    /// the message stays visible.
    /// </summary>
    private bool _error;

    public ConfigureWarmupJob()
    {
      _repeaterSettings = new Settings();
    }

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      // It is important to call EnsureChildControls() during Init event 
      // so that view state is maintained in the repeater
      EnsureChildControls();
    }

    protected override void CreateChildControls()
    {
      try
      {
        base.CreateChildControls();

        // Every loaded entry comes back activated, because only activated entries were saved.
        _repeaterSettings = LoadSettings();

        // As there might be new webapplications since the last save of the warmup-settings
        // we need to get all the webapplications from the farm again and see if our settings
        // collection already contains them, if not we insert those that are new and not yet
        // contained and mark them as deactivated

        SPWebService webService = SPFarm.Local.Services.GetValue<SPWebService>("");

        foreach (SPWebApplication webApplication in webService.WebApplications)
        {
          // SingleOrDefault throws if the saved settings hold the same web application twice.
          var setting = _repeaterSettings.SingleOrDefault(s => s.WebApplicationId == webApplication.Id);

          if (setting != null)
          {
            // this can change if for instance the name of the webapplication changes
            setting.Name = webApplication.Name;
            // The job is matched by a display name built from the current name. After a rename, no
            // job matches and TimerJobId is left unchanged.
            GetTimerJobId(webApplication, setting);
          }
          else
          {
            _repeaterSettings.Add(new Setting
            {
              WebApplicationId = webApplication.Id,
              Name = webApplication.Name
            });
          }
        }


        // RowCount counts all entries, including deactivated ones.
        WarmupSettingsRepeater.ItemTemplate =
          new WarmupSettingsItemTemplate() { RowCount = _repeaterSettings.Count };

        WarmupSettingsRepeater.AlternatingItemTemplate = 
          new WarmupSettingsItemTemplate() { RowCount = _repeaterSettings.Count, Alternating = true };
        
        // Binding happens in OnPreRender, after the submit handler has run, so the rows show the
        // values just posted.
        WarmupSettingsRepeater.DataSource = _repeaterSettings;

        // updates
        Updates updates = new Updates("RH.Warmup", null);
        Update.LatestVersion latestVersion = updates.GetLatestVersion();

        // A failed or unanswered feed shows its error text in place of the version.
        if (!string.IsNullOrEmpty(latestVersion.ErrorText))
        {
          ProduktVersion.Text = latestVersion.ErrorText;
        }
        else if (latestVersion.Version > ProductVersion.Version)
        {
          ProduktVersion.Text =
            LocalizationHelper.GetString("ApplicationPage_Version_UpdateAvailable");
        }
        else
        {
          ProduktVersion.Text = 
            LocalizationHelper.GetString("ApplicationPage_CurrentVersion") + ProductVersion.Version;
        }
      }
      catch (Exception ex)
      {
        LabelErrorMessage.Text = ex.ToString();
      }
    }

    protected override void OnPreRender(EventArgs e)
    {
      try
      {
        base.OnPreRender(e);

        WarmupSettingsRepeater.DataBind();
      }
      catch (Exception ex)
      {
        LabelErrorMessage.Text = ex.ToString();
      }
    }

    protected void BtnSubmit_Click(object sender, EventArgs e)
    {
      try
      {
        UpdateSettingsInFarm();

        // The timer job definitions are changed under the application pool identity, not the
        // current user.
        if (!_error) SPSecurity.RunWithElevatedPrivileges(ConfigureTimerJob);

        // We can't redirect while error is true because then we would render over our error message
        // but on the other hand we can't do the redirect in the same method otherwise we would 
        // get a ThreadAbortException
        if (!_error) SPUtility.Redirect("/monitoring.aspx", SPRedirectFlags.Default, Context);
      }
      catch (System.Threading.ThreadAbortException)
      {}
      catch (Exception ex)
      {
        LabelErrorMessage.Text = ex.ToString();
      }
    }

    #region Methods

    /// <summary>
    /// Takes the first job whose display name matches. If none matches, TimerJobId is not touched.
    /// </summary>
    private void GetTimerJobId(SPWebApplication webApplication, Setting setting)
    {
      foreach (SPJobDefinition job in SPFarm.Local.TimerService.JobDefinitions)
      {
        if (job.DisplayName == GetJobName(webApplication))
        {
          setting.TimerJobId = job.Id;
          return;
        }
      }
    }

    /// <summary>
    /// Removes every job whose name starts with the job title, then adds jobs only for activated
    /// web applications. A deactivated web application therefore ends up with no job.
    /// </summary>
    private void ConfigureTimerJob()
    {
      SPJobDefinitionCollection jobs = SPFarm.Local.TimerService.JobDefinitions;

      // remove and reinsert all entries
      foreach (SPJobDefinition job in jobs.Where(j => j.Name.StartsWith(WarmupJob.JobTitle)))
      {
        jobs.Remove(job.Id);
      }

      SPWebService webService = SPFarm.Local.Services.GetValue<SPWebService>("");

      // Keeps only web applications that have an activated setting. Settings for web applications
      // no longer in the farm are ignored.
      var items =
       from webApplication in webService.WebApplications
       select new { webApplication, setting = _repeaterSettings.Find(s => s.Activated && s.WebApplicationId == webApplication.Id) }
       into r
       where _repeaterSettings.Find(s => s.Activated && s.WebApplicationId == r.webApplication.Id) != null
       select new { r.webApplication, r.setting };

      foreach (var item in items)
      {
        WarmupJob job = new WarmupJob(GetJobName(item.webApplication), item.webApplication);
        DateTime time = item.setting.Time;

        // Schedule 24 means daily with a 15 minute window. Only hour and minute are used, so 23:50
        // wraps to an end of 00:05.
        if (item.setting.Schedule == 24)
        {
          DateTime endTime = time.AddMinutes(15);
          
          job.Schedule = new SPDailySchedule()
          {
            BeginHour = time.Hour,
            BeginMinute = time.Minute,
            EndHour = endTime.Hour,
            EndMinute = endTime.Minute
          };
        }
        else
        {
          // Hourly with a one minute window. Begin minute 59 gives end minute 0.
          job.Schedule = new SPHourlySchedule()
          {
            BeginMinute = time.Minute,
            EndMinute = time.AddMinutes(1).Minute
          };
        }

        // each timerjob gets its url included
        job.Properties.Add(WarmupJob.PropertyName, JsonHelper.JsonSerializer(_repeaterSettings.Find(s => s.WebApplicationId == item.webApplication.Id)));
        jobs.Add(job);
      }
    }

    /// <summary>
    /// Job names must differ per web application, because GetTimerJobId finds the job by this name.
    /// </summary>
    private string GetJobName(SPWebApplication webApplication)
    {
      // we need to name the job so that we can distinguish
      // betweend the jobs of web applications
      return String.Format("{0} - '{1}'", WarmupJob.JobTitle, webApplication.Name);
    }
    
    /// <summary>
    /// Loads the settings from the farm if available, 
    /// if not an empty settings object is returned
    /// </summary>
    internal static Settings LoadSettings()
    {
      object farmProperty = null;
      SPSecurity.RunWithElevatedPrivileges(delegate
      {
        farmProperty = SPFarm.Local.Properties[Constants.PropertyBagKey];
      });

      if (farmProperty == null) return new Settings(); 
      
      Settings savedSettings = JsonHelper.JsonDeserialize<Settings>(farmProperty.ToString());
      
      // set the activated flag so every saved setting gets activated again
      savedSettings.ForEach(s => s.Activated = true);

      return savedSettings;
    }
    
    /// <summary>
    /// Updates the settings with the current setting
    /// For example when the user changes a checkbox in the repeater
    /// </summary>
    private void UpdateSettingsWithCurrentValues()
    { 
      // Header and footer items are skipped. A failing row sets _error, and the remaining rows are
      // still read.
      foreach (RepeaterItem item in WarmupSettingsRepeater.Controls)
      {
        try
        {
          if (item.ItemType != ListItemType.Item && item.ItemType != ListItemType.AlternatingItem)
          {
            continue;
          }

          HtmlTableRow htmlRow = item.Controls[0] as HtmlTableRow;
          // The first control of each item must be a table row that carries the web application
          // id. Single throws if that id is not in the list.
          Guid webApplicationId = new Guid(htmlRow.Attributes["data-webapplicationid"]);

          var setting = _repeaterSettings.Single(s => s.WebApplicationId == webApplicationId);
          
          foreach (HtmlTableCell cell in htmlRow.Controls)
          {
            WebControl control = cell.Controls[0] as WebControl;

            switch (control.ID)
            {
              case "ActivateWarmup":
                setting.Activated = control.GetValue<CheckBox, bool>();
                break;
              case "WebApplicationName":
                break;
              case "WarmupTime":
                setting.Time = control.GetValue<TimePicker, DateTime>();
                // The third control in the time cell is the schedule drop-down. Its value must
                // parse as an int, and 24 selects the daily schedule.
                setting.Schedule = int.Parse(((WebControl)cell.Controls[2]).GetValue<DropDownList, string>()); 
                break;
              case "SearchWarmup":
                setting.WarmupSearch = control.GetValue<CheckBox, bool>();
                break;
              case "SearchKeyword":
                setting.QueryKeyword = control.GetValue<TextBox, string>();
                break;
              case "Eventlog":
                setting.EventLog = control.GetValue<CheckBox, bool>();
                break;
            }
          }
        }
        catch (Exception ex)
        {
          _error = true;

          Trace.Write(ex.ToString());
          LabelErrorMessage.Text = ex.Message;
        }
      }
    }

    /// <summary>
    /// Updates the settings in the farm with the current settings
    /// </summary>
    internal void UpdateSettingsInFarm()
    {
      // Posted control values must be copied into the list before it is filtered and saved.
      UpdateSettingsWithCurrentValues();
      
      SPSecurity.RunWithElevatedPrivileges(() =>
      {
        Settings settingsToSave = new Settings();
        // Deactivated entries are dropped from storage. On the next load they come back as new,
        // deactivated rows with their other values lost.
        settingsToSave.AddRange(_repeaterSettings.Where(s => s.Activated)); 
        
        string json = JsonHelper.JsonSerializer(settingsToSave);
        
        if (!SPFarm.Local.Properties.ContainsKey(Constants.PropertyBagKey))
        {
          SPFarm.Local.Properties.Add(Constants.PropertyBagKey, json);
        }
        else
        {
          SPFarm.Local.Properties[Constants.PropertyBagKey] = json;
        }

        SPFarm.Local.Update(true);
      });
    }

    #endregion
  }
}
