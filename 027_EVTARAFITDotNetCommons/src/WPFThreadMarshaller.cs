/*
 * Runs delegates on the thread of one WPF Dispatcher: calls made on that thread run directly, and
 * others are queued with BeginInvoke and, for Invoke, waited on. The Idle event is attached to the
 * Dispatcher's DispatcherInactive hook only while it has subscribers, and timeouts and aborts are
 * reported through Log.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Marshals calls onto the thread of a WPF Dispatcher.
    /// </summary>
    public class WPFThreadMarshaller : IThreadMarshaller
    {
        private readonly Dispatcher _dispatcher;

        /// <summary>Receives a line for every marshalled call that fails or times out (null: no log).</summary>
        public static Action<string> LogDelegate { get; set; }

        public WPFThreadMarshaller(Dispatcher dispatcher)
        {
            if (dispatcher == null) throw new ArgumentNullException("dispatcher");
            _dispatcher = dispatcher;
        }

        /// <summary>Raised on the dispatcher's thread each time it has no more work queued.</summary>
        public event Action Idle
        {
            add
            {
                // The hook is attached for the first subscriber and detached in remove when the
                // last one leaves, so the dispatcher carries one handler per marshaller rather
                // than one per subscriber.
                if (_idle == null) _dispatcher.Hooks.DispatcherInactive += Dispatcher_Inactive;
                _idle += value;
            }
            remove
            {
                _idle -= value;
                if (_idle == null) _dispatcher.Hooks.DispatcherInactive -= Dispatcher_Inactive;
            }
        }

        private Action _idle;

        private void Dispatcher_Inactive(object sender, EventArgs e)
        {
            Action idle = _idle;
            if (idle != null) idle();
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public bool IsInvokeRequired()
        {
            return !_dispatcher.CheckAccess();
        }

        public object Invoke(Delegate del, TimeSpan timeOut, params object[] args)
        {
            // On the dispatcher's own thread the call runs inline, because queuing it and then
            // waiting would block the very thread that has to run it.
            if (!IsInvokeRequired()) return del.DynamicInvoke(args);
            var operation = _dispatcher.BeginInvoke(del, args);
            // Any status other than Completed, Aborted included, throws; the queued operation is
            // not aborted here, so it may still run after the TimeoutException.
            if (operation.Wait(timeOut) != DispatcherOperationStatus.Completed)
            {
                Log("Invoke of " + del.Method.Name + " did not complete within " + timeOut);
                throw new TimeoutException("The marshalled call did not finish in time.");
            }
            return operation.Result;
        }

        public object Invoke(Delegate del, params object[] args)
        {
            return IsInvokeRequired() ? _dispatcher.Invoke(del, args) : del.DynamicInvoke(args);
        }

        public void InvokeAsync(Delegate del, params object[] args)
        {
            // When already on the dispatcher thread, this "async" call runs synchronously before
            // returning.
            if (!IsInvokeRequired()) del.DynamicInvoke(args);
            else DispatcherBeginInvoke(del, args);
        }

        public void DelayInvoke(Action del, TimeSpan delay)
        {
            var timer = new DispatcherTimer(DispatcherPriority.Normal, _dispatcher) { Interval = delay };
            timer.Tick += (s, e) =>
            {
                // Stopping in the first Tick makes the timer fire only once.
                timer.Stop();
                del();
            };
            if (IsInvokeRequired()) _dispatcher.BeginInvoke((Action)timer.Start);
            else timer.Start();
        }

        public void DispatcherBeginInvoke(Delegate del, params object[] args)
        {
            var operation = _dispatcher.BeginInvoke(del, args);
            // Aborted operations are logged by method name.
            operation.Aborted += (s, e) => Log("BeginInvoke of " + del.Method.Name + " was aborted.");
        }

        private static void Log(string message)
        {
            Action<string> log = LogDelegate;
            if (log != null) log(message);
            else Debug.WriteLine(message);
        }
    }
}
