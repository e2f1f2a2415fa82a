using System.Globalization;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// The program's main thread (the thread that first uses this class) and its cultures, for code on other threads.
    /// </summary>
    public static class MainThread
    {
        private static readonly Thread _thread = Thread.CurrentThread;

        public static Thread Thread
        {
            get { return _thread; }
        }

        public static bool IsCurrentThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        public static CultureInfo CurrentCulture
        {
            get { return _thread.CurrentCulture; }
        }

        public static CultureInfo CurrentUICulture
        {
            get { return _thread.CurrentUICulture; }
        }
    }
}
