/*
 * Builds the children of the software setup group. Each ISetupProvider registered in the window
 * container adds its own setup to this group, then Bluetooth and Wi-Fi setups are resolved from
 * the root container and added only when the machine supports them.
 */
using EVTARA.FIT.Communication.Wifi;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using log4net;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class SoftwareSetup : SoftwareSetupBase
    {
        #region Life cycle...
        public SoftwareSetup(IEventScope eventSvc, ILoggerFactory loggerFactory, IUnityContainer container) :
            base(eventSvc, loggerFactory, container, new LocalizedString("FiberChekPRO Setup"))
        {
            ReferenceCounter.AddReference(this);
        }
        #endregion

        protected override void AddChildren()
        {
            // Providers come from the window container, while the radio setups below come from the
            // root container.
            foreach (ISetupProvider provider in _windowContainer.Instances<ISetupProvider>())
            {
                provider.ProvideSetup(this);
            }

            // Machines without Bluetooth support get no Bluetooth setup child at all.
            if (BluetoothSetup.MachineSupportsBluetooth)
            {
                AddChild(_rootContainer.Resolve<BluetoothSetup>());
            }
            
            if (WifiAccessPointDiscovery.MachineSupportsWifi)
            {
                AddChild(_rootContainer.Resolve<TantorWifiSetup>());
            }
        }
    }
}
