using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Discovery of the microscopes attached to this computer, one per device interface; the
    /// program registers MicroscopeDeviceDiscovery as its single instance.
    /// </summary>
    public interface IMicroscopeDeviceDiscovery : IDiscovery<IMicroscope>
    {
    }
}
