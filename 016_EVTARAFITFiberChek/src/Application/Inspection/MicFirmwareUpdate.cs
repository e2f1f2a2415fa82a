/*
 * Upgrades a microscope's firmware on a thread-pool thread. The constructor takes the current and
 * newest versions from the microscope. An update marks the application busy and raises
 * Status_Started. On SCF microscopes where Supports1Dot7Focus is false, it clears the focus
 * calibration values. It then upgrades, records an analytics event and raises Status_Finished. On
 * success it closes the parent window, keeps the busy flag set and, once the marshaller reports
 * idle, resets an SCF microscope.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class MicFirmwareUpdate : CommonFirmwareUpdateModel
    {
        public const String Status_Started = "Status_Started";
        public const String Status_Finished = "Status_Finished";
        private MicroscopeBase _microscope;
        private WPFThreadMarshaller _threadMarshaller; 

        public MicFirmwareUpdate(MicroscopeBase device, IEventScope eventScope, IMessageBoxService msgBoxSvc, IApplicationStatus appStatus, ILoggerFactory loggerFactory) :
            base(eventScope, msgBoxSvc, appStatus, loggerFactory, device.ConnectionType)
        {
            _microscope = device;
            // Set before the current version, because setting the current version triggers the
            // availability check, which reads LatestAvailableVersion.
            LatestAvailableVersion = _microscope.NewFirmware;

            _curFirmwareVerProp.Value = _microscope.CurrentFirmware;

            // get the instance of the marshaller
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller() as WPFThreadMarshaller;
        }

        protected override void UpdateFirmwareImpl()
        {
            // Runs off the calling thread, so the command returns at once. An exception is
            // rethrown on the marshaller's thread inside a ThreadException, so it surfaces there
            // instead of on the pool thread.
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    UpdateFirmwareBackground();
                }
                catch (Exception e)
                {
                    _threadMarshaller.InvokeAsync((Action)(() =>
                    {
                        throw new ThreadException(e);
                    }));
                }
            });
        }

        private void UpdateFirmwareBackground()
        {
            Logger.Debug("Update firmware started");
            _appStatus.IsBusy = true;
            RaiseStatusUpdate(Status_Started);
            // Starts as Aborted, so a false result or an exception leaves that value. Only a true
            // upgrade result sets Complete.
            UpdateResult = FirmwareResult.Aborted;
            try
            {
                ResetFocusLimits();
                var result = _microscope.UpgradeFirmware();
                if (result)
                {
                    UpdateResult = FirmwareResult.Complete;
                }
                Logger.Debug("Update Firmware result: {0}",UpdateResult);

                // The analytics payload falls back to "NA" for v0 when the device's version is
                // unknown.
                var data = new Dictionary<String, String>
                {
                    {"mic", _microscope.FullName},
                    {"v0", DeviceFirmwareVersion != null ? DeviceFirmwareVersion.ToString() : "NA"},
                    {"v1", LatestAvailableVersion.ToString()},
                    {"sno", _microscope.SerialNumber},
                };

                String label;
                // The label is requested with a 500 timeout argument and is added only when
                // GetLabel returns true.
                if (_microscope is SCFMicroscope && ((SCFMicroscope) _microscope).DolphinDevHost.GetLabel(out label, 500))
                {
                    data.Add("lbl", label);
                }

                data.Add("res", result.ToString());
                ActivityMonitor.Instance.TrackEvent("Device Setup", "Microscope Update Firmware", data);
            }
            finally
            {
                // The finally block clears busy and raises Status_Finished even if the upgrade
                // throws. On success, busy is set again so the application stays busy until the
                // device reset.
                _appStatus.IsBusy = false;
                RaiseStatusUpdate(Status_Finished);
                if (UpdateResult.Equals(FirmwareResult.Complete))
                {
                    _appStatus.IsBusy = true;
                    // Closes the parent window through its Close command. The device reset waits
                    // until the marshaller reports idle.
                    Parent.Close.ExecuteNow(false);

                    if (_threadMarshaller != null)
                    {
                        _threadMarshaller.Idle += threadMarshaller_Idle;
                    }
                }
            }
            // Reached only when no exception escaped. It refreshes the version, which re-runs the
            // update-availability evaluation.
            _curFirmwareVerProp.Value = _microscope.CurrentFirmware;
        }

        private void ResetFocusLimits()
        {
            var scopeSCF = _microscope as SCFMicroscope;
            if (scopeSCF==null)
            {
                return;
            }

            if (!scopeSCF.Supports1Dot7Focus)
            {
                // Zeroes MINFOCUS and NOMINALFOCUS for calibration slots 0 through 9.
                for (var i = 0; i < 10; i++)
                {
                    scopeSCF.DolphinDevHost.SendCommand(String.Format("CAL {0} MINFOCUS 0", i));
                    scopeSCF.DolphinDevHost.SendCommand(String.Format("CAL {0} NOMINALFOCUS 0", i));
                }
            }
     }

        /// <summary>
        /// Unsubscribes first, so the reset runs once even if Idle fires repeatedly.
        /// </summary>
        private void threadMarshaller_Idle()
        {
            if (_threadMarshaller != null)
            {
                _threadMarshaller.Idle -= threadMarshaller_Idle;
            }
            Logger.Debug("Resetting Device...");
            if (_microscope is SCFMicroscope)
            {
                ((SCFMicroscope)_microscope).Reset();
            }
        }

        public override void CancelUpdate()
        {
            // no-op
        }
    }
}
