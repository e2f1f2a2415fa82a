using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The device interface of a PowerChek meter, on its HID stream or on a PowerChekIOStream that
    /// joins its USB and Bluetooth links.
    /// </summary>
    public class PowerChekDeviceInterface : DefaultDeviceInterface
    {
        public PowerChekDeviceInterface(IDeviceIOStream stream, object discoverer)
            : base(stream, discoverer, "PowerChek")
        {
        }
    }
}
