/*
 * Checks a remote RSS feed for a newer release. The XML is loaded into a DataSet, the item rows
 * are scanned for a title equal to the given assembly name, and the first match becomes a
 * LatestVersion. A failure is returned as a LatestVersion carrying error text instead of being
 * thrown.
 */
using System;
using System.Data;
using System.Net;
using System.Xml;

namespace ALREVIO.Warmup.Update
{
  public class Updates
  {
    private readonly string _assembly;
    private readonly string _feedUrl;
    private readonly string _errorText;

    public Updates(string assembly, string errorText)
    {
      _assembly = assembly;
      _errorText = errorText;
      _feedUrl = "http://updates.example/_layouts/listfeed.aspx?List=%7BBD1D3115%2DF71B%2D4A5E%2D8A42%2DF8CEB00C9869%7D";
    }

    public Updates(string assembly, string feedUrl, string errorText)
    {
      _assembly = assembly;
      _feedUrl = feedUrl;
      _errorText = errorText;
    }
    
    /// <summary>
    /// Gets the latest product-version and updateURL.
    /// </summary>
    public LatestVersion GetLatestVersion()
    {
      try
      {
        WebRequest rssRequest = WebRequest.Create(_feedUrl);
        // Timeout is in milliseconds, so GetResponse gives up after one second.
        rssRequest.Timeout = 1000;

        using (WebResponse rssResponse = rssRequest.GetResponse())
        {
          DataSet rssDataSet = new DataSet();
          XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
          using (XmlReader reader = XmlReader.Create(rssResponse.GetResponseStream(), readerSettings))
          {
            rssDataSet.ReadXml(reader, XmlReadMode.Auto);
          }
          
          // Each RSS item element becomes a row of the item table; a feed without items has no
          // such table, and the resulting exception ends in the general catch.
          DataTable versions = rssDataSet.Tables["item"];

          foreach (DataRow row in versions.Rows)
          {
            if (Convert.ToString(row["title"]) != _assembly)
            {
              continue;
            }

            var description = Convert.ToString(row["description"]);
            var publishDate = Convert.ToDateTime(row["pubDate"]);

            return new LatestVersion(description, publishDate, _errorText);
          }
        }

        return new LatestVersion("No Versioninformation found.");
      }
      catch (WebException ex)
      {
        if (ex.Status == WebExceptionStatus.Timeout)
          return new LatestVersion("0.0.0.0", DateTime.MinValue, String.Empty);
        
        return new LatestVersion(ex.Message);
      }
      catch (Exception ex)
      {
        return new LatestVersion(ex.Message);
      }
    }
  }
}
