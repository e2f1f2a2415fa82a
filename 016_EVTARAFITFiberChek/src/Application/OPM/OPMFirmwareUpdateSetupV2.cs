/*
 * Wraps a V2 OPM firmware updater in the shared firmware-setup flow. The constructor reads the
 * device's current and latest firmware versions and works out whether an update is offered. The
 * background update runs the updater synchronously and turns its progress callbacks and final
 * result code into progress events and user-facing messages, then sends the outcome to analytics.
 * The mapped result is kept so that closing the setup reboots the device only after a successful
 * update.
 */
using EVTARA.FIT.Analytics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class OPMFirmwareUpdateSetupV2 : FirmwareUpdateSetupBase
    {
        private IOPMDevice _device;
        private V2OpmFirmwareUpdater _updater;
        private V2OpmFwUpdateResult _updateResult;
        /// <summary>
        /// Mapped outcome of the last update run; DoFinalClose reboots the device only when this is
        /// Success.
        /// </summary>
        private FirmwareUpdateResult _result;
        /// <summary>
        /// Last whole percent reported. -1 means none yet, so the next numeric progress always
        /// passes the repeat check in OnUpdateProgress.
        /// </summary>
        private int _prevProgPercent = -1;
        
        public OPMFirmwareUpdateSetupV2(IOPMDevice device, IFirmwareCatalogManager catalogMgr, IMessageBoxService msgBoxSvc,
            INotificationService noteSvc, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(catalogMgr, msgBoxSvc, noteSvc, eventScope, loggerFactory)
        {
            _device = device;
            // The direct cast requires the device to be a concrete OPMDevice, otherwise the
            // constructor throws InvalidCastException; the updater reaches the device through its
            // DevHost.
            _updater = new V2OpmFirmwareUpdater(((OPMDevice)_device).DevHost);
            
            // Order matters: GetCanUpdateFirmware reads DeviceVersion and AvailableVersion, so
            // both must be assigned before it runs.
            DeviceVersion = GetDeviceVersion();
            AvailableVersion = GetAvailableVersion();
            CanUpdateFirmware = GetCanUpdateFirmware();
        }

        public int HardwareVersion
        {
            get { return _device.HardwareVersion; }
        }

        protected override Version GetDeviceVersion()
        {
            return _device.CurrentFirmwareVersion;
        }

        protected override Version GetAvailableVersion()
        {
            return _device.LatestFirmwareVersion;
        }

        protected override bool GetCanUpdateFirmware()
        {
            var canUpdate = false;

            // A missing version on either side disables the update.
            if (DeviceVersion != null && AvailableVersion != null)
            {
                // Equal versions still allow an update, so the same firmware can be written again:
                // device 1.2 with 1.2 available gives true, device 1.3 with 1.2 available gives
                // false.
                canUpdate = DeviceVersion <= AvailableVersion;
            }

            return canUpdate;
        }

        protected override FirmwareFamily GetFirmwareFamily()
        {
            return FirmwareFamily.FiberChek;
        }
        
        #region Firmware Update

        /// <summary>
        /// Callback handed to the updater, called during UpdateFirmwareBackground. Numeric progress
        /// is truncated to whole percent and repeats are dropped: 0.501 and then 0.509 both give
        /// 50, so only the first raises an event. A null progress always raises an event and resets
        /// the tracker.
        /// </summary>
        private void OnUpdateProgress(double? progress, V2OpmFwUpdateState state)
        {
            if (progress != null)
            {
                int progPercent = (int)(progress * 100);
                if (progPercent == _prevProgPercent)
                    return;
                _prevProgPercent = progPercent;
            }
            else
            {
                _prevProgPercent = -1;
            }
            
            string statusMessage = null;
            // States with no case here raise the event with a null status message.
            switch (state)
            {
                case V2OpmFwUpdateState.RebootToDFU0:
                case V2OpmFwUpdateState.RebootToDFU1:
                    statusMessage = "Rebooting into firmware update mode...";
                    break;

                case V2OpmFwUpdateState.EraseFlash:
                    statusMessage = "Erasing flash...";
                    break;

                case V2OpmFwUpdateState.WriteFlash:
                    statusMessage = "Writing flash...";
                    break;
            }

            RaiseUpdateProgressEvent(FirmwareUpdateState.Running, progress, FirmwareUpdateResult.Unknown, statusMessage);
        }

        /// <summary>
        /// Runs the whole update synchronously. It raises Started, then Running events from the
        /// callback, then exactly one Finished event whatever the outcome.
        /// </summary>
        protected override void UpdateFirmwareBackground()
        {
            Logger.Debug("Update firmware started");
            RaiseUpdateProgressEvent(FirmwareUpdateState.Started, null, FirmwareUpdateResult.Unknown);
            
            try
            {
                _updateResult = _updater.UpdateFirmware(OnUpdateProgress);
                Logger.Debug("Update Firmware result: {0}", _updateResult);
            }
            catch (Exception ex)
            {
                // The exception is turned into a result code so it reaches the default branch
                // below and reports an unknown error instead of escaping.
                _updateResult = V2OpmFwUpdateResult.ExceptionError;
                Logger.Error("Exception updating firmware.", ex);
            }

            // Error is the starting value, so any code not matched below stays a failure.
            _result = FirmwareUpdateResult.Error;
            string msg = null;
            switch (_updateResult)
            {
                case V2OpmFwUpdateResult.ResetToDFU0Failed:
                case V2OpmFwUpdateResult.ResetToDFU1Failed:
                    _result = FirmwareUpdateResult.Error;
                    msg = "Failed to reboot into firmware update mode.";
                    break;

                case V2OpmFwUpdateResult.EraseFlashFailed:
                    _result = FirmwareUpdateResult.Error;
                    msg = "Failed to erase flash";
                    break;

                case V2OpmFwUpdateResult.WriteFlashFailed:
                    _result = FirmwareUpdateResult.Error;
                    msg = "Failed to write flash";
                    break;

                case V2OpmFwUpdateResult.VerifyFlashFailed:
                    _result = FirmwareUpdateResult.Error;
                    msg = "Failed to verify flash";
                    break;

                case V2OpmFwUpdateResult.Success:
                    _result = FirmwareUpdateResult.Success;
                    break;

                default:
                    _result = FirmwareUpdateResult.Error;
                    msg = "An unknown error occurred";
                    break;
            }

            // Finished always reports progress 1.0, even when the update failed.
            RaiseUpdateProgressEvent(FirmwareUpdateState.Finished, 1.0, _result, msg);
            
            // track
            try
            {
                // The empty catch swallows analytics failures so they cannot affect a finished
                // update. Underscores in the device type become hyphens, and "NA" is the fallback
                // passed for the versions.
                var dict = new Dictionary<string, string>();
                dict.Add("fam", "OPM_V2");
                dict.Add("mod", _device.DeviceType.ToString().Replace('_','-'));
                dict.Add("sno", _device.SerialNumberString);
                dict.Add("v0", MiscUtils.TryToString(DeviceVersion, "NA"));
                dict.Add("v1", MiscUtils.TryToString(AvailableVersion, "NA"));
                dict.Add("res0", _result.ToString());
                dict.Add("res1", _updateResult.ToString());
                ActivityMonitor.Instance.TrackEvent("Device Setup", "Firmware Update", dict);
            }
            catch { }
        }

        #endregion
        
        protected override void DoDispose()
        {
            // Releases the updater created in the constructor.
            _updater.Dispose();
        }

        public override ConnectionType GetConnectionType()
        {
            return ConnectionType.USB;
        }

        protected override void FactoryResetBackground()
        {
        }

        /// <summary>
        /// The final reboot is issued before the base close runs, and only after a successful
        /// update.
        /// </summary>
        public override void DoFinalClose(bool changesCommitted)
        {
            if (_result == FirmwareUpdateResult.Success)
            {
                _updater.FinalReboot();
            }
            base.DoFinalClose(changesCommitted);
        }
    }
}
