// Stand-in for SharePoint's Microsoft.SharePoint.dll, not SharePoint itself: only the types and
// members that ALREVIO Warmup calls. The configuration database is $SP_HIVE/farm.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
  public class SPSite : IDisposable
  {
    internal readonly XElement Element;

    internal SPSite(SPWebApplication webApplication, XElement element)
    {
      WebApplication = webApplication;
      Element = element;
    }

    /// <summary>Opens the site collection of a web application's alternate URL that holds the url.</summary>
    public SPSite(string requestUrl)
    {
      Uri uri = new Uri(requestUrl);
      // With no matching web application this throws InvalidOperationException, where SharePoint
      // throws FileNotFoundException.
      WebApplication = new SPWebService(SPFarm.Local).WebApplications
        .First(w => w.AlternateUrls.Any(a => a.Uri.Authority == uri.Authority));
      SPSite site = WebApplication.Sites
        .Where(s => uri.AbsolutePath.StartsWith(s.ServerRelativeUrl))
        .OrderBy(s => s.ServerRelativeUrl.Length).Last();
      Element = site.Element;
    }

    public SPWebApplication WebApplication { get; private set; }

    public string ServerRelativeUrl
    {
      get { return (string)Element.Attribute("Url"); }
    }

    public IEnumerable<SPWeb> AllWebs
    {
      get { return Element.Elements("Web").Select(w => new SPWeb { ServerRelativeUrl = (string)w.Attribute("Url") }); }
    }

    public SPFeatureCollection Features
    {
      get { return new SPFeatureCollection(WebApplication.Farm, Element); }
    }

    /// <summary>
    /// Does nothing here, whereas SharePoint's SPSite.Dispose frees the site's unmanaged resources.
    /// </summary>
    public void Dispose() { }
  }

  public class SPWeb : IDisposable
  {
    public string ServerRelativeUrl { get; internal set; }

    public uint Language { get; internal set; }

    public void Dispose() { }
  }

  public class SPFeature { }

  public class SPFeatureCollection
  {
    private readonly SPFarm _farm;
    private readonly XElement _site;

    internal SPFeatureCollection(SPFarm farm, XElement site)
    {
      _farm = farm;
      _site = site;
    }

    private IEnumerable<XElement> Find(Guid featureId)
    {
      return _site.Elements("Feature").Where(f => (Guid)f.Attribute("Id") == featureId);
    }

    public SPFeature this[Guid featureId]
    {
      get { return Find(featureId).Any() ? new SPFeature() : null; }
    }

    public SPFeature Add(Guid featureId)
    {
      _site.Add(new XElement("Feature", new XAttribute("Id", featureId)));
      _farm.Save();
      return this[featureId];
    }

    public void Remove(Guid featureId)
    {
      Find(featureId).Remove();
      _farm.Save();
    }
  }

  public class SPFeatureReceiverProperties { }

  public abstract class SPFeatureReceiver
  {
    public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }

    public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }

    public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
  }

  /// <summary>No request runs inside SharePoint here, so there is no current context.</summary>
  public class SPContext
  {
    public static SPContext Current
    {
      get { return null; }
    }

    public SPWeb Web { get; private set; }
  }

  public static class SPSecurity
  {
    public static void RunWithElevatedPrivileges(Action secureCode)
    {
      // Runs the delegate under the caller's own identity, whereas SharePoint runs it as the
      // application pool account.
      secureCode();
    }
  }
}
