/*
 * Stores each item as a WeakReference in a list that is locked on itself. Every read goes through
 * Live, which prunes dead references and copies the surviving targets into a new list. Count,
 * Contains, CopyTo and enumeration therefore all work on a snapshot that may already be stale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A collection that holds its items weakly: collected items drop out, and enumeration yields the live
    /// ones.
    /// </summary>
    public class WeakReferenceCollection<T> : ICollection<T>
    {
        readonly List<WeakReference> _items = new List<WeakReference>();

        public void Add(T item)
        {
            lock (_items)
            {
                Prune();
                // A null item is never alive, and a boxed value type that nothing else references
                // can be collected soon after, so either one drops out at a later prune.
                _items.Add(new WeakReference(item));
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items) Add(item);
        }

        public bool Remove(T item)
        {
            lock (_items)
            {
                // Matches the first entry whose target equals the item by object.Equals; a dead
                // entry has a null target, so it only matches a null item, which it then removes
                // and reports as true.
                int index = _items.FindIndex(w => Equals(w.Target, item));
                if (index < 0) return false;
                _items.RemoveAt(index);
                return true;
            }
        }

        public bool Contains(T item)
        {
            return Live().Contains(item);
        }

        public void Clear()
        {
            lock (_items) _items.Clear();
        }

        public int Count
        {
            get { return Live().Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Live().CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Enumerates a snapshot, so the collection may change while it is enumerated.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return Live().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        List<T> Live()
        {
            lock (_items)
            {
                Prune();
                return Enumerable.Cast<T>(_items.Select(w => w.Target).Where(t => t != null)).ToList();
            }
        }

        void Prune()
        {
            _items.RemoveAll(w => !w.IsAlive);
        }
    }
}
