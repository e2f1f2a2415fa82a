/*
 * Setup group for one FiberChek mobile device, titled with the device's display name. It listens
 * for removals from the device discovery. If its own device is removed, it shows a disconnected
 * error and closes with false. It has no changes to commit. Disposing it unsubscribes from the
 * discovery.
 */
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices.WPD;
using EVTARA.FIT.FiberChek.Diagnostics;
using Microsoft.Practices.Unity;
using EvtaraIct = EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;
using EvtaraLogging = EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.FCMobile
{
	public class FCMDeviceSetup : SetupGroup
	{
		private IFCMDevice _device;
		private IFCMDeviceDiscovery _deviceDisco;
		private IUnityContainer _container;
        private IMessageBoxService _msgBoxSvc;

		public FCMDeviceSetup(IFCMDevice device, IFCMDeviceDiscovery deviceDisco, IMessageBoxService msgBoxSvc, IUnityContainer container, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(new LocalizedString("{N} Setup", device.DisplayName),
            eventScope,
            loggerFactory,
            MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
			MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
		{
			_device = device;
			_deviceDisco = deviceDisco;
			_container = container;
            _msgBoxSvc = msgBoxSvc;
			// This subscription is undone in DoDispose. Until then the discovery holds a reference
			// to this setup.
			_deviceDisco.ItemRemoved += deviceDisco_ItemRemoved;
		}

		private void deviceDisco_ItemRemoved(object sender, IFCMDevice item)
		{
			// The check compares references, so it matches only the same instance the discovery
			// removed.
			if (item == _device)
			{
                _msgBoxSvc.Show("ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName), MessageBoxResponse.OK, MessageBoxType.Error);
				Close.Execute(false);
			}
		}

		public override void CommitChanges()
		{
		}

		protected override void DoDispose()
		{
			if (_deviceDisco != null)
			{
				// Clearing the field makes a second dispose skip the unsubscribe.
				_deviceDisco.ItemRemoved -= deviceDisco_ItemRemoved;
				_deviceDisco = null;
			}
		}
	}
}
