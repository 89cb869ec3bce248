// Stand-in for SharePoint's Microsoft.SharePoint.Administration namespace, not SharePoint itself:
// the farm's configuration database is $SP_HIVE/farm.xml, read again when it changed on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
  public class SPFarm
  {
    private static SPFarm _local;
    private readonly string _path;
    private DateTime _written;
    internal readonly XElement Root;

    private SPFarm(string path)
    {
      _path = path;
      _written = File.GetLastWriteTimeUtc(path);
      Root = XDocument.Load(path).Root;
      Properties = ReadProperties(Root);
    }

    public static SPFarm Local
    {
      get
      {
        string path = Path.Combine(Environment.GetEnvironmentVariable("SP_HIVE"), "farm.xml");
        if (_local == null || _local._path != path || _local._written != File.GetLastWriteTimeUtc(path))
        {
          _local = new SPFarm(path);
        }
        return _local;
      }
    }

    public Hashtable Properties { get; private set; }

    public SPServiceCollection Services
    {
      get { return new SPServiceCollection(this); }
    }

    public SPTimerService TimerService
    {
      get { return new SPTimerService(this); }
    }

    public void Update(bool ensure)
    {
      Root.Elements("Property").Remove();
      WriteProperties(Root, Properties);
      Save();
    }

    internal void Save()
    {
      Root.Document.Save(_path);
      _written = File.GetLastWriteTimeUtc(_path);
    }

    internal static Hashtable ReadProperties(XElement element)
    {
      return new Hashtable(element.Elements("Property").ToDictionary(p => (string)p.Attribute("Key"), p => p.Value));
    }

    internal static void WriteProperties(XElement element, Hashtable properties)
    {
      foreach (DictionaryEntry property in properties)
      {
        element.Add(new XElement("Property", new XAttribute("Key", property.Key), property.Value));
      }
    }
  }

  public class SPServer { }

  public class SPService { }

  public class SPServiceCollection
  {
    private readonly SPFarm _farm;

    internal SPServiceCollection(SPFarm farm)
    {
      _farm = farm;
    }

    /// <summary>The farm here has one service, the content web service.</summary>
    public T GetValue<T>(string name) where T : SPService
    {
      // Neither the name nor T is used to look anything up: the content web service is always
      // returned, and any T other than SPWebService or SPService throws InvalidCastException.
      // SharePoint instead finds the service by its type and name.
      return (T)(SPService)new SPWebService(_farm);
    }
  }

  public class SPWebService : SPService
  {
    private readonly SPFarm _farm;

    internal SPWebService(SPFarm farm)
    {
      _farm = farm;
    }

    public IEnumerable<SPWebApplication> WebApplications
    {
      get { return _farm.Root.Elements("WebApplication").Select(e => new SPWebApplication(_farm, e)); }
    }
  }

  public class SPApplicationPool
  {
    public string Name { get; internal set; }
  }

  public class SPAlternateUrl
  {
    public string IncomingUrl { get; internal set; }

    public Uri Uri
    {
      get { return new Uri(IncomingUrl); }
    }
  }

  public class SPWebApplication
  {
    internal readonly SPFarm Farm;
    private readonly XElement _element;

    internal SPWebApplication(SPFarm farm, XElement element)
    {
      Farm = farm;
      _element = element;
    }

    public Guid Id
    {
      get { return (Guid)_element.Attribute("Id"); }
    }

    public string Name
    {
      get { return (string)_element.Attribute("Name"); }
    }

    public SPApplicationPool ApplicationPool
    {
      get { return new SPApplicationPool { Name = (string)_element.Attribute("ApplicationPool") }; }
    }

    public List<SPAlternateUrl> AlternateUrls
    {
      get { return _element.Elements("AlternateUrl").Select(a => new SPAlternateUrl { IncomingUrl = a.Value }).ToList(); }
    }

    public List<SPSite> Sites
    {
      get { return _element.Elements("Site").Select(s => new SPSite(this, s)).ToList(); }
    }
  }

  /// <summary>Central Administration's web application.</summary>
  public class SPAdministrationWebApplication : SPWebApplication
  {
    private SPAdministrationWebApplication(SPFarm farm)
      : base(farm, farm.Root.Element("AdministrationWebApplication"))
    {
    }

    public static SPAdministrationWebApplication Local
    {
      get { return new SPAdministrationWebApplication(SPFarm.Local); }
    }
  }

  public class SPTimerService
  {
    private readonly SPFarm _farm;

    internal SPTimerService(SPFarm farm)
    {
      _farm = farm;
    }

    public SPJobDefinitionCollection JobDefinitions
    {
      get { return new SPJobDefinitionCollection(_farm); }
    }
  }

  public enum SPJobLockType
  {
    None
  }

  public abstract class SPSchedule { }

  public class SPDailySchedule : SPSchedule
  {
    public int BeginHour { get; set; }
    public int BeginMinute { get; set; }
    public int EndHour { get; set; }
    public int EndMinute { get; set; }

    public override string ToString()
    {
      return string.Format("daily between {0:00}:{1:00}:00 and {2:00}:{3:00}:00", BeginHour, BeginMinute, EndHour, EndMinute);
    }
  }

  public class SPHourlySchedule : SPSchedule
  {
    public int BeginMinute { get; set; }
    public int EndMinute { get; set; }

    public override string ToString()
    {
      return string.Format("hourly between {0} and {1}", BeginMinute, EndMinute);
    }
  }

  public class SPJobDefinition
  {
    public SPJobDefinition()
    {
      Id = Guid.NewGuid();
      Properties = new Hashtable();
    }

    /// <summary>
    /// The service, server and lock type are dropped here, unlike SharePoint, where the job keeps
    /// its service and lock type.
    /// </summary>
    public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
      : this()
    {
      Name = name;
    }

    public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
      : this()
    {
      Name = name;
      // The server and lock type are dropped here, whereas SharePoint keeps the lock type on the
      // job.
      WebApplication = webApplication;
    }

    public Guid Id { get; internal set; }

    public string Name { get; internal set; }

    public string Title { get; set; }

    public string DisplayName
    {
      get { return Title ?? Name; }
    }

    public virtual string Description
    {
      get { return string.Empty; }
    }

    public SPWebApplication WebApplication { get; internal set; }

    public Hashtable Properties { get; private set; }

    public SPSchedule Schedule { get; set; }

    public virtual void Execute(Guid targetInstanceId) { }

    /// <summary>The timer service shows the progress; here it goes to the console.</summary>
    public void UpdateProgress(int percentage)
    {
      Console.WriteLine("{0}: {1}%", DisplayName, percentage);
    }
  }

  public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
  {
    private readonly SPFarm _farm;

    internal SPJobDefinitionCollection(SPFarm farm)
    {
      _farm = farm;
    }

    public void Add(SPJobDefinition job)
    {
      XElement element = new XElement("JobDefinition",
        new XAttribute("Id", job.Id),
        new XAttribute("Type", job.GetType().AssemblyQualifiedName),
        new XAttribute("Name", job.Name),
        new XAttribute("Title", job.DisplayName),
        new XAttribute("WebApplication", job.WebApplication.Id),
        new XAttribute("Schedule", job.Schedule));
      SPFarm.WriteProperties(element, job.Properties);
      _farm.Root.Add(element);
      _farm.Save();
    }

    public void Remove(Guid id)
    {
      _farm.Root.Elements("JobDefinition").Where(j => (Guid)j.Attribute("Id") == id).Remove();
      _farm.Save();
    }

    /// <summary>Enumerates a snapshot, so that jobs can be removed meanwhile.</summary>
    public IEnumerator<SPJobDefinition> GetEnumerator()
    {
      return _farm.Root.Elements("JobDefinition").Select(Load).ToList().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private SPJobDefinition Load(XElement element)
    {
      SPJobDefinition job = (SPJobDefinition)Activator.CreateInstance(Type.GetType((string)element.Attribute("Type"), true));
      job.Id = (Guid)element.Attribute("Id");
      job.Name = (string)element.Attribute("Name");
      // Add writes the schedule as text, but it is never restored here, so a loaded job's Schedule
      // is null, whereas a job stored by SharePoint keeps its schedule.
      job.Title = (string)element.Attribute("Title");
      job.WebApplication = new SPWebService(_farm).WebApplications.Single(w => w.Id == (Guid)element.Attribute("WebApplication"));
      foreach (DictionaryEntry property in SPFarm.ReadProperties(element))
      {
        job.Properties.Add(property.Key, property.Value);
      }
      return job;
    }
  }
}
