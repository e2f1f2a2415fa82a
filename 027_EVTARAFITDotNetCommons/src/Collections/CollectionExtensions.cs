using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Extension methods for collections and dictionaries.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>The value of the key, or default(TValue) when the dictionary does not hold it.</summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return key != null && dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return key != null && dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            return Get((IDictionary<TKey, TValue>)dictionary, key);
        }

        public static TValue Get<TKey, TValue>(this System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return key != null && dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>Sets the value of the key, adding it when missing.</summary>
        public static void Put<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>True when both sequences hold the same distinct items, in any order and number.</summary>
        public static bool SetEquals<T>(this IEnumerable<T> items, IEnumerable<T> other)
        {
            return new HashSet<T>(items).SetEquals(other);
        }

        /// <summary>The items with only the first of those having the same key, in their order.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (T item in items)
            {
                if (seen.Add(keySelector(item))) yield return item;
            }
        }

        /// <summary>The items without those equal to the given one.</summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> items, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            foreach (T other in items)
            {
                if (!comparer.Equals(other, item)) yield return other;
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null) return;
            foreach (T item in items) collection.Add(item);
        }

        /// <summary>Inserts the item before the first item that sorts after it, keeping a sorted list sorted.</summary>
        public static int SortedInsert<T>(this IList<T> list, T item, IComparer<T> comparer)
        {
            int index = 0;
            while (index < list.Count && comparer.Compare(list[index], item) <= 0) index++;
            list.Insert(index, item);
            return index;
        }

        public static int SortedInsert<T>(this IList<T> list, T item) where T : IComparable<T>
        {
            return SortedInsert(list, item, Comparer<T>.Default);
        }

        public static int SortedInsert<T>(this IList<T> list, T item, Comparison<T> comparison)
        {
            return SortedInsert(list, item, Comparer<T>.Create(comparison));
        }

        /// <summary>True when every item sorts at or after the one before it.</summary>
        public static bool IsSorted<T>(this IList<T> list, IComparer<T> comparer)
        {
            for (int i = 1; i < list.Count; i++)
            {
                if (comparer.Compare(list[i - 1], list[i]) > 0) return false;
            }
            return true;
        }

        public static bool IsSorted<T>(this IList<T> list) where T : IComparable<T>
        {
            return IsSorted(list, Comparer<T>.Default);
        }

        /// <summary>Index of the first item equal to the given one by the comparer, or -1.</summary>
        public static int IndexOf<T>(this IList<T> list, T item, IEqualityComparer<T> comparer)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], item)) return i;
            }
            return -1;
        }

        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            int i = 0;
            foreach (T item in items)
            {
                if (predicate(item)) return i;
                i++;
            }
            return -1;
        }
    }
}
