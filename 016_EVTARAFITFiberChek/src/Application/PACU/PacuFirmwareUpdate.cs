/*
 * Updates a PACU device with the firmware image bundled in SmartClassFiber.FirmwareResources,
 * offered whatever the current version. UpdateFirmwareImpl queues UpdateFirmwareBackground on the
 * thread pool. That method writes the image and reports the result to analytics. On success it
 * closes the parent window and resets the device on the next UI idle.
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

namespace EVTARA.FIT.FiberChek.Application.PACU
{
    public class PacuFirmwareUpdate : CommonFirmwareUpdateModel
    {
        public const string Status_Started = "Status_Started";
        public const string Status_Finished = "Status_Finished";

        private IPacuDevice _device;
        private WPFThreadMarshaller _threadMarshaller;
        private bool _hasReset;

        public PacuFirmwareUpdate(IPacuDevice device, IEventScope eventScope, IMessageBoxService msgBoxSvc,
            IApplicationStatus appStatus, ILoggerFactory loggerFactory)
            : base(eventScope, msgBoxSvc, appStatus, loggerFactory, device.ConnectionType)
        {
            _device = device;
            // The bundled image's version is the target, so LatestAvailableVersion does not depend
            // on the device.
            LatestAvailableVersion = SmartClassFiber.FirmwareResources.Pacu.Version;
            _curFirmwareVerProp.Value = _device.CurrentFirmwareVersion;
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller() as WPFThreadMarshaller;
        }

        protected override bool CanUpdateFirmware()
        {
            // Always allowed, including reflashing the same version.
            return true;
        }

        protected override void UpdateFirmwareImpl()
        {
            // Exceptions from the background run are rethrown on the UI thread inside
            // ThreadException.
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
            // Preset so a throwing UpdateFirmware leaves a non-Success result and the finally
            // block skips close and reset.
            UpdateResult = SmartClassFiber.FirmwareResult.NotUpdated;
            try
            {

                UpdateResult = _device.UpdateFirmware(SmartClassFiber.FirmwareResources.Pacu.Data);
                Logger.Debug("Update Firmware result: {0}", UpdateResult);
				var props = new Dictionary<string, string>();
				props.Add("name", _device.DisplayName);
				// The version logged as v0 is still the pre-update one.
				props.Add("v0", DeviceFirmwareVersion != null? DeviceFirmwareVersion.ToString(): "NA");
				props.Add("v1", LatestAvailableVersion.ToString());
				props.Add("res", UpdateResult.ToString());
				ActivityMonitor.Instance.TrackEvent("Device Setup", "Pacu Update Firmware", props);
            }
            finally
            {
                // Unlike the ORCA flow, busy is cleared before the close and not set again, so the
                // idle-time reset runs without the busy flag.
                _appStatus.IsBusy = false;
                RaiseStatusUpdate(Status_Finished);
                if ((SmartClassFiber.FirmwareResult)UpdateResult == SmartClassFiber.FirmwareResult.Success)
                {
                    Parent.Close.ExecuteNow(false);
                    if (_threadMarshaller != null)
                    {
                        _threadMarshaller.Idle += threadMarshaller_Idle;
                    }
                }
            }
            // Rereads the version reported after the update; skipped when the update throws.
            _curFirmwareVerProp.Value = _device.CurrentFirmwareVersion;
        }

        void threadMarshaller_Idle()
        {
            if (_threadMarshaller != null)
            {
                _threadMarshaller.Idle -= threadMarshaller_Idle;
            }
            if (_hasReset) return; //Avoid doing this more than once...
            _hasReset = true;
            Logger.Debug("Resetting Device...");
            _device.Reset();
        }

        public override void CancelUpdate()
        {
        }
    }
}
