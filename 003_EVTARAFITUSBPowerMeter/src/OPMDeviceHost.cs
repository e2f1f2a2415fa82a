using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Presents one power meter, reached through its <see cref="IOPMDeviceInterface"/>, as device
    /// members: readings arrive as <see cref="ReadingReceived"/>, the serial number is a function.
    /// </summary>
    public class OPMDeviceHost : DeviceHostBase, IDiscoverable, IDisposable
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(OPMDeviceHost));

        private static readonly ReadOnlyCollection<int> _DefaultWavelengths = new ReadOnlyCollection<int>(
            new[] { 750, 820, 850, 980, 1300, 1310, 1480, 1550, 1625 });

        private readonly IOPMDeviceInterface _opmInterface;
        private readonly DeviceEvent<IReadingValues> _readingValues;
        private readonly DeviceFunction<uint> _serialNumber;
        private readonly DeviceProperty<double> _threshold;
        private readonly DeviceProperty<int> _wavelength;
        private readonly ReadOnlyDeviceProperty<bool> _isAutoWavelength;
        private readonly DeviceFunction<double> _setReference;
        private readonly DeviceFunction<bool, int> _addStoredWavelength;
        private readonly DeviceFunction<bool, int> _delStoredWavelength;
        private readonly DeviceFunction<Dictionary<int, StoredWavelength>> _storedWavelengths;
        private readonly ReadOnlyDeviceProperty<DeviceType> _deviceType;
        private readonly ReadOnlyDeviceProperty<int> _hardwareVersion;
        private readonly ReadOnlyDeviceProperty<Version> _firmwareVersion;
        private readonly ReadOnlyDeviceProperty<string> _v2SerialNumber;
        private readonly DeviceFunction<bool> _unlock;
        private readonly ReadOnlyDeviceProperty<bool> _isUnlocked;
        private readonly DeviceProperty<bool> _refMode;
        private readonly DeviceProperty<bool> _permPowerMode;
        private readonly DeviceEvent _buttonPressed;
        private readonly DeviceEvent _buttonReleased;
        private readonly DeviceFunction<int> _storedValueCount;
        private readonly DeviceFunction<IList<IReadingValues>> _storedValues;
        private readonly DeviceFunction<bool> _clearStoredValues;
        private readonly DeviceFunction<bool, StoredWavelength> _updateWavelengthInfo;
        private readonly HashSet<DeviceMemberBase> _queried = new HashSet<DeviceMemberBase>();
        private bool _disposed;

        public OPMDeviceHost(IOPMDeviceInterface deviceInterface)
            : base(deviceInterface)
        {
            _opmInterface = deviceInterface;
            _readingValues = new DeviceEvent<IReadingValues>(OPMMessageTypes.ReadingValues);
            _serialNumber = new DeviceFunction<uint>(OPMMessageTypes.SerialNumber, deviceInterface, _abortAllWaitingHandle);
            _threshold = new DeviceProperty<double>("Threshold", OPMMessageTypes.Threshold, deviceInterface, _abortAllWaitingHandle);
            _wavelength = new DeviceProperty<int>("Wavelength", OPMMessageTypes.Wavelength, deviceInterface, _abortAllWaitingHandle);
            // The meter answers a change of the auto-wavelength mode with IsAutoWavelength.
            _isAutoWavelength = new ReadOnlyDeviceProperty<bool>("AutoWavelengthMode", OPMMessageTypes.IsAutoWavelength, deviceInterface, _abortAllWaitingHandle);
            _setReference = new DeviceFunction<double>(OPMMessageTypes.SetReference, deviceInterface, _abortAllWaitingHandle);
            _addStoredWavelength = new DeviceFunction<bool, int>(OPMMessageTypes.AddStoredWavelength, deviceInterface, _abortAllWaitingHandle);
            _delStoredWavelength = new DeviceFunction<bool, int>(OPMMessageTypes.DelStoredWavelength, deviceInterface, _abortAllWaitingHandle);
            _storedWavelengths = new DeviceFunction<Dictionary<int, StoredWavelength>>(OPMMessageTypes.StoredWavelengths, deviceInterface, _abortAllWaitingHandle);
            _deviceType = new ReadOnlyDeviceProperty<DeviceType>("DeviceType", OPMMessageTypes.DeviceType, deviceInterface, DeviceType._UNDEFINED, _abortAllWaitingHandle);
            // Meters that do not report a hardware version are the first generation.
            _hardwareVersion = new ReadOnlyDeviceProperty<int>("HardwareVersion", OPMMessageTypes.HardwareVersion, deviceInterface, 1, _abortAllWaitingHandle);
            _firmwareVersion = new ReadOnlyDeviceProperty<Version>("FirmwareVersion", OPMMessageTypes.FirmwareVersion, deviceInterface, _abortAllWaitingHandle);
            _v2SerialNumber = new ReadOnlyDeviceProperty<string>("V2SerialNumber", OPMMessageTypes.V2SerialNumber, deviceInterface, _abortAllWaitingHandle);
            _unlock = new DeviceFunction<bool>(OPMMessageTypes.Unlock, deviceInterface, _abortAllWaitingHandle);
            _isUnlocked = new ReadOnlyDeviceProperty<bool>("IsUnlocked", OPMMessageTypes.IsUnlocked, deviceInterface, _abortAllWaitingHandle);
            _refMode = new DeviceProperty<bool>("IsInRefMode", OPMMessageTypes.RefMode, deviceInterface, _abortAllWaitingHandle);
            _permPowerMode = new DeviceProperty<bool>("PermPowerMode", OPMMessageTypes.PermPowerMode, deviceInterface, _abortAllWaitingHandle);
            _buttonPressed = new DeviceEvent(OPMMessageTypes.ButtonPressed);
            _buttonReleased = new DeviceEvent(OPMMessageTypes.ButtonReleased);
            _storedValueCount = new DeviceFunction<int>(OPMMessageTypes.StoredValueCount, deviceInterface, _abortAllWaitingHandle);
            _storedValues = new DeviceFunction<IList<IReadingValues>>(OPMMessageTypes.StoredValues, deviceInterface, _abortAllWaitingHandle);
            _clearStoredValues = new DeviceFunction<bool>(OPMMessageTypes.ClearStoredValues, deviceInterface, _abortAllWaitingHandle);
            _updateWavelengthInfo = new DeviceFunction<bool, StoredWavelength>(OPMMessageTypes.UpdateWavelengthParameter, deviceInterface, _abortAllWaitingHandle);
            _buttonPressed.MessageReceived += buttonPressed_MessageReceived;
            _buttonReleased.MessageReceived += buttonReleased_MessageReceived;
            RegisterAllMembers(typeof(OPMDeviceHost));

            // The host's properties of these names follow the meter's replies.
            NotifyOnChange(_isUnlocked, "IsUnlocked");
            NotifyOnChange(_isAutoWavelength, "AutoWavelengthMode");
            NotifyOnChange(_wavelength, "Wavelength");
            NotifyOnChange(_threshold, "Threshold");
            NotifyOnChange(_refMode, "IsInRefMode");
            NotifyOnChange(_permPowerMode, "PermPowerMode");
        }

        /// <summary>
        /// Raises the host's PropertyChanged under <paramref name="hostPropertyName"/> whenever the
        /// device property takes a new value.
        /// </summary>
        protected void NotifyOnChange<T>(ReadOnlyDeviceProperty<T> property, string hostPropertyName)
        {
            property.PropertyChanged += (sender, e) => NotifyPropertyChanged(hostPropertyName);
        }

        /// <summary>
        /// The cached value of a device property; the first read asks the meter once (1 s).
        /// </summary>
        protected T QueryOnce<T>(ReadOnlyDeviceProperty<T> property)
        {
            bool ask;
            lock (_queried)
            {
                ask = !property.ValueInitialized && _queried.Add(property);
            }
            T value;
            if (ask)
                property.GetValue(new WaitTimeOut(1000), out value);
            return property.Value;
        }

        /// <summary>
        /// Each reading carries the meter's modes, so the mode properties follow the readings too.
        /// </summary>
        protected override void OnInputMessage(InterfaceMessage msg)
        {
            base.OnInputMessage(msg);
            var reading = msg == null ? null : msg.Data as IReadingValues;
            if (reading != null && Equals(msg.MessageType, OPMMessageTypes.ReadingValues))
                OnReading(reading);
        }

        /// <summary>
        /// Hands the modes of a reading to the members of their message types.
        /// </summary>
        protected virtual void OnReading(IReadingValues reading)
        {
            base.OnInputMessage(new InterfaceMessage(OPMMessageTypes.RefMode, reading.IsRefMode));
            base.OnInputMessage(new InterfaceMessage(OPMMessageTypes.IsAutoWavelength, reading.IsAutoWavelength));
            base.OnInputMessage(new InterfaceMessage(OPMMessageTypes.Wavelength, reading.Wavelength));
        }

        /// <summary>
        /// The wavelengths (nm) offered when a stored wavelength is added.
        /// </summary>
        public static ReadOnlyCollection<int> DefaultWavelengths
        {
            get { return _DefaultWavelengths; }
        }

        /// <summary>
        /// Called whenever the set of USB meters changes, so that a PowerChek that came back in its
        /// firmware loader can be flashed again. The firmware images are not part of this library and
        /// no update is started here, so there is never a pending one to resume.
        /// </summary>
        public static void ReflashPowerChek()
        {
            Logger.Trace("No PowerChek firmware update pending.");
        }

        public IOPMDeviceInterface DeviceInterface
        {
            get { return _opmInterface; }
        }

        public object ConnectionPathID
        {
            get { return _opmInterface.ConnectionPathID; }
        }

        public bool IsConnected
        {
            get { return _opmInterface.IsConnected; }
        }

        public string ModelInfo
        {
            get { return _opmInterface.ModelInfo; }
        }

        /// <summary>
        /// Occurs for each reading the meter sends, asked for or not.
        /// </summary>
        public event Action<IReadingValues> ReadingReceived
        {
            add { _readingValues.MessageReceived += value; }
            remove { _readingValues.MessageReceived -= value; }
        }

        /// <summary>
        /// Asks the meter for a reading; it arrives through <see cref="ReadingReceived"/>.
        /// </summary>
        public bool RequestReadingValues()
        {
            return _opmInterface.SendInterfaceMessage(new InterfaceMessage(OPMMessageTypes.ReadingValues));
        }

        /// <summary>
        /// Asks the meter for its serial number and waits up to a second; the bytes are little-endian.
        /// </summary>
        public bool GetSerialNumber(out byte[] serialNumber)
        {
            uint sn;
            if (_serialNumber.ExecuteAndWait(new WaitTimeOut(1000), out sn))
            {
                serialNumber = BitConverter.GetBytes(sn);
                return true;
            }
            serialNumber = null;
            return false;
        }

        public bool PerformUnlock
        {
            get { return _opmInterface.PerformUnlock; }
        }

        /// <summary>
        /// The last threshold the meter reported.
        /// </summary>
        public double Threshold
        {
            get { return _threshold.Value; }
        }

        public bool SetThreshold(double threshold)
        {
            return _threshold.SetValue(WaitTimeOut.Default, threshold);
        }

        /// <summary>
        /// The selected wavelength (nm) as the meter last reported it; setting it sends the selection.
        /// </summary>
        public int Wavelength
        {
            get { return _wavelength.Value; }
            set { _wavelength.RequestSetValue(value); }
        }

        public bool AutoWavelengthMode
        {
            get { return _isAutoWavelength.Value; }
            set { _opmInterface.SendInterfaceMessage(new InterfaceMessage(OPMMessageTypes.AutoWavelengthMode, value)); }
        }

        /// <summary>
        /// Makes the present level the reference of the selected wavelength.
        /// </summary>
        public void SetReference()
        {
            _setReference.Execute();
        }

        public bool AddStoredWavelength(int wavelength)
        {
            bool added;
            return _addStoredWavelength.ExecuteAndWait(WaitTimeOut.Default, out added, wavelength) && added;
        }

        public bool DelStoredWavelength(int wavelength)
        {
            bool deleted;
            return _delStoredWavelength.ExecuteAndWait(WaitTimeOut.Default, out deleted, wavelength) && deleted;
        }

        /// <summary>
        /// Reads the stored wavelengths of the meter, ordered by wavelength.
        /// </summary>
        public bool GetStoredWavelengths(WaitTimeOut timeOut, out IList<StoredWavelength> wavelengths)
        {
            Dictionary<int, StoredWavelength> stored;
            if (_storedWavelengths.ExecuteAndWait(timeOut, out stored) && stored != null)
            {
                wavelengths = stored.Values.OrderBy(w => w.Wavelength).ToList();
                return true;
            }
            wavelengths = null;
            return false;
        }

        /// <summary>
        /// The kind of meter; <see cref="USBPowerMeter.DeviceType._UNDEFINED"/> until the meter told it.
        /// </summary>
        public virtual DeviceType DeviceType
        {
            get { return _deviceType.Value; }
        }

        /// <summary>
        /// Asks the meter for its kind; <paramref name="deviceType"/> is left as it is when no answer comes.
        /// </summary>
        public virtual bool GetDeviceType(WaitTimeOut timeOut, ref DeviceType deviceType)
        {
            DeviceType type;
            if (!_deviceType.GetValue(timeOut, out type))
                return false;
            deviceType = type;
            return true;
        }

        /// <summary>
        /// The hardware generation of the meter (1 unless the meter reports another).
        /// </summary>
        public int HardwareVersion
        {
            get { return QueryOnce(_hardwareVersion); }
        }

        /// <summary>
        /// The firmware version the meter last reported (asked for once).
        /// </summary>
        public Version FirmwareVersion
        {
            get { return QueryOnce(_firmwareVersion); }
        }

        /// <summary>
        /// The firmware version of a second generation meter, as it reports it without a query.
        /// </summary>
        public Version FirmwareVersionV2
        {
            get { return _firmwareVersion.Value; }
        }

        /// <summary>
        /// The version of the firmware image that an update would load. No image is part of this
        /// library, so there is none.
        /// </summary>
        public Version LatestFirmwareVersion
        {
            get { return OPMFirmwareUpdater.GetLatestFirmwareVersion(this); }
        }

        public bool GetFirmwareVersion(WaitTimeOut timeOut, out Version version)
        {
            return _firmwareVersion.GetValue(timeOut, out version) && version != null;
        }

        /// <summary>
        /// Asks for the firmware version without waiting; the answer updates <see cref="FirmwareVersion"/>.
        /// </summary>
        public void RequestFirmwareVersion()
        {
            _firmwareVersion.RequestValue();
        }

        /// <summary>
        /// The serial number of a second generation meter, which it reports as text.
        /// </summary>
        public string V2SerialNumber
        {
            get { return QueryOnce(_v2SerialNumber); }
        }

        /// <summary>
        /// A meter that needs no unlock counts as unlocked.
        /// </summary>
        public bool IsUnlocked
        {
            get { return !PerformUnlock || _isUnlocked.Value; }
        }

        /// <summary>
        /// Runs the meter's unlock exchange and waits for its answer.
        /// </summary>
        public bool TryUnlock()
        {
            if (!PerformUnlock)
                return true;
            bool unlocked;
            if (_unlock.ExecuteAndWait(WaitTimeOut.Default, out unlocked))
                base.OnInputMessage(new InterfaceMessage(OPMMessageTypes.IsUnlocked, unlocked));
            return IsUnlocked;
        }

        public bool IsInRefMode
        {
            get { return _refMode.Value; }
        }

        /// <summary>
        /// Switches the meter into or out of reference (dB) mode.
        /// </summary>
        public void SetRefMode(bool refMode)
        {
            _refMode.RequestSetValue(refMode);
        }

        /// <summary>
        /// Whether the meter stays on instead of switching itself off.
        /// </summary>
        public bool PermPowerMode
        {
            get { return _permPowerMode.Value; }
            set { _permPowerMode.RequestSetValue(value); }
        }

        public event EventHandler ButtonPressed;
        public event EventHandler ButtonReleased;

        private void buttonPressed_MessageReceived()
        {
            var eh = ButtonPressed;
            if (eh != null) { eh(this, EventArgs.Empty); }
        }

        private void buttonReleased_MessageReceived()
        {
            var eh = ButtonReleased;
            if (eh != null) { eh(this, EventArgs.Empty); }
        }

        /// <summary>
        /// The number of readings stored in the meter; <paramref name="count"/> is left as it is on failure.
        /// </summary>
        public bool GetStoredValueCount(ref int count)
        {
            int n;
            if (!_storedValueCount.ExecuteAndWait(WaitTimeOut.Default, out n))
                return false;
            count = n;
            return true;
        }

        /// <summary>
        /// The readings stored in the meter; <paramref name="values"/> is left as it is on failure.
        /// </summary>
        public bool GetStoredValues(ref IList<IReadingValues> values)
        {
            IList<IReadingValues> stored;
            if (!_storedValues.ExecuteAndWait(WaitTimeOut.Default, out stored))
                return false;
            values = stored;
            return true;
        }

        public bool ClearStoredValues()
        {
            bool cleared;
            return _clearStoredValues.ExecuteAndWait(WaitTimeOut.Default, out cleared) && cleared;
        }

        /// <summary>
        /// Writes the reference and limits of a stored wavelength to the meter.
        /// </summary>
        public bool UpdateWavelengthInfo(StoredWavelength wavelength)
        {
            bool updated;
            return _updateWavelengthInfo.ExecuteAndWait(WaitTimeOut.Default, out updated, wavelength) && updated;
        }

        /// <summary>
        /// How many wavelengths the meter can store.
        /// </summary>
        public virtual int MaxAllowableStoredWavelengths
        {
            get { return 10; }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            DetatchDeviceInterface();
        }
    }
}
