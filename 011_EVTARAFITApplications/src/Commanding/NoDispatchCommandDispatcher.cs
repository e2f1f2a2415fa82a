/*
 * Runs each dispatched command at once on the calling thread, with no marshalling and no tracking
 * of the executing command or DispatchedBy.
 */
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// Used only for unit testing.
    /// </summary>
    public class NoDispatchCommandDispatcher : ICommandDispatcher
    {
        public void Dispatch(DispatchedCommand command)
        {
            command.Execute();
        }

        public bool IsAsync
        {
            get
            {
                return false;
            }
            // Setting IsAsync is ignored; the getter always reports false.
            set
            {
            }
        }

        public IThreadMarshaller Dispatcher
        {
            get
            {
                // There is no thread marshaller, so code reading Dispatcher must handle null.
                return null;
            }
        }
    }
}
