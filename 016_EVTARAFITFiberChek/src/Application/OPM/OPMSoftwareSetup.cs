/*
 * Holds the editable state of the optical power meter settings page. The constructor clones the
 * supplied settings so that edits go to the copy, and CommitChanges copies them back together with
 * the report link flag and, when it is editable here, the archive folder. A file name preview is
 * rebuilt whenever the clone reports a LogFileBaseName change. When the page is selected, a
 * sibling report options page, if one is found, takes over the archive folder: its Folder value is
 * mirrored here and local edits are refused.
 */
namespace EVTARA.FIT.FiberChek.Application.OPM
{
    using EVTARA.FIT.Analytics;
    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Applications.Setup;
    using EVTARA.FIT.Applications.Utils;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.FiberChek.Application.Setup;
    using EVTARA.FIT.FiberChek.Automation.OPM;
    using EVTARA.FIT.FiberChek.NEW.Settings;
    using EVTARA.FIT.Logging;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class OPMSoftwareSetup : SetupGroup, IValidateInputs, IOPMOptions
    {
        #region data

        private IReportOptionsSetup _reportOptionsSetup;
        private IOPM _settings;
        private IOPM _curSettings;
        private IReporting _reportSettings;
        private ObservableProperty<string> _logFileNamePreview;
        private IEnumerable<string> _availableVoices;
        private ObservableProperty<bool> _linkOPMWithReportProp;
        private string _initArchiveFolder;
        private string _archiveFolder;

        #endregion data

        #region NotifyPropertyChanged override

        protected override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);

