/*
 * Null-object versions of a scope, an event and a handler token, for code that must run with
 * events turned off. Every scope lookup and Register returns a new NullEvent, so two lookups of
 * one name never give the same object, and ownership is never enforced. Adding handlers returns a
 * token whose RemoveHandler does nothing, and raising does nothing, so the RaiseEvent extensions
 * hand back args with Handled still false.
 */
using System;
using Microsoft.Practices.Prism.Events;

namespace EVTARA.FIT.Applications.Events
{
    public class NullEventScope : IEventScope
    {
        #region IEventScope Members

        public IEvent GetEvent(string name)
        {
            return new NullEvent();
        }

        public IEvent<T> GetEvent<T>(string name)
        {
            return new NullEvent<T>();
        }

        public IRaisableEvent GetRaisableEvent(string name)
        {
            return new NullEvent();
        }

        public IRaisableEvent<T> GetRaisableEvent<T>(string name)
        {
            return new NullEvent<T>();
        }

        public IRaisableEvent Register(Type ownerType, string eventName)
        {
            return new NullEvent();
        }

        public IRaisableEvent<T> Register<T>(Type ownerType, string eventName)
        {
            return new NullEvent<T>();
        }

        public IEventScope Parent
        {
            get { return null; }
        }

        public IEventScope Root
        {
            get { return this; }
        }

        #endregion
    }

    class NullEvent : IEvent, IRaisableEvent
    {
        #region IEvent Members

        /// <summary>
        /// Declared only to satisfy IEvent; nothing here raises it.
        /// </summary>
        public event Action<CATEventArgs> EventRaised;

        /// <summary>
        /// The handler is discarded, so it can never be called.
        /// </summary>
        public IAddHandlerToken AddHandler(Action<CATEventArgs> handler)
        {
            return new NullAddHandlerToken();
        }

        public IAddHandlerToken AddHandler(Action<CATEventArgs> handler, SubscriptionPrecedence precedence)
        {
            return new NullAddHandlerToken();
        }

        public void RemoveHandler(Action<CATEventArgs> handler)
        {
            
        }

        #endregion

        #region IRaisableEvent Members

        /// <summary>
        /// Leaves args unchanged; no handler runs.
        /// </summary>
        public void RaiseEvent(CATEventArgs args)
        {            
        }

        #endregion
    }


    class NullEvent<T> : IEvent<T>, IRaisableEvent<T>
    {
        #region IEvent<T> Members

        public event Action<CATEventArgs<T>> EventRaised;

        public IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler)
        {
            return new NullAddHandlerToken();
        }

        public IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler, SubscriptionPrecedence precedence)
        {
            return new NullAddHandlerToken();
        }

        public void RemoveHandler(Action<CATEventArgs<T>> handler)
        {

        }

        #endregion

        #region IRaisableEvent<T> Members

        public void RaiseEvent(CATEventArgs<T> args)
        {            
        }

        #endregion
    }


    /// <summary>
    /// Shared by both null events; removal has nothing to undo.
    /// </summary>
    class NullAddHandlerToken : IAddHandlerToken
    {
        #region IAddHandlerToken Members

        public void RemoveHandler()
        {
            
        }

        #endregion
    }
}
