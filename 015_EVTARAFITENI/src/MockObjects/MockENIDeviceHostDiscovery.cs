/*
 * Simulates device arrival and removal from an INI file that maps each key to a device config file
 * and a storage folder. LoadConfig parses the Devices section and reconciles the result with the
 * current dictionary. Keys that disappeared raise ItemRemoved, keys that remain get their storage
 * folder reloaded, and new keys get a MockENIDeviceHost built and raise ItemArrived. A
 * FileSystemWatcher on the config file calls LoadConfig again after each write, so edits take
 * effect while running. _lock serializes those reloads with GetAvailableItems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;


namespace EVTARA.FIT.ENI.MockObjects
{
    public class MockENIDeviceHostDiscovery : IENIDeviceHostDiscovery2
    {
        #region Fields

        /// <summary>
        /// Keyed by the INI entry key, which also becomes each host's ConnectionPathID.
        /// </summary>
        private Dictionary<string, MockENIDeviceHost> _devices;
        private FileSystemWatcher _fileWatcher;
        private string _configFile;
        private DateTime _lastFileChangeTime = DateTime.MinValue;
        private object _lock;

        #endregion

        #region Life Cycle

        public MockENIDeviceHostDiscovery()
        {
            _devices = new Dictionary<string, MockENIDeviceHost>();
            _lock = new object();
        }

        public MockENIDeviceHostDiscovery(string configFile)
            : this()
        {
            LoadConfig(configFile);
        }

        #endregion

        #region IDeviceHostDiscovery2 Members

        /// <summary>
        /// A null path turns off the watcher and, because no entries are read, removes every
        /// current device.
        /// </summary>
        public void LoadConfig(string configFile)
        {
            if (configFile != null)
            {
                // Full paths keep the comparison in SetConfigFile and the watcher's folder
                // consistent when the same file is given by a relative path.
                configFile = Path.GetFullPath(configFile);
            }
            lock (_lock)
            {
                SetConfigFile(configFile);
                Dictionary<string, Tuple<string, string>> info = new Dictionary<string, Tuple<string, string>>();
                if (File.Exists(configFile))
                {
                    var temp = MiscUtils.ReadIniFile(configFile);
                    string rootDir = temp.Get("Config").Get("RootDir");
                    if (temp.ContainsKey("Devices"))
                    {
                        foreach (var pair in temp["Devices"])
                        {
                            // Each value must be exactly two comma-separated tokens; other entries
                            // are skipped. The first token is passed to LoadDeviceConfig as the
                            // device config path, and the second is the storage folder.
                            string[] tokens = pair.Value.Split(',');
                            if (tokens.Length == 2)
                            {
                                string comPort = tokens[0].Trim().Trim('"');
                                string storageFolder = tokens[1].Trim().Trim('"');
                                if (rootDir != null)
                                {
                                    // With RootDir C:\mock and the value "dev1.json", "store1",
                                    // the paths become C:\mock\dev1.json and C:\mock\store1.
                                    // Trimming again on later entries changes nothing.
                                    rootDir = rootDir.Trim().Trim('"');
                                    comPort = Path.Combine(rootDir, comPort);
                                    storageFolder = Path.Combine(rootDir, storageFolder);
                                }
                                info[pair.Key] = new Tuple<string, string>(comPort, storageFolder);
                            }
                        }
                    }
                }

                // The keys are copied with ToList because RemoveDevice changes _devices during the
                // loop.
                foreach (string key in _devices.Keys.Except(info.Keys).ToList())
                {
                    RemoveDevice(key);
                }
                foreach (string key in _devices.Keys.Intersect(info.Keys))
                {
                    // Existing devices keep their loaded device config; only their storage folder
                    // is reloaded here, and it is not checked for existence first.
                    _devices[key].LoadStorageFolder(info[key].Item2);
                }
                foreach (string key in info.Keys.Except(_devices.Keys).ToList())
                {
                    MockENIDeviceHost device = new MockENIDeviceHost();
                    device.LoadDeviceConfig(info[key].Item1);
                    // A new device gets its storage loaded only if the folder exists; otherwise it
                    // arrives with no stored data.
                    if (Directory.Exists(info[key].Item2))
                    {
                        device.LoadStorageFolder(info[key].Item2);
                    }
                    device.ConnectionPathID = key;
                    AddDevice(key, device);
                }
            }
        }

        /// <summary>
        /// Does nothing when the path is unchanged. The watcher is created once and then retargeted
        /// to the new folder and file name, or detached when the path becomes null.
        /// </summary>
        private void SetConfigFile(string configFile)
        {
            if (_configFile != configFile)
            {
                _configFile = configFile;
                if (_configFile != null)
                {
                    if (_fileWatcher == null)
                    {
                        _fileWatcher = new FileSystemWatcher();
                        _fileWatcher.Changed += new FileSystemEventHandler(fileWatcher_Changed);
                    }
                    _fileWatcher.Path = Path.GetDirectoryName(_configFile);
                    _fileWatcher.Filter = Path.GetFileName(_configFile);
                    _fileWatcher.EnableRaisingEvents = true;
                    // Only last-write changes are watched, so a rename or attribute change does
                    // not trigger a reload.
                    _fileWatcher.NotifyFilter = NotifyFilters.LastWrite;
                }
                else
                {
                    if (_fileWatcher != null)
                    {
                        _fileWatcher.Changed -= new FileSystemEventHandler(fileWatcher_Changed);
                        _fileWatcher.EnableRaisingEvents = false;
                        _fileWatcher = null;
                    }
                }
            }
        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread, and one save can raise several
        /// Changed events, each of which reloads the whole config under _lock.
        /// </summary>
        private void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if ((e.ChangeType & WatcherChangeTypes.Changed) > 0)
            {
                try
                {
                    LoadConfig(_configFile);
                }
                catch (Exception)
                {
                    // The file may still be held by its writer or be malformed; a later change
                    // event reloads it again.
                }
            }

        }

        /// <summary>
        /// ItemRemoved fires before the entry is removed, so handlers can still find the device in
        /// the dictionary. An unknown key does nothing, and a null key makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public void RemoveDevice(string comPort)
        {
            if (_devices.ContainsKey(comPort))
            {
                if (ItemRemoved != null)
                {
                    ItemRemoved(this, _devices[comPort]);
                }
                _devices.Remove(comPort);
            }
        }

        public void AddDevice(string comPort, MockENIDeviceHost device)
        {
            device.ConnectionPathID = comPort;
            // A key that already exists makes Dictionary.Add throw before ItemArrived fires.
            _devices.Add(comPort, device);
            if (ItemArrived != null)
            {
                ItemArrived(this, device);
            }
        }

        public void LoadDevice(string devConfigFile, string storageDir, string comPort)
        {
            MockENIDeviceHost device = new MockENIDeviceHost();
            device.LoadDeviceConfig(devConfigFile);
            // Unlike the LoadConfig path, this call does not check that the storage folder exists.
            device.LoadStorageFolder(storageDir);
            AddDevice(comPort, device);
        }

        public void UnloadDevice()
        {
            // With no devices, FirstOrDefault yields null, which RemoveDevice passes to
            // ContainsKey, and that throws ArgumentNullException.
            RemoveDevice(_devices.Keys.FirstOrDefault());
        }

        public IEnumerable<IENIDeviceHost> GetAvailableItems()
        {
            lock (_lock)
            {
                // Returns a copied list, so callers can enumerate it while a reload changes the
                // dictionary.
                return _devices.Values.ToList();
            }
        }


        public event EventHandler45<IENIDeviceHost> ItemArrived;

        public event EventHandler45<IENIDeviceHost> ItemRemoved;

        #endregion
    }
}
