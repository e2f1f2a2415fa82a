using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// Runs dispatched commands, on the calling thread or through its thread marshaller.
    /// </summary>
    public interface ICommandDispatcher
    {
        void Dispatch(DispatchedCommand command);

        bool IsAsync { get; set; }

        IThreadMarshaller Dispatcher { get; }
    }
}
