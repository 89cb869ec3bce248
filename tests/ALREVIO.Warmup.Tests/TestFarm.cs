/*
 * Gives each test its own farm folder and a loopback web server. TestFarm copies farm.xml with
 * text replaced pair by pair, copies the resource file and points SP_HIVE at the new folder.
 * FreePort finds unused ports, and WebServer answers and records requests on a background thread.
 * Parallel tests are turned off for the assembly because SP_HIVE and Console output are
 * process-wide and tests set them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALREVIO.Warmup.Tests
{
  /// <summary>
  /// A temporary hive with a copy of the demo farm, edited by pairs of old and new text, and the resource file.
  /// </summary>
  internal sealed class TestFarm : IDisposable
  {
    /// <summary>
    /// CallerFilePath gives this file's path as compiled, so two levels up from its folder is the
    /// repository root that holds stubs and src.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(SourceFolder(), "..", ".."));
    public readonly string Hive = Path.Combine(Path.GetTempPath(), "warmup-" + Guid.NewGuid());

    public TestFarm(params string[] replacements)
    {
      Directory.CreateDirectory(Path.Combine(Hive, "Resources"));
      string farm = File.ReadAllText(Path.Combine(Root, "stubs", "farm.xml"));
      // Pairs are applied in order, each replacing every occurrence; for example ("8081", "9000")
      // would change every 8081 in the file.
      for (int i = 0; i < replacements.Length; i += 2)
      {
        farm = farm.Replace(replacements[i], replacements[i + 1]);
      }
      File.WriteAllText(Path.Combine(Hive, "farm.xml"), farm);
      File.Copy(Path.Combine(Root, "src", "ALREVIO.Warmup", "Resources", "ALREVIO.Warmup.resx"), Path.Combine(Hive, "Resources", "ALREVIO.Warmup.resx"));
      // Process-wide, so the most recently created TestFarm is the one the code under test sees.
      Environment.SetEnvironmentVariable("SP_HIVE", Hive);
    }

    public string Xml
    {
      // Read anew on each access, so it shows whatever the code under test has written since.
      get { return File.ReadAllText(Path.Combine(Hive, "farm.xml")); }
    }

    public static int FreePort()
    {
      // Port 0 lets the OS pick an unused port, which is read back and released for the caller to
      // use.
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    public void Dispose()
    {
      Directory.Delete(Hive, true);
    }

    private static string SourceFolder([CallerFilePath] string file = null)
    {
      return Path.GetDirectoryName(file);
    }
  }

  /// <summary>
  /// A loopback web server: answers with the body that it is given for a URL, 404 for null, and records the URLs.
  /// </summary>
  internal sealed class WebServer : IDisposable
  {
    private readonly HttpListener _listener = new HttpListener();
    public readonly List<string> Requested = new List<string>();

    public WebServer(Func<Uri, string> answer, params int[] ports)
    {
      foreach (int port in ports)
      {
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
      }
      _listener.Start();
      new Thread(() =>
      {
        while (_listener.IsListening)
        {
          HttpListenerContext context = _listener.GetContext();
          lock (Requested) Requested.Add(context.Request.Url.ToString());
          string body = answer(context.Request.Url);
          // A null body gives a 404 with an empty response.
          context.Response.StatusCode = body == null ? 404 : 200;
          using (StreamWriter writer = new StreamWriter(context.Response.OutputStream)) writer.Write(body);
        }
      }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
      _listener.Close();
    }
  }
}
