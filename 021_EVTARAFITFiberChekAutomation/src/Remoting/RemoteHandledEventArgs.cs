/*
 * Carries a HandledEventArgs across the remoting boundary by reference. As a MarshalByRefObject it
 * stays in the process that created it, and Handled reads and writes pass through to the wrapped
 * args.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// Subtituted in place of HandedEventArgs when communicating across the remoting boundary
    /// </summary>
    public class RemoteHandledEventArgs : MarshalByRefObject
    {
        protected HandledEventArgs _source;

        public RemoteHandledEventArgs(HandledEventArgs source)
        {
            _source = source;
        }

        /// <summary>
        /// Wraps a fresh HandledEventArgs, whose Handled starts false.
        /// </summary>
        public RemoteHandledEventArgs() : this(new HandledEventArgs()) { }

        public bool Handled
        {
            get
            {
                return _source.Handled;
            }
            set
            {
                _source.Handled = value;
            }
        }
    }

}
