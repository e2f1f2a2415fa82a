/*
 * Builds the setup window for one connected ENI device as a group of child sections resolved from
 * the Unity container, and closes the window if that device leaves the device manager's list. The
 * constructor always adds the general section, then adds a profiles section and a PON threshold
 * section only when the device exposes a matching app. It subscribes to the manager's
 * AvailableDevices collection changes, and DoDispose removes that subscription.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class DeviceSetup : SetupGroup, IDeviceSetup
    {
        private IENIDevice2 _device2;
        private IENIDeviceManager2 _deviceMgr2;
        private IMessageBoxService _msgBoxSvc;
       
        /// <summary>
        /// The window title is the localized "{N} Setup" text filled with the device's display
        /// name.
        /// </summary>
        public DeviceSetup(IENIDevice2 device, IENIDeviceManager2 deviceMgr, IUnityContainer container, IEventScope eventScope, IMessageBoxService msgBoxSvc, ILoggerFactory loggerFactory) 
            : base(new LocalizedString("{N} Setup", device.DisplayName), eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _device2 = device;
            _deviceMgr2 = deviceMgr;
            _msgBoxSvc = msgBoxSvc;
            ((INotifyCollectionChanged)_deviceMgr2.AvailableDevices).CollectionChanged += new NotifyCollectionChangedEventHandler(availableDevices_CollectionChanged);
           
            //add general section for device setup
            AddChild(container.Resolve<ENIGeneralSetup2>(new DependencyOverride<IENIDeviceHost>(device.Device)));
			
            // The as cast yields null when there is no MSCOPE app or it is not an IMScopeApp, and
            // in that case no profiles section is added.
            IMScopeApp app = _device2.Device.GetApp("MSCOPE") as IMScopeApp;
            if (app != null)
            {
                AddChild(container.Resolve<DeviceProfilesSetup>(new ParameterOverride("pcStore", FCProCore.DB), new ParameterOverride("deviceStore", new ENIProfileStore(app))));
			}
			
            // PON is tried first and XGPON only when PON is missing or not an IPONApp, so a device
            // reporting both gets a single threshold section bound to the PON app.
            IPONApp pon = _device2.Device.GetApp("PON") as IPONApp;
            if (pon == null)
            {
                pon = _device2.Device.GetApp("XGPON") as IPONApp;
            }
            if (pon != null)
            {
                AddChild(container.Resolve<PONThresholdSetsDeviceSetup>(new ParameterOverride("deviceStore", new PONThresholdSetsDeviceStore(pon))));
            }				
		}

        void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a Remove whose old items include this exact device object reacts; other actions
            // and removals of other devices are ignored, and the error box appears before the
            // window is closed.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null && e.OldItems.Contains(_device2))
            {
                _msgBoxSvc.Show( "ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName),
                                 MessageBoxResponse.Ok, 
                                 MessageBoxType.Error);
                Close.Execute(false);
            }
        }

        public string DeviceName { get { return _device2.DisplayName; }}

        public override void CommitChanges()
        {
            //no op
        }

        protected override void DoDispose()
        {
            // The null check turns a repeated dispose into a no-op, and unsubscribing stops the
            // manager's collection from keeping this setup alive or calling its handler after
            // disposal.
            if(_deviceMgr2 != null)
            {
                ((INotifyCollectionChanged)_deviceMgr2.AvailableDevices).CollectionChanged -= new NotifyCollectionChangedEventHandler(availableDevices_CollectionChanged);
                _deviceMgr2 = null;
            }
        }
    }
}
