using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Discovers ENI device hosts: the instruments on serial ports (<see cref="ENIDeviceHostDiscovery"/>)
    /// or the file-driven mock instruments (MockObjects.MockENIDeviceHostDiscovery).
    /// </summary>
    public interface IENIDeviceHostDiscovery2 : IDiscovery<IENIDeviceHost>
    {
    }
}
