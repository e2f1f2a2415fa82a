using System.Collections.Generic;
using System.Diagnostics;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Named stopwatches for timing steps: Stop writes the elapsed time of the step to the trace output and returns it.
    /// </summary>
    public static class PerfTimer
    {
        private static readonly Dictionary<string, Stopwatch> _timers = new Dictionary<string, Stopwatch>();

        public static void Start(string name)
        {
            lock (_timers) _timers[name] = Stopwatch.StartNew();
        }

        public static long Stop(string name)
        {
            Stopwatch watch;
            lock (_timers)
            {
                if (!_timers.TryGetValue(name, out watch)) return -1;
                _timers.Remove(name);
            }
            watch.Stop();
            Trace.WriteLine(string.Format("PerfTimer \"{0}\": {1} ms", name, watch.ElapsedMilliseconds));
            return watch.ElapsedMilliseconds;
        }
    }
}