            // Also raising the alias property's name keeps bindings on
            // LinkReadingsWithFiberAnalysis in step, since that property reads the same value.
            if (propertyName == "LinkOPMWithReport") {
                NotifyPropertyChanged("LinkReadingsWithFiberAnalysis");
            }
        }

        #endregion NotifyPropertyChanged override

        #region constructor and initializer

        /// <summary>
        /// Initializes a new instance of the <see cref="OPMSoftwareSetup"/> class.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <exception cref="System.NullReferenceException"/>
        public OPMSoftwareSetup(IEventScope eventSvc, ILoggerFactory loggerFactory, IOPM settings, IReporting reportSettings, IEnumerable<string> availableVoices)
            : base(new LocalizedString("Optical Power Meter"), eventSvc, loggerFactory, MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed))
        {
            _settings = settings;
            // Edits go to this clone, so nothing reaches the caller's settings object until
            // CommitChanges copies the clone back.
            _curSettings = _settings.Clone() as IOPM;
            _curSettings.SettingChanged += settings_SettingChanged;

            _logFileNamePreview = new ObservableProperty<string>(this, "LogFileNamePreview", NotifyPropertyChanged);
            // D4, D2 and D2 zero-pad the year, month and day into eight digits after the base
            // name, so month 3 becomes "03" and the names sort by date.
            _logFileNamePreview.Value = string.Format(CultureInfo.InvariantCulture, "{0}_{1:D4}{2:D2}{3:D2}.csv", _curSettings.LogFileBaseName, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            // A null voice is compared as empty. A stored voice that is not in the list is
            // replaced by the first available one, which is null when the list is empty; speech is
            // then switched off just below.
            if (!availableVoices.Contains(_curSettings.SelectedVoice ?? string.Empty)) {
                _curSettings.SelectedVoice = availableVoices.FirstOrDefault();
            }
            if (availableVoices.Count() == 0) {
                _curSettings.IsSpeechEnabled = false;
            }
            _availableVoices = availableVoices;

            _reportSettings = reportSettings;
            _linkOPMWithReportProp = new ObservableProperty<bool>(this, "LinkOPMWithReport", NotifyPropertyChanged, null, _reportSettings.LinkOPMWithReport);
            // Both fields start equal so that CommitChanges can tell whether the folder was edited
            // on this page.
            _initArchiveFolder = _archiveFolder = _reportSettings.Folder;
        }
        #endregion constructor and initializer

        void settings_SettingChanged(XmlObjectMapping.TreeSettings.ITreeSettingsNode sender, string pathToLeaf)
        {
            // Only base name changes alter the preview, and the date used is the one current when
            // the event fires.
            if (pathToLeaf == "LogFileBaseName") {
                _logFileNamePreview.Value = string.Format(CultureInfo.InvariantCulture, "{0}_{1:D4}{2:D2}{3:D2}.csv",
                  _curSettings.LogFileBaseName, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            }
        }

        #region properties

        public IOPM Settings {
            get {
                return _curSettings;
            }
        }

        public bool LinkOPMWithReport {
            get {
                return _linkOPMWithReportProp.Value;
            }
            set {
                _linkOPMWithReportProp.Value = value;
            }
        }

        public IEnumerable<string> AvailableSpeechVoices {
            get {
                return _availableVoices;
            }
        }

        public string LogFileNamePreview {
            get {
                return _logFileNamePreview.Value;
            }
        }

        #endregion properties

        #region CommitChanges

        /// <summary>
        /// This method will commit changes cloned to the original objects when the OK
        /// button is pressed.
        /// </summary>
        public override void CommitChanges()
        {
            // CopyFrom writes the clone's values into the settings object the constructor
            // received.
            _settings.CopyFrom(_curSettings);
            _reportSettings.LinkOPMWithReport = this.LinkOPMWithReport;

            // The folder is written only when no report options page was found and the value
            // differs from the one read at construction.
            if (this.CanEditArchiveFolder && _archiveFolder != _initArchiveFolder)
                _reportSettings.Folder = _archiveFolder;
        }

        #endregion CommitChanges

        #region archive folder

        public string ArchiveFolder {
            get {
                return _archiveFolder;
            }
            set {
                // Assignments are ignored once a report options page supplies the folder, so the
                // value here keeps mirroring that page.
                if (_archiveFolder != value && CanEditArchiveFolder) {
                    _archiveFolder = value;
                    NotifyPropertyChanged("ArchiveFolder");
                }
            }
        }

        public bool CanEditArchiveFolder {
            get { return ReportOptionsSetup == null; }
        }

        protected override void OnIsSelectedChanged()
        {
            // Looks for a report options page among this page's siblings. The setter below keeps
            // only the first non-null result, so later selections do not rebind.
            this.ReportOptionsSetup = this.Parent.Children.OfType<IReportOptionsSetup>().FirstOrDefault();
        }

        private IReportOptionsSetup ReportOptionsSetup {
            get { return _reportOptionsSetup; }

            set {
                // This guard makes the attachment one-shot: the handler is added once and never
                // removed, and a later null value is ignored.
                if (_reportOptionsSetup == null && value != null) {
                    // remember
                    _reportOptionsSetup = value;

                    // initialize the archive folder and attach an event handler to keep us up to date
                    _archiveFolder = _reportOptionsSetup.Settings.Folder;
                    // The handler fires only for "Folder" changes, and it copies the other page's
                    // value into _archiveFolder.
                    _reportOptionsSetup.Settings.AddPropertyChangedHandler(this.archiveFolderChanged, "Folder");
                    NotifyPropertyChanged("ArchiveFolder");

                    // notify the UI that the folder can come from something other than 'us'
                    NotifyPropertyChanged("CanEditArchiveFolder");
                }
            }
        }

        private void archiveFolderChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _archiveFolder = _reportOptionsSetup.Settings.Folder;
            NotifyPropertyChanged("ArchiveFolder");
        }

        #endregion archive folder

        #region IValidateInputs implementation
        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;
        public bool ValidateInputs()
        {
            // No inputs on this page are checked, so validation always passes and ValidationFailed
            // is never raised here.
            return true;
        }
        #endregion IValidateInputs

        public bool LinkReadingsWithFiberAnalysis {
            get {
                return this.LinkOPMWithReport;
            }
            set {
                // Records the call for usage statistics before forwarding it. Reads through the
                // getter are not recorded.
                AutomationUstats.RecordAPICall(value);
                this.LinkOPMWithReport = value;
            }

        }
    }
}
