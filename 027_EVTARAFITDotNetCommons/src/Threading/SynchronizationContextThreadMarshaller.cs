/*
 * Marshals delegate calls onto the thread that built this object by posting or sending through the
 * given SynchronizationContext, so it must be built on that context's thread. Calls made from that
 * thread run inline, except DispatcherBeginInvoke, which always posts. Every call goes through
 * DynamicInvoke, which rethrows the delegate's own exception in place of the reflection wrapper.
 */
using System;
using System.Reflection;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Marshals onto the thread of a SynchronizationContext (the WPF or WinForms UI thread that created it).
    /// </summary>
    public class SynchronizationContextThreadMarshaller : IThreadMarshaller
    {
        private readonly SynchronizationContext _context;
        private readonly Thread _thread;

        public SynchronizationContextThreadMarshaller(SynchronizationContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            _context = context;
            // IsInvokeRequired compares against this thread, not the context.
            _thread = Thread.CurrentThread;
        }

        public bool IsInvokeRequired()
        {
            return Thread.CurrentThread != _thread;
        }

        public object Invoke(Delegate del, TimeSpan timeOut, params object[] args)
        {
            if (!IsInvokeRequired()) return DynamicInvoke(del, args);
            object result = null;
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                // Post is used rather than Send so the wait below can time out; the result and the
                // error come back through the captured locals.
                _context.Post(o =>
                {
                    try { result = DynamicInvoke(del, args); }
                    catch (Exception e) { error = e; }
                    finally { try { done.Set(); } catch (ObjectDisposedException) { } }
                }, null);
                // After a timeout the posted call stays queued and can run after the using block
                // disposes done, which is why its Set swallows ObjectDisposedException.
                if (!done.WaitOne(timeOut)) throw new TimeoutException("The marshalled call did not finish in time.");
            }
            // The delegate's exception is thrown wrapped, not as it was thrown.
            if (error != null) throw new TargetInvocationException(error);
            return result;
        }

        public object Invoke(Delegate del, params object[] args)
        {
            if (!IsInvokeRequired()) return DynamicInvoke(del, args);
            object result = null;
            // Send blocks until the delegate has run on the context's thread.
            _context.Send(o => result = DynamicInvoke(del, args), null);
            return result;
        }

        public void InvokeAsync(Delegate del, params object[] args)
        {
            // On the owning thread the delegate runs at once, before this method returns.
            if (!IsInvokeRequired()) DynamicInvoke(del, args);
            else _context.Post(o => DynamicInvoke(del, args), null);
        }

        public void DelayInvoke(Action del, TimeSpan delay)
        {
            Timer timer = null;
            // The timer is created disabled and started by Change only after the timer variable is
            // assigned, so the callback never reads a null timer.
            timer = new Timer(o =>
            {
                timer.Dispose();
                _context.Post(p => del(), null);
            }, null, Timeout.Infinite, Timeout.Infinite);
            // A period of -1 ms makes the timer fire only once.
            timer.Change(delay, TimeSpan.FromMilliseconds(-1));
        }

        public void DispatcherBeginInvoke(Delegate del, params object[] args)
        {
            // This method posts even when called from the owning thread, so the delegate runs
            // after the current work.
            _context.Post(o => DynamicInvoke(del, args), null);
        }

        internal static object DynamicInvoke(Delegate del, object[] args)
        {
            try
            {
                return del.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                // With no inner exception there is nothing to unwrap, so the original is rethrown.
                if (e.InnerException == null) throw;
                // This throws the inner exception and keeps its original stack trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // This line is never reached, since Throw always throws.
                throw;
            }
        }
    }
}
