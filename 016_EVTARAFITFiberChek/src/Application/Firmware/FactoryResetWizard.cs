/*
 * Drives a factory reset on top of the firmware-update wizard, reusing its step machine but with
 * its own steps, button text and messages. Start picks the first step from the connection type and
 * from whether the reset package still has to be downloaded. Next then moves NeedsDownload to
 * Download and Info to Update. DoDownload and DoUpdate pass the work to the updater, whose
 * FactoryResetProgress events go to the base progress handler from construction until Close.
 * Without a normal USB connection the flow jumps straight to Update, where DoUpdate shows an error
 * instead of resetting.
 */
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{


    public class FactoryResetWizard : FirmwareUpdateWizard
    {
        /// <summary>
        /// Set by Start when the connection lacks the USBNormal flag; DoUpdate reads it to report
        /// an error instead of calling BeginFactoryReset.
        /// </summary>
        private bool _noUSB;
        #region Constructors

        public FactoryResetWizard(IFirmwareUpdateSetup updater)
            : base(updater, null)
        {
            // Reset progress goes through the same handler as update progress; Close removes this
            // subscription.
            _updater.FactoryResetProgress += updater_UpdateProgress;
        }

        #endregion Constructors




        #region Public methods

        public override void Start()
        {
            // A missing USB connection is checked before a pending download, so no download is
            // offered when the reset could not run anyway.
            if (!_updater.GetConnectionType().HasFlag(ConnectionType.USBNormal))
            {
                _noUSB = true;
                CurrentStep = FirmwareUpdateWizardStep.Update;
            }
            else if (_updater.NeedsDownloadFRPackage)
            {
                CurrentStep = FirmwareUpdateWizardStep.NeedsDownload;
            }
            else
            {
                // The reset package is already present, so the wizard goes straight to the warning
                // step as if a download had just finished.
                OnDownloadSuccess();
            }
        }

        protected override void OnDownloadSuccess()
        {
            CurrentStep = FirmwareUpdateWizardStep.Info;
            NextButtonText = "Reset".Localize();
        }

        public override void Next()
        {
            if (!IsNextButtonEnabled || _closed)
                return;

            // Only these three steps advance here; in any other step Next does nothing.
            switch (_currentStep)
            {
                case FirmwareUpdateWizardStep.NotStarted:
                    Start();
                    break;

                case FirmwareUpdateWizardStep.NeedsDownload:
                    CurrentStep = FirmwareUpdateWizardStep.Download;
                    break;

                case FirmwareUpdateWizardStep.Info:
                    CurrentStep = FirmwareUpdateWizardStep.Update;
                    break;
            }
        }

        #endregion Public methods

        #region Protected methods

        protected override void DoDownload()
        {
            _updater.BeginDownloadFRPackage();
        }

        protected override void DoUpdate()
        {
            if (_noUSB)
            {
                HasUpdateError = true;
                IsOKButtonEnabled = true;
                StatusText = "FactoryResetNoUSBError".Localize();
            }
            else
            {
                _updater.BeginFactoryReset();
            }
        }

        protected override string GetNeedsDownloadText()
        {
            return "FRNeedsDownloadMessage".Localize();
        }

        protected override string GetDownloadingText()
        {
            return "DownloadingFRMessage".Localize();
        }

        protected override string GetInfoText()
        {
            switch (_updater.FirmwareFamily)
            {
                case FirmwareFamily.FTM5:
                    return "FactoryResetWarning_SW".Localize(_updater.FactoryResetVersion);

                case FirmwareFamily.SCF_FTBx_ONT:
                case FirmwareFamily.SCF_FOCIS:
                case FirmwareFamily.SCF_MP60:
                case FirmwareFamily.SCF_EmbeddedFocis:
                    return "FactoryResetWarning_SCF".Localize(_updater.FactoryResetVersion);
                case FirmwareFamily.P5ki:
                    return "FactoryResetWarning_P5ki".Localize(_updater.FactoryResetVersion);

            }

            // Families not listed above get an empty warning text.
            return "";
        }

        protected override string GetUpdatingText()
        {
            switch (_updater.FirmwareFamily)
            {
                case FirmwareFamily.SCF_FTBx_ONT:
                case FirmwareFamily.SCF_FOCIS:
                case FirmwareFamily.SCF_MP60:
                case FirmwareFamily.SCF_EmbeddedFocis:
                case FirmwareFamily.FTM5:
                    return "PerformingReset1".Localize();

                default:
                    return "PerformingReset2".Localize();
            }
        }

        protected override void Close()
        {
            // Unsubscribing before base.Close stops later reset events from reaching this closed
            // wizard.
            _updater.FactoryResetProgress -= updater_UpdateProgress;
            base.Close();
        }

        protected override void OnUpdateStarted(FirmwareUpdateProgressEventArgs e)
        {
            Logger.Debug("Factory reset started. Family: {0}, v0: {1}, v1: {2}", _updater.FirmwareFamily, _updater.DeviceVersion, _updater.FactoryResetVersion);
        }

        protected override void OnUpdateFinished(FirmwareUpdateProgressEventArgs e)
        {
            Logger.Debug("Factory reset finished. Result: {0}", e.Result);
        }

        #endregion Protected methods
    }
}
