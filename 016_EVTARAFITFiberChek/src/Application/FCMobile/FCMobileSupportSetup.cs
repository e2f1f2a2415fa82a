/*
 * Setup group titled "Licensing" for an SCF microscope, showing the device's serial label and
 * whether FC mobile is enabled, and unlocking it with a code. IsUnlocked starts from the
 * microscope's current state and raises property-change notifications when Unlock changes it.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.FCMobile
{
    public class FCMobileSupportSetup : Applications.Setup.SetupGroup
    {
        private Microscopes.SCFMicroscope _microscope;

        public FCMobileSupportSetup(Microscopes.SCFMicroscope microscope, Applications.Events.IEventScope eventScope, Logging.ILoggerFactory loggerFactory)
            : base((LocalizedString)"Licensing", eventScope, loggerFactory, DotNetCommons.MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), DotNetCommons.MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _microscope = microscope;
            _isUnlockedProp = new ObservableProperty<bool>(this, "IsUnlocked", NotifyPropertyChanged);
            this._isUnlockedProp.Value = this._microscope.IsFCMobileEnabled;

            string label = microscope.Label;
            // A null or blank label is shown as the localised "NA".
            if (DotNetCommons.MiscUtils.IsNullOrWhiteSpace(label))
            {
                label = "NA".Localize();
            }
            this.SerialNoLabel = label;
        }

        private ObservableProperty<bool> _isUnlockedProp;

        public string SerialNoLabel { get; private set; }

        public bool IsUnlocked
        {
            get
            {
                return _isUnlockedProp.Value;
            }
        }

        public void Unlock(string unlockCode)
        {
            // Once unlocked, further calls do nothing. Otherwise the microscope's answer is
            // stored, so a rejected code leaves it locked and can be retried.
            if (!IsUnlocked)
            {
                _isUnlockedProp.Value = this._microscope.EnableFCMobile(unlockCode);
            }
        }

        /// <summary>
        /// Nothing to commit, because Unlock applies the change to the microscope at once.
        /// </summary>
        public override void CommitChanges()
        {
        }
    }
}
