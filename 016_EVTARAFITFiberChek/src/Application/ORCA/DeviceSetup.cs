/*
 * Builds the setup window for one connected device as a group of child setup pages. Which pages
 * appear depends on the logical sub-devices the device exposes and, for some microscope families,
 * on a probe command's reply. While open, it watches the device manager's list of available
 * devices. If this device is removed and no page handles the loss, it warns the user and closes.
 * Selecting certain pages switches the device's logical mode, and disposal restores the mode saved
 * at construction and unhooks the list listener.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Connectors;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Settings;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Setup controller for a ORCA device
    /// </summary>
    public class DeviceSetup : SetupGroup, IDeviceSetup
    {
        private IOrcaDevice _device;
        private IOrcaDeviceManager _deviceMgr;
        private IMessageBoxService _msgBoxSvc;
        private OrcaLogicalDevice _previousDevMode;
        private IRuntimePropertyScope _runtimeProperties;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceSetup(IOrcaDevice device, IOrcaDeviceManager deviceMgr, IUnityContainer container,
                            IEventScope eventScope, IMessageBoxService msgBoxSvc, INotificationService noteSvc, ILoggerFactory loggerFactory) :
            base(new LocalizedString("{N} Setup", device.DisplayName), eventScope, loggerFactory,
                MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),  MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _device = device;
            _deviceMgr = deviceMgr;
            _msgBoxSvc = msgBoxSvc;

            // Captured before any page selection changes the mode, so DoDispose can put the device
            // back as it was found.
            _previousDevMode = _device.LogicalDeviceMode;

            ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged += availableDevices_CollectionChanged;

            // Each page is resolved with an override so it receives this exact device instance
            // instead of a container-built one.
            AddChild(container.Resolve<DeviceInfoSetup>(new DependencyOverride<object>(device)));
            AddChild(container.Resolve<OrcaFirmwareUpdateSetup>(new DependencyOverride<IOrcaDevice>(device)));
            
            // The overrides apply by constructor parameter name, so "pcStore" and "deviceStore"
            // must match that page's constructor to take effect.
            AddChild(container.Resolve<DeviceProfilesSetup>(new ParameterOverride("pcStore", FCProCore.DB),
                                                            new ParameterOverride("deviceStore", device)));

            AddChild(new DeviceSettingsSetup(device, null, eventScope, msgBoxSvc, noteSvc, loggerFactory));

            // The stored-wavelengths page is offered only when the device exposes a power-meter
            // sub-device.
            if (_device.LogicalOPM != null)
            {
                AddChild(container.Resolve<StoredWavelengthsSetup>(new DependencyOverride<IOPMDevice>(_device.LogicalOPM)));
            }

            if (_device.LogicalPCM != null)
            {
                //for varous SCF devices, it needs to have a different labels for Device Setup window 
                var bIDType = device.LogicalPCM.DeviceFamily == DeviceFamily.BS8500series;
                var bfcType = device.LogicalPCM.DeviceFamily == DeviceFamily.FC2500series;
                var entireMicroType = device.LogicalPCM.DeviceFamily == DeviceFamily.Entire;
                // For example, an FC2500series microscope gets "Optical Settings", while any other
                // family gets "PCM Optical Settings".
                var scfCalibrationLabel = bIDType || bfcType || entireMicroType ? "Optical Settings" : "PCM Optical Settings";
                AddChild(container.Resolve<CalibrationsSetup>(new DependencyOverride<LocalizedString>(new LocalizedString(scfCalibrationLabel)),
                                                        new DependencyOverride<MicroscopeBase>(device.LogicalPCM)));

                if (bIDType || bfcType || entireMicroType)
                {
                    AddChild(container.Resolve<LicensingSetup>(new DependencyOverride<SCFMicroscope>(device.LogicalPCM)));
                }

			    if (bIDType || bfcType || entireMicroType)
                {
                    // Probes the microscope and waits for the result, with 750 passed as the
                    // timeout. The USB page is added only if the reply has no command error, did
                    // not time out and is not blank.
                    var result = device.LogicalPCM.SendAndReceive("USBCONNECTMODE", 750);
                    if (result.CmdError == false && result.TimedOut == false && string.IsNullOrWhiteSpace(result.Response) == false)
                        AddChild(container.Resolve<USBSettings>(new DependencyOverride<SCFMicroscope>(device.LogicalPCM)));
                }

                if (entireMicroType)
                {
                    // Only the Entire family gets a connector-definition page, backed by the
                    // container's connector store and the microscope itself.
                    var scfConnDefStore = container.Resolve<IConnectorDefinitionStore>();
                    var scfDevice = device.LogicalPCM;
                    AddChild(container.Resolve<SCFConnectorDefinitionSetup>(new ParameterOverride("pcStore", scfConnDefStore), new ParameterOverride("deviceStore", scfDevice)));
                }
            }

            // The language page needs a device with a screen and a language already selected. A
            // null selection skips the page.
            if (!device.IsScreenlessViper && device.SelectedLanguage != null)
                AddChild(container.Resolve<OrcaLanguageSetup>(new DependencyOverride<IOrcaDevice>(device)));

            // User-info setup is excluded for screenless devices and for the Talon device type.
            if (!device.IsScreenlessViper && device.DeviceType != SCFDeviceType.Talon)
                AddChild(container.Resolve<DeviceUserInfoSetup>(new DependencyOverride<IOrcaDevice>(device)));

            // The root scope is kept so the disconnect handler can check whether shutdown has
            // begun.
            _runtimeProperties = container.Resolve<IRuntimePropertyScope>().Root;
        }

        void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Additions, resets and removals of other devices are ignored. Only removal of this
            // device instance matters.
            if ((e.Action == NotifyCollectionChangedAction.Remove) && (e.OldItems != null) && e.OldItems.Contains(_device))
            {
                // During shutdown devices disappear as expected, so no warning is raised.
                if (!_runtimeProperties.GetProperty<bool>("HasShutdownStarted"))
                {
                    bool handled = false;
                    // Uses |= rather than a short-circuit, so every handling child is notified
                    // even after one has already reported it handled the disconnect.
                    foreach (var handler in Children.OfType<IDeviceDisconnectedHandler>())
                    {
                        handled |= handler.OnDeviceDisconnected();
                    }
                    if (!handled)
                    {
                        // The warning and the Close call go through the application's thread
                        // marshaller asynchronously rather than running inside the
                        // collection-change callback.
                        FCProCore.App.ThreadMarshaller.InvokeAsync(new Action(() =>
                                                                    {
                                                                        _msgBoxSvc.Show("ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName),
                                                                                        MessageBoxResponse.OK, MessageBoxType.Warning);
                                                                        Close.Execute(false);
                                                                    }));
                    }
                }
            }
        }
        #region IDeviceSetup Members

        public string DeviceName
        {
            get
            {
                return _device.DisplayName;
            }
        }

        /// <summary>
        /// Overridden so that nothing is committed to the device.
        /// </summary>
        public override void CommitChanges()
        {
        }

        #endregion

        #region Overrides of FITDisposable

        /// <summary>
        /// Nulling _deviceMgr at the end makes a second dispose a no-op. Without the check, the
        /// mode would be restored and the handler unhooked twice.
        /// </summary>
        protected override void DoDispose()
        {
            if (_deviceMgr != null)
            {
                _device.LogicalDeviceMode = _previousDevMode;

                ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged -= availableDevices_CollectionChanged;
                _deviceMgr = null;
            }
        }

        #endregion

        /// <summary>
        /// Called when the selected child has changed.
        /// </summary>
        protected override void OnSelectedChildChanged()
        {
            // The wavelengths page drives the device in OPM mode and the calibrations page in PCM
            // mode. Selecting any other page leaves the current mode unchanged.
            if (SelectedChild is StoredWavelengthsSetup)
            {
                _device.LogicalDeviceMode = OrcaLogicalDevice.OPM;
            }
            else if (SelectedChild is CalibrationsSetup)
            {
                _device.LogicalDeviceMode = OrcaLogicalDevice.PCM;
            }
        }
    }
}
