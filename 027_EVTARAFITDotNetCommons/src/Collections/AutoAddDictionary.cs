using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A dictionary whose indexer adds a new value (from the factory, else new TValue()) for a key it does not hold yet,
    /// also when used through IDictionary&lt;TKey, TValue&gt;.
    /// </summary>
    public class AutoAddDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
        private readonly Func<TValue> _factory;

        public AutoAddDictionary()
            : this(null, null)
        {
        }

        public AutoAddDictionary(Func<TValue> factory)
            : this(factory, null)
        {
        }

        public AutoAddDictionary(IEqualityComparer<TKey> comparer)
            : this(null, comparer)
        {
        }

        public AutoAddDictionary(Func<TValue> factory, IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
            _factory = factory ?? (() => (TValue)Activator.CreateInstance(typeof(TValue)));
        }

        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!TryGetValue(key, out value))
                {
                    value = _factory();
                    base[key] = value;
                }
                return value;
            }
            set { base[key] = value; }
        }

        TValue IDictionary<TKey, TValue>.this[TKey key]
        {
            get { return this[key]; }
            set { this[key] = value; }
        }
    }
}
