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
            RegisterAllMembers(typeof(OPMDeviceHost));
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

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            DetatchDeviceInterface();
        }
    }
}
