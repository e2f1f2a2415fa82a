using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// The ORCA handset module, loaded when a handset arrives.
    /// </summary>
    public interface IOrcaModule : IModule
    {
    }
}
