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
        protected IDictionary<int, object> _dictionary = new Dictionary<int, object>();

        public EventScope(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }


        public IEvent GetEvent(string name)
        {
            // Events are keyed by the name's hash alone, so two names with equal hashes share one
            // event, and a cast at the lookup can then fail.
            int hashCode = name.GetHashCode();
            IEvent evt = null;
            if (!(_dictionary.ContainsKey(hashCode)))
            {
                evt = new Event(_loggerFactory.CreateLogger(name), name);
                _dictionary[hashCode] = evt;
            }
            else
            {
                evt = (IEvent)_dictionary[hashCode];
            }
            return evt;
        }

        public IEvent<T> GetEvent<T>(string name)
        {
            // Type and name hashes are combined with XOR, so typed and untyped events with the
            // same name are kept apart.
            int hashCode = GetHashCode(typeof(T), name);
            IEvent<T> evt = null;
            if (!(_dictionary.ContainsKey(hashCode)))
            {
                evt = new Event<T>(_loggerFactory.CreateLogger(name), name);
                _dictionary[hashCode] = evt;
            }
            else
            {
                evt = (IEvent<T>)_dictionary[hashCode];
            }
            return evt;
        }
        
        /// <summary>
        /// Returns null once the event has an owner type; only the object returned by Register can
        /// raise an owned event.
        /// </summary>
        public IRaisableEvent GetRaisableEvent(string name)
        {
            var evt = (IRaisableEvent)GetEvent(name);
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

        /// <summary>
        /// Registering again with the same owner type returns the same event; a different owner
        /// type throws.
        /// </summary>
        public IRaisableEvent Register(Type ownerType, string eventName)
        {
            var e = (Event)GetEvent(eventName);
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
        
        protected static int GetHashCode(Type t, string name)
        {
            // XOR of the two hashes; equal inputs always give the same key, but distinct pairs may
            // collide.
            return t.GetHashCode() ^ name.GetHashCode();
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
