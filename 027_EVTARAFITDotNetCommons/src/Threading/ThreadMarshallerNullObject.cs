/*
 * ThreadMarshallerService returns this when the calling thread has no Dispatcher and no derived
 * SynchronizationContext; the timeOut argument is ignored, and delayed calls run on a timer
 * thread.
 */
using System;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Marshaller for a thread without a message loop: synchronous calls run on the calling thread,
    /// asynchronous ones on the thread pool.
    /// </summary>
    public class ThreadMarshallerNullObject : IThreadMarshaller
    {
        public bool IsInvokeRequired()
        {
            // No thread owns this marshaller, so callers are always told they may call directly.
            return false;
        }

        public object Invoke(Delegate del, TimeSpan timeOut, params object[] args)
        {
            return SynchronizationContextThreadMarshaller.DynamicInvoke(del, args);
        }

        public object Invoke(Delegate del, params object[] args)
        {
            return SynchronizationContextThreadMarshaller.DynamicInvoke(del, args);
        }

        public void InvokeAsync(Delegate del, params object[] args)
        {
            ThreadPool.QueueUserWorkItem(o => SynchronizationContextThreadMarshaller.DynamicInvoke(del, args));
        }

        public void DelayInvoke(Action del, TimeSpan delay)
        {
            Timer timer = null;
            // The timer is created disabled and armed only once the variable holds it, so the
            // callback, which disposes its own timer, never sees null; the -1 ms period makes it
            // fire only once.
            timer = new Timer(o => { timer.Dispose(); del(); }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(delay, TimeSpan.FromMilliseconds(-1));
        }

        public void DispatcherBeginInvoke(Delegate del, params object[] args)
        {
            InvokeAsync(del, args);
        }
    }
}
