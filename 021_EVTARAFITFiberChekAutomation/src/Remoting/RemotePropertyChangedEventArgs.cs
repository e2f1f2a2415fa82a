using System;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// Subtituted in place of PropertyChangedEventArgs when communicating across the remoting boundary.
    /// </summary>
    [Serializable]
    public class RemotePropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the property name crosses the process boundary, as a serialized copy, so the
        /// receiver must build its own PropertyChangedEventArgs.
        /// </summary>
        public RemotePropertyChangedEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName {get; private set;}
    }
}
