/*
 * Older event scope that keeps its events in a private dictionary keyed by (type, name). It
 * creates each Event or Event<T> on first lookup, so later lookups with the same key return the
 * same instance. Register gives an event an owner type; after that, GetRaisableEvent returns null
 * for it, leaving only the Register caller able to raise it. The scope is flat: it has no Parent
 * and is its own Root.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Events
{    
    [Obsolete("Use DictionaryEventScope")]
    public class EventScope : IEventScope
    {
        protected ILoggerFactory _loggerFactory;
        protected IDictionary<Tuple<Type, string>, object> _dictionary = new Dictionary<Tuple<Type, string>, object>();

        public EventScope(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }


        public IEvent GetEvent(string name)
        {
            // Events are keyed by the name itself, with no type.
            var key = GetKey(null, name);
            IEvent evt = null;
            if (!(_dictionary.ContainsKey(key)))
            {
                // The logger is named by the event name alone, so typed and untyped events of one
                // name get loggers created with the same name.
                evt = new Event(_loggerFactory.CreateLogger(name), name);
                _dictionary[key] = evt;
            }
            else
            {
                evt = (IEvent)_dictionary[key];
            }
            return evt;
        }

        public IEvent<T> GetEvent<T>(string name)
        {
            // The key holds the type, so typed and untyped events with the same name are kept
            // apart.
            var key = GetKey(typeof(T), name);
            IEvent<T> evt = null;
            if (!(_dictionary.ContainsKey(key)))
            {
                evt = new Event<T>(_loggerFactory.CreateLogger(name), name);
                _dictionary[key] = evt;
            }
            else
            {
                evt = (IEvent<T>)_dictionary[key];
            }
            return evt;
        }
        
        public IRaisableEvent GetRaisableEvent(string name)
        {
            var evt = (IRaisableEvent)GetEvent(name);
            // An owned event is hidden from callers who did not register it.
            if (evt is Event && ((Event)evt).HasOwnerType)
            {
                evt = null;
            }
            return evt;
        }

        public IRaisableEvent<T> GetRaisableEvent<T>(string name)
        {
            var evt = (IRaisableEvent<T>)GetEvent<T>(name);
            if (evt is Event<T> && ((Event<T>)evt).HasOwnerType)
            {
                evt = null;
            }
            return evt;
        }

        public IRaisableEvent Register(Type ownerType, string eventName)
        {
            var e = (Event)GetEvent(eventName);
            // Passes when the event has no owner or the same type registers again; a second type
            // throws, and the message names that requesting type, not the current owner.
            if (ownerType != e.OwnerType && e.HasOwnerType)
            {
                throw new InvalidOperationException(string.Format("The event \"{0}\" is already owned by another type.", ownerType));
            }
            e.SetOwnerType(ownerType);
            return e;
        }

        public IRaisableEvent<T> Register<T>(Type ownerType, string eventName)
        {
            var e = (Event<T>)GetEvent<T>(eventName);
            if (ownerType != e.OwnerType && e.HasOwnerType)
            {
                throw new InvalidOperationException(string.Format("The event \"{0}\" is already owned by another type.", ownerType));
            }
            e.SetOwnerType(ownerType);
            return e;
        }
        
        /// <summary>
        /// Tuple equality compares both parts, so (null, "X") and (typeof(int), "X") are different
        /// keys.
        /// </summary>
        protected static Tuple<Type, string> GetKey(Type t, string name)
        {
            return Tuple.Create(t, name);
        }


        public IEventScope Parent
        {
            get { return null; }
        }


        public IEventScope Root
        {
            get { return this; }
        }
    }
}
