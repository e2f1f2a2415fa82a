// Stand-in for the usage-statistics collector (the Measurement-Protocol style HTTP endpoint that
// EVTARA.FIT.Analytics' HttpRequestManager posts hits to). It listens on a loopback prefix, records
// every hit with its form parameters and headers, and answers 200.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace AnalyticsCollector
{
  /// <summary>
  /// One hit as the collector received it.
  /// </summary>
  public class Hit
  {
    public string Path { get; set; }
    public string Body { get; set; }
    public IDictionary<string, string> Parameters { get; set; }
    public WebHeaderCollection Headers { get; set; }
  }

  public class LoopbackCollector : IDisposable
  {
    private readonly HttpListener _listener = new HttpListener();
    private readonly List<Hit> _hits = new List<Hit>();

    /// <param name="prefix">For example "http://127.0.0.1:8765/".</param>
    public LoopbackCollector(string prefix)
    {
      _listener.Prefixes.Add(prefix);
    }

    /// <summary>
    /// Raised on the listener thread for each hit, after it is recorded.
    /// </summary>
    public event Action<Hit> Received;

    public Hit[] Hits
    {
      get { lock (_hits) return _hits.ToArray(); }
    }

    public void Start()
    {
      _listener.Start();
      new Thread(Listen) { IsBackground = true, Name = "LoopbackCollector" }.Start();
    }

    /// <summary>
    /// Waits until at least count hits are recorded; false on timeout.
    /// </summary>
    public bool WaitForHits(int count, int timeout)
    {
      DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
      lock (_hits)
      {
        while (_hits.Count < count)
        {
          int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
          if (left <= 0) return false;
          Monitor.Wait(_hits, left);
        }
        return true;
      }
    }

    public void Dispose()
    {
      _listener.Close();
    }

    private void Listen()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = _listener.GetContext();
        }
        catch (Exception)
        {
          return; // closed
        }

        var hit = new Hit { Path = context.Request.Url.AbsolutePath, Headers = new WebHeaderCollection() };
        hit.Headers.Add(context.Request.Headers);
        using (var reader = new StreamReader(context.Request.InputStream))
        {
          hit.Body = reader.ReadToEnd();
        }
        hit.Parameters = ParseForm(hit.Body);

        context.Response.StatusCode = 200;
        context.Response.Close();

        lock (_hits)
        {
          _hits.Add(hit);
          Monitor.PulseAll(_hits);
        }
        Received?.Invoke(hit);
      }
    }

    private static IDictionary<string, string> ParseForm(string body)
    {
      var parameters = new Dictionary<string, string>();
      foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
      {
        int eq = pair.IndexOf('=');
        string key = eq < 0 ? pair : pair.Substring(0, eq);
        string value = eq < 0 ? "" : pair.Substring(eq + 1);
        parameters[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
      }
      return parameters;
    }
  }
}
