using EVTARA.FIT.Devices;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// The connection to a microscope that speaks the object protocol (SCFDeviceInterfaceBase2).
    /// </summary>
    public interface IMicroscopeDevInterface2 : IDeviceInterface, IDiscoverable
    {
    }
}
