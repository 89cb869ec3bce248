/*
 * Builds and binds one Repeater row for editing a web application's warmup settings. InstantiateIn
 * creates a table row of six cells and hooks a DataBinding handler on each control. The cells hold
 * checkboxes, a name label, a TimePicker with an hourly/daily dropdown, and a keyword box. The
 * handlers read the Setting from the enclosing RepeaterItem's DataItem and fill their control,
 * showing an exception's message in the control instead of failing. GetSettingsForWebApplication
 * later reads the controls back into a new Setting, using the web application id stored during row
 * binding.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Linq;
using System.Web.UI.WebControls;
using WarmupSharePoint;
using System;

namespace ALREVIO.Warmup.Web.UI
{
  public class WarmupSettingsItemTemplate : ITemplate
  {
    private HtmlTableRow _row;

    /// <summary>
    /// Set in _row_DataBinding and read back in GetSettingsForWebApplication, so that method needs
    /// the row to have been bound in this template instance.
    /// </summary>
    private Guid _webApplicationId;
    private CheckBox _activate;
    private Label _name;
    private TimePicker _time;
    private DropDownList _schedule;

    private CheckBox _searchWarmup;
    private TextBox _searchKeyword;
    private CheckBox _eventlog;

    /// <summary>
    /// Selects the alternating-row CSS class in CreateCell, so it must be set before InstantiateIn.
    /// </summary>
    public bool Alternating { get; set; }

    /// <summary>
    /// Passed to each TimePicker as ControlCount so the last picker emits the shared loader script.
    /// Set it to the number of rows before InstantiateIn.
    /// </summary>
    public int RowCount { get; set; }

    public void InstantiateIn(Control container)
    {
      this._row = new HtmlTableRow();
      this._row.DataBinding += new EventHandler(this._row_DataBinding);
      container.Controls.Add(this._row);

      // Activate-Checkbox
      HtmlTableCell cell = CreateCell(null);
      this._row.Cells.Add(cell);

      this._activate = new CheckBox();
      this._activate.ID = "ActivateWarmup";
      this._activate.DataBinding += new EventHandler(this._checkBox_DataBinding);
      cell.Controls.Add(this._activate);

      // Web Application
      cell = CreateCell("WebApplicationName");
      this._row.Cells.Add(cell);

      this._name = new Label();
      this._name.ID = "WebApplicationName";
      this._name.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
      this._name.DataBinding += new EventHandler(this._name_DataBinding);
      cell.Controls.Add(this._name);

      // Schedule-Zeiten
      cell = CreateCell(null);
      this._row.Cells.Add(cell);

      this._time = new TimePicker();
      this._time.ID = "WarmupTime";
      this._time.ControlCount = this.RowCount;
      this._time.Style.Add(HtmlTextWriterStyle.Width, "100%");

      this._time.DataBinding += new EventHandler(this._time_DataBinding);

      cell.Controls.Add(this._time);
      cell.Controls.Add(new LiteralControl("<br/>"));

      this._schedule = new DropDownList();
      this._schedule.ID = "WarmupSchedule";
      this._schedule.DataBinding += new EventHandler(this._schedule_DataBinding);
      // The values 1 and 24 are what GetSettingsForWebApplication parses into Setting.Schedule.
      this._schedule.Items.Add(new ListItem(LocalizationHelper.GetString("Schedule_Hourly"), "1"));
      this._schedule.Items.Add(new ListItem(LocalizationHelper.GetString("Schedule_Daily"), "24"));

      cell.Controls.Add(this._schedule);

      // Search-Warmup Checkbox
      cell = CreateCell(null);
      cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
      this._row.Cells.Add(cell);

      this._searchWarmup = new CheckBox();
      this._searchWarmup.ID = "SearchWarmup";
      this._searchWarmup.DataBinding += new EventHandler(this._checkBox_DataBinding);
      cell.Controls.Add(this._searchWarmup);

      // Search Keyword
      cell = CreateCell(null);
      this._row.Cells.Add(cell);

      this._searchKeyword = new TextBox();
      this._searchKeyword.ID = "SearchKeyword";
      this._searchKeyword.DataBinding += new EventHandler(this._searchKeyword_DataBinding);
      cell.Controls.Add(this._searchKeyword);

      // Eventlog
      cell = CreateCell(null);
      this._row.Cells.Add(cell);
      cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");

      this._eventlog = new CheckBox();
      this._eventlog.ID = "Eventlog";
      this._eventlog.DataBinding += new EventHandler(this._checkBox_DataBinding);
      cell.Controls.Add(this._eventlog);
    }

    /// <summary>
    /// With Alternating true and "WebApplicationName" the class is "ms-vb2 ms-featurealtrow
    /// WebApplicationName". With null and Alternating false it is just "ms-vb2".
    /// </summary>
    private HtmlTableCell CreateCell(string additionalClass)
    {
      HtmlTableCell cell = new HtmlTableCell();
      string additional = string.IsNullOrEmpty(additionalClass) ? string.Empty : " " + additionalClass;
      if (Alternating)
        cell.Attributes.Add("class", "ms-vb2 ms-featurealtrow" + additional);
      else
        cell.Attributes.Add("class", "ms-vb2" + additional);

      return cell;
    }

    private void _row_DataBinding(object sender, EventArgs e)
    {
      HtmlTableRow row = sender as HtmlTableRow;
      // The casts assume the row sits in a RepeaterItem whose DataItem is a Setting. Otherwise
      // this handler throws, as it has no try block.
      RepeaterItem container = row.NamingContainer as RepeaterItem;
      WarmupSharePoint.Setting item = (WarmupSharePoint.Setting)container.DataItem;

      _webApplicationId = item.WebApplicationId;
      // Wird für den Abbruch benötigt!
      row.Attributes.Add("data-webapplicationid", item.WebApplicationId.ToString());
      // The timer job attribute is written only when a job id exists.
      if (item.TimerJobId != Guid.Empty)
        row.Attributes.Add("data-timerjobid", item.TimerJobId.ToString());                      
    }

    private void _checkBox_DataBinding(object sender, EventArgs e)
    {
      CheckBox control = sender as CheckBox;
      try
      {
        RepeaterItem container = control.NamingContainer as RepeaterItem;
        WarmupSharePoint.Setting item = (WarmupSharePoint.Setting)container.DataItem;

        // One handler serves three checkboxes, told apart by ID. A checkbox with any other ID is
        // left unchanged.
        switch (control.ID)
        {
          case "ActivateWarmup":
            control.Checked = item.Activated;
            break;
          case "SearchWarmup":
            control.Checked = item.WarmupSearch;
            break;
          case "Eventlog":
            control.Checked = item.EventLog;
            break;
        }
      }
      catch (Exception ex)
      {
        // On failure the message becomes the checkbox's label text, so the row still renders.
        control.Text = ex.Message;
      }
    }

    private void _searchKeyword_DataBinding(object sender, EventArgs e)
    {
      TextBox control = sender as TextBox;
      try
      {
        RepeaterItem container = control.NamingContainer as RepeaterItem;
        WarmupSharePoint.Setting item = (WarmupSharePoint.Setting)container.DataItem;
        control.Text = item.QueryKeyword;

        // An empty keyword is replaced by a localized default, which GetSettingsForWebApplication
        // then reads back as the keyword.
        if (string.IsNullOrEmpty(control.Text))
          control.Text = LocalizationHelper.GetString("ApplicationPage_Settings_SearchKeyword");
      }
      catch (Exception ex)
      {
        control.Text = ex.Message;
      }
    }

    private void _time_DataBinding(object sender, EventArgs e)
    {
      TimePicker control = sender as TimePicker;
      try
      {
        RepeaterItem container = control.NamingContainer as RepeaterItem;
        WarmupSharePoint.Setting item = (WarmupSharePoint.Setting)container.DataItem;
        // A MinValue time leaves Text empty, so the picker falls back to the IIS recycle time at
        // pre-render.
        if (item.Time != DateTime.MinValue)
        {
          control.Text = item.Time.ToString("t");
        }

        // Needed by the picker's IIS lookup whenever its Text does not parse.
        control.WebApplicationId = item.WebApplicationId;
      }
      catch (Exception ex)
      {
        control.Text = ex.Message;
      }
    }

    private void _schedule_DataBinding(object sender, EventArgs e)
    {
      DropDownList control = sender as DropDownList;
      try
      {
        RepeaterItem container = control.NamingContainer as RepeaterItem;
        WarmupSharePoint.Setting item = (WarmupSharePoint.Setting)container.DataItem;
        // Only a value present in the list is selected; otherwise the first item, Hourly, stays
        // selected.
        if (control.Items.Cast<ListItem>().Any(i => i.Value == item.Schedule.ToString()))
          control.SelectedValue = item.Schedule.ToString(CultureInfo.InvariantCulture);
      }
      catch (Exception ex)
      {
        // The message is added as a new first item so it shows in the list.
        control.Items.Insert(0, ex.Message);
      }
    }

    private void _name_DataBinding(object sender, EventArgs e)
    {
      Label control = sender as Label;
      try
      {
        RepeaterItem container = control.NamingContainer as RepeaterItem;
        WarmupSharePoint.Setting item = (WarmupSharePoint.Setting)container.DataItem;
        control.Text = item.Name;
      }
      catch (Exception ex)
      {
        control.Text = ex.Message;
      }
    }

    /// <summary>
    /// Builds a new Setting from the current control values. Time is MinValue when the picker text
    /// does not parse, and Schedule is parsed from the selected item's value.
    /// </summary>
    internal WarmupSharePoint.Setting GetSettingsForWebApplication()
    {
      WarmupSharePoint.Setting item = new WarmupSharePoint.Setting();
      item.WebApplicationId = this._webApplicationId;
      item.WarmupSearch = this._searchWarmup.Checked;
      item.QueryKeyword = this._searchKeyword.Text;
      item.EventLog = this._eventlog.Checked;
      item.Time = this._time.Value;
      item.Schedule = int.Parse(this._schedule.SelectedValue);

      return item;
    }

  }
}
