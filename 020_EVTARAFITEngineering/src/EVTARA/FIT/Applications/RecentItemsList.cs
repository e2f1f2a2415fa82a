/*
 * Keeps a most-recent-first list of items, capped at a maximum count, and uses the given equality
 * comparer to spot repeats. AddItem moves a repeated item to the front instead of adding a copy,
 * then drops the oldest items beyond the cap. The indexer counts from the front, so index 0 is the
 * newest item.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.Applications
{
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

        public void AddItem(T item)
        {
            // Linear search for an equal item: with a cap of 3 and a list of [C, B, A], adding B
            // gives [B, C, A], and then adding D gives [D, B, C], which drops A.
            var curr = _innerList.First;
            while (curr != null)
            {
                if (_comparer.Equals(item, curr.Value))
                    break;
                curr = curr.Next;
            }

            // already in list
            if (curr != null)
            {
                // we found it, remove it
                _innerList.Remove(curr);
            }

            _innerList.AddFirst(item);
            // With a cap of 0, the item just added is removed at once, so the list stays empty.
            while (_innerList.Count > _maxCount)
            {
                _innerList.RemoveLast();
            }
        }

        public int Count
        {
            get { return _innerList.Count; }
        }

        public T this[int index]
        {
            get
            {
                if (index >= _innerList.Count || index < 0)
                    throw new System.IndexOutOfRangeException();

                // Walks from the newest node, so the cost of a lookup grows with the index.
                int i = 0;
                var n = _innerList.First;
                while (n != null)
                {
                    if (i++ == index)
                        break;
                    n = n.Next;
                }

                return n.Value;
            }
        }

        public void Clear()
        {
            _innerList.Clear();
        }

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
