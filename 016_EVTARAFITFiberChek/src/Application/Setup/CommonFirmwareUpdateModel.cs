/*
 * Base class for firmware update setup groups. It holds the device and latest firmware versions,
 * decides whether an update is allowed, and exposes an UpdateFirmware command that calls the
 * subclass's UpdateFirmwareImpl. Two evaluators link these: a change to DeviceFirmwareVersion
 * re-runs CanUpdateFirmware into IsUpdateAvailable, and a change to IsUpdateAvailable refreshes
 * whether the command can execute. Subclasses report progress through RaiseStatusUpdate, and the
 * UpdateStatus event also receives "Closed" on final close.
 */
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public abstract class CommonFirmwareUpdateModel : SetupGroup
    {
        protected ObservableProperty<Version> _curFirmwareVerProp;
        protected ObservableProperty<bool>  _updateAvailableProp;
        protected ConnectionType _communicationType;
        protected CATActionCommand _updateFirmwareCmd;
        protected IMessageBoxService _msgBoxSvc;
        protected IApplicationStatus _appStatus;

        private PropertyEvaluator<bool> _canUpdateFirmwarePropEval;

        protected CommonFirmwareUpdateModel(
            IEventScope eventScope,
            IMessageBoxService msgBoxSvc,
            IApplicationStatus appStatus,
            ILoggerFactory loggerFactory,
            ConnectionType communicationType
            ) : base("Firmware", 
                    eventScope, 
                    loggerFactory,
                    EventIDs.Window.DeviceSetupPreviewClosed.FullName(),
                    EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _curFirmwareVerProp = new ObservableProperty<Version>(this, MemberHelper.GetMemberName(() => DeviceFirmwareVersion), NotifyPropertyChanged);
            _updateAvailableProp = new ObservableProperty<bool>(this, MemberHelper.GetMemberName(() => IsUpdateAvailable), NotifyPropertyChanged);
            _updateFirmwareCmd = new CATActionCommand(this, MemberHelper.GetMemberName(() => UpdateFirmware), UpdateFirmwareImpl, loggerFactory.CreateLogger("FirmwareUpdate.Command"));
            _communicationType = communicationType;

            // Stores CanUpdateFirmware's result in _updateAvailableProp. Only
            // DeviceFirmwareVersion changes trigger it, so subclasses set LatestAvailableVersion
            // before they set the current version.
            _canUpdateFirmwarePropEval = new PropertyEvaluator<bool>(_updateAvailableProp, MemberHelper.GetMemberName(() => _updateAvailableProp.Value))
                {
                    EvaluateFunction = CanUpdateFirmware
                };
            _canUpdateFirmwarePropEval.AddPropertyTrigger(this, MemberHelper.GetMemberName(() => DeviceFirmwareVersion));

            var propEval = new PropertyEvaluator<bool>() {EvaluateFunction = () => IsUpdateAvailable};
            propEval.AddPropertyTrigger(this, MemberHelper.GetMemberName(() => IsUpdateAvailable));
            // Ties the command's can-execute state to IsUpdateAvailable, so the command is
            // disabled whenever no update is available.
            _updateFirmwareCmd.ConfigureCanExecuteStrategy(propEval);
            _msgBoxSvc = msgBoxSvc;
            _appStatus = appStatus;
        }

        /// <summary>
        /// A USB connection is always required. With both versions known, the update is allowed
        /// when the device version is at or below the latest: 2.1 against 2.3 passes, 2.3 against
        /// 2.3 passes, and 2.4 against 2.3 fails unless IsIxvoVik is set. When the device version
        /// is null, a known latest version is enough.
        /// </summary>
        protected virtual Boolean CanUpdateFirmware()
        {
            if (DeviceFirmwareVersion != null && LatestAvailableVersion != null && _communicationType.HasFlag(ConnectionType.USB))
            {
                return (FCProEnvironment.IsIxvoVik || (DeviceFirmwareVersion <= LatestAvailableVersion));
            }
            return LatestAvailableVersion != null && _communicationType.HasFlag(ConnectionType.USB);
        }

        public Version DeviceFirmwareVersion
        {
            get { return _curFirmwareVerProp.Value; }
        }

        public Version LatestAvailableVersion { get; protected set; }

        public ConnectionType ConnectionType
        {
            get { return _communicationType; }
        }

        public bool IsUpdateAvailable
        {
            get { return _updateAvailableProp.Value; }
        }

        public override void CommitChanges() // do nothing
        {
        }

        public ICATCommand UpdateFirmware
        {
            get { return _updateFirmwareCmd; }
        }

        /// <summary>
        /// The result of the update.
        /// </summary>
        public object UpdateResult { get; protected set; }

        /// <summary>
        /// Called when the UpdateFirmware command executes. Implementations may return before the
        /// update finishes and report progress through RaiseStatusUpdate.
        /// </summary>
        protected abstract void UpdateFirmwareImpl();

        public event Action<String> UpdateStatus;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void RaiseStatusUpdate(String value)
        {
            if (UpdateStatus != null)
                UpdateStatus(value);
        }

        public abstract void CancelUpdate();

        /// <summary>
        /// The base close runs first, then subscribers receive "Closed", after any Started or
        /// Finished statuses.
        /// </summary>
        public override void DoFinalClose(bool changesCommitted)
        {
            base.DoFinalClose(changesCommitted);

            if (UpdateStatus != null)
                UpdateStatus("Closed");
        }
    }
}
