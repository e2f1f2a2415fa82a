using System.Collections.Generic;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// The view of a property map that mappable objects write to and read from. Nested objects
    /// and collections become nested maps and lists of maps.
    /// </summary>
    public interface IObjectMap
    {
        bool HasProperty(string name);

        bool GetBool(string name);
        int GetInt(string name);
        double GetDouble(string name);
        string GetString(string name);

        void SetBool(string name, bool value);
        void SetInt(string name, int value);
        void SetDouble(string name, double value);
        void SetString(string name, string value);

        /// <summary>The object stored under name, built by T's IObjectMap constructor or a type mapper; default(T) when absent.</summary>
        T GetObject<T>(string name);

        void SetObject<T>(string name, T value);

        /// <summary>The objects stored under name; empty when absent.</summary>
        IEnumerable<T> GetCollection<T>(string name);

        void SetCollection<T>(string name, IEnumerable<T> items);
    }
}
