// Stand-in for Prism 4's event aggregation (Microsoft.Practices.Prism.Events): events with weak or strong
// subscriptions, filters, thread options and tokens, and the aggregator that hands out one event per type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public interface IDelegateReference
    {
        Delegate Target { get; }
    }

    /// <summary>
    /// Holds a delegate strongly, or holds its target weakly so that subscribing does not keep the subscriber
    /// alive; <see cref="Target"/> is null once the target is collected.
    /// </summary>
    public class DelegateReference : IDelegateReference
    {
        readonly Delegate _delegate;
        readonly WeakReference _weakTarget;
        readonly MethodInfo _method;
        readonly Type _delegateType;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (@delegate == null) throw new ArgumentNullException("delegate");
            if (keepReferenceAlive || @delegate.Target == null)
            {
                _delegate = @delegate;
            }
            else
            {
                _weakTarget = new WeakReference(@delegate.Target);
                _method = @delegate.Method;
                _delegateType = @delegate.GetType();
            }
        }

        public Delegate Target
        {
            get
            {
                if (_delegate != null) return _delegate;
                object target = _weakTarget.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }

    /// <summary>
    /// Unsubscribes when disposed.
    /// </summary>
    public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        readonly Guid _token = Guid.NewGuid();
        Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            _unsubscribe = unsubscribeAction;
        }

        public bool Equals(SubscriptionToken other)
        {
            return other != null && _token == other._token;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SubscriptionToken);
        }

        public override int GetHashCode()
        {
            return _token.GetHashCode();
        }

        public void Dispose()
        {
            var unsubscribe = _unsubscribe;
            _unsubscribe = null;
            if (unsubscribe != null) unsubscribe(this);
        }
    }

    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>
        /// What publishing runs for this subscription, or null once the subscriber is gone.
        /// </summary>
        Action<object[]> GetExecutionStrategy();
    }

    public class EventSubscription<TPayload> : IEventSubscription
    {
        readonly IDelegateReference _action;
        readonly IDelegateReference _filter;
        readonly SynchronizationContext _syncContext;
        readonly ThreadOption _threadOption;

        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
            : this(actionReference, filterReference, ThreadOption.PublisherThread, null)
        {
        }

        internal EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference,
            ThreadOption threadOption, SynchronizationContext syncContext)
        {
            if (actionReference == null) throw new ArgumentNullException("actionReference");
            // Only the action's type is checked; Prism 4 also rejects a filter reference that is
            // not a predicate of the payload type, whereas here such a filter fails only when
            // Filter is read at publish time, with InvalidCastException.
            if (!(actionReference.Target is Action<TPayload>)) throw new ArgumentException("Invalid action reference type.", "actionReference");
            _action = actionReference;
            _filter = filterReference;
            _threadOption = threadOption;
            _syncContext = syncContext;
        }

        public Action<TPayload> Action { get { return (Action<TPayload>)_action.Target; } }

        public Predicate<TPayload> Filter { get { return _filter == null ? null : (Predicate<TPayload>)_filter.Target; } }

        public SubscriptionToken SubscriptionToken { get; set; }

        public Action<object[]> GetExecutionStrategy()
        {
            Action<TPayload> action = Action;
            Predicate<TPayload> filter = Filter;
            if (action == null || (_filter != null && filter == null)) return null;
            return arguments =>
            {
                TPayload payload = arguments != null && arguments.Length > 0 && arguments[0] != null ? (TPayload)arguments[0] : default(TPayload);
                if (filter != null && !filter(payload)) return;
                InvokeAction(action, payload);
            };
        }

        void InvokeAction(Action<TPayload> action, TPayload payload)
        {
            switch (_threadOption)
            {
                case ThreadOption.BackgroundThread:
                    ThreadPool.QueueUserWorkItem(o => action(payload));
                    break;
                case ThreadOption.UIThread:
                    // Under the captured context the action runs at once, before Publish returns;
                    // Prism 4's dispatcher subscription always queues it.
                    if (_syncContext != null && _syncContext != SynchronizationContext.Current) _syncContext.Post(o => action(payload), null);
                    else action(payload);
                    break;
                default:
                    action(payload);
                    break;
            }
        }
    }

    public abstract class EventBase
    {
        readonly List<IEventSubscription> _subscriptions = new List<IEventSubscription>();

        protected ICollection<IEventSubscription> Subscriptions { get { return _subscriptions; } }

        protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            if (eventSubscription == null) throw new ArgumentNullException("eventSubscription");
            eventSubscription.SubscriptionToken = new SubscriptionToken(Unsubscribe);
            lock (Subscriptions) Subscriptions.Add(eventSubscription);
            return eventSubscription.SubscriptionToken;
        }

        /// <summary>
        /// Runs every live subscription in subscription order, dropping the dead ones.
        /// </summary>
        protected virtual void InternalPublish(params object[] arguments)
        {
            var strategies = new List<Action<object[]>>();
            lock (Subscriptions)
            {
                for (int i = _subscriptions.Count - 1; i >= 0; --i)
                {
                    var strategy = _subscriptions[i].GetExecutionStrategy();
                    if (strategy == null) _subscriptions.RemoveAt(i);
                    else strategies.Insert(0, strategy);
                }
            }
            // The strategies were inserted at the front while walking backwards, so subscribers
            // run oldest first; Prism 4 appends them in that same walk and so runs the newest
            // subscriber first.
            foreach (var strategy in strategies) strategy(arguments);
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions)
            {
                var subscription = _subscriptions.FirstOrDefault(s => s.SubscriptionToken == token);
                if (subscription != null) _subscriptions.Remove(subscription);
            }
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (Subscriptions) return _subscriptions.Any(s => s.SubscriptionToken == token);
        }
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            IDelegateReference filterReference = filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive);
            // The context is taken from the subscribing thread; where it is null, a UIThread
            // subscription later runs on the publisher's thread, whereas Prism 4 posts UIThread
            // actions through the application's dispatcher.
            return InternalSubscribe(new EventSubscription<TPayload>(actionReference, filterReference, threadOption,
                threadOption == ThreadOption.UIThread ? SynchronizationContext.Current : null));
        }

        public virtual void Publish(TPayload payload)
        {
            InternalPublish(payload);
        }

        /// <summary>
        /// Removes the subscription of the given action through <see cref="EventBase.Unsubscribe(SubscriptionToken)"/>.
        /// </summary>
        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            IEventSubscription subscription;
            lock (Subscriptions)
            {
                subscription = Subscriptions.OfType<EventSubscription<TPayload>>().FirstOrDefault(s => s.Action == subscriber);
            }
            if (subscription != null) Unsubscribe(subscription.SubscriptionToken);
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (Subscriptions) return Subscriptions.OfType<EventSubscription<TPayload>>().Any(s => s.Action == subscriber);
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}
