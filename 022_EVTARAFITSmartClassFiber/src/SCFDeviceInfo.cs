/*
 * Device info that adds an SCF device type to DeviceInfo; the copy constructor passes the shared
 * fields to the base and copies DeviceType itself.
 */
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFDeviceInfo : DeviceInfo, ISCFDeviceInfo
    {
        public SCFDeviceInfo()
        {
        }

        public SCFDeviceInfo(ISCFDeviceInfo other)
            : base(other)
        {
            DeviceType = other.DeviceType;
        }

        public SCFDeviceType DeviceType { get; set; }
    }
}
