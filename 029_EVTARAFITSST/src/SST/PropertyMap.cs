/*
 * Stores named SST values in a dictionary together with a list of names in first-set order, so
 * enumeration and JSON output follow insertion order while lookups go by key. Every write goes
 * through Set, which normalizes the value and adds the name only the first time it is seen. Reads
 * go through Find, which gives null for a missing name, or Need, which throws; these match the
 * reference getters and the plain getters respectively. IndexedPropertyMap builds on the protected
 * Find and Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// The property map: names in the order they were first set, each holding one SST value.
    /// </summary>
    public class PropertyMap : IPropertyMap
    {
        /// <summary>
        /// _names and _values must always hold the same names, and replacing a value keeps its
        /// name's original position.
        /// </summary>
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public int PropertyCount { get { return _names.Count; } }

        /// <summary>
        /// A copy of the names is returned, so callers may set names while iterating it.
        /// </summary>
        public IEnumerable<string> PropertyNames { get { return _names.ToArray(); } }

        public bool HasProperty(string name) { return _values.ContainsKey(name); }

        public SSTType GetPropertyType(string name) { return SSTValue.TypeOf(Find(name)); }

        protected void Clear()
        {
            _names.Clear();
            _values.Clear();
        }

        public void Set(string name, object value)
        {
            if (name == null) throw new ArgumentNullException("name");
            // Setting an existing name replaces only the value. For example, setting b, then a,
            // then b again still enumerates b before a.
            if (!_values.ContainsKey(name)) _names.Add(name);
            _values[name] = SSTValue.Normalize(value);
        }

        /// <summary>
        /// CanGetBool, CanGetString, CanGetPropertyMap and CanGetPropertyList do not throw for a
        /// missing or null name, because Find gives null and null fails every is test.
        /// </summary>
        public bool CanGetBool(string name) { return Find(name) is bool; }
        public bool CanGetInt(string name) { return SSTValue.IsInt(Find(name)); }
        public bool CanGetString(string name) { return Find(name) is string; }
        public bool CanGetDate(string name) { return SSTValue.IsDate(Find(name)); }
        public bool CanGetPropertyMap(string name) { return Find(name) is IPropertyMap; }
        public bool CanGetPropertyList(string name) { return Find(name) is IPropertyList; }

        /// <summary>
        /// The plain getters go through Need, so a missing name throws KeyNotFoundException before
        /// any conversion is tried.
        /// </summary>
        public bool GetBool(string name) { return SSTValue.ToBool(Need(name), name); }
        public int GetInt(string name) { return SSTValue.ToInt(Need(name), name); }
        public long GetLong(string name) { return SSTValue.ToLong(Need(name), name); }
        public double GetDouble(string name) { return SSTValue.ToDouble(Need(name), name); }
        // A missing or empty date reads as MinValue, which StrataSyncManager2.GetMetadata relies on.
        public DateTimeOffset GetDate(string name) { object value = Find(name); return value == null ? DateTimeOffset.MinValue : SSTValue.ToDate(value, name); }

        /// <summary>
        /// A missing name and a stored null both read as null here.
        /// </summary>
        public string GetString(string name) { return As<string>(name); }
        public IPropertyMap GetPropertyMap(string name) { return As<IPropertyMap>(name); }
        public IPropertyList GetPropertyList(string name) { return As<IPropertyList>(name); }

        public void SetBool(string name, bool value) { Set(name, value); }
        public void SetInt(string name, int value) { Set(name, value); }
        public void SetLong(string name, long value) { Set(name, value); }
        public void SetDouble(string name, double value) { Set(name, value); }
        public void SetString(string name, string value) { Set(name, value); }
        public void SetDate(string name, DateTimeOffset value) { Set(name, value); }

        public IPropertyMap SetNewPropertyMap(string name)
        {
            var map = new PropertyMap();
            Set(name, map);
            return map;
        }

        public IPropertyList SetNewPropertyList(string name)
        {
            var list = new PropertyList();
            Set(name, list);
            return list;
        }

        /// <summary>Copies every entry of other into this map, replacing entries of the same name.</summary>
        public void CopyFrom(IPropertyMap other) { SSTUtils.Merge(other, this); }

        public void ReadJSON(string file) { SSTUtils.ReadJSON(file, this); }

        public void ReadJSON(Stream stream)
        {
            // The reader detects a byte order mark and falls back to UTF-8 when there is none. It
            // also leaves the caller's stream open when it is disposed.
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
                SSTUtils.ReadJSONString(reader.ReadToEnd(), this);
        }

        public void WriteJSON(string file) { SSTUtils.WriteJSON(this, file); }

        public void WriteJSON(StringBuilder sb, bool indent) { SSTUtils.WriteJSON(this, sb, indent); }

        public string ToJSONString() { return SSTUtils.ToJSONString(this); }
        public string ToJSONString(bool indent) { return SSTUtils.ToJSONString(this, indent); }

        public override string ToString() { return ToJSONString(); }

        public IEnumerator<PropertyMapEntry> GetEnumerator()
        {
            // Enumerating a snapshot of the names lets the loop body call Set without breaking the
            // iteration. A value replaced under a name the loop has not reached yet is read at its
            // new value.
            foreach (string name in _names.ToArray())
                yield return new PropertyMapEntry(name, _values[name]);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        protected object Find(string name)
        {
            object value;
            // A null name gives null here, where the dictionary itself would throw
            // ArgumentNullException.
            return name != null && _values.TryGetValue(name, out value) ? value : null;
        }

        private object Need(string name)
        {
            object value;
            if (name == null || !_values.TryGetValue(name, out value))
                throw new KeyNotFoundException("Property not found: " + name);
            return value;
        }

        private T As<T>(string name) where T : class
        {
            object value = Find(name);
            if (value != null && !(value is T)) throw SSTValue.Mismatch(name, value, typeof(T).Name);
            return (T)value;
        }
    }
}
