using System.Runtime.CompilerServices;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A dictionary that holds its keys weakly: an entry goes away with its key, and the value lives as long as the key.
    /// </summary>
    public class WeakReferenceDictionary<TKey, TValue> where TKey : class where TValue : class
    {
        private readonly ConditionalWeakTable<TKey, TValue> _table = new ConditionalWeakTable<TKey, TValue>();

        /// <summary>The value of the key (null when missing); setting replaces it.</summary>
        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                return _table.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                lock (_table)
                {
                    _table.Remove(key);
                    if (value != null) _table.Add(key, value);
                }
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _table.TryGetValue(key, out value);
        }

        public bool ContainsKey(TKey key)
        {
            TValue value;
            return _table.TryGetValue(key, out value);
        }

        public bool Remove(TKey key)
        {
            lock (_table) return _table.Remove(key);
        }
    }
}
