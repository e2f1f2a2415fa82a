using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// A tree of named values (bool, int, long, double, string, date, nested maps and lists) that
    /// reads from and writes to JSON. Getters of reference values (string, map, list) give null for
    /// a missing name; getters of plain values throw KeyNotFoundException, so callers test with
    /// CanGetXxx first. A value of another type throws InvalidCastException.
    /// </summary>
    public interface IPropertyMap : IEnumerable<PropertyMapEntry>
    {
        int PropertyCount { get; }
        IEnumerable<string> PropertyNames { get; }

        bool HasProperty(string name);
        SSTType GetPropertyType(string name);
        /// <summary>Sets a value of any SST type (as enumerated from another map or list).</summary>
        void Set(string name, object value);

        bool CanGetBool(string name);
        bool CanGetInt(string name);
        bool CanGetString(string name);
        bool CanGetDate(string name);
        bool CanGetPropertyMap(string name);
        bool CanGetPropertyList(string name);

        bool GetBool(string name);
        int GetInt(string name);
        long GetLong(string name);
        double GetDouble(string name);
        string GetString(string name);
        DateTimeOffset GetDate(string name);
        IPropertyMap GetPropertyMap(string name);
        IPropertyList GetPropertyList(string name);

        void SetBool(string name, bool value);
        void SetInt(string name, int value);
        void SetLong(string name, long value);
        void SetDouble(string name, double value);
        void SetString(string name, string value);
        void SetDate(string name, DateTimeOffset value);
        IPropertyMap SetNewPropertyMap(string name);
        IPropertyList SetNewPropertyList(string name);

        string ToJSONString();
        string ToJSONString(bool indent);
    }
}
