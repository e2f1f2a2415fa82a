/*
 * Runs a factory reset through the updater base class, driving a FactoryResetWizard built on the
 * device's firmware update setup. Start checks the preconditions and reports a failed completion
 * with a reason instead of throwing. The overrides record analytics under the ISystemResetter name
 * and then defer to the base behaviour.
 */
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Automation.Firmware
{
    class SystemResetterImpl : FirmwareUpdaterImpl, ISystemResetter
    {
        public SystemResetterImpl(FirmwareUpdateSetupBase updateSetup, IMessageBoxService msgBoxSvc, IThreadMarshaller threadMarshaller)
        {
            _updateSetup = updateSetup;
            _threadMarshaller = threadMarshaller;
            // The base-class fields are filled directly here, and the completion event starts
            // unsignaled.
            _completedWait = new ManualResetEvent(false);
            InitFromWizard(new FactoryResetWizard(updateSetup));
        }

        public override void Start()
        {
            AutomationUstats.RecordAPICallOverride("ISystemResetter", "Start");

            string cannotSystemResetReason = null;
            if (!_updateSetup.GetConnectionType().HasFlag(ConnectionType.USB))
            {
                cannotSystemResetReason =
                    "System reset must be performed via USB. Connect the device to your PC with a USB cable and try again.";
            }
            // This runs after the USB check, so when both conditions hold, the download message is
            // the one reported.
            if (_updateSetup.NeedsDownloadFRPackage)
            {
                cannotSystemResetReason =
                    "Cannot automate system reset because the system reset package needs to be downloaded. Contact technical support for further assistance.";
            }
            if (cannotSystemResetReason != null)
            {
                OnCompleted(false, cannotSystemResetReason);
                return;
            }

            _wizard.Start();
        }

        public override bool WaitForCompletion(int timeoutMS)
        {
            AutomationUstats.RecordAPICallOverride("ISystemResetter", "WaitForCompletion", timeoutMS);
            return base.WaitForCompletion(timeoutMS);
        }

        public override bool Close()
        {
            AutomationUstats.RecordAPICallOverride("ISystemResetter", "Close");
            return base.Close();
        }
    }
}
