using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Named values of a program kept between runs: <see cref="Default"/> is loaded from a file in the user's local
    /// application data folder (a folder named after the program) and written back by <see cref="Save"/>.
    /// Values must be serializable.
    /// </summary>
    public class SimpleStorage
    {
        private static SimpleStorage _default;
        private readonly string _filePath;
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public SimpleStorage(string filePath)
        {
            _filePath = filePath;
            Load();
        }

        public static SimpleStorage Default
        {
            get
            {
                if (_default == null)
                {
                    Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), entry.GetName().Name);
                    _default = new SimpleStorage(Path.Combine(folder, "SimpleStorage.dat"));
                }
                return _default;
            }
        }

        /// <summary>The stored value, or null.</summary>
        public object this[string key]
        {
            get
            {
                object value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
            set { _values[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _values.Remove(key);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            using (var stream = File.Create(_filePath)) new BinaryFormatter().Serialize(stream, _values);
        }

        private void Load()
        {
            if (!File.Exists(_filePath)) return;
            try
            {
                using (var stream = File.OpenRead(_filePath)) _values = (Dictionary<string, object>)new BinaryFormatter().Deserialize(stream);
            }
            catch (Exception)
            {
                // An unreadable file (older format, damaged) starts the storage empty.
                _values = new Dictionary<string, object>();
            }
        }
    }
}
