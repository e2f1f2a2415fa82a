using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Discovers the device hosts of connected handhelds (OrcaDevInterfaceDiscovery).
    /// </summary>
    public interface IOrcaHandsetDevHostDiscovery : IDiscovery<OrcaHandsetDevHost>
    {
    }
}
