using System;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Runs work on the thread pool with the calling thread's cultures.
    /// </summary>
    public static class ThreadPoolHelper
    {
        public static void Enqueue(Action action)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            ThreadPool.QueueUserWorkItem(o =>
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                action();
            });
        }
    }
}
