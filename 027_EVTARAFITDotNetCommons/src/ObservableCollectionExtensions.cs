using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Extension methods for observable collections and sequences.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (items == null) return;
            foreach (T item in items.ToList()) collection.Add(item);
        }

        /// <summary>
        /// Changes the collection into the given items, in their order, with the fewest removes, moves and inserts,
        /// so items that stay (a bound selection among them) are never removed on the way.
        /// When keepItem is set, that item is removed last, after every other change, if it is not among the new items.
        /// </summary>
        public static void TransformCollection<T>(this ObservableCollection<T> collection, IEnumerable<T> items, bool keepItem, T item)
        {
            List<T> target = items == null ? new List<T>() : items.ToList();
            var comparer = EqualityComparer<T>.Default;
            bool removeKeptLast = false;
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (target.Contains(collection[i], comparer)) continue;
                if (keepItem && comparer.Equals(collection[i], item)) { removeKeptLast = true; continue; }
                collection.RemoveAt(i);
            }
            for (int i = 0; i < target.Count; i++)
            {
                int current = -1;
                for (int j = i; j < collection.Count; j++)
                {
                    if (comparer.Equals(collection[j], target[i])) { current = j; break; }
                }
                if (current < 0) collection.Insert(i, target[i]);
                else if (current != i) collection.Move(current, i);
            }
            if (removeKeptLast)
            {
                for (int i = collection.Count - 1; i >= target.Count; i--) collection.RemoveAt(i);
            }
        }

        public static void TransformCollection<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            TransformCollection(collection, items, false, default(T));
        }

        /// <summary>The sequence with the item inserted at the index (appended when the index is past its end).</summary>
        public static IEnumerable<T> Insert<T>(this IEnumerable<T> items, T item, int index)
        {
            var list = items.ToList();
            list.Insert(System.Math.Min(System.Math.Max(index, 0), list.Count), item);
            return list;
        }

        /// <summary>The sequence with the item appended.</summary>
        public static IEnumerable<T> Add<T>(this IEnumerable<T> items, T item)
        {
            return items.Concat(new[] { item });
        }
    }
}
