/*
 * Drives a step-by-step firmware update UI on top of an IFirmwareUpdateSetup, exposing every piece
 * of state through INotifyPropertyChanged for binding. Start, Next and Cancel move CurrentStep
 * through NeedsDownload, Download, Info, SelectLanguagePacks and Update. Each step change runs
 * OnCurrentStepChanged, which sets button visibility, enabled state and status text, and starts
 * the download or update for those steps. Progress events from the updater fill the progress
 * properties and move the wizard on after a download or mark it finished after an update. Close
 * unhooks the updater's events only once and raises Closed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    public class FirmwareUpdateWizard: INotifyPropertyChanged
    {
        /// <summary>
        /// _closed makes Close run only once and blocks Next after closing.
        /// </summary>
        protected IFirmwareUpdateSetup _updater;
        protected FirmwareUpdateWizardStep _currentStep;
        private bool _hasLangPacks;
        private bool _supportsLangPackSelection;
        private bool _isIOS;
        protected bool _closed;

        #region Constructor

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The language-pack flags are copied once here, so OnDownloadSuccess and OnUpdateStarted
        /// use these snapshots. Next and OnCurrentStepChanged read SupportsLanguagePackSelection
        /// from the updater each time. The four subscriptions are removed in Close.
        /// </summary>
        public FirmwareUpdateWizard(IFirmwareUpdateSetup updater, IMessageBoxService msgBoxSvc)
        {
            _updater = updater;
            _updater.DownloadProgress += updater_DownloadProgress;
            _updater.UpdateProgress += updater_UpdateProgress;
            _updater.Closed += updater_Closed;
            _updater.DeviceDisconnected += updater_DeviceDisconnected;

            _hasLangPacks = _updater.HasLanguagePacks;
            _supportsLangPackSelection = _updater.SupportsLanguagePackSelection;
            _nextButtonText = "Next".Localize();
            _msgBoxSvc = msgBoxSvc;
        }

        #endregion

        #region Core Members

        public IFirmwareUpdateSetup Updater
        {
            get { return _updater; }
        }

        public FirmwareUpdateWizardStep CurrentStep
        {
            get { return _currentStep; }
            // Every real change notifies, logs and runs OnCurrentStepChanged. Assigning Download
            // or Update therefore starts work immediately. The "opened" log line appears only on
            // the first move away from NotStarted.
            protected set
            {
                if (_currentStep != value)
                {
                    FirmwareUpdateWizardStep previousStep = _currentStep;
                    _currentStep = value;
                    NotifyPropertyChanged("CurrentStep");

                    if (previousStep == FirmwareUpdateWizardStep.NotStarted)
                    {
                        Logger.Debug("{0} opened", GetType().Name);
                    }

                    Logger.Debug("CurrentStep changed from {0} to {1}", previousStep, _currentStep);

                    OnCurrentStepChanged();
                }
            }
        }

        /// <summary>
        /// When nothing needs downloading, this skips the download steps and goes straight to Info
        /// or Update.
        /// </summary>
        public virtual void Start()
        {
            if (_updater.NeedsDownload)
            {
                CurrentStep = FirmwareUpdateWizardStep.NeedsDownload;
            }
            else
            {
                OnDownloadSuccess();
            }
        }

        /// <summary>
        /// Info is shown only when language packs exist and either selection is supported or _isIOS
        /// is set. Otherwise the wizard goes straight to Update, which begins the update at once.
        /// </summary>
        protected virtual void OnDownloadSuccess()
        {
            if (_hasLangPacks && (_supportsLangPackSelection || _isIOS))
            {
                CurrentStep = FirmwareUpdateWizardStep.Info;
            }
            else
            {
                CurrentStep = FirmwareUpdateWizardStep.Update;
            }
        }

        public virtual void Next()
        {
            // Next is ignored while its button is disabled or after the wizard has closed.
            if (!IsNextButtonEnabled || _closed)
                return;

            switch (_currentStep)
            {
                case FirmwareUpdateWizardStep.NotStarted:
                    Start();
                    break;

                case FirmwareUpdateWizardStep.NeedsDownload:
                    CurrentStep = FirmwareUpdateWizardStep.Download;
                    break;

                case FirmwareUpdateWizardStep.Info:
                    // Info leads to language selection when the updater supports it; otherwise
                    // Next here starts the update.
                    if (_updater.SupportsLanguagePackSelection)
                    {
                        CurrentStep = FirmwareUpdateWizardStep.SelectLanguagePacks;
                    }
                    else
                    {
                        CurrentStep = FirmwareUpdateWizardStep.Update;
                    }
                    break;

                case FirmwareUpdateWizardStep.SelectLanguagePacks:
                    // At least one language must be selected. With none selected, a message is
                    // shown if a message-box service exists, and the step does not change either
                    // way.
                    if (!_updater.LanguageSelections.Any(s => s.IsSelected))
                    {
                        if (_msgBoxSvc != null)
                        {
                            string msg = "ZeroLanguagesError".Localize();
                            _msgBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Exclamation);
                        }
                    }
                    else
                    {
                        CurrentStep = FirmwareUpdateWizardStep.Update;
                    }
                    break;
            }
        }

        /// <summary>
        /// Before any download or update, Cancel just closes. During Download, the download is
        /// cancelled and the wizard closes without waiting for the Finished event. During Update,
        /// the updater is only asked to cancel, and the wizard stays open until a UserCancelled
        /// result closes it.
        /// </summary>
        public void Cancel()
        {
            switch (_currentStep)
            {
                case FirmwareUpdateWizardStep.NotStarted:
                case FirmwareUpdateWizardStep.NeedsDownload:
                case FirmwareUpdateWizardStep.Info:
                case FirmwareUpdateWizardStep.SelectLanguagePacks:
                    Close();
                    break;

                case FirmwareUpdateWizardStep.Download:
                    _updater.CancelDownload();
                    Close();
                    break;

                case FirmwareUpdateWizardStep.Update:
                    _updater.CancelUpdate();
                    break;
            }
        }

        /// <summary>
        /// OK becomes enabled only after a download error or a finished update.
        /// </summary>
        public void OK()
        {
            if (IsOKButtonEnabled)
            {
                Close();
            }
        }

        #endregion

        #region Button States

        /// <summary>
        /// Each button property raises PropertyChanged only when its value actually changes.
        /// </summary>
        private bool _isNextButtonVisible;
        private bool _isCancelButtonVisible;
        private bool _isOKButtonVisible;
        private bool _isNextButtonEnabled;
        private bool _isCancelButtonEnabled;
        private bool _isOKButtonEnabled;
        private string _statusText;
        private string _nextButtonText;

        public bool IsNextButtonVisible
        {
            get { return _isNextButtonVisible; }
            private set
            {
                if (_isNextButtonVisible != value)
                {
                    _isNextButtonVisible = value;
                    NotifyPropertyChanged("IsNextButtonVisible");
                }
            }
        }

        public bool IsNextButtonEnabled
        {
            get { return _isNextButtonEnabled; }
            private set
            {
                if (_isNextButtonEnabled != value)
                {
                    _isNextButtonEnabled = value;
                    NotifyPropertyChanged("IsNextButtonEnabled");
                }
            }
        }

        public bool IsCancelButtonVisible
        {
            get { return _isCancelButtonVisible; }
            private set
            {
                if (_isCancelButtonVisible != value)
                {
                    _isCancelButtonVisible = value;
                    NotifyPropertyChanged("IsCancelButtonVisible");
                }
            }
        }

        public bool IsCancelButtonEnabled
        {
            get { return _isCancelButtonEnabled; }
            private set
            {
                if (_isCancelButtonEnabled != value)
                {
                    _isCancelButtonEnabled = value;
                    NotifyPropertyChanged("IsCancelButtonEnabled");
                }
            }
        }

        public bool IsOKButtonVisible
        {
            get { return _isOKButtonVisible; }
            private set
            {
                if (_isOKButtonVisible != value)
                {
                    _isOKButtonVisible = value;
                    NotifyPropertyChanged("IsOKButtonVisible");
                }
            }
        }

        public bool IsOKButtonEnabled
        {
            get { return _isOKButtonEnabled; }
            protected set
            {
                if (_isOKButtonEnabled != value)
                {
                    _isOKButtonEnabled = value;
                    NotifyPropertyChanged("IsOKButtonEnabled");
                }
            }
        }

        public string StatusText
        {
            get { return _statusText; }
            protected set
            {
                if (_statusText != value)
                {
                    _statusText = value;
                    NotifyPropertyChanged("StatusText");
                }
            }
        }

        public string NextButtonText
        {
            get { return _nextButtonText; }
            protected set
            {
                if (_nextButtonText != value)
                {
                    _nextButtonText = value;
                    NotifyPropertyChanged("NextButtonText");
                }
            }
        }

        #endregion

        #region Progress Properties

        /// <summary>
        /// _downloadProgress holds a fraction of the download, set from the updater's progress
        /// events; it is 0 while the progress is indeterminate.
        /// </summary>
        private double _downloadProgress;
        private bool _downloadProgressIndeterminant;
        private bool _hasDownloadError;

        public double DownloadProgress
        {
            get { return _downloadProgress; }
            private set
            {
                if (_downloadProgress != value)
                {
                    _downloadProgress = value;
                    NotifyPropertyChanged("DownloadProgress");
                }
            }
        }

        public bool DownloadProgressIndeterminant
        {
            get { return _downloadProgressIndeterminant; }
            private set
            {
                if (_downloadProgressIndeterminant != value)
                {
                    _downloadProgressIndeterminant = value;
                    NotifyPropertyChanged("DownloadProgressIndeterminant");
                }
            }
        }

        public bool HasDownloadError
        {
            get { return _hasDownloadError; }
            private set
            {
                if (_hasDownloadError != value)
                {
                    _hasDownloadError = value;
                    NotifyPropertyChanged("HasDownloadError");
                }
            }
        }

        private double _updateProgress;
        private bool _updateProgressIndeterminant;
        private bool _hasUpdateError;

        public double UpdateProgress
        {
            get { return _updateProgress; }
            private set
            {
                if (_updateProgress != value)
                {
                    _updateProgress = value;
                    NotifyPropertyChanged("UpdateProgress");
                }
            }
        }

        public bool UpdateProgressIndeterminant
        {
            get { return _updateProgressIndeterminant; }
            private set
            {
                if (_updateProgressIndeterminant != value)
                {
                    _updateProgressIndeterminant = value;
                    NotifyPropertyChanged("UpdateProgressIndeterminant");
                }
            }
        }

        public bool HasUpdateError
        {
            get { return _hasUpdateError; }
            protected set
            {
                if (_hasUpdateError != value)
                {
                    _hasUpdateError = value;
                    NotifyPropertyChanged("HasUpdateError");
                }
            }
        }

        private IMessageBoxService _msgBoxSvc;
        #endregion

        #region Events

        public event EventHandler Closed;

        #endregion

        #region State Tracking

        /// <summary>
        /// _updateStarted is set by the first update progress event; after that, device
        /// disconnections are claimed as handled.
        /// </summary>
        private bool _updateStarted;

        private bool _isFinished;

        public bool IsFinished 
        {
            get { return _isFinished; }
            protected set
            {
                if (_isFinished != value)
                {
                    _isFinished = value;
                    NotifyPropertyChanged("IsFinished");
                }
            }
        }

        /// <summary>
        /// FirmwareUpdateResult holds the last Finished result; it is set even when that result
        /// closed the wizard.
        /// </summary>
        public FirmwareUpdateResult FirmwareUpdateResult { get; protected set; }

        /// <summary>
        /// Button states and text are set before DoDownload or DoUpdate starts the work, so that
        /// progress events arriving later can override them. SelectLanguagePacks leaves the OK
        /// button as Info set it, hidden. Update shows OK but keeps it disabled until a Finished
        /// event enables it.
        /// </summary>
        private void OnCurrentStepChanged()
        {
            switch (_currentStep)
            {
                case FirmwareUpdateWizardStep.NeedsDownload:
                    IsNextButtonEnabled = IsNextButtonVisible = true;
                    IsCancelButtonEnabled = IsCancelButtonVisible = true;
                    IsOKButtonEnabled = IsOKButtonVisible = false;
                    StatusText = GetNeedsDownloadText();
                    break;

                case FirmwareUpdateWizardStep.Download:
                    IsNextButtonEnabled = IsNextButtonVisible = false;
                    IsCancelButtonEnabled = IsCancelButtonVisible = true;
                    IsOKButtonEnabled = IsOKButtonVisible = false;
                    StatusText = GetDownloadingText();

                    DoDownload();
                    break;

                case FirmwareUpdateWizardStep.Info:
                    IsNextButtonEnabled = IsNextButtonVisible = true;
                    IsCancelButtonEnabled = IsCancelButtonVisible = true;
                    IsOKButtonEnabled = IsOKButtonVisible = false;
                    StatusText = GetInfoText();
                    if (!_updater.SupportsLanguagePackSelection)
                    {
                        NextButtonText = "Update".Localize();
                    }
                    break;

                case FirmwareUpdateWizardStep.SelectLanguagePacks:
                    IsNextButtonEnabled = IsNextButtonVisible = true;
                    IsCancelButtonEnabled = IsCancelButtonVisible = true;
                    StatusText = "";
                    NextButtonText = "Update".Localize();
                    break;

                case FirmwareUpdateWizardStep.Update:
                    IsNextButtonEnabled = IsNextButtonVisible = false;
                    IsCancelButtonEnabled = IsCancelButtonVisible = false;
                    IsOKButtonEnabled = false;
                    IsOKButtonVisible = true;
                    StatusText = GetUpdatingText();

                    DoUpdate();
                    break;
            }
        }

        protected virtual void DoDownload()
        {
            _updater.BeginDownload();
        }

        /// <summary>
        /// Example: a fraction of 0.4 gives DownloadProgress 0.4 in determinate mode, while the
        /// Started event, which has a null fraction, gives 0 in indeterminate mode. Only Finished
        /// matters here. Success moves on through OnDownloadSuccess. Each error leaves only the OK
        /// button, with error text. Any other result changes nothing.
        /// </summary>
        private void updater_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            if (e.FractionComplete != null)
            {
                DownloadProgress = e.FractionComplete.Value;
                DownloadProgressIndeterminant = false;
            }
            else
            {
                DownloadProgress = 0;
                DownloadProgressIndeterminant = true;
            }

            switch (e.State)
            {
                case DownloadState.NotStarted:
                case DownloadState.Started:
                case DownloadState.Running:
                    break;

                case DownloadState.Finished:
                    switch (e.Result)
                    {
                        case DownloadResult.Success:
                            OnDownloadSuccess();
                            break;

                        case DownloadResult.Error_NoInternet:
                        case DownloadResult.Error_LostConnection:
                        case DownloadResult.Error_Other:
                            HasDownloadError = true;
                            StatusText = GetDownloadErrorText(e.Result);
                            IsNextButtonEnabled = IsNextButtonVisible = false;
                            IsCancelButtonEnabled = IsCancelButtonVisible = false;
                            IsOKButtonEnabled = IsOKButtonVisible = true;
                            break;
                    }
                    break;
            }
        }

        protected virtual void DoUpdate()
        {
            _updater.BeginUpdate();
        }

        /// <summary>
        /// Any update event, whatever its state, marks the update as started for disconnect
        /// handling.
        /// </summary>
        protected void updater_UpdateProgress(object sender, FirmwareUpdateProgressEventArgs e)
        {
            _updateStarted = true;

            if (e.FractionComplete != null)
            {
                UpdateProgress = e.FractionComplete.Value;
                UpdateProgressIndeterminant = false;
            }
            else
            {
                UpdateProgress = 0;
                UpdateProgressIndeterminant = true;
            }

            string msg = null;
            bool finished = false;

            switch (e.State)
            {
                case FirmwareUpdateState.Started:
                    OnUpdateStarted(e);
                    break;

                case FirmwareUpdateState.Finished:
                    // For UserCancelled, Close runs while IsFinished is still false, so the
                    // updater itself is not closed. The statements after this switch still record
                    // the result and set IsFinished.
                    switch (e.Result)
                    {
                        case FirmwareUpdateResult.Success:
                            IsOKButtonEnabled = true;
                            msg = "Firmware Success".Localize();
                            break;

                        case FirmwareUpdateResult.UserCancelled:
                            Close();
                            break;

                        case FirmwareUpdateResult.Error:
                            HasUpdateError = true;
                            IsOKButtonEnabled = true;
                            msg = "Firmware Failed".Localize();
                            break;
                    }

                    OnUpdateFinished(e);

                    finished = true;

                    FirmwareUpdateResult = e.Result;
                    break;
            }

            // A status text sent by the updater takes precedence over the wizard's own success or
            // failure message.
            if (e.StatusText != null)
            {
                StatusText = e.StatusText;
            }
            else if (msg != null)
            {
                StatusText = msg;
            }

            // IsFinished is set last, so a later OK through Close also closes the updater.
            if (finished)
            {
                IsFinished = true;
            }
        }

        /// <summary>
        /// Logs the family and versions, plus the selected languages when selection applies.
        /// </summary>
        protected virtual void OnUpdateStarted(FirmwareUpdateProgressEventArgs e)
        {
            Logger.Debug("Firmware update started. Family: {0}, v0: {1}, v1: {2}",
                _updater.FirmwareFamily, _updater.DeviceVersion, _updater.AvailableVersion);
            if (_hasLangPacks && _supportsLangPackSelection)
            {
                Logger.Debug("Selected languages: {0}", string.Join(", ",
                    _updater.LanguageSelections.Where(i => i.IsSelected).Select(i => i.Item.Name)));
            }
        }

        protected virtual void OnUpdateFinished(FirmwareUpdateProgressEventArgs e)
        {
            Logger.Debug("Firmware update finished. Result: {0}", e.Result);
        }

        /// <summary>
        /// Before any update progress arrives, Handled is left as it was, so the disconnection is
        /// handled elsewhere.
        /// </summary>
        private void updater_DeviceDisconnected(object sender, HandledEventArgs e)
        {
            if (_updateStarted)
            {
                e.Handled = true;
            }
        }

        private void updater_Closed(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Repeated calls do nothing. The updater is closed only when the update has finished, and
        /// Closed is raised once, after the events have been unhooked.
        /// </summary>
        protected virtual void Close()
        {
            if (!_closed)
            {
                _closed = true;
                _updater.DownloadProgress -= updater_DownloadProgress;
                _updater.UpdateProgress -= updater_UpdateProgress;
                _updater.Closed -= updater_Closed;
                _updater.DeviceDisconnected -= updater_DeviceDisconnected;

                if (IsFinished)
                {
                    _updater.Close();
                }

                Logger.Debug("{0} closed", GetType().Name);

                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Message Text Provider Methods

        protected virtual string GetNeedsDownloadText()
        {
            return "FWNeedsDownloadMessage".Localize();
        }

        protected virtual string GetDownloadingText()
        {
            return "DownloadingFWMessage".Localize();
        }

        /// <summary>
        /// Only the three error results have text; any other result gives an empty string.
        /// </summary>
        protected virtual string GetDownloadErrorText(DownloadResult result)
        {
            switch (result)
            {
                case DownloadResult.Error_NoInternet:
                case DownloadResult.Error_LostConnection:
                case DownloadResult.Error_Other:
                    return result.Localize();
            }
            return string.Empty;
        }

        /// <summary>
        /// Without _isIOS, the first info text is always used. Otherwise the text depends on
        /// whether language selection is supported.
        /// </summary>
        protected virtual string GetInfoText()
        {
            if (!_isIOS)
                return "FWUpdateWizardInfo1".Localize();
            if (_supportsLangPackSelection)
                return "FWUpdateWizardInfo2".Localize();
            return "FWUpdateWizardInfo3".Localize();
        }

        /// <summary>
        /// With _isIOS set, a warning is appended on a new line after the updating message.
        /// </summary>
        protected virtual string GetUpdatingText()
        {
            string msg = "Updating firmware...".Localize();
            if (_isIOS)
            {
                msg += Environment.NewLine + "DoNotCloseFCMWarning".Localize();
            }
            return msg;
        }

        /// <summary>
        /// A single static logger is shared by every wizard instance, including subclasses, and is
        /// named after FirmwareUpdateWizard.
        /// </summary>
        protected static ILogger Logger = LoggingService.GetLogger(typeof(FirmwareUpdateWizard));

        #endregion
    }
}
