/*
 * Keeps one shared registry of plugin assemblies and builds plugin objects from them. LoadSettings
 * reads a JSON file with the global flags, the plugin directory and each file's enabled state.
 * DiscoverPlugins scans the directory for .dll and .exe files that carry PluginAssemblyAttribute.
 * It then loads each enabled one and records its public classes that implement IFITCommTestPlugin
 * and have a parameterless constructor. ConstructPlugins creates instances of those classes.
 * _pluginMap and _pluginList hold the same PluginInfo objects, and calling LoadSettings before
 * DiscoverPlugins lets saved states and the Directory setting take effect before the scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Collections.ObjectModel;
using EVTARA.FIT.SST;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using log4net;
using System.Reflection;

namespace EVTARA.FIT.Engineering.Automation
{
    public class PluginManager2
    {
        private static PluginManager2 _Instance;
        /// <summary>
        /// Created on first access; every caller shares this one instance and the plugin lists it
        /// holds.
        /// </summary>
        public static PluginManager2 Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new PluginManager2();
                }
                return _Instance;
            }
        }

        private static ILog Logger = LogManager.GetLogger(typeof(PluginManager2));

        private HashSet<string> _pluginDirFiles; //A list of all *.dll files found in plugin directory
        /// <summary>
        /// Holds the same PluginInfo objects as _pluginMap, in the order they were added; adds and
        /// removes show up through Plugins.
        /// </summary>
        private ObservableCollection<PluginInfo> _pluginList;
        /// <summary>
        /// Keyed by full file path; LoadSettings and DiscoverPlugins must build the same key for
        /// one file, or it gets two entries.
        /// </summary>
        private Dictionary<string, PluginInfo> _pluginMap;
        /// <summary>
        /// SaveSettings writes into this map, so other keys from the loaded file are written back
        /// out unchanged.
        /// </summary>
        private IPropertyMap _settings;

        /// <summary>
        /// These defaults hold until LoadSettings overrides them: plugins on, newly found plugins
        /// enabled, and the Plugins folder under the working directory at the time of first access.
        /// </summary>
        private PluginManager2()
        {
            _pluginDirFiles = new HashSet<string>();
            _pluginList = new ObservableCollection<PluginInfo>();
            this.Plugins = new ReadOnlyObservableCollection<PluginInfo>(_pluginList);
            _pluginMap = new Dictionary<string, PluginInfo>(new CaseInsensitiveStringComparer());
            this.IsEnabled = true;
            this.EnableNewPluginsByDefault = true;
            this.PluginDirectory = Path.Combine(Environment.CurrentDirectory, "Plugins");
        }

        //Indicates whether plugins are enabled or disabled
        public bool IsEnabled
        {
            get;
            set;
        }

        public string PluginDirectory
        {
            get;
            set;
        }

        public bool EnableNewPluginsByDefault
        {
            get;
            set;
        }


        /// <summary>
        /// Read-only view over _pluginList, so it reflects later additions and removals.
        /// </summary>
        public ReadOnlyObservableCollection<PluginInfo> Plugins
        {
            get;
            private set;
        }

        /// <summary>
        /// Only entries that no scan has marked Validated are removed, such as those created from
        /// settings for files that were never found. Removal uses FilePath as the map key.
        /// </summary>
        public void RemoveInactivePlugin(PluginInfo plugin)
        {
            if (plugin.Validated == false)
            {
                _pluginMap.Remove(plugin.FilePath);
                _pluginList.Remove(plugin);
            }
        }

        /// <summary>
        /// Replaces any earlier settings map. If the file is missing, the current property values
        /// stay as they are. Directory is read before the Plugins section, so per-plugin paths are
        /// built with the loaded directory. For Directory "D" and entry "a.dll", the key is
        /// Path.Combine("D", "a.dll").
        /// </summary>
        public void LoadSettings(string settingsFilePath)
        {

            _settings = new PropertyMap();
            //Load the settings file in JSON
            //If the file does not exist, start fresh
            if (File.Exists(settingsFilePath))
            {
                SSTUtils.ReadJSON(settingsFilePath, _settings);
            }

            if (_settings.CanGetBool("IsEnabled"))
            {
                this.IsEnabled = _settings.GetBool("IsEnabled");
            }

            if (_settings.CanGetBool("EnableNewPluginsByDefault"))
            {
                this.EnableNewPluginsByDefault = _settings.GetBool("EnableNewPluginsByDefault");
            }

            if (_settings.CanGetString("Directory"))
            {
                this.PluginDirectory = _settings.GetString("Directory");
            }

            // Each name in this section is a file name, not a path. Its value is a map, and
            // entries without a boolean IsEnabled are skipped.
            IPropertyMap plugins = _settings.GetPropertyMap("Plugins");
            if (plugins != null)
            {
                foreach (string pluginFilename in plugins.PropertyNames)
                {
                    string pluginFilePath = Path.Combine(this.PluginDirectory, pluginFilename);

                    //Check if plugin entry exists in configuration map
                    IPropertyMap pluginMap = plugins.GetPropertyMap(pluginFilename);
                    if (pluginMap != null && pluginMap.CanGetBool("IsEnabled"))
                    {
                        if (_pluginMap.ContainsKey(pluginFilePath))
                        {
                            _pluginMap[pluginFilePath].IsEnabled = pluginMap.GetBool("IsEnabled");
                        }
                        else
                        {
                            // An entry created only from settings has its name without the
                            // extension and no description. Validated is left unset here, so
                            // LoadPlugins ignores it until DiscoverPlugins finds the file.
                            PluginInfo plugin = new PluginInfo();
                            plugin.IsEnabled = pluginMap.GetBool("IsEnabled");
                            plugin.Name = Path.GetFileNameWithoutExtension(pluginFilename);
                            plugin.FilePath = pluginFilePath;

                            _pluginMap.Add(pluginFilePath, plugin);
                            _pluginList.Add(plugin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the flags and per-plugin states back into the settings map and then to JSON. It
        /// creates the map if LoadSettings was never called.
        /// </summary>
        public void SaveSettings(string filePath)
        {
            if (_settings == null)
            {
                _settings = new PropertyMap();
            }

            _settings.SetBool("IsEnabled", this.IsEnabled);
            _settings.SetBool("EnableNewPluginsByDefault", this.EnableNewPluginsByDefault);

            string currentDir = Path.Combine(Environment.CurrentDirectory, "Plugins");
            // An empty or blank directory becomes ".", the working directory, and this change
            // stays on the property after saving.
            if (this.PluginDirectory.IsNullOrWhiteSpace())
            {
                this.PluginDirectory = ".";
            }

            // DirectoryInfo resolves a relative path against the current directory. A value such
            // as "Plugins" therefore matches the default, and no Directory key is written for it.
            if (new DirectoryInfo(this.PluginDirectory).FullName.EqualsIgnoreCase(currentDir) == false)
            {
                _settings.SetString("Directory", this.PluginDirectory);
            }
            

            //Iterate through plugin list
            IPropertyMap plugins = _settings.SetNewPropertyMap("Plugins");
            foreach (PluginInfo plugin in _pluginList)
            {
                string pluginFileName = Path.GetFileName(plugin.FilePath);
                plugins.SetNewPropertyMap(pluginFileName).SetBool("IsEnabled", plugin.IsEnabled);
            }

            SSTUtils.WriteJSON(_settings, filePath);
        }

        /// <summary>
        /// Does nothing while IsEnabled is false. Repeated calls only inspect files not seen
        /// before, and LoadPlugins skips entries that are already loaded or that failed to load.
        /// </summary>
        public void DiscoverPlugins()
        {
            if (this.IsEnabled == false)
            {
                Logger.Debug("PluginManager disabled.");
                return;
            }
            Logger.Debug("Discovering Plugins...");
            DiscoverPlugins(this.PluginDirectory);
            LoadPlugins();
        }

        /// <summary>
        /// File.Copy is called without overwrite, so it throws if the target file already exists.
        /// The rescan then registers the file even when IsEnabled is false, but it does not call
        /// LoadPlugins. The new plugin has no types until DiscoverPlugins runs.
        /// </summary>
        public void AddPlugin(string filePath)
        {
            string destPath = Path.Combine(PluginDirectory, Path.GetFileName(filePath));
            File.Copy(filePath, destPath);

            DiscoverPlugins(PluginDirectory);            
        }

        /// <summary>
        /// Discovers all plugins under the specified directory
        /// </summary>
        /// <param name="pluginDir">The directory to search for plugins in</param>
        private void DiscoverPlugins(string pluginDir)
        {
            if (Directory.Exists(pluginDir))
            {
                // Directory.GetFiles returns paths that start with pluginDir as it was passed in.
                // These match the keys that LoadSettings builds with Path.Combine on the same
                // directory string.
                string[] pluginFiles = Directory.GetFiles(pluginDir, "*.dll").Concat(Directory.GetFiles(pluginDir, "*.exe")).ToArray();
                foreach (string pluginFile in pluginFiles)
                {
                    // Each path is inspected at most once for the life of the instance. Files
                    // found not to be plugins are recorded too, so they are skipped on later
                    // scans.
                    if (_pluginDirFiles.Contains(pluginFile) == false)
                    {
                        _pluginDirFiles.Add(pluginFile);
                        //Check if it's a plugin assembly
                        string[] searchDirs = new string[] { pluginDir, Path.GetDirectoryName(typeof(PluginManager2).Assembly.Location) };
                        // The plugin directory and the folder of this assembly are passed to the
                        // reader as search directories. A null result counts as not a plugin.
                        string[] assemblyAttributes = AssemblyAttributeReader.GetAttributeTypeNames(pluginFile, searchDirs);
                        if (assemblyAttributes != null && 
                            assemblyAttributes.Contains(typeof(PluginAssemblyAttribute).FullName))
                        {
                            //This is a plugin assembly
                            var fileInfo = FileVersionInfo.GetVersionInfo(pluginFile);
                            // The file's version resource supplies the name and description. A
                            // blank FileDescription falls back to the file name with its
                            // extension, whereas LoadSettings strips the extension.
                            string pluginName = fileInfo.FileDescription;
                            string pluginFileName = Path.GetFileName(pluginFile);
                            if (pluginName.IsNullOrWhiteSpace())
                            {
                                pluginName = pluginFileName; //Use file name as plugin name
                            }

                            // An entry that already came from settings keeps its saved IsEnabled.
                            // Only a file never seen before takes EnableNewPluginsByDefault.
                            if (_pluginMap.ContainsKey(pluginFile))
                            {
                                _pluginMap[pluginFile].Name = pluginName;
                                _pluginMap[pluginFile].Description = fileInfo.Comments;
                                _pluginMap[pluginFile].Validated = true; //Mark as validated
                            }
                            else
                            {
                                PluginInfo plugin = new PluginInfo();
                                plugin.Name = pluginName;
                                plugin.Description = fileInfo.Comments;
                                plugin.FilePath = pluginFile;
                                plugin.IsEnabled = this.EnableNewPluginsByDefault;
                                plugin.Validated = true; //Mark as validated

                                _pluginMap.Add(pluginFile, plugin);
                                _pluginList.Add(plugin);
                            }
                            Logger.DebugFormat("Discovered plugin assembly: \"{0}\"", pluginFileName);
                        }
                    }
                }
            }
        }

        private void ConfigureIsEnabled()
        {
            if (_settings == null)
            {
                return;
            }

            var pluginSettings = _settings.GetPropertyMap("Plugins");
            if (pluginSettings == null)
            {
                return;
            }

            Dictionary<string, bool> pluginMap = new Dictionary<string, bool>();
            foreach (string pluginFile in pluginSettings.PropertyNames)
            {
                pluginMap[pluginFile] = pluginSettings.GetBool(pluginFile);
            }

            
            foreach (PluginInfo plugin in _pluginList)
            {
                if (pluginMap.ContainsKey(plugin.Name))
                {
                    plugin.IsEnabled = pluginMap[plugin.Name];
                }
            }

            foreach (string name in pluginMap.Keys.Except(_pluginList.Select(p => p.Name)))
            {
                PluginInfo plugin = new PluginInfo();
                plugin.Name = name;
                plugin.FilePath = name; //Use name as path
                plugin.IsEnabled = pluginMap[name];
            }
        }

        /// <summary>
        /// Each entry is loaded at most once. An entry must be enabled, validated, have an existing
        /// file, and have neither an Assembly nor a recorded error, so a file that failed is not
        /// retried.
        /// </summary>
        private void LoadPlugins()
        {
            //Load the plugin assemblies and inspect for types that implement IFITCommTestPlugin interface

            foreach (PluginInfo plugin in _pluginList)
            {
                if (plugin.IsEnabled && plugin.FileExists && plugin.Validated && plugin.Assembly == null && plugin.AssemblyLoadError == null)
                {
                    //Load the assembly
                    try
                    {
                        plugin.Assembly = Assembly.LoadFrom(plugin.FilePath);
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(string.Format("Error loading plugin assembly from file \"{0}\"", plugin.FilePath), e);
                        // The error is stored on the entry, which keeps it out of later
                        // LoadPlugins calls. PluginTypes stays unset, so ConstructPlugins skips
                        // the entry.
                        plugin.AssemblyLoadError = e;
                        continue;
                    }

                    //Get the assembly types
                    Type[] assemblyTypes = null;
                    try
                    {
                        assemblyTypes = plugin.Assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // When some types fail to load, the types that did load are still used.
                        // The broken ones come back as nulls, which FindPluginTypes drops.
                        assemblyTypes = e.Types;
                    }

                    IList<Type> pluginTypes = FindPluginTypes<IFITCommTestPlugin>(assemblyTypes);
                    if (pluginTypes.Count == 0)
                    {
                        Logger.DebugFormat("No types implementing IFITCommTestPlugin found in assembly \"{0}\"", plugin.Assembly);
                    }
                    else
                    {
                        Logger.DebugFormat("{0} type(s) implementing IFITCommTestPlugin found in assembly \"{1}\"", pluginTypes.Count, plugin.Assembly);
                    }
                    // PluginTypes is set even when it is empty. ConstructPlugins checks both for
                    // null and for Count.
                    plugin.PluginTypes = new ReadOnlyCollection<Type>(pluginTypes);
                }
            }
        }

        /// <summary>
        /// Creates new instances on every call, one for each type of each enabled entry. Disabling
        /// an entry after loading stops it from being constructed here. If a constructor throws,
        /// the error is logged and that type is left out, so the result can be shorter than the
        /// number of types.
        /// </summary>
        public IList<IFITCommTestPlugin> ConstructPlugins()
        {
            List<IFITCommTestPlugin> plugins = new List<IFITCommTestPlugin>();
            foreach (PluginInfo plugin in _pluginList.Where(p => p.IsEnabled))
            {
                if (plugin.PluginTypes != null && plugin.PluginTypes.Count > 0)
                {
                    foreach (Type pluginType in plugin.PluginTypes)
                    {
                        //Check if there's a default constructor and invoke it
                        ConstructorInfo con = pluginType.GetConstructor(new Type[] { });
                        if (con != null)
                        {
                            try
                            {
                                Logger.DebugFormat("Constructing plugin type \"{0}\"", pluginType.AssemblyQualifiedName);
                                // The as cast leaves out any object that is not an
                                // IFITCommTestPlugin instead of throwing.
                                IFITCommTestPlugin pluginInstance = con.Invoke(new object[] { }) as IFITCommTestPlugin;
                                if (pluginInstance != null)
                                {
                                    plugins.Add(pluginInstance);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Warn(string.Format("Error initializing plugin type \"{0}\"", pluginType.AssemblyQualifiedName), e);
                            }
                        }
                    }
                }
            }

            return plugins;
        }

        /// <summary>
        /// Keeps top-level public classes whose interfaces include T, and GetInterfaces also lists
        /// inherited interfaces. A class that implements ICLIPlugin therefore qualifies through
        /// IFITCommTestPlugin. Each class must also have a public parameterless constructor.
        /// </summary>
        private static IList<Type> FindPluginTypes<T>(IEnumerable<Type> types)
        {
            List<Type> pluginTypes = new List<Type>();

            // Null entries from ReflectionTypeLoadException.Types are skipped here.
            foreach (Type type in types.Where(t => t != null && t.IsClass && t.IsPublic))
            {
                //Check if it contains the interface
                if (type.GetInterfaces().Contains(typeof(T)) && pluginTypes.Contains(type) == false)
                {
                    if (type.GetConstructor(new Type[] { }) != null)
                    {
                        //Add it if has a public default constructor
                        pluginTypes.Add(type);   
                    }
                }
            }
            return pluginTypes;
        }
    }
}
