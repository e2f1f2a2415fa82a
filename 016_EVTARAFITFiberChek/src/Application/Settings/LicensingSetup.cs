/*
 * Licensing page of SCF microscope setup: reads the video, pass/fail and FCMobile license states
 * on Load, and unlocks each with a code. Device type and family decide the flags; Sturgeon
 * devices, including the P5000iZS, skip the video and FCMobile reads. Each unlock calls the scope
 * only when that license is off, and it tracks an analytics event with the serial label and the
 * outcome. After a successful video unlock, CommitChanges clears and restores the selected
 * microscope through the selector.
 */
namespace EVTARA.FIT.FiberChek.Application.Settings
{
    using System;
    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Setup;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.Devices;
    using EVTARA.FIT.Communication;
    using EVTARA.FIT.FiberChek.Microscopes;
    using EVTARA.FIT.SmartClassFiber;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.Analytics;
    using System.Collections.Generic;
    using EVTARA.FIT.FiberChek.NEW.Settings;
    using EVTARA.FIT.DotNetCommons.Threading;

    public class LicensingSetup : SetupGroup
    {
        private SCFMicroscope _microscope;
        private ObservableProperty<bool> _isVideoEnabledProp;
        private ObservableProperty<bool> _isPassFailEnabledProp;
        private ObservableProperty<bool> _isFCMobileEnabledProp;
        private IFCProAppSettings _appSettings;
        private IMPCSelector _mpcSelector;

        public LicensingSetup(SCFMicroscope microscope, IEventScope eventScope, ILoggerFactory loggerFactory, IFCProAppSettings appSettings, IMPCSelector mpcSelector)
            : base("Licensing", eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _microscope = microscope;
            _appSettings = appSettings;
            _mpcSelector = mpcSelector;

            _isFCMobileEnabledProp = new ObservableProperty<bool>(this, "IsFCMobileEnabled", NotifyPropertyChanged);
            _isVideoEnabledProp = new ObservableProperty<bool>(this, "IsVideoEnabled", NotifyPropertyChanged);
            _isPassFailEnabledProp = new ObservableProperty<bool>(this, "IsPassFailEnabled", NotifyPropertyChanged);

            // The P5000iZS counts as Sturgeon whatever its family reports, and IsTantor and
            // IsSidewinder stay false for it.
            if (_microscope.DeviceType == SCFDeviceType.P5000iZS)
                this.IsSturgeon = true;
            else
            {
                this.IsSturgeon = _microscope.DeviceFamily == SCFDeviceFamily.Sturgeon;
                this.IsTantor = (_microscope.DeviceFamily == SCFDeviceFamily.Tantor);
                this.IsSidewinder = _microscope.DeviceFamily == SCFDeviceFamily.SidewinderFamily;
            }

            this.IsLoaded = false;
        }

        #region Properties
        public override void Load()
        {
            // Loads only once; IsLoading brackets the reads.
            if (this.IsLoaded == true)
                return;
            this.IsLoading = true;

            this._isPassFailEnabledProp.Value = _microscope.IsPassFailEnabled;

            if (this.IsSturgeon == false)
            {
                this._isVideoEnabledProp.Value = _microscope.IsUSBVideoEnabled;
                bool toContinue;
                // The method's return value becomes CanEnableFCMobile, and the out value becomes
                // the enabled state.
                this.CanEnableFCMobile = _microscope.GetFCMobileEnabled(out toContinue);
                this._isFCMobileEnabledProp.Value = toContinue;
            }

            this.SerialNoLabel = _microscope.Label;
            // A blank or whitespace label is replaced by the localized "NA" text.
            if (String.IsNullOrWhiteSpace(this.SerialNoLabel) == true)
                this.SerialNoLabel = "NA".Localize();
            // The private setter raises no notification, so it is raised here.
            NotifyPropertyChanged("SerialNoLabel");

            this.IsLoaded = true;
            this.IsLoading = false;
        }

        public string SerialNoLabel { get; private set; }

        public bool IsVideoEnabled
        {
            get { return _isVideoEnabledProp.Value; }
        }

        public bool IsPassFailEnabled
        {
            get { return _isPassFailEnabledProp.Value; }
        }

        public bool IsFCMobileEnabled
        {
            get { return _isFCMobileEnabledProp.Value; }
        }

        public bool CanEnableFCMobile { get; private set; }

        #endregion // Properties

        #region Public Methods
        public bool UnlockVideo(string unlockCode)
        {
            // If the license is already on, the method returns true at once without calling the
            // scope or tracking an event.
            if (IsVideoEnabled == false)
            {
                _isVideoEnabledProp.Value = _microscope.EnableUSBVideo(unlockCode);
                Dictionary<string, string> evtAttrs = new Dictionary<string, string>();
                evtAttrs.Add("serNo", this.SerialNoLabel);
                evtAttrs.Add("success", this.IsVideoEnabled.ToString());
                ActivityMonitor.Instance.TrackEvent("Device Setup", "P5000i Licensing / Unlock Digital Video", evtAttrs);
                // True only when this unlock succeeded; CommitChanges reads it.
                _enabledVideo = IsVideoEnabled;
            }

            return IsVideoEnabled;
        }        
        
        public bool UnlockPassFail(string unlockCode)
        {
            if (IsPassFailEnabled == false)
            {
                _isPassFailEnabledProp.Value = _microscope.EnablePassFail(unlockCode);
                Dictionary<string, string> evtAttrs = new Dictionary<string, string>();
                evtAttrs.Add("serNo", this.SerialNoLabel);
                evtAttrs.Add("success", this.IsPassFailEnabled.ToString());
                ActivityMonitor.Instance.TrackEvent("Device Setup", "P5000i Licensing / Unlock Pass Fail", evtAttrs);
            }
            // Runs whenever the license is on, including when it was already on before the call.
            if (this.IsPassFailEnabled == true)
            {
                // if notified, remove, so we will not get a notify if we find a stale map for scope without a pf license
                _appSettings.SkipNotifyNoPassFailMap.Remove(_microscope.SerialNumber);
            }
            return IsPassFailEnabled;
        }

        public bool UnlockFCMobile(string unlockCode)
        {
            if (IsFCMobileEnabled == false)
            {
                _isFCMobileEnabledProp.Value = _microscope.EnableFCMobile(unlockCode);
                Dictionary<string, string> evtAttrs = new Dictionary<string, string>();
                evtAttrs.Add("serNo", this.SerialNoLabel);
                evtAttrs.Add("success", this.IsFCMobileEnabled.ToString());
                ActivityMonitor.Instance.TrackEvent("Device Setup", "P5000i Licensing / Unlock FCMobile", evtAttrs);
            }

            return IsFCMobileEnabled;
        }

        public bool IsTantor { get; private set; }

        public bool IsSturgeon { get; private set; }

        public bool IsSidewinder { get; private set; }

        #endregion

        bool _enabledVideo;

        public override void CommitChanges()
        {
            // Clearing and then restoring the selection, queued through the thread marshaller,
            // makes the selector select the scope again after a video unlock.
            if (_enabledVideo)
            {
                ThreadMarshallerService.GetThreadMarshaller().InvokeAsync((System.Action)(() =>
                {
                    var selectedMic = _mpcSelector.SelectedMicroscope;
                    _mpcSelector.SetSelectedMicroscope.ExecuteNow(null);
                    _mpcSelector.SetSelectedMicroscope.ExecuteNow(selectedMic);
                }));
            }
        }
    }
}
