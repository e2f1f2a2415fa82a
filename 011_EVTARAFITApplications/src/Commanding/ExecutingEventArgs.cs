using System.ComponentModel;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// Arguments for the <see cref="CATCommandBase.Executing"/> event.
    /// </summary>
    public class ExecutingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Leaves Parameters null. Cancel starts false, so a handler must set it to stop execution.
        /// </summary>
        public ExecutingEventArgs()
        {
        }

        /// <summary>
        /// CATActionCommand passes null here as well.
        /// </summary>
        public ExecutingEventArgs(object[] parameters)
        {
            Parameters = parameters;
        }

        /// <summary>
        /// Command parameters.
        /// </summary>
        /// <remarks>These may be null if the command wasn't defined with parameters.</remarks>
        public object[] Parameters { get; private set; }
    }
}
