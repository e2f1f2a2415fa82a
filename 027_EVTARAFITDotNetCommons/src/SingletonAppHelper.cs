using System;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Tells whether another instance of an application (of the same name and version) runs on this machine:
    /// Initialize takes a machine-wide named mutex for the application, which the first instance owns until it
    /// calls Dispose or exits.
    /// </summary>
    public static class SingletonAppHelper
    {
        private static Mutex _mutex;

        public static bool AppAlreadyRunning { get; private set; }

        public static void Initialize(string appName, Version version)
        {
            Dispose();
            bool createdNew;
            _mutex = new Mutex(true, "Global\\" + appName + "_" + version, out createdNew);
            AppAlreadyRunning = !createdNew;
        }

        public static void Dispose()
        {
            var mutex = _mutex;
            _mutex = null;
            if (mutex == null) return;
            if (!AppAlreadyRunning) mutex.ReleaseMutex();
            mutex.Dispose();
        }
    }
}
