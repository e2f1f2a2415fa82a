using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Values of dependency properties of named controls kept between runs (in <see cref="SimpleStorage.Default"/>),
    /// e.g. the state of a check box. GetValue returns DependencyProperty.UnsetValue for a value never stored, and
    /// always while <see cref="SimulateClearedData"/> is set.
    /// </summary>
    public static class PersistentProperties
    {
        private const string StorageKey = "PersistentProperties";

        /// <summary>Makes every value read as never stored (for trying a first start).</summary>
        public static bool SimulateClearedData { get; set; }

        private static Dictionary<string, object> Values
        {
            get
            {
                var values = SimpleStorage.Default[StorageKey] as Dictionary<string, object>;
                if (values == null) SimpleStorage.Default[StorageKey] = values = new Dictionary<string, object>();
                return values;
            }
        }

        private static string MakeKey(string key, DependencyProperty property)
        {
            return key + "|" + property.OwnerType.FullName + "." + property.Name;
        }

        public static object GetValue(string key, DependencyProperty property)
        {
            object value;
            if (SimulateClearedData || !Values.TryGetValue(MakeKey(key, property), out value)) return DependencyProperty.UnsetValue;
            return value;
        }

        public static void SetValue(string key, DependencyProperty property, object value)
        {
            Values[MakeKey(key, property)] = value;
            SimpleStorage.Default.Save();
        }

        public static void ClearAllProperties()
        {
            Values.Clear();
            SimpleStorage.Default.Save();
        }

        public static void SaveToStream(Stream stream)
        {
            new BinaryFormatter().Serialize(stream, new Dictionary<string, object>(Values));
        }

        /// <summary>Replaces the stored values with those of the stream.</summary>
        public static void LoadFromStream(Stream stream)
        {
            var loaded = (Dictionary<string, object>)new BinaryFormatter().Deserialize(stream);
            SimpleStorage.Default[StorageKey] = loaded;
            SimpleStorage.Default.Save();
        }
    }

    /// <summary>
    /// File open/save dialogs; the chosen path is kept in <see cref="SelectedPath"/>.
    /// </summary>
    public static class FileDialogs
    {
        public static string SelectedPath { get; set; }

        public static string Filter { get; set; }

        public static bool OpenFile()
        {
            return Show(new Microsoft.Win32.OpenFileDialog { CheckFileExists = true });
        }

        public static bool SaveFile()
        {
            return Show(new Microsoft.Win32.SaveFileDialog { OverwritePrompt = true });
        }

        private static bool Show(Microsoft.Win32.FileDialog dialog)
        {
            if (!string.IsNullOrEmpty(Filter)) dialog.Filter = Filter;
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(SelectedPath);
                dialog.FileName = Path.GetFileName(SelectedPath);
            }
            if (dialog.ShowDialog() != true) return false;
            SelectedPath = dialog.FileName;
            return true;
        }
    }
}
