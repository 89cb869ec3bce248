/*
 * Warms up a web application by requesting each web of each site collection over HTTP with the
 * process's default credentials. It counts the webs that answer and collects failure messages
 * instead of throwing. ProgressChanged fires once after each site collection, and an optional
 * search results request follows the walk.
 */
using System;
using System.Net;
using System.Text;
using Microsoft.SharePoint;

namespace WarmupSharePoint
{
  public class ProgressChangeEventArgs : EventArgs
  {
    public int Progress { get; set; }
    public int Overall { get; set; }
  }

  /// <summary>
  /// Requests every web of every site collection of a web application.
  /// </summary>
  public class Warmup
  {
    private readonly Setting _setting;
    private readonly StringBuilder _errors = new StringBuilder();

    public event EventHandler<ProgressChangeEventArgs> ProgressChanged;

    public string WarmupErrors
    {
      get { return _errors.ToString(); }
    }

    public int WarmupWebsCount { get; private set; }

    public Warmup(Setting setting)
    {
      _setting = setting;
    }

    public void ReadAllSites()
    {
      string baseUrl = _setting.WebApplicationUrl.TrimEnd('/');
      using (SPSite site = new SPSite(_setting.WebApplicationUrl))
      {
        var sites = site.WebApplication.Sites;
        for (int index = 0; index < sites.Count; index++)
        {
          using (SPSite siteCollection = sites[index])
          {
            foreach (SPWeb web in siteCollection.AllWebs)
            {
              using (web)
              {
                if (Request(baseUrl + web.ServerRelativeUrl)) WarmupWebsCount++;
              }
            }
          }

          // Progress counts finished site collections; after the third of ten, Progress is 3 and
          // Overall is 10.
          if (ProgressChanged != null)
            ProgressChanged(this, new ProgressChangeEventArgs { Progress = index + 1, Overall = sites.Count });
        }
      }

      if (_setting.WarmupSearch)
        Request(baseUrl + "/_layouts/OSSSearchResults.aspx?k=" + Uri.EscapeDataString(_setting.QueryKeyword ?? string.Empty));
    }

    private bool Request(string url)
    {
      try
      {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.UseDefaultCredentials = true;
        // The response body is never read. HTTP error statuses make GetResponse throw
        // WebException, which the catch below records as a failure.
        using (request.GetResponse())
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        _errors.AppendFormat("{0}: {1}{2}", url, ex.Message, Environment.NewLine);
        return false;
      }
    }
  }
}
