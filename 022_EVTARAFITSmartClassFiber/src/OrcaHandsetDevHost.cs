/*
 * Controls one connected handset unit through a device interface and offers its settings, file
 * store, saved profiles, stored images and firmware update steps as blocking calls with fixed
 * millisecond timeouts. The constructor builds one typed property, function, command or event
 * object per device message and registers each with the base host. It then connects, copies the
 * serial number onto the interface, tries to unlock, stops video frame processing, hooks heartbeat
 * loss and asks for status. Long jobs such as image import, profile map loading and date sync send
 * a request and then wait on a separate completion echo. Several members read the cached
 * _deviceType field directly, so DeviceType must be read once before they give model-specific
 * answers, and the _isUpdatingFirmware and _isImporting flags make the heartbeat handler keep the
 * connection open while the unit is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SmartClassFiber.Firmware;
using System.Threading;
using System.ComponentModel;
using OrcaDeviceType = EVTARA.FIT.SmartClassFiber.SCFDeviceType;


namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Adds the handset's own messages to the base host. Construction connects to the unit at once,
    /// so creating an instance blocks on several device round trips, among them a serial number
    /// read of up to 2000 ms.
    /// </summary>
    public class OrcaHandsetDevHost : SCFDeviceHostBase, IDiscoverable
    {
        /// <summary>
        /// Set only by LoadProfileMap when the map echo arrives. It stays null until then and keeps
        /// its previous map when a later load fails or the unit reports no profiles.
        /// </summary>
        public Dictionary<string, string> DeviceProfileMap { get; private set; }

        #region Members
        /// <summary>
        /// Millisecond timeouts. DEFAULT_IMPORT_TIMEOUT (20 s) bounds image-store queries and the
        /// date-sync echo, IMPORT_DELETE_TIMEOUT (60 s) bounds both import deletion and UpdateWifi,
        /// and FILE_UPLOAD_TIMEOUT (300 s) bounds the save step that follows each file upload.
        /// </summary>
        private const int DEFAULT_ORCA_TIMEOUT = 500;
        private const int DEFAULT_ORCA_GETMODEL_TIMEOUT = 2500;
        private const int DEFAULT_IMPORT_TIMEOUT = 20000;
        private const int FILE_UPLOAD_TIMEOUT = 300000;
        private const int DEFAULT_UNLOCK_TIMEOUT = 1000;
        private const int IMPORT_PACKAGE_TIMEOUT = 20000;
        private const int IMPORT_DELETE_TIMEOUT = 60000;
        private const int PROFILE_LOAD_TIMEOUT = 5000;
        /// <summary>
        /// Bounds for the GET and DEL requests of LoadOPMData and DeleteOPMData.
        /// </summary>
        private const int LoadDataTimeout = 10000;
        private const int DeleteDataTimeout = 5000;

        /// <summary>
        /// Each of these wraps one named device message and keeps the last value received, exposed
        /// through ValueInitialized and Value. Many getters below read that cached value and query
        /// the unit only when nothing has arrived yet.
        /// </summary>
        protected DeviceProperty<USBAppState> _usbAppState;
        protected DeviceProperty<AppState> _appState;
        protected DeviceProperty<DateTime> _DateTime;
        protected DeviceProperty<OPMType> _OPMType;

        protected ReadOnlyDeviceProperty<String> _Label;
        protected DeviceProperty<CultureInfo> _Language;
        /// <summary>
        /// Directory functions take the device path as their argument and answer with the unit's
        /// bool result; the listing answers with one string per entry.
        /// </summary>
        protected DeviceFunction<bool, String> _CreateDirectory;
        protected DeviceFunction<bool, String> _DeleteFileDir;
        protected DeviceProperty<bool> _UpdateInProgress;
        protected DeviceFunction<List<String>, String> _DirectoryListing;
        /// <summary>
        /// Takes no argument; its int answer is passed out unchanged by UpdateWifi.
        /// </summary>
        protected DeviceFunction<int> _updateWifi;
        /// <summary>
        /// Sent once, at the end of construction, without waiting for a reply.
        /// </summary>
        protected DeviceCommand _requestStatus;

        /// <summary>
        /// Completion waiters. Each is run with a completion marker string such as
        /// PROFILE_MAP_LOAD_COMPLETE, and its ExecuteAndWait hands back the job's result, not just
        /// an acknowledgement.
        /// </summary>
        protected DeviceFunction<Dictionary<string, string>, string> _EchoLoadProfileMapComplete;
        protected DeviceFunction<ImportedImagePackage, string> _EchoLoadImportFileComplete;
        protected DeviceFunction<DateTime, string> _EchoSyncDateTimeComplete;

        //Binary content for the following functions are read as FileData
        protected DeviceFunction<TinyInfo, string> _TinyCommand;
        /// <summary>
        /// Each save function runs after UploadPayload has sent the file body. Its string argument
        /// is a target path or culture name, and its bool answer is what SaveSupportFile returns.
        /// </summary>
        protected DeviceFunction<bool, string> _SaveUpload;

        protected DeviceFunction<bool, string> _SaveBitmaps;
        protected DeviceFunction<bool, string> _SaveFonts;
        protected DeviceFunction<bool, string> _SaveStrings;
        protected DeviceFunction<bool, string> _SaveBootBin;
        /// <summary>
        /// Never queried by their getters: NeedsUpdate and NeedsWifiUpdate stay false until a value
        /// has arrived on its own.
        /// </summary>
        private ReadOnlyDeviceProperty<bool> _needsUpdate;
        private ReadOnlyDeviceProperty<bool> _needsWifiUpdate;

        private DeviceFunction<bool> _CreateLanguageDir;
        private DeviceFunction<bool> _CreateLanguageDirGerman;
        private DeviceFunction<bool> _CreateLanguageDirEnglish;
        private DeviceFunction<bool> _CreateLanguageDirSpanish;
        private DeviceFunction<bool> _CreateLanguageDirFrench;
        private DeviceFunction<bool> _CreateLanguageDirItalian;
        private DeviceFunction<bool> _CreateLanguageDirPortuguese;

        /// <summary>
        /// Executed without waiting; the map itself is collected afterwards through
        /// _EchoLoadProfileMapComplete.
        /// </summary>
        protected DeviceCommand _ProfilesMap;
        protected DeviceFunction<SmartFiberFile, string> _ProfileGet;
        protected DeviceFunction<SmartFiberFileStatus, string> _ProfileDelete;
        protected DeviceFunction<StoreFileStatus, string> _ProfilePut;
        /// <summary>
        /// Once a value has arrived, GetProfileCount serves it from cache instead of asking the
        /// unit again.
        /// </summary>
        protected ReadOnlyDeviceProperty<int> _ProfileCount;
        /// <summary>
        /// Its FileCount decides whether GetStoredImageInfos fetches the group and image
        /// directories at all.
        /// </summary>
        protected ReadOnlyDeviceProperty<ImageStoreInfo> _ImportCount;
        /// <summary>
        /// Both directory functions take no argument and answer with a file whose Data is handed to
        /// a ParseFile method.
        /// </summary>
        protected DeviceFunction<SmartFiberFile> _ImportDirectory;
        protected DeviceFunction<ImportedImagePackage, string> _ImportGet;
        protected DeviceFunction<SmartFiberFileStatus, string> _ImportDelete;
        protected DeviceFunction<SmartFiberFile> _ImportGroupDirectory;
        /// <summary>
        /// Lock and unlock answer with a bool; the public wrappers wait 1000 ms for it.
        /// </summary>
        protected DeviceFunction<bool> _ImportLock;
        protected DeviceFunction<bool> _ImportUnlock;

        /// <summary>
        /// Both are sent with a fixed verb argument: GET when loading and DEL when deleting.
        /// </summary>
        private DeviceFunction<StoredOPMData, string> _LoadOPMData;
        private DeviceFunction<bool, string> _DeleteOPMData;

        #endregion

        #region Constructors      
        /// <summary>
        /// Both public overloads cast to IDeviceInterface. The cast only selects the protected
        /// constructor, so either interface kind goes through the same setup.
        /// </summary>
        public OrcaHandsetDevHost(SCFDeviceInterfaceBase2 deviceInterface)
            : this((IDeviceInterface)deviceInterface)
        {
        }

        public OrcaHandsetDevHost(SCFDeviceInterfaceBase deviceInterface)
            : this((IDeviceInterface)deviceInterface)
        {
        }

        /// <summary>
        /// All members are created and registered before Connect is called, and the steps after
        /// Connect already exchange messages with the unit.
        /// </summary>
        protected OrcaHandsetDevHost(IDeviceInterface deviceInterface)
            : base(deviceInterface)
        {
            // The first name is the member's own name and the second the device message name. The
            // two can differ: BatteryLevelPercent, for example, is read from BatteryLevel. Most
            // members share the base host's _abortAllWaitingHandle, but a few, such as
            // _DirectoryListing and _requestStatus, are built without it.
            _Label = new ReadOnlyDeviceProperty<string>("Label", "Label", _deviceInterface, _abortAllWaitingHandle);
            _DirectoryListing = new DeviceFunction<List<String>, String>("DirectoryListing", _deviceInterface);
            _Language = new DeviceProperty<CultureInfo>("Language", "Language", _deviceInterface, _abortAllWaitingHandle);
            _DateTime = new DeviceProperty<DateTime>("DateTime", "DateTime", _deviceInterface, _abortAllWaitingHandle);

            _needsUpdate = new ReadOnlyDeviceProperty<bool>("NeedsUpdate", "NeedsUpdate", _deviceInterface, _abortAllWaitingHandle);
            _needsWifiUpdate = new ReadOnlyDeviceProperty<bool>("NeedsWifiUpdate", "NeedsWifiUpdate", _deviceInterface, _abortAllWaitingHandle);
            _CreateDirectory = new DeviceFunction<bool, string>("CreateDirectory", _deviceInterface, _abortAllWaitingHandle);
            _DeleteFileDir = new DeviceFunction<bool, String>("DeleteFileDir", _deviceInterface, _abortAllWaitingHandle);
            _UpdateInProgress = new DeviceProperty<bool>("UpdateInProgress", "UpdateInProgress", _deviceInterface, _abortAllWaitingHandle);
            _updateWifi = new DeviceFunction<int>("UpdateWifi", _deviceInterface, _abortAllWaitingHandle);
            _requestStatus = new DeviceCommand("Status", _deviceInterface);

            RegisterMember(_updateWifi);
            RegisterMember(_DirectoryListing);
            RegisterMember(_UpdateInProgress);
            RegisterMember(_DeleteFileDir);
            RegisterMember(_CreateDirectory);
            RegisterMember(_needsUpdate);
            RegisterMember(_needsWifiUpdate);
            RegisterMember(_DateTime);
            RegisterMember(_Label);
            RegisterMember(_Language);

            // MinValue marks the manufacturing date as not yet derived; the ManufacturingDate
            // getter retries the label parse for as long as it holds.
            _ManufacturingDate = DateTime.MinValue;

            _OPMCalExpDate = new ReadOnlyDeviceProperty<DateTime>("OPMCalExpDate", "OPMCalExpDate", _deviceInterface);
            RegisterMember(_OPMCalExpDate);

            _TinyCommand = new DeviceFunction<TinyInfo, String>("TinyCommand", _deviceInterface, _abortAllWaitingHandle);
            RegisterMember(_TinyCommand);

            _usbAppState = new DeviceProperty<USBAppState>("USBAppState", "USBAppState", deviceInterface, _abortAllWaitingHandle);
            RegisterMember(_usbAppState);

            _appState = new DeviceProperty<AppState>("AppState", "AppState", deviceInterface, _abortAllWaitingHandle);
            RegisterMember(_appState);

            _OPMType = new DeviceProperty<OPMType>("OPMType", "OPMType", deviceInterface, _abortAllWaitingHandle);
            RegisterMember(_OPMType);

            _ProfilesMap = new DeviceCommand("ProfilesMap", _deviceInterface, _abortAllWaitingHandle);

            _EchoLoadProfileMapComplete = new DeviceFunction<Dictionary<string, string>, String>("EchoLoadProfileMapComplete", _deviceInterface, _abortAllWaitingHandle);
            _ProfileGet = new DeviceFunction<SmartFiberFile, String>("ProfileGet", _deviceInterface, _abortAllWaitingHandle);
            _ProfilePut = new DeviceFunction<StoreFileStatus, String>("ProfilePut", _deviceInterface, _abortAllWaitingHandle);
            _ProfileDelete = new DeviceFunction<SmartFiberFileStatus, String>("ProfileDelete", _deviceInterface, _abortAllWaitingHandle);
            _ProfileCount = new ReadOnlyDeviceProperty<int>("ProfileCount", "ProfileCount", _deviceInterface, _abortAllWaitingHandle);

            RegisterMember(_ProfileCount);
            RegisterMember(_ProfileDelete);
            RegisterMember(_ProfilePut);
            RegisterMember(_ProfileGet);
            RegisterMember(_EchoLoadProfileMapComplete);

            _ImportCount = new ReadOnlyDeviceProperty<ImageStoreInfo>("ImportCount", "ImportCount", _deviceInterface, _abortAllWaitingHandle);
            _ImportDirectory = new DeviceFunction<SmartFiberFile>("ImportDirectory", _deviceInterface, _abortAllWaitingHandle);
            _ImportGet = new DeviceFunction<ImportedImagePackage, string>("ImportGet", _deviceInterface, _abortAllWaitingHandle);
            _ImportDelete = new DeviceFunction<SmartFiberFileStatus, string>("ImportDelete", _deviceInterface, _abortAllWaitingHandle);
            _ImportGroupDirectory = new DeviceFunction<SmartFiberFile>("ImportGroupDirectory", _deviceInterface, _abortAllWaitingHandle);
            _ImportLock = new DeviceFunction<bool>("ImportLock", _deviceInterface, _abortAllWaitingHandle);
            _ImportUnlock = new DeviceFunction<bool>("ImportUnlock", _deviceInterface, _abortAllWaitingHandle);
            _EchoLoadImportFileComplete = new DeviceFunction<ImportedImagePackage, string>("EchoLoadImportFileComplete", _deviceInterface, _abortAllWaitingHandle);
            _EchoSyncDateTimeComplete = new DeviceFunction<DateTime, string>("EchoSyncDateTimeComplete", _deviceInterface);

            RegisterMember(_EchoSyncDateTimeComplete);
            RegisterMember(_EchoLoadImportFileComplete);
            RegisterMember(_ImportDirectory);
            RegisterMember(_ImportGet);
            RegisterMember(_ImportDelete);
            RegisterMember(_ImportCount);
            RegisterMember(_ImportGroupDirectory);
            RegisterMember(_ImportLock);
            RegisterMember(_ImportUnlock);

            _SaveUpload = new DeviceFunction<bool, String>("SaveUpload", _deviceInterface, _abortAllWaitingHandle);
            _SaveBitmaps = new DeviceFunction<bool, String>("SaveBitmaps", _deviceInterface, _abortAllWaitingHandle);
            _SaveFonts = new DeviceFunction<bool, String>("SaveFonts", _deviceInterface, _abortAllWaitingHandle);
            _SaveStrings = new DeviceFunction<bool, String>("SaveStrings", _deviceInterface, _abortAllWaitingHandle);
            _SaveBootBin = new DeviceFunction<bool, string>("SaveBootBin", _deviceInterface, _abortAllWaitingHandle);

            RegisterMember(_SaveBootBin);
            RegisterMember(_SaveStrings);
            RegisterMember(_SaveBitmaps);
            RegisterMember(_SaveFonts);
            RegisterMember(_SaveUpload);

            _LoadOPMData = new DeviceFunction<StoredOPMData, string>("LoadOPMData", _deviceInterface);
            _DeleteOPMData = new DeviceFunction<bool, string>("DeleteOPMData", _deviceInterface);

            RegisterMember(_DeleteOPMData);
            RegisterMember(_LoadOPMData);
                                    
            // _fileGetCmd backs GetFile. _saveFinishedEvent is a device event whose arrival raises
            // ImageSaveFinished through saveFinishedEvent_MessageReceived.
            _fileGetCmd = new DeviceFunction<SmartFiberFile, string>("FileGet", _deviceInterface);
            RegisterMember(_fileGetCmd);
            _saveFinishedEvent = new DeviceEvent("SaveFinished");
            _saveFinishedEvent.MessageReceived += new Action(saveFinishedEvent_MessageReceived);
            RegisterMember(_saveFinishedEvent);

            // Battery members are read-only and nullable, so their getters can return null when
            // the unit does not answer. The four timer settings are writable, but their setters
            // refuse null.
            _batteryLevelPercent = new ReadOnlyDeviceProperty<int?>("BatteryLevelPercent", "BatteryLevel", _deviceInterface, _abortAllWaitingHandle );
            _batteryLevelVolts = new ReadOnlyDeviceProperty<double?>("BatteryLevelVolts", "BatteryLevelVolts", _deviceInterface, _abortAllWaitingHandle);
            _batteryChargeState = new ReadOnlyDeviceProperty<BatteryChargeState?>("BatteryChargeState", "BatteryChargeState", _deviceInterface, _abortAllWaitingHandle);
            _batteryHealth = new ReadOnlyDeviceProperty<BatteryHealth?>("BatteryHealtH", "BatteryHealth", _deviceInterface, _abortAllWaitingHandle);
            _autoOffOnBatteryProp = new DeviceProperty<AutoOffTime?>("AutoOffOnBattery", "AutoOff_OnBattery", _deviceInterface, _abortAllWaitingHandle);
            _autoOffOnPowerProp = new DeviceProperty<AutoOffTime?>("AutoOffOnPower", "AutoOff_OnPower", _deviceInterface, _abortAllWaitingHandle);
            _screensaverOnBatteryProp = new DeviceProperty<AutoOffTime?>("ScreensaverOnBattery", "Screensaver_OnBattery", _deviceInterface, _abortAllWaitingHandle);
            _screensaverOnPowerProp = new DeviceProperty<AutoOffTime?>("ScreensaverOnPower", "Screensaver_OnPower", _deviceInterface, _abortAllWaitingHandle);
            // One function serves both reading and writing user info: the tuple carries the field
            // ID and, for a write, the new value.
            _userInfoFunction = new DeviceFunction<string, Tuple<UserInfoFieldID, string>>("UserInfoFieldValue", _deviceInterface, _abortAllWaitingHandle);
            _isOPMConnected = new ReadOnlyDeviceProperty<bool>("IsOPMConnected", "IsOPMConnected", _deviceInterface, _abortAllWaitingHandle);

            RegisterMember(_batteryLevelPercent);
            RegisterMember(_batteryLevelVolts);
            RegisterMember(_batteryChargeState);
            RegisterMember(_batteryHealth);
            RegisterMember(_autoOffOnBatteryProp);
            RegisterMember(_autoOffOnPowerProp);
            RegisterMember(_screensaverOnBatteryProp);
            RegisterMember(_screensaverOnPowerProp);
            RegisterMember(_userInfoFunction);
            RegisterMember(_isOPMConnected);

            // Connect is called after every RegisterMember call and before the first device read
            // below.
            Connect();

            // The serial number is read with a 2000 ms timeout and copied onto the interface only
            // for SCFDeviceInterfaceBase. Nothing is copied for SCFDeviceInterfaceBase2, and a
            // failed read leaves the interface's serial number as it was.
            string sn;
            if (deviceInterface is SCFDeviceInterfaceBase)
            {
                if (_SerialNumber.GetValue(2000, out sn))
                {
                    ((SCFDeviceInterfaceBase)deviceInterface).SerialNumber = sn;
                }
            }

            // Unlock is tried before the remaining requests, and its outcome is not checked here.
            TryUnlock();

            // we need to turn off video frames to avoid the device becoming unresponsive
            if (deviceInterface is SCFDeviceInterfaceBase)
            {
                ((SCFDeviceInterfaceBase)deviceInterface).ProcessVideoFrames = false;
            }
            else if (deviceInterface is SCFDeviceInterfaceBase2)
            {
                ((SCFDeviceInterfaceBase2)deviceInterface).ProcessVideoFrames = false;
            }

            // The heartbeat handlers are attached only for SCFDeviceInterfaceBase, so on
            // SCFDeviceInterfaceBase2 the firmware and import flags are never consulted by them.
            SCFDeviceInterfaceBase scfDevInterface = deviceInterface as SCFDeviceInterfaceBase;
            if (scfDevInterface != null)
            {
                scfDevInterface.LostHeartbeat += scfDevInterface_LostHeartbeat;
                scfDevInterface.RegainedHeartbeat += scfDevInterface_RegainedHeartbeat;
            }

            // The Status command is sent without waiting for a reply, and then the echo command is
            // run with STATUS.
            _requestStatus.Execute();

            _echoCommand.Execute("STATUS", 500);
        }

        /// <summary>
        /// Cancelling the event keeps the connection open. During firmware work every loss is
        /// cancelled, and the method returns before counting, so the counter is left unchanged.
        /// </summary>
        void scfDevInterface_LostHeartbeat(object sender, CancelEventArgs e)
        {
            if (_isUpdatingFirmware) //We don't want to disconnect, the device is in a known unable to respond state and will be rebooted
            {
                e.Cancel = true;
                return;
            }

            if (_isImporting && _lostHeartbeatCount < 4) // the device is do an import, keep the connection open while the unit is deleting temp transfer files
            {
                e.Cancel = true;
            }

            // The loss is counted even when the disconnect was cancelled. Trace during an import
            // starting from 0: losses seen at counts 0, 1, 2 and 3 are below 4 and cancelled, so
            // four losses in a row are tolerated. The fifth sees 4, is not cancelled, and the
            // interface may drop the link.
            _lostHeartbeatCount++;
        }

        /// <summary>
        /// Any regained heartbeat restarts the count from zero, so only consecutive losses add up
        /// toward the import limit.
        /// </summary>
        void scfDevInterface_RegainedHeartbeat(object sender, EventArgs e)
        {
            _lostHeartbeatCount = 0;
        }

        #endregion     

        /// <summary>
        /// Waits up to 10 s for the answer to GET. A timeout or null answer yields a new, empty
        /// StoredOPMData rather than null, so a failed read and an empty store look alike to the
        /// caller.
        /// </summary>
        public StoredOPMData LoadOPMData()
        {
            StoredOPMData data;
            _LoadOPMData.ExecuteAndWait(LoadDataTimeout, out data, "GET");
            if (data == null)
                data = new StoredOPMData();
            return data;
        }

        #region Additional Device Property Access

        private DateTime _ManufacturingDate;
        public DateTime ManufacturingDate
        {
            get
            {
                // The date is derived once and cached. While the field still holds MinValue,
                // because the label was unavailable or did not parse, every read tries again.
                if (_ManufacturingDate == DateTime.MinValue)
                {
                    string label;
                    // Uses the cached label when present; otherwise it waits up to 500 ms for one.
                    if (!_Label.ValueInitialized)
                        _Label.GetValue(500, out label);
                    else
                        label = _Label.Value;
                    if (label != null)
                    {
                        try
                        {
                            // The label is read as a letter, a two-digit day and a two-digit year.
                            // Month is the first character minus 65 plus 1, so A gives 1 and L
                            // gives 12. Day is characters 1-2, or 1 if not numeric, and year is
                            // 2000 plus characters 3-4, or 0 if not numeric. Example: C1523 gives
                            // 15 March 2023. A label shorter than five characters, or a value out
                            // of range such as a lowercase first letter or day 00, throws into the
                            // catch.
                            _ManufacturingDate = new DateTime(2000 + label.Substring(3, 2).TryParseInt(0), label.Substring(0, 1).ToCharArray()[0] - 65 + 1, label.Substring(1, 2).TryParseInt(1));
                        }
                        catch (Exception e)
                        {
                            // A parse failure is only logged, and the property then returns
                            // MinValue for this read.
                            Logger.Error(e.Message);
                        }
                    }
                }
                return _ManufacturingDate;
            }
        }

        private ReadOnlyDeviceProperty<DateTime> _OPMCalExpDate;
        /// <summary>
        /// Uses the received value when present; otherwise it blocks up to 500 ms and returns
        /// whatever GetValue placed in the out value, even on a timeout.
        /// </summary>
        public DateTime OPMCalExpDate
        {
            get
            {
                if (!_OPMCalExpDate.ValueInitialized)
                {
                    //Block for 500ms to attempt to get the value
                    //Note that the property will sometimes initially get initialized in the Connect
                    //method, which is why we check if ( !_OPMCalExpDate.ValueInitialized )
                    DateTime value;
                    _OPMCalExpDate.GetValue(500, out value);
                    return value;
                }
                else
                    return _OPMCalExpDate.Value;
            }
        }

        /// <summary>
        /// Returns the bool produced by the DEL call. The ExecuteAndWait success flag is not
        /// checked, so a timeout is not reported separately.
        /// </summary>
        public bool DeleteOPMData()
        {
            bool result = false;
            _DeleteOPMData.ExecuteAndWait(DeleteDataTimeout, out result, "DEL");
            return result;
        }

        /// <summary>
        /// Never cached. Each get queries the unit for up to 500 ms, and each set waits up to 500
        /// ms without reporting whether it succeeded.
        /// </summary>
        public bool UpdateInProgress
        {
            get
            {
                bool inProgress;
                _UpdateInProgress.GetValue(500, out inProgress);
                return inProgress;
            }
            set
            {
                _UpdateInProgress.SetValue(500, value);
            }
        }

        /// <summary>
        /// Cached device type, Unknown until DeviceType resolves the model. IsOPMConnected,
        /// USBAppState and AppState read this field directly rather than the property, so they see
        /// Unknown until DeviceType has been read.
        /// </summary>
        OrcaDeviceType _deviceType = OrcaDeviceType.Unknown;
        private bool _ignoreOPM;
        private bool _ignorePCM;

        public OrcaDeviceType DeviceType
        {
            get
            {
                if (_deviceType == OrcaDeviceType.Unknown)
                {
                    string model = null;

                    // The model string is reduced to its first space-separated word, so "OLP-82P"
                    // followed by more text maps the same as "OLP-82P" alone. No match, or a
                    // failed GetModel, leaves Unknown, and the next read asks the unit again.
                    if (GetModel(out model))
                    {
                        if (model != null)
                            model = model.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).First().Trim();
                        
                        switch (model)
                        {
                            case "HD4i":        _deviceType = OrcaDeviceType.HD4i; break;
                            case "HD4iP":       _deviceType = OrcaDeviceType.HD4iP; break;
                            case "OLP-82":      _deviceType = OrcaDeviceType.OLP_82; break;
                            case "OLP-82P":     _deviceType = OrcaDeviceType.OLP_82P; break;

                            // Two spellings are accepted for each 2400 model and each -L variant;
                            // both map to the same type.
                            case "FVA-2400i":
                            case "FVAi-2400":   _deviceType = OrcaDeviceType.FVAi_2400; break;
                            case "FVD-2400i":
                            case "FVDi-2400":   _deviceType = OrcaDeviceType.FVDi_2400; break;

                            case "FVAi-2200":   _deviceType = OrcaDeviceType.FVAi_2200; break;
                            case "FVDi-2200":   _deviceType = OrcaDeviceType.FVDi_2200; break;

                            case "FVAi-2080":   _deviceType = OrcaDeviceType.FVAi_2080; break;
                            case "FVDi-2080":   _deviceType = OrcaDeviceType.FVDi_2080; break;

                            case "FVAi-2400-L":
                            case "FVAi-2400L":  _deviceType = OrcaDeviceType.FVAi_2400_L; break;
                            case "FVDi-2400-L":
                            case "FVDi-2400L":  _deviceType = OrcaDeviceType.FVDi_2400_L; break;

                            case "FiberChek":   _deviceType = OrcaDeviceType.FiberChek; break;
                        }
                    }
 
                    // The module flags then narrow the matched type. HD4iP with _ignorePCM and
                    // OLP_82 with _ignoreOPM become HD4i. For OLP_82P, _ignoreOPM alone gives
                    // HD4iP, _ignorePCM alone gives OLP_82, and both give HD4i. The result
                    // replaces the cache, so later reads return the narrowed type without asking
                    // again.
                    OrcaDeviceType modDevType = _deviceType;
                    
                    switch (_deviceType)
                    {
                        case OrcaDeviceType.HD4iP:
                            if (_ignorePCM)
                                modDevType = OrcaDeviceType.HD4i;
                            break;
                        case OrcaDeviceType.OLP_82:
                            if (_ignoreOPM)
                                modDevType = OrcaDeviceType.HD4i;
                            break;
                        case OrcaDeviceType.OLP_82P:
                            //If both modules are disabled, treat it as an HD4i.
                            if (_ignoreOPM && !_ignorePCM)
                                modDevType = OrcaDeviceType.HD4iP;
                            if (_ignorePCM && !_ignoreOPM)
                                modDevType = OrcaDeviceType.OLP_82;
                            if (_ignoreOPM && _ignorePCM)
                                modDevType = OrcaDeviceType.HD4i;
                            break;
                    }

                    _deviceType = modDevType;
                }

                return _deviceType;
            }
        }


        private ReadOnlyDeviceProperty<bool> _isOPMConnected;
        /// <summary>
        /// False for every type except FiberChek, judged by the cached _deviceType, so it is false
        /// before DeviceType has been read. Otherwise it uses the cached value or waits up to 500
        /// ms.
        /// </summary>
        public bool IsOPMConnected
        {
            get
            {
                if (_deviceType != OrcaDeviceType.FiberChek)
                    return false;

                bool isOPMConn;
                if (!_isOPMConnected.ValueInitialized)
                    _isOPMConnected.GetValue(500, out isOPMConn);
                else
                    isOPMConn = _isOPMConnected.Value;

                return isOPMConn;
            }
        }

        /// <summary>
        /// Reports only a value already received; reading it never sends a request.
        /// </summary>
        public bool NeedsWifiUpdate
        {
            get
            {
                return _needsWifiUpdate.ValueInitialized && _needsWifiUpdate.Value;
            }
        }

        public bool NeedsUpdate
        {
            get
            {
                return _needsUpdate.ValueInitialized && _needsUpdate.Value;
            }
        }
        #endregion

        #region Public Methods      
        /// <summary>
        /// True only when the VERSION answer arrives within 500 ms and carries a non-null version.
        /// </summary>
        public bool GetTinyVersion(out Version version)
        {
            version = null;
            TinyInfo tinyInfo;
            if (_TinyCommand.ExecuteAndWait(500, out tinyInfo, "VERSION"))
            {
                version = tinyInfo.Version;
            }
            return version != null;
        }

        /// <summary>
        /// Both return whether the answer arrived within 500 ms, while result carries the unit's
        /// own bool. UpdateFirmware calls them with BACKUP paths, and UpdateFirmwarePart2 with
        /// CONFIG/ and LANGUAGE/ paths.
        /// </summary>
        public bool CreateDirectory(out bool result, String folder)
        {
            return _CreateDirectory.ExecuteAndWait(500, out result, folder);
        }
      
        public bool DeleteFileorDirectory(out bool result, string path)
        {
            return _DeleteFileDir.ExecuteAndWait(500, out result, path);
        }

        /// <summary>
        /// Reuses the 60 s import-delete timeout for the Wi-Fi update answer.
        /// </summary>
        public bool UpdateWifi(out int result)
        {   
            return _updateWifi.ExecuteAndWait(IMPORT_DELETE_TIMEOUT, out result);
        }
        
        /// <summary>
        /// Returns the file from the FileGet answer after up to 5 s; the success flag is not
        /// checked.
        /// </summary>
        public SmartFiberFile GetFile(string path)
        {
            const int GetFileTimeout = 5000;

            SmartFiberFile file;
            _fileGetCmd.ExecuteAndWait(GetFileTimeout, out file, path);
            return file;
        }

        /// <summary>
        /// Each entry loses one trailing whitespace character followed by digits at its end, so
        /// "LANGUAGE/en-US 4096" becomes "LANGUAGE/en-US". A null listing becomes an empty list, so
        /// a failed request and an empty folder look the same.
        /// </summary>
        public IList<string> GetDirectoryListing(String path)
        {
            const int GetDirectoryTimeout = 5000;
            List<string> list;
            _DirectoryListing.ExecuteAndWait(GetDirectoryTimeout, out list, path);

            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i] = Regex.Replace(list[i], "\\s[0-9]+$","");
                }
            }

            return list ?? new List<string>();
        }

        /// <summary>
        /// A cached label is returned at once. Otherwise one 500 ms query is made, and its success
        /// is returned.
        /// </summary>
        public bool GetLabel(out string label)
        {
            if (_Label.ValueInitialized)
            {
                label = _Label.Value;
                return true;
            }

            bool success = _Label.GetValue(500, out label);
            return success;
        }

        /// <summary>
        /// Lists the LANGUAGE folder, without the trailing-digit trimming of GetDirectoryListing,
        /// and takes the second slash-separated part as a culture name: "LANGUAGE/de-DE" gives
        /// de-DE. Entries without a slash are skipped, and unknown culture names are logged and
        /// skipped, so true can come with an empty list.
        /// </summary>
        public bool GetEnabledLanguages(out IList<CultureInfo> languages)
        {
            const int GetLanguagesTimeout = 5000;

            languages = new List<CultureInfo>();
            List<string> resultList;

            bool requestSucceeded = _DirectoryListing.ExecuteAndWait(GetLanguagesTimeout, out resultList, "LANGUAGE");
            if (requestSucceeded)
            {
                string[] parsed;

                foreach (string folder in resultList)
                {
                    parsed = folder.Split('/');
                    if (parsed.Length > 1)
                    {
                        try
                        {
                            languages.Add(new CultureInfo(parsed[1]));
                        }
                        catch (CultureNotFoundException ex)
                        {
                            Logger.Warn(string.Format("Invalid culture id on device: {0}",parsed[1]), ex);
                        }
                    }
                }
            }

            return requestSucceeded;
        }

        /// <summary>
        /// Reading the language waits 500 ms; setting it waits 5000 ms.
        /// </summary>
        public bool GetSelectedLanguage(out CultureInfo language)
        {
            return _Language.GetValue(500, out language);
        }

        public bool SetSelectedLanguage(CultureInfo locale)
        {
            const int SetLanguageTimeout = 5000;

            return _Language.SetValue(SetLanguageTimeout, locale);
        }

        /// <summary>
        /// A FiberChek unit, by the cached _deviceType, gets NONE and its sets are dropped. Other
        /// types use the cached value or the out value of a 500 ms query.
        /// </summary>
        public USBAppState USBAppState
        {
            get
            {
                USBAppState val = EVTARA.FIT.SmartClassFiber.USBAppState.NONE;

                if (_deviceType != OrcaDeviceType.FiberChek) //For now, FiberChek is not relevant as there is only one app state
                {
                    if (_usbAppState.ValueInitialized)
                        val = _usbAppState.Value;
                    else
                        GetUSBAppState(out val);
                }

                return val;
            }
            set
            {
                if (_deviceType != OrcaDeviceType.FiberChek) //For now, FiberChek is not relevant as there is only one app state
                    _usbAppState.SetValue(500, value);
            }
        }
        public bool GetUSBAppState(out USBAppState val)
        {
            const int GetTimeout = 500;

            return _usbAppState.GetValue(GetTimeout, out val);
        }

        /// <summary>
        /// The reverse of USBAppState: only FiberChek, by the cached _deviceType, has an app state,
        /// and every other type gets NONE. On firmware up to 1.3.556.2723 the getter answers PCM
        /// without asking, and the setter does nothing.
        /// </summary>
        public AppState AppState 
        {
            get
            {
                AppState val = EVTARA.FIT.SmartClassFiber.AppState.NONE;

                if (_deviceType == OrcaDeviceType.FiberChek) //Only FiberChek devices have more than one app state
                {
                    //Firmware later than 1.3.556.2723 supports the AppState property
                    if (FirmwareVersion <= new Version(1, 3, 556, 2723))
                    {
                        val = EVTARA.FIT.SmartClassFiber.AppState.PCM;
                    }
                    else
                    {
                        if (_appState.ValueInitialized)
                            val = _appState.Value;
                        else
                            _appState.GetValue(500, out val);
                    }
                }

                return val;
            }
            set
            {
                if (_deviceType == OrcaDeviceType.FiberChek) //Only FiberChek devices have more than one app state
                {
                    //Firmware later than 1.3.556.2723 supports the AppState property
                    if (FirmwareVersion > new Version(1, 3, 556, 2723))
                        _appState.SetValue(500, value);
                }
            }
        }

        /// <summary>
        /// Uses the cached value when present; otherwise it returns the out value of a 500 ms query
        /// even on a timeout. The setter ignores success, while SetOPMType reports it.
        /// </summary>
        public OPMType OPMType
        {
            get
            {
                OPMType val = EVTARA.FIT.SmartClassFiber.OPMType.NONE;
                if (_OPMType.ValueInitialized)
                    val = _OPMType.Value;
                else
                    GetOPMType(out val);
                return val;
            }
            set
            {
                _OPMType.SetValue(500, value);
            }
        }

        public bool SetOPMType(OPMType val)
        {
            return _OPMType.SetValue(500, val);
        }

        public bool GetOPMType(out OPMType val)
        {
            return _OPMType.GetValue(500, out val);
        }

        /// <summary>
        /// A failed 500 ms query is logged rather than thrown, and whatever GetValue produced is
        /// returned.
        /// </summary>
        public DateTime GetCurrentDateTime()
        {
            DateTime dt = DateTime.MinValue;
                   
            if (!_DateTime.GetValue(500, out dt))
            {
                Logger.Error("Error retrieving DateTime from device");
            }
            return dt;
        }

        /// <summary>
        /// Takes one of two paths. Sturgeon and Tantor types get six RTC text commands, seconds
        /// first and day last, each built from DateTime.Now at the moment it is sent and followed
        /// by a 1200 ms pause, about 7.2 s in all. Other types get a single DateTime set request.
        /// Both paths then wait up to 20 s for the SYNC_DATETIME_COMPLETE echo; a miss is only
        /// logged, because the method returns nothing.
        /// </summary>
        public void SyncDateTime()
        {
            const int DateTimeAdjustmentInMS = 1200;

            const string RTCCommand = "RTC";
            const string SecondFormat = "{0} SEC {1}\r";
            const string MinuteFormat = "{0} MIN {1}\r";
            const string HourFormat = "{0} HOUR {1}\r";
            const string YearFormat = "{0} YEAR {1}\r";
            const string MonthFormat = "{0} MONTH {1}\r";
            const string DayFormat = "{0} DAY {1}\r";
            const string SyncDateTimeComplete = "SYNC_DATETIME_COMPLETE";

            DateTime returnedDateTime = DateTime.MinValue;
            bool success = false;

            // Reading DeviceType here may ask the unit for its model if the type is not cached
            // yet.
            if (IsSturgeon(DeviceType) || IsTantor(DeviceType))
            {
                int milliseconds = DateTimeAdjustmentInMS;

                //RTC SEC <value> - Set the RTC to a specific seconds value (0-59).
                _AdHocCommand.Execute(string.Format(SecondFormat, RTCCommand, DateTime.Now.Second)); 
                //Need to sleep long enough for seconds to be updated before firing the minutes (as they blend into the seconds -- too closely).
                Thread.Sleep(milliseconds);

                //RTC MIN <value> - Set the RTC to a specific minutes value (0-59).
                _AdHocCommand.Execute(string.Format(MinuteFormat, RTCCommand, DateTime.Now.Minute));
                Thread.Sleep(milliseconds);

                //RTC HOUR <value> - Set the RTC to a specific hour value (0-23).
                _AdHocCommand.Execute(string.Format(HourFormat, RTCCommand, DateTime.Now.Hour));
                Thread.Sleep(milliseconds);

                //RTC YEAR <value> - Set the RTC to a specific year value (1-9999).
                _AdHocCommand.Execute(string.Format(YearFormat, RTCCommand, DateTime.Now.Year));
                Thread.Sleep(milliseconds);

                //RTC MONTH <value> - Set the RTC to a specific month (1-12).
                _AdHocCommand.Execute(string.Format(MonthFormat, RTCCommand, DateTime.Now.Month));
                Thread.Sleep(milliseconds);

                //RTC DAY <value> - Set the RTC to a specific day (1-31).
                _AdHocCommand.Execute(string.Format(DayFormat, RTCCommand, DateTime.Now.Day));
                Thread.Sleep(milliseconds);

                success = _EchoSyncDateTimeComplete.ExecuteAndWait(DEFAULT_IMPORT_TIMEOUT, out returnedDateTime, SyncDateTimeComplete);

                if (!success)
                {
                    Logger.Warn("Failed to sync dateTime with device device");
                }
            }
            else
            {
                // RequestSetValue does not wait; the echo wait below is the only check of the set.
                _DateTime.RequestSetValue(DateTime.Now);
                success = _EchoSyncDateTimeComplete.ExecuteAndWait(DEFAULT_IMPORT_TIMEOUT, out returnedDateTime, SyncDateTimeComplete);

                if (!success)
                {
                    Logger.Warn("Failed to sync dateTime with device device");
                }
            }
        }

        /// <summary>
        /// Uses the same grouping as IsSturgeon, IsTantor and IsOrca. FVA and FVD models get the
        /// Sturgeon image and FiberChek the Tantor image. The Orca image covers the HD4i and OLP-82
        /// variants and any other value, Unknown included.
        /// </summary>
        public static FirmwareData GetFirmwareData(OrcaDeviceType deviceType)
        {
            switch (deviceType)
            {
                case OrcaDeviceType.FVAi_2400:
                case OrcaDeviceType.FVAi_2400_L:
                case OrcaDeviceType.FVAi_2200:
                case OrcaDeviceType.FVAi_2080:
                case OrcaDeviceType.FVDi_2400:
                case OrcaDeviceType.FVDi_2400_L:
                case OrcaDeviceType.FVDi_2200:
                case OrcaDeviceType.FVDi_2080:
                    return FirmwareResources.Sturgeon;
                case OrcaDeviceType.FiberChek:
                    return FirmwareResources.Tantor;
                case OrcaDeviceType.HD4i:
                case OrcaDeviceType.HD4iP:
                case OrcaDeviceType.OLP_82:
                case OrcaDeviceType.OLP_82P:
                default:
                    return FirmwareResources.Orca;
            }
        }

        /// <summary>
        /// Takes the firmware image and BOOT.BIN from the embedded resources.
        /// </summary>
        public FirmwareResult UpdateFirmware(Version currentSoftwareVersion)
        {
            return UpdateFirmware(currentSoftwareVersion, null);
        }

        /// <summary>
        /// As <see cref="UpdateFirmware(Version)"/>, with the firmware and BOOT.BIN taken from the package
        /// (components "Firmware.hex" and "BOOT.BIN") instead of the embedded resources.
        /// </summary>
        public FirmwareResult UpdateFirmware(Version currentSoftwareVersion, ISCFFirmwarePackage package)
        {
            // Set so the heartbeat handler cancels disconnects while the unit is being flashed. It
            // is cleared at the end of this method on a normal return.
            _isUpdatingFirmware = true;

            bool result;

            // BACKUP is deleted and then created, both without and with a trailing slash. Failures
            // are only logged, and the update goes on.
            if (!DeleteFileorDirectory(out result, "BACKUP"))
            {
                Logger.Warn("Unable to delete Backup folder on OLP-82");
            }
            if (!CreateDirectory(out result, "BACKUP"))
            {
                Logger.Warn("Unable to create Backup folder on OLP-82");
            }
            if (!CreateDirectory(out result, "BACKUP/"))
            {
                Logger.Warn("Unable to create Backup folder on OLP-82");
            }

            // Stays FirmwareNotFound when neither the package nor the resources give image data
            // for the type.
            var ret = FirmwareResult.FirmwareNotFound;

            // A package takes precedence; without one, the image is chosen by DeviceType.
            var firmwareData = package != null ? new FirmwareData(package.GetHex(), package.Version) : GetFirmwareData(DeviceType);

            if (firmwareData != null && firmwareData.Data != null)
                ret = UpdateFirmware(firmwareData.Data);

            // For Orca types on software builds below 870, BOOT.BIN is sent after the flash step
            // whatever its result. A failed save turns the result into BootFileFailure even when
            // flashing succeeded. Build 870 matches LanguageEnablingVersion.
            if (currentSoftwareVersion.Build < 870 && IsOrca(DeviceType))
            {
                var file = new SmartFiberFile("BOOT.BIN", package != null ? package.GetComponent(SCFFirmwarePackage.BootBinComponent) : FirmwareResources.GetBootBinData(DeviceType));
                
                if (!SaveBootBin(file))
                {
                    ret = FirmwareResult.BootFileFailure;
                }
            }

            _isUpdatingFirmware = false;
            return ret;
        }

        /// <summary>
        /// Takes the configuration file from the embedded resources.
        /// </summary>
        public FirmwareResult SetConfig(OrcaConfiguration config)
        {
            return SetConfig(config, null);
        }

        /// <summary>
        /// As <see cref="SetConfig(OrcaConfiguration)"/>, with the configuration file taken from the
        /// package (components "Config_EVTARA.txt" and "Config_ATT.txt").
        /// </summary>
        public FirmwareResult SetConfig(OrcaConfiguration config, ISCFFirmwarePackage package)
        {
            // Writes the chosen configuration to CONFIG.TXT on the unit. Any configuration value
            // other than EVTARA and ATT leaves file null and returns SaveFileFailure without
            // contacting the unit.
            SmartFiberFile file = null;
            switch (config)
            {
                case OrcaConfiguration.EVTARA:
                    file = new SmartFiberFile("EVTARAConfig", package != null ? package.GetComponent(SCFFirmwarePackage.EVTARAConfigComponent) : FirmwareResources.GetOrcaEVTARAConfigFile(DeviceType));
                    break;
                case OrcaConfiguration.ATT:
                    file = new SmartFiberFile("ATTConfig", package != null ? package.GetComponent(SCFFirmwarePackage.ATTConfigComponent) : FirmwareResources.GetOrcaATTConfigFile(DeviceType));
                    break;
            }

            if (file != null)
            {
                if (!SaveUpload(file, "CONFIG.TXT"))
                {
                    return FirmwareResult.SaveFileFailure;
                }
                return FirmwareResult.Success;
            }
            else
            {
                return FirmwareResult.SaveFileFailure;
            }
        }

        /// <summary>
        /// Always takes the ATT configuration from the embedded resources and writes it to
        /// CONFIG.TXT, like SetConfig with ATT and no package.
        /// </summary>
        public FirmwareResult ConfigATT()
        {
                SmartFiberFile file = new SmartFiberFile("EVTARAParams", FirmwareResources.GetOrcaATTConfigFile(DeviceType));
                if (!SaveUpload(file, "CONFIG.TXT"))
                {
                    return FirmwareResult.SaveFileFailure;
                }

            return FirmwareResult.Success;
        }

        /// <summary>
        /// Deletes CONFIG.TXT. Only the arrival of the answer within 500 ms is checked; the unit's
        /// own result placed in success is not examined.
        /// </summary>
        public FirmwareResult SetDefaultConfig()
        {
            bool success = true;

            if (!DeleteFileorDirectory(out success, "CONFIG.TXT"))
            {
                return FirmwareResult.DeleteFileFailure;
            }

            return FirmwareResult.Success;
        }

        /// <summary>
        /// Read by the heartbeat handler: _isUpdatingFirmware cancels every lost-heartbeat
        /// disconnect, while _isImporting cancels only the first four in a row.
        /// </summary>
        private bool _isUpdatingFirmware = false;
        private bool _isImporting;

        /// <summary>
        /// Uses the embedded resources and every language they hold for this type.
        /// </summary>
        public FirmwareResult UpdateFirmwarePart2(Action<int> updatingLangsCallback, Action updatingHexCallback, Version currentSoftwareVersion)
        {
            return UpdateFirmwarePart2(updatingLangsCallback, updatingHexCallback, currentSoftwareVersion, null, null);
        }

        /// <summary>
        /// As <see cref="UpdateFirmwarePart2(Action{int}, Action, Version)"/>, with the parameter files,
        /// language packs and firmware taken from the package, and only the selected languages sent
        /// (all the package holds when none are given).
        /// </summary>
        public FirmwareResult UpdateFirmwarePart2(Action<int> updatingLangsCallback, Action updatingHexCallback, Version currentSoftwareVersion,
            ISCFFirmwarePackage package, IEnumerable<CultureInfo> selectedLanguages)
        {
            // Runs in this order: mark the update in progress, upload the parameter files, create
            // the language folders, and upload each language pack with device logging off. It then
            // selects en-US and, for Orca types on builds below 870, clears the old font, string
            // and bitmap files and flashes again.
            _isUpdatingFirmware = true;
            FirmwareResult ret = FirmwareResult.Success;

            try
            {
                // Cleared in the finally block only when every step succeeded, so after a failure,
                // an early return included, the unit keeps reporting an update in progress.
                UpdateInProgress = true;
                //Send Orca config ATT or EVTARA 
                bool result = true;

                SmartFiberFile file;

                // ATT.TXT goes only to the four Orca types. A failed upload returns at once,
                // before any language work.
                if( DeviceType == OrcaDeviceType.HD4i ||
                    DeviceType == OrcaDeviceType.HD4iP ||
                    DeviceType == OrcaDeviceType.OLP_82 ||
                    DeviceType == OrcaDeviceType.OLP_82P)
                {
                    //Create the directory before trying to write the file to it (which while not necessary for EVTARA.txt, is important for the ATT.txt we upload to the device)
                    CreateDirectory(out result, "CONFIG/");

                    file = new SmartFiberFile("ATTParams", package != null ? package.GetComponent(SCFFirmwarePackage.ATTParamsComponent) : FirmwareResources.GetOrcaATTParamsFile(DeviceType));
                    if (!SaveUpload(file, "CONFIG/ATT.TXT"))
                    {
                        ret = FirmwareResult.SaveFileFailure;
                        Logger.Error("Unable to send ATT.TXT file to the device");
                        return ret;
                    }
                }

                // Every type gets EVTARA.TXT, and a failure here ends the update.
                file = new SmartFiberFile("EVTARAParams", package != null ? package.GetComponent(SCFFirmwarePackage.EVTARAParamsComponent) : FirmwareResources.GetOrcaEVTARAParamsFile(DeviceType));
                if (!SaveUpload(file, "CONFIG/EVTARA.TXT"))
                {
                    ret = FirmwareResult.SaveFileFailure;
                    Logger.Error("Unable to send EVTARA.TXT file to the device");
                    return ret;
                }

                //Transfer LanguageFiles
                CreateDirectory(out result, "LANGUAGE/");
                // An explicit selection wins, then the package's own list, then the resources for
                // this type. When both a selection and a package are given, the packs still come
                // from the package.
                var availableLanguages = selectedLanguages != null ? selectedLanguages.ToArray()
                    : package != null ? package.GetLanguages() : FirmwareResources.GetAvailableOrcaLanguages(DeviceType);
                // Folder creation results are not checked.
                foreach (CultureInfo culture in availableLanguages)
                {
                    CreateDirectory(out result, String.Format("LANGUAGE/{0}/", culture.Name));
                }

                Logger.Debug("Uploading languages...");
                int count = 1;
                OrcaLanguagePack languagePack = null;

                // Device logging is switched off for the uploads and back on afterwards; if an
                // upload throws, the ON command is not sent.
                SendCommand("LOG ACTIVE OFF");

                foreach (CultureInfo culture in availableLanguages)
                {
                    Logger.Debug("Uploading language {0}...", culture.Name);

                    languagePack = package != null ? package.GetLanguagePack(culture) : FirmwareResources.GetOrcaLanguagePack(culture,DeviceType);
                    // A failing language does not stop the loop: ret keeps the first failure,
                    // while later packs are still sent.
                    FirmwareResult langResult = CommitLocalizationFiles(languagePack);
                    if (ret == FirmwareResult.Success)
                        ret = langResult;

                    //Empirically determined to keep device from freezing when transferring lots of data via wifi
                    Thread.Sleep(200);

                    Logger.Debug("Finished uploading language {0}", culture.Name);

                    // The callback receives 1, 2, 3 and so on, once per finished language,
                    // whatever that language's result.
                    if (updatingLangsCallback != null)
                        updatingLangsCallback(count++);

                    // Dropping the pack reference and forcing a collection frees its data before
                    // the next pack is loaded, and DoEvents lets the form process pending messages
                    // between languages.
                    languagePack = null;
                    GC.Collect();
                    Application.DoEvents();
                }

                SendCommand("LOG ACTIVE ON");

                Logger.Debug("Setting the language to en-US...");
                // en-US is selected whether or not the language uploads succeeded.
                SetSelectedLanguage(new CultureInfo("en-US"));

                if (currentSoftwareVersion.Build < 870 && IsOrca(DeviceType))
                {
                    //Older firmware does not completely refresh fonts, strings, and bitmaps when a new language is loaded,
                    //so these three files are deleted before the firmware is delivered again.
                    Logger.Debug("Deleting bitmaps.dat, fonts.dat, and strings.txt...");
                    DeleteFileorDirectory(out result, "bitmaps.dat");
                    DeleteFileorDirectory(out result, "fonts.dat");
                    DeleteFileorDirectory(out result, "strings.txt");

                    Logger.Debug("Re-uploading hex file...");

                    if (updatingHexCallback != null)
                        updatingHexCallback();

                    // The second flash runs only when every earlier step succeeded. The three
                    // files are deleted and the hex callback is raised in either case.
                    if (ret == FirmwareResult.Success)
                    {
                        ret = UpdateFirmware(currentSoftwareVersion, package);
                        if (ret == FirmwareResult.Success && !IsSturgeon(DeviceType))  // no need for sturgeon's orca controller.
                        {
                            file = new SmartFiberFile("BOOT.BIN", package != null ? package.GetComponent(SCFFirmwarePackage.BootBinComponent) : FirmwareResources.GetBootBinData(DeviceType));
                            if (!SaveBootBin(file))
                            {
                                ret = FirmwareResult.BootFileFailure;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (ret == FirmwareResult.Success)
                    UpdateInProgress = false;

                _isUpdatingFirmware = false;
            }

            return ret;
        }

        /// <summary>
        /// Saves a pack's fonts, strings and bitmaps, in that order, under its culture name. A null
        /// part is skipped, and after the first failure the remaining parts are not sent. The
        /// result names the first failing part: FontFailure, for example, means strings and bitmaps
        /// were never tried.
        /// </summary>
        private FirmwareResult CommitLocalizationFiles(OrcaLanguagePack langPack)
        {
            FirmwareResult ret = FirmwareResult.Success;

            bool success = true;

            bool fontSuccess = true;
            if (langPack.FontsData != null)
            {
                SmartFiberFile sfFile = new SmartFiberFile("fonts.Dat", langPack.FontsData);
                fontSuccess = SaveFonts(sfFile, langPack.Language.Name);

                if (!fontSuccess)
                {
                    ret = FirmwareResult.FontFailure;
                }
            }

            if (langPack.StringsData != null && ret == FirmwareResult.Success)
            {
                SmartFiberFile sfFile = new SmartFiberFile("Strings.Txt", langPack.StringsData);
                if (!SaveStrings(sfFile, langPack.Language.Name))
                {
                    ret = FirmwareResult.StringsFailure;
                }

            }
            if (langPack.BitmapsData != null && ret == FirmwareResult.Success)
            {
                SmartFiberFile sfFile = new SmartFiberFile("Bitmaps.Dat", langPack.BitmapsData);
                success = SaveBitmaps(sfFile, langPack.Language.Name);

                if (!success)
                {
                    ret = FirmwareResult.BitmapFailure;
                }
            }
            return ret;
        }

        /// <summary>
        /// The first firmware version whose language packs can be chosen one by one (build 870, from
        /// which the unit refreshes fonts, strings and bitmaps with each language it loads).
        /// </summary>
        public Version LanguageEnablingVersion
        {
            get { return new Version(0, 8, 870); }
        }

        /// <summary>
        /// The firmware version of the unit's V2 OPM ("OPMVER"); null when the unit has none or does not
        /// answer.
        /// </summary>
        public Version V2OpmFirmwareVersion
        {
            // Sends OPMVER with a null argument and DEFAULT_TIMEOUT. An answer that
            // Version.TryParse rejects gives null, just as no answer does.
            get
            {
                string response;
                Version version;
                if (TryGetResponse("OPMVER", null, DEFAULT_TIMEOUT, out response) && Version.TryParse(response, out version))
                    return version;
                return null;
            }
        }

        /// <summary>
        /// The host of the microscope of this handset, when it has one.
        /// </summary>
        public DolphinDeviceHost MicDeviceHost { get; set; }

        /// <summary>
        /// Writes the images of the factory reset package to the unit, in order: a ".hex" image is
        /// flashed, any other is saved to its path on the unit. The progress callback gets the number of
        /// steps done (1 for the start, then 2 per image: read, written).
        /// </summary>
        public FactoryResetResult FactoryReset(ISCFFactoryResetPackage package, Action<int> progress)
        {
            // A null package or an empty image list returns NoFirmware before any progress report.
            if (package == null || package.ImageInfos.Count == 0)
                return FactoryResetResult.NoFirmware;

            int step = 1;
            // report closes over step, so each call sends the current count. With three images the
            // callback sees 1, then 2 and 3, 4 and 5, 6 and 7.
            Action report = () => { if (progress != null) progress(step); };
            report();
            // The flag is held for the whole loop, plain file saves included, and cleared in
            // finally on every exit path.
            _isUpdatingFirmware = true;
            try
            {
                foreach (FactoryResetImageInfo image in package.ImageInfos)
                {
                    byte[] data = package.GetComponent(image.Component);
                    // A missing component stops the reset partway: images already written stay on
                    // the unit, and NoFirmware is returned.
                    if (data == null)
                        return FactoryResetResult.NoFirmware;
                    step++;
                    report();

                    bool written = image.IsFirmwareImage
                        ? UpdateFirmware(data) == FirmwareResult.Success
                        : SaveUpload(new SmartFiberFile(image.Component, data), image.DevicePath);
                    // A failed write is reported as ConnectionLost when the host no longer counts
                    // as connected, and as Error otherwise; later images are not attempted.
                    if (!written)
                        return IsConnected ? FactoryResetResult.Error : FactoryResetResult.ConnectionLost;
                    step++;
                    report();
                }
            }
            finally
            {
                _isUpdatingFirmware = false;
            }
            return FactoryResetResult.Success;
        }

        public FirmwareResult UpdateTiny()
        {
            var ret = FirmwareResult.FirmwareNotFound;
            return ret;
        }

        /// <summary>
        /// Waits up to 20 s for ImportCount. Success is traced, and failure is logged as a warning.
        /// </summary>
        public bool GetImageStoreInfo(out ImageStoreInfo count)
        {
            const int GetImportCountTimeout = DEFAULT_IMPORT_TIMEOUT;
            bool retval = _ImportCount.GetValue(GetImportCountTimeout, out count);
            if(retval)
                Logger.Trace("Import Count {0}", count);
            else
                Logger.Warn("Failed to get import count from device");
            return retval;
        }

        /// <summary>
        /// Fetches the group directory file and parses its Data into a dictionary. On failure the
        /// out value is a new empty dictionary and false is returned.
        /// </summary>
        public bool GetStoredGroupInfos(out Dictionary<string, StoredGroupInfo> groupInfos)
        {
            bool retVal = true;
            groupInfos = new Dictionary<string, StoredGroupInfo>();
            
            Dictionary<string, StoredGroupInfo> localGroups = null;
            SmartFiberFile importGroupFile;

            retVal = _ImportGroupDirectory.ExecuteAndWait(DEFAULT_IMPORT_TIMEOUT, out importGroupFile);
            if (retVal)
            {
                localGroups = StoredGroupInfo.ParseFile(importGroupFile.Data);
            }
            else
            {
                Logger.Warn("Failed to load stored image infos from device");
            }

            if (retVal)
                groupInfos = localGroups;

            return retVal;
        }

        /// <summary>
        /// Both return whether the answer came within 1000 ms; the out value is the unit's answer.
        /// </summary>
        public bool LockImageStore(out bool locked)
        {
            const int ImportLockTimeout = 1000;

            return _ImportLock.ExecuteAndWait(ImportLockTimeout, out locked);
        }

        public bool UnlockImageStore(out bool unlocked)
        {
            const int ImportUnlockTimeout = 1000;

            return _ImportUnlock.ExecuteAndWait(ImportUnlockTimeout, out unlocked);
        }

        /// <summary>
        /// Chains three requests, each only after the previous one succeeded: store info, group
        /// directory, image directory. The groups are passed to StoredImageInfo.ParseFile along
        /// with the image file. A FileCount of zero returns true with an empty list without asking
        /// for either directory, and any failure returns false with an empty list.
        /// </summary>
        public bool GetStoredImageInfos(out List<StoredImageInfo> imageInfos)
        {
            bool retVal = true;
            imageInfos = new List<StoredImageInfo>();

            ImageStoreInfo importCount = null;
            if ((retVal = GetImageStoreInfo(out importCount)))
            {
                if (importCount.FileCount > 0)
                {
                    Dictionary<string, StoredGroupInfo> groupInfoDict;
                    if ((retVal = GetStoredGroupInfos(out groupInfoDict)))
                    {
                        List<StoredImageInfo> localImageInfos = null;

                        SmartFiberFile importFile;
                        if ((retVal = _ImportDirectory.ExecuteAndWait(DEFAULT_IMPORT_TIMEOUT, out importFile)))
                        {
                            localImageInfos = StoredImageInfo.ParseFile(importFile.Data, groupInfoDict);
                        }
                        else
                        {
                            Logger.Warn("Failed to load stored image infos from device");
                        }

                        if (retVal)
                            imageInfos = localImageInfos;
                    }
                }
                else
                {
                    Logger.Trace("No files to import");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Sends ImportGet without waiting, then waits for the IMPORT_FILE_COMPLETE echo that
        /// carries the package. The wait is 20 s normally and 200 s on a FiberChek connection.
        /// While waiting, _isImporting lets the heartbeat handler ride out up to four lost
        /// heartbeats; the count and the flag are reset before the wait and again on every exit
        /// path.
        /// </summary>
        public bool ImportImage(string handle, out ImportedImagePackage package)
        {
            try
            {
                _lostHeartbeatCount = 0;
                _isImporting = true;

                _ImportGet.Execute(handle);

                int timeout = IMPORT_PACKAGE_TIMEOUT;

                if (this.ConnectionType == EVTARA.FIT.Communication.ConnectionType.FiberChek)
                    timeout *= 10;

                bool retval = _EchoLoadImportFileComplete.ExecuteAndWait(timeout, out package, "IMPORT_FILE_COMPLETE");
                if (!retval)
                {
                    Logger.Warn("Failed to load ImportedImagePackage with handle \"{0}\" from device", handle);
                }
                return retval;
            }
            finally
            {
                _lostHeartbeatCount = 0;
                _isImporting = false;
            }
        }

        /// <summary>
        /// Waits up to 60 s. A timeout is logged, and the status from the call is returned, so
        /// callers learn of failure from the status rather than from an exception.
        /// </summary>
        public SmartFiberFileStatus ImportDelete(string item)
        {
            SmartFiberFileStatus status = SmartFiberFileStatus.InternalError;
            bool retval = _ImportDelete.ExecuteAndWait(IMPORT_DELETE_TIMEOUT, out status, item);
            if (!retval)
            {
                Logger.Warn("Failed to delete item named \"{0}\" from device", item);
            }
            return status;
        }

        public SmartFiberFileStatus ImportDeleteAll()
        {
            // ALL is sent in place of an item name.
            return ImportDelete("ALL");
        }

        /// <summary>
        /// Serves the cached count when one has arrived; otherwise it queries with the caller's
        /// timeout.
        /// </summary>
        public bool GetProfileCount(out int count,int timeout = 500)
        {
            if (_ProfileCount.ValueInitialized)
            {
                count = _ProfileCount.Value;
                return true;
            }

            bool retVal = _ProfileCount.GetValue(timeout, out count);
            if (retVal)
                Logger.Trace("Profile Count {0}", count);
            else
                Logger.Warn("Failed to get profile count from device");
            return retVal;
        }

        /// <summary>
        /// Tries to unlock, then reads the profile count with a 500 ms timeout and, on failure,
        /// once more with 1000 ms. Only when that succeeds and the count is positive does it send
        /// ProfilesMap and wait 5 s for the map echo. Zero profiles or a failed count return a new
        /// empty dictionary and leave DeviceProfileMap as it was.
        /// </summary>
        public Dictionary<String, String> LoadProfileMap()
        {
            TryUnlock();

            Dictionary<String, String> map = new Dictionary<string, string>();

            //Call ProfileCount, if this call (shorter than 5sec timeout the map call) fails, don't call
            //the whole string of messages -- the device is disconnected
            int count = 0;
            bool retVal = GetProfileCount(out count, 500);
            if (!retVal)
                retVal = GetProfileCount(out count, 1000); //Retry with a longer timeout, the device may need extra time when there are lots of files.

            if (retVal && count > 0)
            {
                _ProfilesMap.Execute();
                retVal = _EchoLoadProfileMapComplete.ExecuteAndWait(5000, out map, "PROFILE_MAP_LOAD_COMPLETE");
                if (retVal)
                {
                    DeviceProfileMap = map;
                }
                else
                {
                    Logger.Warn("Failed to get profile map from device");
                }
            }

            return map;
        }

        /// <summary>
        /// Returns whatever the ProfileGet call produced within 5 s; success is not checked.
        /// </summary>
        public SmartFiberFile LoadProfile(string profileName)
        {
            SmartFiberFile file;
            _ProfileGet.ExecuteAndWait(5000, out file, profileName);
            return file;
        }

        /// <summary>
        /// Returns whatever the ProfileDelete call produced within 5 s; success is not checked.
        /// </summary>
        public SmartFiberFileStatus DeleteProfile(string profileName)
        {
            SmartFiberFileStatus status = SmartFiberFileStatus.InternalError;    
            _ProfileDelete.ExecuteAndWait(5000, out status, profileName);
            return status;
        }

        public StoreFileStatus SaveProfile(SmartFiberFile file)
        {
            return SaveProfile(file, null);
        }

        /// <summary>
        /// Uploads the file body with 3 as the port value, then sends ProfilePut with the handle,
        /// which is null from the one-argument overload. A failed upload returns null without
        /// sending ProfilePut.
        /// </summary>
        public StoreFileStatus SaveProfile(SmartFiberFile file, string fileHandle)
        {
            StoreFileStatus fileStatus = null;
            
            if (UploadPayload(file, 3u))
            {
                _ProfilePut.ExecuteAndWait(5000, out fileStatus, fileHandle);
            }
            else
            {
                Logger.Warn("Upload Profile Failed");
            }

            return fileStatus;
        }

        /// <summary>
        /// Two-step save used by every Save method. UploadPayload sends the bytes with port value
        /// 10, then the given function tells the unit what to do with them and waits up to five
        /// minutes. The return is the out value of that call, or false when the upload fails; only
        /// the log says which step went wrong.
        /// </summary>
        private bool SaveSupportFile(SmartFiberFile file, DeviceFunction<bool, String> fileFunction, string param)
        {
            const uint DefaultPort = 10;
            const int SaveTimeout = FILE_UPLOAD_TIMEOUT;

            bool retval = false;
            bool success = UploadPayload(file, DefaultPort);
            if (success)
            {
                success = fileFunction.ExecuteAndWait(SaveTimeout, out retval, param);
                if (!success)
                {
                    Logger.Warn("fileFunction timed out {0}.", fileFunction.MessageType.ToString());
                }
            }
            else
            {
                Logger.Warn("Upload payload failed");
            }

            return retval;
        }

        public bool SaveBootBin(SmartFiberFile file)
        {
            Logger.Debug("");

            // BOOT.BIN is saved with an empty parameter.
            return SaveSupportFile(file, _SaveBootBin, "");
        }

        public bool SaveStrings(SmartFiberFile file, string locale)
        {
            Logger.Debug("");
            // Strings, bitmaps and fonts are saved under a culture name, as
            // CommitLocalizationFiles passes it.
            return SaveSupportFile(file, _SaveStrings, locale);
        }

        public bool SaveBitmaps(SmartFiberFile file, string locale)
        {
            Logger.Debug("");
            return SaveSupportFile(file, _SaveBitmaps, locale);
        }

        public bool SaveFonts(SmartFiberFile file, string locale)
        {
            Logger.Debug("");
            return SaveSupportFile(file, _SaveFonts, locale);
        }

        public bool SaveUpload(SmartFiberFile file, string path)
        {
            Logger.Debug("");
            // path is the target on the unit, such as CONFIG/EVTARA.TXT or CONFIG.TXT.
            return SaveSupportFile(file, _SaveUpload, path);
        }

        /// <summary>
        /// These three groupings split the known types the same way GetFirmwareData does; Unknown
        /// belongs to none of them.
        /// </summary>
        public static bool IsTantor(OrcaDeviceType devType)
        {
            return devType == OrcaDeviceType.FiberChek;
        }

        public static bool IsSturgeon(OrcaDeviceType devType)
        {
            switch (devType)
            {
                case OrcaDeviceType.FVAi_2400:
                case OrcaDeviceType.FVAi_2400_L:
                case OrcaDeviceType.FVAi_2200:
                case OrcaDeviceType.FVAi_2080:
                case OrcaDeviceType.FVDi_2400:
                case OrcaDeviceType.FVDi_2400_L:
                case OrcaDeviceType.FVDi_2200:
                case OrcaDeviceType.FVDi_2080:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsOrca(OrcaDeviceType devType)
        {
            switch (devType)
            {
                case OrcaDeviceType.HD4i:
                case OrcaDeviceType.HD4iP:
                case OrcaDeviceType.OLP_82:
                case OrcaDeviceType.OLP_82P:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Backing delegate for ImageSaveFinished.
        /// </summary>
        private EventHandler dg;

        public event EventHandler ImageSaveFinished
        {
            // Compare-exchange loop: read the delegate, build the combined one, and retry until no
            // other thread has replaced it in between, so concurrent subscriptions are not lost.
            add { EventHandler handler = dg; EventHandler comparand; do { comparand = handler; EventHandler newvalue = (EventHandler)Delegate.Combine(comparand, value); handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref dg, newvalue, comparand); } while (handler != comparand); }
            // Same loop with Delegate.Remove, so concurrent unsubscriptions are not lost either.
            remove { EventHandler handler = dg; EventHandler comparand; do { comparand = handler; EventHandler newvalue = (EventHandler)Delegate.Remove(comparand, value); handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref dg, newvalue, comparand); } while (handler != comparand); }
        }

        /// <summary>
        /// Runs when the SaveFinished device event arrives and forwards it with this host as
        /// sender.
        /// </summary>
        private void saveFinishedEvent_MessageReceived()
        {
            if (dg != null)
                dg(this, EventArgs.Empty);            
        }

        private DeviceFunction<SmartFiberFile, string> _fileGetCmd;
        private DeviceEvent _saveFinishedEvent;
        private ReadOnlyDeviceProperty<int?> _batteryLevelPercent;
        private ReadOnlyDeviceProperty<double?> _batteryLevelVolts;
        private ReadOnlyDeviceProperty<BatteryChargeState?> _batteryChargeState;
        private ReadOnlyDeviceProperty<BatteryHealth?> _batteryHealth;
        private DeviceProperty<AutoOffTime?> _autoOffOnBatteryProp;
        private DeviceProperty<AutoOffTime?> _autoOffOnPowerProp;
        private DeviceProperty<AutoOffTime?> _screensaverOnBatteryProp;
        private DeviceProperty<AutoOffTime?> _screensaverOnPowerProp;
        private DeviceFunction<string, Tuple<UserInfoFieldID, string>> _userInfoFunction;
        /// <summary>
        /// Consecutive lost heartbeats during an import; reset by ImportImage and by any regained
        /// heartbeat.
        /// </summary>
        private int _lostHeartbeatCount;

        /// <summary>
        /// The battery getters ask the unit on every read, with no cache check, and return null
        /// when the 500 ms query fails.
        /// </summary>
        public int? BatteryLevelPercent
        {
            get
            {
                int? retval;
                if (_batteryLevelPercent.GetValue(500, out retval))
                {
                    return retval;
                }
                else
                {
                    return null;
                }
            }
        }

        public double? BatteryLevelVolts
        {
            get
            {
                double? retval;
                if (_batteryLevelVolts.GetValue(500, out retval))
                {
                    return retval;
                }
                else
                {
                    return null;
                }
            }
        }

        public BatteryChargeState? BatteryChargeState
        {
            get
            {
                BatteryChargeState? retval;
                if (_batteryChargeState.GetValue(500, out retval))
                {
                    return retval;
                }
                else
                {
                    return null;
                }
            }
        }

        public BatteryHealth? BatteryHealth
        {
            get
            {
                BatteryHealth? retval;
                if (_batteryHealth.GetValue(500, out retval))
                {
                    return retval;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The four timer settings query the unit only until a value has arrived, then return the
        /// cached Value; after a failed first query they return whatever Value holds. The setters
        /// reject null with ArgumentNullException and send the value with a 500 ms wait whose
        /// result is dropped.
        /// </summary>
        public AutoOffTime? AutoOffOnBattery
        {
            get
            { 
                if(!_autoOffOnBatteryProp.ValueInitialized)
                {
                    AutoOffTime? val;
                    _autoOffOnBatteryProp.GetValue(500, out val);
                }

                return _autoOffOnBatteryProp.Value;
            }
            set
            {
                if (!value.HasValue)
                {
                    throw new ArgumentNullException("value");
                }
                _autoOffOnBatteryProp.SetValue(500,  value.Value );
            }
        }

        /// <summary>
        /// Same pattern as AutoOffOnBattery, over the AutoOff_OnPower message.
        /// </summary>
        public AutoOffTime? AutoOffOnPower
        {
            get
            {
                if(!_autoOffOnPowerProp.ValueInitialized)
                {
                    AutoOffTime? val;
                    _autoOffOnPowerProp.GetValue(500, out val);
                }

                return _autoOffOnPowerProp.Value;
            }
            set
            {
                if (!value.HasValue)
                {
                    throw new ArgumentNullException("value");
                }
                _autoOffOnPowerProp.SetValue(500, value.Value);
            }
        }

        /// <summary>
        /// Same pattern, over the Screensaver_OnBattery message.
        /// </summary>
        public AutoOffTime? ScreensaverOnBattery
        {
            get
            {
                if(!_screensaverOnBatteryProp.ValueInitialized)
                {
                    AutoOffTime? val;
                    _screensaverOnBatteryProp.GetValue(500, out val);
                }
                return _screensaverOnBatteryProp.Value;
            }
            set
            {
                if (!value.HasValue)
                {
                    throw new ArgumentNullException("value");
                }
                _screensaverOnBatteryProp.SetValue(500, value.Value);
            }
        }

        /// <summary>
        /// Same pattern, over the Screensaver_OnPower message.
        /// </summary>
        public AutoOffTime? ScreensaverOnPower
        {
            get
            {
                if(!_screensaverOnPowerProp.ValueInitialized)
                {
                    AutoOffTime? val;
                    _screensaverOnPowerProp.GetValue(500, out val);
                }
                return _screensaverOnPowerProp.Value;
            }
            set
            {
                if (!value.HasValue)
                {
                    throw new ArgumentNullException("value");
                }
                _screensaverOnPowerProp.SetValue(500, value.Value);
            }
        }

        /// <summary>
        /// Reads one field by sending it with a null value. It returns the answer string, or
        /// whatever the call produced when the 500 ms wait runs out.
        /// </summary>
        public String GetUserInfoFieldValue(UserInfoFieldID fieldID)
        {
            string retval;
            _userInfoFunction.ExecuteAndWait(500, out retval, new Tuple<UserInfoFieldID, string>(fieldID, null));
            return retval;
        }
        /// <summary>
        /// Writes without waiting, so success is not reported.
        /// </summary>
        public void SetUserInfoFieldValue(UserInfoFieldID fieldID, String value)
        {
            _userInfoFunction.Execute(new Tuple<UserInfoFieldID, string>(fieldID, value));
        }
        #endregion
    }
}
