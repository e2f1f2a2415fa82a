using System;
using System.Runtime.Serialization;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Carries an exception of another thread to the thread that rethrows it, keeping the original as InnerException.
    /// </summary>
    [Serializable]
    public class ThreadException : Exception
    {
        public ThreadException(Exception innerException)
            : base(innerException == null ? "Exception on another thread." : innerException.Message, innerException)
        {
        }

        public ThreadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ThreadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
