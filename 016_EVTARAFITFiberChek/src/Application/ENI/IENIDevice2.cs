/*
 * Adds to IDataStorageDevice the IENIDeviceHost it exposes as Device.
 */
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.ENI;
using EVTARA.FIT.FiberChek.Application.Import;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IENIDevice2 : IDataStorageDevice
    {
        IENIDeviceHost Device { get; }
    }
}
