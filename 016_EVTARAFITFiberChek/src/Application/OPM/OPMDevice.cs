/*
 * Wraps a USB optical power meter host so that UI code can read, format and control it through
 * observable properties and commands. The constructor binds a few device properties one way into
 * local observables, wires device events, and sets up two timers: one polls the device for
 * readings and retries unlock when needed, and one detects a held button. Each incoming reading is
 * stored raw and also as a unit-aware formatted value. Initialize should run before use: on
 * devices that need unlocking it unlocks first and stops if that fails, then loads the stored
 * wavelengths and the threshold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.FiberChek.Config;
using Microsoft.Practices.Prism;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// This wrapper is provided for the UI layer to use that requires the PowerUnits dependency property
    /// so that it can use PowerFormat.GetRoundedPowerWithUnits() to format the readings.
    /// This class is also meant to hide the threading and inconvenience of the events being 
    /// on a timer driving RT/UI.
    /// Lastly, this layer is to "decouple" the FCPro UI from a direct dependency on the USB library
    /// </summary>
    public class OPMDevice : IOPMDevice, IDiscoverable, INotifyPropertyChanged
    {
        #region Variables

        ///Implementation of device.
        protected OPMDeviceHost _device;
        /// <summary>
        /// The loggers are static, so every instance shares the ones created by the first
        /// constructor call; factories passed to later instances are not used for them.
        /// </summary>
        protected static ILogger Logger;
        protected static ILogger PropertyLogger;
        protected static ILogger CommandLogger;
        protected ObservableProperty<string> _displayName;
        private ObservableProperty<bool> _isUnlocked;
        private ObservableProperty<bool> _isInitialized;
        /// <summary>
        /// Cached device type; _UNDEFINED means it has not been queried yet, and DisplayName and
        /// InitDeviceInfo then query it with a 1000 ms timeout.
        /// </summary>
        private DeviceType _deviceType;
        private Version _firmwareVersion;
        /// <summary>
        /// Raw serial bytes, filled by InitDeviceInfo or by a successful serial read during unlock;
        /// until then SerialNumberString stays null on hardware other than version 2.
        /// </summary>
        private byte[] _serialNumber;
        private string _serialNumberString;
        /// <summary>
        /// Blocks re-entry into TryUnlockImpl, which both the readings timer and command callers
        /// can invoke.
        /// </summary>
        private bool _unlockInProgress;
        /// <summary>
        /// Time of the last confirmed unlock; the readings timer tries again once five minutes have
        /// passed. It starts at MinValue, so the elapsed-time test passes straight away.
        /// </summary>
        private DateTime _lastUnlockTime;
        /// <summary>
        /// Polling period in seconds; the readings timer multiplies it by 1000 to get milliseconds.
        /// </summary>
        private ObservableProperty<double> _readingInterval;
        private ObservableProperty<FormattedReadingValue> _currentFormattedReading;
        private ObservableProperty<IReadingValues> _currentReadingValues;
        protected ObservableProperty<PowerUnits> _units;
        private ObservableProperty<int> _wavelength;
        private ObservableProperty<bool> _isAutoWavelength;
        private CATActionCommand<bool> _setIsAutoWavelength;
        /// <summary>
        /// Plain wavelength numbers, kept alongside _storedWavelengthInfo and exposed read-only
        /// through StoredWavelengths.
        /// </summary>
        private ObservableCollection<int> _storedWavelengths;
        private ObservableCollection<StoredWavelength> _storedWavelengthInfo;
        private ObservableProperty<double> _threshold;
        private ObservableProperty<bool> _isPermPowerMode;
        private ObservableProperty<bool> _areReadingsFrozen;

        private CATActionCommand _initialize;
        private CATActionCommand _tryUnlock;

        protected CATActionCommand _startReadings;
        protected CATActionCommand _stopReadings;

        private CATActionCommand<PowerUnits> _setUnits;
        private CATActionCommand _setReference;
        private CATActionCommand<int> _setWavelenth;
        private CATActionCommand<IEnumerable<int>> _addStoredWavelengths;
        private CATActionCommand<IEnumerable<int>> _removeStoredWavelengths;
        private CATActionCommand<IEnumerable<StoredWavelength>> _updateWavelengthInfo;
        private CATActionCommand _clearedStoredReadings;
        private CATActionCommand<double> _setThreshold;
        private CATActionCommand<bool> _setPermPowerMode;

        private List<object> _keepAliveRefs;

        protected System.Timers.Timer _readingsTimer;
        private System.Timers.Timer _btnHeldTimer;
        /// <summary>
        /// MinValue, which has zero ticks, marks that no press has been seen, so a release with no
        /// earlier press raises nothing.
        /// </summary>
        private DateTime _btnPressTime = DateTime.MinValue;
        /// <summary>
        /// True between a press and its release; the hold timer checks it, so a button released
        /// before the timer fires raises no ButtonHeld.
        /// </summary>
        private bool _isBtn1Pressed;
        protected IThreadMarshaller _threadingService;
        /// <summary>
        /// Read from configuration once, when the type is initialized; changing the config
        /// afterwards does not affect these durations.
        /// </summary>
        private static int BriefButtonPressDurMS = FCProAppConfig.Instance.OPM.BriefButtonPressDurMS;
        private static int ButtonHoldDurMS = FCProAppConfig.Instance.OPM.ButtonHoldDurMS;
        protected INotificationService _noteSvc;
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Passed to each ObservableProperty, so a change to any of them surfaces as this
            // object's PropertyChanged under the property's name.
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        #endregion

        #region Constructor

        //Constructors
        public OPMDevice(OPMDeviceHost device, ILoggerFactory loggerFactory, IEventScope eventScope, INotificationService noteSvc)
        {
            if (Logger == null)
            {
                Logger = loggerFactory.CreateLogger("OPMDevice");
                PropertyLogger = loggerFactory.CreateLogger("OPMDevice.Property");
                CommandLogger = loggerFactory.CreateLogger("OPMDevice.Command");
            }

            // Used by GetStoredReadingCount to rethrow worker-thread exceptions on the marshalled
            // thread.
            _threadingService = ThreadMarshallerService.GetThreadMarshaller();
            _noteSvc = noteSvc;
            _device = device;
            _keepAliveRefs = new List<object>();

            //create observable properties
            _displayName = new ObservableProperty<string>(this, "DisplayName", NotifyPropertyChanged, PropertyLogger);
            _isInitialized = new ObservableProperty<bool>(this, "IsInitialized", NotifyPropertyChanged, PropertyLogger, false);
            _isUnlocked = new ObservableProperty<bool>(this, "IsUnlocked", NotifyPropertyChanged, PropertyLogger);
            _unlockInProgress = false;
            _lastUnlockTime = DateTime.MinValue;
            _deviceType = _device.DeviceType;

            // The config gives the interval in milliseconds and dividing by 1000 stores seconds,
            // e.g. 500 ms becomes 0.5.
            _readingInterval = new ObservableProperty<double>(this, "ReadingInterval", NotifyPropertyChanged, PropertyLogger, FCProAppConfig.Instance.OPM.RequestReadingIntervalMS / (double)1000);
            // Whenever ReadingInterval changes, the timer period is reset to the new value in
            // milliseconds, e.g. 0.25 s gives 250 ms.
            _readingInterval.Cast<INotifyPropertyChanged>().PropertyChanged +=
                delegate
                {
                    this._readingsTimer.Interval = this._readingInterval.Value * 1000;
                };

            _currentFormattedReading = new ObservableProperty<FormattedReadingValue>(this, "CurrentFormattedReading", NotifyPropertyChanged);
            _currentReadingValues = new ObservableProperty<IReadingValues>(this, "CurrentReadingValues", NotifyPropertyChanged);
            _units = new ObservableProperty<PowerUnits>(this, "Units", NotifyPropertyChanged, PropertyLogger, PowerUnits.dBm);
            _wavelength = new ObservableProperty<int>(this, "Wavelength", NotifyPropertyChanged, PropertyLogger);

            _isAutoWavelength = new ObservableProperty<bool>(this, "IsAutoWavelengthMode", NotifyPropertyChanged, PropertyLogger);

            _storedWavelengths = new ObservableCollection<int>();
            _storedWavelengthInfo = new ObservableCollection<StoredWavelength>();

            // The public views wrap the private collections, so only this class can change them
            // while consumers still receive collection-change notifications.
            StoredWavelengths = new ReadOnlyObservableCollection<int>(_storedWavelengths);
            StoredWavelengthInfo = new ReadOnlyObservableCollection<StoredWavelength>(_storedWavelengthInfo);
            _threshold = new ObservableProperty<double>(this, "Threshold", NotifyPropertyChanged, PropertyLogger);
            _isPermPowerMode = new ObservableProperty<bool>(this, "IsPermPowerMode", NotifyPropertyChanged, PropertyLogger);
            _areReadingsFrozen = new ObservableProperty<bool>(this, "AreReadingsFrozen", NotifyPropertyChanged, PropertyLogger);

            // Initialize and TryUnlock are given the Send dispatcher priority, the highest,
            // placing them ahead of other queued dispatcher work.
            _initialize = new CATActionCommand(this, "Initialize",
                InitializeImpl, CommandLogger) { DispatchedPriority = System.Windows.Threading.DispatcherPriority.Send };
            _tryUnlock = new CATActionCommand(this, "TryUnlock", 
                TryUnlockImpl, CommandLogger) { DispatchedPriority = System.Windows.Threading.DispatcherPriority.Send };

            _startReadings = new CATActionCommand(this, "StartReadings", StartReadingsImpl, CommandLogger);
            _stopReadings = new CATActionCommand(this, "StopReadings", StopReadingsImpl, CommandLogger);
            _setUnits = new CATActionCommand<PowerUnits>(this, "SetUnits", SetUnitsImpl, CommandLogger);
            _setReference = new CATActionCommand(this, "SetReference", SetReferenceImpl, CommandLogger);
            _setWavelenth = new CATActionCommand<int>(this, "SetWavelength", SetWavelengthImpl, CommandLogger);
            _setIsAutoWavelength = new CATActionCommand<bool>(this, "SetIsAutoWavelengthMode", SetIsAutoWavelengthImpl, CommandLogger);
            _addStoredWavelengths = new CATActionCommand<IEnumerable<int>>(this, "AddStoredWavelengths", AddStoredWavelengthsImpl, CommandLogger);
            _removeStoredWavelengths = new CATActionCommand<IEnumerable<int>>(this, "RemoveStoredWavelengths", RemoveStoredWavelengthsImpl, CommandLogger);
            _updateWavelengthInfo = new CATActionCommand<IEnumerable<StoredWavelength>>(this, "UpdateStoredWavelength", UpdateStoredWavelengthImpl, CommandLogger);
            _clearedStoredReadings = new CATActionCommand(this, "ClearStoredReadings", ClearStoredReadingsImpl, CommandLogger);
            _setThreshold = new CATActionCommand<double>(this, "SetThreshold", SetThresholdImpl, CommandLogger);
            _setPermPowerMode = new CATActionCommand<bool>(this, "SetPermPowerMode", SetPermPowerModeImpl, CommandLogger);

            //monitor OPM Device properties
            PropertyBinder bind = new PropertyBinder(_isUnlocked,
                "Value", _device, "IsUnlocked", PropertyBinderMode.Source);
            // Each binder copies a device property into a local observable in Source mode, so
            // IsUnlocked, IsAutoWavelengthMode, Wavelength and Threshold follow the device with no
            // explicit refresh. Each binder is registered with KeepAliveRefs against this instance
            // because the reused local variable would otherwise be its only reference.
            EVTARA.FIT.Applications.Utils.KeepAliveRefs.Add(this, bind);
            bind = new PropertyBinder(_isAutoWavelength, "Value", _device, "AutoWavelengthMode", PropertyBinderMode.Source);
            EVTARA.FIT.Applications.Utils.KeepAliveRefs.Add(this, bind);
            bind = new PropertyBinder(_wavelength, "Value", _device, "Wavelength", PropertyBinderMode.Source);
            EVTARA.FIT.Applications.Utils.KeepAliveRefs.Add(this, bind);
            bind = new PropertyBinder(_threshold, "Value", _device, "Threshold", PropertyBinderMode.Source);
            EVTARA.FIT.Applications.Utils.KeepAliveRefs.Add(this, bind);

            // The timer is created stopped; StartReadings starts it, and each tick runs
            // readingsTimer_Tick.
            _readingsTimer = new System.Timers.Timer();
            _readingsTimer.Interval = _readingInterval.Value * 1000;
            _readingsTimer.Elapsed += readingsTimer_Tick;

            // Readings are not running yet, so at first only StartReadings is enabled.
            _stopReadings.CanExecuteStrategy.BaseValue = false;

            // Raw readings from the device arrive in device_ReadingReceived, which updates both
            // reading properties.
            _device.ReadingReceived += device_ReadingReceived;
            ((DeviceHostBase)_device).PropertyChanged += device_PropertyChanged;

            _device.ButtonPressed += device_ButtonPressed;
            _device.ButtonReleased += device_ButtonReleased;
            // The hold timer fires ButtonHoldDurMS after a press unless the release disables it
            // first.
            _btnHeldTimer = new System.Timers.Timer(ButtonHoldDurMS);
            _btnHeldTimer.Enabled = false;
            _btnHeldTimer.Elapsed += new System.Timers.ElapsedEventHandler(btnHeldTimer_Elapsed);
        }
        /// <summary>
        /// Records the press time and arms the hold timer; the release or the timer's elapse then
        /// decides which event, if any, is raised.
        /// </summary>
        private void device_ButtonPressed(object sender, EventArgs e)
        {
            _btnPressTime = DateTime.Now;
            _btnHeldTimer.Enabled = true;
            _isBtn1Pressed = true;
        }
        private void device_ButtonReleased(object sender, EventArgs e)
        {
            DateTime releaseTime = DateTime.Now;
            _isBtn1Pressed = false;
            _btnHeldTimer.Enabled = false;

            // Ticks is zero only for MinValue, that is, when no press was recorded.
            if (_btnPressTime.Ticks > 0)
            {
                // Only a press shorter than BriefButtonPressDurMS counts as a click; with a 500 ms
                // setting, for instance, a 300 ms press raises ButtonPressed and a 700 ms press
                // raises nothing here.
                double duration = (releaseTime - _btnPressTime).TotalMilliseconds;
                if (duration < BriefButtonPressDurMS && ButtonPressed != null)
                {
                    Logger.Debug("Raising ButtonPressed Event...");
                    ButtonPressed(this, EventArgs.Empty);
                }
            }
        }
        void btnHeldTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is disabled on its first elapse, so ButtonHeld fires at most once per
            // press.
            _btnHeldTimer.Enabled = false;
            if (_isBtn1Pressed && ButtonHeld != null)
            {
                Logger.Debug("Raising ButtonHeld Event...");
                ButtonHeld(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Keeps Units in line with the device's reference mode: entering ref mode switches to dB,
        /// and leaving it while in dB switches back to dBm. SetUnitsImpl only changes ref mode when
        /// it disagrees with the units, so the round trip settles after one pass instead of
        /// looping.
        /// </summary>
        protected virtual void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInRefMode")
            {
                if (_device.IsInRefMode && this.Units != PowerUnits.dB)
                {
                    this.SetUnits.Execute(PowerUnits.dB);
                }
                else if (!_device.IsInRefMode && this.Units == PowerUnits.dB)
                {
                    this.SetUnits.Execute(PowerUnits.dBm);
                }
            }
        }
        /// <summary>
        /// For devices that need unlocking, an unlock is retried when the device is locked or five
        /// minutes have passed since the last success. Values are then requested on every tick, and
        /// the readings themselves reach this class through the ReadingReceived handler.
        /// </summary>
        private void readingsTimer_Tick(object sender, EventArgs e)
        {
            if (_device.PerformUnlock)
            {
                if (!_device.IsUnlocked ||
                    (DateTime.Now - _lastUnlockTime).TotalMinutes >= 5)
                {
                    TryUnlock.Execute();
                }
            }
            _device.RequestReadingValues();
        }

        #endregion

        #region Interface

        /// <summary>
        /// unique identifier for the display of the device in the UI
        /// </summary>
        public object ConnectionPathID
        {
            get { return _device.ConnectionPathID; }
        }
        public bool IsConnected
        {
            get { return _device.IsConnected; }
        }
        public virtual string DisplayName
        {
            get
            {
                // Built lazily on first read and cached without raising PropertyChanged; a type of
                // OPM_SERIES_X, for example, displays as OPM-SERIES-X. An UNKNOWN type falls back
                // to the model info with " (OPM)" appended. An explicit set replaces the cached
                // name.
                if (MiscUtils.IsNullOrEmpty(_displayName.Value))
                {
                    string device = null;
                    if (_deviceType == DeviceType.UNKNOWN)
                    {
                        device = _device.ModelInfo + " (OPM)";
                    }
                    else
                    {
                        if (_deviceType == DeviceType._UNDEFINED)
                        {
                            // The type is queried only while it is still _UNDEFINED, with a 1000
                            // ms timeout, before being turned into the name.
                            _device.GetDeviceType((WaitTimeOut)1000, ref _deviceType);
                        }
                        device = _deviceType.ToString().Replace('_', '-');
                    }
                    _displayName.SetValueWithoutNotify(device);
                }
                return _displayName.Value;
            }
            set
            {
                _displayName.Value = value;
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Fills in the device type, display name, serial and firmware version, each only while it
        /// is still unset, so repeat calls do not query the device again.
        /// </summary>
        internal void InitDeviceInfo()
        {
            if (_deviceType == DeviceType._UNDEFINED)
            {
                _device.GetDeviceType((WaitTimeOut)1000, ref _deviceType);
            }
            if (MiscUtils.IsNullOrEmpty(_displayName.Value))
            {
                // Reading DisplayName fills the cache silently; assigning the result back through
                // Value passes it through the notifying setter.
                _displayName.Value = this.DisplayName;
            }
            if (_serialNumber == null)
            {
                _device.GetSerialNumber(out _serialNumber);
            }
            if (_firmwareVersion == null)
            {
                // Hardware version 2 exposes its firmware version as a property; other hardware
                // needs a query with a 1000 ms timeout.
                if (_device.HardwareVersion == 2)
                {
                    _firmwareVersion = _device.FirmwareVersionV2;
                }
                else
                {
                    _device.GetFirmwareVersion((WaitTimeOut)1000, out _firmwareVersion);
                }
            }
        }
        public ICATCommand Initialize
        {
            get { return _initialize; }
        }
        protected virtual void InitializeImpl()
        {
            // For devices that need unlocking, the firmware version is requested and an unlock is
            // tried first; if the device is still locked, initialization stops and IsInitialized
            // stays false.
            if (_device.PerformUnlock)
            {
                _device.RequestFirmwareVersion();
                TryUnlock.Execute();
                if (!IsUnlocked)
                {
                    return;
                }
            }
            // Reads the stored wavelengths with a 3000 ms timeout, up to three attempts, stopping
            // as soon as any are loaded; a device that holds none is queried all three times.
            // Entries are appended to whatever the lists already hold.
            int retryCnt = 3;
            IList<StoredWavelength> wavelengths;
            do
            {
                if (_device.GetStoredWavelengths((WaitTimeOut)3000, out wavelengths))
                {
                    _storedWavelengthInfo.AddRange(wavelengths);
                    foreach (StoredWavelength wav in wavelengths)
                    {
                        _storedWavelengths.Add(wav.Wavelength);
                    }
                }
                retryCnt--;
            } while (_storedWavelengths.Count == 0 && retryCnt > 0);

            // Threshold is seeded directly here; after that its binder keeps it in step with the
            // device.
            _threshold.Value = _device.Threshold;
            // Set last, so IsInitialized turns true only after the wavelengths and threshold have
            // been loaded.
            _isInitialized.Value = true;
        }
        public bool IsInitialized
        {
            get { return _isInitialized.Value; }
        }
        public bool IsUnlocked { get { return _isUnlocked.Value; } }
        public ICATCommand TryUnlock
        {
            get { return _tryUnlock; }
        }
        private void TryUnlockImpl()
        {
            // A call made while another unlock attempt is running returns without doing anything.
            if (_unlockInProgress)
            {
                Logger.Debug("Re-Entrance Blocked");
                return;
            }

            if (_device.PerformUnlock)
            {
                _unlockInProgress = true;
                byte[] serialNum;
                // The firmware version is fetched only while it is unknown; later calls reuse the
                // cached value.
                if (_firmwareVersion == null)
                {
                    Version version;
                    if (_device.GetFirmwareVersion((WaitTimeOut)1000, out version))
                    {
                        _firmwareVersion = version;
                    }
                }
                // Unlock is attempted only when the firmware version is known and is 0.51 or
                // newer, or when the device is OPM_SERIES_X; for example, version 0.50 on any
                // other type is skipped and 0.51 goes ahead.
                if (_firmwareVersion != null &&
                    (!(_firmwareVersion < new Version("0.51")) ||
                    this.DeviceType == DeviceType.OPM_SERIES_X))
                {
                    // A serial number must be read first; a successful read also refreshes the
                    // cached SerialNumber.
                    if (_device.GetSerialNumber(out serialNum) && serialNum != null)
                    {
                        _serialNumber = serialNum;

                        _device.TryUnlock();

                        // Success is judged from the device's IsUnlocked after the call, and only
                        // a success resets the five-minute re-unlock clock.
                        if (_device.IsUnlocked)
                        {
                            _lastUnlockTime = DateTime.Now;
                            Logger.Debug("Device Is Unlocked");
                        }
                        else
                        {
                            Logger.Error("** Device Not Unlocked! **");
                        }
                    }
                    else
                    {
                        Logger.Warn("GetSerialNo timed out!");
                    }
                }

                // Cleared once the attempt finishes so that later calls can try again.
                _unlockInProgress = false;
            }
        }
        public DeviceType DeviceType
        {
            get { return _deviceType; }
        }
        public Version CurrentFirmwareVersion
        {
            get { return _firmwareVersion; }
        }
        public Version LatestFirmwareVersion
        {
            get { return _device.LatestFirmwareVersion; }
        }
        public byte[] SerialNumber
        {
            get { return _serialNumber; }
        }
        public string SerialNumberString
        {
            get 
            {
                // Hardware version 2 supplies its own serial text, bypassing the byte conversion
                // and the cache.
                if (this.HardwareVersion == 2)
                {
                    return _device.V2SerialNumber;
                }
                if (_serialNumberString == null && SerialNumber != null)
                {
                    // Takes at most the first 8 bytes, zero-padding shorter arrays, and reads them
                    // as a UInt64 in the machine's byte order; bytes 01 02 on a little-endian
                    // machine give 0x0000000000000201. The text is cached, so a later change to
                    // SerialNumber does not alter it.
                    byte[] serial64 = new byte[8];
                    Array.Copy(SerialNumber, serial64, Math.Min(serial64.Length, SerialNumber.Length));
                    _serialNumberString = string.Format("0x{0:X16}", BitConverter.ToUInt64(serial64, 0));
                }
                return _serialNumberString; 
            }
        }
        public string UniqueID
        {
            // Joins the type name, with underscores turned into hyphens, to the serial text, e.g.
            // OPM-SERIES-X_0x0000000000000201.
            get { return _deviceType.ToString().Replace('_', '-') + "_" + SerialNumberString; }
        }
        public IDeviceInfo GetDeviceInfo()
        {
            // Uses the cached _serialNumberString field, which only the SerialNumberString getter
            // fills, and only on hardware other than version 2.
            return new DeviceInfo
            {
                Model = this.DeviceType.ToString(),
                SerialNumber = this._serialNumberString,
                FirmwareVersion = this.CurrentFirmwareVersion,
                CalibrationDate = DateTime.Now
            };
        }
        public double ReadingInterval
        {
            get { return _readingInterval.Value; }
            set { _readingInterval.Value = value; }
        }
        /// <summary>
        /// Handlers are attached directly to the device's event, so they receive raw readings
        /// without going through this class's formatting.
        /// </summary>
        public event Action<IReadingValues> ReadingRecieved
        {
            add { _device.ReadingReceived += value; }
            remove { _device.ReadingReceived -= value; }
        }

        /// <summary>
        /// This property is required for the units to be passed to PowerFormat methods on an arbitrary reading.
        /// This reading is kept in sync. with the _currentReading.
        /// </summary>
        public FormattedReadingValue CurrentFormattedReading
        {
            get { return _currentFormattedReading.Value; }
        }
        public IReadingValues CurrentReadingValues
        {
            get { return _currentReadingValues.Value; }
        }
        public ICATCommand StartReadings
        {
            get { return _startReadings; }
        }
        protected virtual void StartReadingsImpl()
        {
            // Starts polling and flips command availability so that only StopReadings is enabled;
            // readings are marked live.
            _readingsTimer.Start();
            _startReadings.CanExecuteStrategy.BaseValue = false;
            _stopReadings.CanExecuteStrategy.BaseValue = true;
            AreReadingsFrozen = false;
        }
        public ICATCommand StopReadings
        {
            get { return _stopReadings; }
        }
        protected virtual void StopReadingsImpl()
        {
            // Stops polling and leaves the last reading in place, marked frozen; only
            // StartReadings is then enabled.
            _readingsTimer.Stop();
            _startReadings.CanExecuteStrategy.BaseValue = true;
            _stopReadings.CanExecuteStrategy.BaseValue = false;
            AreReadingsFrozen = true;
        }
        public PowerUnits Units
        {
            get { return _units.Value; }
        }
        public ICATCommand<PowerUnits> SetUnits
        {
            get { return _setUnits; }
        }
        protected virtual void SetUnitsImpl(PowerUnits units)
        {
            // Units are stored first, so when the ref-mode change triggers device_PropertyChanged,
            // that handler sees the new units and issues no second command. Switching to dB turns
            // reference mode on, any other unit turns it off, and the device is told only when its
            // mode differs.
            _units.Value = units;
            if (units == PowerUnits.dB && !_device.IsInRefMode)
            {
                _device.SetRefMode(true);
            }
            else if (units != PowerUnits.dB && _device.IsInRefMode)
            {
                _device.SetRefMode(false);
            }
        }
        public ICATCommand SetReference
        {
            get { return _setReference; }
        }
        private void SetReferenceImpl()
        {
            // Takes the reference on the device, then switches to dB, which also puts the device
            // into reference mode.
            _device.SetReference();
            this.SetUnits.Execute(PowerUnits.dB);
        }

        public int Wavelength
        {
            get { return _wavelength.Value; }
        }

        public ICATCommand<int> SetWavelength
        {
            get { return _setWavelenth; }
        }
        private void SetWavelengthImpl(int wav)
        {
            // Auto mode is turned off first so that the manual wavelength takes effect; Wavelength
            // then updates through its binder.
            if (_device.AutoWavelengthMode)
            {
                _device.AutoWavelengthMode = false;
            }
            _device.Wavelength = wav;
        }

        public bool IsAutoWavelengthMode
        {
            get { return _isAutoWavelength.Value; }
        }
        public ICATCommand<bool> SetIsAutoWavelengthMode
        {
            get { return _setIsAutoWavelength; }
        }
        private void SetIsAutoWavelengthImpl(bool value)
        {
            _device.AutoWavelengthMode = value;
        }

        public ReadOnlyObservableCollection<StoredWavelength> StoredWavelengthInfo { get; private set; }
        public ReadOnlyObservableCollection<int> StoredWavelengths { get; private set; }
        public ICATCommand<IEnumerable<int>> AddStoredWavelengths
        {
            get { return _addStoredWavelengths; }
        }
        private void AddStoredWavelengthsImpl(IEnumerable<int> wavs)
        {
            // Makes up to three passes, and each pass retries only the wavelengths the device
            // rejected last time. An empty input still makes one pass that does nothing.
            List<int> remainingOnes = wavs.ToList();
            int tryCount = 0;
            do
            {
                remainingOnes = AddWavelengths(remainingOnes);
                tryCount++;
            } while (tryCount < 3 && remainingOnes.Count > 0);
        }
        private List<int> AddWavelengths(List<int> toAdd)
        {
            List<int> failedToAdd = new List<int>();

            // At most 10 stored wavelengths are held. With 8 stored and 5 requested, only the
            // first 2 are tried, and the other 3 are neither added nor returned, so they are not
            // retried either. If 10 or more are already stored, nothing is tried.
            int max = Math.Min(10 - _storedWavelengths.Count, toAdd.Count);
            for (int i = 0; i < max; i++)
            {
                if (_device.AddStoredWavelength(toAdd[i]))
                {
                    // An accepted wavelength goes into the number list at its sorted position,
                    // while the info list gets a new entry appended at the end.
                    _storedWavelengths.SortedInsert(toAdd[i]);
                    _storedWavelengthInfo.Add(new StoredWavelength(toAdd[i]));
                }
                else
                {
                    Logger.Warn("Failed to add wavelength " + toAdd[i].ToString());
                    failedToAdd.Add(toAdd[i]);
                }
            }
            return failedToAdd;
        }
        public ICATCommand<IEnumerable<int>> RemoveStoredWavelengths
        {
            get { return _removeStoredWavelengths; }
        }
        private void RemoveStoredWavelengthsImpl(IEnumerable<int> wavs)
        {
            // Uses the same three-pass retry as AddStoredWavelengthsImpl, resending only the
            // wavelengths the device refused.
            List<int> remainingOnes = wavs.ToList();
            int tryCount = 0;
            do
            {
                remainingOnes = RemoveWavelengths(remainingOnes);
                tryCount++;
            } while (tryCount < 3 && remainingOnes.Count > 0);
        }
        private List<int> RemoveWavelengths(List<int> toRemove)
        {
            List<int> failedToRemove = new List<int>();
            foreach (int wav in toRemove)
            {
                if (_device.DelStoredWavelength(wav))
                {
                    // Removes the first matching entry from each local list; a wavelength with no
                    // local entry is still deleted on the device.
                    _storedWavelengths.Remove(wav);
                    var index = _storedWavelengthInfo.ToList().FindIndex(w => w.Wavelength == wav);
                    if (index >= 0)
                    {
                        _storedWavelengthInfo.RemoveAt(index);
                    }
                }
                else
                {
                    Logger.Warn("Failed to remove wavelength " + wav.ToString());
                    failedToRemove.Add(wav);
                }
            }
            return failedToRemove;
        }
        public ICATCommand<IEnumerable<StoredWavelength>> UpdateWavelengthInfo
        {
            get { return _updateWavelengthInfo; }
        }
        private void UpdateStoredWavelengthImpl(IEnumerable<StoredWavelength> waveInfos)
        {
            // Each info item is sent to the device on its own; an item the device rejects is
            // logged and skipped while the rest go ahead, with no retry.
            foreach (var waveInfo in waveInfos)
            {
                if (_device.UpdateWavelengthInfo(waveInfo))
                {
                    // force wavelength info refresh
                    var index = _storedWavelengthInfo.ToList().FindIndex(w => w.Wavelength == waveInfo.Wavelength);
                    // Matching is by wavelength, and only the first hit is replaced; an item with
                    // no local match changes only the device.
                    if (index >= 0)
                    {
                        _storedWavelengthInfo[index] = waveInfo;
                    }
                }
                else
                {
                    Logger.Warn("Device failed to update stored wavelength info.");
                }
            }
        }
        public int GetStoredReadingCount()
        {
            int count = 0;
            bool success = false;
            // Runs the device query on a thread-pool thread while the caller blocks on the wait
            // handle; a busy indicator is posted for that time and dismissed even if something
            // fails. Returns 0 when the query fails or throws.
            var busyItem = _noteSvc.PostBusyItem("OPMDevice.GetStoredReadingCount");
            try
            {
                PseudoWaitHandle h = new PseudoWaitHandle();
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        success = _device.GetStoredValueCount(ref count);
                    }
                    catch (Exception e)
                    {
                        // The exception is rethrown asynchronously on the marshalled thread,
                        // wrapped in ThreadException, and the handle below is still set so the
                        // waiting caller is released.
                        _threadingService.InvokeAsync((Action)(() => { throw new ThreadException(e); }));
                    }
                    h.Set();
                });
                h.WaitOne();
            }
            finally
            {
                busyItem.Dismiss();
            }

            return (success) ? count : 0;
        }
        public IEnumerable<IReadingValues> GetStoredReadings()
        {
            // Returns an empty sequence when the device call fails or yields null, so callers need
            // no null check.
            IList<IReadingValues> values = null;
            if (_device.GetStoredValues(ref values) && values != null)
            {
                return values;
            }
            return Enumerable.Empty<IReadingValues>();
        }
        public ICATCommand ClearStoredReadings
        {
            get { return _clearedStoredReadings; }
        }

        /// <summary>
        /// These accessors discard handlers, so subscribers are never called here; derived classes
        /// can override them to supply the events.
        /// </summary>
        public virtual event EventHandler<DotNetCommons.EventArgs<IReadingValues>> ValueStored
        {
            add { }
            remove { }
        }
        public virtual event EventHandler ValueDeleted
        {
            add { }
            remove { }
        }

        private void ClearStoredReadingsImpl()
        {
            _device.ClearStoredValues();
        }

        public event EventHandler ButtonPressed;
        public event EventHandler ButtonHeld;

        public double Threshold
        {
            get { return _threshold.Value; }
        }
        public ICATCommand<double> SetThreshold
        {
            get { return _setThreshold; }
        }
        private void SetThresholdImpl(double value)
        {
            // The new value comes back into Threshold through the binder on the device's Threshold
            // property.
            _device.SetThreshold(value);
        }

        public bool IsPermPowerMode
        {
            get { return _isPermPowerMode.Value; }
        }
        public ICATCommand<bool> SetPermPowerMode
        {
            get { return _setPermPowerMode; }
        }
        private void SetPermPowerModeImpl(bool value)
        {
            _device.PermPowerMode = value;
        }

        public OPMFirmwareResult UpdateFirmware()
        {
            // The updater works on the host directly; afterwards the cached version is replaced
            // with the one the device reports, so CurrentFirmwareVersion shows the result.
            OPMFirmwareResult result = OPMFirmwareUpdater.UpdateFirmware(_device);
            _firmwareVersion = _device.FirmwareVersion;
            return result;
        }

        public int MaxAllowableStoredWavelengths
        {
            get { return _device.MaxAllowableStoredWavelengths; }
        }

        public bool AreReadingsFrozen
        {
            get { return _areReadingsFrozen.Value; }
            protected set { _areReadingsFrozen.Value = value; }
        }

        #endregion

        #region Event Handlers

        private void device_ReadingReceived(IReadingValues reading)
        {
            // The raw values are stored first, then wrapped for display using the Units current
            // when the reading arrives, with OPM_SERIES_X using its own formatter. After a unit
            // change, the formatted value catches up on the next reading.
            _currentReadingValues.Value = reading;
            FormattedReadingValue frv;
            if (_deviceType == DeviceType.OPM_SERIES_X)
            {
                frv = new PCKFormattedReadingValue(reading, Units);
            }
            else
            {
                frv = new FormattedReadingValue(reading, Units);
            }
            _currentFormattedReading.Value = frv;
        }

        #endregion

        #region Plugin Wrapping
        /// <summary>
        /// Replaces both local lists with the wavelengths currently stored on the device, read with
        /// a 3000 ms timeout; on failure both lists are left unchanged. Clearing first stops the
        /// reload from appending entries a second time.
        /// </summary>
        internal void RefreshWavelengths()
        {
            IList<StoredWavelength> wavelengths;
            if (_device.GetStoredWavelengths((WaitTimeOut)3000, out wavelengths))
            {
                _storedWavelengthInfo.Clear();
                _storedWavelengths.Clear();
                _storedWavelengthInfo.AddRange(wavelengths);
                foreach (StoredWavelength wav in wavelengths)
                {
                    _storedWavelengths.Add(wav.Wavelength);
                }
            }
        }
        #endregion

        #region Properties

        internal OPMDeviceHost DevHost
        {
            get { return _device; }
        }

        public int HardwareVersion
        {
            get { return _device.HardwareVersion; }
        }

        #endregion
    }
}
