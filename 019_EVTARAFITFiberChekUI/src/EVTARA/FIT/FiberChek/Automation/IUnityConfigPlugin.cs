/*
 * Lets a plugin configure the root Unity dependency-injection container through a single Configure
 * call.
 */
using Microsoft.Practices.Unity;
namespace EVTARA.FIT.FiberChek.Automation
{
    public interface IUnityConfigPlugin
    {
        void Configure(IUnityContainer rootContainer);
    }
}
