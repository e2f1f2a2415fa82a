/*
 * Splits event scopes into shared lookup-or-create and ownership logic in EventContainer, and
 * storage in subclasses. EventContainer's GetEvent methods ask ContainsEvent, then either call
 * RetrieveEvent or create a new Event or Event<T> and StoreEvent it; a null type stands for the
 * untyped event of a name. DictionaryEventScope stores events in a private dictionary and has no
 * parent. UnityEventScope stores them as named container registrations and finds its parent
 * through the parent container. Register and GetRaisableEvent enforce ownership the same way in
 * both.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Events
{
    public abstract class EventContainer : IEventScope
    {
        protected ILoggerFactory _loggerFactory;

        protected EventContainer(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public virtual IEvent GetEvent(string name)
        {
            IEvent evt = null;
            // Passing null as the type selects the untyped slot for this name.
            if (ContainsEvent(null, name))
            {
                evt = (IEvent)RetrieveEvent(null, name);
            }
            else
            {
                evt = new Event(_loggerFactory.CreateLogger(String.Format("IEvent_{0}", name)), name);
                StoreEvent(evt, name);
            }
            return evt;
        }


        public virtual IEvent<T> GetEvent<T>(string name)
        {
            IEvent<T> evt = null;
            if (ContainsEvent(typeof(T), name))
            {
                evt = (IEvent<T>)RetrieveEvent(typeof(T), name);
            }
            else
            {
                evt = new Event<T>(_loggerFactory.CreateLogger(String.Format("IEvent<{0}>_{1}", typeof(T).GenericFriendlyName(), name)), name);
                StoreEvent<T>(evt, name);
            }
            return evt;
        }

        public virtual IRaisableEvent GetRaisableEvent(string name)
        {
            // Uses as, so a stored event that is not raisable yields null instead of throwing.
            var evt = GetEvent(name) as IRaisableEvent;
            // Owned events are hidden; the owner raises them through the object Register returned.
            if (evt != null && evt is Event && ((Event)evt).HasOwnerType)
            {
                evt = null;
            }
            return evt;
        }

        public virtual IRaisableEvent<T> GetRaisableEvent<T>(string name)
        {
            var evt = GetEvent<T>(name) as IRaisableEvent<T>;
            if (evt != null && evt is Event<T> && ((Event<T>)evt).HasOwnerType)
            {
                evt = null;
            }
            return evt;
        }

        public virtual IRaisableEvent Register(Type ownerType, string eventName)
        {
            // The cast throws InvalidCastException if the stored event is not an Event.
            var evt = (Event)GetEvent(eventName);
            // An unowned event or the same owner again passes; a different type throws. For
            // example, A registers "X", A again succeeds, then B throws.
            if (ownerType != evt.OwnerType && evt.HasOwnerType)
            {
                throw new InvalidOperationException(string.Format("The event \"{0}\" is already owned by another type.", ownerType));
            }
            evt.SetOwnerType(ownerType);
            return evt;
        }

        public virtual IRaisableEvent<T> Register<T>(Type ownerType, string eventName)
        {
            var evt = (Event<T>)GetEvent<T>(eventName);
            if (ownerType != evt.OwnerType && evt.HasOwnerType)
            {
                throw new InvalidOperationException(string.Format("The event \"{0}\" is already owned by another type.", ownerType));
            }
            evt.SetOwnerType(ownerType);
            return evt;
        }

        /// <summary>
        /// Implementations must find with ContainsEvent and RetrieveEvent, for the same type and
        /// name, what the matching StoreEvent saved; the untyped StoreEvent pairs with a null type.
        /// </summary>
        protected abstract bool ContainsEvent(Type t, string name);
        protected abstract object RetrieveEvent(Type t, string name);
        protected abstract void StoreEvent(IEvent evt, string name);
        protected abstract void StoreEvent<T>(IEvent<T> evt, string name);



        #region IEventScope Members


        public abstract IEventScope Parent { get; }


        /// <summary>
        /// Walks Parent until it is null; a scope with no parent is its own root.
        /// </summary>
        public virtual IEventScope Root
        {
            get
            {
                var rootScope = this as IEventScope;
                while (rootScope.Parent != null)
                {
                    rootScope = rootScope.Parent;
                }
                return rootScope;
            }
        }

        #endregion
    }


    public class DictionaryEventScope : EventContainer
    {
        protected IDictionary<Tuple<Type, string>, object> _dictionary = new Dictionary<Tuple<Type, string>, object>();

        public DictionaryEventScope(ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            
        }


        protected override bool ContainsEvent(Type t, string name)
        {
            return _dictionary.ContainsKey(GetKey(t, name));            
        }


        protected override object RetrieveEvent(Type t, string name)
        {
            return _dictionary[GetKey(t, name)];
        }


        protected override void StoreEvent(IEvent evt, string name)
        {
            _dictionary[GetKey(null, name)] = evt;
        }


        protected override void StoreEvent<T>(IEvent<T> evt, string name)
        {
            _dictionary[GetKey(typeof(T), name)] = evt;
        }


        /// <summary>
        /// A dictionary scope stands alone, so Root is always this scope.
        /// </summary>
        public override IEventScope Parent
        {
            get { return null; }
        }


        /// <summary>
        /// With no type, the key holds a null type, so an untyped event and a typed one never
        /// share a key.
        /// </summary>
        protected static Tuple<Type, string> GetKey(Type t, string name)
        {
            return Tuple.Create(t, name);
        }
    }


    public class UnityEventScope : EventContainer
    {
        protected IUnityContainer _container;

        public UnityEventScope(IUnityContainer container, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _container = container;
        }


        protected override bool ContainsEvent(Type t, string name)
        {
			Type eventType = typeof(IEvent);
			if (t != null) {
				// Builds the closed interface from the open generic one, so t = int gives
				// IEvent<int>, the type StoreEvent<T> registered under.
				eventType = typeof(IEvent<object>).GetGenericTypeDefinition().MakeGenericType(new Type[] { t });
			}
			return _container.IsRegistered(eventType, name);
        }


        protected override object RetrieveEvent(Type t, string name)
        {
			Type eventType = typeof(IEvent);
			if (t != null) {
				eventType = typeof(IEvent<object>).GetGenericTypeDefinition().MakeGenericType(new Type[] { t }); 
			}
			return _container.Resolve(eventType, name);
        }


        protected override void StoreEvent(IEvent evt, string name)
        {
            // RegisterInstance infers its type from evt's static type, IEvent, matching what
            // ContainsEvent(null, name) checks.
            _container.RegisterInstance(name, evt);
        }


        protected override void StoreEvent<T>(IEvent<T> evt, string name)
        {
            // Here the inferred registration type is IEvent<T>.
            _container.RegisterInstance(name, evt);
        }


        public override IEventScope Parent
        {
            get {
                // Null when the container has no parent or no IEventScope is registered in it.
                if (_container.Parent != null
                    && _container.Parent.IsRegistered<IEventScope>()) 
                { 
                    return _container.Parent.Resolve<IEventScope>();
                }
                else 
                { 
                    return null;
                }
            }
        }
    }
}
