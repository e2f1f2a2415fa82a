using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// A manual-reset wait handle whose waits keep the calling thread's dispatcher processing messages, so a UI
    /// thread stays responsive (and can itself cause the Set) while it waits.
    /// </summary>
    public class PseudoWaitHandle : EventWaitHandle
    {
        private const int PumpIntervalMS = 10;

        public PseudoWaitHandle()
            : base(false, EventResetMode.ManualReset)
        {
        }

        public override bool WaitOne()
        {
            return WaitOne(Timeout.Infinite);
        }

        public override bool WaitOne(TimeSpan timeout)
        {
            return WaitOne((int)timeout.TotalMilliseconds);
        }

        public override bool WaitOne(int millisecondsTimeout)
        {
            if (!IsDispatcherThread()) return base.WaitOne(millisecondsTimeout);
            DateTime end = DateTime.UtcNow.AddMilliseconds(Math.Max(0, millisecondsTimeout));
            while (true)
            {
                if (base.WaitOne(0)) return true;
                if (millisecondsTimeout != Timeout.Infinite && DateTime.UtcNow >= end) return false;
                Pump(PumpIntervalMS);
            }
        }

        public override bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            return WaitOne(millisecondsTimeout);
        }

        /// <summary>Waits for the time while the calling thread keeps processing messages.</summary>
        public static void Sleep(int milliseconds)
        {
            using (var handle = new PseudoWaitHandle()) handle.WaitOne(milliseconds);
        }

        /// <summary>
        /// Runs the action on a pool thread and waits for it while processing messages. An exception of the action is
        /// returned, not thrown.
        /// </summary>
        public static Exception RunAndWait(Action action)
        {
            return RunAndWait(action, Timeout.Infinite);
        }

        /// <summary>
        /// As <see cref="RunAndWait(Action)"/>, but waits at most the given time; when the action has not finished by
        /// then, it keeps running and a <see cref="TimeoutException"/> is returned.
        /// </summary>
        public static Exception RunAndWait(Action action, int millisecondsTimeout)
        {
            Exception error = null;
            var handle = new PseudoWaitHandle();
            ThreadPool.QueueUserWorkItem(o =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { handle.Set(); }
            });
            if (!handle.WaitOne(millisecondsTimeout))
                return new TimeoutException("The action did not finish within " + millisecondsTimeout + " ms.");
            handle.Dispose();
            return error;
        }

        /// <summary>As <see cref="RunAndWait"/>, but an exception of the action is thrown (inside a ThreadException).</summary>
        public static void RunAndWaitThrow(Action action)
        {
            Exception error = RunAndWait(action);
            if (error != null) throw new ThreadException(error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsDispatcherThread()
        {
            try
            {
                return Dispatcher.FromThread(Thread.CurrentThread) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Pump(int milliseconds)
        {
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(milliseconds), DispatcherPriority.Background,
                (s, e) => frame.Continue = false, Dispatcher.CurrentDispatcher);
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }
    }
}
