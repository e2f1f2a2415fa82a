/*
 * Builds the device setup group for one SCF microscope. Its title uses the display name, and its
 * close events are the DeviceSetup events that the inspection workflow manager listens to. The
 * constructor adds the child setup pages in a fixed order: device info, settings, firmware,
 * optional NTSC and USB pages, licensing, profiles and optical calibrations. If the microscope
 * disappears from the selector's available items, the group shows an error and closes itself.
 * DoDispose removes that subscription.
 */
using System.Collections.Specialized;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Settings;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Logging;
using IMicroscope = EVTARA.FIT.FiberChek.Microscopes.IMicroscope;
using LocalizationExtensions = EVTARA.FIT.DotNetCommons.LocalizationExtensions;

namespace EVTARA.FIT.FiberChek.Application.Setup {
    /// <summary>
    /// Represents a configurable standard microscope device from a setup perspective
    /// </summary>
    public class MicDeviceSetup : SetupGroup, IDeviceSetup {
        #region Privates

        private EVTARA.FIT.FiberChek.Microscopes.SCFMicroscope _microscope;
        private IUnityContainer _container;
        private IMicroscopeSelector _deviceMgr;
        private IMessageBoxService _msgBoxSvc;

        #endregion Privates

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public MicDeviceSetup(SCFMicroscope microscope, IMicroscopeSelector deviceMgr,
            IMessageBoxService msgBoxSvc, IUnityContainer container,
            IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(new LocalizedString("{N} Setup", microscope.DisplayName), eventScope, loggerFactory,
                MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed)) {
            _microscope = microscope;
            _container = container;
            _deviceMgr = deviceMgr;
            _msgBoxSvc = msgBoxSvc;

            ((INotifyCollectionChanged)_deviceMgr.AvailableItems).CollectionChanged += availableMics_CollectionChanged;

            // The override of type object supplies the microscope for any object-typed dependency
            // of the device info page.
            AddChild(container.Resolve<ORCA.DeviceInfoSetup>(new DependencyOverride(typeof(object), microscope)));

            // Built directly rather than through the container, with null as its first argument
            // and the notification service resolved here.
            AddChild(new ORCA.DeviceSettingsSetup(null, microscope, eventScope, msgBoxSvc, container.Resolve<EVTARA.FIT.Applications.INotificationService>(), loggerFactory));
            AddChild(container.Resolve<MicFirmwareUpdateSetup>(new DependencyOverride(typeof(SCFMicroscope), microscope)));
            //For COVG there is no Analog Output, so  to pass ONLY for the COVG devices , this was added. 
            if (!microscope.IsNoAnalogBufeo)
            {
                // The NTSC page is added only when IsNoAnalogBufeo is false.
                AddChild(container.Resolve<NTSCSetup>(new DependencyOverride(typeof(SCFMicroscope), microscope)));
            }

            // Add USB Mode setting for devices other than the MicroProbe
            if (microscope.DolphinDevHost.IsUSBConnectModeSupported && microscope.DeviceType != SmartClassFiber.SCFDeviceType.MicroProbe)
            {
                // Both conditions must hold: the host supports USB connect mode and the device is
                // not a MicroProbe.
                AddChild(container.Resolve<USBSettings>(new DependencyOverride(typeof(SCFMicroscope), microscope)));
            }
            AddChild(container.Resolve<LicensingSetup>(new DependencyOverride(typeof(SCFMicroscope), microscope)));

            // This is the same named registration ProfileStoreMap uses for P5000 devices. The
            // profiles page gets it as deviceStore, with FCProCore.DB as pcStore.
            IProfileStore store = container.Resolve<IProfileStore>("P5000iProfileStore");
            AddChild(container.Resolve<ORCA.DeviceProfilesSetup>(new ParameterOverride("pcStore", FCProCore.DB), 
                new ParameterOverride("deviceStore", store)));

            // Overrides the page title and supplies the microscope as its MicroscopeBase.
            AddChild(container.Resolve<CalibrationsSetup>(
                new DependencyOverride(typeof(LocalizedString), new LocalizedString("Optical Settings")),
                new DependencyOverride(typeof(MicroscopeBase), microscope)));
        }

        private void availableMics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Only Remove actions are checked, so Reset and Replace changes do not close the
            // group. OldItems is null-checked before use.
            switch (e.Action) {
                case NotifyCollectionChangedAction.Remove:
                    if ((e.OldItems != null) && e.OldItems.Contains(_microscope)) {
                        _msgBoxSvc.Show("ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName), MessageBoxResponse.Ok, MessageBoxType.Error);
                        // The error is shown before the group is closed through its own Close
                        // command.
                        Close.Execute(false);
                    }
                    break;
            }
        }
        #endregion Constructors

        #region IDeviceSetup implementation

        /// <summary>
        /// Uses ShortName, while the group title uses DisplayName.
        /// </summary>
        public string DeviceName {
            get { return _microscope.ShortName; }
        }
        #endregion IDeviceSetup implementation

        #region SetupNode implementation

        /// <summary>
        /// The group stores no setting values of its own, so there is nothing to commit at this
        /// level.
        /// </summary>
        public override void CommitChanges() {
        }

        protected override void DoDispose() {
            // Setting _deviceMgr to null makes a repeated dispose skip the unsubscribe.
            if (_deviceMgr != null) {
                ((INotifyCollectionChanged)_deviceMgr.AvailableItems).CollectionChanged -= availableMics_CollectionChanged;
                _deviceMgr = null;
            }
        }
        #endregion SetupNode implementation
    }
}
