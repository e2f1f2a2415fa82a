/*
 * Stands in for a connected device host by reading its identity and app list from a JSON config
 * file instead of talking to hardware. LoadDeviceConfig must run first: it fills the identity
 * properties, builds one mock app per listed app name, sets feature flags in an AppSupport object,
 * and resolves the screenshot path. LoadStorageFolder then passes a storage folder to every
 * storage-capable mock app built by that load. Command, query, linked-app and PCM-connect members
 * throw NotSupportedException. Connection and error members return fixed success values. App
 * selection is checked only against the names read from the config.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using EVTARA.FIT.FiberChek.Graphix;


namespace EVTARA.FIT.ENI.MockObjects
{
    public class MockENIDeviceHost : IENIDeviceHost
    {
        /// <summary>
        /// Stays null until SetSelectedAppName accepts a name from DeviceAppNames.
        /// </summary>
        private string _selectedAppName;
        /// <summary>
        /// Keyed by the exact app name from the config, with one entry per listed name, filled only
        /// in LoadDeviceConfig.
        /// </summary>
        private IDictionary<string, IDeviceApp> _apps;
        /// <summary>
        /// Built lazily on the first GetDeviceInfo call and reused afterwards.
        /// </summary>
        private ENIDeviceInfo _deviceInfo;
        /// <summary>
        /// A fresh instance is made on each LoadDeviceConfig, so flags from an earlier load do not
        /// carry over.
        /// </summary>
        private AppSupport _appSupport;
        /// <summary>
        /// Holds an absolute path after loading if the config gave a relative one.
        /// </summary>
        private string _screenshotFile;

        public MockENIDeviceHost()
        {
            _apps = new Dictionary<string, IDeviceApp>();
        }

        /// <summary>
        /// Call once per instance. _apps is not cleared, so a second call, or a config listing the
        /// same name twice, makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void LoadDeviceConfig(string configFile)
        {
            var info = new SST.PropertyMap();
            SST.SSTUtils.ReadJSON(configFile, info);
            Model = info.GetString("Model");
            SerialNumber = info.GetString("SerialNumber");
            FirmwareVersion = info.GetString("FirmwareVersion");
            HardwareAssembly = info.GetString("HardwareAssembly");
            HardwareVersion = info.GetString("HardwareVersion");
            MacAddress = info.GetString("MacAddress");

            DateTime date;
            // A missing or unparseable date leaves the property unchanged, which is
            // DateTime.MinValue on a new instance.
            if (DateTime.TryParse(info.GetString("ManufactureDate"), out date))
            {
                ManufactureDate = date;
            }
            if (DateTime.TryParse(info.GetString("CalibrationDate"), out date))
            {
                CalibrationDate = date;
            }

            _appSupport = new AppSupport();
            List<string> appNames = new List<string>();
            SST.IPropertyList list = info.GetPropertyList("DeviceAppNames");
            // Names keep their config order, and that order is what DeviceAppNames exposes.
            for (int i = 0; i < list.Count; i++)
            {
                appNames.Add(list.GetString(i));
            }
            DeviceAppNames = new ReadOnlyCollection<string>(appNames);

            foreach (string appName in DeviceAppNames)
            {
                IMockStorageApp app = null;
                string propMapName = null;
                // Some names share a mock class and a config section: "BBPOWFULL" reads the
                // "BBPOW" section, "XGPON" the "PON" section, and "PCM" the "MSCOPE" section. Any
                // name not listed here becomes a plain MockApp, which gets no config section and
                // no settings folder.
                switch (appName)
                {
                    case "BBPOW":
                    case "BBPOWFULL":
                        app = new MockBBPowApp(appName);
                        propMapName = "BBPOW";
                        _appSupport.BBPow = true;
                        break;
                    case "PON":
                    case "XGPON":
                        app = new MockPONApp(appName);
                        propMapName = "PON";
                        _appSupport.PON = true;
                        break;
                    case "MSCOPE":
                    case "PCM":
                        app = new MockMscopeApp(appName);
                        propMapName = "MSCOPE";
                        // Only "PCM" sets a support flag; "MSCOPE" leaves AppSupport unchanged.
                        if (appName == "PCM")
                        {
                            _appSupport.PCM = true;
                        }
                        break;
                    case "LOSS":
                        app = new MockLossApp(appName);
                        propMapName = appName;
                        _appSupport.Loss = true;
                        break;
                    case "RETURNLOSS":
                        app = new MockLossApp(appName);
                        propMapName = appName;
                        _appSupport.ReturnLoss = true;
                        break;
                    case "TIER1":
                        app = new MockTier1App();
                        propMapName = appName;
                        _appSupport.Tier1 = true;
                        break;
                    case "TIER1MFR":
                        app = new MockTier1MFRApp();
                        propMapName = appName;
                        _appSupport.Tier1MFR = true;
                        break;
                    default:
                        _apps.Add(appName, new MockApp(appName));
                        break;
                }

                if (app != null)
                {
                    SST.IPropertyMap config = info.GetPropertyMap(propMapName);
                    if (config != null)
                    {
                        app.LoadAppConfig(config);
                    }
                    app.LoadSettingsFolder(Path.Combine(Path.GetDirectoryName(configFile), "Settings"));
                    _apps.Add(appName, app);
                }
            }

            // This snapshot holds only the apps that implement IStorageApp. LoadStorageFolder
            // iterates it, so calling that method before LoadDeviceConfig meets a null collection.
            StorageApps = new ReadOnlyCollection<IStorageApp>(_apps.Values.OfType<IStorageApp>().ToList());

            _screenshotFile = info.GetString("ScreenShotFile");
            // A relative path is resolved against the config's folder: "shot.png" with the config
            // in C:\dev becomes C:\dev\shot.png. A rooted path is kept as given.
            if (_screenshotFile != null && !Path.IsPathRooted(_screenshotFile))
            {
                string configFileFolder = Path.GetDirectoryName(configFile);
                _screenshotFile = Path.Combine(configFileFolder, _screenshotFile);
            }
        }

        /// <summary>
        /// The same folder goes to each mock storage app, and each app reads its own files from it.
        /// This requires LoadDeviceConfig to have run.
        /// </summary>
        public void LoadStorageFolder(string folderPath)
        {
            foreach (var app in StorageApps.OfType<IMockStorageApp>())
            {
                app.LoadStorageFolder(folderPath);
            }
        }

        #region IDeviceHost Members

        public bool IsConnected
        {
            get
            {
                // Reports a connection at all times, because there is no link to lose.
                return true;
            }
        }

        /// <summary>
        /// Set by the discovery class to the device's key in its INI file.
        /// </summary>
        public object ConnectionPathID
        {
            get;
            internal set;
        }

        public void SendCommand(string cmd)
        {
            throw new NotSupportedException();
        }

        public string SendQuery(string query, int timeout)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The timeout is ignored, and no error is ever recorded.
        /// </summary>
        public ErrorInfo GetLastError(int timeout = 500)
        {
            return ErrorInfo.NoError;
        }

        public ErrorInfo LastErrorCached
        {
            get
            {
                return ErrorInfo.NoError;
            }
        }

        public string Model
        {
            get;
            private set;
        }

        public string SerialNumber
        {
            get;
            private set;
        }

        public string FirmwareVersion
        {
            get;
            private set;
        }

        public string HardwareAssembly
        {
            get;
            private set;
        }

        public string HardwareVersion
        {
            get;
            private set;
        }

        public string MacAddress
        {
            get;
            private set;
        }

        public DateTime ManufactureDate
        {
            get;
            private set;
        }

        public DateTime CalibrationDate
        {
            get;
            private set;
        }

        public ReadOnlyCollection<string> DeviceAppNames
        {
            get;
            private set;
        }

        public ReadOnlyCollection<IStorageApp> StorageApps
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null until a valid name has been selected.
        /// </summary>
        public string GetSelectedAppName()
        {
            return _selectedAppName;
        }

        public bool SetSelectedAppName(string appName)
        {
            // The lookup is case-sensitive string equality. A rejected name keeps the previous
            // selection and returns false.
            if (DeviceAppNames.Contains(appName))
            {
                _selectedAppName = appName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The visible and selected app names share one field, so setting either one sets both.
        /// </summary>
        public string GetVisibleAppName()
        {
            return GetSelectedAppName();
        }

        public bool SetVisibleAppName(string appName)
        {
            return SetSelectedAppName(appName);
        }

        /// <summary>
        /// Returns null for a name that was not in the loaded config.
        /// </summary>
        public IDeviceApp GetApp(string appName)
        {
            if (_apps.ContainsKey(appName))
            {
                return _apps[appName];
            }
            else
            {
                return null;
            }
        }

        public bool DoScreenShot()
        {
            // Captures nothing; GetLastScreenShot serves the configured file instead.
            return true;
        }

        public Image GetLastScreenShot()
        {
            if (_screenshotFile != null)
            {
                // The file is read anew on each call, so replacing the file on disk changes the
                // next result.
                return GraphicsEngine.Current.FromFile(_screenshotFile);
            }
            else
            {
                return null;
            }
        }

        public IDictionary<CaseInsensitiveString, bool> GetLinkedAppTable()
        {
            throw new NotSupportedException();
        }

        public bool PCMConnect()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built once and cached, so later config reloads are not reflected. The firmware version is
        /// null if FirmwareVersion is null or not a dotted number.
        /// </summary>
        public IENIDeviceInfo GetDeviceInfo()
        {
            if (_deviceInfo == null)
            {
                _deviceInfo = new ENIDeviceInfo();
                _deviceInfo.Model = Model;
                _deviceInfo.SerialNumber = SerialNumber;
                _deviceInfo.FirmwareVersion = DotNetCommons.MiscUtils.TryParseVersion(FirmwareVersion);
                _deviceInfo.CalibrationDate = CalibrationDate;
                _deviceInfo.HardwareAssembly = HardwareAssembly;
                _deviceInfo.HardwareVersion = HardwareVersion;
                _deviceInfo.MacAddress = MacAddress;
                _deviceInfo.ManufactureDate = ManufactureDate;
            }
            return _deviceInfo;
        }

        /// <summary>
        /// Returns null before LoadDeviceConfig has run.
        /// </summary>
        public IAppSupport GetAppSupport()
        {
            return _appSupport;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// There is nothing to release: the host holds no connection, and the screenshot is loaded
        /// per call.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
