/*
 * Loads optional device feature modules on demand as ENI devices appear. Load resolves the device
 * manager, registers it as the IENIDeviceManager2 instance, handles the devices already present,
 * then listens for added ones. For each device its app names decide which module interfaces are
 * resolved, and each module's type name is recorded in the app settings' RegistredDeviceModules
 * list so a module whose key is already listed is not resolved again.
 */
using System.Linq;
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.NEW.Settings;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class ENIModule2 : IENIModule
    {
        private IUnityContainer _container;
        private ENIDeviceManager2 _deviceMgr;
        private IFCProAppSettings _appSettings;

        public ENIModule2(IUnityContainer container, IFCProAppSettings appSettings)
        {
            _container = container;
            _appSettings = appSettings;
        }

        /// <summary>
        /// InjectionMethod makes Unity call this after building ENIModule2 through the container.
        /// </summary>
        [InjectionMethod]
        public void Load()
        {
            _deviceMgr = _container.Resolve<ENIDeviceManager2>();
            // After this, anything resolving IENIDeviceManager2 from the container gets this same
            // manager instance.
            _container.RegisterInstance<IENIDeviceManager2>(_deviceMgr);

            foreach (IENIDevice2 device in _deviceMgr.AvailableDevices)
            {
                LoadModulesIfNecessary(device);
            }

            ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged += new NotifyCollectionChangedEventHandler(availableDevices_CollectionChanged);
        }

        private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for Remove and Reset changes, so those are ignored here.
            if (e.NewItems == null)
                return;

            // OfType skips any added item that is not an IENIDevice2.
            foreach (IENIDevice2 device in e.NewItems.OfType<IENIDevice2>())
            {
                LoadModulesIfNecessary(device);
            }
        }

        /// <summary>
        /// Example: a device with apps "XGPON" and "LOSS" adds the IPONModule and ILossModule keys
        /// and resolves both; a later device with the same apps finds the keys and resolves
        /// nothing. Each key is added before its Resolve call, so it stays listed even if resolving
        /// fails.
        /// </summary>
        private void LoadModulesIfNecessary(IENIDevice2 device)
        {
            ReadOnlyCollection<string> appNames = device.Device.DeviceAppNames;

            // PON module
            if (appNames.Contains("PON") || appNames.Contains("XGPON"))
            {
                string key = typeof(IPONModule).FullName;
                if (!_appSettings.RegistredDeviceModules.Contains(key))
                {
                    _appSettings.RegistredDeviceModules.Add(key);
                    _container.Resolve<IPONModule>();
                }
            }

            // BB PW module
            if(appNames.Contains("BBPOW") || appNames.Contains("BBPOWFULL"))
            {
                string key = typeof(IBBPowModule).FullName;
                if (!_appSettings.RegistredDeviceModules.Contains(key))
                {
                    _appSettings.RegistredDeviceModules.Add(key);
                    _container.Resolve<IBBPowModule>();
                }
            }

            // Loss module
            if (appNames.Contains("LOSS"))
            {
                string key = typeof(ILossModule).FullName;
                if (!_appSettings.RegistredDeviceModules.Contains(key))
                {
                    _appSettings.RegistredDeviceModules.Add(key);
                    _container.Resolve<ILossModule>();
                }
            }
            
            // Return Loss module
            if(appNames.Contains("RETURNLOSS"))
            {
                string key = typeof(IReturnLossModule).FullName;
                if(!_appSettings.RegistredDeviceModules.Contains(key))
                {
                    _appSettings.RegistredDeviceModules.Add(key);
                    _container.Resolve<IReturnLossModule>();
                }
            }
        }
    }
}
