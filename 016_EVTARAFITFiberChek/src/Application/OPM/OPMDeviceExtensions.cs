/*
 * Reports whether a device supports import, which is true only for three listed device types and
 * false for every other type.
 */
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public static class OPMDeviceExtensions
    {
        public static bool SupportsImport(this IOPMDevice device)
        {
            return device.DeviceType == EVTARA.FIT.USBPowerMeter.DeviceType.Ingenieur ||
                device.DeviceType == EVTARA.FIT.USBPowerMeter.DeviceType.PowerMaster ||
                device.DeviceType == EVTARA.FIT.USBPowerMeter.DeviceType.LVTESPower;
        }
    }
}
