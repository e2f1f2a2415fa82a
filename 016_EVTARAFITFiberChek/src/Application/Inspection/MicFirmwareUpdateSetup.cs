/*
 * Runs firmware update and factory reset for an SCF microscope by overriding the hooks of
 * FirmwareUpdateSetupBase. The version hooks and GetCanUpdateFirmware supply what the device has,
 * what the catalog offers and whether an update is allowed. The two background methods run the
 * operation, raise a Started and a Finished progress event, send an analytics event and store the
 * outcome in _result. When the setup closes after a successful outcome, DoFinalClose flags the
 * scope as resetting and resets it. A thread-pool worker then keeps a busy notice up while it
 * waits on the count of available microscopes.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	using System;
	using EVTARA.FIT.FiberChek.Application.Firmware;
	using EVTARA.FIT.FiberChek.Microscopes;
	using EVTARA.FIT.Applications;
	using System.Collections.Specialized;
	using System.Threading;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.Communication;
    using EVTARA.FIT.SmartClassFiber.Firmware;
    using EVTARA.FIT.Devices.Firmware;
    using EVTARA.FIT.FiberChek.Diagnostics;
    using System.Windows.Forms;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.SmartClassFiber;
    using System.Collections.Generic;
    using EVTARA.FIT.Analytics;
    using EVTARA.FIT.DotNetCommons.Threading;
    using EVTARA.FIT.Applications.Events;

	

	
	#region Microscope Firmware Update Setup
	/// <summary>
	/// Scope Firmware Update Setup
	/// </summary>
	public class MicFirmwareUpdateSetup : FirmwareUpdateSetupBase
	{
		SCFMicroscope _microscope;
		IMicroscopeSelector _micSelector;
		/// <summary>
		/// Busy notice posted by ResetDevice and dismissed by SpinUntilMicArrived once its waits
		/// end.
		/// </summary>
		BusyItem _resettingBusyItem;
		/// <summary>
		/// Count of available microscopes taken just before the reset, including this scope; the
		/// spin worker compares _curMicCount against it.
		/// </summary>
		int _targetMicCount;
		/// <summary>
		/// Written by the collection-changed handler and read by the spin worker on a thread-pool
		/// thread; it keeps its default of 0 until the first change event.
		/// </summary>
		int _curMicCount;
		/// <summary>
		/// Captured once at construction, so GetCanUpdateFirmware and GetConnectionType use this
		/// cached value, not a fresh read from the device.
		/// </summary>
		ConnectionType _cxnType;
		/// <summary>
		/// Outcome of the last update or factory reset; DoFinalClose resets the device only when
		/// this is Success.
		/// </summary>
		FirmwareUpdateResult _result;

		public MicFirmwareUpdateSetup(SCFMicroscope device, IMicroscopeSelector micSelector, IFirmwareCatalogManager catalogMgr, IMessageBoxService msgBoxSvc, INotificationService noteSvc, IEventScope eventScope, ILoggerFactory loggerFactory)
			: base(catalogMgr, msgBoxSvc, noteSvc, eventScope, loggerFactory)
		{
            _microscope = device;
            _micSelector = micSelector;
            _cxnType = _microscope.ConnectionType;
            Initialize();

            // check if this device supports factory reset
            var scfPackageInfo = _factoryResetPackageInfo as IP5000iFactoryResetPackageInfo;
            // Factory reset is supported only when the reset package is the IP5000i kind, has a
            // version for this model and firmware, and the device is at least that version. For
            // example, device 2.3 with reset version 2.1 gives true, and device 2.0 gives false.
            if (scfPackageInfo != null)
            {
                FactoryResetVersion = scfPackageInfo.GetVersion(_microscope.Model, _microscope.CurrentFirmware);
                if (FactoryResetVersion != null)
                {
                    // this device supports factory reset...see if we can do it
                    SupportsFactoryReset = (DeviceVersion >= FactoryResetVersion);
                }
            }
		}

        protected override Version GetDeviceVersion()
        {
            return _microscope.CurrentFirmware;
        }

        protected override Version GetAvailableVersion()
        {
            // Returns null when the package info is not the IP5000i kind; otherwise returns the
            // version it offers for this model and current firmware.
            var scfPackageInfo = FirmwarePackageInfo as IP5000iFirmwarePackageInfo;
            if (scfPackageInfo == null)
                return null;
            return scfPackageInfo.GetVersion(_microscope.Model, _microscope.CurrentFirmware);
        }

        protected override bool GetCanUpdateFirmware()
        {
            bool retValue = false;
            // Both versions must be known and the link must include the Usb flag; HasFlag also
            // accepts combined connection types. Equal versions pass, so the same firmware can be
            // reinstalled. For example, device 1.4 with available 1.5 is allowed, and device 1.6
            // with available 1.5 is not.
            if (DeviceVersion != null && AvailableVersion != null)
            {
                if (_cxnType.HasFlag(ConnectionType.Usb))
                    retValue = (DeviceVersion <= AvailableVersion);
            }

            // special case: if the user is holding down the Shift key when the machine is an internal machine, allow update or downgrade at any time
            if (FCProAppInfo.IsInternalMachine && Control.ModifierKeys == Keys.Shift)
                retValue = true;

            return retValue;
        }

        protected override FirmwareFamily GetFirmwareFamily()
        {
            return FirmwareFamily.IP5000i;
        }

		protected override void UpdateFirmwareBackground()
		{
            Logger.Debug("Update firmware started");
            RaiseUpdateProgressEvent(FirmwareUpdateState.Started, null, FirmwareUpdateResult.Unknown);

			// Starts as NoFirmware, so a missing package, a false return from UpdateFirmware, or
			// an exception all end up reported as Error.
			FirmwareResult result = FirmwareResult.NoFirmware;
			try
			{
                // Runs before the package lookup and flashing; an exception here skips the update
                // and is reported as Error.
                ResetFocusLimits();
                // find the device firmware, if there is any
				IP5000iFirmwarePackage fwPkg = _catalogMgr.MasterCatalog.GetPackage(FirmwareFamily.IP5000i) as IP5000iFirmwarePackage;
				if (fwPkg != null)
				{
					// attempt to update the firmware
					if (_microscope.UpdateFirmware(fwPkg) == true)
						result = FirmwareResult.Success;
				}
                Logger.Debug("Update Firmware result: {0}", result);
			}
			catch (Exception exc)
			{
                Logger.Error("Exception updating firmware.", exc);
			}
			finally
			{
                // Runs even after an exception, so listeners always receive a Finished event; only
                // Success maps to Success, and every other result maps to Error.
                _result = FirmwareUpdateResult.Error;
                if (result == FirmwareResult.Success)
                    _result = FirmwareUpdateResult.Success;

                RaiseUpdateProgressEvent(FirmwareUpdateState.Finished, 1.0, _result);

                try
                {
                    // Analytics record family, model, label, old and offered versions ("NA" when
                    // null), and both the mapped and raw results.
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("fam", FirmwareFamily.ToString());
                    props.Add("mod", _microscope.Model);
                    props.Add("sno", _microscope.Label);
                    props.Add("v0", MiscUtils.TryToString(DeviceVersion, "NA"));
                    props.Add("v1", MiscUtils.TryToString(AvailableVersion, "NA"));
                    props.Add("res0", _result.ToString());
                    props.Add("res1", result.ToString());
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "Firmware Update", props);
                }
                catch { } // don't care, just don't take down the app
			}
            // refresh our cached device version
            DeviceVersion = _microscope.CurrentFirmware;
		}

        void ResetFocusLimits()
        {
            // Scopes that support 1.7 focus are left untouched; others have their MINFOCUS and
            // NOMINALFOCUS calibration entries 0 through 9 zeroed by raw commands.
            if (_microscope.Supports1Dot7Focus == true)
                return;

            for (int i = 0; i < 10; i++)
            {
                _microscope.SendCommand(string.Format("CAL {0} MINFOCUS 0", i));
                _microscope.SendCommand(string.Format("CAL {0} NOMINALFOCUS 0", i));
            }
        }

        void ResetDevice()
        {
            // The count is taken and the handler is attached before the reset, so changes caused
            // by the reset are seen. The busy item is posted before the worker is queued because
            // the worker dismisses it.
            _targetMicCount = _micSelector.AvailableMicroscopes.Count;
            ((INotifyCollectionChanged)_micSelector.AvailableMicroscopes).CollectionChanged += availableMics_CollectionChanged;
            _resettingBusyItem = _noteSvc.PostBusyItem("MicFirmwareUpdate.ResetAfterUpdate");
            ThreadPool.QueueUserWorkItem(SpinUntilMicArrived, null);
            Logger.Debug("Resetting Device...");
            _microscope.Reset();
        }

        void availableMics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Records the new size of the list that raised the change.
            _curMicCount = (sender as System.Collections.IList).Count;
        }

        void SpinUntilMicArrived(object unused)
        {
            // The first wait ends as soon as _curMicCount is below the target, or after 5 s. Only
            // if it succeeds does the second wait run, for up to 10 s until the count is back at
            // the target. For example, with target 2, counts of 1 then 2 end both waits early. The
            // busy item is dismissed and the handler detached either way.
            if (SpinWait.SpinUntil(() => _curMicCount < _targetMicCount, 5 * 1000))
                SpinWait.SpinUntil(() => _curMicCount >= _targetMicCount, 10 * 1000); // max of 10s
            _resettingBusyItem.Dismiss();
            ((INotifyCollectionChanged)_micSelector.AvailableMicroscopes).CollectionChanged -= availableMics_CollectionChanged;
        }

        #region ISetupAction interface
        public override ConnectionType GetConnectionType()
        {
            return _cxnType;
        }

        protected override void FactoryResetBackground()
        {
            Logger.Debug("Factory reset started");
            RaiseFactoryResetProgressEvent(FirmwareUpdateState.Started, null, FirmwareUpdateResult.Unknown, null);

            // Starts as NoFirmware with _result Unknown, so an exception before FactoryReset
            // returns is reported as Error.
            FactoryResetResult result = FactoryResetResult.NoFirmware;
            _result = FirmwareUpdateResult.Unknown;
            try
            {
                // find the device firmware, if there is any
                IP5000iFactoryResetPackage fwPkg = _catalogMgr.MasterCatalog.GetPackage(_factoryResetPackageInfo) as IP5000iFactoryResetPackage;
                result = _microscope.DolphinDevHost.FactoryReset(fwPkg);
                Logger.Debug("Factory reset result: {0}", result);
            }
            catch (Exception exc)
            {
                Logger.Error("Exception doing factory reset.", exc);
            }
            finally
            {
                string resultMsg = null;
                // Only Success and NoFirmware are mapped. Any other result leaves _result Unknown
                // and resultMsg null, so DoFinalClose will not reset the device.
                switch (result)
                {
                    case FactoryResetResult.Success:
                        _result = FirmwareUpdateResult.Success;
                        resultMsg = result.Localize();
                        break;

                    case FactoryResetResult.NoFirmware:
                        _result = FirmwareUpdateResult.Error;
                        resultMsg = "FactoryResetResult.Error3".Localize();
                        break;
                }

                RaiseFactoryResetProgressEvent(FirmwareUpdateState.Finished, 1.0, _result, resultMsg);

                try
                {
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("fam", FirmwareFamily.ToString());
                    props.Add("mod", _microscope.Model);
                    props.Add("sno", _microscope.Label);
                    props.Add("v0", MiscUtils.TryToString(DeviceVersion, "NA"));
                    // Unlike the update event, v1 here is the factory reset version rather than
                    // the available firmware version.
                    props.Add("v1", MiscUtils.TryToString(FactoryResetVersion, "NA"));
                    props.Add("res0", _result.ToString());
                    props.Add("res1", result.ToString());
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "Factory Reset", props);
                }
                catch { } // don't care, just don't take down the app
            }
            // refresh our cached device version
            DeviceVersion = _microscope.CurrentFirmware;
        }

        public override void DoFinalClose(bool changesCommitted)
        {
            // The device is reset only after a successful update or factory reset; the base close
            // runs in every case, after the reset has been started.
            if (_result == FirmwareUpdateResult.Success)
            {
                _microscope.IsResetting = true;
                ResetDevice();
            }
            base.DoFinalClose(changesCommitted);
        }
        #endregion // ISetupAction interface
    }
    #endregion // Microscope Firmware Update Setup
}
