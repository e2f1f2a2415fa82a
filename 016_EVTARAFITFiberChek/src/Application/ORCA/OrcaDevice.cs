using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Analytics;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class OrcaDevice : IOrcaDevice, IProfileStore, IDataStorageDevice, INotifyPropertyChanged
    {
        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;
        
        private void NotifyPropertyChanged(String propertyName) {
             if(null != PropertyChanged)
                 PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private OrcaHandsetDevHost _device;
        private IOPMDevice _logicalOPM;
        private SCFMicroscope _logicalPCM;
        private ObservableProperty<OrcaLogicalDevice> _deviceModeProp;
        private ObservableProperty<String> _displayNameProp;
        private Dictionary<Int64, InspectionProfile> _profilesMap;
        private Dictionary<Int64, String> _uidToDeviceFileMap = new Dictionary<long, string>();
        private string _model;
        private string _serialNo;
        private string _label;
        private IUserInfoStore _userInfoStore;
        private bool _opmWavesInitialized;

        /// <summary>
        /// Flag for device busy - done by updates etc. Used to avoid making commands and other device transactions during busy state.
        /// </summary>
        public bool HostBusy
        {
            get { return _device.HostBusy; }
            set { _device.HostBusy = value; }
        }

        private static ILogger Logger;
        private static ILogger PropertyLogger;
        private static ILogger CommandLogger;

        /// <summary>
        /// Constructs a new OrcaDevice instance.
        /// </summary>
        /// <param name="device">Orca device host.</param>
        /// <param name="loggerFactory">Factory for the loggers to use.</param>
        /// <param name="userInfoStore">Store of the current user information.</param>
        public OrcaDevice(OrcaHandsetDevHost device, ILoggerFactory loggerFactory, IUserInfoStore userInfoStore) {
            // The loggers are static and created by the first instance's factory only. Factories
            // passed to later instances are not used for them.
            if(null == Logger) {
                Logger = loggerFactory.CreateLogger("OrcaDevice");
                PropertyLogger = loggerFactory.CreateLogger("OrcaDevice.Property");
                CommandLogger = loggerFactory.CreateLogger("OrcaDevice.Command");
            }

            _device = device;

            // Underscores in the enum name become hyphens, for example OTDR_DorleRex_MAX becomes
            // "OTDR-DorleRex-MAX".
            string displayName = _device.DeviceType.ToString().Replace('_', '-');
            if (_device.DeviceFamily == DeviceFamily.DorlerexMax || _device.DeviceFamily == DeviceFamily.DorlerexPpa) {
				// Label is fetched from the device on first use. Only labels longer than 9
				// characters change the name: the first five and last four characters are
				// appended. For example, a 12-character label "ABCDE123WXYZ" gives "-ABCDE-WXYZ".
				string serial = Label;
				if (serial != null && serial.Length > 9) {
                    if (_device.ProductCode == "0972") {
                        displayName = displayName + "-S";
					} else if (_device.ProductCode == "0973") {
                        // IsScreenlessViper is set only here, so it stays false when the label is
                        // 9 characters or shorter.
                        IsScreenlessViper = true;
                    }
					displayName = String.Concat(displayName, "-", serial.Substring(0, 5));
					displayName = String.Concat(displayName, "-", serial.Substring(serial.Length - 4, 4));
				}
			}
			_displayNameProp = new ObservableProperty<string>(this, "DisplayName", NotifyPropertyChanged, PropertyLogger, displayName);

            _userInfoStore = userInfoStore;
            _device.ImageSaveFinished += device_ImageSaveFinished;

            if (_device.DeviceFamily == DeviceFamily.DorlerexMax || _device.DeviceFamily == DeviceFamily.DorlerexPpa) {
                // The value is discarded. This read comes before the PropertyChanged subscription
                // below, so any notification it raises is not handled by Device_PropertyChanged.
                var appState = _device.AppState; //Use to read prime app state
            }

            _device.PropertyChanged += Device_PropertyChanged;

            if (_device.DeviceFamily == DeviceFamily.DorlerexMax || _device.DeviceFamily == DeviceFamily.DorlerexPpa) {
                // A missing, unparsable or negative setting falls back to 10000. The number is
                // sent as invariant text, for example "USBENUM TIMEOUT 10000".
                int newTimeout = MiscUtils.TryParseInt(FCProEnvironment.GetString("USBTimeout"), -1);
                if (newTimeout < 0) newTimeout = 10000;
                if (newTimeout >= 0) _device.SendCommand("USBENUM TIMEOUT " + MiscUtils.ToInvariantString(newTimeout));
            }

            if(_device.DeviceFamily == DeviceFamily.DorlerexPpa) {
                _device.SendCommand("MsgFilter V UW Off");
            }
        }

        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == "AppState") {
                // For the Dorlerex families, LogicalDeviceMode is derived from AppState, so every
                // AppState change re-raises it.
                NotifyPropertyChanged("LogicalDeviceMode");
                // Wavelengths are refreshed at most once per instance: the first time AppState
                // reports OPM while a logical OPM is attached. The flag is set before queuing, so
                // repeated AppState notifications do not queue more refreshes. If LogicalOPM is
                // assigned after the handset is already in OPM, nothing happens until the next
                // AppState notification.
                if( _device.AppState == AppState.OPM &&
                    !_opmWavesInitialized &&
                    _logicalOPM != null) {
                    _opmWavesInitialized = true;
                    ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(new Action(() => ((Application.OPM.OPMDevice)_logicalOPM).RefreshWavelengths()));
                }
            }
        }

        /// <summary>
        /// Gets or sets the OrcaHandsetDevHost instance for this instance.
        /// </summary>
        internal OrcaHandsetDevHost DevHost {
            get { return _device; }
            set { _device = value; }
        }

        public SCFDeviceType DeviceType {
            get {
                return _device.DeviceType;
            }
        }

        public DeviceFamily DeviceFamily {
            get {
                return _device.DeviceFamily;
            }
        }

        public bool IsScreenlessViper { get; private set; }

        public bool SetSelectedLanguage(CultureInfo locale) {
			return _device.SetSelectedLanguage(locale);
		}
		
		public bool UpdateInProgress {
            get {
                return _device.UpdateInProgress;
            }
			set {
				_device.UpdateInProgress = value;
			}
        }

		/// <summary>
		/// Gets or sets the device type name as displayed by client apps in the UI.
		/// The instance's default value from the handset object is modified by the constructor.
		/// </summary>
        public string DisplayName {
			get { return _displayNameProp.Value; }
			set { _displayNameProp.Value = value; }
		}

        public DateTime ManufacturingDate {
            get { return _device.ManufacturingDate; }
        }

        public DateTime OPMCalExpDate {
            get { return _device.OPMCalExpDate; }
        }

        public object ConnectionPathID {
            get { return _device.ConnectionPathID; }
        }

        public bool IsConnected {
            get { return _device.IsConnected; }
        }

		/// <summary>
        /// Gets the hardware assembly string returned by the device.
        /// </summary>
        public string DeviceHardwareAssembly {
            get {
                return _device.GetHardwareAssembly();
            }
        }

        /// <summary>
        /// Gets the hardware assembly version number returned by the device.
        /// </summary>
        public string DeviceHardwareVersion {
            get {
                return _device.GetHardwareVersion();
            }
        }

        public Version DeviceFirmwareVersion {
            get {
                return _device.FirmwareVersion;
            }
        }

		public Version V2OpmFirmwareVersion {
			get {
				return _device.V2OpmFirmwareVersion;
			}
		}

        /// <summary>
        /// Gets or sets the reference to the logical OPM for this Orca device.
        /// </summary>
        public IOPMDevice LogicalOPM {
            get { return _logicalOPM; }
            internal set { _logicalOPM = value; }
        }

        /// <summary>
        /// Gets or sets the reference to the logical PCM for this Orca device.
        /// </summary>
        public SCFMicroscope LogicalPCM {
            get { return _logicalPCM; }
            // A non-null microscope gives its host to the handset and uses this instance as its
            // profile store. Assigning null only clears the field.
            internal set {
                _logicalPCM = value;
                if(_device != null && _logicalPCM != null)
                    _device.MicDeviceHost = _logicalPCM.DolphinDevHost;
                if(_logicalPCM != null)
				{
                    _logicalPCM.ProfileStore = this;
				}
            }
        }

        /// <summary>
        /// The Dorlerex families report through AppState, and the rest through USBAppState. Any
        /// state other than OPM or PCM reads as NONE.
        /// </summary>
        public OrcaLogicalDevice LogicalDeviceMode {
            get {
                if (_device.DeviceFamily == DeviceFamily.DorlerexMax || _device.DeviceFamily == DeviceFamily.DorlerexPpa) {
                    var appState = _device.AppState;
                    switch (appState) {
                        case AppState.OPM:
                            return OrcaLogicalDevice.OPM;
                        case AppState.PCM:
                            return OrcaLogicalDevice.PCM;
                        default:
                            return OrcaLogicalDevice.NONE;
                    }
                }
                else {
                    var mod = _device.USBAppState;
                    switch(mod) {
                        case USBAppState.OPM:
                            return OrcaLogicalDevice.OPM;
                        case USBAppState.PCM:
                            return OrcaLogicalDevice.PCM;
                        default:
                            return OrcaLogicalDevice.NONE;
                    }
                }
            }
            // NONE changes nothing on either path, yet it is still logged.
            set {
                if (_device.DeviceFamily == DeviceFamily.DorlerexMax || _device.DeviceFamily == DeviceFamily.DorlerexPpa) {
                    switch(value) {
                        case OrcaLogicalDevice.NONE:
                            break;
                        case OrcaLogicalDevice.OPM:
                            _device.AppState = AppState.OPM;
                            break;
                        case OrcaLogicalDevice.PCM:
                            _device.AppState = AppState.PCM;
                            break;
                    }
                }
                else {
                    switch(value) {
                        case OrcaLogicalDevice.OPM: _device.USBAppState = USBAppState.OPM; break;
                        case OrcaLogicalDevice.PCM: _device.USBAppState = USBAppState.PCM; break;
                    }
                }
                Logger.Debug("LogicalDeviceMode = " + value.ToString());
            }
        }

        /// <summary>
        /// Profiles are read from the device once and cached. Later calls return the live values of
        /// the cached map.
        /// </summary>
        public IEnumerable<InspectionProfile> GetProfiles() {
            if(_profilesMap == null)
                _profilesMap = LoadProfilesFromDevice();

            return _profilesMap.Values;
        }

        public event EventHandler ChangesCommitted;
        /// <summary>
        /// Deletes run before saves, so a profile in both lists ends up saved. Because deleting
        /// drops its device handle, the save writes it under whatever new handle the device
        /// returns. ChangesCommitted is raised even when individual device saves fail.
        /// </summary>
        public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles) {
            foreach(var profile in deletedProfiles)
                DeleteProfile(profile);

            foreach(var profile in savedProfiles)
                SaveProfile(profile);

            if(ChangesCommitted != null)
                ChangesCommitted(this, EventArgs.Empty);
        }

        #endregion

        public void ShowAdvancedDialog() {
            _device.ShowDiagnostics(true);
        }

        #region Profiles

        private void SaveProfile(InspectionProfile profile) {
            // Don't use the helper methods here, because we need more control over what happens to the internal map.
            if(profile.Metadata.AuxInfo.HasProperty("IsModified")) {
                bool isModified = profile.Metadata.AuxInfo.GetBool("IsModified");
                profile.Metadata.AuxInfo.Remove("IsModified");

                if(!isModified)
                    return;
            }

            // Save to map first, then see how the save to unit goes.

            if(_profilesMap != null) {
               // Existing entries are updated in place with CopyFrom, so instances already handed
               // out by GetProfiles stay current. The map keeps the change even if the device save
               // below fails. If profiles were never loaded, only the device is written.
               if(_profilesMap.ContainsKey(profile.UID))
                    _profilesMap[profile.UID].CopyFrom(profile, true);
                else
                    _profilesMap.Add(profile.UID, profile);
            }

            SaveProfileToDevice(profile);
        }

        private void DeleteProfile(InspectionProfile profile) {
            if(_profilesMap != null)
                _profilesMap.Remove(profile.UID);

            DeleteProfileFromDevice(profile.UID);

            // Track deleted profile
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("name", profile.Name);
            // The UID is written as 16 hexadecimal digits, for example 255 becomes
            // "00000000000000FF" and -1 becomes "FFFFFFFFFFFFFFFF".
            parameters.Add("uid", profile.UID.ToString("X16"));
            ActivityMonitor.Instance.TrackEvent("Device Setup", "OLP-82 Delete Profile", parameters, false);
        }

        private Dictionary<Int64, InspectionProfile> LoadProfilesFromDevice() {
            var deviceProfilesMap = _device.LoadProfileMap();

            var result = new Dictionary<Int64, InspectionProfile>();
            // Reloading replaces the handle map, so handles recorded by earlier saves are dropped.
            _uidToDeviceFileMap = new Dictionary<long, string>();

            if(deviceProfilesMap != null) {
                foreach(var profileName in deviceProfilesMap.Values) {
                    var profile = _device.LoadProfile(profileName);
                    // Files that fail to load or carry no data are skipped and left on the device.
                    if(profile != null && profile.Data != null) {
                        var profileObj = InspectionProfile.FromSCFProfileDict(SmartFiberFile.ParseProfileData(profile.Data));
                        profileObj.PutInPropertyBag("DEVICEHANDLE", profileName);

                        // The first file read for a UID wins, and every later file with the same
                        // UID is deleted from the handset during this load. Which one survives
                        // therefore depends on the order in which LoadProfileMap returns its
                        // values.
                        if(_uidToDeviceFileMap.ContainsKey(profileObj.UID)) {
                            // Got a duplicate UID, possibly because familiar profiles have the same UID,
                            // and the current vertual profile algorithm is generating the same UID for the
                            // virtual profile as the familiar.
                            _device.DeleteProfile(profileName);

                        } else {
                            _uidToDeviceFileMap[profileObj.UID] = profileName;
                            result[profileObj.UID] = profileObj;
                        }
                    }
                }
            }

            return result;
        }

        private bool SaveProfileToDevice(InspectionProfile profile) {
            var dict = new Dictionary<string, object>();

            Logger.Debug("Saving Profile {0} to Device Storage", profile.Name);

            // Output all of the profiles regions
            profile.CopyTo(dict);

            // The "#stop" entry is added after the region entries and before the embedded
            // metadata.
            dict.Add("#stop", string.Empty);

            var base64str = string.Empty;
            // The full profile is serialized and embedded as Base64 alongside the dictionary
            // entries. Base64 takes 4 characters per 3 bytes, so a 300-byte profile adds 400
            // characters.
            using(var stream = new MemoryStream()) {
                profile.WriteTo(stream);
                base64str = Convert.ToBase64String(stream.ToArray());
            }
            dict.Add("fcprometadata", base64str);

            var smf = new SmartFiberFile();
            smf.Data = SmartFiberFile.UnparseProfileData(dict);

            // An unknown UID passes a null handle. In every successful case the handle returned in
            // the status is the one recorded for the UID afterwards.
            string deviceHandle = null;
            if(_uidToDeviceFileMap.ContainsKey(profile.UID))
                deviceHandle = _uidToDeviceFileMap[profile.UID];

            // The Bluetooth microscope's selected profile handle is captured before the save. If
            // the overwritten file was the selected one, it is re-applied with "PROFILE APPLY
            // <handle> NV" afterwards. This only happens when an existing handle was overwritten,
            // not for new files.
            string originalProfileOnMicroscope = null;
            BTMDeviceHost logicPCMBtDevice = null;
            if(deviceHandle != null && _logicalPCM != null) {                               
                logicPCMBtDevice = _logicalPCM.DolphinDevHost as BTMDeviceHost;
                if(logicPCMBtDevice != null)
                    originalProfileOnMicroscope = logicPCMBtDevice.SelectedProfileHandle;
            }

            var status = _device.SaveProfile(smf, deviceHandle);
            // A null status counts as failure, and the UID-to-file map is then left unchanged.
            if(status != null && status.Status == SmartFiberFileStatus.OK) {

                profile.PutInPropertyBag("DEVICEHANDLE", status.Handle);

                _uidToDeviceFileMap[profile.UID] = status.Handle;

                Logger.Info("Saved Profile {0} to Device Storage name {1}", profile.Name, status.Handle);

                if(logicPCMBtDevice != null && deviceHandle == originalProfileOnMicroscope) {
                    var cmd = "PROFILE APPLY " + deviceHandle.ToString() + " NV";
                    logicPCMBtDevice.SendCommand(cmd);
                }

                return true;
            } else
                Logger.Error("Unable to save profile to device, Profile Name = {0}", profile.Name);

            return false;
        }

        private void DeleteProfileFromDevice(long UID) {
            // A UID with no recorded handle deletes nothing on the device.
            if(_uidToDeviceFileMap.ContainsKey(UID)) {
                _device.DeleteProfile(_uidToDeviceFileMap[UID]);
                _uidToDeviceFileMap.Remove(UID);
            }
        }

        #endregion

        #region IDataStorageDevice Members

        public StoredOPMData GetOPMData() {
            return _device.LoadOPMData();
        }

        public bool DeleteOPMData() {
            return _device.DeleteOPMData();
        }

        public bool DeleteStoredImage(StoredImageInfo info) {
            var status = _device.ImportDelete(info.Handle);
            return status == SmartFiberFileStatus.OK;
        }

        public bool DeleteAllStoredData() {
            var status = _device.ImportDeleteAll();
            return status == SmartFiberFileStatus.OK;
        }

        /// <summary>
        /// A failed query returns an empty store, which is distinguishable from a truly empty one
        /// only through the log.
        /// </summary>
        public ImageStoreInfo GetImageStoreInfo() {
            ImageStoreInfo result;
            if(_device.GetImageStoreInfo(out result))
                return result;

            Logger.Error("Failed to get stored image count from device {0}", _device.ToString());
            return new ImageStoreInfo(0, 0);
        }

        public IList<StoredImageInfo> GetStoredImageInfos() {
            List<StoredImageInfo> storedImageInfos;
            if(_device.GetStoredImageInfos(out storedImageInfos))
                return storedImageInfos;

            Logger.Error("Failed to get stored image information from device {0}", _device.ToString());
            return new List<StoredImageInfo>();
        }
        
        public IDictionary<String, StoredGroupInfo> GetStoredGroupInfos() {
            Dictionary<String, StoredGroupInfo> storedGroupInfos;
            if(_device.GetStoredGroupInfos(out storedGroupInfos))
                return storedGroupInfos;

            Logger.Error("Failed to get stored group information from device {0}", _device.ToString());
            return new Dictionary<string, StoredGroupInfo>();
        }

        public bool ImportConnectorMetaData(String handle, out StorageMetadata metaData) {
            ImportedImagePackage package;

            // The call's return value is ignored, and only a null package signals failure.
            _device.ImportImage(handle, out package);
            metaData = null;
            if(package != null) {
                metaData = package.Metadata;
            }                                       
            return metaData != null;
        }

        public bool ImportImage(string handle, out FCProImage lowMag, out FCProImage highMag, out FCProImage singleImage) {
            ImportedImagePackage package;

            _device.ImportImage(handle, out package);

            FCProImage temp = null;
            highMag = null;
            singleImage = lowMag = temp;
            if(package != null) {
                StorageMetadata metadata = package.Metadata;
                // Without metadata, every image gets focus quality 0 and FocusRegion.None.
                var focusQuality = metadata != null ? metadata.FocusValue : 0;
                var focusRegion = metadata != null ? (FocusRegion)metadata.FocusRegion : FocusRegion.None;

                if(package.LowMagImage != null) {
                    lowMag = new FCProImage(SCFMicroscope.CreateBitmap(package.LowMagImage));
                    lowMag.Metadata.FocusQuality = focusQuality;
                    lowMag.Metadata.FocusRegion = focusRegion;
                }

                if(package.HighMagImage != null) {
                    highMag = new FCProImage(SCFMicroscope.CreateBitmap(package.HighMagImage));
                    highMag.Metadata.FocusQuality = focusQuality;
                    highMag.Metadata.FocusRegion = focusRegion; 
                }

                if(package.SingleImage != null) {
                    singleImage = new FCProImage(SCFMicroscope.CreateBitmap(package.SingleImage));
                    singleImage.Metadata.FocusQuality = focusQuality;
                    singleImage.Metadata.FocusRegion = focusRegion;
                }
            }

            // Success needs both magnifications or a single image. A lone low or high image
            // returns false even though its out value is set.
            return (lowMag != null && highMag != null) || singleImage != null;
        }

        #region ImageStore Lock Helpers

        /// <summary>
        /// Indicates whether or not the current device type supports ImageStore Lock functionality.
        /// </summary>
        private bool SupportsImageStoreLock {
            get {
                switch(_device.DeviceType) {
                    case SCFDeviceType.OTDR_DorleRex_Viper:
                    case SCFDeviceType.OTDR_DorleRex_Viper_AA: return true;
                    case SCFDeviceType.OTDR_DorleRex_MAX: return _device.FirmwareVersion >= new Version(1, 3, 587, 2733);

                    default: return false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Attempts to lock the image store for import inspections.
        /// If the device does not support this feature, this method always returns true.
        /// </summary>
        /// <returns>True if the method locks an image store for import, or if the device doesn't support the import lock feature (in which case this returns true just to simplify calling logic).</returns>
        public bool LockImageStore() {
            // The host may overwrite this through ref. If it does not, the true set here is
            // returned, including after a timeout.
            bool result = true; // true = if this feature isn't supported on this device, assume locked as if locked, because that indicates to FCPro to proceed with import

            // If locking is supported, then we lock it.  Otherwise we just return true to indicate the import logic can proceed.
            if(SupportsImageStoreLock) {
                if(_device.LockImageStore(out result))
                    Logger.Trace("ImageStore lock status = {0}.", result ? "LOCKED" : "UNLOCKED");
                else
                    Logger.Warn("ImageStore lock timed out.");
            }

            return result;
        }

        /// <summary>
        /// Attempts to unlock the image stores for FCPro import inspections (after a prior LockImageStore).
        /// If the device does not support this feature, this method always returns true.
        /// </summary>
        /// <returns>True if the method unlocks an image store for import.</returns>
        public bool UnlockImageStore() {
            bool result = true;

            if(SupportsImageStoreLock) {
                if(_device.UnlockImageStore(out result))
                    Logger.Trace("ImageStore Unlock status = {0}.", result ? "UNLOCKED" : "LOCKED");
                else
                    Logger.Warn("ImageStore unlock timed out.");
            }

            return result;
        }

        public bool ImportInspection(StoredImageInfo info, out CombinedInspectionResult inspectioResult, out UserInfo userInfo) {
            bool result = true;
            inspectioResult = null;
            userInfo = null;

            /* The decision here was that the application module should set the state,
             * which will block interactivity, and that the device module should
             * block commands that it needs no response for. */
            _device.USBAppState = USBAppState.None;

            ImportedImagePackage package;
            _device.ImportImage(info.Handle, out package);
            if(package != null) {
                result = BuildInspectionResult(package, out userInfo, out inspectioResult, info.TimeStamp);
                if (inspectioResult != null)
                {
                    // The USB source tag is applied whenever a result object exists, even if the
                    // builder reported failure.
                    inspectioResult.AuxInfoPersistent.Set("INSPECTIONSOURCE", SCFMicroscope.INSPECTION_SOURCE.USB);
                }
            } else
                result = false;

            return result;
        }

        private bool BuildInspectionResult(ImportedImagePackage package, out UserInfo userInfo, out CombinedInspectionResult combinedResult, DateTime correctedTimestamp) {
            bool result = SCFInspectionConverter.BuildInspectionResult(package, out userInfo, out combinedResult, correctedTimestamp);
                     
            if(result) {
                var uiUserInfo = _userInfoStore.GetUserInfo();
                // Device user info is merged with the UI user info only when both exist.
                if(userInfo != null && uiUserInfo != null) {
                    userInfo.MergeFrom(uiUserInfo);
                }

                string gpsData;
                if(combinedResult.AuxInfoPersistent.HasProperty("GPSData")) {
                    gpsData = combinedResult.AuxInfoPersistent.GetString("GPSData");
                } else {
                    gpsData = @"NA,NA,NA";
                }

                string videoEvent = "";

                var device = new StrataSyncDevice(this);

                var metadataMap = new PropertyMap();
                AppUtils.WriteCommonMetadata("TESTDATA.Inspection Report", userInfo, combinedResult.InspectionTimeStamp, gpsData, videoEvent, device, metadataMap);

                if(combinedResult.CombinedEvaluation != null) {
                    // Each import holds one connector, so the details are always "1 passed" or "1
                    // failed". Without a combined evaluation, no OverallResult is written.
                    metadataMap.SetString("OverallResult", combinedResult.CombinedEvaluation.PassesAll ? "pass" : "fail");
                    metadataMap.SetString("ResultDetails", combinedResult.CombinedEvaluation.PassesAll ? "1 passed" : "1 failed");
                }

                string profileName = string.Empty;
                if(combinedResult.LowMagResult != null || combinedResult.HighMagResult != null) {
                    // The low-magnification profile name is preferred. With neither result
                    // present, ProfileName is still written as an empty string.
                    profileName = combinedResult.LowMagResult != null ? combinedResult.LowMagResult.Profile.Name : combinedResult.HighMagResult.Profile.Name;
                }

                if(profileName != null) {
                    metadataMap.SetString("ProfileName", profileName);
                }

                if(combinedResult.AuxInfo.HasProperty("ProjectName")) {
                    metadataMap.SetString("ProjectName", combinedResult.AuxInfo.GetString("ProjectName"));
                }

                combinedResult.AuxInfoPersistent.Set("JSONData", SSTUtils.ToJSONString(metadataMap, false));
            }

            return result;
        }

        #endregion

        public Type SpecificDeviceTypeKey {
            get { return typeof(IOrcaDevice); }
        }

        public object ActualDevice {
            get { return this; }
        }

        #region IUSBDevice Members

        public DateTime CurrentDateTime {
            get { return _device.GetCurrentDateTime(); }
        }

        public void SyncDateTime() {
            if(_device != null)
                _device.SyncDateTime();
        }

        /// <summary>
        /// Returns the Model of the DeviceHost instance.
        /// </summary>
        public string Model {
            get {
                // Only the first space-separated word is kept, for example "ABC-100 Rev B" becomes
                // "ABC-100". A null model is re-read on every access.
                if(_model == null) {
                    _model = _device.Model;
                    if(_model != null) {
                        var parts = _model.Split(' ');
                        _model = parts.First().Trim();
                    }
                }
                return _model;
            }
        }

        /// <summary>
        /// Returns the SerialNumber of the DeviceHost instance.
        /// </summary>
        public string SerialNumber {
            get { return _device.SerialNumber; }
        }

        /// <summary>
        /// Gets the device's informational label.
        /// </summary>
        public string Label {
            get {
                // The label is fetched with a 500 timeout. A null result is retried on the next
                // access.
                if(_label == null)
                    _device.GetLabel(out _label, 500);

                return _label;
            }
        }

        public string UniqueID {
            get {
                if(_label == null)
                    _device.GetLabel(out _label, 500);

                // The label is appended raw after an underscore. Only product code "0972" adds
                // "-S", giving for example "OTDR-DorleRex-MAX-S_" followed by the label.
                return _device.DeviceType.ToString().Replace('_', '-') + (_device.ProductCode == "0972" ? "-S" : "") + "_" + _label;
            }
        }

        public CultureInfo SelectedLanguage {
            get {
                CultureInfo cultureInfo;
                if(_device.GetSelectedLanguage(out cultureInfo)) {
                    return cultureInfo;
                }

                return null;
            }
        }

        public Version LanguageEnablingVersion {
            get { return _device.LanguageEnablingVersion; }
        }

        public IList<CultureInfo> GetEnabledLanguages() {
            IList<CultureInfo> result = new List<CultureInfo>();
            // An out argument must be assigned by the callee, so the empty list created above is
            // replaced.
            _device.GetEnabledLanguages(out result);
            return result;
        }

        /// <summary>
        /// Imports all log files from the device into a specified destination directory on the local file system.
        /// </summary>
        /// <param name="destDir">Full path of destination directory.</param>
        public int ImportLogs(string destDir) {
            var directory = _device.GetDirectoryListing("/DEBUG");
            if(directory == null)
                directory = new List<string>(); // In case the returned list comes back null, so later code doesn't blow up.

            // The destination is created only when there are files to copy. The returned count is
            // of listed files, not of files copied, and existing files of the same name are
            // overwritten.
            if(directory.Count > 0) {
                //create directories
                Directory.CreateDirectory(destDir);

                // copy all files into the destination directory
                foreach(var srcPath in directory) {
                    var filename = Path.GetFileName(srcPath);
                    var dest = Path.Combine(destDir, filename);
                    ImportFile(srcPath, dest);
                }
            } else {
                Logger.Debug("No Orca logs to import.");
            }

            return directory.Count;
        }

        private void ImportFile(string path, string dest) {
            var file = _device.GetFile(path);
            if(file != null) {
                try {
                    // Write failures are logged and the import continues with the next file.
                    File.WriteAllBytes(dest, file.Data);
                } catch(Exception ex) {
                    Logger.Error(string.Format("Error saving device file \"{0}\" to disk path \"{1}\"", path, dest), ex);
                }
            } else {
                Logger.Warn("Failed to get file \"{0}\"", path);
            }
        }

        /// <summary>
        /// Wrapper method to delete all files in the device DEBUG directory, then recreate an empty DEBUG directory.
        /// </summary>
        public void DeleteLogs() {
            bool result;
            // Both results share one flag and are ignored.
            _device.DeleteFileorDirectory(out result, "DEBUG");
            _device.CreateDirectory(out result, "DEBUG");
        }

        /// <summary>
        /// Indicates whether or not the ORCA device screen has device firmware that needs to be updated.
        /// </summary>
        public bool NeedsUpdate {
            get { return _device.NeedsUpdate; }
        }

        /// <summary>
        /// Optional if WiFi applicable
        /// Indicates whether or not the ORCA device screen has WiFi Firmware that needs to be updated.
        /// </summary>
        public bool NeedsWifiUpdate {
            get { return _device.NeedsWifiUpdate; }
        }

        /// <summary>
        /// Perform a Orca WiFi Update if a Wifi update is required.  This could take several Mins.
        /// This method will take as long to return as the update does.  Do not call within the message loop.
        /// Call it from a thread or BW.
        /// </summary>
        /// <returns>WiFiUpdateStatusValues : WiFiUpSuccess : success, WiFiUpFailed : Fail, WiFiUpTimeout : No response</returns>
        public int UpdateWifi() {
            int result = 0;
            _device.UpdateWifi(out result);
            return result;
        }

        #endregion

        public event EventHandler ImageSavedOnDevice;
        private void device_ImageSaveFinished(object sender, EventArgs e) {
            if(ImageSavedOnDevice != null) {
                ImageSavedOnDevice(this, EventArgs.Empty);
            }
        }

        #region Power Management

        public int? BatteryLevelPercent {
            get { return _device.BatteryLevelPercent; }
        }

        public double? BatteryLevelVolts {
            get { return _device.BatteryLevelVolts; }
        }

        public BatteryStatus? BatteryStatus {
            get {
                var health = _device.BatteryHealth;
                if(health == null)
                    return null;

                switch(health.Value) {
                    // Dorlerex families report NoData as an error; other devices report it as
                    // having no battery.
                    case SmartClassFiber.BatteryHealth.NoData:
                        // Handsets with a battery report missing data as an error; other devices have no battery at all.
                        if(_device.DeviceFamily == DeviceFamily.DorlerexMax || _device.DeviceFamily == DeviceFamily.DorlerexPpa)
                            return EVTARA.FIT.FiberChek.Application.ORCA.BatteryStatus.Error;
                        return EVTARA.FIT.FiberChek.Application.ORCA.BatteryStatus.NoBattery;
                    case SmartClassFiber.BatteryHealth.NotDetected: return EVTARA.FIT.FiberChek.Application.ORCA.BatteryStatus.NoBattery;
                    case SmartClassFiber.BatteryHealth.Error: return EVTARA.FIT.FiberChek.Application.ORCA.BatteryStatus.Error;
                }

                // Here health is usable, so the charge state decides; any other state yields null.
                switch(_device.BatteryChargeState) {
                    case SmartClassFiber.BatteryChargeState.Charging: return EVTARA.FIT.FiberChek.Application.ORCA.BatteryStatus.Charging;
                    case SmartClassFiber.BatteryChargeState.Discharging: return EVTARA.FIT.FiberChek.Application.ORCA.BatteryStatus.Discharging;
                    case SmartClassFiber.BatteryChargeState.CompleteCharge: return EVTARA.FIT.FiberChek.Application.ORCA.BatteryStatus.ChargeComplete;
                }

                return null;
            }
        }

        public AutoOffTime? AutoOffOnBattery {
            get { return _device.AutoOffOnBattery; }
            set { _device.AutoOffOnBattery = value; }
        }

        public AutoOffTime? AutoOffOnPower {
            get { return _device.AutoOffOnPower; }
            set { _device.AutoOffOnPower = value; }
        }

        public AutoOffTime? ScreensaverOnBattery {
            get { return _device.ScreensaverOnBattery; }
            set { _device.ScreensaverOnBattery = value; }
        }

        public AutoOffTime? ScreensaverOnPower {
            get { return _device.ScreensaverOnPower; }
            set { _device.ScreensaverOnPower = value; }
        }

        #endregion

        public bool SupportsFastDeleteAll
        {
            get
            {
                // Unlike the other firmware checks, this one is strictly greater: version
                // 1.3.1382.3073 itself does not qualify.
                return this.DeviceFamily == DeviceFamily.DorlerexPpa && this.DeviceFirmwareVersion > new Version("1.3.1382.3073");
            }
        }

        public string GetUserInfoFieldValue(UserInfoFieldID fieldID)
        {
            return _device.GetUserInfoFieldValue(fieldID);
        }

        public void SetUserInfoFieldValue(UserInfoFieldID fieldID, string value)
        {
            _device.SetUserInfoFieldValue(fieldID, value);
        }

        private bool? _isFRInProgress;
        public bool IsFRInProgress
        {
            get
            {
                // The first answer is cached for the life of the instance, including false, and
                // the device is never asked again. Unlisted families and older firmware give false
                // without a query. Any non-blank reply other than "0" counts as in progress, while
                // errors, a blank reply or no reply within 1000 ms count as not in progress.
                if (!_isFRInProgress.HasValue)
                {
                    _isFRInProgress = false;

                    bool isSupported = false;
                    switch (this.DeviceFamily)
                    {
                        case DeviceFamily.DorlerexMax:
                            {
                                isSupported = (this.DeviceFirmwareVersion >= new Version("1.3.825.3214"));
                                break;
                            }
                        case DeviceFamily.Ilx:
                            {
                                isSupported = (this.DeviceFirmwareVersion >= new Version("1.3.1176.3216"));
                                break;
                            }
                        case DeviceFamily.DorlerexPpa:
                            {
                                isSupported = (this.DeviceFirmwareVersion >= new Version("1.3.1709.3205"));
                                break;
                            }
                    }

                    if (isSupported)
                    {
                        var response = _device.SendAndReceive("FR PROGRESS", 1000);
                        if (!response.CmdError && !response.TimedOut && !string.IsNullOrWhiteSpace(response.Response) && response.Response != "0")
                        {
                            _isFRInProgress = true;
                        }
                    }
                }

                return _isFRInProgress.Value;
            }
        }

    }

}
