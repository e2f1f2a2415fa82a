using EVTARA.FIT.Devices;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Identity of an SCF device: the device info plus its SCF device type.
    /// </summary>
    public interface ISCFDeviceInfo : IDeviceInfo
    {
        SCFDeviceType DeviceType { get; }
    }
}
