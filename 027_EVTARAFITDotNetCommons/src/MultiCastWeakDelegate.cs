/*
 * Stores each single delegate of an added handler in a WeakDelegateReference and prunes entries
 * whose IsAlive is false on every Add, Remove and DynamicInvoke. Every access to the list happens
 * under a lock on the list itself. DynamicInvoke copies the live targets out and calls them after
 * the lock is released, so a handler that adds or removes handlers does not change the list being
 * walked. The + and - operators let a null field be used with += and -=.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A list of handlers held weakly (through <see cref="WeakDelegateReference"/>), so subscribing does not keep the
    /// subscriber alive. Handlers whose targets were collected are dropped.
    /// </summary>
    public class MultiCastWeakDelegate
    {
        private readonly List<WeakDelegateReference> _handlers = new List<WeakDelegateReference>();

        public void Add(Delegate handler)
        {
            if (handler == null) return;
            lock (_handlers)
            {
                _handlers.RemoveAll(h => !h.IsAlive);
                // Splitting a multicast delegate stores each part on its own, so each part can
                // later be removed singly.
                foreach (Delegate single in handler.GetInvocationList()) _handlers.Add(new WeakDelegateReference(single));
            }
        }

        public void Remove(Delegate handler)
        {
            if (handler == null) return;
            lock (_handlers)
            {
                foreach (Delegate single in handler.GetInvocationList())
                {
                    // FindLastIndex removes only the most recently added equal entry, so a handler
                    // added twice needs two removes.
                    int index = _handlers.FindLastIndex(h => Equals(h.Target, single));
                    if (index >= 0) _handlers.RemoveAt(index);
                }
                _handlers.RemoveAll(h => !h.IsAlive);
            }
        }

        /// <summary>Calls every live handler with the arguments.</summary>
        public void DynamicInvoke(params object[] args)
        {
            List<Delegate> live = new List<Delegate>();
            lock (_handlers)
            {
                _handlers.RemoveAll(h => !h.IsAlive);
                foreach (WeakDelegateReference h in _handlers)
                {
                    Delegate d = h.Target;
                    // The target can still come back null after the IsAlive pruning, hence this
                    // check.
                    if (d != null) live.Add(d);
                }
            }
            // An exception from one handler, wrapped by DynamicInvoke, stops the handlers after
            // it.
            foreach (Delegate d in live) d.DynamicInvoke(args);
        }

        public static MultiCastWeakDelegate operator +(MultiCastWeakDelegate list, Delegate handler)
        {
            (list = list ?? new MultiCastWeakDelegate()).Add(handler);
            return list;
        }

        public static MultiCastWeakDelegate operator -(MultiCastWeakDelegate list, Delegate handler)
        {
            // A null list stays null and is returned as it is.
            if (list != null) list.Remove(handler);
            return list;
        }
    }
}
