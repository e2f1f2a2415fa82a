using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The device interface of a Minnow meter on its HID stream.
    /// </summary>
    public class MinnowDeviceInterface : DefaultDeviceInterface
    {
        public MinnowDeviceInterface(IDeviceIOStream stream, object discoverer)
            : base(stream, discoverer, "Minnow")
        {
        }

        public MinnowDeviceInterface(IMessageStream<byte[]> stream, object discoverer)
            : base(stream, discoverer, "Minnow")
        {
        }
    }
}
