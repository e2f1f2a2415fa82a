/*
 * Wraps an array behind IList and IReadOnlyList, allowing reads and throwing NotSupportedException
 * from every mutator, including the indexer setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A read-only view of an array; the array is copied unless the caller hands it over.
    /// </summary>
    public class ReadOnlyArray<T> : IList<T>, IReadOnlyList<T>
    {
        private readonly T[] _items;

        public ReadOnlyArray(T[] items)
            : this(items, true)
        {
        }

        /// <param name="items">The items.</param>
        /// <param name="copy">False to wrap the array itself (the caller must not change it).</param>
        public ReadOnlyArray(T[] items, bool copy)
        {
            if (items == null) throw new ArgumentNullException("items");
            // Clone is shallow: the array itself is private, but reference-type elements are still
            // shared with the caller.
            _items = copy ? (T[])items.Clone() : items;
        }

        public ReadOnlyArray(IEnumerable<T> items)
        {
            // Always builds a fresh array; a null sequence throws from the List constructor.
            _items = new List<T>(items).ToArray();
        }

        public T this[int index]
        {
            get { return _items[index]; }
            // The setter exists only to satisfy IList and always throws.
            set { throw new NotSupportedException("The array is read-only."); }
        }

        public int Count { get { return _items.Length; } }
        public int Length { get { return _items.Length; } }
        public bool IsReadOnly { get { return true; } }
        /// <summary>
        /// Uses the element type's default equality, so Contains matches by Equals rather than by
        /// reference for types that override it.
        /// </summary>
        public int IndexOf(T item) { return Array.IndexOf(_items, item); }
        public bool Contains(T item) { return IndexOf(item) >= 0; }
        public void CopyTo(T[] array, int arrayIndex) { _items.CopyTo(array, arrayIndex); }
        /// <summary>
        /// Returns a clone so the caller cannot change the wrapped array through the result.
        /// </summary>
        public T[] ToArray() { return (T[])_items.Clone(); }
        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)_items).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
        void IList<T>.Insert(int index, T item) { throw new NotSupportedException(); }
        void IList<T>.RemoveAt(int index) { throw new NotSupportedException(); }
        void ICollection<T>.Add(T item) { throw new NotSupportedException(); }
        void ICollection<T>.Clear() { throw new NotSupportedException(); }
        bool ICollection<T>.Remove(T item) { throw new NotSupportedException(); }
    }
}
