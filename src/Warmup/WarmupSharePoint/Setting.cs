/*
 * Plain configuration for warming up one web application. Settings is a list of these with no
 * added behavior.
 */
using System;
using System.Collections.Generic;

namespace WarmupSharePoint
{
  /// <summary>
  /// Warmup setting of one web application.
  /// </summary>
  public class Setting
  {
    public Guid WebApplicationId { get; set; }
    public string Name { get; set; }
    public Guid TimerJobId { get; set; }
    public bool Activated { get; set; }
    public DateTime Time { get; set; }

    /// <summary>1: hourly, 24: daily</summary>
    public int Schedule { get; set; }

    public bool WarmupSearch { get; set; }
    public string QueryKeyword { get; set; }
    public bool EventLog { get; set; }
    /// <summary>
    /// Warmup reads only this URL, WarmupSearch and QueryKeyword. The URL must be absolute because
    /// it is handed to the SPSite constructor.
    /// </summary>
    public string WebApplicationUrl { get; set; }
  }

  public class Settings : List<Setting>
  {
  }
}
