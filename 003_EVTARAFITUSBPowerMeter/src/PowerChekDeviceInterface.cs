using System;
using System.ComponentModel;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The device interface of a PowerChek meter, on its HID stream or on a PowerChekIOStream that
    /// joins its USB and Bluetooth links, or on a <see cref="PowerChekCompositeStream"/>.
    /// </summary>
    public class PowerChekDeviceInterface : DefaultDeviceInterface
    {
        private readonly PowerChekCompositeStream _compositeStream;

        public PowerChekDeviceInterface(IDeviceIOStream stream, object discoverer)
            : base(stream, discoverer, "PowerChek")
        {
        }

        public PowerChekDeviceInterface(PowerChekCompositeStream stream, object discoverer)
            : base(stream, discoverer, "PowerChek")
        {
            _compositeStream = stream;
            _compositeStream.PropertyChanged += compositeStream_PropertyChanged;
        }

        /// <summary>
        /// The link traffic goes over: USB or Bluetooth.
        /// </summary>
        public ConnectionType ConnectionMode
        {
            get
            {
                if (_compositeStream != null)
                    return _compositeStream.ConnectionType;
                return ConnectionType.USB;
            }
        }

        /// <summary>
        /// Occurs when traffic moves to the other link.
        /// </summary>
        public event EventHandler ConnectionModeChanged;

        private void compositeStream_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ConnectionType")
                return;
            var eh = ConnectionModeChanged;
            if (eh != null) { eh(this, EventArgs.Empty); }
        }
    }
}
