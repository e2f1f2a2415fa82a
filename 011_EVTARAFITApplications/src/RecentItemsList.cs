/*
 * Keeps a list of items ordered from most recent to least recent, capped at a maximum count.
 * Adding an item that is already present moves it to the front instead of duplicating it.
 */
namespace EVTARA.FIT.Applications
{
    using System;
    using System.Collections.Generic;

    public class RecentItemsList<T> : IEnumerable<T>
    {
        private LinkedList<T> _innerList;
        private IEqualityComparer<T> _comparer;
        private int _maxCount;

        public RecentItemsList(int maxCount)
            : this(maxCount, EqualityComparer<T>.Default)
        {
        }

        public RecentItemsList(int maxCount, IEqualityComparer<T> itemComparer)
        {
            _innerList = new LinkedList<T>();
            _comparer = itemComparer;
            _maxCount = maxCount;
        }


        /// <summary>
        /// Example with maxCount 3: adding A, B, C gives C, B, A. Adding B gives B, C, A. Adding D
        /// gives D, B, C.
        /// </summary>
        public void AddItem(T item)
        {
            // If this item is known, remove it before putting it back in at the top.
            var node = _innerList.First;
            // Linear search with the supplied comparer. Only the first match is removed.
            while (node != null && !_comparer.Equals(item, node.Value))
            {
                node = node.Next;
            }
            if (node != null)
            {
                _innerList.Remove(node);
            }

            _innerList.AddFirst(item);

            // Keep the list trimed down to _maxCount
            while (_innerList.Count > _maxCount)
            {
                // Drops the oldest entries. A maxCount of zero or less leaves the list empty after
                // every add.
                _innerList.RemoveLast();
            }
        }

        public int Count
        {
            get { return _innerList.Count; }
        }

        /// <summary>
        /// Index 0 is the most recent item. Lookup walks the list, so it takes time proportional to
        /// the index.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index >= _innerList.Count || index < 0)
                {
                    throw new IndexOutOfRangeException();
                }

                var i = 0;
                var node = _innerList.First;
                while (node != null && i++ != index)
                {
                    node = node.Next;
                }
                return node.Value;
            }
        }

        public void Clear()
        {
            _innerList.Clear();
        }

        /// <summary>
        /// Enumerates from most recent to oldest, the same order as the indexer.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }
    }
}
