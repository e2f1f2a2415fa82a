/*
 * Creates the single PacuDeviceManager when Unity calls Load after constructing the module. It
 * registers that instance as IPacuDeviceManager, so later resolutions, such as DeviceSetup's,
 * share the same device list.
 */
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application.Setup;
using Microsoft.Practices.Prism.Regions;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
  public class PacuModule : IPacuModule
  {
  private IUnityContainer _container;
  private PacuDeviceManager _deviceMgr;

  public PacuModule( IUnityContainer container )
  {
    _container = container;
  }

  [InjectionMethod]
  public void Load()
  {
    _deviceMgr = _container.Resolve<PacuDeviceManager>();
    _container.RegisterInstance( (IPacuDeviceManager)_deviceMgr );
  }
  }
}
