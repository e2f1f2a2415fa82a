/*
 * Drives a multi-fiber inspection session. Each fiber index holds at most one
 * CombinedInspectionResult, stored in an on-disk InspectionResultCollection inside a per-session
 * work-in-progress directory. The whole set is later written out as one consolidated report.
 * Microscope buttons, fiber-insert events and commands move the workflow between live, inspected
 * and home states. NextFiber advances the index, wrapping for fixed-size configurations, and
 * OnInspectionSuccess stores each result at the current index. GoToHomeState opens a fresh cache
 * directory and records its path in a ".current" file so GoToLastSavedState can reopen it;
 * configuration changes wait in _nextConfig until a session starts or resumes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// "Multi-fiber Inspection" workflow description
    /// </summary>
    public class MultiFiberWorkflow : TestWorkflow, IMultiFiberWorkflow                            
    {
        #region fields

        /// <summary>
        /// Configuration in force for the running session; fiber names and the fixed size come from
        /// it, so it is only swapped when a session starts or resumes.
        /// </summary>
        protected IMultiFiberTestConfiguration _configuration;
        /// <summary>
        /// Pending configuration from SetConfiguration; GoToHomeState and SetDataDirectoryImpl copy
        /// it into _configuration.
        /// </summary>
        protected IMultiFiberTestConfiguration _nextConfig;
        /// <summary>
        /// Fallback used when SetConfiguration receives null; created once per workflow instance.
        /// </summary>
        protected DefaultMultiFiberTestConfig _defaultConfig;
        /// <summary>
        /// Index of the fiber being worked on; starts at -1 until GoToHomeState or a resume sets
        /// it.
        /// </summary>
        protected ObservableProperty<int> _curFiberIndexProp;
        protected ObservableProperty<int> _currentTestCountProp;
        /// <summary>
        /// Result for the current fiber index, or null when that fiber has not been tested;
        /// NotifyPropertyChanged mirrors it into CurrentTestResult and CurrentTestComments.
        /// </summary>
        protected ObservableProperty<CombinedInspectionResult> _curInspResultProp;
        protected ObservableProperty<bool?> _curTestResultProp;
        protected ObservableProperty<string> _curTestNameProp;
        protected ObservableProperty<string> _curTestCommentsProp;
        protected CATActionCommand<int> _goToFiberIndexCmd;
        protected CATActionCommand<int> _clearInspectionResultCmd;
        protected CATActionCommand _startOverCmd;
        protected CATActionCommand _viewCurrentInspectionCmd;
        /// <summary>
        /// Set when a selection change queues _nextFiberCmd and cleared at the end of
        /// NextFiberImpl, so several mic, calibration or profile changes before the command runs
        /// queue it only once.
        /// </summary>
        private bool _nextFiberCmdQueued;
        protected CATActionCommand _rejectFiberCmd;
        protected CATActionCommand _nextFiberCmd;
        /// <summary>
        /// Results of the current session keyed by fiber index; replaced on every new session or
        /// data directory change, and shared with the reporting engine.
        /// </summary>
        protected InspectionResultCollection _results;
        /// <summary>
        /// Root folder for session cache directories and the ".current" pointer file.
        /// </summary>
        protected string _wipDir;
        protected CATActionCommand<string> _setDataDirectoryCmd;
        protected ObservableProperty<string> _dataDirectory;
        /// <summary>
        /// True once a consolidated report has been written in this session; GoToHomeState passes
        /// it to StartedOver and uses it to tell a discarded session from a saved one.
        /// </summary>
        protected bool _reportSaved;
        /// <summary>
        /// OPM readings logged while linking is enabled; reset on each new session and passed to
        /// TrackSaveReport.
        /// </summary>
        protected int _opmReadingCount;
        /// <summary>
        /// Resolved once in the constructor so a resume prompt can wait for the main window to
        /// appear.
        /// </summary>
        private EVTARA.FIT.Applications.Events.IEvent _firstWindowShownEvent;
        /// <summary>
        /// Handler registration for the first-window event; a non-null token keeps ConfirmResume
        /// from being registered twice.
        /// </summary>
        private EVTARA.FIT.Applications.Events.IAddHandlerToken _firstWindowHandlerToken;
        /// <summary>
        /// Shared by all instances; the constructor creates the three loggers only when Logger is
        /// still null.
        /// </summary>
        protected static ILogger Logger;
        protected static ILogger PropertyLogger;
        protected static ILogger CommandLogger;
        /// <summary>
        /// Starts true, and the shown code never changes it. While it is set, pending results are
        /// flushed to the cache folder instead of prompting the user, and old cache folders are
        /// kept when the data directory changes.
        /// </summary>
        protected bool _autoSaveState = true;

        #endregion fields


        /// <summary>
        /// Wires state properties, command availability rules, event handlers and the
        /// work-in-progress folder. GoToHomeState is not called here, so _results and
        /// _reportingEngine's collection belong to the base until a session is started or restored.
        /// </summary>
        public MultiFiberWorkflow(Microsoft.Practices.Unity.IUnityContainer container, IMPCSelector mpcSelector, IUserInfoStore userInfoStore,
            IStatusMessageHandler statusMsgHandler, IApplicationStatus appStatus, IEventScope eventScope, IMessageBoxService msgBoxSvc)
            : base(container, mpcSelector, userInfoStore, statusMsgHandler, appStatus, msgBoxSvc)
        {
            #region logger initialization
            // The loggers are static, so only the first constructed workflow resolves the logger
            // factory; later instances reuse them.
            if (Logger == null)
            { // static logger
                Logger = _container.Resolve<ILoggerFactory>().CreateLogger("MultiTestWorkflow");
                PropertyLogger = _container.Resolve<ILoggerFactory>().CreateLogger("MultiTestWorkflow.ObservableProperty");
                CommandLogger = _container.Resolve<ILoggerFactory>().CreateLogger("MultiTestWorkflow.Command");
            }
            #endregion logger initialization

            // All three fields start on the same default object, so before any SetConfiguration
            // call the pending and active configurations are identical.
            _configuration = _nextConfig = _defaultConfig = new DefaultMultiFiberTestConfig(userInfoStore);

            #region initialize properties
            _currentTestCountProp = new ObservableProperty<int>(this, "TestedFiberCount", NotifyPropertyChanged, PropertyLogger);
            // The trailing -1 is the initial value, meaning no fiber selected yet.
            _curFiberIndexProp = new ObservableProperty<int>(this, "CurrentFiberIndex", NotifyPropertyChanged, PropertyLogger, -1);
            _curInspResultProp = new ObservableProperty<CombinedInspectionResult>(this, "CurrentInspectionResult", NotifyPropertyChanged, PropertyLogger);
            _curTestResultProp = new ObservableProperty<bool?>(this, "CurrentTestResult", NotifyPropertyChanged, PropertyLogger);
            _curTestNameProp = new ObservableProperty<string>(this, "CurrentTestName", NotifyPropertyChanged, PropertyLogger);
            _curTestCommentsProp = new ObservableProperty<string>(this, "CurrentTestComments", NotifyPropertyChanged, PropertyLogger);
            #endregion initialize properties

            #region initialize commands
            // Only moves when the target differs from CurrentFiberIndex and passes
            // CanGoToFiberIndex.
            this._goToFiberIndexCmd = new CATActionCommand<int>(this, "GoToNextFiber", GoToFiberIndexImpl, CommandLogger);
            this._clearInspectionResultCmd = new CATActionCommand<int>(this, "ClearInspectionResult", ClearInspectionResultImpl, CommandLogger);

            // Starting over maps directly to GoToHomeState, which discards the in-memory session
            // and opens a new cache directory.
            this._startOverCmd = new CATActionCommand(this, "StartOver", GoToHomeState, CommandLogger);
            // Start-over is enabled only once at least one fiber has a stored result; the trigger
            // re-evaluates it whenever TestedFiberCount changes.
            var testedFibersEval = new PropertyEvaluator<bool>
            {
                EvaluateFunction = () => this.TestedFiberCount > 0
            };
            testedFibersEval.AddPropertyTrigger(this, "TestedFiberCount");
            _startOverCmd.ConfigureCanExecuteStrategy(testedFibersEval);

            this._viewCurrentInspectionCmd = new CATActionCommand(this, "ViewCurrentInspection", ViewCurrentInspectionImpl, CommandLogger);
            // Availability is the inverse of IsInspected, re-evaluated on every IsInspected
            // change.
            var canViewResult = new PropertyEvaluator<bool>
            {
                EvaluateFunction = () => { return !this.IsInspected; }
            };
            canViewResult.AddPropertyTrigger(this, "IsInspected");
            _viewCurrentInspectionCmd.ConfigureCanExecuteStrategy(canViewResult);

            _rejectFiberCmd = new CATActionCommand(this, "RejectFiber", RejectFiberImpl, CommandLogger);
            // Rejecting needs both a stored result and the inspected view, since RejectFiberImpl
            // deletes the current index's result.
            var canReject = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () => { return this.TestedFiberCount > 0 && this.IsInspected; }
            };
            canReject.AddPropertyTrigger(this, "TestedFiberCount");
            canReject.AddPropertyTrigger(this, "IsInspected");
            _rejectFiberCmd.ConfigureCanExecuteStrategy(canReject);

            _nextFiberCmd = new CATActionCommand(this, "NextFiber", NextFiberImpl, CommandLogger);
            // Advancing requires an inspected fiber and the workflow being the selected one.
            var canNextFiber = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () => { return this.IsInspected && this.IsSelected; }
            };
            canNextFiber.AddPropertyTrigger(this, "IsInspected");
            canNextFiber.AddPropertyTrigger(this, "IsSelected");
            _nextFiberCmd.ConfigureCanExecuteStrategy(canNextFiber);

            // Saving needs an inspected state plus a loaded image; the nested property path
            // trigger re-evaluates it when the selected image changes.
            var canSave = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () => { return this.IsInspected && this.InspectionDocumentModel != null && this.InspectionDocumentModel.SelectedImage != null && this.InspectionDocumentModel.SelectedImage.Image != null; }
            };
            canSave.AddPropertyTrigger(this, "IsInspected");
            canSave.AddPropertyTrigger(this, "InspectionDocumentModel.SelectedImage.Image");
            _saveCmd.ConfigureCanExecuteStrategy(canSave);

            // An OR strategy is added next to whatever archive rules the base already set;
            // canArchive feeds its BaseValue, so archiving is allowed once any fiber has been
            // tested.
            var strategy = new CanExecuteStrategy(ChainingFunctions.OR);
            var canArchive = new PropertyEvaluator<bool>
            {
                EvaluateFunction = () => this.TestedFiberCount > 0
            };
            canArchive.AddPropertyTrigger(this, "TestedFiberCount");
            canArchive.AddTarget(strategy, "BaseValue");
            _archiveCmd.AddCanExecuteStrategy(strategy);
            canArchive.Evaluate(); // needed to get BaseValue right

            // The strategy and evaluator are otherwise only locals here, so they are registered
            // against this instance through KeepAliveRefs.
            KeepAliveRefs.Add(this, strategy);
            KeepAliveRefs.Add(this, canArchive);

            _captureCmd.IsSupportedStrategy.BaseValue = false; // disable for now
            #endregion initialize commands

            _msgBoxService = msgBoxSvc;
            // The preview handlers can veto closing setup or the window; OPM readings are counted
            // for report tracking.
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupPreviewClosed).AddHandler(OnPreviewSoftwareSetupClosed);
            eventScope.GetEvent(EventIDs.Window.PreviewWindowClosed).AddHandler(OnPreviewWindowClosed);
            eventScope.Root.GetEvent<OPM.ReadingsLoggedEventArgs>(EventIDs.Application.OPMReadingsLogged).AddHandler(OnOPMReadingsLogged);

            // Kept so SetDataDirectoryImpl can later attach ConfirmResume when the main window is
            // not shown yet.
            _firstWindowShownEvent = eventScope.Root.GetEvent(EventIDs.Application.FirstWindowShown);

            // all cache directories will get sub-directories for each day
            _wipDir = Path.Combine(Folders.MyDocuments, "EVTARA", "FiberChekPRO", "Work-in-progress");
            // Directory.CreateDirectory does nothing if the folder already exists, so this is safe
            // on every start.
            Directory.CreateDirectory(_wipDir);

            // The string command runs SetDataDirectoryImpl without the resume prompt.
            _setDataDirectoryCmd = new CATActionCommand<string>(this, "SetDataDirectory", SetDataDirectoryImpl, CommandLogger);
            _dataDirectory = new ObservableProperty<string>(this, "DataDirectory", NotifyPropertyChanged, PropertyLogger);

            // Forwards consolidated report progress from the base's engine; GoToHomeState
            // subscribes each newly created engine the same way.
            _reportingEngine.ConsolidatedReportProgressUpdated += reportingEngine_ProgressUpdated;
        }

        /// <summary>
        /// Finds the next free cache folder name for today: a year-month-day prefix followed by a
        /// three-digit counter one above the highest existing counter. If today's folders end in
        /// 000 and 002, maxSuffix becomes 2 and the result ends in 003. With none, -1 + 1 gives
        /// 000.
        /// </summary>
        private string GetNextCacheDir()
        {
            var now = DateTime.Now;

            // Invariant culture keeps the digits and separators stable regardless of the user's
            // locale; month and day are zero-padded to two digits.
            string prefix = string.Format(CultureInfo.InvariantCulture, "{0:d}-{1:d2}-{2:d2}_", now.Year, now.Month, now.Day);
            int maxSuffix = -1;

            foreach (var d in new DirectoryInfo(_wipDir).GetDirectories())
            {
                int suffix;
                // Folders whose text after the prefix is not an integer are skipped, so stray
                // names cannot break the numbering.
                if (d.Name.StartsWith(prefix) && int.TryParse(d.Name.Substring(prefix.Length), out suffix))
                    maxSuffix = Math.Max(maxSuffix, suffix);
            }

            // d3 pads to at least three digits; past 999 the counter simply grows, e.g. 1000.
            string suffix1 = string.Format(CultureInfo.InvariantCulture, "{0:d3}", maxSuffix + 1);
            return Path.Combine(_wipDir, prefix + suffix1);
        }

        /// <summary>
        /// Runs the base notification first, then keeps dependent values in step with the property
        /// that changed.
        /// </summary>
        protected override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);

            switch (propertyName)
            {
                // Loading or clearing a result refreshes the pass/fail flag and comments from it,
                // and stamps it with the current fiber name. A null result clears both.
                case "CurrentInspectionResult":
                    if (LastInspectionResult != CurrentInspectionResult)
                        LastInspectionResult = CurrentInspectionResult;
                    if (CurrentInspectionResult != null)
                    {
                        CurrentTestResult = CurrentInspectionResult.CombinedEvaluation.PassesAll;
                        CurrentTestComments = CurrentInspectionResult.Comments;
                        CurrentInspectionResult.FiberName = CurrentTestName;
                    }
                    else
                    {
                        CurrentTestResult = null;
                        CurrentTestComments = null;
                    }
                    break;

                // Edited comments are pushed into the stored result, and the collection's cached
                // flag for the current item is cleared so the next cache pass writes it again.
                case "CurrentTestComments":
                    if (CurrentInspectionResult != null)
                        CurrentInspectionResult.Comments = CurrentTestComments;
                    if (_results != null)
                        _results.ClearCurrentItemCachedFlag();
                    break;

                // Renaming re-labels the current result, and the name is shown in the status bar
                // only while this workflow is selected.
                case "CurrentTestName":
                    if (CurrentInspectionResult != null)
                        CurrentInspectionResult.FiberName = CurrentTestName;
                    if (IsSelected)
                        _statusMsgHandler.PostText(CurrentTestName);
                    break;

                case "IsSelected":
                    // Deselecting blanks the name; re-selecting does not restore it here.
                    if (!IsSelected) CurrentTestName = "";
                    break;

                case "IsLive":
                    break;

                default:
                    break;
            }

        }


        #region InspectionResults

        /// <summary>
        /// Internal property. DO NOT USE. It is provided to facilitate testing only.
        /// </summary>
        internal InspectionResultCollection InspectionResults { get { return _results; } }

        #endregion


        #region test builder

        /// <summary>
        /// Backed by an observable property, so every set raises a change notification and logs
        /// through PropertyLogger.
        /// </summary>
        public int CurrentFiberIndex
        {
            get { return _curFiberIndexProp.Value; }
            protected set { _curFiberIndexProp.Value = value; }
        }

        /// <summary>
        /// The number of fibers that have been inspected thus far.
        /// </summary>
        public int TestedFiberCount
        {
            // GoToHomeState, result storage and deletion set this from _results.Count.
            get { return _currentTestCountProp.Value; }
            protected set { _currentTestCountProp.Value = value; }
        }

        public ICATCommand<int> GoToFiberIndex { get { return _goToFiberIndexCmd; } }
        public ICATCommand<int> ClearInspectionResult { get { return _clearInspectionResultCmd; } }
        public ICATCommand ViewCurrentInspection { get { return _viewCurrentInspectionCmd; } }

        /// <summary>
        /// Determine whether the input index is a valid fiber index in a map, i.e. fixed-length operation
        /// </summary>
        public bool CanGoToFiberIndex(int index)
        {
            // With a fixed size N, indices from N upward are refused; e.g. size 12 accepts 11 but
            // not 12. Without a fixed size any index passes.
            if (_configuration.FixedSize != null) // purely for code safety
                return index < _configuration.FixedSize.Value;
            return true;
        }

        public CombinedInspectionResult CurrentInspectionResult
        {
            get { return _curInspResultProp.Value; }
            protected set { _curInspResultProp.Value = value; }
        }

        /// <summary>
        /// Results of the test associated with the current fiber index.
        /// </summary>
        public bool? CurrentTestResult
        {
            get { return _curTestResultProp.Value; }
            protected set { _curTestResultProp.Value = value; }
        }

        /// <summary>
        /// FiberID associated with the current fiber (and current <see cref="IMultiFiberTestConfiguration"/>)
        /// </summary>
        public string CurrentTestName
        {
            get { return _curTestNameProp.Value; }
            protected set { _curTestNameProp.Value = value; }
        }

        /// <summary>
        /// Comments associated with the test of the current fiber index.
        /// </summary>
        public string CurrentTestComments
        {
            get { return _curTestCommentsProp.Value; }
            set { _curTestCommentsProp.Value = value; }
        }

        #endregion

        #region IMultiFiberWorkflow implementation

        public IMultiFiberTestConfiguration Configuration { get { return _configuration; } }

        /// <summary>
        /// Set the <see cref="IMultiFiberTestConfiguration"/> to use for testing multiple fibers.
        /// </summary>
        /// <param name="configuration">new configuration</param>
        public virtual void SetConfiguration(IMultiFiberTestConfiguration configuration)
        {
            // Null is turned into the default configuration only after the comparison, so passing
            // null while the default is active still records it as pending.
            if (_configuration != configuration)
            {
                if (configuration == null) configuration = _defaultConfig;
                _nextConfig = configuration;
                // Only in the home state, with no tests yet, is the new configuration applied at
                // once; otherwise it waits for the next GoToHomeState or resume.
                if (IsInHomeState)
                {
                    _configuration = _nextConfig;
                    CurrentTestName = _configuration.GetTestName(0); // reset the Test Name
                }
            }
        }

        public ICATCommand StartOver { get { return _startOverCmd; } }
        public ICATCommand RejectFiber { get { return _rejectFiberCmd; } }
        public ICATCommand NextFiber { get { return _nextFiberCmd; } }
        public event EventHandler StartedOver;
        public event EventHandler<ConsolidatedReportEventArgs> ReportProgressUpdated;

        #endregion IMultiFiberWorkflow implementation


        #region Auto Save stuff

        public string DataDirectory { get { return _dataDirectory.Value; } }

        public ICATCommand<string> SetDataDirectory { get { return _setDataDirectoryCmd; } }

        #endregion Auto Save stuff


        #region Command Implementations

        #region GoToFiberIndex

        /// <summary>
        /// The result is assigned before the name, so the name change re-labels the freshly loaded
        /// result. A missing result file yields null through GetResult, which also drops that index
        /// from the collection.
        /// </summary>
        protected virtual void GoToFiberIndexImpl(int index)
        {
            if (CanGoToFiberIndex(index) && index != CurrentFiberIndex)
            {
                CurrentInspectionResult = GetResult(index);
                CurrentTestName = _configuration.GetTestName(index);
                CurrentFiberIndex = index;
            }
        }

        #endregion GoToFiberIndex


        #region ClearInspectionResult

        /// <summary>
        /// TestedFiberCount is re-read from the collection rather than decremented, so deleting an
        /// index with no result leaves the count correct. The current result is cleared only when
        /// the deleted index is the one on screen.
        /// </summary>
        private void ClearInspectionResultImpl(int fiberIndex)
        {
            _results.Delete(fiberIndex);
            TestedFiberCount = _results.Count;

            if (fiberIndex == CurrentFiberIndex)
                CurrentInspectionResult = null;
        }

        #endregion ClearInspectionResult


        #region ViewCurrentInspection

        /// <summary>
        /// Switches to the inspected view of whatever CurrentInspectionResult holds, leaving the
        /// home state.
        /// </summary>
        protected virtual void ViewCurrentInspectionImpl()
        {
            IsLive = false;
            IsInspected = true;
            IsInHomeState = false;
        }

        #endregion ViewCurrentInspection


        #region RejectFiber

        /// <summary>
        /// Deletes the current index's result but keeps the index, so the same fiber is tested
        /// again in live video.
        /// </summary>
        private void RejectFiberImpl()
        {
            ClearInspectionResultImpl(CurrentFiberIndex);
            GoLiveImpl();
        }

        #endregion RejectFiber


        #region NextFiber

        /// <summary>
        /// Moves one index forward; with a fixed size N the index wraps, e.g. size 12 and index 11
        /// gives 12 % 12 = 0. If the target index already has a result it is shown inspected,
        /// otherwise live video resumes for a new test.
        /// </summary>
        private void NextFiberImpl()
        {
            int nextIndex = CurrentFiberIndex + 1;
            if (_configuration.FixedSize != null)                                               // for code safety
                nextIndex %= _configuration.FixedSize.Value;

            GoToFiberIndexImpl(nextIndex);
            if (CurrentInspectionResult == null)    // either after test or next fiber, go live
                GoLiveImpl();

            // Cleared after the move so a later selection change can queue another advance.
            _nextFiberCmdQueued = false;
        }

        #endregion NextFiber

        #endregion Command Implementations


        #region State Management

        /// <summary>
        /// The label is just the current fiber name.
        /// </summary>
        protected virtual LocalizedString GetCurrentUILabel()
        {
            return new LocalizedString(CurrentTestName);
        }

        /// <summary>
        /// IsInHomeState becomes true only when no fiber has a stored result, so going live
        /// mid-session keeps the session open.
        /// </summary>
        protected override void GoLiveImpl()
        {
            IsInspected = false;

            // Video is started only when a microscope is selected; the live flag is set either
            // way.
            if (MPCSelector.SelectedMicroscope != null)
                MPCSelector.SelectedMicroscope.StartVideo();

            IsLive = true;
            IsInHomeState = TestedFiberCount == 0;
        }

        /// <summary>
        /// nested multi-fiber workflow inherits ArchiveImpl() from TestWorkflow
        /// </summary>
        /// <param name="filePath"></param>
        protected override void ArchiveImpl(string filePath, string comments)
        {
            // The microscope's unique ID names a report subfolder; for other microscope types it
            // stays empty and Path.Combine ignores it.
            string microARSN = "";
            if (MPCSelector.SelectedMicroscope is SCFMicroscope)
            {
                SCFMicroscope scm = (SCFMicroscope)MPCSelector.SelectedMicroscope;
                microARSN = scm.UniqueID;
            }

            // An empty path means the user chooses the file; a cancelled dialog returns before any
            // report is written.
            if (filePath.IsNullOrEmpty())
            {
                // get archive file name
                FileDialogParams p = new FileDialogParams();
                p.InitialFileName = GetSuggestedArchiveFileName();
                p.Filter = "Html Files (*.html)|*.html" + "|PDF Files (*.pdf)|*.pdf";
                // File dialog filter indices are 1-based: 1 selects the HTML entry and 2 the PDF
                // entry, matching the configured format.
                p.FilterIndex = _reportingSettings.Format == ReportFormat.Html ? 1 : 2;

                string saveDir = GetSaveDirectory(microARSN);
                if (saveDir != null)
                {
                    if (!Directory.Exists(saveDir))
                        Directory.CreateDirectory(saveDir);
                    p.InitialDirectory = saveDir;
                }

                filePath = _container.Resolve<IFileDialogService>().GetSaveFilePath(p);
                if (filePath.IsNullOrEmpty()) return;
                OnDeviceSaved(microARSN);
            }

            // A relative path is placed under the report folder and the microscope's ID subfolder,
            // or under the AlmeTra XML folder for that BT edition layout.
            if (!Path.IsPathRooted(filePath))
            {
                if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.AlmeTraXML)
                    filePath = Path.Combine(SyncAgentPaths.AlmeTraXmlDir, filePath);
                else
                    filePath = Path.Combine(_reportingSettings.Folder, microARSN, filePath);
            }

            // After the report is written, the session is ended through the StartOver command.
            DoGroupReport(filePath);
            StartOver.Execute();
        }

        /// <summary>
        /// Names the report after the job definition with the configured format as extension, e.g.
        /// job "A1" with PDF format gives "A1.pdf". Returns null for configurations that are not a
        /// FiberMap, leaving the dialog without a suggested name.
        /// </summary>
        protected virtual string GetSuggestedArchiveFileName()
        {
            var mapConfig = _configuration as FiberMap;
            if (mapConfig != null)
            {
                return mapConfig.JobDefinitionName + "." + _reportingSettings.Format.ToString().ToLower();
            }
            return null;
        }

        /// <summary>
        /// Called after a successful test. It attaches comments and user info to the result, makes
        /// it current, switches to the inspected view, stores it at the current index, posts a
        /// status message and writes it to the cache.
        /// </summary>
        protected override void OnInspectionSuccess(CombinedInspectionResult result)
        {
            // Comments typed before the test are carried into the new result; setting
            // CurrentInspectionResult below reads them back from it.
            result.Comments = CurrentTestComments;
            result.AuxInfoPersistent.Set("USERINFO", _userInfoStore.GetUserInfo());

            LastInspectionResult = result;

            // set the current result
            CurrentInspectionResult = result;

            IsFrozen = false;
            IsLive = false;
            IsInspected = true;
            IsInHomeState = false;

            // For this microscope type the result also carries JSON metadata; a single-fiber
            // result always reports "1 passed" or "1 failed".
            if (MPCSelector.SelectedMicroscope is SCFMicroscope)
            {
                string resolution = "NA,NA,NA";
                string microARSN = "";

                StrataSyncDevice curStrataSyncDevice = new StrataSyncDevice((SCFMicroscope)MPCSelector.SelectedMicroscope);
                PropertyMap pm = new PropertyMap();
                AppUtils.WriteCommonMetadata("TESTDATA.Inspection Report", _userInfoStore.GetUserInfo(), result.InspectionTimeStamp, resolution, microARSN, curStrataSyncDevice, pm);
                pm.SetString("OverallResult", result.CombinedEvaluation.PassesAll ? "pass" : "fail");
                pm.SetString("ResultDetails", result.CombinedEvaluation.PassesAll ? "1 passed" : "1 failed");
                pm.SetString("ProfileName", MPCSelector.SelectedProfile.Name);

                result.AuxInfoPersistent.Set("JSONData", pm.ToJSONString(false));
            }

            // store the result
            _results.Set(CurrentFiberIndex, result);
            // The count comes from the collection, so retesting an index that already had a result
            // leaves the count unchanged.
            TestedFiberCount = _results.Count;

            // Status priority: high-magnification core saturation first, then low-magnification
            // saturation reported as CLAD_SATURATION, otherwise the fiber name.
            if (LastInspectionResult.HighMagResult != null && !LastInspectionResult.HighMagResult.Evaluation.PassesCoreSaturation)
                _statusMsgHandler.PostMessage(ErrorCode.CORE_SATURATION);

            else if (LastInspectionResult.LowMagResult != null && !LastInspectionResult.LowMagResult.Evaluation.PassesCoreSaturation)
                _statusMsgHandler.PostMessage(ErrorCode.CLAD_SATURATION);

            else _statusMsgHandler.PostText(CurrentTestName);

            // Writing the item and its aux info to the cache folder lets a crash or restart resume
            // with this result through GoToLastSavedState.
            _results.CacheCurrentItem();
            _results.CacheAuxInfo();
        }


        /// <summary>
        /// Always null for this workflow.
        /// </summary>
        public override FCProImage LastCapturedImage
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Always false for this workflow.
        /// </summary>
        public override bool IsArchived
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The getter always reports false; assignments in this class still go to the base setter.
        /// </summary>
        public override bool IsFrozen
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Starts a new session: fresh cache folder and reporting engine, pending configuration
        /// applied, counts reset, fiber 0 selected and live video started. Listeners are told
        /// whether the previous session was saved before that flag resets.
        /// </summary>
        public override void GoToHomeState()
        {
            // The old engine's cached results are cleared before it is replaced.
            if (_reportingEngine != null)
                _reportingEngine.ClearResultCache();

            // Set a new cache directory
            string cacheDir = GetNextCacheDir();
            // The ".current" file holds the active cache folder path so GoToLastSavedState can
            // find it after a restart.
            File.WriteAllText(Path.Combine(_wipDir, ".current"), cacheDir, Encoding.UTF8);

            _reportingEngine = new InspectionReport(cacheDir);

            // This handler unsubscribes itself from the engine after one completion.
            _reportingEngine.WriteToDiskCompleted += reportingEngine_WriteToDiskCompleted;

            _reportingEngine.ConsolidatedReportProgressUpdated += reportingEngine_ProgressUpdated;

            // The new engine owns the result collection; _results points at it so commands and the
            // engine share one set.
            _results = _reportingEngine.InspectionResults;

            _configuration = _nextConfig;

            CurrentInspectionResult = null;

            // The old count is captured before the reset so a discarded session can be tracked
            // with its size below.
            int oldCount = TestedFiberCount;
            TestedFiberCount = 0;
            CurrentTestName = _configuration.GetTestName(0); // reset the Test Name
            CurrentFiberIndex = 0;

            GoLiveImpl();
            // GoLiveImpl already sets this with a zero count; set again so the home state holds
            // whatever GoLiveImpl did.
            IsInHomeState = true;

            // The EventArgs<bool> carries _reportSaved, which is reset only after this call.
            if (StartedOver != null)
                StartedOver(this, new DotNetCommons.EventArgs<bool>(_reportSaved));

            // Sessions with results that never went to a report are tracked as discarded, e.g.
            // "count_3" for three fibers.
            if (!_reportSaved && oldCount > 0)
            {
                ActivityMonitor.Instance.TrackEvent("Inspection", "Discard Report",
                    "count_" + MiscUtils.ToInvariantString(oldCount));
            }

            _reportSaved = false;
            _opmReadingCount = 0;

            // DataDirectory is updated last so observers see the new folder only after the session
            // is reset.
            _dataDirectory.Value = cacheDir;
        }

        /// <summary>
        /// Reopens the cache folder named in ".current" and asks the user whether to resume. If the
        /// pointer file is missing, unreadable, or names a folder that no longer exists, a new
        /// session starts instead.
        /// </summary>
        public void GoToLastSavedState()
        {
            string dirCache = Path.Combine(_wipDir, ".current");

            string cacheDir = null;
            try
            {
                if (File.Exists(dirCache))
                {
                    // The file text is used as-is as the folder path, exactly as GoToHomeState and
                    // SetDataDirectoryImpl wrote it.
                    cacheDir = File.ReadAllText(dirCache);
                    if (!Directory.Exists(cacheDir))
                        cacheDir = null;
                }
            }
            catch { }

            if (cacheDir != null)
                SetDataDirectoryImpl(cacheDir, true);
            else
                GoToHomeState();
        }

        /// <summary>
        /// Action of the SetDataDirectory command: switches folders without the resume prompt.
        /// </summary>
        protected virtual void SetDataDirectoryImpl(string cacheDir)
        {
            SetDataDirectoryImpl(cacheDir, false);
        }

        /// <summary>
        /// Opens an existing cache folder as the session. With no stored results it resets to a new
        /// session. Otherwise it moves to the index after the highest stored one, and optionally
        /// asks the user to confirm resuming, now or once the main window is up.
        /// </summary>
        protected virtual void SetDataDirectoryImpl(string cacheDir, bool confirmResume)
        {
            // the current data directory should always exist, as long as the app
            // does not crash. If for some reason the directory is missing, simply
            // start over with a new directory.

            if (!_autoSaveState)
            {
                // If (delete) auto-save is off, previously saved data is discarded, and
                // we restart a new session. Old test results are deleted to conserve
                // hard disk space.
                // If auto-save is off but the results have been saved to a report, user
                // can save state manually.

                if (_results.CacheDirectory != cacheDir)
                {
                    // The old folder's results and files are removed only when switching to a
                    // different folder; file errors are swallowed.
                    _results.DeleteAll();
                    try
                    {
                        MiscUtils.DeleteDirectory(_results.CacheDirectory);
                    }
                    catch { } // ignore file IO error
                }
            }

            // The pointer file is updated before loading, so the chosen folder is what a later
            // restart reopens.
            File.WriteAllText(Path.Combine(_wipDir, ".current"), cacheDir, Encoding.UTF8);
            // A new collection is built over the folder, and the reporting engine is pointed at it
            // so a report includes exactly these results.
            _results = new InspectionResultCollection(cacheDir);
            _reportingEngine.InspectionResults = _results;
            _configuration = _nextConfig;

            TestedFiberCount = _results.Count;
            // An empty folder behaves like a fresh start; GoToHomeState opens its own new cache
            // folder, and DataDirectory is then set back to the requested one.
            if (TestedFiberCount == 0)
            {
                GoToHomeState();
                _dataDirectory.Value = cacheDir;
                return;
            }

            // Math.Max keeps the base index at 0 or above; the resume prompt names the fiber after
            // the highest tested one.
            int lastIndex = Math.Max(0, _results.GreatestIndex);
            if (confirmResume)
            {
                // delay ConfirmResume() until main window is shown
                if (!_container.Resolve<IRuntimePropertyScope>().Root.GetProperty<bool>("IsFirstWindowShown"))
                {
                    // Before the main window exists the prompt is deferred to the first-window
                    // event; the token stops a second registration. State restoration below still
                    // runs immediately.
                    if (_firstWindowHandlerToken == null)
                        _firstWindowHandlerToken = _firstWindowShownEvent.AddHandler(ConfirmResume);
                }
                else
                {
                    // While setup is open the prompt is posted asynchronously; otherwise it is
                    // shown now, and a declined resume, which has already reset the session, ends
                    // this method.
                    if (_container.Resolve<IShellWindowModel>().IsSetupOpen)
                        _threadMarshaller.InvokeAsync(new Action(ConfirmResume));
                    else if (!ConfirmResume(TestedFiberCount, _configuration.GetTestName(lastIndex + 1)))
                        return;
                }
            }

            // The next untested index, clamped to the last slot of a fixed-size map: e.g. size 12
            // with greatest index 4 gives 5, but with greatest index 11 gives min(11, 12) = 11.
            int idx = lastIndex + 1;
            if (_configuration.FixedSize != null)
                idx = Math.Min(_configuration.FixedSize.Value - 1, idx);
            CurrentFiberIndex = idx;

            // GoToFiberIndexImpl(CurrentFiberIndex) would set GoLive overwriting loaded result
            CurrentInspectionResult = LastInspectionResult = GetResult(CurrentFiberIndex);
            CurrentTestName = _configuration.GetTestName(CurrentFiberIndex);

            IsFrozen = false;
            // If the chosen index already has a result, as when clamped onto a tested last slot,
            // the workflow opens inspected; otherwise live.
            IsLive = CurrentInspectionResult == null;
            IsInspected = !IsLive;
            IsInHomeState = false;

            _dataDirectory.Value = cacheDir;
        }

        /// <summary>
        /// Parameterless form used by deferred calls; by then CurrentTestName already holds the
        /// restored fiber's name.
        /// </summary>
        private void ConfirmResume()
        {
            ConfirmResume(TestedFiberCount, CurrentTestName);
        }

        /// <summary>
        /// Asks whether to continue the stored session. Answering No deletes all results and the
        /// cache folder, ignoring file errors, and starts a new session. Either answer is tracked
        /// with the fiber count, and the method returns whether the session was kept.
        /// </summary>
        private bool ConfirmResume(int testedFiberCount, string currentTestName)
        {
            string msg = LocalizationExtensions.Localize("ConfirmResumeConsolidatedReport").FormatAux(testedFiberCount, currentTestName);
            bool resume;
            if (_msgBoxService.Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No) == MessageBoxResponse.No)
            {
                _results.DeleteAll();
                try
                {
                    MiscUtils.DeleteDirectory(_results.CacheDirectory);
                }
                catch { } // ignore file IO error

                GoToHomeState();

                resume = false;
            }
            else resume = true;

            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("count", MiscUtils.ToInvariantString(testedFiberCount));
            properties.Add("resumed", resume ? "true" : "false");
            ActivityMonitor.Instance.TrackEvent("Inspection", "On Resume Multi-fiber Workflow", properties);

            return resume;
        }
        #endregion State Management


        #region Helpers

        /// <summary>
        /// Gets the result at index. It will update the result cache to find
        /// uncached result location.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private CombinedInspectionResult GetResult(int index)
        {
            // Looks up the index in the collection; a failed lookup also deletes the index from
            // the collection so later lookups and counts skip it. TestedFiberCount is not updated
            // here.
            CombinedInspectionResult result;
            bool fileExists = _results.TryGet(index, out result);

            if (!fileExists)
            {
                Logger.Warn("Failed to retreive CombinedInspectionResult at index {0} from disk, and therefore it was removed.", index);
                _results.Delete(index);
                return null;
            }

            return result;
        }

        /// <summary>
        /// One-shot handler: after the base handles completion it detaches from that engine,
        /// matching the fresh subscription GoToHomeState adds to each new engine.
        /// </summary>
        protected override void reportingEngine_WriteToDiskCompleted(object sender, WriteToDiskCompletedEventArgs e)
        {
            base.reportingEngine_WriteToDiskCompleted(sender, e);
            ((InspectionReport)sender).WriteToDiskCompleted -= reportingEngine_WriteToDiskCompleted;
        }

        /// <summary>
        /// Re-raises engine progress with the workflow as sender, so listeners need not track
        /// engine replacement.
        /// </summary>
        private void reportingEngine_ProgressUpdated(object sender, ConsolidatedReportEventArgs e)
        {
            if (ReportProgressUpdated != null)
                ReportProgressUpdated(this, e);
        }

        /// <summary>
        /// Writes the consolidated report of all stored results to filePath. If a listener handles
        /// the archive-started event, nothing else is done. Otherwise video is paused, the engine
        /// is configured, device metadata and overall pass/fail are prepared for this microscope
        /// type, and the save is awaited.
        /// </summary>
        protected virtual void DoGroupReport(string filePath)
        {
            CATEventArgs evtArgs = new CATEventArgs(this);
            _reportArchiveStartedEvent.RaiseEvent(evtArgs);
            if (evtArgs.Handled)
                return; // event handled (may not have been a user archive operation). Nothing left to do.

            // Video state is recorded before stopping so it can be restarted after the save.
            bool wasVideoRunning = MPCSelector != null && MPCSelector.SelectedMicroscope != null && MPCSelector.SelectedMicroscope.VideoState == VideoState.Running;

            try
            {
                // The busy flag is cleared in the finally block even when the save throws. The
                // video restart and _reportSaved are reached only when the save returns normally.
                _appStatus.IsBusy = true;

                if (wasVideoRunning)
                    MPCSelector.SelectedMicroscope.StopVideo();

                UserInfo ui = _userInfoStore.GetUserInfo();
                _reportingEngine.ReportLayout = ReportLayout.Consolidated;
                _reportingEngine.UserInfo = ui;
                // Clearing the single result makes the consolidated layout draw from the engine's
                // result collection.
                _reportingEngine.CombinedInspectionResult = null;
                _reportingEngine.SelectedMicroscope = _mpcSelector.SelectedMicroscope;
                _reportingEngine.PDFPassword = GetPDFPassword();

                ReportFormat format = _reportingSettings.Format;
                // The file extension overrides the configured format, case-insensitively; e.g.
                // "report.PDF" becomes PDF even when settings say HTML. Any other extension keeps
                // the settings format.
                string ext = Path.GetExtension(filePath).ToLowerInvariant();
                if (ext == ".pdf")
                    format = ReportFormat.Pdf;
                else if (ext == ".html")
                    format = ReportFormat.Html;

                if (format == ReportFormat.Pdf)
                {
                    // PDF detail options come from settings except in the ATT edition, where
                    // detailed reports and merging are turned off.
                    if (FCProEnvironment.IsATTEdition) // don't use settings defaults for ATT edition
                    {
                        _reportingEngine.GenerateDetails = false;
                        _reportingEngine.MergePDFs = false;
                    }
                    else
                    {
                        _reportingEngine.GenerateDetails = _reportingSettings.GenerateDetailedReports;
                        _reportingEngine.MergePDFs = _reportingSettings.MergeDetailsToOneDoc;
                    }
                }

                bool saveSupportFiles = _reportingSettings.SaveSupportFiles;

                if (MPCSelector.SelectedMicroscope is SCFMicroscope)
                {
                    SCFMicroscope microscope = (SCFMicroscope)MPCSelector.SelectedMicroscope;
                    // Device metadata lives under the report folder in a subfolder named by the
                    // microscope's unique ID.
                    string baseDir = Path.Combine(_reportingSettings.Folder, microscope.UniqueID);

                    if (!Directory.Exists(baseDir))
                        Directory.CreateDirectory(baseDir);

                    StrataSyncDevice curStrataSyncDevice = new StrataSyncDevice(microscope);
                    string jsonPath = Path.Combine(baseDir, "StrataSync\\DeviceInfo.json");
                    // Existing device info is loaded first, so only user info and paths are
                    // refreshed before it is written back.
                    if (File.Exists(jsonPath))
                    {
                        curStrataSyncDevice.readFromFile(jsonPath);
                    }

                    UserInfo User = _userInfoStore.GetUserInfo();
                    curStrataSyncDevice.fillInUserInfo(User);

                    DirectoryInfo ImportDir = Directory.GetParent(filePath);
                    curStrataSyncDevice.ImportDirPath = ImportDir.FullName;
                    curStrataSyncDevice.BaseDirPath = baseDir;

                    curStrataSyncDevice.writeToFile();

                    #region CalculateOverallStatus

                    // Folds every stored result's pass/fail into one overall status; indices whose
                    // result cannot be loaded or evaluated are skipped.
                    OverallResult curOverallResult = new OverallResult();
                    foreach (int curKey in _reportingEngine.InspectionResults.Indices)
                    {
                        //Inspections in consolidated reporting engine
                        CombinedInspectionResult result;
                        _reportingEngine.InspectionResults.TryGet(curKey, out result);
                        if (result != null)
                        {
                            EvaluationResult eval = ReportUtils.GetEvaluationResult(result);
                            if (eval != null)
                            {
                                curOverallResult.Update(eval.PassesAll ? "PASS" : "FAIL");
                            }
                        }
                    }
                    #endregion CalculateOverallStatus
                    _reportingEngine.ConsolidatedJSONData = CreateJsonString(ui, curOverallResult, new StrataSyncDevice(microscope));
                }

                // The last stored index is used for tracking. With no results LastOrDefault gives
                // 0, and the lookup may yield null.
                int curResultKey = _reportingEngine.InspectionResults.Indices.LastOrDefault();
                CombinedInspectionResult curCIR;
                _reportingEngine.InspectionResults.TryGet(curResultKey, out curCIR);

                _reportingEngine.MergePDFsInBackground = false;
                // The current item is flushed to the cache before the engine reads the stored
                // results.
                _reportingEngine.InspectionResults.CacheCurrentItem();
                // Run through PseudoWaitHandle.RunAndWaitThrow so this method continues only after
                // the save has finished.
                PseudoWaitHandle.RunAndWaitThrow(
                    () => FCProCore.App.SaveInspectionReport(_reportingEngine, filePath, format, saveSupportFiles)
                    );

                _reportSaved = true;
                TrackSaveReport(TestedFiberCount, _opmReadingCount, curCIR);

                if (wasVideoRunning)
                    MPCSelector.SelectedMicroscope.StartVideo();
            }
            finally
            {
                _appStatus.IsBusy = false;
            }

        }

        /// <summary>
        /// Builds group-level JSON metadata with "NA" resolution values, an empty serial, the
        /// current time as timestamp and the aggregated overall result.
        /// </summary>
        private string CreateJsonString(UserInfo groupUserInfo, OverallResult overallResult, StrataSyncDevice device)
        {
            string resolution = "NA,NA,NA";
            string microARSN = "";

            PropertyMap pm = new PropertyMap();
            AppUtils.WriteCommonMetadata("TESTDATA.Inspection Report", groupUserInfo, DateTime.Now, resolution, microARSN, device, pm);
            pm.SetString("OverallResult", overallResult.Result());
            pm.SetString("ResultDetails", overallResult.DetailedResult());

            return pm.ToJSONString(false);
        }

        /// <summary>
        /// Before software setup commits, detects changes that could cost unsaved results: leaving
        /// the MultiDoc layout, or switching the capture button to save-path behavior under
        /// MultiDoc. Either change counts only once fibers have been tested. With auto-save the
        /// results are flushed to cache; otherwise the user is asked.
        /// </summary>
        private void OnPreviewSoftwareSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
            if (!IsSelected) return;
            if (e.Arg.Source is SoftwareSetup && e.Arg.CommitChanges)
            {
                SoftwareSetup ss = e.Arg.Source as SoftwareSetup;

                bool warnForMultiDocs = false;
                bool warnForAutoFocusCapture = false;

                ReportOptionsSetup roSetup = ss.Children.OfType<ReportOptionsSetup>().FirstOrDefault();
                MicroscopeSetup microscopeSetup = ss.Children.OfType<MicroscopeSetup>().FirstOrDefault();

                if (roSetup != null)
                {
                    IReporting oldSettings = _reportingSettings, newSettings = roSetup.Settings;
                    if (oldSettings.Layout == ReportLayout.MultiDoc && newSettings.Layout != ReportLayout.MultiDoc && TestedFiberCount > 0)
                        warnForMultiDocs = true;
                }
                if (microscopeSetup != null)
                {
                    IMicroscope oldMicroscopeSettings = _container.Resolve<IMicroscope>(), newMicroscopeSettings = microscopeSetup.MicroscopeSettings;
                    if (_reportingSettings.Layout == ReportLayout.MultiDoc && oldMicroscopeSettings.CaptureButtonBehavior == MicroscopeBase.ButtonBehavior.MediaCapture && newMicroscopeSettings.CaptureButtonBehavior == MicroscopeBase.ButtonBehavior.SetSavePath && TestedFiberCount > 0)
                        warnForAutoFocusCapture = true;
                }

                if (_autoSaveState)
                {
                    if (warnForMultiDocs || warnForAutoFocusCapture)
                    {
                        // No need to warn users, since unsaved test results will be saved to work folder, and no data is lost.
                        _results.CacheCurrentItem();
                        _results.CacheAuxInfo();
                    }
                }
                else
                {
                    if (warnForMultiDocs)
                    {
                        string msg = TranslationTables.Lookup("ReportOpts/UnsavedTestsWarning");
                        MessageBoxResponse res = _msgBoxService.Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Warning);
                        // Any answer other than Yes marks the event handled, which is how this
                        // preview handler vetoes the change.
                        e.Handled = res != MessageBoxResponse.Yes;
                    }
                    else if (warnForAutoFocusCapture)
                    {
                        string msg = TranslationTables.Lookup("UnsavedTestsWarning");
                        MessageBoxResponse res = _msgBoxService.Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Warning);
                        e.Handled = res != MessageBoxResponse.Yes;
                    }
                }
            }
        }

        /// <summary>
        /// Before the window closes: with auto-save, results are flushed to cache and closing goes
        /// ahead. Otherwise, with tested fibers, the window is brought forward and the user must
        /// confirm. Yes deletes the cache folder and logs any error; No marks the event handled to
        /// keep the window open.
        /// </summary>
        private void OnPreviewWindowClosed(CATEventArgs e)
        {
            if (!IsSelected) return;

            if (_autoSaveState)
            {
                _results.CacheCurrentItem();
                _results.CacheAuxInfo();
                return;
            }

            if (TestedFiberCount > 0)
            {
                _container.Resolve<IEventScope>().Root.GetRaisableEvent<object>(EventIDs.Application.ActivateWindow).RaiseEvent(this);

                string msg = TranslationTables.Lookup("ExitMultiTestWarning");
                MessageBoxResponse r = _msgBoxService.Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Warning);
                if (r == MessageBoxResponse.Yes)
                {
                    if (_results != null && Directory.Exists(_results.CacheDirectory))
                    {
                        try
                        {
                            MiscUtils.DeleteDirectory(_results.CacheDirectory);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error clearing cache directory", ex);
                        }
                    }
                }
                else e.Handled = true;
            }
        }

        /// <summary>
        /// After job info is committed while live, the current fiber name is re-read because the
        /// configuration's names may have changed.
        /// </summary>
        protected override void OnSoftwareSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
            base.OnSoftwareSetupClosed(e);
            if (!IsSelected) return;

            if (e.Arg.CommitChanges && e.Arg.Source is JobInfoSetup && IsLive)
            {
                CurrentTestName = _configuration.GetTestName(CurrentFiberIndex);
            }
        }

        /// <summary>
        /// Maps capture, focus and magnification buttons per state. Live: capture tests, focus
        /// autofocuses, both autofocus and maybe test. Frozen: capture saves, focus goes live.
        /// Inspected: capture or focus advances, magnification alone toggles magnification. The
        /// event is marked handled whenever the workflow is active, even if no branch acts.
        /// </summary>
        protected override void OnMicroscopeButtonPressed(CATEventArgs<ButtonEventArgs> args)
        {
            if (!IsActive) return;                                   // application is not visible

            args.Handled = true;

            bool cap, foc, mag;
            cap = args.Arg.CaptureButtonPressed;
            foc = args.Arg.FocusButtonPressed;
            mag = args.Arg.MagnificationButtonPressed;

            if (IsLive)
            {
                if (cap && !foc)
                {
                    TestFiberOnMicButtonPress();
                }
                else if (foc && !cap)
                {
                    _liveMicControls.RunAutoFocus.Execute();
                }
                else if (cap)
                {
                    // Both buttons together: when the autofocus setting does not test by itself,
                    // autofocus runs to completion via ExecuteNow and then the fiber is tested.
                    // Otherwise only autofocus is started.
                    if (foc)
                    {
                        if (!_microscopeSettings.AutoFocus.TestOnAutoFocus)
                        {
                            //wait for autofocus to complete
                            _liveMicControls.RunAutoFocus.ExecuteNow();

                            //test the fiber
                            TestFiberOnMicButtonPress();
                        }
                        else
                        {
                            //run the autofocus
                            _liveMicControls.RunAutoFocus.Execute();
                        }
                    }
                }
            }
            else if (IsFrozen)
            {
                if (cap && !foc)
                {
                    SaveImage.Execute(null);
                }
                else if (foc && !cap)
                {
                    GoLive.Execute();
                }
                else if (cap)
                {
                    if (foc)
                    {
                        GoLive.Execute();
                    }
                }
            }
            else if (IsInspected)
            {
                // Capture takes precedence over magnification when both are pressed.
                if (cap || foc)
                {
                    NextFiber.Execute();
                }
                else if (mag)
                {
                    InspectionDocumentModel.ToggleMagnification.Execute();
                }
            }
        }

        /// <summary>
        /// Virtual so derived workflows can change what a capture press does; here it runs the
        /// TestFiber command.
        /// </summary>
        protected virtual void TestFiberOnMicButtonPress()
        {
            TestFiber.Execute();
        }

        protected override void OnFiberInserted(CATEventArgs args)
        {
            // While this workflow is active, the handler also runs when the microscope does not
            // autofocus on insert by itself.
            if (IsActive && this.MPCSelector.SelectedMicroscope != null &&
                ((this.MPCSelector.SelectedMicroscope.SupportsAutoFocus && _microscopeSettings.AutoFocus.RunOnInsert)
                || !_mpcSelector.SelectedMicroscope.SupportsAutoFocusOnInsert))
            {
                // A fiber inserted while not live first moves to the next fiber synchronously, so
                // the autofocus and following test apply to the new index.
                args.Handled = true;
                if (!IsLive)
                    NextFiber.ExecuteNow();
                _liveMicControls.RunAutoFocus.Execute();
                ActivityMonitor.Instance.TrackEvent("Inspection", "Fiber Inserted", "AutoFocusOnInsert");
            }
        }

        /// <summary>
        /// Advances to the next fiber when the microscope autofocused on insert by itself while a
        /// result was on screen.
        /// </summary>
        protected override void OnAutoFocusedOnFiberInserted(CATEventArgs args)
        {
            if (IsActive && !IsLive)
            {
                NextFiber.Execute();
            }
        }

        /// <summary>
        /// A new microscope, calibration or profile while not live queues one NextFiber, guarded by
        /// _nextFiberCmdQueued.
        /// </summary>
        protected override void OnSelectedMicChanged()
        {
            base.OnSelectedMicChanged();

            if (!IsLive && !_nextFiberCmdQueued)
            {
                _nextFiberCmdQueued = true;
                _nextFiberCmd.Execute();
            }

            // For this hardware type the device is sent the "SAVEBUTTONMODE NOTIFY" command string
            // on each microscope change.
            if (_curSCFMic != null && _curSCFMic.DolphinDevHost.HardwareType == SmartClassFiber.DolphinHardwareType.MicroInspector)
            {
                _curSCFMic.DolphinDevHost.SendCommand("SAVEBUTTONMODE NOTIFY");
            }
        }

        protected override void OnSelectedCalChanged()
        {
            if (!IsLive && !_nextFiberCmdQueued)
            {
                _nextFiberCmdQueued = true;
                _nextFiberCmd.Execute();
            }
        }

        protected override void OnSelectedProfileChanged()
        {
            if (!IsLive && !_nextFiberCmdQueued)
            {
                _nextFiberCmdQueued = true;
                _nextFiberCmd.Execute();
            }
        }

        private void OnOPMReadingsLogged(CATEventArgs<OPM.ReadingsLoggedEventArgs> e)
        {
            // Readings count only when the report-linking setting is on.
            if (_reportingSettings.LinkOPMWithReport)
                _opmReadingCount++;
        }

        /// <summary>
        /// Going live from the microscope discards the current fiber's result through RejectFiber
        /// and stays on the same index.
        /// </summary>
        protected override void OnMicroscopeGoLive()
        {
            RejectFiber.Execute();
        }

        #endregion Helpers

        // replay event handlers
        protected override void curBTMDevHost_SaveButtonPressed(object sender, EventArgs e)
        {
            // The save button on this device advances to the next fiber.
            NextFiber.Execute();
        }
    }
}
