/*
 * Finds plugin types in plugin directories and hands them to the application through a lazily
 * created single instance. DiscoverPlugins only loads assemblies whose attribute type names
 * include PluginAssemblyAttribute. It first deletes and skips any whose metadata expiration date
 * has passed. It then collects public classes with parameterless constructors implementing
 * IWindowPlugin, IApplicationPlugin or IUnityConfigPlugin, and appends them, sorted, to shared
 * sets. LoadPlugins must follow discovery: it passes the window and application sets to
 * ApplicationImpl, creating it on the first call or adding new types and re-initializing on later
 * ones. File paths already examined are remembered, so repeated discovery skips them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.UI;
using log4net;
using Microsoft.Practices.Unity;
using Assembly = System.Reflection.Assembly;

namespace EVTARA.FIT.FiberChek.Automation
{
    /// <summary>
    /// Handles the workflow of scanning for, discovering, and loading plugin assemblies.
    /// </summary>
    public class PluginManager
    {
        private static PluginManager _Instance = null;
        /// <summary>
        /// Created on first access. The private constructor makes this the only way to obtain an
        /// instance.
        /// </summary>
        public static PluginManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new PluginManager();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// These sets grow across every DiscoverPlugins call and are not cleared here.
        /// </summary>
        private Set<Type> _windowPluginTypes;
        private Set<Type> _appPluginTypes;
        private Set<Type> _configPluginTypes;

        //Keep track of plugin assembly files we've seen, this way we don't have
        //to load the assembly more than once, which is expensive.
        private Set<string> _pluginAssyFiles;    //file paths

        private Set<string> _loadedPluginAssyNames;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(PluginManager));


        private PluginManager()
        {
            _windowPluginTypes = new Set<Type>();
            _appPluginTypes = new Set<Type>();
            _configPluginTypes = new Set<Type>();
            _pluginAssyFiles = new Set<string>();
        }

        public Set<Type> WindowPluginTypes { get { return _windowPluginTypes; } }
        public Set<Type> AppPluginTypes { get { return _appPluginTypes; } }
        public Set<Type> ConfigPluginTypes { get { return _configPluginTypes; } }


        /// <summary>
        /// Becomes true only after LoadPlugins finds at least one window or application plugin
        /// type.
        /// </summary>
        public bool HasLoadedPlugins { get; private set; }


        /// <summary>
        /// Scans the configured plugin directory, then the Plugins folder under the app data
        /// directory, unless plugins are disabled. Results from both scans are added to the same
        /// sets.
        /// </summary>
        public void DiscoverPlugins()
        {
            if (FCProEnvironment.DisablePlugins)
            {
                Logger.Debug("Plugins Disabled");
                return;
            }

            Logger.Debug("Discovering Plugins...");
            string pluginDir = FCProEnvironment.PluginDirectory;
            DiscoverPlugins(pluginDir);
            DiscoverPlugins(Path.Combine(FCProEnvironment.AppDataDirectory, "Plugins"));
        }

        private void DiscoverPlugins(string pluginDir)
        {
            List<Assembly> pluginAssemblies = new List<Assembly>();
            if (Directory.Exists(pluginDir))
            {
                // Duplicate detection is by the exact path string returned here, .dll files first
                // and then .exe.
                foreach (string assyFilePath in Directory.GetFiles(pluginDir, "*.dll").Concat(Directory.GetFiles(pluginDir, "*.exe")))
                {
                    //Check to see whether we've seen this file before. If so, skip this step -- the plugin assembly
                    //will already have been loaded by .NET
                    if (!_pluginAssyFiles.Contains(assyFilePath))
                    {
                        // Recorded before the attempt, so a file that fails to load or is expired
                        // is not examined again in this process.
                        _pluginAssyFiles.Add(assyFilePath);
                        try
                        {
                            // Attribute types may live beside the plugin or beside this assembly,
                            // so both folders are offered for resolving them.
                            string[] referenceDirs = new[] {pluginDir, Path.GetDirectoryName(typeof (PluginManager).Assembly.Location)};
                            string[] attrTypeNames = AssemblyAttributeReader.GetAttributeTypeNames(assyFilePath, referenceDirs);
                            if (attrTypeNames != null && attrTypeNames.Contains(typeof(PluginAssemblyAttribute).FullName))
                            {
                                // Expiration is checked only for assemblies that carry metadata.
                                // The continue below skips LoadFrom, so an expired plugin is never
                                // loaded.
                                if (attrTypeNames.Contains(typeof(AssemblyMetadataAttribute).FullName))
                                {
                                    IDictionary<string, string> metadata = AssemblyAttributeReader.GetAssemblyMetadata(assyFilePath, referenceDirs);
                                    if (metadata.Count > 0)
                                    {
                                        Logger.DebugFormat("Metadata for assembly file {0}:", Path.GetFileName(assyFilePath));
                                        foreach (KeyValuePair<string, string> kvp in metadata)
                                        {
                                            Logger.DebugFormat("    key = \"{0}\", value = \"{1}\"", kvp.Key, kvp.Value);
                                        }
                                    }

                                    bool expired = EnforceExpirationDate(metadata, assyFilePath);
                                    if (expired)
                                        continue;

                                }
                                Assembly pluginAssy = Assembly.LoadFrom(assyFilePath);
                                pluginAssemblies.Add(pluginAssy);
                                Logger.DebugFormat("Discovered plugin assembly: \"{0}\"", pluginAssy.FullName);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing file is logged and skipped; other files in the directory
                            // are still processed.
                            Logger.Warn(string.Format("Error loading plugin assembly from file \"{0}\"", assyFilePath), ex);
                        }
                    }
                }
            }

			var windowPlugins = new List<Type>();
            var appPlugins = new List<Type>();
            var configPlugins = new List<Type>();

            foreach (Assembly assy in pluginAssemblies)
            {
				Type[] types = null;
				try
				{
					types = assy.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					// When some types fail to load, the loadable ones are still used. The failed
					// entries are null, and FindPluginTypes filters them out.
					types = ex.Types;
				}

                // The same lists are shared across all assemblies in this scan, so a type already
                // collected is not counted twice.
                int numWindowPlugins = FindPluginTypes<IWindowPlugin>(types, windowPlugins);
                int numAppPlugins = FindPluginTypes<IApplicationPlugin>(types, appPlugins);
                int numConfigPlugins = FindPluginTypes<IUnityConfigPlugin>(types, configPlugins);

                if (numWindowPlugins == 0)
                    Logger.DebugFormat("No suitable types implementing {0} found in assembly \"{1}\"", typeof(IWindowPlugin).Name, assy);
                else
                    Logger.DebugFormat("{0} type(s) implementing {1} found in assembly \"{2}\"", numWindowPlugins, typeof(IWindowPlugin).Name, assy);

                if (numAppPlugins == 0)
                    Logger.DebugFormat("No suitable types implementing {0} found in assembly \"{1}\"", typeof(IApplicationPlugin).Name, assy);
                else
                    Logger.DebugFormat("{0} type(s) implementing {1} found in assembly \"{2}\"", numAppPlugins, typeof(IApplicationPlugin).Name, assy);

                if (numConfigPlugins > 0)
                    Logger.DebugFormat("{0} type(s) implementing {1} found in assembly \"{2}\"", numConfigPlugins, typeof(IUnityConfigPlugin).Name, assy);
            }

            // Types without PluginSortIndexAttribute get int.MaxValue and so sort after every
            // indexed type; ties fall back to full name. Example: X with index 2, Y with index 0
            // and Z with none order as Y, X, Z.
            Func<Type, int> getSortIndex = t =>
            {
                int sortIdx = int.MaxValue;

                PluginSortIndexAttribute attr = (PluginSortIndexAttribute)Attribute.GetCustomAttribute(t, typeof(PluginSortIndexAttribute));
                if (attr != null)
                    sortIdx = attr.SortIndex;

                return sortIdx;
            };
            windowPlugins = windowPlugins.OrderBy(getSortIndex).ThenBy(t => t.FullName).ToList();
            appPlugins = appPlugins.OrderBy(getSortIndex).ThenBy(t => t.FullName).ToList();
            configPlugins = configPlugins.OrderBy(getSortIndex).ThenBy(t => t.FullName).ToList();

            // The message tells a directory that yielded nothing on the first scan apart from one
            // scanned after earlier scans already found plugins.
            if(windowPlugins.Count + appPlugins.Count == 0)
            {
                if(_windowPluginTypes.Count + _appPluginTypes.Count == 0)
                    Logger.DebugFormat("No plugins found in \"{0}\".", pluginDir);
                else
                    Logger.DebugFormat("No new plugins found in \"{0}\".", pluginDir);
            }

            // The sorted order holds only within this scan; these types come after those from
            // earlier scans.
            _windowPluginTypes.AddRange(windowPlugins);
            _appPluginTypes.AddRange(appPlugins);
            _configPluginTypes.AddRange(configPlugins);

            //Add plugin folder to the probing path so all required assemblies are found for loading configurator dll.
            if (windowPlugins.Count + appPlugins.Count > 0 && Directory.Exists(pluginDir))
                AssemblyResolveHelper.AddAssemblyDirectory(pluginDir);
        }

        /// <summary>
        /// A missing or unparsable ExpirationDate counts as not expired. A parsed value is compared
        /// with local time. If the delete fails, the warning is logged and the file is still
        /// reported as expired, so it is skipped for this run.
        /// </summary>
        private bool EnforceExpirationDate(IDictionary<string, string> metadata, string assyFilePath)
        {
            bool expired = false;

            string expDateStr = metadata.Get("ExpirationDate");
            DateTime expDate;
            if(expDateStr != null && DateTime.TryParse(expDateStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out expDate) && DateTime.Now > expDate)
            {
                expired = true;
                Logger.DebugFormat("Plugin assembly {0} expired on {1}. Deleting...",  Path.GetFileName(assyFilePath), expDateStr);

                try
                {
                    File.Delete(assyFilePath);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Error deleting expired assembly", ex);
                }
            }

            return expired;
        }

        /// <summary>
        /// Does nothing when neither window nor application plugins were found; config plugin types
        /// are not passed on here. On later calls, only types not yet present are added, and
        /// application plugins are initialized before window plugins.
        /// </summary>
        public void LoadPlugins()
        {
            if (_windowPluginTypes.Count > 0 || _appPluginTypes.Count > 0)
            {
                if (ApplicationImpl.Instance == null)
                {
                    new ApplicationImpl((UI.App)System.Windows.Application.Current, _appPluginTypes, _windowPluginTypes); //will set the static instance
                }
                else
                {
                    foreach (Type pluginType in _windowPluginTypes)
                    {
                        if (!ApplicationImpl.Instance.WindowPlugins.Contains(pluginType))
                            ApplicationImpl.Instance.WindowPlugins.Add(pluginType);
                    }
                    foreach (Type pluginType in _appPluginTypes)
                    {
                        if (!ApplicationImpl.Instance.ApplicationPlugins.Contains(pluginType))
                            ApplicationImpl.Instance.ApplicationPlugins.Add(pluginType);
                    }

                    ApplicationImpl.Instance.InitAppPlugins();
                    ApplicationImpl.Instance.InitWindowPlugins();
                }

                HasLoadedPlugins = true;
            }
        }

        /// <summary>
        /// Reports only plugins that ApplicationImpl actually initialized, as assembly file names
        /// without extension and without duplicates. Windows that are not WindowImpl contribute
        /// nothing.
        /// </summary>
        public IEnumerable<string> GetLoadedPluginAssyNames()
        {
            if (ApplicationImpl.Instance == null)
                return new string[0];

            List<Type> pluginTypes = new List<Type>(ApplicationImpl.Instance.InitializedAppPlugins);
            foreach (WindowImpl window in ApplicationImpl.Instance.Windows.OfType<WindowImpl>())
            {
                pluginTypes.AddRange(window.InitializedPlugins);
            }

            return pluginTypes.Select(t => System.IO.Path.GetFileNameWithoutExtension(t.Assembly.Location)).Distinct();
        }

        /// <summary>
        /// Unlike GetLoadedPluginAssyNames, this covers every discovered application and window
        /// type, initialized or not.
        /// </summary>
        public string[] GetPluginAssyNames()
        {
            return (from t in AppPluginTypes.Concat(WindowPluginTypes) select Path.GetFileNameWithoutExtension(t.Assembly.Location)).Distinct().ToArray();
        }

        /// <summary>
        /// A type qualifies if it is a non-null public class that implements T, directly or through
        /// a base type, and has a public parameterless constructor. The return value counts only
        /// types newly added to pluginTypes.
        /// </summary>
        public static int FindPluginTypes<T>(IEnumerable<Type> types, ICollection<Type> pluginTypes)
        {
            int numFound = 0;
            foreach(Type type in types.Where(t => t != null && t.IsClass && t.IsPublic))
            {
                if (type.GetInterfaces().Contains(typeof(T)) && !pluginTypes.Contains(type) && type.GetConstructor(new Type[0]) != null)
                {
                    pluginTypes.Add(type);
                    numFound++;
                }
            }
            return numFound;
        }

        /// <summary>
        /// Only this assembly's folder is used to resolve attribute types. There is no expiration
        /// check, no path memory and no type scan; matching assemblies are simply loaded and
        /// returned.
        /// </summary>
        public static IList<Assembly> FindPluginAssemblies(IEnumerable<string> assemblyFiles)
        {
            var ret = new List<Assembly>();

            foreach (string assemblyFile in assemblyFiles)
            {
                try
                {
                    var referenceDirs = new[] { Path.GetDirectoryName(typeof(PluginManager).Assembly.Location) };
                    string[] attrTypeNames = AssemblyAttributeReader.GetAttributeTypeNames(assemblyFile, referenceDirs);
                    if (attrTypeNames != null && attrTypeNames.Contains(typeof(PluginAssemblyAttribute).FullName))
                    {
                        var pluginAssy = Assembly.LoadFrom(assemblyFile);
                        ret.Add(pluginAssy);
                    }
                }
                catch (BadImageFormatException)
                {
                    // Ignore this error, since we are just trying to load plug-in assemblies 
                    // in supplied assemblyFiles, which we don't bother to filter here and
                    // some of which could be unmanaged assemblies (and therefore cannot be loaded).
                }
                catch (Exception ex)
                {
                    Logger.Warn(string.Format("Error loading plugin assembly from file \"{0}\"", assemblyFile), ex);
                }
            }

            return ret;
        }
    }
}
