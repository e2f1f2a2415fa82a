using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// The loss test application module of an ENI platform.
    /// </summary>
    public interface ILossModule : IModule
    {
    }
}
