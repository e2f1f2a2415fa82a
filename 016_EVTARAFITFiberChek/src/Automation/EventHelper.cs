/*
 * Raises events so that a subscriber whose call throws a RemotingException is dropped instead of
 * stopping delivery to the others. Each overload walks the invocation list and calls every handler
 * separately. A failing handler is removed from the caller's event field, which is passed by ref
 * so the removal persists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Automation
{
    public class EventHelper
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(EventHelper));

        /// <summary>
        /// GetInvocationList returns a snapshot, so removing a handler inside the loop does not
        /// disturb iteration. Other exceptions are not caught: they propagate and the remaining
        /// handlers are not called. A null field does nothing.
        /// </summary>
        public static void Raise(ref EventHandler _event, object sender, EventArgs args)
        {
            if (_event != null)
            {
                foreach (Delegate del in _event.GetInvocationList())
                {
                    EventHandler e = (EventHandler)del;
                    try
                    {
                        e(sender, args);
                    }
                    catch (RemotingException)
                    {
                        Logger.Debug("Caught RemotingException invoking event handler. Removing handler " + e.Method);
                        _event = (EventHandler)Delegate.Remove(_event, e);
                    }
                }
            }
        }

        /// <summary>
        /// Same delivery and removal rules as the non-generic overload, for EventHandler&lt;T&gt;.
        /// </summary>
        public static void Raise<T>(ref EventHandler<T> _event, object sender, T args) where T : EventArgs
        {
            if (_event != null)
            {
                foreach (Delegate del in _event.GetInvocationList())
                {
                    EventHandler<T> e = (EventHandler<T>)del;
                    try
                    {
                        e(sender, args);
                    }
                    catch (RemotingException)
                    {
                        Logger.Debug("Caught RemotingException invoking event handler. Removing handler " + e.Method);
                        _event = (EventHandler<T>)Delegate.Remove(_event, e);
                    }
                }
            }
        }

        /// <summary>
        /// Same delivery and removal rules, for RemoteMessageBoxEventHandler subscribers.
        /// </summary>
        public static void Raise(ref RemoteMessageBoxEventHandler _event, object sender, RemoteMessageBoxEventArgs args)
        {
            if (_event != null)
            {
                foreach (Delegate del in _event.GetInvocationList())
                {
                    RemoteMessageBoxEventHandler e = (RemoteMessageBoxEventHandler)del;
                    try
                    {
                        e(sender, args);
                    }
                    catch (RemotingException)
                    {
                        Logger.Debug("Caught RemotingException invoking event handler. Removing handler " + e.Method);
                        _event = (RemoteMessageBoxEventHandler)Delegate.Remove(_event, e);
                    }
                }
            }
        }
    }
}
