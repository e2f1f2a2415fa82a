using System;
using System.Collections.Generic;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Whether a Bluetooth module is fitted in a PowerChek meter.
    /// </summary>
    public enum PowerChekBluetoothStatus
    {
        NotInstalled = 0,
        Installed
    }

    /// <summary>
    /// The Bluetooth module of a PowerChek meter, as the meter reports it over USB.
    /// </summary>
    public class PowerChekBTModuleInfo
    {
        public PowerChekBTModuleInfo(string deviceAddress)
        {
            DeviceAddress = deviceAddress;
        }

        /// <summary>
        /// The module's Bluetooth address as text.
        /// </summary>
        public string DeviceAddress { get; private set; }
    }

    /// <summary>
    /// What a PowerChek meter reports about itself: its product number, label and date of manufacture.
    /// </summary>
    public class PowerChekProductInfo
    {
        public PowerChekProductInfo(int productNumber, string label, DateTime manufacturingDate)
        {
            ProductNumber = productNumber;
            Label = label;
            ManufacturingDate = manufacturingDate;
        }

        public int ProductNumber { get; private set; }
        public string Label { get; private set; }
        public DateTime ManufacturingDate { get; private set; }
    }

    /// <summary>
    /// A PowerChek meter: the OPM device members plus its stored probe tips, display units, frozen
    /// and stored readings, Bluetooth module, and the link (USB or Bluetooth) it is reached over.
    /// </summary>
    public class PowerChekDeviceHost : OPMDeviceHost
    {
        private readonly DeviceEvent<IReadingValues> _readingsFrozen;
        private readonly DeviceEvent _readingsUnfrozen;
        private readonly DeviceEvent<IReadingValues> _valueStored;
        private readonly DeviceEvent _valueDeleted;
        private readonly ReadOnlyDeviceProperty<bool> _wattsMode;
        private readonly DeviceProperty<int> _powerUnits;
        private readonly DeviceProperty<int> _selectedTipIndex;
        private readonly ReadOnlyDeviceProperty<PowerChekProductInfo> _productInfo;
        private readonly DeviceFunction<IList<StoredTip>> _storedTips;
        private readonly DeviceFunction<bool, StoredTip> _addTip;
        private readonly DeviceFunction<bool> _deleteTips;
        private readonly DeviceFunction<bool> _screenCal;
        private readonly DeviceCommand _reset;
        private readonly DeviceFunction<PowerChekBluetoothStatus> _btStatus;
        private readonly DeviceFunction<PowerChekBTModuleInfo> _btModuleInfo;

        public PowerChekDeviceHost(IOPMDeviceInterface deviceInterface)
            : base(deviceInterface)
        {
            _readingsFrozen = new DeviceEvent<IReadingValues>(OPMMessageTypes.ReadingsFrozen);
            _readingsUnfrozen = new DeviceEvent(OPMMessageTypes.ReadingsUnfrozen);
            _valueStored = new DeviceEvent<IReadingValues>(OPMMessageTypes.ValueStored);
            _valueDeleted = new DeviceEvent(OPMMessageTypes.ValueDeleted);
            _wattsMode = new ReadOnlyDeviceProperty<bool>("IsInWattsMode", OPMMessageTypes.WattsMode, deviceInterface, _abortAllWaitingHandle);
            _powerUnits = new DeviceProperty<int>("PowerUnits", OPMMessageTypes.PowerUnits, deviceInterface, _abortAllWaitingHandle);
            _selectedTipIndex = new DeviceProperty<int>("SelectedTipIndex", OPMMessageTypes.SelectedTipIndex, deviceInterface, _abortAllWaitingHandle);
            _productInfo = new ReadOnlyDeviceProperty<PowerChekProductInfo>("ProductInfo", OPMMessageTypes.ProductInfo, deviceInterface, _abortAllWaitingHandle);
            _storedTips = new DeviceFunction<IList<StoredTip>>(OPMMessageTypes.StoredTips, deviceInterface, _abortAllWaitingHandle);
            _addTip = new DeviceFunction<bool, StoredTip>(OPMMessageTypes.AddTip, deviceInterface, _abortAllWaitingHandle);
            _deleteTips = new DeviceFunction<bool>(OPMMessageTypes.DeleteTips, deviceInterface, _abortAllWaitingHandle);
            _screenCal = new DeviceFunction<bool>(OPMMessageTypes.ScreenCalibration, deviceInterface, _abortAllWaitingHandle);
            _reset = new DeviceCommand(OPMMessageTypes.Reset, deviceInterface);
            _btStatus = new DeviceFunction<PowerChekBluetoothStatus>(OPMMessageTypes.BluetoothStatus, deviceInterface, _abortAllWaitingHandle);
            _btModuleInfo = new DeviceFunction<PowerChekBTModuleInfo>(OPMMessageTypes.BTModuleInfo, deviceInterface, _abortAllWaitingHandle);
            RegisterAllMembers(typeof(PowerChekDeviceHost));

            NotifyOnChange(_wattsMode, "IsInWattsMode");
            NotifyOnChange(_selectedTipIndex, "SelectedTipIndex");

            var pckInterface = deviceInterface as PowerChekDeviceInterface;
            if (pckInterface != null)
                pckInterface.ConnectionModeChanged += (s, e) => NotifyPropertyChanged("ConnectionMode");
        }

        /// <summary>
        /// A PowerChek is always a <see cref="USBPowerMeter.DeviceType.PowerChekOPM"/>.
        /// </summary>
        public override DeviceType DeviceType
        {
            get { return DeviceType.PowerChekOPM; }
        }

        public override bool GetDeviceType(WaitTimeOut timeOut, ref DeviceType deviceType)
        {
            deviceType = DeviceType;
            return true;
        }

        protected override void OnReading(IReadingValues reading)
        {
            base.OnReading(reading);
            OnInputMessage(new InterfaceMessage(OPMMessageTypes.WattsMode, reading.IsWattsMode));
        }

        /// <summary>
        /// Occurs when the meter holds its display on a reading.
        /// </summary>
        public event Action<IReadingValues> ReadingsFrozen
        {
            add { _readingsFrozen.MessageReceived += value; }
            remove { _readingsFrozen.MessageReceived -= value; }
        }

        public event Action ReadingsUnfrozen
        {
            add { _readingsUnfrozen.MessageReceived += value; }
            remove { _readingsUnfrozen.MessageReceived -= value; }
        }

        /// <summary>
        /// Occurs when a reading is stored on the meter (by its button).
        /// </summary>
        public event Action<IReadingValues> ValueStored
        {
            add { _valueStored.MessageReceived += value; }
            remove { _valueStored.MessageReceived -= value; }
        }

        public event Action ValueDeleted
        {
            add { _valueDeleted.MessageReceived += value; }
            remove { _valueDeleted.MessageReceived -= value; }
        }

        public bool IsInWattsMode
        {
            get { return _wattsMode.Value; }
        }

        /// <summary>
        /// Sends the meter's unit code: 0 dB, 1 dBm, 2 mW.
        /// </summary>
        public void SetPowerUnits(int unitCode)
        {
            _powerUnits.RequestSetValue(unitCode);
        }

        /// <summary>
        /// The product information of the meter (asked for once); null until it answered.
        /// </summary>
        public PowerChekProductInfo ProductInfo
        {
            get { return QueryOnce(_productInfo); }
        }

        public string Label
        {
            get { var info = ProductInfo; return info == null ? null : info.Label; }
        }

        public DateTime ManufacturingDate
        {
            get { var info = ProductInfo; return info == null ? DateTime.MinValue : info.ManufacturingDate; }
        }

        /// <summary>
        /// The index of the selected tip among the stored tips; setting it sends the selection.
        /// </summary>
        public int SelectedTipIndex
        {
            get { return QueryOnce(_selectedTipIndex); }
            set { _selectedTipIndex.RequestSetValue(value); }
        }

        /// <summary>
        /// Reads the tips stored in the meter; an empty list when it did not answer.
        /// </summary>
        public bool GetStoredTips(out IList<StoredTip> tips)
        {
            IList<StoredTip> stored;
            bool ok = _storedTips.ExecuteAndWait(WaitTimeOut.Default, out stored) && stored != null;
            tips = ok ? stored : new List<StoredTip>();
            return ok;
        }

        /// <summary>
        /// Deletes every stored tip. Returns whether the meter answered; <paramref name="success"/>
        /// is its answer.
        /// </summary>
        public bool DeleteTips(out bool success)
        {
            return _deleteTips.ExecuteAndWait(WaitTimeOut.Default, out success);
        }

        public bool AddTip(StoredTip tip, out bool success)
        {
            return _addTip.ExecuteAndWait(WaitTimeOut.Default, out success, tip);
        }

        /// <summary>
        /// Starts the calibration of the meter's screen.
        /// </summary>
        public bool StartPowerChekScreenCal(out bool success)
        {
            return _screenCal.ExecuteAndWait(WaitTimeOut.Default, out success);
        }

        public void Reset()
        {
            _reset.Execute();
        }

        public bool GetBluetoothStatus(out PowerChekBluetoothStatus status)
        {
            return _btStatus.ExecuteAndWait(WaitTimeOut.Default, out status);
        }

        public bool GetBTModuleInfo(out PowerChekBTModuleInfo info)
        {
            return _btModuleInfo.ExecuteAndWait(WaitTimeOut.Default, out info);
        }

        /// <summary>
        /// The link the meter is reached over now: USB when its tether is plugged in, else Bluetooth.
        /// </summary>
        public ConnectionType ConnectionMode
        {
            get
            {
                var pckInterface = DeviceInterface as PowerChekDeviceInterface;
                return pckInterface == null ? ConnectionType.USB : pckInterface.ConnectionMode;
            }
        }
    }
}
