using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// The ENI test platform module; loads the application modules a connected platform offers.
    /// </summary>
    public interface IENIModule : IModule
    {
    }
}
