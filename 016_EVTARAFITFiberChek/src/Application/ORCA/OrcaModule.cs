/*
 * Builds the ORCA device manager when Unity calls Load after constructing the module. It then
 * registers that one manager under both its manager and map interfaces.
 */
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Application.Setup;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class OrcaModule : IOrcaModule
    {
        private IUnityContainer _container;
        private OrcaDeviceManager _deviceMgr;

        public OrcaModule(IUnityContainer container)
        {
            _container = container;
        }

        [InjectionMethod]
        public void Load()
        {
            _deviceMgr = _container.Resolve<OrcaDeviceManager>();
            // Both interfaces now resolve to the same shared manager instance.
            _container.RegisterInstance<IOrcaDeviceManager>(_deviceMgr);
            _container.RegisterInstance<IOrcaDeviceMap>(_deviceMgr);
        }
    }
}
