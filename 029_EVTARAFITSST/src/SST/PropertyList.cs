/*
 * Keeps an ordered list of SST values in a List<object>, with typed reads by index. Add normalizes
 * arbitrary values through SSTValue.Normalize, while AddInt, AddString and SetInt store the value
 * as given. New child maps and lists are created here, placed in the list, and then returned so
 * the caller can fill them in place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// The property list: an ordered list of SST values.
    /// </summary>
    public class PropertyList : IPropertyList
    {
        private readonly List<object> _items = new List<object>();

        public int Count { get { return _items.Count; } }

        /// <summary>
        /// Unlike the getters, this checks the range and returns false outside 0..Count-1 instead
        /// of throwing.
        /// </summary>
        public bool CanGetPropertyMap(int index) { return InRange(index) && _items[index] is IPropertyMap; }

        public int GetInt(int index) { return SSTValue.ToInt(_items[index], Name(index)); }
        public string GetString(int index) { return As<string>(index); }
        public IPropertyMap GetPropertyMap(int index) { return As<IPropertyMap>(index); }

        public void Add(object value) { _items.Add(SSTValue.Normalize(value)); }
        public void AddInt(int value) { _items.Add(value); }
        public void AddString(string value) { _items.Add(value); }
        public void SetInt(int index, int value) { _items[index] = value; }

        public IPropertyMap AddNewPropertyMap()
        {
            var map = new PropertyMap();
            _items.Add(map);
            return map;
        }

        public IPropertyList AddNewPropertyList()
        {
            var list = new PropertyList();
            _items.Add(list);
            return list;
        }

        public IPropertyMap InsertNewPropertyMap(int index)
        {
            var map = new PropertyMap();
            // Insert accepts an index equal to Count, which appends. Any index beyond that throws
            // ArgumentOutOfRangeException.
            _items.Insert(index, map);
            return map;
        }

        public string ToJSONString() { return SSTUtils.ToJSONString(this); }

        /// <summary>The string entries of the list, in order; entries of other types are left out.</summary>
        public List<string> AsStringList() { return _items.OfType<string>().ToList(); }

        public IEnumerator<object> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private bool InRange(int index) { return index >= 0 && index < _items.Count; }

        private static string Name(int index) { return "[" + index + "]"; }

        private T As<T>(int index) where T : class
        {
            object value = _items[index];
            // A null entry returns null for any reference type. A value of another type throws the
            // mismatch error, naming the entry by its index, for example [3].
            if (value != null && !(value is T)) throw SSTValue.Mismatch(Name(index), value, typeof(T).Name);
            return (T)value;
        }
    }
}
