/*
 * Older event scope that stores each event in a Unity container as a named instance registration
 * of IEvent or IEvent<T>, creating and registering it on the first lookup. Ownership works as in
 * the dictionary scope: Register claims an event for one type, and GetRaisableEvent then returns
 * null. Parent is the IEventScope registered in the parent container, if any, and Root follows
 * Parent until it runs out.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Events
{    
    [Obsolete("Use UnityEventScope")]
    public class EventScope2 : IEventScope
    {
        protected ILoggerFactory _loggerFactory;
        protected IUnityContainer _container;

        public EventScope2(IUnityContainer container, ILoggerFactory loggerFactory)
        {
            _container = container;
            _loggerFactory = loggerFactory;
        }


        public IEvent GetEvent(string name)
        {
            IEvent evt = null;
            if (_container.IsRegistered<IEvent>(name))
            {                
				// The RegisterInstance call below makes later resolves with this name return that
				// same object.
				evt = _container.Resolve<IEvent>(name);
            }
            else
            {
                evt = new Event(_loggerFactory.CreateLogger(String.Format("IEvent_{0}", name)), name);
                _container.RegisterInstance<IEvent>(name, evt);
            }
            return evt;
        }

        public IEvent<T> GetEvent<T>(string name)
        {
            IEvent<T> evt = null;
            if (_container.IsRegistered<IEvent<T>>(name))
            {                
				evt = _container.Resolve<IEvent<T>>(name);
            }
            else
            {
                // Typed loggers carry the type argument in their name, so they are kept apart from
                // the untyped IEvent_ loggers.
                evt = new Event<T>(_loggerFactory.CreateLogger(String.Format("IEvent<{0}>_{1}", typeof(T).GenericFriendlyName(), name)), name);
                _container.RegisterInstance<IEvent<T>>(name, evt);
            }
            return evt;
        }

        public IRaisableEvent GetRaisableEvent(string name)
        {
            var evt = (IRaisableEvent)GetEvent(name);
			// Owned events are hidden; only the object returned by Register can raise them.
			if (evt is Event && ((Event)evt).HasOwnerType) {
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
            var e = (Event) GetEvent(eventName);
            // An unowned event or a repeat by the same type passes; any other type throws.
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
        
        public IEventScope Parent
        {
			get
			{
				// Null when the container has no parent or the parent has no IEventScope
				// registered.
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


        public IEventScope Root
        {
            get
            {
                var item = this as IEventScope;
                // Each step asks the next parent container, so this ends at the outermost scope
                // whose Parent is null.
                while(item.Parent != null)
                    item = item.Parent;
                
                return item;
            }
        }
    }
}
