/*
 * Tracks objects without keeping them alive. A ConditionalWeakTable answers membership by
 * reference identity, and a list of weak references keeps insertion order for enumeration. One
 * lock on the list guards both.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A set of items held weakly: an item is held once (by reference), and collected items drop out.
    /// </summary>
    public class WeakReferenceSet<T> : IEnumerable<T> where T : class
    {
        private readonly ConditionalWeakTable<T, object> _table = new ConditionalWeakTable<T, object>();
        private readonly List<System.WeakReference> _items = new List<System.WeakReference>();

        /// <summary>Adds the item; returns false when it is already in the set.</summary>
        public bool Add(T item)
        {
            lock (_items)
            {
                object marker;
                // A null item throws from the table.
                if (_table.TryGetValue(item, out marker)) return false;
                _table.Add(item, null);
                // Dead references are pruned on each add so the list does not grow with collected
                // items.
                _items.RemoveAll(w => !w.IsAlive);
                _items.Add(new System.WeakReference(item));
                return true;
            }
        }

        public bool Contains(T item)
        {
            object marker;
            lock (_items) return _table.TryGetValue(item, out marker);
        }

        public bool Remove(T item)
        {
            lock (_items)
            {
                if (!_table.Remove(item)) return false;
                _items.RemoveAll(w => !w.IsAlive || ReferenceEquals(w.Target, item));
                return true;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> live;
            // OfType drops targets that were already collected (null); the snapshot holds strong
            // references, so enumerated items stay alive until iteration ends.
            lock (_items) live = _items.Select(w => w.Target).OfType<T>().ToList();
            return live.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
