using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Key -> list of values; indexing a new key adds an empty list for it.
    /// </summary>
    public class ListDictionary<TKey, TValue> : AutoAddDictionary<TKey, IList<TValue>>
    {
        public ListDictionary()
            : base(() => new List<TValue>())
        {
        }

        public ListDictionary(IEqualityComparer<TKey> comparer)
            : base(() => new List<TValue>(), comparer)
        {
        }
    }
}
