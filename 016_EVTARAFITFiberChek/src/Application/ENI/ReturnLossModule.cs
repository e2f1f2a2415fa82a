/*
 * Holds the Unity container it was constructed with and exposes itself as a return-loss module, a
 * module and a setup provider.
 */
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class ReturnLossModule : IReturnLossModule, IModule, ISetupProvider
    {
        private IUnityContainer _container;

        public ReturnLossModule(IUnityContainer container)
        {
            _container = container;
        }

        public void Load()
        {
        }

        public void ProvideSetup(ISetupGroup setupGroup)
        {
        }
    }
}
