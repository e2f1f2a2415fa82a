/*
 * Extends Prism's CompositePresentationEvent so subscribers are grouped by SubscriptionPrecedence,
 * and a publish runs the groups from highest to lowest, stopping as soon as a handler sets Handled
 * on the payload. Every Subscribe overload funnels into the five-argument one. That overload lets
 * the base class register the subscription, finds the new entry by comparing the base
 * Subscriptions with a saved snapshot, and files it under its precedence. Unsubscribe removes the
 * subscription from both the base list and the precedence lists. Publishing never goes through the
 * base dispatch; it walks the precedence lists itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.Applications.Events
{
    public class CATEvent<TEventArgs> : CompositePresentationEvent<TEventArgs> where TEventArgs : CATEventArgs
    {
        /// <summary>
        /// Copy of the base Subscriptions taken after the last Subscribe; anything in Subscriptions
        /// but not in this copy is the entry just added.
        /// </summary>
        private IEnumerable<IEventSubscription> _baseSubscriptions = Enumerable.Empty<IEventSubscription>();

        private IDictionary<SubscriptionPrecedence, List<IEventSubscription>> _subscriptionsMap =
            new AutoAddDictionary<SubscriptionPrecedence, List<IEventSubscription>>();

        /// <summary>
        /// Subscriptions made through Prism's standard overload land in the Normal group.
        /// </summary>
        public override SubscriptionToken Subscribe(Action<TEventArgs> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TEventArgs> filter)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, filter, SubscriptionPrecedence.Normal);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action, SubscriptionPrecedence precedence)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false, null, precedence);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action, ThreadOption threadOption, SubscriptionPrecedence precedence)
        {
            return Subscribe(action, threadOption, false, null, precedence);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action, bool keepSubscriberReferenceAlive, SubscriptionPrecedence precedence)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null, precedence);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, SubscriptionPrecedence precedence)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null, precedence);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TEventArgs> filter, SubscriptionPrecedence precedence)
        {
            var token =  base.Subscribe(action, threadOption, keepSubscriberReferenceAlive, filter);
            
            // Single needs exactly one new entry and throws if the base list gained none or
            // several.
            var newSubscription = this.Subscriptions.Except(_baseSubscriptions).Single();
            _baseSubscriptions = Subscriptions.ToList();
            _subscriptionsMap[precedence].Add(newSubscription);
            
            return token;
        }
        
        public override void Unsubscribe(SubscriptionToken token)
        {
            // Default Prism behavior
            base.Unsubscribe(token);

            // Custom behavior for CAT Events                                        
            foreach(var subList in _subscriptionsMap.Values)
            {
                // Stops at the first list holding the token, as each subscription is filed under
                // one precedence.
                var sub = subList.FirstOrDefault(s => s.SubscriptionToken == token);
                if (sub != null)
                {
                    subList.Remove(sub);
                    return;
                }
            }            
        }

        /// <summary>
        /// The payload becomes arguments[0], which InternalPublish reads as the CATEventArgs.
        /// </summary>
        public override void Publish(TEventArgs payload)
        {
            InternalPublish(payload);
        }        

        protected override void InternalPublish(params object[] arguments)
        {
            var args = arguments[0] as CATEventArgs;

            var precedenceValues = Enum.GetValues(typeof (SubscriptionPrecedence));
            
            // NOTE:  We're going backwards in this loop simply because the
            // Enum is declared lower to higher.
            for (int i = precedenceValues.Length - 1; i >= 0; i--)
            {
                // Casts the index, not the stored value, so this relies on the enum values being 0
                // to n-1 in declaration order.
                var p = (SubscriptionPrecedence)i;
                if(_subscriptionsMap.ContainsKey(p))
                {
                    // Works on a pruned copy so the handlers run outside the lock.
                    var strategies = PruneAndReturnStrategies(_subscriptionsMap[p]);
                    foreach(var handler in strategies)
                    {
                        handler.Invoke(arguments);
                        // Handled stops all further handlers, including every lower precedence; a
                        // null payload would throw here after the first handler.
                        if (args.Handled == true)
                        {
                            return;
                        }
                    }
                }
            }
        }

        private List<Action<object[]>> PruneAndReturnStrategies(List<IEventSubscription> subscriptions)
        {
            var strategies = new List<Action<object[]>>();
            
            lock(subscriptions)
            {
                // Walks backwards so RemoveAt doesn't shift unvisited items, which also reverses
                // the order: subscriptions [A, B] give strategies [B, A], so within one precedence
                // the later subscriber runs first.
                for (int i = subscriptions.Count - 1; i >= 0; i--)
                {
                    var subscription = subscriptions[i];
                    var handler = subscription.GetExecutionStrategy();
                    
                    // A null strategy means the subscription can no longer run, such as when its
                    // weakly held target was collected, so it is dropped for good.
                    if (handler == null)
                    {
                        subscriptions.RemoveAt(i);
                        continue;
                    }

                    strategies.Add(handler);
                }
            }
            return strategies;
        }
    }
}
