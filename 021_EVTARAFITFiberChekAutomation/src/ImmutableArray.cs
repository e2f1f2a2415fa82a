/*
 * Wraps a private array copied from the given items and exposes only length, an indexer and
 * enumeration, so callers cannot change which elements it holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Automation
{
    [Serializable]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class ImmutableArray<T> : IImmutableArray<T>
    {
        T[] _array;

        /// <summary>
        /// ToArray copies the sequence once, so later changes to the source don't show here; a null
        /// items argument throws.
        /// </summary>
        public ImmutableArray(IEnumerable<T> items)
        {
            _array = items.ToArray();
        }

        #region IImmutableArray<T> Members

        public int Length { get { return _array.Length; } }

        public T this[int index] { get { return _array[index]; } }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_array).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)_array).GetEnumerator();
        }

        #endregion
    }
}
