/*
 * Stores named values of any type in a string-keyed dictionary and reads them back either raw or
 * converted to string, bool, int or double with the invariant culture. IPropertyBag is the
 * contract, and PropertyBag adds a generic getter, Clear and CopyFrom. Missing names read as null
 * or the type's default rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Named values of any type.
    /// </summary>
    public interface IPropertyBag
    {
        int PropertyCount { get; }
        IEnumerable<string> PropertyNames { get; }
        bool HasProperty(string name);
        object Get(string name);
        void Set(string name, object value);
        bool Remove(string name);
        string GetString(string name);
        bool GetBool(string name);
        int GetInt32(string name);
        double GetDouble(string name);
        void CopyFrom(IPropertyBag other);
    }

    /// <summary>
    /// Named values of any type. The typed getters convert stored values (strings are parsed invariantly) and
    /// return the type's default for a missing name.
    /// </summary>
    [Serializable]
    public class PropertyBag : IPropertyBag
    {
        /// <summary>
        /// Uses the default comparer, so names are case-sensitive, and a null name throws from the
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public int PropertyCount
        {
            get { return _values.Count; }
        }

        public IEnumerable<string> PropertyNames
        {
            // Returns a copy of the keys, so setting values while enumerating the names, or
            // calling CopyFrom with this bag itself, does not break the enumeration.
            get { return new List<string>(_values.Keys); }
        }

        public bool HasProperty(string name)
        {
            return _values.ContainsKey(name);
        }

        public object Get(string name)
        {
            object value;
            // A missing name and a stored null both give null; use HasProperty to tell them apart.
            return _values.TryGetValue(name, out value) ? value : null;
        }

        public T Get<T>(string name)
        {
            object value = Get(name);
            if (value == null) return default(T);
            if (value is T) return (T)value;
            // Only reached when the stored value is not already a T; for example, a stored "3.5"
            // read as double gives 3.5, while a value that cannot be converted throws from
            // ChangeType.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public void Set(string name, object value)
        {
            _values[name] = value;
        }

        public bool Remove(string name)
        {
            return _values.Remove(name);
        }

        public void Clear()
        {
            _values.Clear();
        }

        public string GetString(string name)
        {
            object value = Get(name);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(string name)
        {
            object value = Get(name);
            if (value is string) return MiscUtils.TryParseBool((string)value, false);
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public int GetInt32(string name)
        {
            object value = Get(name);
            if (value is string) return MiscUtils.TryParseInt((string)value, 0);
            // Non-string numbers go through Convert, which rounds halves to even (2.5 gives 2) and
            // throws OverflowException outside the Int32 range.
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public double GetDouble(string name)
        {
            object value = Get(name);
            if (value is string) return MiscUtils.TryParseDouble((string)value, 0.0);
            return value == null ? 0.0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Copies (overwrites) every property of the other bag into this one.</summary>
        public void CopyFrom(IPropertyBag other)
        {
            if (other == null) return;
            foreach (string name in other.PropertyNames) Set(name, other.Get(name));
        }
    }
}
