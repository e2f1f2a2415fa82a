/*
 * Builds the setup group for a single meter device, titled from the device's display name, with
 * child pages picked while it is constructed: a firmware update page chosen by hardware version, a
 * general page that is always added, and a tip page when the device implements the extra device
 * interface. The constructor subscribes to the device manager's available list. When this device
 * leaves that list outside shutdown, the children that handle disconnection get the first chance
 * to react. If none of them claims it, an error box is shown and the group closes. DoDispose
 * removes the subscription.
 */
using System;
using System.Linq;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Diagnostics;
using System.Collections.Specialized;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class DeviceSetup : SetupGroup, IDeviceSetup
    {
        private IOPMDevice _device;
        private IOPMDeviceManager _deviceMgr;
        private IMessageBoxService _msgBoxSvc;
        private IRuntimePropertyScope _runtimeProperties;

        public DeviceSetup(IOPMDevice device, IOPMDeviceManager deviceMgr, IMessageBoxService msgBoxSvc, IEventScope eventScope, ILoggerFactory loggerFactory, IUnityContainer container)
            : base(new LocalizedString("{N} Setup", device.DisplayName), eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(),
                EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _device = device;
            _deviceMgr = deviceMgr;
            _msgBoxSvc = msgBoxSvc;

            ((INotifyCollectionChanged)_deviceMgr.AvailableOPMs).CollectionChanged += new NotifyCollectionChangedEventHandler(availableOPMs_CollectionChanged);

            // Version 1 and version 2 hardware get different firmware update pages, and any other
            // version gets no firmware page at all.
            if (_device.HardwareVersion == 1)
            {
                AddChild(container.Resolve<OPMFirmwareUpdateSetup>(new DependencyOverride<IOPMDevice>(device)));
            }
            else if (_device.HardwareVersion == 2)
            {
                AddChild(container.Resolve<OPMFirmwareUpdateSetupV2>(new DependencyOverride<IOPMDevice>(device)));
            }

            AddChild(container.Resolve<GeneralSetup>(new DependencyOverride<IOPMDevice>(device)));
            if (device is IPowerChekDevice)
            {
                AddChild(container.Resolve<PowerChekTipSetup>(new DependencyOverride<IPowerChekDevice>((IPowerChekDevice)device)));
            }

            _runtimeProperties = container.Resolve<IRuntimePropertyScope>().Root;
        }

        private void availableOPMs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // React only when this exact device was removed, and stay quiet while the application
            // is shutting down.
            if (e.Action == NotifyCollectionChangedAction.Remove &&
                e.OldItems != null &&
                e.OldItems.Contains(_device) &&
                !_runtimeProperties.GetProperty<bool>("HasShutdownStarted"))
            {
                // The non-short-circuit |= calls every handler even after one returns true. The
                // flag ends true if any child reports that it dealt with the disconnect itself.
                bool tmp = false;

                foreach (IDeviceDisconnectedHandler handler in Children.OfType<IDeviceDisconnectedHandler>())
                {
                    tmp |= handler.OnDeviceDisconnected();
                }

                if (!tmp)
                {
                    // The message box and the close are queued through the application's thread
                    // marshaller rather than run on the thread that raised the collection event.
                    FCProCore.App.ThreadMarshaller.InvokeAsync(new Action(() =>
                    {
                        _msgBoxSvc.Show("ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName), MessageBoxResponse.OK, MessageBoxType.Error);
                        Close.Execute(false);
                    }));
                }
            }
        }

        public IOPMDevice Device
        {
            get { return _device; }
        }


        public string DeviceName
        {
            get { return _device.DisplayName; }
        }

        /// <summary>
        /// Nothing is written back at this level.
        /// </summary>
        public override void CommitChanges()
        {
        }

        protected override void DoDispose()
        {
            // Clearing _deviceMgr after unsubscribing makes a second dispose a no-op.
            if (_deviceMgr != null)
            {
                ((INotifyCollectionChanged)_deviceMgr.AvailableOPMs).CollectionChanged -= availableOPMs_CollectionChanged;
                _deviceMgr = null;
            }
        }
    }
}
