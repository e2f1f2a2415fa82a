// Stand-in collector program: records the hits EVTARA.FIT.Analytics sends, one line per hit, on the
// console and, when a file is given, appended to that file.
// Usage: AnalyticsCollector.exe [prefix (default http://127.0.0.1:8765/)] [record file]
using System;
using System.IO;
using System.Threading;

namespace AnalyticsCollector
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/";
      string recordFile = args.Length > 1 ? args[1] : null;

      using (var collector = new LoopbackCollector(prefix))
      {
        collector.Received += hit =>
        {
          string line = String.Format("{0:o} {1} {2}", DateTime.UtcNow, hit.Path, hit.Body);
          Console.WriteLine(line);
          if (recordFile != null)
          {
            File.AppendAllText(recordFile, line + Environment.NewLine);
          }
        };
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        collector.Start();
        Console.WriteLine("Collecting on {0}; Ctrl+C stops.", prefix);
        stop.WaitOne();
      }
      return 0;
    }
  }
}
