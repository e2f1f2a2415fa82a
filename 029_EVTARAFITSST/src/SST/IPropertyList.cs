using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// An ordered list of SST values (the JSON array of a property map). Indexed getters throw
    /// ArgumentOutOfRangeException outside 0..Count-1.
    /// </summary>
    public interface IPropertyList : IEnumerable<object>
    {
        int Count { get; }

        bool CanGetPropertyMap(int index);

        int GetInt(int index);
        string GetString(int index);
        IPropertyMap GetPropertyMap(int index);

        /// <summary>Adds a value of any SST type (as enumerated from another map or list).</summary>
        void Add(object value);
        void AddInt(int value);
        void AddString(string value);
        /// <summary>Replaces the value at the index (0..Count-1) with the integer.</summary>
        void SetInt(int index, int value);
        IPropertyMap AddNewPropertyMap();
        IPropertyList AddNewPropertyList();
        IPropertyMap InsertNewPropertyMap(int index);

        List<string> AsStringList();

        string ToJSONString();
    }
}
