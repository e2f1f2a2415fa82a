// Stand-in for Prism 4's Microsoft.Practices.Prism.CollectionExtensions: AddRange on any collection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Practices.Prism
{
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            if (collection == null) throw new ArgumentNullException("collection");
            if (items == null) throw new ArgumentNullException("items");
            foreach (var item in items)
            {
                collection.Add(item);
            }
            return collection;
        }
    }
}
