using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.CustomerAnalytics;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SST;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OverallResult = EVTARA.FIT.FiberChek.Inspection.OverallResult;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    #region Class JobWorkflow

    /// <summary>
    /// 
    /// </summary>
    public class JobWorkflow : InspectionWorkflow, IJobWorkflow
    {
        // Keep a separate flag from the observable props to indicate whether initialization
        // is complete, or at least far enough such that our OnPropChanged callbacks can start
        // doing stuff. 
        // (this was added to support the integration stuff, but is sort of a kludge)
        protected bool _initialized;

        protected ObservableProperty<bool> _isStartedProp;
        protected ObservableProperty<string> _jobNameProp;
        protected ObservableProperty<string> _dataDirectory;
        protected ITestLabelProvider _labelProvider;

        // Fiber Navigation Data
        protected ObservableProperty<int> _currentTestCountProp;
        protected CATActionCommand<int> _goToFiberIndexCmd;
        protected CATActionCommand<int> _clearInspectionResultCmd;
        protected CATActionCommand _viewCurrentInspectionCmd;

        // Current fiber
        protected CATActionCommand _rejectFiberCmd;
        protected CATActionCommand _nextFiberCmd;
        // Current fiber props
        protected ObservableProperty<int> _curFiberIndexProp;
        protected ObservableProperty<bool?> _curTestResultProp;
        protected ObservableProperty<string> _curTestNameProp;
        protected ObservableProperty<string> _curTestCommentsProp;



        // Callbacks from elsewhere (e.g., control panel) may change the index more than once
        // during idle;  this allows us to only reset the name / comments once.
        protected bool _currentIndexChanging;
        protected CATActionCommand _finishJobCmd;
        protected CATActionCommand _discardJobCmd;
        protected CATActionCommand _saveAndCloseJobCmd;

        protected InspectionResultCollection _results;
        protected bool _reportSaved;

        protected int _opmReadingCount;

        private bool _nextFiberCmdQueued = false;

        private JobInfo _jobInfo;
        private IUserInfo _jobUserInfo;
        private BusyItem _groupReportBusyItem;
        private CanExecuteStrategy _isNotSidewinderStgy;

        private static ILogger _Logger;
        private static ILogger _PropertyLogger;
        private static ILogger _CommandLogger;

        protected override ILogger Logger
        {
            get { return _Logger; }
        }

        protected override ILogger PropertyLogger
        {
            get { return _PropertyLogger; }
        }

        protected override ILogger CommandLogger
        {
            get { return _CommandLogger; }
        }


        #region CTOR

        /// <summary>
        /// 
        /// </summary>
        /// <param name="container"></param>
        /// <param name="mpcSelector"></param>
        /// <param name="userInfoStore"></param>
        /// <param name="noteSvc"></param>
        /// <param name="eventScope"></param>
        /// <param name="msgBoxSvc"></param>
        public JobWorkflow(IUnityContainer container, IMPCSelector mpcSelector,
                           IUserInfoStore userInfoStore, INotificationService noteSvc,
                           IEventScope eventScope, IMessageBoxService msgBoxSvc)
            : base(container, mpcSelector, userInfoStore, noteSvc, msgBoxSvc)
        {
            // Base class was not yet initialized before calling virtual methods
            if (Logger == null)
            {
                ILoggerFactory loggerFactory = _container.Resolve<ILoggerFactory>();
                _Logger = loggerFactory.CreateLogger("JobWorkflow");
                _PropertyLogger = loggerFactory.CreateLogger("JobWorkflow.ObservableProperty");
                _CommandLogger = loggerFactory.CreateLogger("JobWorkflow.Command");
            }

            // Now define cmds

            PropertyEvaluator<bool> goLiveEval = new PropertyEvaluator<bool>();
            goLiveEval.EvaluateFunction = delegate()
            {
                // Going live needs a selected microscope and is offered only while not already
                // live.
                return ((IMicroscopeSelector)MPCSelector).SelectedMicroscope != null &&
                       !IsLive;
            };
            // 13361
            goLiveEval.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            goLiveEval.AddPropertyTrigger(this, "IsLive");
            _goLiveCmd.ConfigureCanExecuteStrategy(goLiveEval);


            // Custom logic for the TestFiber cmd
            PropertyEvaluator<bool> testFiberEval = new PropertyEvaluator<bool>();
            testFiberEval.EvaluateFunction = delegate()
            {
                // Be generous; just require a mic and live
                if (!IsActive || !IsLive)
                    return false;

                IMicroscope mic = ((IMicroscopeSelector)_mpcSelector).SelectedMicroscope;
                SCFMicroscope scfMic = mic as SCFMicroscope;

                //ENAB-11303
                if (mic != null && mic.SupportsInspection && !mic.IsNotResponding
                    && (scfMic == null || (scfMic.IsUSBVideoEnabled && scfMic.IsPassFailEnabled)))
                {
                    // ENAB-14370
                    if (_mpcSelector.SelectedCalibration != null)
                    {
                        return _mpcSelector.SelectedProfile != null;
                    }
                }

                return false;
            };
            testFiberEval.AddPropertyTrigger(this, "IsActive");
            testFiberEval.AddPropertyTrigger(this, "IsLive");
            testFiberEval.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            testFiberEval.AddPropertyTrigger(_mpcSelector, "SelectedCalibration");
            testFiberEval.AddPropertyTrigger(_mpcSelector, "SelectedProfile");         // Q276735-01
            _testFiberCmd.ConfigureCanExecuteStrategy(testFiberEval);

            // Archive command needs to be configured for proper canExec enable
            PropertyEvaluator<bool> archiveEval = new PropertyEvaluator<bool>();
            archiveEval.EvaluateFunction = delegate()
            {
                // Archiving is enabled only when at least one fiber has been tested.
                return IsActive && TestedFiberCount > 0;
            };
            archiveEval.AddPropertyTrigger(this, "IsActive");
            archiveEval.AddPropertyTrigger(this, "TestedFiberCount");
            _archiveCmd.ConfigureCanExecuteStrategy(archiveEval);

            eventScope.Root.GetEvent<ReadingsLoggedEventArgs>(EventIDs.Application.OPMReadingsLogged).AddHandler(OnOPMReadingLogged);

            // The inspection report needs to live the length of this workflow to obtain feedback from the microscope about
            // the OnWriteToDiskCompleted event.
            _reportingEngine = new InspectionReport();
            _reportingEngine.WriteToDiskCompleted += reportingEngine_WriteToDiskCompleted;

            // 13361 - Initialize all observable properties and CATCommands
            _isStartedProp = new ObservableProperty<bool>(this, "IsStarted", NotifyPropertyChanged, PropertyLogger, false);
            _jobNameProp = new ObservableProperty<string>(this, "JobName", NotifyPropertyChanged, PropertyLogger);
            _currentTestCountProp = new ObservableProperty<int>(this, "TestedFiberCount", NotifyPropertyChanged, PropertyLogger);

            _curFiberIndexProp = new ObservableProperty<int>(this, "CurrentFiberIndex", NotifyPropertyChanged, PropertyLogger, -1);
            _curTestResultProp = new ObservableProperty<bool?>(this, "CurrentTestResult", NotifyPropertyChanged, PropertyLogger);
            _curTestNameProp = new ObservableProperty<string>(this, "CurrentTestName", NotifyPropertyChanged, PropertyLogger);
            _curTestCommentsProp = new ObservableProperty<string>(this, "CurrentTestComments", NotifyPropertyChanged, PropertyLogger);

            _goToFiberIndexCmd = new CATActionCommand<int>(this, "GoToNextFiber", GoToFiberIndexImpl, CommandLogger);
            _clearInspectionResultCmd = new CATActionCommand<int>(this, "ClearInspectionResult", ClearInspectionResultImpl, CommandLogger);

            _finishJobCmd = new CATActionCommand(this, "FinishJob", FinishJobImpl, CommandLogger);
            _discardJobCmd = new CATActionCommand(this, "DicardJob", DiscardJobImpl, CommandLogger);
            _saveAndCloseJobCmd = new CATActionCommand(this, "SaveAndCloseJob", SaveAndCloseImpl, CommandLogger);
            _viewCurrentInspectionCmd = new CATActionCommand(this, "ViewCurrentInspection", ViewCurrentInspectionImpl, CommandLogger);

            // These all represent the same logic, so it can be stored in a single cmd
            PropertyEvaluator<bool> evaluateIsStartedFlag = new PropertyEvaluator<bool>();
            evaluateIsStartedFlag.EvaluateFunction = delegate() { return IsStarted; };
            evaluateIsStartedFlag.AddPropertyTrigger(this, "IsStarted");
            _finishJobCmd.ConfigureCanExecuteStrategy(evaluateIsStartedFlag);
            _discardJobCmd.ConfigureCanExecuteStrategy(evaluateIsStartedFlag);
            _saveAndCloseJobCmd.ConfigureCanExecuteStrategy(evaluateIsStartedFlag);

            PropertyEvaluator<bool> evaluateIfCanViewCurrentInsp = new PropertyEvaluator<bool>();
            evaluateIfCanViewCurrentInsp.EvaluateFunction = delegate() { return !IsInspected; };
            evaluateIfCanViewCurrentInsp.AddPropertyTrigger(this, "IsInspected");
            _viewCurrentInspectionCmd.ConfigureCanExecuteStrategy(evaluateIfCanViewCurrentInsp);

            _rejectFiberCmd = new CATActionCommand(this, "RejectFiber", RejectFiberImpl, CommandLogger);
            PropertyEvaluator<bool> evaluateIfCanRejectFiber = new PropertyEvaluator<bool>();
            // Reject needs a shown result and at least one tested fiber in the job.
            evaluateIfCanRejectFiber.EvaluateFunction = delegate() { return TestedFiberCount > 0 && IsInspected; };
            evaluateIfCanRejectFiber.AddPropertyTrigger(this, "TestedFiberCount");
            evaluateIfCanRejectFiber.AddPropertyTrigger(this, "IsInspected");
            _rejectFiberCmd.ConfigureCanExecuteStrategy(evaluateIfCanRejectFiber);

            _nextFiberCmd = new CATActionCommand(this, "NextFiber", NextFiberImpl, CommandLogger);
            PropertyEvaluator<bool> evaluateIfCanGoToNextFiber = new PropertyEvaluator<bool>();
            // Next fiber is allowed only while a result is shown and this workflow is selected.
            evaluateIfCanGoToNextFiber.EvaluateFunction = delegate() { return IsInspected && IsSelected; };
            evaluateIfCanGoToNextFiber.AddPropertyTrigger(this, "IsInspected");
            evaluateIfCanGoToNextFiber.AddPropertyTrigger(this, "IsSelected");
            _nextFiberCmd.ConfigureCanExecuteStrategy(evaluateIfCanGoToNextFiber);

            CanExecuteStrategy notIfJobIsNotStarted = new CanExecuteStrategy(ChainingFunctions.AND);
            PropertyEvaluator<bool> isJobIsStarted = new PropertyEvaluator<bool>();
            isJobIsStarted.EvaluateFunction = delegate() { return IsStarted; };
            isJobIsStarted.AddPropertyTrigger(this, "IsStarted");
            // This single strategy gates NextFiber, GoToFiberIndex and TestFiber on the job having
            // started.
            isJobIsStarted.AddTarget(notIfJobIsNotStarted, "BaseValue");
            _nextFiberCmd.AddCanExecuteStrategy(notIfJobIsNotStarted);
            _goToFiberIndexCmd.AddCanExecuteStrategy(notIfJobIsNotStarted);
            _testFiberCmd.AddCanExecuteStrategy(notIfJobIsNotStarted);

            // This is evaluated once now, so the gate starts closed before the first IsStarted
            // change.
            isJobIsStarted.Evaluate();

            // Hold references to prevent garbage collections (@$!#&!)
            _keepAliveRefs.Add(notIfJobIsNotStarted);
            // The evaluators are held only weakly elsewhere, so without these references they
            // could be collected and stop updating the commands.
            _keepAliveRefs.Add(isJobIsStarted);

            _isNotSidewinderStgy = new CanExecuteStrategy(ChainingFunctions.AND);
            // TestFiber is enabled by default until a FIP400B is selected.
            _isNotSidewinderStgy.BaseValue = true;
            _testFiberCmd.AddCanExecuteStrategy(_isNotSidewinderStgy);

            _msgBoxService = msgBoxSvc;

            // 13577 - we're beating you up over this damn report gen;  why don't you start yourself?
            eventScope.Root.GetEvent(EventIDs.Application.StrataSyncPrepareFiles).AddHandler(GenerateStatusReport);
            _dataDirectory = new ObservableProperty<string>(this, "DataDirectory", NotifyPropertyChanged, PropertyLogger);

            // This is set last so that every property assigned in the constructor has already been
            // created before the change handlers act.
            _initialized = true;
        }

        protected override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);

            // Bail if not initialized
            if (!_initialized) return;

            // The UI sets only this property, so each change is pushed into the current result.
            // The collection's current-item cache is then invalidated so that the next save writes
            // the new comments.
            if (propertyName == "CurrentTestComments")
            {
                // Sync current inspection result comments (if we have one) to new result comments
                // Th UI sets the comments only in the model...it doesn't access directly the reults,
                // so we update the results here.
                if (_currentInspectionResult != null)
                {
                    _currentInspectionResult.Comments = CurrentTestComments;
                }
                if (_results != null)
                {
                    // Tell the results to reset the cache of the current item.
                    _results.ClearCurrentItemCachedFlag();
                }
            }
            else if (propertyName == "CurrentTestName")
            {
                // Set current inspection result
                if ((_currentInspectionResult != null) && (!_currentIndexChanging))
                {
                    _currentInspectionResult.FiberName = CurrentTestName;
                }
            }
        }

        #endregion

        #region Internals

        // The InspectionResultCollection is required by the editing workflow.
        internal InspectionResultCollection InspectionResults
        {
            get { return this._results; }
        }

        /// <summary>
        /// 
        /// </summary>
        public override void GoToHomeState()
        {
            GoToHomeState(false);
        }

        #endregion

        #region Public Interface
        protected void TrackSaveReport(int fiberCount, int opmReadingCount, CombinedInspectionResult cir,
                                       IDictionary<string, string> auxProps = null)
        {
            try
            {
                // NOTE that variables named 'lb' are meant to avoid "unreached code" warnings
                int lb = 0;
                // Keys are added with Add, so a duplicate key throws. The catch below then logs it
                // and no event is sent.
                Dictionary<string, string> props = new Dictionary<string, string>();

                // General mic/test info not dependent on job type;
                // For legacy microscopes, model and AF capability not of interest
                IMicroscope mic = ((IMicroscopeSelector)_mpcSelector).SelectedMicroscope;
                if (mic != null)
                {
                    props.Add("mic", mic.FullName);
                    if (mic.MicroscopeType != MicroscopeType.Default)
                        props.Add("af", (mic.SupportsAutoFocus ? "1" : "0"));
                    SCFMicroscope scfMic = mic as SCFMicroscope;
                    if (scfMic != null)
                    {
                        props.Add("lbl", scfMic.Label);
                        props.Add("dvt", scfMic.DeviceType.ToString());
                        if (mic.CurrentFirmware != null) props.Add("fw", mic.CurrentFirmware.ToString());
                        props.Add("cxnType", scfMic.ConnectionType.FormatConnectionType());
                        int afCount;
                        // Counters are reported only when the read succeeds and the value is not
                        // negative.
                        if (scfMic.GetAutoFocusCount(out afCount) && afCount >= 0) props.Add("afCnt", afCount.ToInvariantString());
                        long stepCount;
                        if (scfMic.GetFocusMotorStepCount(out stepCount) && stepCount >= 0) props.Add("stepCnt", stepCount.ToString(CultureInfo.InvariantCulture));
                    }
                }

                // General info dependent on job type and what's in the report;
                if (cir != null)
                {
                    // Add stuff to show what was actually saved in the report
                    InspectionProfile p = null;
                    // The profile comes from the low-magnification result first, then the
                    // high-magnification result.
                    if (cir.LowMagResult != null) p = cir.LowMagResult.Profile;
                    if (p == null && cir.HighMagResult != null) p = cir.HighMagResult.Profile;
                    if (p != null)
                    {
                        props.Add("prof", p.Name);
                        // The profile UID is written as 16 upper-case hex digits.
                        props.Add("profUID", p.UID.ToString("X16"));
                        props.Add("profAdv", (ReportUtils.IsProfileAdvanced(p) ? "1" : "0"));
                    }
                    // Scaled Optical Calibration Setting
                    if (cir.AuxInfoPersistent.HasProperty("OpticalSetting"))
                    {
                        props.Add("cal", cir.AuxInfoPersistent.GetString("OpticalSetting"));
                    }
                    if (p != null) props.Add("ft", p.FiberType.ToString());
                    // Use "CombinedEval" instead of "PassesAllInclusive" so we measure
                    // report results for case when override is enabled
                    if (cir.CombinedEvaluation != null)
                    {
                        props.Add("pass", (cir.CombinedEvaluation.PassesAll ? "1" : "0"));
                        if (!cir.CombinedEvaluation.PassesAll && cir.CombinedEvaluation.Zones != null)
                        {
                            props.Add("zones", string.Join(",", (from z in cir.CombinedEvaluation.Zones select (z.PassesAll ? "1" : "0")).ToArray()));
                        }
                    }
                    if (cir.LowMagResult != null && cir.LowMagResult.Image != null && cir.LowMagResult.Image.Metadata != null)
                    {
                        // Focus quality is scaled to a whole percent. For example, 0.874 becomes
                        // 87, sent as "87,<region>".
                        int percent = (int)Math.Round(cir.LowMagResult.Image.Metadata.FocusQuality * 100);
                        props.Add("lofo", string.Format("{0},{1}", percent, (int)cir.LowMagResult.Image.Metadata.FocusRegion));
                    }
                    if (cir.HighMagResult != null && cir.HighMagResult.Image != null && cir.HighMagResult.Image.Metadata != null)
                    {
                        int percent = (int)Math.Round(cir.HighMagResult.Image.Metadata.FocusQuality * 100);
                        props.Add("hifo", string.Format("{0},{1}", percent, (int)cir.HighMagResult.Image.Metadata.FocusRegion));
                    }
                    props.Add("tcne", (!string.IsNullOrWhiteSpace(cir.Comments) ? "1" : "0"));
                    if (cir.AuxInfoPersistent.HasProperty("uid"))
                        props.Add("uid", cir.AuxInfoPersistent.GetString("uid"));
                    }

                if (_microscopeSettings.TestOnMFMode != NEW.Settings.TestOnMFMode.Off)
                {
                    props.Add("tomfMod", _microscopeSettings.TestOnMFMode.ToString());
                    props.Add("tomfDel", _microscopeSettings.TestOnMFDelay.ToInvariantString());
                }

                ReportFormat format = _reportingSettings.Format;

                lb = 0;
                if (lb == 0)
                {
                    if (mic != null && mic.MicroscopeType != MicroscopeType.ETM)
                        props.Add("sve", (_reportingSettings.EnableScratchView ? "1" : "0"));

                    props.Add("ssf", (_reportingSettings.SaveSupportFiles ? "1" : "0"));

                    if (format == ReportFormat.Pdf)
                    {
                        props.Add("ppPDF", (_reportingSettings.PasswordProtectPDF ? "1" : "0"));
                        props.Add("gdr", (_reportingSettings.GenerateDetailedReports ? "1" : "0"));
                        props.Add("mdod", (_reportingSettings.MergeDetailsToOneDoc ? "1" : "0"));
                    }

                    props.Add("rm", _reportingSettings.Method.ToString());
                    props.Add("ipc", (_reportingSettings.IncludeProfileCriteria ? "1" : "0"));
                }

                props.Add("rd", _reportingSettings.DisplayAfterArchive.ToString());
                props.Add("aifi", (_reportingSettings.AutoIncrementFiberID ? "1" : "0"));
                if (_reportingSettings.LinkOPMWithReport)
                    props.Add("orc", opmReadingCount.ToInvariantString());

                lb = 0;
                if (lb == 0)
                {
                    ReportLayout layout = _reportingSettings.Layout;
                    props.Add("layout", layout.ToString());
                    if (layout == ReportLayout.Group)
                        props.Add("count", fiberCount.ToInvariantString());
                }

                props.Add("format", format.ToString());

                // Information about the user...
                int fieldCount = FCProEnvironment.IsATTEdition ? 14 : 13;
                List<string> vals = new List<string>(fieldCount);
                UserInfo uInfo = _userInfoStore.GetUserInfo() as UserInfo;
                Dictionary<string, InfoField> infoFields = (from fi in uInfo.Fields select fi).ToDictionary(fi => fi.Name);
                List<string> fieldNames = new List<string>(UserInfo.StandardFieldNames);
                // At most two custom field names are included. Unused slots are padded with empty
                // names, which match no field and add three empty values each.
                string[] cfNames = uInfo.GetCustomFieldNames().Take(2).ToArray();
                fieldNames.AddRange(cfNames);
                while (fieldNames.Count < fieldCount) fieldNames.Add("");
                foreach (string name in fieldNames)
                {
                    if (infoFields.ContainsKey(name))
                    {
                        InfoField fld = infoFields[name];
                        vals.Add(((!string.IsNullOrWhiteSpace(fld.Value)) ? fld.Value.TryGetHashCode().ToString("X") : "0"));
                        if (fld.IsValidFileNameField)
                        {
                            vals.Add(fld.SortIndex.ToInvariantString());
                            vals.Add((fld.IsActive ? "1" : "0"));
                        }
                        else
                        {
                            vals.Add("");
                            vals.Add("");
                        }
                    }
                    else
                    {
                        vals.Add(""); vals.Add(""); vals.Add("");
                    }
                }
                props.Add("userinfo2", string.Join(",", vals));
                if (cfNames.Length > 0) props.Add("cfn1", cfNames[0]);
                if (cfNames.Length > 1) props.Add("cfn2", cfNames[1]);
                props.Add("fs", uInfo.FieldSeparatorField.Value);

                // Add anything passed by caller
                if (auxProps != null)
                {
                    // Caller values use the indexer, so they replace any key of the same name
                    // instead of throwing.
                    foreach (var pair in auxProps)
                        props[pair.Key] = pair.Value;
                }

                ActivityMonitor.Instance.TrackEvent("Inspection", "Save Report", props);
            }
            catch (Exception ex)
            {
                Logger.Warn("ActivityMonitor exception", ex);
            }
        }

        /// <summary>
        /// This method allows injection of a result from any source.
        /// It is currently being used by the report unit testing.
        /// Because the report unit test has to have more detailed access to the result from a JOB test.
        /// DO NOT USE THIS METHOD FOR STANDARD OPERATION!
        /// </summary>
        /// <param name="inspectionResult"></param>
        public void InjectInspectionResult(CombinedInspectionResult inspectionResult)
        {
            ((IInspectionCallbacks)this).InspectionCompleted(inspectionResult);
        }
        
        #endregion

        #region Commands

        #region Job Management Commands

        // Observable properties
        
        #region IsStarted

        /// <summary>
        /// 
        /// </summary>
        public bool IsStarted
        {
            get { return _isStartedProp.Value; }
            protected set { _isStartedProp.Value = value; }
        }

        #endregion

        #region JobName

        /// <summary>
        /// 
        /// </summary>
        public string JobName
        {
            get { return _jobNameProp.Value; }
            protected set { _jobNameProp.Value = value; }
        }

        #endregion


        #region CurrentFiberIndex

        /// <summary>
        /// 
        /// </summary>
        public int CurrentFiberIndex
        {
            get { return _curFiberIndexProp.Value; }
            protected set { _curFiberIndexProp.Value = value; }
        }

        #endregion

        #region TestedFiberCount

        /// <summary>
        /// 
        /// </summary>
        public int TestedFiberCount
        {
            get { return _currentTestCountProp.Value; }
            protected set { _currentTestCountProp.Value = value; }
        }

        #endregion

        // Commands

        #region GoToFiberIndex

        /// <summary>
        /// 
        /// </summary>
        public ICATCommand<int> GoToFiberIndex
        {
            get { return _goToFiberIndexCmd; }
        }

        #endregion

        #region ClearInspectionResult

        /// <summary>
        /// 
        /// </summary>
        public ICATCommand<int> ClearInspectionResult
        {
            get { return _clearInspectionResultCmd; }
        }

        #endregion

        #region ViewCurrentInspection

        /// <summary>
        /// 
        /// </summary>
        public ICATCommand ViewCurrentInspection
        {
            get { return _viewCurrentInspectionCmd; }
        }

        #endregion

        // Other API methods relevant to commands

        #region CanGoToFiberIndex

        /// <summary>
        /// 
        /// </summary>
        public bool CanGoToFiberIndex(int index)
        {
            // If long term we connect OPM to Job then need to make this configurable...
            return (!_labelProvider.IsFixedCount || index < _labelProvider.Count);
        }

        #endregion
        

        #endregion

        #region Current Fiber Commands

        // Observable properties

        #region CurrentTestResult

        /// <summary>
        /// Null if no result (i.e., a new fiber, not yet tested); False = 'fail'; True = 'pass'.
        /// </summary>
        public bool? CurrentTestResult
        {
            get { return _curTestResultProp.Value; }
            protected set { _curTestResultProp.Value = value; }
        }

        #endregion

        #region CurrentTestName

        /// <summary>
        /// 
        /// </summary>
        public string CurrentTestName
        {
            get { return _curTestNameProp.Value; }
            protected set { _curTestNameProp.Value = value; }
        }

        #endregion

        #region CurrentTestComments

        /// <summary>
        /// 
        /// </summary>
        public string CurrentTestComments
        {
            get { return _curTestCommentsProp.Value; }
            set { _curTestCommentsProp.Value = value; }
        }

        #endregion


        // Commands

        #region RejectFiber

        // Removes any saved results for the current fiber, and goes to a neutral state (no result) for that fiber,
        // and goes live.

        /// <summary>
        /// 
        /// </summary>
        public ICATCommand RejectFiber
        {
            get { return _rejectFiberCmd; }
        }

        #endregion

        #region NextFiber

        /// <summary>
        /// 
        /// </summary>
        public ICATCommand NextFiber
        {
            get { return _nextFiberCmd; }
        }

        #endregion

        #endregion


        #region LabelProvider

        /// <summary>
        /// 
        /// </summary>
        public ITestLabelProvider LabelProvider
        {
            get { return _labelProvider; }
        }

        #endregion

        #region IsStartingOver

        /// <summary>
        /// 
        /// </summary>
        public bool IsStartingOver { get; private set; }

        #endregion

        #region StartedOver

        /// <summary>
        /// 
        /// </summary>
        public event EventHandler StartedOver;

        #endregion

        #region DataDirectory

        /// <summary>
        /// 
        /// </summary>
        public string DataDirectory
        {
            get { return _dataDirectory.Value; }
            protected set { _dataDirectory.Value = value; }
        }

        #endregion

        #region FinishJob

        /// <summary>
        /// 
        /// </summary>
        public ICATCommand FinishJob
        {
            get { return _finishJobCmd; }
        }

        #endregion

        #region DiscardJob

        /// <summary>
        /// 
        /// </summary>
        public ICATCommand DiscardJob
        {
            get { return _discardJobCmd; }
        }

        #endregion

        #region SaveAndCloseJob

        /// <summary>
        /// 
        /// </summary>
        public ICATCommand SaveAndCloseJob
        {
            get { return _saveAndCloseJobCmd; }
        }

        #endregion

        #region JobInfo

        /// <summary>
        /// 
        /// </summary>
        public JobInfo JobInfo
        {
            get { return _jobInfo; }
        }

        #endregion

        #region GoToFiberIndexImpl

        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        protected virtual void GoToFiberIndexImpl(int index)
        {
            // Moving to the current index is a no-op, so the name and comments are not reloaded.
            if (CanGoToFiberIndex(index) && index != CurrentFiberIndex)
            {
                // Goes to the next untested fiber, or if all tested, increments into a new index
                // NOTE - we don't allow for a <incomplete result> case, so we just try to get the previous result

                _currentIndexChanging = true;

                // GetResult deletes an entry it cannot load, so a corrupt fiber file turns into an
                // untested fiber here.
                CombinedInspectionResult result = GetResult(index);
                string name;
                if (result != null) name = result.FiberName;
                else name = _labelProvider.GetTestLabel(index);

                // The name is set before the index and the result so that, when
                // OnCurrentResultChanged runs, it copies this name into the result.
                CurrentTestName = name;
                CurrentFiberIndex = index;
                _currentInspectionResult = result;
                if (result != null)
                {
                    // Only FCIs get set a priori
                    CurrentResult = new FiberInspection(result);
                }
                else
                {
                    CurrentResult = null;
                }

                _currentIndexChanging = false;

                // ENAB-15607
                if (FCProEnvironment.IsDralevoEdition)
                {
                    CAManager.Instance.RecordSelectFiberID(CurrentTestName);
                }
            }
        }

        #endregion


        private void ClearInspectionResultImpl(int fiberIndex)
        {
            _results.Delete(fiberIndex);
            TestedFiberCount = _results.Count;

            // If you delete the current result, SET THE CURRENTRESULT
            if (fiberIndex == CurrentFiberIndex)
            {
                _currentInspectionResult = null;
                CurrentResult = null;
            }

            // DRALEVO-187 - if the fiber was rejected but during deferred then remove it
            if (FCProEnvironment.IsDralevoEdition)
            {
                // Deferred images are keyed by the job folder name and the fiber index, so
                // clearing a result must also drop its image.
                string jobDir = Path.GetFileName(_jobInfo.Directory);
                CAManager.Instance.DiscardDeferredImage(jobDir, fiberIndex);
            }
        }


        #region ViewCurrentInspection

        /// <summary>
        /// 
        /// </summary>
        protected virtual void ViewCurrentInspectionImpl()
        {
            // Enter review mode
            IsLive = false;
            IsInspected = true;
            IsInHomeState = false;
        }

        #endregion

        private void RejectFiberImpl()
        {
            // Rejecting clears the stored result for the current fiber and returns to live, so the
            // fiber can be tested again.
            ClearInspectionResultImpl(CurrentFiberIndex);
            GoLiveImpl();
        }

        private void NextFiberImpl()
        {
            // The next index is one past the current one. With a fixed count it wraps: for 12
            // labels, index 11 goes to 12 % 12 = 0. Without a fixed count the index simply grows.
            int nextIdx = CurrentFiberIndex + 1;
            // short cut labProvider; in grid mode, nav wraps down to A1...
            if (_labelProvider.IsFixedCount)
                nextIdx = nextIdx % _labelProvider.Count;

            GoToFiberIndexImpl(nextIdx);

            // The workflow goes live only when the target fiber has no stored result. A fiber that
            // was already tested opens in review instead.
            if (_currentInspectionResult == null)
                GoLiveImpl();

            // This clears the single-shot guard set by the selector-change handlers.
            _nextFiberCmdQueued = false;
        }

        protected override void GoLiveImpl()
        {
            IsInspected = false;

            // ENAB-10909 / ENAB-11493
            if (((IMicroscopeSelector)_mpcSelector).SelectedMicroscope != null)
                ((IMicroscopeSelector)_mpcSelector).SelectedMicroscope.StartVideo();

            IsLive = true;
            // With no tested fibers, going live counts as the home state. Once any fiber is
            // tested, it does not.
            IsInHomeState = (TestedFiberCount == 0);
        }

        #endregion

        #region Archive handling

        /// <summary>
        /// Performs the archive operation
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="comments"></param>
        protected override void ArchiveImpl(string filePath, string comments)
        {
            filePath = GetSaveReportPath(filePath, comments);
            if (filePath == null) return;

            DoGroupReport(filePath);
        }


        // The OPM might want a more specific suggestion...
        protected override string GetSuggestedReportFileName()
        {
            // The suggested name uses the report format in lower case, for example Pdf becomes
            // ".pdf".
            string ext = "." + _reportingSettings.Format.ToString().ToLower();

            // 17040 - revert back to original name instead of display date...
            if (HasGeneratedJobName == false)
                return JobName + ext;
            // ..but use job definition name if it's generated
            // 16861 - limit file name characters
            ITestGridNavigator navigator = _labelProvider as ITestGridNavigator;
            if (navigator != null) return navigator.JobDefinitionName + ext;
            // git rid of compiler warning:  this should never happen when we have a generated name, since
            // job must have a definition if it's name was generated
            return null;
        }

        #endregion

        #region Job Operations

        internal bool HasGeneratedJobName { get; set; }

        protected override void OnInspectionSuccess(CombinedInspectionResult result)
        {
            IUserInfo uInfo;
            if (_jobUserInfo != null)
                uInfo = _jobUserInfo;
            else
                uInfo = _userInfoStore.GetUserInfo();
            // Comments typed before the test are carried onto the new result.
            result.Comments = CurrentTestComments;
            result.AuxInfoPersistent.Set("INSPECTIONSOURCE", SCFMicroscope.INSPECTION_SOURCE.IS_LIVE);

            _currentInspectionResult = result;
            CurrentResult = new FiberInspection(result);

            IsLive = false;
            IsInspected = true;
            IsInHomeState = false;

            // For these microscopes, the per-fiber sync metadata is stored in the result's
            // persistent aux info, so it is saved with the result and needs no separate write.
            if (((IMicroscopeSelector)this.MPCSelector).SelectedMicroscope is SCFMicroscope)
            {
                string fireStormDate = "NA,NA,NA";
                string slaveSerial = "";

                // build a strataSync device from the this.MPCSelector ....
                StrataSyncDevice ssDevice = new StrataSyncDevice((SCFMicroscope)((IMicroscopeSelector)this.MPCSelector).SelectedMicroscope);

                PropertyMap pm = new PropertyMap();
                AppUtils.WriteCommonMetadata("TESTDATA.Inspection Report", uInfo,
                    result.InspectionTimeStamp, fireStormDate, slaveSerial, ssDevice, pm);

                pm.SetString("OverallResult", result.CombinedEvaluation.PassesAll ? "pass" : "fail");
                pm.SetString("ResultDetails", result.CombinedEvaluation.PassesAll ? "1 passed" : "1 failed");
                pm.SetString("ProfileName", this.MPCSelector.SelectedProfile.Name);
                
                // Add this to the fci so when its saved to disk, we only have to write it out along with the rest of the data in the
                // fci....
                result.AuxInfoPersistent.Set("JSONData", SSTUtils.ToJSONString(pm));
            }
            
            // add to results and save to disk, and update the count
            // Paths to results and temp results are known;  set the paths here, and let the save take place on disk later;  we don't save the FCIs for every
            // move though, only when Archive, GoToFiber change or group report generate happens.
            _results.Set(CurrentFiberIndex, result);
            TestedFiberCount = _results.Count;
            
            // Core saturation at high magnification is reported first. The low-magnification
            // warning appears only when high magnification is absent or passes, and a fully
            // passing result clears any earlier error.
            if (_currentInspectionResult.HighMagResult != null && !_currentInspectionResult.HighMagResult.Evaluation.PassesCoreSaturation)
            {
                PostErrorNotification(new LocalizedString(ErrorCode.HighMagCoreSaturated.FullName()));
            }
            else if (_currentInspectionResult.LowMagResult != null && !_currentInspectionResult.LowMagResult.Evaluation.PassesCoreSaturation)
            {
                PostErrorNotification(new LocalizedString(ErrorCode.LowMagCoreSaturated.FullName()));
            }
            else
            {
                DismissErrorNotification();
            }

            _results.CacheCurrentItem();
            _results.CacheAuxInfo();
            // A new result makes any earlier group report out of date.
            _reportSaved = false;

            // ENAB-13749 - build issues...do in a helper
            // DRALEVO-187
            if (FCProEnvironment.IsDralevoEdition)
            {
                CARecordTestFiber(result);
            }
        }


        /// <summary>
        /// Record fibers for customer analytics
        /// </summary>
        /// <param name="result"></param>
        private void CARecordTestFiber(CombinedInspectionResult result)
        {
            if (!CAManager.Instance.IsEnabled)
                return;

            DateTime testDateTime = result.InspectionTimeStamp.ToUniversalTime();
            string uid = CurrentTestName;
            bool isPassed = result.CombinedEvaluation.PassesAll;
            string uiProfile = null;
            string uiOpmCal = null;
            string microscopeModel = null;
            string microscopeSerial = null;
            string microscopeFirmwareVersion = null;

            SCFMicroscope mic = ((IMicroscopeSelector)_mpcSelector).SelectedMicroscope as SCFMicroscope;
            if (mic != null)
            {
                microscopeModel = SCFUtils.GetDisplayName(mic.DeviceFamily);
                microscopeSerial = mic.Label;
                // Firmware info is recorded only when the microscope has reported it.
                if (mic.CurrentFirmware != null)
                    microscopeFirmwareVersion = mic.CurrentFirmware.ToString();
            }

            uiOpmCal = _mpcSelector.SelectedCalibration.TryToString();

            uiProfile = _mpcSelector.SelectedProfile.TryToString();

            // Record in database
            CAManager.Instance.RecordTestFiber(testDateTime, uid, isPassed, uiOpmCal, uiProfile, microscopeModel, microscopeSerial, microscopeFirmwareVersion);

            // If pass the clear deferred image (if given), otherwise we need to prep a JPG/PNG image to save away as deferred...
            string jobDir = Path.GetFileName(_jobInfo.Directory);
            // A passing fiber drops any image held from an earlier failed attempt at the same
            // index.
            if (isPassed)
            {
                CAManager.Instance.DiscardDeferredImage(jobDir, CurrentFiberIndex);
            }
            else
            {
                FCProImage img = null;
                if (result.HighMagResult != null && result.HighMagResult.Image != null)
                    img = result.HighMagResult.Image;
                else if (result.LowMagResult != null && result.LowMagResult.Image != null)
                    img = result.LowMagResult.Image;
                // With no image at either magnification, nothing is deferred, even though the test
                // is already recorded.
                if (img ==  null)
                    return;

                // Reduce size of our saved data significantly
                byte[] imageData;
                using (MemoryStream ms = new MemoryStream())
                {
                    // The failure image is saved as PNG at half width and half height. For
                    // example, 1280x960 becomes 640x480.
                    img.Save(ms, ImageFormat.Png, img.Width / 2, img.Height / 2, true);
                    imageData = ms.ToArray();
                }
                CAManager.Instance.RecordImageDeferred(testDateTime, "png", imageData, jobDir, CurrentFiberIndex);
            }
        }

        private void GoToHomeState(bool clearResultCache)
        {
            // IsStartingOver stays true for the whole reset so that listeners can tell
            // reset-driven property changes from user changes.
            IsStartingOver = true;

            // Get rid of the current report object
            if (clearResultCache && _reportingEngine != null)
                _reportingEngine.ClearResultCache();

            // Reset results and source directory info
            _currentInspectionResult = null;
            CurrentResult = null;
            TestedFiberCount = 0;

            CurrentTestName = null;
            CurrentTestComments = null;
            CurrentFiberIndex = -1;

            // Return to live view
            GoLiveImpl();

            IsInHomeState = true;
            IsStarted = false;

            JobName = null;
            _jobInfo = null;
            _jobUserInfo = null;

            if (StartedOver != null)
            {
                // The event argument is an EventArgs<bool> holding whether a report was saved
                // during this job.
                StartedOver(this, new EventArgs<bool>(_reportSaved));
            }

            IsStartingOver = false;

            // The reading count starts over with the next job
            _opmReadingCount = 0;

        }

        private void FinishJobImpl()
        {

            if (FCProEnvironment.IsDralevoEdition)
            {
                CAManager.Instance.RecordFinishJob();

                // If there are deferred images then move the folder!
                CAManager.Instance.RecordDeferredImages(Path.GetFileName(_jobInfo.Directory));
            }

            DoFinishJob(false);
        }

        private void DiscardJobImpl()
        {
            // Log when Discard is to be processed...
            if (FCProEnvironment.IsDralevoEdition)
            {
                CAManager.Instance.RecordDiscardJob();
            }

            DoFinishJob(true);
        }

        private void DoFinishJob(bool discarded)
        {
            // Need to query job-related vars before clearing run state
            int fiberCount = TestedFiberCount;
            ITestLabelProvider labelProvider = _labelProvider;
            JobInfo jobInfo = _jobInfo;

            //13789 - if you discard or save a job w/no deferred work, 
            //it needs to know that to allw canceling out of archive, so reset before cleaning up
            _reportSaved = false;

            // ENAB-10608 - cleanup results _after_ all references
            GoToHomeState(true);

            if (discarded)
            {
                try
                {
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("name", (jobInfo.HasGeneratedName ? "" : jobInfo.Name));
                    props.Add("nav", (jobInfo.JobDefinition != null ? "grid" : "linear"));
                    props.Add("count", fiberCount.ToInvariantString());
                    int? nonEmptyLabelCount = labelProvider.GetNonEmptyLabelCount();
                    if (nonEmptyLabelCount != null) props.Add("labelCount", nonEmptyLabelCount.Value.ToInvariantString());
                    props.Add("uid", jobInfo.UID.ToString());
                    ActivityMonitor.Instance.TrackEvent("Jobs", "Discard Job", props);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Error recording ustats.", ex);
                }
            }
        }

        private void SaveAndCloseImpl()
        {
            int fiberCount = TestedFiberCount;
            ITestLabelProvider labelProvider = _labelProvider;
            JobInfo jobInfo = _jobInfo;
            // Unlike finish, this does not clear the engine's result cache or reset _reportSaved,
            // so StartedOver reports whether a group report was saved.
            GoToHomeState(false);
            try
            {
                Dictionary<string, string> props = new Dictionary<string, string>();
                props.Add("name", (jobInfo.HasGeneratedName ? "" : jobInfo.Name));
                props.Add("nav", (jobInfo.JobDefinition != null ? "grid" : "linear"));
                props.Add("count", fiberCount.ToInvariantString());
                int? nonEmptyLabelCount = labelProvider.GetNonEmptyLabelCount();
                if (nonEmptyLabelCount != null) props.Add("labelCount", nonEmptyLabelCount.Value.ToInvariantString());
                props.Add("uid", jobInfo.UID.ToString());
                ActivityMonitor.Instance.TrackEvent("Jobs", "Save and Close Job", props);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error recording ustats.", ex);
            }
        }

        protected override void OnIsSelectedChanged()
        {
            OnSelectedMicChanged();
            if (IsSelected == false)
            {
                // Deselecting clears the visible name. Because the result's name is set from
                // CurrentTestName, this can also blank the current result's fiber name.
                CurrentTestName = "";
            }

            if (IsSelected == false && _jobInfo != null)
            {
                try
                {
                    // Need to query job-related vars before clearing run state
                    int fiberCount = TestedFiberCount;
                    ITestLabelProvider labelProvider = _labelProvider;
                    JobInfo jobInfo = _jobInfo;

                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("name", (jobInfo.HasGeneratedName ? "" : jobInfo.Name));
                    props.Add("nav", (jobInfo.JobDefinition != null ? "grid" : "linear"));
                    props.Add("count", fiberCount.ToInvariantString());
                    int? nonEmptyLabelCount = labelProvider.GetNonEmptyLabelCount();
                    if (nonEmptyLabelCount != null) props.Add("labelCount", nonEmptyLabelCount.Value.ToInvariantString());
                    props.Add("uid", jobInfo.UID.ToString());
                    // Deselecting the workflow mid-job is recorded under the same event name as
                    // Save and Close.
                    ActivityMonitor.Instance.TrackEvent("Jobs", "Save and Close Job", props);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Error recording ustats.", ex);
                }
            }
        }

        #endregion

        #region Job Lifecycle Operations

        // NOTE DeclareNewJob has been moved to child classes only

        /// <summary>
        /// This method transitions this workflow from Pending to Active state
        /// where the workflow is actually running, and inspection tests can be performed.
        /// </summary>
        /// <param name="jobInfo">the jobInfo indicating the base directory to use</param>
        /// <param name="startIndex">the index to start the job; allows the caller to resume a job at a given point</param>
        public void StartJob(JobInfo jobInfo, ITestLabelProvider labelProvider, int startIndex, IUserInfo userInfo)
        {
            // Negative start indexes are rejected. The index -1 is used only as the "no fiber"
            // state after a reset.
            if (startIndex < 0)
                throw new ArgumentOutOfRangeException("startIndex", "StartIndex must be greater than or equal to zero.");

            _jobInfo = jobInfo;
            _labelProvider = labelProvider;

            // Before we go, add the event writers to the inspection report.
            _reportingEngine = new InspectionReport(jobInfo.Directory);
            _reportingEngine.WriteToDiskCompleted += reportingEngine_WriteToDiskCompleted;
            _reportingEngine.ConsolidatedReportProgressUpdated += reportingEngine_ProgressUpdated;
            _results = _reportingEngine.InspectionResults;

            // This can be null (the jobs' user info is optional).
            _jobUserInfo = userInfo;

            // Update our job navigation data members
            DataDirectory = jobInfo.Directory;
            JobName = jobInfo.Name;
            // This writes the backing property directly, which still raises IsStarted, and with it
            // re-evaluates the Finish, Discard, Save and navigation commands.
            _isStartedProp.Value = true;	// We're set to go...
            IsInHomeState = false;
            // A resumed job starts with the count of results already on disk.
            TestedFiberCount = _results.Count;

            // A resume point past the end of a fixed-count job is clamped to the last label. For
            // example, start 50 with 48 labels becomes 47.
            if (labelProvider.IsFixedCount == true && startIndex >= labelProvider.Count)
            {
                startIndex = labelProvider.Count - 1;
            }
            GoToFiberIndexImpl(startIndex);

            // The video is restarted only if the workflow is still live after moving to the start
            // index. Landing on a tested fiber leaves it in review.
            if (IsLive && ((IMicroscopeSelector)_mpcSelector).SelectedMicroscope != null)
                ((IMicroscopeSelector)_mpcSelector).SelectedMicroscope.StartVideo();
        }

        public void StartJob(JobInfo jobInfo, ITestLabelProvider labelProvider, int startIndex)
        {
            StartJob(jobInfo, labelProvider, startIndex, null);
        }

        #region GetResult

        private CombinedInspectionResult GetResult(int index)
        {
            CombinedInspectionResult ret;
            // A stored entry that fails to load is logged and removed, so later calls see an
            // untested fiber instead of retrying the read.
            if (_results.TryGet(index, out ret) == false)
            {
                Logger.Warn("Failed to retreive CombinedInspectionResult at index {0} from disk, and therefore it was removed.", index);
                _results.Delete(index);
                return null;
            }
            return ret;
        }

        #endregion

        #endregion

        #region Report Events

        protected void reportingEngine_WriteToDiskCompleted(object sender, WriteToDiskCompletedEventArgs e)
        {
            // Re-map the thread, if needed.
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new Action<object, WriteToDiskCompletedEventArgs>(reportingEngine_WriteToDiskCompleted), sender, e);
                return;
            }

            // Bubble up the event.
            CATEventArgs<string> archiveEventArgs = new CATEventArgs<string>(this, e.FilePath);
            _reportArchivedEvent.RaiseEvent(archiveEventArgs);

            // Remove the reporting engine event handler.
            ((InspectionReport)sender).WriteToDiskCompleted -= reportingEngine_WriteToDiskCompleted;
        }

        // 17776
        private void reportingEngine_ProgressUpdated(object sender, ConsolidatedReportEventArgs e)
        {
            RaiseReportProgressUpdated(e);
        }

        // Generates the group report for the whole job.
        protected virtual void DoGroupReport(string filePath)
        {
            // Allow subscribers (e.g., edit fci view) to skip this processing/save and do their own
            CATEventArgs nonHandledArgs = new CATEventArgs(this);
            // A subscriber that sets Handled takes over the save entirely. No status report, busy
            // item or usage event is produced.
            _reportArchiveStartedEvent.RaiseEvent(nonHandledArgs);
            if (nonHandledArgs.Handled == true)
                return;

            GenerateStatusReport();

            // DRALEVO-932 - Before Report Generation stop continuous video and increase the timeout
            bool isContinuousVideoOn = (this.MPCSelector != null
                                        && ((IMicroscopeSelector)this.MPCSelector).SelectedMicroscope != null
                                        && ((IMicroscopeSelector)this.MPCSelector).SelectedMicroscope.VideoState == VideoState.Continuous);

            try
            {
                _groupReportBusyItem = this._noteSvc.PostBusyItem("JobWorkflow.GenerateReport");

                if (isContinuousVideoOn)
                {
                    // Turn off continuous video mode because it needs a lot bandwidth - ENAB-14817
                    ((IMicroscopeSelector)this.MPCSelector).SelectedMicroscope.StopVideo();
                }

                IUserInfo uInfo;
                if (_jobUserInfo != null)
                    uInfo = _jobUserInfo;
                else
                    uInfo = _userInfoStore.GetUserInfo();

                _reportingEngine.ReportLayout = ReportLayout.Group;
                _reportingEngine.UserInfo = uInfo;
                _reportingEngine.CombinedInspectionResult = null;
                _reportingEngine.SelectedMicroscope = ((IMicroscopeSelector)_mpcSelector).SelectedMicroscope;
                _reportingEngine.PDFPassword = GetPDFPassword();

                ReportFormat format = _reportingSettings.Format;
                string fileExt = Path.GetExtension(filePath).ToLowerInvariant();
                // The chosen file's extension overrides the configured format. Any other extension
                // keeps the setting.
                if (fileExt == ".pdf")
                {
                    format = ReportFormat.Pdf;
                }
                else if (fileExt == ".html")
                {
                    format = ReportFormat.Html;
                }

                // Add this back in depending on the type of report that they want.
                if (format == ReportFormat.Pdf)
                {
                    // ATT edition PDFs never contain detail pages or merged documents, whatever
                    // the settings say.
                    if (FCProEnvironment.IsATTEdition)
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


                // Added this logic to check for a scfMicroscope and add additional information to the group report.
                if (((IMicroscopeSelector)this.MPCSelector).SelectedMicroscope is SCFMicroscope)
                {

                    // Get the selected microscope.
                    SCFMicroscope curMic = (SCFMicroscope)((IMicroscopeSelector)this.MPCSelector).SelectedMicroscope;

                    // point the exchange directory to the report folder of this device
                    string firestormDirStr = Path.Combine(_reportingSettings.Folder, curMic.UniqueID);
                    if (!Directory.Exists(firestormDirStr))
                    {
                        Directory.CreateDirectory(firestormDirStr);
                    }

                    // build a strataSync device from the this.MPCSelector ....
                    StrataSyncDevice ssDevice = new StrataSyncDevice(curMic);
                    // The device info lives in a "StrataSync" subfolder of the per-device folder.
                    // An existing file is read first so that its stored values are kept before the
                    // rewrite.
                    String filePathStr = Path.Combine(firestormDirStr, "StrataSync\\DeviceInfo.json");
                    if (File.Exists(filePathStr))
                    {
                        ssDevice.readFromFile(filePathStr);
                    }
                    // write the user info to the ss folder
                    UserInfo uInfoWrap = (UserInfo)_userInfoStore.GetUserInfo();
                    ssDevice.fillInUserInfo(uInfoWrap);

                    System.IO.DirectoryInfo parentDirInfo = System.IO.Directory.GetParent(filePath);
                    ssDevice.ImportDirPath = parentDirInfo.FullName;
                    ssDevice.BaseDirPath = firestormDirStr;
                    ssDevice.writeToFile();

                    // calculate overall results for all tests
                    EvaluationResult currentEvalResult;
                    OverallResult overallResult = new OverallResult();
                    // The overall result collects one PASS or FAIL per loadable result. Entries
                    // that fail to load or have no evaluation are skipped.
                    foreach (int key in _reportingEngine.InspectionResults.Indices)
                    {
                        CombinedInspectionResult result;
                        _reportingEngine.InspectionResults.TryGet(key, out result);
                        if (result != null)
                        {
                            currentEvalResult = result.GetEvaluationResult();
                            if (currentEvalResult != null)
                            {
                                overallResult.Update((currentEvalResult.PassesAll ? "PASS" : "FAIL"));
                            }
                        }
                    }
                    
                    // hand the group JSON data to the reporting engine
                    _reportingEngine.ConsolidatedJSONData = CreateGroupJsonString(uInfo, overallResult, new StrataSyncDevice(curMic));
                }

                // The last index is taken as the latest result for usage tracking. With no
                // results, LastOrDefault gives 0.
                int latestKey = _reportingEngine.InspectionResults.Indices.LastOrDefault();
                CombinedInspectionResult latestResult;
                _reportingEngine.InspectionResults.TryGet(latestKey, out latestResult);
                _reportingEngine.MergePDFsInBackground = false;
                _reportingEngine.InspectionResults.CacheCurrentItem();
                _reportingEngine.ReportCulture = MainThread.CurrentCulture;
                _reportingEngine.IncludeProfileCriteria = _reportingSettings.IncludeProfileCriteria;

                // Set the status of the microscope to BUSY while we are running the inspection report...
                // it is done once for the entire report generation
                PseudoWaitHandle.RunAndWaitThrow(delegate
                {
                    if (_curSCFMic != null)
                        _curSCFMic.IsHostBusy = true;

                    try
                    {
                        FCProCore.App.SaveInspectionReport(_reportingEngine, filePath, format, saveSupportFiles);
                    }
                    finally
                    {
                        if (_curSCFMic != null)
                            _curSCFMic.IsHostBusy = false;
                    }
                });

                _reportSaved = true;

                // Build map to hold reading count for the job folder uid which would provide a unique identifier in Tealeaf
                Dictionary<string, string> propsMap = new Dictionary<string, string>();
                // The job UID is added so that the report event can be tied to its job.
                propsMap.Add("jobUID", _jobInfo.UID.ToString());
                TrackSaveReport(TestedFiberCount, _opmReadingCount, latestResult, propsMap);
            }
            finally
            {
                if (isContinuousVideoOn)
                {
                    // Turn continuous video mode back on - ENAB-14817
                    ((IMicroscopeSelector)this.MPCSelector).SelectedMicroscope.StartVideo();
                }
                // The busy notification is dismissed even when report generation throws.
                this._noteSvc.TryDismissItem(ref _groupReportBusyItem);
            }
        }


        /// <summary>
        /// A factory to create the report string for Firestorm
        /// </summary>
        /// <returns></returns>
        static internal string CreateGroupJsonString(IUserInfo groupUserInfo, OverallResult overallResult,
            StrataSyncDevice device)
        {
            String fireStormDate = "NA,NA,NA";
            String slaveSerial = "";

            // add information from the entire folder for emailing later....
            PropertyMap pm = new PropertyMap();
            AppUtils.WriteCommonMetadata("TESTDATA.Inspection Report",
                groupUserInfo, DateTime.Now, fireStormDate, slaveSerial, device, pm);

            pm.SetString("OverallResult", overallResult.Result());
            pm.SetString("ResultDetails", overallResult.DetailedResult());

            return SSTUtils.ToJSONString(pm);
        }

        // 13151 - Workflow needs to update its view of the PC sel results
        // when a new label gets added
        protected override void OnSoftwareSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
            base.OnSoftwareSetupClosed(e);

            // Labels are reloaded only for a started job in the selected workflow. While reviewing
            // a result, the name shown stays the stored one.
            if (IsSelected == false || IsStarted == false)
                return;

            if (e.Arg.CommitChanges)
            {
                ISetupGroup setup = e.Arg.Source as ISetupGroup;
                if (setup is JobInfoSetup)
                {
                    // NOTE this was the fix for 13151
                    // ENAB-15796
                    if (IsLive)
                    {
                        CurrentTestName = _labelProvider.GetTestLabel(CurrentFiberIndex);
                    }
                }
            }
        }
        
        #endregion

        #region OPM listeneing and meta reports

        protected virtual void OnOPMReadingLogged(ReadingsLoggedEventArgs args)
        {
            // If I'm active OR the OPM workflow is active, update the result
            if (_reportingSettings.LinkOPMWithReport == true)
            {
                // A reading is attached to the current result only while a result is on screen and
                // this workflow or the OPM workflow is active.
                if ((IsActive || OPMWorkflowIsActive) == true)
                {
                    // Check if we should add to the latest combined inspection result.
                    if (IsInspected && _currentInspectionResult != null)
                        _currentInspectionResult.LinkedOPMReadings.Add(args.ReadingValues);
                }
            }

            // The count rises for every logged reading while linking is on, even when no result
            // received it.
            if (_reportingSettings.LinkOPMWithReport == true)
            {
                // Keep track of the OPM reading count for the metric...
                _opmReadingCount++;
            }
        }

        #endregion

        #region On Mic Events

        protected override void OnMicroscopeButtonPressed(bool captureBtn, bool focusBtn, bool magBtn, bool saveBtn)
        {
            if (IsLive)
            {
                // Capture alone tests the fiber, focus alone runs autofocus, and both together run
                // autofocus and then test, unless autofocus is set to test on its own.
                if (captureBtn == true && focusBtn == false)
                {
                    TestFiberOnMicButtonPress();
                }
                else if (focusBtn == true && captureBtn == false)
                {
                    _liveMicControls.RunAutoFocus.Execute();
                }
                else if (captureBtn == true && focusBtn == true)
                {
                    // 15340 - Invoke autofocus execute so that LastAcquireOptions are saved
                    // ENABa-9555 - honor the autofocus <mode> setting
                    if (!_microscopeSettings.AutoFocus.TestOnAutoFocus)
                    {
                        // ExecuteNow completes autofocus before the test is started, so the test
                        // uses the focused settings.
                        _liveMicControls.RunAutoFocus.ExecuteNow();
                        // Invoke TestFiber execute so flow/blocking enabled by ExecuteNow above is triggered
                        TestFiberOnMicButtonPress();
                    }
                    else	// do not testFiber next...
                    {
                        _liveMicControls.RunAutoFocus.Execute();
                    }
                }
            }
            else if (IsInspected)
            {
                // While a result is shown, capture or focus moves on to the next fiber, and the
                // magnification button switches the view.
                if (captureBtn == true || focusBtn == true)
                {
                    NextFiber.Execute();
                }
                else if (magBtn == true)
                {
                    EndfaceDocumentModel.ToggleMagnification.Execute();
                }
            }

            // The save button always advances, whatever the live or review state.
            if (saveBtn == true)
            {
                NextFiber.Execute();
            }
        }

        protected virtual void TestFiberOnMicButtonPress()
        {
            if (IsStarted)
                TestFiber.Execute();
            else
                NotifyJobNotStarted();
        }

        #region SelectedMicrophoneProperty

        protected override void OnSelectedMicChanged()
        {
            base.OnSelectedMicChanged();

            if (_curSCFMic != null)
            {
                // Both FIP400 families get the same setup here. SAVE mode is sent first, and the
                // plain FIP400 is switched to NOTIFY further down, after the NextFiber check.
                if (_curSCFMic.DeviceFamily == DeviceFamily.FIP400 || _curSCFMic.DeviceFamily == DeviceFamily.FIP400B)
                {
                    _curSCFMic.CaptureButtonMode = CaptureButtonMode.NotifySave;

                    // Anytime we are *switching* mics we must always go back to the Base State.
                    _curSCFMic.IsAutoCenterOn = _microscopeSettings.IsAutoCenterOn;
                    _curSCFMic.SendCommand("SAVEBUTTONMODE SAVE");
                }

                // The final image needs to be all 8 data slices...
                _curSCFMic.StillImageCapture = StillImageCaptureType.DataSlicesEachModuleDataSet;
            }

            // Rapid selector changes can each arrive while not live. The flag lets only one
            // NextFiber run, and NextFiberImpl clears it when done. A NextFiber that throws would
            // leave the flag set and block further auto-advances.
            if (IsLive == false && !_nextFiberCmdQueued)
            {
                _nextFiberCmdQueued = true;
                _nextFiberCmd.Execute();
            }

            if (_curSCFMic != null && _curSCFMic.DeviceFamily == DeviceFamily.FIP400)
            {
                _curSCFMic.SendCommand("SAVEBUTTONMODE NOTIFY");
            }

            if (_curSCFMic != null && _curSCFMic.DeviceFamily == DeviceFamily.FIP400B)
            {
                // A FIP400B disables TestFiber through this AND strategy and shows a warning. The
                // early return keeps BaseValue false until a different microscope is selected.
                _isNotSidewinderStgy.BaseValue = false;
                ActivityMonitor.Instance.TrackEvent("Device Monitor", "Notify Sidewinder Not Supported in Job Mode", "");
                string devType = "Sidewinder";
                if (_curSCFMic.DeviceType == SCFDeviceType.FVA)
                    devType = "FVAm-1000";
                string msg = "NotSupportedInJobWorkflow".Localize(devType, FCProAppInfo.AppName);
                _msgBoxService.Show(msg, MessageBoxResponse.OK, MessageBoxType.Warning);
                return;
            }
            // Every microscope other than a FIP400B, including none, re-enables TestFiber.
            _isNotSidewinderStgy.BaseValue = true;
        }

        // insure I'm not processing a bunch of mic changes, then go back to some content
        // idea lifted from transaction workflow strategy...
        protected override void OnSelectedCalChanged()
        {
            // This uses the same single-shot guard as a microscope change: once a calibration
            // change happens while reviewing a result, the workflow moves on to the next fiber.
            if (IsLive == false && !_nextFiberCmdQueued)
            {
                _nextFiberCmdQueued = true;
                _nextFiberCmd.Execute();
            }
        }

        protected override void OnSelectedProfileChanged()
        {
            // This uses the same single-shot guard as above, this time for a profile change.
            if (IsLive == false && !_nextFiberCmdQueued)
            {
                _nextFiberCmdQueued = true;
                _nextFiberCmd.Execute();
            }
        }

        #endregion

        #region Rest of IWorkflow interface

        protected override void OnMicroscopeGoLive()
        {
            // Going live from the microscope means rejecting the fiber under review.
            RejectFiber.Execute();
        }

        #endregion

        protected override void curSCFMic_TestStarted(object sender, EventArgs e)
        {
            // This signals the start of an inspection under the same conditions that a finished
            // test is accepted.
            if (this.IsSelected && this.IsStarted && _isNotSidewinderStgy.BaseValue == true)
            {
                ((IInspectionCallbacks)this).InspectionStarted();
            }
        }


        protected override void curSCFMic_TestFinshed(object sender, CombinedInspectionResult inspectionResult)
        {
            //10709 - no callback if mic is NOTIFY or Sidewinder not in job mode
            if (_isNotSidewinderStgy.BaseValue == false)
                return;

            if (IsSelected)
            {
                // Only a started job stores the result. A selected but unstarted job shows the
                // warning instead, so the result is not kept.
                if (IsStarted)
                {
                    base.curSCFMic_TestFinshed(sender, inspectionResult);
                    return;
                }
                else	// ENAB-13973 - post a useful message!
                {
                    NotifyJobNotStarted();
                }
            }
        }
        bool _notifyingJobNotStarted;
        private void NotifyJobNotStarted()
        {
            // If end user doesn't dismiss then one box per each test fiber done can occur
            string msg = "JobNotStartedWarning1".Localize();
            // The guard allows at most one warning box at a time. The box is shown on a pool
            // thread, so the caller is not blocked and can keep testing while it is open. The flag
            // is cleared only after the user closes the box.
            if (!_notifyingJobNotStarted)
            {
                _notifyingJobNotStarted = true;

                // Run this on background thread as want to be able to support test fiber while showing the modal box
                ThreadPool.QueueUserWorkItem(delegate
                {

                    _msgBoxService.Show(msg);
                    _notifyingJobNotStarted = false;

                });
            }
        }
        public void GenerateStatusReport()
        {
            // 18413
            if (_jobInfo == null)
                return;

            // 20221 - now we need a flag...
            if (FCProEnvironment.GetBool("EnabledJobStatusReport") == false)
                return;

            try
            {
                Logger.Debug("Generating job status report...");
                // Update the StrataSync serial number
                StrataSyncDevice syncDevice = new StrataSyncDevice(FCProAppInfo.GetMyInfo());
                // The status report and the device info share a per-device folder under the report
                // folder. The folder name comes from the device's UniqueID.
                string devDir = Path.Combine(_reportingSettings.Folder, syncDevice.UniqueID);
                syncDevice.BaseDirPath = devDir;
                string syncFile = Path.Combine(devDir, "StrataSync", "DeviceInfo.json");
                if (File.Exists(syncFile))
                {
                    StrataSyncDevice fsDevice = new StrataSyncDevice();
                    fsDevice.readFromFile(syncFile);
                    // Only the last sync time is carried over from the file on disk. Every other
                    // device field is rewritten from this unit's own info.
                    syncDevice.LastSuccessfulSync = fsDevice.LastSuccessfulSync;
                }
                syncDevice.writeToFile();

                JobStatusReportInfo info = new JobStatusReportInfo();
                IUserInfo uInfo;
                if (_jobUserInfo != null)
                    uInfo = _jobUserInfo;
                else
                    uInfo = _userInfoStore.GetUserInfo();
                info.UserInfo = uInfo;
                info.JobStart = _jobInfo.Created;
                info.TotalFibers = _labelProvider.Count;
                // Pass and fail come from the job's results file, not from _results in memory.
                // Fibers tested since that file was last written are not counted.
                IDictionary<int, bool> results = JobWorkflowManager.ParseTestResultsFile(Path.Combine(_jobInfo.Directory, "TestResults.json"));
                DateTime maxFiberModified = DateTime.MinValue;
                int passedFibers = 0;
                foreach (KeyValuePair<int, bool> testResult in results)
                {
                    string fiberLabel = _labelProvider.GetTestLabel(testResult.Key);
                    bool passed = testResult.Value;
                    DateTime fiberModified = DateTime.MinValue;
                    // Each tested fiber is stored as "<index>.fcir" in the job directory, for
                    // example "5.fcir". A missing file leaves the time at DateTime.MinValue, so
                    // that fiber never raises maxFiberModified.
                    FileInfo fci = new FileInfo(Path.Combine(_jobInfo.Directory,
                        testResult.Key.ToInvariantString() + ".fcir"));
                    if (fci.Exists)
                        fiberModified = fci.LastWriteTime;

                    info.FiberSummary.Add(new Tuple<string,bool,DateTime>(fiberLabel, passed, fiberModified));
                    if (fiberModified > maxFiberModified)
                        maxFiberModified = fiberModified;

                    if (passed) passedFibers++;
                }

                // Completion is the share of label positions that have a recorded result, capped
                // at 1. For example, 12 results out of 48 labels gives 0.25, which is reported as
                // "25% Complete". The job end time is set only when every label has a result.
                double percentDone = Math.Min((double)info.FiberSummary.Count / info.TotalFibers, 1d);
                if (percentDone == 1d)
                    info.JobEnd = maxFiberModified;

                // Skip regeneration if up-to-date. For updated jobs, the summary file
                // timestamp may not be updated if the last archived has no comments or opm links
                string invFile = Path.Combine(devDir, _jobInfo.Name + ".html");
                // This is the later of the newest fiber file time and the job creation time. It is
                // also used as the report timestamp, so a job with no tested fibers reports its
                // start time.
                DateTime lastModTime = MiscUtils.Max(maxFiberModified, info.JobStart);
                FileInfo invInfo = new FileInfo(invFile);
                // The report is rebuilt only when the existing HTML file is older than the newest
                // fiber file or the job start. Touching the HTML file therefore suppresses
                // regeneration until another fiber file is written.
                if (invInfo.Exists && invInfo.LastWriteTime > lastModTime)
                {
                    Logger.Debug("Job status not changed since last status report.");
                    return;
                }

                PropertyMap metadata = new PropertyMap();
                AppUtils.WriteCommonMetadata("TESTDATA.Job Status Report",
                    uInfo, lastModTime, "NA,NA,NA", "", syncDevice, metadata);
                metadata.SetString("JobStatus",
                    string.Format(CultureInfo.InvariantCulture, "{0:f0}% Complete", percentDone * 100d));

                metadata.SetString("ResultDetails", string.Format(CultureInfo.InvariantCulture,
                    "{0} passed + {1} failed", passedFibers, info.FiberSummary.Count - passedFibers));

                info.JSONData = SSTUtils.ToJSONString(metadata);

                JobStatusReportGenerator gen = new JobStatusReportGenerator();

                string htmlPath = Path.Combine(devDir, _jobInfo.Name + ".html");
                string xsltPath = Path.Combine(FCProEnvironment.InstallDirectory, "JobStatusReport.xslt");
                gen.GenerateHtml(htmlPath, info, xsltPath);
            }
            catch (Exception ex)
            {
                Logger.Warn("Exception generating job status report", ex);
            }
        }


        #endregion

        #region Event handlers

        protected override void OnCurrentResultChanged()
        {
            base.OnCurrentResultChanged();
            // A shown result takes the current label as its fiber name, and its pass state and
            // comments are pushed to the properties. With no result, both are cleared.
            if (_currentInspectionResult != null)
            {
                CurrentTestResult = CurrentResult.PassFailResult;
                CurrentTestComments = _currentInspectionResult.Comments;
                _currentInspectionResult.FiberName = CurrentTestName;
            }
            else
            {
                CurrentTestResult = null;
                CurrentTestComments = null;
            }
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive == true)
            {

                // ENAB-15138 - return _curSCFMic to SAVE mode, in case OPM may have set it leaving to video workflow to disable the overlay.  Workflows need to take respt for mics
                if (_curSCFMic != null)
                {
                    // Becoming active sets the capture type again, because another workflow may
                    // have changed it on the shared microscope.
                    _curSCFMic.StillImageCapture = StillImageCaptureType.DataSlicesEachModuleDataSet;
                }
            }
        }
        #endregion

    }

    #endregion
}
