using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
    /// <summary>
    /// The PACU wireless probe module, loaded when a probe arrives.
    /// </summary>
    public interface IPacuModule : IModule
    {
    }
}
