/*
 * Wraps firmware updating for an optical power meter in the shared firmware update model. The
 * constructor reads the device's current and latest firmware versions and subscribes to the
 * updater's started, boot-complete and finished notifications, which DoDispose removes again.
 * UpdateFirmwareImpl refuses PowerChek devices connected over Bluetooth. Otherwise it runs the
 * device update while the application is busy, reports the outcome to analytics and re-reads the
 * device version. Progress reaches listeners as three status strings passed to RaiseStatusUpdate,
 * and CancelUpdate signals the wait handle handed over when the update started.
 */
using System;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.USBPowerMeter;
using System.Threading;
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class OPMFirmwareUpdate : CommonFirmwareUpdateModel
    {
        /// <summary>
        /// Status keys passed to RaiseStatusUpdate and written to the debug log, one per updater
        /// notification.
        /// </summary>
        public const string Status_Started = "Status_Started";
        public const string Status_BootComplete = "Status_BootComplete";
        public const string Status_Finished = "Status_Finished";

        private IOPMDevice _device;
        /// <summary>
        /// Holds the handle received from the updater's started notification and stays null until
        /// an update has started, so cancelling before then only sets the updater's flag.
        /// </summary>
        private ManualResetEvent _cancelEvent = null;

        #region Constructors

        public OPMFirmwareUpdate(IOPMDevice device, IEventScope eventScope, IMessageBoxService msgBoxSvc, IApplicationStatus appStatus, ILoggerFactory loggerFactory) :
            base(eventScope, msgBoxSvc, appStatus, loggerFactory, ConnectionType.USB)
        {
            _device = device;
            LatestAvailableVersion = _device.LatestFirmwareVersion;
            _curFirmwareVerProp.Value = _device.CurrentFirmwareVersion;
            OPMFirmwareUpdater.FirmwareUpdateStarted += OnFirmwareUpdateStarted;
            OPMFirmwareUpdater.FirmwareBootComplete += OnFirmwareBootComplete;
            OPMFirmwareUpdater.FirmwareUpdateComplete += OnFirmwareUpdateComplete;
        }

        #endregion Constructors

        /// <summary>
        /// When both versions are known, updating is allowed if the device is not newer than the
        /// latest, or if the latest is exactly 1.14 whatever the device version. With no latest
        /// version it is never allowed. With a known latest version but an unknown device version
        /// it is allowed.
        /// </summary>
        protected override bool CanUpdateFirmware()
        {
            if (DeviceFirmwareVersion != null && LatestAvailableVersion != null)
                return DeviceFirmwareVersion <= LatestAvailableVersion || LatestAvailableVersion == new Version("1.14");
            else if (LatestAvailableVersion == null)
                return false;
            return true;
        }

        private void OnFirmwareUpdateStarted(ManualResetEvent e)
        {
            Logger.Debug(Status_Started);
            _cancelEvent = e;
            RaiseStatusUpdate(Status_Started);
        }

        private void OnFirmwareBootComplete()
        {
            Logger.Debug(Status_BootComplete);
            RaiseStatusUpdate(Status_BootComplete);
        }

        private void OnFirmwareUpdateComplete(OPMFirmwareResult e)
        {
            Logger.Debug(Status_Finished);
            UpdateResult = e;
            RaiseStatusUpdate(Status_Finished);
        }

        #region Command Handlers

        protected override void UpdateFirmwareImpl()
        {
            // Only PowerChek devices in Bluetooth mode are refused, with an error box; every other
            // device goes on to the update.
            if (_device is IPowerChekDevice && ((IPowerChekDevice) _device).ConnectionMode == ConnectionType.Bluetooth)
            {
                _msgBoxSvc.Show("CannotUpdateFirmwareOverBT".Localize(), MessageBoxResponse.OK,
                    MessageBoxType.Error);
                return;
            }

            try
            {
                _appStatus.IsBusy = true;

                // Stays Unknown unless the delegate below assigns the device's result to it.
                OPMFirmwareResult result = OPMFirmwareResult.Unknown;
                PseudoWaitHandle.RunAndWait(delegate()
                    {
                        result = _device.UpdateFirmware();
                    });
                Logger.Debug(result.ToString());

                #region ActivityMonitor
                // Analytics errors are caught and logged as warnings, so a tracking failure does
                // not escape after the update has already run.
                try
                {
                    var propMap = new Dictionary<string, string>();
                    propMap.Add("opm", _device.DisplayName);
                    propMap.Add("v0", (DeviceFirmwareVersion != null) ? DeviceFirmwareVersion.ToString() : "NA");
                    propMap.Add("v1", LatestAvailableVersion.ToString());
                    propMap.Add("sno", _device.SerialNumberString);
                    if(_device is IPowerChekDevice)
                        propMap.Add("lbl", ((IPowerChekDevice)_device).Label);
                    propMap.Add("res", result.ToString());
                    EVTARA.FIT.Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "OPM Update Firmware",
                        propMap, false);
                }
                catch (Exception e)
                {
                    Logger.Warn("ActivityMonitor exception", e);
                }
                #endregion ActivityMonitor
            }
            finally
            {
                // Runs even when the update throws, so the busy flag is cleared and the shown
                // current version reflects whatever the device now reports.
                _appStatus.IsBusy = false;
                _curFirmwareVerProp.Value = _device.CurrentFirmwareVersion;
            }
        }

        public override void CancelUpdate()
        {
            // Sets the updater's cancel flag, then wakes whatever waits on the handle from the
            // started notification.
            OPMFirmwareUpdater.CancelUpdate = true;
            if (_cancelEvent != null)
            {
                _cancelEvent.Set();
            }
        }
        #endregion Command Handlers

        /// <summary>
        /// Unsubscribes the three handlers added in the constructor, so the updater no longer calls
        /// into a disposed model.
        /// </summary>
        protected override void DoDispose()
        {
            OPMFirmwareUpdater.FirmwareUpdateStarted -= OnFirmwareUpdateStarted;
            OPMFirmwareUpdater.FirmwareBootComplete -= OnFirmwareBootComplete;
            OPMFirmwareUpdater.FirmwareUpdateComplete -= OnFirmwareUpdateComplete;
        }

    }
}
