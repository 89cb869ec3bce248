/*
 * Command-line entry: given exactly a web application URL and the word AllSites, it warms up every
 * web of that application, then prints how many webs answered and any errors collected.
 */
using System;

namespace WarmupSharePoint
{
  public static class Program
  {
    /// <summary>
    /// WarmupSharePoint.exe &lt;url&gt; AllSites
    /// </summary>
    public static int Main(string[] args)
    {
      if (args.Length != 2 || args[1] != "AllSites")
      {
        Console.WriteLine("Usage: WarmupSharePoint.exe <url> AllSites");
        return 1;
      }

      Warmup warmup = new Warmup(new Setting { WebApplicationUrl = args[0] });
      warmup.ReadAllSites();

      Console.WriteLine("Read {0} webs.", warmup.WarmupWebsCount);
      if (!string.IsNullOrEmpty(warmup.WarmupErrors))
        Console.WriteLine("Errors:{0}{1}", Environment.NewLine, warmup.WarmupErrors);
      return 0;
    }
  }
}
