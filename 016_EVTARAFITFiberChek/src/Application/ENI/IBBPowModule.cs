using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// The broadband power meter application module of an ENI platform.
    /// </summary>
    public interface IBBPowModule : IModule, ISetupProvider
    {
    }
}
