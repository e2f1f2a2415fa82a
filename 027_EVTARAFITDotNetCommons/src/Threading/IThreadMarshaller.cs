using System;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Runs delegates on the thread that owns the marshaller (normally the UI thread).
    /// </summary>
    public interface IThreadMarshaller
    {
        /// <summary>True when the calling thread is not the marshaller's thread.</summary>
        bool IsInvokeRequired();

        /// <summary>Runs the delegate on the marshaller's thread and waits at most timeOut for its result.</summary>
        object Invoke(Delegate del, TimeSpan timeOut, params object[] args);

        /// <summary>Runs the delegate on the marshaller's thread and returns its result.</summary>
        object Invoke(Delegate del, params object[] args);

        /// <summary>Queues the delegate on the marshaller's thread without waiting.</summary>
        void InvokeAsync(Delegate del, params object[] args);

        /// <summary>Queues the action on the marshaller's thread after the delay.</summary>
        void DelayInvoke(Action del, TimeSpan delay);

        /// <summary>Queues the delegate on the marshaller's thread, also when called from that thread.</summary>
        void DispatcherBeginInvoke(Delegate del, params object[] args);
    }
}
