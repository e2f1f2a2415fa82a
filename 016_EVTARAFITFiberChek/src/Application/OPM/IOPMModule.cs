using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// The optical power meter module, loaded when a meter arrives.
    /// </summary>
    public interface IOPMModule : IModule
    {
    }
}
