/*
 * Drives a device's PON application over the ENI interface. PONApp offers typed calls for
 * supported wavelengths, threshold sets and stored readings. PONAppMessageProcessor turns each
 * named request into device command strings and turns the replies back into payloads. Several
 * requests fan out into many device queries, each tagged with its position and total, and the
 * processor keeps partial results in fields until the last tagged reply arrives, then sends one
 * combined interface message. Threshold sets are handled by selecting a set on the device and then
 * reading or writing its current thresholds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using EVTARA.FIT.Devices;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.ENI {
    public class PONApp : StorageApp, IDisposable, IPONApp {
        /// <summary>
        /// Wait limit for property reads; function calls use the inherited STORAGE_REQUEST_TIMEOUT
        /// instead.
        /// </summary>
        private const int TIMEOUT_DEFAULT = 5000;
        #region Privates
        /// <summary>
        /// Added to the device interface only when the app is supported; Dispose removes it.
        /// </summary>
        private PONAppMessageProcessor _ponAppMsgProc;

        private ReadOnlyDeviceProperty<int> _supportedWavelengthCount;
        private DeviceFunction<IEnumerable<int>, int> _supportedWavelengthsFunc;
        /// <summary>
        /// Cached on first read and never refreshed, even when that read failed and the cache holds
        /// an empty list.
        /// </summary>
        private ReadOnlyCollection<int> _supportedWavelengths;
        private DeviceFunction<Range<double>, int> _wavelengthPowerRangeFunc;
        /// <summary>
        /// Built from SupportedWavelengths on first read and cached the same way.
        /// </summary>
        private ReadOnlyCollection<PONWavelengthInfo> _supportedWavelengthInfos;

        private DeviceProperty<string> _selectedThresholdSetName;
        private ReadOnlyDeviceProperty<IList<string>> _thresholdSetNames;
        private DeviceFunction<IList<PONWavelengthThresholds>, int> _getThresholdsFunc;
        private DeviceCommand<IList<PONWavelengthThresholds>> _setThresholdsCmd;
        private DeviceCommand<string> _saveThresholdSetCmd;
        private DeviceCommand<string> _deleteThresholdSetCmd;

        private DeviceFunction<PONReading, StorageName> _getSingleReadingFunc;
        #endregion

        #region Initialization
        public PONApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface)
            : this(parentDevice, deviceInterface, "PON", true) {
        }

        /// <summary>
        /// Every device member is created whether or not the app is supported. Only the
        /// registration of the processor, the members and the error info depends on _isSupported.
        /// </summary>
        public PONApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, string appName, bool isSupported)
            : base(parentDevice, deviceInterface, appName, isSupported) {
            _ponAppMsgProc = new PONAppMessageProcessor(appName);

            // Its second name matches the "SupportedWavelengthsCount" case, which
            // PONAppMessageProcessor turns into the count query.
            _supportedWavelengthCount = new ReadOnlyDeviceProperty<int>("SupportedWavelengthCount", "SupportedWavelengthsCount", _deviceInterface);
            _supportedWavelengthsFunc = new DeviceFunction<IEnumerable<int>, int>("SupportedWavelengths", _deviceInterface);
            _wavelengthPowerRangeFunc = new DeviceFunction<Range<double>, int>("WavelengthPowerRange", _deviceInterface);

            _selectedThresholdSetName = new DeviceProperty<string>("SelectedThresholdSetName", "SelectedThresholdSetName", _deviceInterface);
            _thresholdSetNames = new ReadOnlyDeviceProperty<IList<string>>("ThresholdSetNames", "ThresholdSetNames", _deviceInterface);
            // Reading and writing share the "CurrentThresholds" message type. The processor tells
            // them apart by payload: an int count means a read, and a threshold list means a
            // write.
            _getThresholdsFunc = new DeviceFunction<IList<PONWavelengthThresholds>, int>("CurrentThresholds", _deviceInterface);
            _setThresholdsCmd = new DeviceCommand<IList<PONWavelengthThresholds>>("CurrentThresholds", _deviceInterface);
            _saveThresholdSetCmd = new DeviceCommand<string>("SaveThresholdSet", _deviceInterface);
            _deleteThresholdSetCmd = new DeviceCommand<string>("DeleteThresholdSet", _deviceInterface);

            _getSingleReadingFunc = new DeviceFunction<PONReading, StorageName>("GetSingleReading", _deviceInterface);

            if (_isSupported) {
                deviceInterface.AddMessageProcessor(_ponAppMsgProc);

                RegisterAllMembers(typeof(PONApp));

                if (parentDevice != null) {
                    parentDevice.RegisterForErrorInfo(this, typeof(PONApp));
                }
            }
        }

        protected override string GetLoggerName() {
            return Name + "App";
        }

        /// <summary>
        /// Asks the device for the count first and then requests that many wavelengths, passing the
        /// count as the function argument. Entries beyond the count are dropped, so a count of 2
        /// with replies 1310, 1490 and 1550 keeps 1310 and 1490. A shorter list is kept as it is.
        /// </summary>
        public ReadOnlyCollection<int> SupportedWavelengths {
            get {
                if (_supportedWavelengths == null) {
                    int count;
                    List<int> wavelengths = null;

                    IEnumerable<int> wavelengthsEnum;
                    if (_supportedWavelengthCount.GetValue(TIMEOUT_DEFAULT, out count) && _supportedWavelengthsFunc.ExecuteAndWait(STORAGE_REQUEST_TIMEOUT, out wavelengthsEnum, count)) {
                        wavelengths = new List<int>(wavelengthsEnum);

                        while (wavelengths.Count > count) {
                            wavelengths.RemoveAt(wavelengths.Count - 1);
                        }
                    }

                    // On any failure an empty list is cached, so later reads return it without
                    // asking the device again.
                    if (wavelengths == null) {
                        wavelengths = new List<int>();
                        Logger.Error("Failed to get supported wavelengths from device");
                    }

                    _supportedWavelengths = new ReadOnlyCollection<int>(wavelengths);
                }

                return _supportedWavelengths;
            }
        }

        /// <summary>
        /// Sends one power-range request per wavelength, by zero-based index; the processor turns
        /// index i into device wavelength number i+1.
        /// </summary>
        public ReadOnlyCollection<PONWavelengthInfo> SupportedWavelengthInfos {
            get {
                if (_supportedWavelengthInfos == null) {
                    ReadOnlyCollection<int> wavelengths = SupportedWavelengths;
                    List<PONWavelengthInfo> wavelengthInfos = new List<PONWavelengthInfo>();

                    for (int i = 0; i < wavelengths.Count; ++i) {
                        Range<double> powerRange;
                        if (!_wavelengthPowerRangeFunc.ExecuteAndWait(STORAGE_REQUEST_TIMEOUT, out powerRange, i)) {
                            // Falls back to the widest double range so that every wavelength still
                            // gets an entry and the indices stay aligned with
                            // SupportedWavelengths.
                            powerRange = new Range<double>(Double.MinValue, Double.MaxValue);
                            Logger.ErrorFormat("Failed to get power range for wavelength index {0}. Using [Double.MinValue, Double.MaxValue] instead.", i);
                        }

                        wavelengthInfos.Add(new PONWavelengthInfo(wavelengths[i], i, powerRange));
                    }

                    _supportedWavelengthInfos = new ReadOnlyCollection<PONWavelengthInfo>(wavelengthInfos);
                }

                return _supportedWavelengthInfos;
            }
        }

        public string SelectedThresholdSetName {
            // A failed read is only logged; the getter still returns whatever the out parameter
            // received.
            get {
                string thresholdSetName;
                if (!_selectedThresholdSetName.GetValue(TIMEOUT_DEFAULT, out thresholdSetName)) {
                    Logger.Warn("Timed out getting selected threshold set name.");
                }
                return thresholdSetName;
            }
            // Null is rejected. An unknown name is rejected only when the device reports at least
            // one set name, so an empty list, which is also what a timed-out read gives, lets any
            // name through to the device.
            set {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }

                IEnumerable<string> setNames = GetThresholdSetNames();

                if (!setNames.Contains(value) && setNames.Any()) {//Clients do not need to guarantee that the threshold names are up-to-date so don't throw exception.
                    throw new ArgumentException(String.Format(@"""{0}"" is not an existing threshold set name.", value));
                }

                SetSelectedThresholdSetName(value);
            }
        }

        /// <summary>
        /// Success is judged from LastErrorCached after the request, not from any result of the
        /// request itself.
        /// </summary>
        private bool SetSelectedThresholdSetName(string name) {
            _selectedThresholdSetName.RequestSetValue(name);
            return LastErrorCached == ErrorInfo.NoError;
        }

        /// <summary>
        /// A timeout yields an empty array rather than null, so callers can use Contains and Any on
        /// the result directly.
        /// </summary>
        public IEnumerable<string> GetThresholdSetNames() {
            IList<string> names;
            if (!_thresholdSetNames.GetValue(TIMEOUT_DEFAULT, out names)) {
                Logger.Warn("Timed out getting threshold set names.");
                names = new string[] { };
            }
            return names;
        }

        /// <summary>
        /// Reads the name and the thresholds in two separate device round trips.
        /// </summary>
        public PONThresholdSet GetSelectedThresholdSet() {
            string currentSetName = SelectedThresholdSetName;
            IList<PONWavelengthThresholds> curThresholds = GetCurrentThresholds();
            PONThresholdSet currentSet = new PONThresholdSet(currentSetName, curThresholds);

            return currentSet;
        }

        /// <summary>
        /// Requests one threshold triple per supported wavelength. Each entry is rebuilt with the
        /// real wavelength, because the processor fills the wavelength slot with a zero-based
        /// placeholder. The reply is indexed up to SupportedWavelengths.Count. On failure the
        /// result is an empty list, not null.
        /// </summary>
        public IList<PONWavelengthThresholds> GetCurrentThresholds() {
            IList<PONWavelengthThresholds> thresholds = new List<PONWavelengthThresholds>();
            IList<PONWavelengthThresholds> thresholds2 = null;
            ReadOnlyCollection<int> wavelengths = SupportedWavelengths;

            if (_getThresholdsFunc.ExecuteAndWait(STORAGE_REQUEST_TIMEOUT, out thresholds2, wavelengths.Count)) {
                for (int i = 0; i < wavelengths.Count; ++i) {
                    var thresh = new PONWavelengthThresholds(wavelengths[i], thresholds2[i].Over, thresholds2[i].Pass, thresholds2[i].Warn);
                    thresholds.Add(thresh);
                }
            } else {
                Logger.Warn("Timed out getting current thresholds.");
            }

            return thresholds;
        }

        /// <summary>
        /// Selects each name in turn before calling GetCurrentThresholds, so every set's thresholds
        /// are read while that set is selected. Names that cannot be selected are skipped. The
        /// device's selection changes while this runs and is set back at the end.
        /// </summary>
        public IEnumerable<PONThresholdSet> GetAllThresholdSets() {
            string prevSelSetName = SelectedThresholdSetName;//this may not exist anymore after enumerating the presets ( a preset may have been deleted)
            List<PONThresholdSet> thresholdSets = new List<PONThresholdSet>();
            IEnumerable<string> names = GetThresholdSetNames();
            foreach (string name in names) {
                if (SetSelectedThresholdSetName(name)) {
                    thresholdSets.Add(new PONThresholdSet(name, GetCurrentThresholds()));
                }
            }

            // This bypasses the checking setter, so a previous name that is no longer listed or
            // could not be read does not throw.
            if (prevSelSetName != null) {
                SetSelectedThresholdSetName(prevSelSetName);//restore the selected set to what it was before
            }

            return thresholdSets;
        }

        /// <summary>
        /// Rejects a null set, a blank name, or a threshold count that differs from
        /// SupportedWavelengths.Count, then writes through the device's selected set. For a new
        /// name "A" it saves the current thresholds as "A" so the name exists, selects "A", writes
        /// the new thresholds and saves "A" again. For an existing name the first save is skipped.
        /// The device's selection stays on the saved set.
        /// </summary>
        public bool SaveThresholdSet(PONThresholdSet set) {
            if (set == null) {
                throw new ArgumentNullException("set");
            }

            if (MiscUtils.IsNullOrWhiteSpace(set.Name)) {
                throw new ArgumentException("ThresholdSet name cannot be null or white space.");
            }

            //This check to make sure this set and the device are synchronized w/r/t the number of wavelengths is critical.
            if (set.Thresholds.Count != SupportedWavelengths.Count) {
                throw new ArgumentException("ThresholdSet.Thresholds.Count != SupportedWavelengths.Count");
            }

            // Results are combined with &=, which does not short-circuit, so later steps still run
            // after an earlier one fails, and only the final flag reports the failure.
            bool success = true;
            bool isNew = !GetThresholdSetNames().Contains(set.Name);

            //if new, first save the current thresholds to the new name and then set the new name to be the selected name
            if (isNew) {
                success &= SaveCurThresholdsToName(set.Name);
            }

            success &= SetSelectedThresholdSetName(set.Name);

            //Now, make sure that the selected name is indeed the same name as this set.
            if (success) {
                success &= SetCurrentThresholds(set.Thresholds);
                success &= SaveCurThresholdsToName(set.Name);
            } else {
                Logger.WarnFormat(@"Could not save threshold set named ""{0}"" because it failed to set the selected threshold set name", set.Name);
            }

            return success;
        }

        /// <summary>
        /// Uses the same name check as the SelectedThresholdSetName setter; success is read from
        /// LastErrorCached after the command.
        /// </summary>
        public bool DeleteThresholdSet(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            IEnumerable<string> threshSetNames = GetThresholdSetNames();
            if (!threshSetNames.Contains(name) && threshSetNames.Any()) {//Clients do not need to guarantee that the threshold names are up-to-date so don't throw exception.
                throw new ArgumentException(String.Format(@"""{0}"" is not an existing threshold set name.", name));
            }

            _deleteThresholdSetCmd.Execute(name);
            return LastErrorCached == ErrorInfo.NoError;
        }

        /// <summary>
        /// The processor sends each wavelength's three levels as separate device commands; see
        /// SetThreshold.
        /// </summary>
        private bool SetCurrentThresholds(IList<PONWavelengthThresholds> thresholds) {
            _setThresholdsCmd.Execute(thresholds);
            return LastErrorCached == ErrorInfo.NoError;
        }

        private bool SaveCurThresholdsToName(string name) {
            _saveThresholdSetCmd.Execute(name);
            return LastErrorCached == ErrorInfo.NoError;
        }

        /// <summary>
        /// A null Project is filled in with SelectedProjectName on the caller's own StorageName
        /// object. The returned reading is stamped with the name's project, fiber and internal IDs.
        /// A failed request and a null reading are both logged as a timeout and return null.
        /// </summary>
        public PONReading GetSingleReading(StorageName name) {
            if (name.Project == null) {
                name.Project = SelectedProjectName;
            }

            PONReading reading;
            if (_getSingleReadingFunc.ExecuteAndWait(STORAGE_REQUEST_TIMEOUT, out reading, name)) {
                if (reading != null) {
                    reading.ProjectName = name.Project;
                    reading.FiberID = name.FiberID;
                    reading.InternalID = name.InternalID;
                    return reading;
                }
            }

            string warning = String.Format(@"Timed out getting single reading for storage name ""{0}""", name.ToString());
            Logger.Warn(warning);

            return null;
        }

        /// <summary>
        /// Stops at the first name whose reading comes back null and returns only the readings
        /// gathered before it.
        /// </summary>
        private IList<PONReading> GetSingleReadings(string projectName) {
            IList<StorageName> storageNames = GetStorageNames(projectName);

            List<PONReading> readings = new List<PONReading>();

            foreach (StorageName name in storageNames) {
                PONReading reading = GetSingleReading(name);

                if (reading == null) {
                    break;
                }

                readings.Add(reading);
            }

            return readings;
        }

        /// <summary>
        /// Groups readings by fiber ID and timestamp. Each non-empty group becomes one tuple, which
        /// takes its fiber and timestamp from the group's first reading.
        /// </summary>
        public IList<PONReadingTuple> GetReadings(string projectName) {
            GetStorageNames(projectName);

            IList<PONReading> readings = GetSingleReadings(projectName);

            List<PONReadingTuple> tuples = new List<PONReadingTuple>();
            ListDictionary<int, PONReading> mergedReadings = new ListDictionary<int, PONReading>();

            foreach (PONReading r in readings) {
                // Readings that share both FiberID and Timestamp get the same key, so several
                // readings taken on one fiber at one timestamp end up in one tuple.
                int hashVal = r.FiberID.GetHashCode() ^ r.Timestamp.GetHashCode();
                mergedReadings[hashVal].Add(r);
            }

            foreach (IList<PONReading> curSet in mergedReadings.Values) {
                if (curSet.Count != 0) {
                    PONReadingTuple newTuple = new PONReadingTuple();
                    newTuple.ProjectName = projectName;
                    newTuple.FiberID = curSet[0].FiberID;
                    newTuple.Timestamp = curSet[0].Timestamp;
                    newTuple.Readings = new ReadOnlyCollection<PONReading>(curSet);

                    tuples.Add(newTuple);
                }
            }

            return tuples;
        }

        /// <summary>
        /// Removes the processor before detaching the interface, undoing the constructor's
        /// registration.
        /// </summary>
        public void Dispose() {
            _eniDevInt.RemoveMessageProcessor(_ponAppMsgProc);
            DetatchDeviceInterface();
        }
        #endregion
    }

    /// <summary>
    /// Translates PONApp's named requests into device command strings and assembles the device's
    /// replies back into interface payloads.
    /// </summary>
    public class PONAppMessageProcessor : MessageProcessorBase {
        /// <summary>
        /// The threshold list being assembled from the OVER, PASS and WARN replies of one read;
        /// null between reads.
        /// </summary>
        private List<PONWavelengthThresholds> _curThresholds;
        /// <summary>
        /// Minimum power from the MINV reply, held until the matching MAXV reply arrives.
        /// </summary>
        private double? _curWaveMinPower;
        /// <summary>
        /// Wavelengths collected from the tagged replies of one SupportedWavelengths request.
        /// </summary>
        private IList<int> _supportedWavelengths;
        /// <summary>
        /// Replaced in the constructor with ":" plus the app name; used only in the device command
        /// strings, never in the tags.
        /// </summary>
        private string _appPrefix = ":PON";

        public PONAppMessageProcessor(string appName)
            : base(appName) {
            _appPrefix = ":" + appName;
        }

        #region OutputMessages -> ENI
        /// <summary>
        /// Simple requests set deviceMsgString and isQuery for the caller to send. Requests that
        /// need many device queries call SendDeviceMessage once per query and leave deviceMsgString
        /// null. In those calls the first argument is the tag that comes back as msgType in
        /// ProcessInputMessage, the second is the device command, and the third marks a query. Tags
        /// always start with ":PON", so the fixed regexes match them whatever the app name.
        /// </summary>
        protected override void ProcessOutputMessage(string msgType, object payload, out string deviceMsgString, out bool isQuery) {
            deviceMsgString = null;
            isQuery = false;

            switch (msgType) {
            case "SupportedWavelengthsCount":
                isQuery = true;
                deviceMsgString = ":DEV:DATA:SENS:WLEN:NUMB?";
                break;
            case "SupportedWavelengths":
                if (payload is int) {
                    int count = (int)payload;

                    // For a count of 3 this sends tags ":PON:SENS:WLEN1/3" to ":PON:SENS:WLEN3/3",
                    // each paired with a query such as ":PON:SENS:WLEN2?" under the default
                    // prefix. The position and total in each tag tell the input side when the list
                    // is complete.
                    for (int i = 1; i <= count; ++i) {
                        SendDeviceMessage(String.Format(CultureInfo.InvariantCulture, ":PON:SENS:WLEN{0}/{1}", i, count), String.Format(CultureInfo.InvariantCulture, "{0}:SENS:WLEN{1}?", _appPrefix, i), true);
                    }
                } else {
                    Logger.Warn(String.Format("MessageType = {0}, unexpected payload! Expected Int32 but received {1}", msgType, payload ?? "<null>"));
                }
                break;
            case "WavelengthPowerRange":// <--- WAVelength, not WAVEform. If you don't know the difference, you should not be modifying this file.
                if (payload is int) {
                    int index = (int)payload;

                    // The index is zero-based here and one-based on the device. MINV is requested
                    // before MAXV, and the input side relies on that order to pair the two into
                    // one range.
                    SendDeviceMessage(String.Format(CultureInfo.InvariantCulture, ":PON:SENS:THRS:OVER:WLEN:MINV"), String.Format(CultureInfo.InvariantCulture, "{0}:SENS:THRS:OVER:WLEN{1}:MINV?", _appPrefix, index + 1), true);
                    SendDeviceMessage(String.Format(CultureInfo.InvariantCulture, ":PON:SENS:THRS:OVER:WLEN:MAXV"), String.Format(CultureInfo.InvariantCulture, "{0}:SENS:THRS:OVER:WLEN{1}:MAXV?", _appPrefix, index + 1), true);
                } else {
                    Logger.Warn(String.Format("MessageType = {0}, unexpected payload! Expected Int32 but received {1}", msgType, payload ?? "<null>"));
                }
                break;
            case "ThresholdSetNames":
                isQuery = true;
                deviceMsgString = ":SENS:THRS:NAMES?";
                break;
            case "SelectedThresholdSetName":
                // A null payload means a read of the selected name; a string means select that
                // name.
                string name = payload as string;

                if (name == null) {
                    isQuery = true;
                    deviceMsgString = ":SENS:THRS:NAME?";
                } else {
                    deviceMsgString = String.Format(@":SENS:THRS:NAME ""{0}""", name);
                }
                break;
            case "CurrentThresholds":
                if (payload is int) {
                    int wavelengthCount = (int)payload;
                    // Queries go out in OVER, PASS, WARN order for each wavelength. The input side
                    // starts a new list on wavelength 1 OVER and finishes on the last WARN, so
                    // this order must be kept.
                    for (int i = 1; i <= wavelengthCount; ++i) {
                        GetThreshold("OVER", i, wavelengthCount);
                        GetThreshold("PASS", i, wavelengthCount);
                        GetThreshold("WARN", i, wavelengthCount);
                    }
                } else if (payload is IList<PONWavelengthThresholds>) {
                    IList<PONWavelengthThresholds> thresholds = payload as IList<PONWavelengthThresholds>;

                    // A write sends three commands per list entry, numbered from 1, and none of
                    // them need reassembly.
                    for (int i = 0; i < thresholds.Count; ++i) {
                        SetThreshold("OVER", i + 1, thresholds[i].Over);
                        SetThreshold("PASS", i + 1, thresholds[i].Pass);
                        SetThreshold("WARN", i + 1, thresholds[i].Warn);
                    }
                } else {
                    Logger.Warn(String.Format("MessageType = {0}, unexpected payload! Expected Int32 or IList<WavelengthThresholds> but received {1}", msgType, payload ?? "<null>"));
                }
                break;
            case "SaveThresholdSet":
                // The payload is written between double quotes exactly as given.
                deviceMsgString = String.Format(@":SENS:THRS:SAVE ""{0}""", payload);
                break;
            case "DeleteThresholdSet":
                deviceMsgString = String.Format(@":SENS:THRS:DEL ""{0}""", payload);
                break;
            case "GetSingleReading":
                StorageName storageName = payload as StorageName;
                // A null payload leaves deviceMsgString null, so nothing is sent.
                if (payload != null) {
                    isQuery = true;
                    deviceMsgString = String.Format(@":STOR:RD? ""{0}"",""{1}"",""{2}""", storageName.Project, storageName.FiberID, storageName.InternalID);
                }
                break;
            }
        }

        /// <summary>
        /// For level PASS and wave 2 of 3 this gives the tag ":PON:SENS:THRS:PASS:WLEN2/3" and the
        /// query ":PON:SENS:THRS:PASS:WLEN2?" under the default prefix.
        /// </summary>
        private void GetThreshold(String level, int waveNumber, int numWaves) {
            var getThreshold = String.Format(CultureInfo.InvariantCulture, ":PON:SENS:THRS:{0}:WLEN{1}/{2}", level, waveNumber, numWaves);
            var getThreshold2 = String.Format(CultureInfo.InvariantCulture, "{0}:SENS:THRS:{1}:WLEN{2}?", _appPrefix, level, waveNumber);
            SendDeviceMessage(getThreshold, getThreshold2, true);
        }

        /// <summary>
        /// Sends a non-query made of the command path and the value after a space; the tag is the
        /// same path under ":PON" with no total, since no reply has to be assembled.
        /// </summary>
        private void SetThreshold(String level, int waveNumber, double value) {
            var setModeMsg = ":SENS:THRS:" + level + ":WLEN" + waveNumber.ToString();
            SendDeviceMessage(":PON" + setModeMsg, _appPrefix + setModeMsg + " " + value.ToInvariantString(), false);
        }
        #endregion

        #region InputMessages <- ENI
        /// <summary>
        /// Both patterns accept only the single digits 1 to 5 for position and total, so at most
        /// five wavelengths can be assembled. The threshold pattern ignores case; the wavelength
        /// pattern does not.
        /// </summary>
        private static Regex _ThresholdRegex = new Regex(@"^:PON:SENS:THRS:(?<level>(OVER|PASS|WARN)):WLEN(?<wave>[1-5])/(?<total>[1-5])$", RegexOptions.IgnoreCase);
        private static Regex _WavelengthRegex = new Regex(@"^:PON:SENS:WLEN[1-5]/[1-5]$");

        /// <summary>
        /// Tagged threshold and wavelength replies are collected in fields and reported through
        /// SendInterfaceMessage, leaving payload null. All other replies are parsed straight into
        /// payload.
        /// </summary>
        protected override void ProcessInputMessage(string msgType, string deviceMsgString, out object payload) {
            payload = null;

            Match m = _ThresholdRegex.Match(msgType);

            if (m.Success) {
                string level = m.Groups["level"].Value;
                int wave = MiscUtils.TryParseInt(m.Groups["wave"].Value, 0);
                int total = MiscUtils.TryParseInt(m.Groups["total"].Value, 3);

                double value;
                // A reply that does not parse is stored as 0 after a warning, so the set still
                // completes.
                if (!Double.TryParse(deviceMsgString, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) {
                    value = 0;
                    if (deviceMsgString == null) {
                        Logger.Warn("Failed to parse double from null string.");
                    } else {
                        Logger.WarnFormat(@"Failed to parse double from string ""{0}""", deviceMsgString);
                    }
                }

                // Wavelength 1 OVER is the first reply of a read, so it starts a fresh list of
                // total placeholder entries whose wavelength slot holds only the index;
                // GetCurrentThresholds replaces it.
                if (wave == 1 && level == "OVER") {
                    _curThresholds = new List<PONWavelengthThresholds>();

                    for (int i = 0; i < total; ++i) {
                        _curThresholds.Add(new PONWavelengthThresholds(i, 0, 0, 0));
                    }
                }

                switch (level) {
                // Positions in the tag are one-based; list slots are zero-based.
                case "OVER": _curThresholds[wave - 1].Over = value; break;
                case "PASS": _curThresholds[wave - 1].Pass = value; break;
                case "WARN": _curThresholds[wave - 1].Warn = value; break;
                }

                // With a total of 2, the sixth reply, WLEN2 WARN, sends the finished list and
                // clears the field for the next read.
                if (wave == total && level == "WARN") {
                    SendInterfaceMessage(new InterfaceMessage("CurrentThresholds", _curThresholds));
                    _curThresholds = null;
                }
            } else if (_WavelengthRegex.IsMatch(msgType)) {
                // Position and total are read as single characters: for ":PON:SENS:WLEN2/3" the
                // last character is '3' and the one three from the end is '2'. This depends on the
                // regex's single-digit limit.
                char lastNumChar = msgType[msgType.Length - 1];
                char firstNumChar = msgType[msgType.Length - 3];
                if (firstNumChar == '1') {
                    _supportedWavelengths = new List<int>();
                }

                // Replies that do not parse are skipped, so the reported list can be shorter than
                // the requested count.
                int wavelength = MiscUtils.TryParseInt(deviceMsgString, -1);
                if (wavelength != -1) {
                    _supportedWavelengths.Add(wavelength);
                }

                if (firstNumChar == lastNumChar) {//for now, send the interface message after we get the last one.
                    SendInterfaceMessage(new InterfaceMessage("SupportedWavelengths", _supportedWavelengths));
                }
            } else {
                switch (msgType) {
                case "SupportedWavelengthsCount":
                    // An unparsable count becomes 0, which leads the output side to send no
                    // wavelength queries.
                    payload = MiscUtils.TryParseInt(deviceMsgString, 0);

                    break;
                case ":PON:SENS:THRS:OVER:WLEN:MINV":
                    // A reply that does not parse leaves any earlier minimum in place.
                    double minRange = MiscUtils.TryParseDouble(deviceMsgString, Double.NaN);

                    if (!double.IsNaN(minRange)) {
                        _curWaveMinPower = minRange;
                    }
                    break;
                case ":PON:SENS:THRS:OVER:WLEN:MAXV":
                    double maxRange = MiscUtils.TryParseDouble(deviceMsgString, Double.NaN);

                    // A range is sent only when both ends parsed. The stored minimum is cleared
                    // either way, so each MAXV reply closes one MINV/MAXV pair.
                    if (!double.IsNaN(maxRange) && _curWaveMinPower.HasValue) {
                        SendInterfaceMessage(new InterfaceMessage("WavelengthPowerRange", new Range<double>(_curWaveMinPower.Value, maxRange)));
                    }

                    _curWaveMinPower = null;
                    break;
                case "ThresholdSetNames":
                    // The reply is read as pairs of comma-separated items, and only the first item
                    // of each pair is kept, trimmed of spaces and double quotes; two pairs give
                    // two names. An odd item count gives an empty list after a warning.
                    string[] strings = deviceMsgString.Split(',');
                    List<string> valueList = new List<string>();
                    if (strings.Length % 2 == 0) {
                        for (int i = 0; i < strings.Length; i += 2) {
                            valueList.Add(
                            strings[i].Trim(new char[] { ' ', '\"' }));
                        }
                    } else {
                        Logger.WarnFormat(@"Expected CSV string with even number of elements, but got ""{0}""", deviceMsgString);
                    }

                    payload = valueList;
                    break;
                case "SelectedThresholdSetName":
                    payload = deviceMsgString;
                    break;
                case "GetSingleReading":
                    // The reply is split into key/value pairs for PONReading.PopulateFrom; the
                    // project and IDs are stamped on later by PONApp.GetSingleReading.
                    IDictionary<string, string> dict = ENIUtils.ParseKeyValuePairs(deviceMsgString);
                    PONReading reading = new PONReading();
                    reading.PopulateFrom(dict);

                    payload = reading;
                    break;
                }
            }
        }
        #endregion
    }
}
