/*
 * Event and Event<T> are publish/subscribe channels built on CATEvent. Handlers come in through
 * AddHandler or the EventRaised event and go to the base Subscribe. RaiseEvent logs a trace line
 * before and after handing the arguments to Publish. Once SetOwnerType binds an owner type,
 * RaiseEvent uses the stack to check that its direct caller has a related type, and throws
 * otherwise. The two classes share this logic and differ only in argument type and log text.
 */
using System;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Prism.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Events
{
    /// <summary>
    /// A non-generic type to support subscribing and publishing of events containing CATEventArgs objects.
    /// </summary>
    public class Event : CATEvent<CATEventArgs>, IRaisableEvent, IEvent
    {
        /// <summary>
        /// Stays null until SetOwnerType is called; while it is null, any caller may raise the
        /// event.
        /// </summary>
        protected Type _ownerType;
        protected string _name;
        /// <summary>
        /// Defaults to a logger that discards output, so RaiseEvent can trace even after the
        /// parameterless constructor, which leaves _name null.
        /// </summary>
        protected ILogger Logger = new NullLogger();

        public Event()
        {
        }

        /// <summary>
        /// Replace strips every "EventIDs." occurrence, so "EventIDs.SetupClosed" is logged as
        /// "SetupClosed"; a null name throws NullReferenceException. The instance is also
        /// registered with ReferenceCounter.
        /// </summary>
        public Event(ILogger logger, string name)
        {
            ReferenceCounter.AddReference(this);
            this.Logger = logger;
            _name = name.Replace("EventIDs.", "");
        }

        #region IEvent Implementation

        /// <summary>
        /// Lets handlers attach with += and -=; the token that AddHandler returns is dropped here,
        /// so removal goes by the delegate.
        /// </summary>
        public event Action<CATEventArgs> EventRaised
        {
            add { AddHandler(value); }
            remove { RemoveHandler(value); }
        }

        public IAddHandlerToken AddHandler(Action<CATEventArgs> handler)
        {
            SubscriptionToken sub = Subscribe(handler);
            return AddHandlerToken.Create(sub, handler);
        }

        public IAddHandlerToken AddHandler(Action<CATEventArgs> handler, SubscriptionPrecedence precedence)
        {
            SubscriptionToken sub = Subscribe(handler, precedence);
            return AddHandlerToken.Create(sub, handler);
        }

        public void RemoveHandler(Action<CATEventArgs> handler)
        {
            this.Unsubscribe(handler);
        }

        #endregion

        #region IRaisableEvent Implementation

        /// <summary>
        /// The owner check runs before publishing, so a rejected caller's arguments never reach
        /// subscribers.
        /// </summary>
        public void RaiseEvent(CATEventArgs args)
        {
            this.GuardRaiseEvent();

            Logger.Trace("Event \"{0}\" Raising...", _name);
            Publish(args);
            Logger.Trace("Event \"{0}\" Raising Finished.", _name);
        }

        protected virtual void GuardRaiseEvent()
        {
            if (_ownerType != null)
            {
                // Frame 0 is this method and frame 1 is RaiseEvent, so frame 2 is the code that
                // called RaiseEvent. The check passes when either type is assignable from the
                // other: a subclass of the owner may raise the event, but an unrelated type gets
                // InvalidOperationException.
                Type callerType = new System.Diagnostics.StackTrace().GetFrame(2).GetMethod().DeclaringType;
                if (!_ownerType.IsAssignableFrom(callerType) && !callerType.IsAssignableFrom(_ownerType))
                {
                    throw new InvalidOperationException("The calling type does not own this Event and therefore cannot raise it.");
                }
            }
        }

        /// <summary>
        /// Ownership is set once. Repeating the same type is a no-op, and any other type, null
        /// included, throws once an owner exists. Passing null while there is no owner returns
        /// early and leaves the event unowned.
        /// </summary>
        public void SetOwnerType(Type t)
        {
            if (_ownerType == t)
                return;

            if (_ownerType == null)
                _ownerType = t;
            else
                throw new InvalidOperationException("This Event is already owned by another type.");
        }

        public bool HasOwnerType
        {
            get { return _ownerType != null; }
        }

        public Type OwnerType
        {
            get { return _ownerType; }
        }

        #endregion

    }

    /// <summary>
    /// A generic type to support subscribing and publishing of events containing T objects.
    /// </summary>
    public class Event<T> : CATEvent<CATEventArgs<T>>, IRaisableEvent<T>, IEvent<T>
    {
        protected Type _ownerType;
        protected string _name;
        protected ILogger Logger = new NullLogger();

        public Event()
        {
        }

        /// <summary>
        /// Same as the non-generic constructor, but without the ReferenceCounter registration.
        /// </summary>
        public Event(ILogger logger, string name)
        {
            this.Logger = logger;
            _name = name.Replace("EventIDs.", "");
        }

        #region IEvent<T> Implementation

        public event Action<CATEventArgs<T>> EventRaised
        {
            add { AddHandler(value); }
            remove { RemoveHandler(value); }
        }

        public IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler)
        {
            SubscriptionToken sub = Subscribe(handler);
            return AddHandlerToken.Create(sub, handler);
        }

        public IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler, SubscriptionPrecedence precedence)
        {
            SubscriptionToken sub = Subscribe(handler, precedence);
            return AddHandlerToken.Create(sub, handler);
        }

        public void RemoveHandler(Action<CATEventArgs<T>> handler)
        {
            this.Unsubscribe(handler);
        }

        #endregion

        #region IRaisableEvent<T> Implementation

        public void RaiseEvent(CATEventArgs<T> args)
        {
            this.GuardRaiseEvent();

            // The log names the argument type, through MiscUtils.GenericFriendlyName, as well as
            // the event.
            Logger.Trace("Event<{0}> \"{1}\" Raising...", MiscUtils.GenericFriendlyName(typeof(T)), _name);
            Publish(args);
            Logger.Trace("Event<{0}> \"{1}\" Raising Finished.", MiscUtils.GenericFriendlyName(typeof(T)), _name);
        }

        protected virtual void GuardRaiseEvent()
        {
            if (_ownerType != null)
            {
                // Same frame-2 caller check as the non-generic Event.
                Type callerType = new System.Diagnostics.StackTrace().GetFrame(2).GetMethod().DeclaringType;
                if (!_ownerType.IsAssignableFrom(callerType) && !callerType.IsAssignableFrom(_ownerType))
                {
                    throw new InvalidOperationException("The calling type does not own this Event and therefore cannot raise it.");
                }
            }
        }

        public void SetOwnerType(Type t)
        {
            if (_ownerType == t)
                return;

            if (_ownerType == null)
                _ownerType = t;
            else
                throw new InvalidOperationException("This Event is already owned by another type.");
        }

        public bool HasOwnerType
        {
            get { return _ownerType != null; }
        }

        public Type OwnerType
        {
            get { return _ownerType; }
        }

        #endregion

    }
}
