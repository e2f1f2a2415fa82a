using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// The return loss application module of an ENI platform.
    /// </summary>
    public interface IReturnLossModule : IModule
    {
    }
}
