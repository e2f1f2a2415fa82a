/*
 * Names the choices of lifetime manager for Unity container registrations.
 */
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application
{
    public enum LifetimeManagerType
    {
        Default,
        ContainerControlled,
        ExteranllyControlled,
        Heirarchical,
        PerResolve,
        PerThread,
        Transient
    }
}
