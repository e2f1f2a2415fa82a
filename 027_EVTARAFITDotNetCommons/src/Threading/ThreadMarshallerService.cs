using System.Threading;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Hands out the marshaller of the calling thread.
    /// </summary>
    public static class ThreadMarshallerService
    {
        /// <summary>
        /// Returns a marshaller onto the calling thread: a <see cref="WPFThreadMarshaller"/> when the thread runs a WPF
        /// Dispatcher (the UI thread), else one onto its SynchronizationContext (e.g. WinForms), else a
        /// <see cref="ThreadMarshallerNullObject"/>.
        /// </summary>
        public static IThreadMarshaller GetThreadMarshaller()
        {
            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher != null) return new WPFThreadMarshaller(dispatcher);
            SynchronizationContext context = SynchronizationContext.Current;
            if (context == null || context.GetType() == typeof(SynchronizationContext)) return new ThreadMarshallerNullObject();
            return new SynchronizationContextThreadMarshaller(context);
        }
    }
}
