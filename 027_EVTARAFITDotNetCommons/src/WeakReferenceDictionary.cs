/*
 * Keeps entries as pairs of a WeakReference to the key and a strongly held value, all in one list
 * that is locked on itself. Every lookup scans that list linearly through IndexOf, which first
 * drops the entries whose key has been collected. Live copies the surviving pairs with strong
 * keys, and Count, Keys, Values, Contains, CopyTo and enumeration all read such snapshots. A value
 * stays reachable until its entry is pruned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A dictionary that holds its keys weakly (compared by reference): an entry is dropped once its key has been
    /// collected.
    /// </summary>
    public class WeakReferenceDictionary<TKey, TValue> : IDictionary<TKey, TValue> where TKey : class
    {
        private readonly List<KeyValuePair<WeakReference, TValue>> _entries = new List<KeyValuePair<WeakReference, TValue>>();

        /// <summary>
        /// Callers must hold the lock on _entries; keys compare by reference, so two equal but
        /// distinct keys make two entries.
        /// </summary>
        private int IndexOf(TKey key)
        {
            _entries.RemoveAll(e => !e.Key.IsAlive);
            return _entries.FindIndex(e => ReferenceEquals(e.Key.Target, key));
        }

        private List<KeyValuePair<TKey, TValue>> Live()
        {
            lock (_entries)
            {
                var live = new List<KeyValuePair<TKey, TValue>>();
                foreach (var e in _entries)
                {
                    // Target is read once into a local, so a key collected during the loop is
                    // skipped rather than added as null.
                    var key = e.Key.Target as TKey;
                    if (key != null) live.Add(new KeyValuePair<TKey, TValue>(key, e.Value));
                }
                return live;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!TryGetValue(key, out value)) throw new KeyNotFoundException();
                return value;
            }
            set
            {
                lock (_entries)
                {
                    // Setting an existing key replaces its pair in place, keeping its position,
                    // with a new WeakReference.
                    int index = IndexOf(key);
                    var entry = new KeyValuePair<WeakReference, TValue>(new WeakReference(key), value);
                    if (index >= 0) _entries[index] = entry;
                    else _entries.Add(entry);
                }
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_entries)
            {
                int index = IndexOf(key);
                value = index >= 0 ? _entries[index].Value : default(TValue);
                return index >= 0;
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (_entries)
            {
                if (IndexOf(key) >= 0) throw new ArgumentException("The key is already present.", "key");
                _entries.Add(new KeyValuePair<WeakReference, TValue>(new WeakReference(key), value));
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_entries) return IndexOf(key) >= 0;
        }

        public bool Remove(TKey key)
        {
            lock (_entries)
            {
                int index = IndexOf(key);
                if (index < 0) return false;
                _entries.RemoveAt(index);
                return true;
            }
        }

        public void Clear()
        {
            lock (_entries) _entries.Clear();
        }

        /// <summary>
        /// Only live keys are counted, so the count can drop between calls without any removal.
        /// </summary>
        public int Count { get { return Live().Count; } }
        public bool IsReadOnly { get { return false; } }
        public ICollection<TKey> Keys { get { return Live().Select(e => e.Key).ToList(); } }
        public ICollection<TValue> Values { get { return Live().Select(e => e.Value).ToList(); } }
        public void Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }
        /// <summary>
        /// Unlike the key lookups, this compares whole pairs with KeyValuePair equality, which
        /// calls Equals on key and value rather than comparing the key by reference.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item) { return Live().Contains(item); }
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { Live().CopyTo(array, arrayIndex); }
        /// <summary>
        /// A pair is removed only when its value also matches.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) { return Contains(item) && Remove(item.Key); }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return Live().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
