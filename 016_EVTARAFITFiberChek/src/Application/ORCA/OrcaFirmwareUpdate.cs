/*
 * Checks whether an ORCA scope's firmware may be updated, runs the update on a pool thread, then
 * closes the parent window and resets the device once the UI thread goes idle. UpdateFirmwareImpl
 * queues UpdateFirmwareBackground. That method clears stale focus calibration on old SCB1 hosts,
 * calls the device manager with a progress callback and reports the outcome to analytics. Raised
 * status strings are either the two constants or a progress value in invariant format. The reset
 * is deferred to the Idle handler so it runs after the window close has been processed.
 */
using System;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Logging;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Collections.Generic;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	public class OrcaFirmwareUpdate : CommonFirmwareUpdateModel
	{
		public const string Status_Started  = "Status_Started";
		public const string Status_Finished = "Status_Finished";

		private IOrcaDevice _device;
		private IOrcaDeviceManager _deviceMgr;
		private WPFThreadMarshaller _threadMarshaller;
		/// <summary>
		/// Set by the first idle-time reset and never cleared, so one instance resets the device at
		/// most once.
		/// </summary>
		private bool _hasReset;

		/// <summary>
		/// Without a logical PCM the device is treated as USB-connected, which skips the Ethernet
		/// restriction in CanUpdateFirmware.
		/// </summary>
		public OrcaFirmwareUpdate(IOrcaDevice device, IOrcaDeviceManager deviceMgr, IEventScope eventScope, IMessageBoxService msgBoxSvc,
			IApplicationStatus appStatus,ILoggerFactory loggerFactory)
			: base(eventScope, msgBoxSvc, appStatus, loggerFactory, device.LogicalPCM == null ? ConnectionType.USB : device.LogicalPCM.ConnectionType)
		{
			_device = device;
			_deviceMgr = deviceMgr;
			LatestAvailableVersion = _device.LatestAvailableVersion;
			_curFirmwareVerProp.Value = _device.DeviceFirmwareVersion;
			_threadMarshaller = ThreadMarshallerService.GetThreadMarshaller() as WPFThreadMarshaller;

			// A device already mid-update is flagged as having an update available and the change
			// is announced, so the update stays offered.
			if (_device.UpdateInProgress)
			{
				_updateAvailableProp.Value = true;
				_updateAvailableProp.NotifyChange();
			}
		}

		protected override bool CanUpdateFirmware()
		{
			bool canUpdate = false;
			bool hasNewerVersionAvailable = false;
			if (DeviceFirmwareVersion != null && LatestAvailableVersion != null)
			{
				// True when the device version is not above the latest; with either version
				// unknown this stays false and only the ATT edition allows updating.
				hasNewerVersionAvailable = DeviceFirmwareVersion <= LatestAvailableVersion;
			}
			canUpdate = hasNewerVersionAvailable || FCProEnvironment.IsATTEdition;

			if (canUpdate && !_communicationType.HasFlag(ConnectionType.USB))
			{
				//Cannot update newer scope modules over ethernet because of size restrictions of the FW filesize. Requires a bigger data packet size.
				//Fixed in module HW/SW 1.6.4+ so that scope type can be updated over ethernet.
				bool isNewerScopeModule = false;
				if (_device.LogicalPCM != null)
				{
					isNewerScopeModule = _device.LogicalPCM.DolphinDevHost.HardwareType == SmartClassFiber.DolphinHardwareType.PortWalker;
				}
				if (isNewerScopeModule && DeviceFirmwareVersion < new Version("1.3.473.2655"))
				{
					canUpdate = false; //Update over TCP/ethernet disabled
				}
			}

			return canUpdate;
		}

		protected override void UpdateFirmwareImpl()
		{
			// The update runs off the UI thread; an exception is rethrown on the UI thread wrapped
			// in ThreadException rather than escaping the pool thread.
			ThreadPool.QueueUserWorkItem(o =>
			{
				try
				{
					UpdateFirmwareBackground();
				}
				catch (Exception ex)
				{
					_threadMarshaller.InvokeAsync(new Action(() =>
					{
						throw new ThreadException(ex);
					}));
				}
			});
		}

		private void UpdateFirmwareBackground()
		{
			Logger.Debug("Update firmware started");
			_appStatus.IsBusy = true;
			RaiseStatusUpdate(Status_Started);
			// Preset so that if the manager call throws, the finally block sees a non-Success
			// result and neither closes the window nor schedules a reset.
			UpdateResult = SmartClassFiber.FirmwareResult.RecoverableError;
			try
			{
				// Runs before the update so it tests the pre-update firmware version.
				ResetFocusLimits();

				Action<double> updateFirmwareStatusCallback = (p) => { RaiseStatusUpdate(p.ToInvariantString()); };

				UpdateResult = _deviceMgr.UpdateFirmware(_device, updateFirmwareStatusCallback);
				Logger.Debug("Update Firmware result: {0}", UpdateResult);
				var props = new Dictionary<string, string>();
				props.Add("dev", _device.DisplayName);
				// DeviceFirmwareVersion still holds the pre-update value here; it is refreshed
				// only after the finally block.
				props.Add("v0", DeviceFirmwareVersion != null ? DeviceFirmwareVersion.ToString() : "NA");
				props.Add("v1", LatestAvailableVersion != null ? LatestAvailableVersion.ToString() : "NA");
				props.Add("res", UpdateResult.ToString());
				ActivityMonitor.Instance.TrackEvent("Device Setup", "OLP-82 Update Firmware", props);
			}
			finally
			{
				_appStatus.IsBusy = false;                
				RaiseStatusUpdate(Status_Finished);
                if (UpdateResult == SmartClassFiber.FirmwareResult.Success && Parent != null)
                {
                    // Busy is set again across the window close and cleared by
                    // threadMarshaller_Idle after the reset.
                    _appStatus.IsBusy = true;
                    Parent.Close.ExecuteNow(false);
                    if (_threadMarshaller != null)
                    {
                        _threadMarshaller.Idle += threadMarshaller_Idle;
                    }
                }
            }
			// Not reached when the update throws, so the displayed version is only reread after a
			// normal return.
			_curFirmwareVerProp.Value = _device.DeviceFirmwareVersion;
		}

		//This is to fix an FW issue in the 10k module's that existed in these builds: CRM_0439/ENI v1.6.3.2166 and earlier. The min focus and nom focus calibration constants are set to 0 at the factory. Needs to be resetted after FW upgrade.
		private void ResetFocusLimits()
		{
			OrcaDevice ornaDevice = _device as OrcaDevice;
			if (ornaDevice == null) return;
			// Only concrete OrcaDevice instances on an SCB1 host with firmware below 1.6.1059.2221
			// are patched; positions 0 to 9 each get two commands, 20 in total.
			if (_device.LogicalPCM != null && _device.LogicalPCM.DolphinDevHost.HardwareType == SmartClassFiber.DolphinHardwareType.SCB1 &&
				ornaDevice.DeviceFirmwareVersion != null && ornaDevice.DeviceFirmwareVersion < new Version(1, 6, 1059, 2221))
			{
				//Send ".CAL ? MINFOCUS 0" and ".CAL ? NOMINALFOCUS 0" for all 10 positions
				for (int i = 0; i < 10; i++)
				{
					ornaDevice.DevHost.SendCommand(string.Format("CAL {0} MINFOCUS 0", i));
					ornaDevice.DevHost.SendCommand(string.Format("CAL {0} NOMINALFOCUS 0", i));
				}
			}
		}

		//This fixes the firmware version reporting after firmware upgrade.  
		void threadMarshaller_Idle()
		{
			if (_threadMarshaller != null)
			{
				// Unsubscribing first makes the handler run once per subscription.
				_threadMarshaller.Idle -= threadMarshaller_Idle;
			}
			if (!_hasReset)
			{
				_hasReset = true;
				Logger.Debug("Resetting Device...");
				// An OrcaDevice is reset through its device host; any other implementation goes
				// through the manager.
				OrcaDevice ornaDevice = _device as OrcaDevice;
				if (ornaDevice != null)
					ornaDevice.DevHost.Reset();
				else
					_deviceMgr.ResetDevice(_device);
				_appStatus.IsBusy = false;
			}
		}

		public override void CancelUpdate()
		{
		}
	}
}
