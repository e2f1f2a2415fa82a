using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

namespace EVTARA.FIT.Engineering.Automation
{
    /// <summary>
    /// Plugin assembly attribute.
    /// Use it to mark assemblies that will be discovered and loaded
    /// by the plugin discovery and loading code.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class PluginAssemblyAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple is false, so an assembly carries this marker at most once.
        /// </summary>
        public PluginAssemblyAttribute()
            : base()
        {
        }
    }

    /// <summary>
    /// Plugin info object
    /// </summary>
    public class PluginInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Checked on every access, so it reflects the current file system rather than the state at
        /// load time. A null FilePath yields false.
        /// </summary>
        public bool FileExists
        {
            get
            {
                // Returns true if file exists.
                return File.Exists(FilePath);
            }
        }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// The setter is internal, so only this assembly can mark a plugin as validated.
        /// </summary>
        public bool Validated { get; internal set; }

        /// <summary>
        /// Assembly corresponding to the plugin.
        /// </summary>
        public Assembly Assembly { get; set; }

        /// <summary>
        /// Error encountered while loading the assembly.
        /// </summary>
        public Exception AssemblyLoadError { get; set; }

        /// <summary>
        /// Types in this plugin.
        /// </summary>
        public ReadOnlyCollection<Type> PluginTypes { get; set; }
    }
}
