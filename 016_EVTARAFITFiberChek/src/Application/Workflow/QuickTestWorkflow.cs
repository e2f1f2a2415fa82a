/*
 * Runs a microscope end-face quick test through four states: live video, a frozen still, an
 * inspected result, and a file opened for review. It exposes the commands and state flags that the
 * UI binds to. The constructor ties each command's enable rule to property triggers on this
 * workflow and on the microscope/calibration/profile selector, so IsLive, IsFrozen, IsInspected,
 * IsArchived and IsOpenedFileState together decide what can run. Captured frames pass through
 * OnCaptureCompleted into _lastCapturedImage and CurrentResult. Inspection results arrive in
 * OnInspectionSuccess, which builds a single-fiber or connector-test result and may archive it
 * automatically. SaveImpl writes images, and DoArchive with GenerateReport writes reports,
 * device-info JSON and usage-tracking events. SerializeConnectorTest and InjectConnectorTest write
 * and read the same connector cache layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ionic.Zip;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.CustomerAnalytics;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reporting;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SST;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using DevFamily = EVTARA.FIT.Devices.DeviceFamily;
using OverallResult = EVTARA.FIT.FiberChek.Inspection.OverallResult;
using IMicroscope = EVTARA.FIT.FiberChek.Microscopes.IMicroscope;
using ExtensionMethods = EVTARA.FIT.Applications.ExtensionMethods;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// Quick-test variant of InspectionWorkflow. It adds the frozen, archived and opened-file flags
    /// to the base live/inspected/home flags and treats live video as its home state.
    /// </summary>
    public class QuickTestWorkflow : InspectionWorkflow, IQuickTestWorkflow
    {
        #region Local Data

        /// <summary>
        /// Observable backing stores. Setting Value notifies through NotifyPropertyChanged, and
        /// that notification is what the PropertyEvaluator triggers registered in the constructor
        /// react to.
        /// </summary>
        protected ObservableProperty<bool> _isFrozenProp;
        protected ObservableProperty<bool> _isArchivedProp;
        protected ObservableProperty<bool> _isOpenedFileStateProp;
        /// <summary>
        /// In Freeze mode the capture button freezes a still and FFP-type devices get a
        /// magnification-specific still-capture type. In Test mode the button runs TestFiber
        /// instead. Changes reach OnModeChanged through NotifyPropertyChanged.
        /// </summary>
        protected ObservableProperty<QuickTestMode> _mode;

        protected CATActionCommand _captureCmd;
        protected CATActionCommand<string> _saveCmd;
        protected CATActionCommand _viewReportCmd;
        /// <summary>
        /// _canSelectNextMicStgy gates the selector's SelectNextAvailableMicroscope command. The
        /// second strategy is ANDed into Save, and OnSelectedMicChanged sets its BaseValue from the
        /// selected device family.
        /// </summary>
        protected CanExecuteStrategy _canSelectNextMicStgy;
        protected CanExecuteStrategy _isNotSidewinderStgy;

        protected IRaisableEvent<FCProImage> _imageCaptEvent;
        protected IRaisableEvent<string> _imageSavedEvent;
        protected IRaisableEvent<string> _fileOpenedEvent;

        /// <summary>
        /// The last still frozen by a capture. GetImageToSave returns it while IsFrozen, and Save's
        /// enable rule in the frozen state requires it to be non-null.
        /// </summary>
        protected FCProImage _lastCapturedImage;
        /// <summary>
        /// Set as the last step of the constructor. NotifyPropertyChanged ignores Mode changes
        /// until then, so OnModeChanged never runs on a half-built object.
        /// </summary>
        protected bool _initialized;
        /// <summary>
        /// True only while SaveImpl runs its own capture. OnCaptureCompleted then skips the 'Freeze
        /// Image' tracking event, because the save records its own event.
        /// </summary>
        protected bool _isInSaveImpl;
        /// <summary>
        /// True while CaptureImpl is inside the microscope's Capture call. OnCaptureCompleted
        /// leaves freezing to CaptureImpl in that case, and curSCFMic_StillImageReceived ignores
        /// stills that arrive during the call.
        /// </summary>
        protected bool _hostInitiatedCapture = false;
        /// <summary>
        /// Busy notification shown during an SCF capture. It is dismissed in CaptureImpl's finally
        /// block and when the selected microscope changes while this workflow is selected.
        /// </summary>
        protected BusyItem _capturingBusyItem;

        /// <summary>
        /// Report path guessed from the last opened image file by TryGetReportPath. ViewReport
        /// opens it through OpenFile.
        /// </summary>
        protected string _openedFileReportPath;
        /// <summary>
        /// True when the current result was injected rather than produced by a live inspection. It
        /// lets GoLive run with no microscope selected, and OnIsLiveChanged clears it once the
        /// workflow is live again.
        /// </summary>
        protected bool _isResultInjected = false;

        /// <summary>
        /// Result collection behind the current connector test. OnInspectionSuccess creates a new
        /// one over the WIP cache folder, and InjectConnectorTest creates one over an extracted
        /// folder. DoArchive, GetDeviceInfo and SerializeConnectorTest read it.
        /// </summary>
        private InspectionResultCollection _connectorTestCache;

        /// <summary>
        /// Static loggers shared by all instances. They are created once, by the first constructor
        /// that finds them unset.
        /// </summary>
        private static EVTARA.FIT.Logging.ILogger _Logger;
        private static EVTARA.FIT.Logging.ILogger _PropertyLogger;
        private static EVTARA.FIT.Logging.ILogger _CommandLogger;

        #endregion


        #region Constructors

        /// <summary>
        /// Each PropertyEvaluator below pairs an EvaluateFunction with AddPropertyTrigger
        /// registrations that name the properties it watches. It is then attached to a command
        /// through ConfigureCanExecuteStrategy, or ConfigureIsSupportedStrategy for ViewReport. The
        /// base class must already have created _goLiveCmd, _testFiberCmd and _archiveCmd, because
        /// those are reconfigured here.
        /// </summary>
        public QuickTestWorkflow(IUnityContainer container, IMPCSelector mpcSelector, IUserInfoStore userInfoStore, INotificationService noteSvc, IMessageBoxService msgBoxSvc)
            : base(container, mpcSelector, userInfoStore, noteSvc, msgBoxSvc)
        {
            // Logger returns the static _Logger, so the logger factory is resolved only while the
            // shared loggers are still unset.
            if (Logger == null)
            {
                EVTARA.FIT.Logging.ILoggerFactory loggerFactory = _container.Resolve<EVTARA.FIT.Logging.ILoggerFactory>();
                _Logger = loggerFactory.CreateLogger("QuickTestWorkflow");
                _PropertyLogger = loggerFactory.CreateLogger("QuickTestWorkflow.ObservableProperty");
                _CommandLogger = loggerFactory.CreateLogger("QuickTestWorkflow.Command");
            }

            // Create commands
            _captureCmd = new CATActionCommand(this, "Capture", CaptureImpl, CommandLogger);
            // Capture is enabled only during live video, with a selected microscope that is
            // responding. An SCF microscope also needs its USB video enabled.
            PropertyEvaluator<bool> evaluator = new PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () =>
                {
                    if (!IsLive)
                        return false;

                    IMicroscope mic = _mpcSelector.SelectedMicroscope;
                    SCFMicroscope scfMic = mic as SCFMicroscope;
                    return mic != null && !mic.IsNotResponding && (scfMic == null || scfMic.IsUSBVideoEnabled);
                };
            evaluator.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            evaluator.AddPropertyTrigger(this, "IsLive");
            _captureCmd.ConfigureCanExecuteStrategy(evaluator);

            // GoLive needs either a selected microscope or an injected result, and is disabled
            // while the workflow is already live. This is why an opened or injected result can
            // return to live with no scope attached.
            evaluator = new PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () =>
                {
                    return ((_mpcSelector.SelectedMicroscope != null) || _isResultInjected) && !IsLive;
                };
            evaluator.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            evaluator.AddPropertyTrigger(this, "IsLive");
            _goLiveCmd.ConfigureCanExecuteStrategy(evaluator);

            // First enable rule for Save: a responding microscope, with USB video for SCF. Another
            // evaluator is configured on _saveCmd further down.
            _saveCmd = new CATActionCommand<string>(this, "Save", SaveImpl, CommandLogger);
            evaluator = new PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () =>
                {
                    IMicroscope mic = _mpcSelector.SelectedMicroscope;
                    SCFMicroscope scfMic = mic as SCFMicroscope;
                    return mic != null && !mic.IsNotResponding && (scfMic == null || scfMic.IsUSBVideoEnabled);
                };
            evaluator.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            _saveCmd.ConfigureCanExecuteStrategy(evaluator);

            // Add master can-execute strategy
            _captureCmd.CanExecuteStrategy.Add(_masterCanExecStgy);
            // The master strategy inherited from the base class is chained into both commands
            // created here, so both also obey the workflow-wide enable condition.
            _saveCmd.CanExecuteStrategy.Add(_masterCanExecStgy);

            // Create events
            IEventScope es = container.Resolve<IEventScope>();
            // Events come from the resolved event scope. ImageCaptured carries the frozen
            // FCProImage; ImageSaved and FileOpened carry file paths.
            _imageCaptEvent = es.GetRaisableEvent<FCProImage>(EventIDs.Window.ImageCaptured);
            _imageSavedEvent = es.GetRaisableEvent<string>(EventIDs.Window.ImageSaved);
            _fileOpenedEvent = es.GetRaisableEvent<string>(EventIDs.Window.FileOpened);

            //*** create observable properties
            _isFrozenProp = new ObservableProperty<bool>(this, "IsFrozen", NotifyPropertyChanged, PropertyLogger);
            _isArchivedProp = new ObservableProperty<bool>(this, "IsArchived", NotifyPropertyChanged, PropertyLogger);
            _isOpenedFileStateProp = new ObservableProperty<bool>(this, "IsOpenedFileState", NotifyPropertyChanged, PropertyLogger);

            _mode = new ObservableProperty<QuickTestMode>(this, "Mode", NotifyPropertyChanged, PropertyLogger);

            // Override can-execute of TestFiber
            evaluator = new PropertyEvaluator<bool>();
            // TestFiber requires all of these: an active, live workflow not in Freeze mode; a
            // responding microscope that supports inspection; for SCF, both USB video and
            // pass/fail enabled; and a selected calibration and profile.
            evaluator.EvaluateFunction = () =>
                {
                    if (!IsActive || !IsLive || Mode == QuickTestMode.Freeze)
                        return false;

                    IMicroscope mic = _mpcSelector.SelectedMicroscope;
                    SCFMicroscope scfMic = mic as SCFMicroscope;
                    if (mic != null && mic.SupportsInspection && !mic.IsNotResponding &&
                        (!(scfMic != null) || (scfMic.IsUSBVideoEnabled && scfMic.IsPassFailEnabled)) &&
                        _mpcSelector.SelectedCalibration != null && _mpcSelector.SelectedProfile != null)
                        return true;
                    return false;
                };
            evaluator.AddPropertyTrigger(this, "IsActive");
            evaluator.AddPropertyTrigger(this, "IsLive");
            evaluator.AddPropertyTrigger(this, "Mode");
            evaluator.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            evaluator.AddPropertyTrigger(_mpcSelector, "SelectedCalibration");
            evaluator.AddPropertyTrigger(_mpcSelector, "SelectedProfile");
            _testFiberCmd.ConfigureCanExecuteStrategy(evaluator);

            // Override can-execute of Archive
            evaluator = new PropertyEvaluator<bool>();
            // Archive requires an active workflow with an inspected result that is not yet
            // archived and not loaded from a file. Opened files therefore cannot be archived again
            // from here.
            evaluator.EvaluateFunction = () =>
                {
                    return IsActive && IsInspected && !IsArchived && !IsOpenedFileState && CurrentResult != null;
                };
            evaluator.AddPropertyTrigger(this, "IsActive");
            evaluator.AddPropertyTrigger(this, "IsInspected");
            evaluator.AddPropertyTrigger(this, "IsArchived");
            evaluator.AddPropertyTrigger(this, "IsOpenedFileState");
            evaluator.AddPropertyTrigger(this, "CurrentResult");
            _archiveCmd.ConfigureCanExecuteStrategy(evaluator);

            // ViewReport is supported (shown) only in opened-file state. Whether it can run is the
            // BaseValue that OpenFile sets from the existence of the guessed report file.
            _viewReportCmd = new CATActionCommand(this, "ViewReport", ViewReportImpl, CommandLogger);
            evaluator = new PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () =>
                {
                    return IsOpenedFileState;
                };
            evaluator.AddPropertyTrigger(this, "IsOpenedFileState");
            _viewReportCmd.ConfigureIsSupportedStrategy(evaluator);

            // Override can-execute of Save
            evaluator = new PropertyEvaluator<bool>();
            // Final Save rule, one branch per state. Frozen needs a captured image. Live needs a
            // responding microscope (with USB video for SCF), because SaveImpl captures first.
            // Otherwise there must be an inspected endface model whose selected image has pixels.
            evaluator.EvaluateFunction = () =>
                {
                    if (!IsActive)
                        return false;

                    // Freeze state
                    if (IsFrozen)
                        return _lastCapturedImage != null;

                        // Live state
                    else if (IsLive)
                    {
                        IMicroscope mic = MPCSelector.SelectedMicroscope;
                        SCFMicroscope scfMic = mic as SCFMicroscope;
                        if (mic != null && !mic.IsNotResponding &&
                            (!(scfMic != null) || scfMic.IsUSBVideoEnabled))
                            return true;
                        return false;
                    }

                        // Inspected state
                    else
                        return IsInspected && EndfaceDocumentModel != null && EndfaceDocumentModel.SelectedImage != null && EndfaceDocumentModel.SelectedImage.Image != null;
                };
            evaluator.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            evaluator.AddPropertyTrigger(this, "IsActive");
            evaluator.AddPropertyTrigger(this, "IsLive");
            evaluator.AddPropertyTrigger(this, "IsFrozen");
            evaluator.AddPropertyTrigger(this, "IsInspected");
            // The dotted trigger path re-evaluates Save when the endface model, its selected image
            // or that image's pixels change.
            evaluator.AddPropertyTrigger(this, "EndfaceDocumentModel.SelectedImage.Image");
            _saveCmd.ConfigureCanExecuteStrategy(evaluator);

            // An AND strategy whose BaseValue starts true. OnSelectedMicChanged sets it false for
            // one SCF device family, which disables Save while that family is selected.
            _isNotSidewinderStgy = new CanExecuteStrategy(ChainingFunctions.AND);
            _isNotSidewinderStgy.BaseValue = true;
            _saveCmd.AddCanExecuteStrategy(_isNotSidewinderStgy);

            //*** set-up event listeners
            es.Root.GetEvent<ReadingsLoggedEventArgs>(EventIDs.Application.OPMReadingsLogged).AddHandler(OnOPMReadingLogged);

            // The legacy report engine is created once per workflow. Its completion event drives
            // IsArchived and ReportArchived; its consolidated-progress event is forwarded through
            // RaiseReportProgressUpdated.
            _reportingEngine = new InspectionReport();
            _reportingEngine.WriteToDiskCompleted += new EventHandler<WriteToDiskCompletedEventArgs>(reportingEngine_WriteToDiskCompleted);
            _reportingEngine.ConsolidatedReportProgressUpdated += new EventHandler<ConsolidatedReportEventArgs>(reportingEngine_ProgressUpdated);

            // This evaluator gates nothing directly. PropertyName and Target make it write its
            // result into the strategy's BaseValue, and Evaluate() seeds that value once.
            // Selecting the next microscope is then blocked whenever a file is open.
            _canSelectNextMicStgy = new CanExecuteStrategy(MyChainingFunction);
            evaluator = new PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () =>
            {
                return !IsOpenedFileState;
            };
            evaluator.AddPropertyTrigger(this, "IsOpenedFileState");
            evaluator.PropertyName = "BaseValue";
            evaluator.Target = _canSelectNextMicStgy;
            evaluator.Evaluate();
            _mpcSelector.SelectNextAvailableMicroscope.AddCanExecuteStrategy(_canSelectNextMicStgy);
            // The evaluator is added to _keepAliveRefs so the workflow holds a reference to it; no
            // field here stores it otherwise.
            _keepAliveRefs.Add(evaluator);
            // From here on, a Mode change reaches OnModeChanged.
            _initialized = true;
        }

        #endregion


        #region ILoadable implementation


        /// <summary>
        /// These overrides hand the shared static loggers to the base class and the command and
        /// property helpers.
        /// </summary>
        protected override EVTARA.FIT.Logging.ILogger Logger => _Logger;
        protected override EVTARA.FIT.Logging.ILogger PropertyLogger => _PropertyLogger;
        protected override EVTARA.FIT.Logging.ILogger CommandLogger => _CommandLogger;

        #endregion


        /// <summary>
        /// The base notification always runs first, so bindings and evaluators see the change
        /// before the Mode hook. The hook is skipped while the constructor is still running.
        /// </summary>
        protected override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            if (!_initialized)
                return;

            if (propertyName == "Mode")
                OnModeChanged();
        }


        #region IQuickTestWorkflow implementation

        /// <summary>
        /// For quick test, home is live video, so returning home simply runs GoLive.
        /// </summary>
        public override void GoToHomeState()
        {
            GoLive.Execute();
        }

        public virtual bool IsFrozen
        {
            get { return _isFrozenProp.Value; }
            protected set { _isFrozenProp.Value = value; }
        }

        public virtual bool IsArchived
        {
            get { return _isArchivedProp.Value; }
            protected set { _isArchivedProp.Value = value; }
        }

        /// <summary>
        /// Public setter. OnModeChanged applies the new mode to the current SCF microscope's
        /// still-capture type.
        /// </summary>
        public QuickTestMode Mode
        {
            get { return _mode.Value; }
            set { _mode.Value = value; }
        }

        public ICATCommand Capture
        {
            get { return _captureCmd; }
        }

        public ICATCommand<string> SaveImage
        {
            get { return _saveCmd; }
        }

        public ICATCommand ViewReport
        {
            get { return _viewReportCmd; }
        }

        public IEvent<FCProImage> ImageCapturedEvent
        {
            get { return _imageCaptEvent; }
        }

        /// <summary>
        /// Dispatches on the lowercase extension. Reports go to an IReportViewer. Image and result
        /// files either go to the application model or are loaded here into an endface model in
        /// opened-file state. .opm files only raise FileOpened. A missing file logs a warning, and
        /// unknown extensions do nothing.
        /// </summary>
        public void OpenFile(string filePath)
        {
            // Make sure file exists
            if (!File.Exists(filePath))
            {
                Logger.Warn("Tried to open file \"{0}\" but it does not exist.", filePath);
                return;
            }

            // ToLowerInvariant makes the match case-insensitive, e.g. 'C:\Jobs\F1.PNG' gives
            // '.png'.
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            switch (extension)
            {
                case ".html":
                case ".pdf":
                    // TryResolve allows no viewer to be registered. In that case a warning is
                    // logged, but FileOpened is still raised.
                    var reportPopup = _container.TryResolve<IReportViewer>();
                    if (reportPopup != null)
                        reportPopup.Show(filePath);
                    else
                        Logger.Warn("No implementation of IReportViewer");

                    _fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
                    break;

                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".png":
                case ".bmp":
                case ".fcpi":
                case ".fcir":
                    // When workflow is active, call goes to application model
                    if (_mpcSelector.SelectedMicroscope != null || this.IsOpenedFileState)
                        _container.Resolve<IApplicationModel>().OpenFile.Execute(filePath);
                    else
                    {
                        // Local loading happens only when no microscope is selected and no file is
                        // open already. measurement and model start as null so the checks below
                        // can tell what loaded.
                        IEndfaceMeasurement measurement = null;
                        IEndfaceDocumentModel model = null;
                     

                        if (extension == ".fcir")
                        {
                            // open CIR file
                            CombinedInspectionResult cir;
                            // Deserialize reports through its out parameter. If it comes back
                            // null, model stays null and the fallback branch below builds the
                            // model from the path instead.
                            CombinedInspectionResult.Deserialize(filePath, out cir);
                            if (cir != null)
                            {
                                measurement = new FiberInspection(cir);
                                model = new EndfaceDocumentModel(measurement, null);
                            }
                        }
                        
                        // This is not an else-if, so ".fcir" also reaches the last branch, which
                        // builds a model from the file path only when nothing was loaded above.
                        if (extension == ".fcpi")
                        {
                            //open FCPI file
                            measurement = new FiberInspection(FCProImage.DeserializeFromFile(filePath));
                            model = new EndfaceDocumentModel(measurement, null);
                        }
                        else if (model == null)
                        {                           
                            // Fallback for plain images and for .fcir files that did not
                            // deserialize: the endface model is built from the path, and its
                            // Source becomes the measurement.
                            model = new EndfaceDocumentModel(filePath);
                            measurement = model.Source;
                        }

                        // If neither a measurement nor a model was produced, no state changes and
                        // no event is raised.
                        if (measurement != null || model != null)
                        {

                            // Makes this workflow the active one through the concrete manager
                            // type. If a different IInspectionWorkflowManager implementation is
                            // registered, the cast yields null and the override is skipped.
                            InspectionWorkflowManager wkMgr = _container.Resolve<IInspectionWorkflowManager>() as InspectionWorkflowManager;
                            if (wkMgr != null)
                                wkMgr.OverrideActiveWorkflow(this);

                            // Do not let this set the result property holder as this will fire the property changed event.  This will then invoke
                            // IsInspected that will cause a null result to be viewed.  Regardless, the result is captured and will be injected next
                            // property anyways.
                            _currentResultProp.SetValueWithoutNotify(measurement);

                            // note: setting the EndfaceModel Source injects it into the View
                            EndfaceDocumentModel = model;

                            // Example: 'F01[lowmag].png' gives 'F01.html', or 'F01.pdf' when no
                            // HTML report exists. ViewReport can run only if the chosen file
                            // exists.
                            _openedFileReportPath = TryGetReportPath(filePath);
                            _viewReportCmd.CanExecuteStrategy.BaseValue = File.Exists(_openedFileReportPath);

                            // Together these flags put the workflow in opened-file state. Save
                            // uses its inspected branch, Archive and TestFiber stay disabled, and
                            // GoLive is allowed only with a microscope or an injected result.
                            IsFrozen = false;
                            IsLive = false;
                            IsInspected = true;
                            IsInHomeState = false;
                            IsOpenedFileState = true;

                            _fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
                        }

                    }
                    break;

                // .opm files are not loaded here. Only listeners to FileOpened act on them.
                case ".opm":
                    _fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
                    break;

                default:
                    break;
            }
        }

        public virtual bool IsOpenedFileState
        {
            get { return _isOpenedFileStateProp.Value; }
            protected set { _isOpenedFileStateProp.Value = value; }
        }

        /// <summary>
        /// Try generating the name of the report file from the name and location of the
        /// specified image file.  We use simple text replacement and file existence tests
        /// instead of the fancy FIT Programming formatter functions for performance reasons.
        /// </summary>
        /// <param name="imageFilePath"></param>
        /// <returns></returns>
        private string TryGetReportPath(string imageFilePath)
        {
            // Stays null if the replacement throws, for example on a null path. The catch returns
            // whatever value was assigned last.
            string reportFilePath = null;
            try
            {
                // strip out suffix designations and change extension
                reportFilePath = System.Text.RegularExpressions.Regex.Replace(imageFilePath, @"\[lowmag\]|\[highmag\]|\[highmag-scratchview\]", "");
                // ChangeExtension adds the dot, e.g. 'C:\R\F01.png' becomes 'C:\R\F01.html'. The
                // PDF fallback below is returned without an existence check, so callers test it
                // with File.Exists.
                reportFilePath = Path.ChangeExtension(reportFilePath, "html");

                // if html report doesn't exist, try pdf
                if (!File.Exists(reportFilePath))
                    reportFilePath = Path.ChangeExtension(reportFilePath, "pdf");
            }
            catch
            {
                // do nothing
            }
            return reportFilePath;
        }

        /// <summary>
        /// Clears the frozen, inspected, archived and opened-file state and forgets the report
        /// path, then starts video on the selected microscope and marks the workflow live and home.
        /// With no microscope, only the flags change.
        /// </summary>
        protected override void GoLiveImpl()
        {
            IsFrozen = false;
            IsInspected = false;
            IsArchived = false;
            IsOpenedFileState = false;
            _openedFileReportPath = null;

            if (_mpcSelector.SelectedMicroscope != null)
            {
                _hostInitiatedGoLive = true; // prevents SelectedMicChanged from looping back
                _mpcSelector.SelectedMicroscope.StartVideo();
                _hostInitiatedGoLive = false;
            }
            IsLive = true;
            IsInHomeState = true;

            // set mode capture stamp mode
            if (_curSCFMic != null && IsTestMode == true)
            {
                // In Test mode the SCF still-capture type is reset to test-plus-measurement.
                // Freeze-mode capture types are applied in OnModeChanged, OnSelectedMicChanged and
                // OnMagnificationChanged.
                _curSCFMic.StillImageCapture = StillImageCaptureType.RAW_TEST_PLUS_MEASUREMENT;
            }
        }

        /// <summary>
        /// Synchronous capture from the selected microscope, done only while live. Because
        /// _hostInitiatedCapture is set around the call, OnCaptureCompleted does not freeze; the
        /// check at the end of this method does. A failed capture nulls _lastCapturedImage, so that
        /// check then leaves the state unfrozen.
        /// </summary>
        protected virtual void CaptureImpl()
        {
            if (_mpcSelector.SelectedMicroscope != null && IsLive)
            {
                // Only SCF microscopes get the busy indicator during capture.
                if (_mpcSelector.SelectedMicroscope is SCFMicroscope)
                    _capturingBusyItem = _noteSvc.PostBusyItem("CaptureWorkflow.Capturing");

                try
                {
                    _hostInitiatedCapture = true;
                    // Capture returns null on failure. The null branch clears both the last image
                    // and CurrentResult so Save and Archive have nothing stale to use, and it
                    // posts a CaptureFailed error that OnCaptureCompleted or SaveImpl later
                    // dismiss.
                    MicroscopeFrameData frame = _mpcSelector.SelectedMicroscope.Capture();
                    if (frame != null)
                        OnCaptureCompleted(frame);
                    else
                    {
                        _lastCapturedImage = null;
                        // If capture fails, clear inspection result
                        CurrentResult = null;
                        _curErrorItem = _noteSvc.PostErrorNotification(new LocalizedString(MiscUtils.FullName(ErrorCode.CaptureFailed)));
                    }
                    _hostInitiatedCapture = false;
                }
                finally
                {
                    // The busy item is dismissed even if Capture throws. TryDismissItem takes the
                    // field by ref so it can clear the reference.
                    _noteSvc.TryDismissItem(ref _capturingBusyItem);
                }
            }
            // If freezing succeeds, notify live state to be false
            if (_lastCapturedImage != null)
            {
                IsFrozen = true;
                IsInspected = false;
            }
        }

        /// <summary>
        /// Shared by host-requested captures (from CaptureImpl) and stills sent by the device (from
        /// curSCFMic_StillImageReceived). It wraps the frame as the last image and as a FiberImage
        /// result, raises ImageCaptured, and leaves live and home state.
        /// </summary>
        private void OnCaptureCompleted(MicroscopeFrameData frame)
        {
            _lastCapturedImage = new FCProImage(frame);
            CurrentResult = new FiberImage(_lastCapturedImage);

            // use this spot to notify applications that may want to use image
            _imageCaptEvent.RaiseEvent(new CATEventArgs<FCProImage>(this, _lastCapturedImage));

            IsLive = false;
            IsInHomeState = false;

            // Skipped during SaveImpl, so one save produces a single 'Save Image' tracking event
            // and no 'Freeze Image' event.
            if (!_isInSaveImpl)
            {
                Dictionary<string, string> auxProps = new Dictionary<string, string>();
                IMicroscope mic = _mpcSelector.SelectedMicroscope;
                if (mic != null)
                {
                    // Tracking keys: the microscope's full name, an autofocus flag (omitted for
                    // two microscope types), and for SCF microscopes the label, device type, and
                    // firmware when it is known.
                    auxProps.Add("mic", mic.FullName);

                    // always track AF, even though it may not have it because it gets
                    // logged along with the test outcome which might only apply to scopes that
                    // perform AF
                    if (mic.MicroscopeType != MicroscopeType.FIDO && mic.MicroscopeType != MicroscopeType.IMAGINE_USB)
                        auxProps.Add("af", mic.SupportsAutoFocus ? "1" : "0");

                    if (mic is SCFMicroscope)
                    {
                        auxProps.Add("lbl", ((SCFMicroscope)mic).Label);
                        var dvtOfSelectedMic = ((SCFMicroscope)mic).DeviceType;
                        auxProps.Add("dvt", dvtOfSelectedMic.ToString());
                        if (mic.CurrentFirmware != null)
                            auxProps.Add("fw", mic.CurrentFirmware.ToString());
                        // hostInit is recorded only for the three SCF device types listed here. It
                        // tells whether this application or the device started the capture.
                        switch (dvtOfSelectedMic)
                        {
                            case SCFDeviceType.DolphinOCT:
                            case SCFDeviceType.DolphinXLPro:
                            case SCFDeviceType.DolphinXLEZ:
                                auxProps.Add("hostInit", _hostInitiatedCapture.ToString());
                                break;
                            default:
                                break;
                        }
                    }
                }

                ActivityMonitor.Instance.TrackEvent("Inspection", "Freeze Image", auxProps);
            }

            // dismiss sidewinder densitometer error
            _noteSvc.TryDismissItem(ref _curErrorItem);

            // If LIVE is the result of client execution of CaptureCmd, then set IsFrozen to true.
            // If initiated by SCF host, then wait till explicit image capture is received to freeze the display.
            if (!_hostInitiatedCapture)
            {
                IsFrozen = true;
                IsInspected = false;
            }
        }

        /// <summary>
        /// Saves the current image to filePath, or to a path chosen in a dialog when filePath is
        /// empty. It also refreshes the SCF device-info record, picks a format from the extension,
        /// captures first when live, and tracks the save.
        /// </summary>
        protected void SaveImpl(string filePath)
        {
            // this can be NULL that is valid as this is a hook for all scopes
            SCFMicroscope curSCFMic = null;
            // deviceID stays empty for non-SCF microscopes. Paths built from it then reduce to the
            // reporting folder itself, because Path.Combine with an empty second part returns the
            // first part.
            String deviceID = "";
            if (MPCSelector.SelectedMicroscope is SCFMicroscope)
            {
                curSCFMic = (SCFMicroscope)MPCSelector.SelectedMicroscope;
                deviceID = curSCFMic.UniqueID;
            }

            _noteSvc.TryDismissItem(ref _curErrorItem);

            // Bitmap is only a starting value. The extension checks below always replace it before
            // it is used.
            ImageFormat format = ImageFormat.Bitmap;

            // If filePath is not provided, use the file browsing dialog to retrieve path
            if (MiscUtils.IsNullOrEmpty(filePath))
            {
                // The dialog starts in <Folder>\<deviceID>, created first if missing, when
                // GetSaveDirectory returns a folder. If it returns null, the dialog opens without
                // an initial directory.
                ImageFileDialogParams args = new ImageFileDialogParams();

                // Get path of directory to save report
                string saveDir = GetSaveDirectory(deviceID);
                // GetSaveDirectory may return null; the dialog then uses its own default location.
                if (saveDir != null)
                {
                    if (!Directory.Exists(saveDir))
                        Directory.CreateDirectory(saveDir);
                    args.InitialDirectory = saveDir;
                }

                // An empty or null path from the dialog means cancel, and the save ends before any
                // file or device record is written.
                filePath = _container.Resolve<IFileDialogService>().GetSaveFilePath(args);
                if (MiscUtils.IsNullOrEmpty(filePath))
                    return;

                // OnDeviceSaved runs only on the dialog path, not when the caller supplied a path.
                OnDeviceSaved(deviceID);
            }

            if (!Path.IsPathRooted(filePath))
            {
                // Relative paths are placed under the reporting folder, e.g. 'F01.png' becomes
                // '<Folder>\F01.png'.
                filePath = Path.Combine(_reportingSettings.Folder, filePath);
            }

            //*** StrataSync Device Update
            if (curSCFMic != null)
            {

                //get the strataSync directory
                String strataSyncDir = Path.Combine(_reportingSettings.Folder, deviceID);
                if (!Directory.Exists(strataSyncDir))
                {
                    Directory.CreateDirectory(strataSyncDir);
                }

                // For SCF microscopes the device-info record under <Folder>\<deviceID> is
                // refreshed on every save. An existing DeviceInfo.json is read, user info is
                // filled in, the import path is set to the target file's folder, and the record is
                // written back.
                StrataSyncDevice strataSyncDevice = new StrataSyncDevice(curSCFMic);

                //check for previously existing device info file
                String deviceInfoJsonFile = Path.Combine(strataSyncDir, @"StrataSync\DeviceInfo.json");

                if (File.Exists(deviceInfoJsonFile))
                {
                    strataSyncDevice.readFromFile(deviceInfoJsonFile);
                }

                UserInfo groupUserInfo = _userInfoStore.GetUserInfo();
                strataSyncDevice.fillInUserInfo(groupUserInfo);

                //get the dir of where the file is going to be saved
                DirectoryInfo parentDir = Directory.GetParent(filePath);
                // Directory.GetParent gives the folder the image will be written to, which the
                // record stores as its import directory.
                strataSyncDevice.ImportDirPath = parentDir.FullName;
                strataSyncDevice.BaseDirPath = strataSyncDir;

                strataSyncDevice.writeToFile();
            }
            //*** StrataSync Device Update

            // Determine format of file from extension
            if (!Path.HasExtension(filePath))
            {
                // default to png image
                filePath += ".png";
                // With no extension, '.png' is appended and PNG is used, e.g. 'F01' becomes
                // 'F01.png'.
                format = ImageFormat.Png;
            }
            else
            {
                try
                {
                    // GetImageFormat throws ArgumentException for extensions it does not handle.
                    // If the exception carries an 'extension' entry, the user sees an error and
                    // nothing is saved; otherwise it propagates. The device record above has
                    // already been written either way.
                    format = ImageFileDialogParams.GetImageFormat(filePath);
                }
                catch (ArgumentException ex)
                {
                    if (ex.Data.Contains("extension"))
                    {
                        // The localized template uses {N}, which is swapped to {0} after Localize
                        // so string.Format can insert the extension, e.g. '.TIF'.
                        _msgBoxService.Show(string.Format("{N} is not a supported image file format.".Localize().Replace("{N}", "{0}"), ex.Data["extension"].ToString().ToUpperInvariant()), MessageBoxResponse.OK, MessageBoxType.Error);
                        return;
                    }
                    else
                        throw;
                }
            }

            // Capture before saving if live
            if (IsLive)
            {
                // Saving while live captures first. _isInSaveImpl suppresses the freeze tracking
                // event, and CaptureImpl sets IsFrozen on success, so GetImageToSave returns the
                // new still.
                _isInSaveImpl = true;

                // Execute the capture command
                CaptureImpl();

                _isInSaveImpl = false;
            }

            // Retrieve image to save
            FCProImageBase img = GetImageToSave();

            // Nothing is written and no event is raised when there is no image, for example after
            // a failed capture or outside both the frozen and inspected states.
            if (img != null)
            {
                // Save image to disk
                if (format == ImageFormat.Png)
                {
                    // PNG output goes through PngImageBase so that an SCF save can embed the
                    // metadata JSON as a 'JSONData' text tag. Other formats are written by
                    // GraphicsEngine without metadata.
                    PngImageBase foundImg = new PngImageBase();
                    foundImg.Image = img.Image;

                    if (MPCSelector.SelectedMicroscope is SCFMicroscope)
                    {
                        String jsonString = this.CreateJsonString(DateTime.Now, _userInfoStore.GetUserInfo(), new StrataSyncDevice((SCFMicroscope)MPCSelector.SelectedMicroscope));
                        foundImg.SetTextTag("JSONData", jsonString);
                    }

                    foundImg.Save(filePath);
                }
                else
                    GraphicsEngine.Current.Save(img.Image, filePath, format);

                // Raise event to notify workflow listeners when image save completes
                _imageSavedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));

                // track usage
                var auxProps = new Dictionary<string, string>();
                // Same tracking keys as the freeze event, except hostInit, which applies only to
                // captures.
                IMicroscope mic = _mpcSelector.SelectedMicroscope;
                if (mic != null)
                {
                    auxProps.Add("mic", mic.FullName);
                    if (mic.MicroscopeType != MicroscopeType.FIDO && mic.MicroscopeType != MicroscopeType.IMAGINE_USB)
                        auxProps.Add("af", mic.SupportsAutoFocus ? "1" : "0");

                    if (mic is SCFMicroscope)
                    {
                        auxProps.Add("lbl", ((SCFMicroscope)mic).Label);
                        auxProps.Add("dvt", ((SCFMicroscope)mic).DeviceType.ToString());
                        if (mic.CurrentFirmware != null)
                            auxProps.Add("fw", mic.CurrentFirmware.ToString());
                    }
                }

                ActivityMonitor.Instance.TrackEvent("Inspection", "Save Image", auxProps);
            }
        }

        /// <summary>
        /// Metadata for a plain image save. Common fields are written by WriteCommonMetadata with
        /// the 'NA,NA,NA' placeholder and an empty GPS string, and OverallResult and ResultDetails
        /// are fixed at 'none' because no inspection applies.
        /// </summary>
        private String CreateJsonString(DateTime timestamp, UserInfo userInfo, StrataSyncDevice device)
        {
            String noConnector = "NA,NA,NA";
            String gpsString = "";

            //*** create JSON properyMap from combinedInspectionResults ***
            PropertyMap dataMap = new PropertyMap();
            AppUtils.WriteCommonMetadata(@"TESTDATA.Image", userInfo, timestamp, noConnector, gpsString, device, dataMap);

            dataMap.SetString("OverallResult", "none");
            dataMap.SetString("ResultDetails", "none");

            return SSTUtils.ToJSONString(dataMap);

        }

        /// <summary>
        /// Chooses the image by state: the frozen capture first, then the endface model's selected
        /// image when inspected. It returns null otherwise, which SaveImpl treats as nothing to
        /// save.
        /// </summary>
        protected virtual FCProImageBase GetImageToSave()
        {
            if (IsFrozen)
                return _lastCapturedImage;
            else if (IsInspected && EndfaceDocumentModel != null)
                return EndfaceDocumentModel.SelectedImage;
            else
                return null;
        }

        /// <summary>
        /// GetSaveReportPath returns null when the user cancels the dialog. Otherwise DoArchive
        /// runs with the settings' AutoIncrementFiberID flag and the stored user info.
        /// </summary>
        protected override void ArchiveImpl(string filePath, string comments)
        {
            filePath = GetSaveReportPath(filePath, comments);
            if (filePath == null) //User decided to cancel the dialog
                return;

            DoArchive(filePath, comments, null, _reportingSettings.AutoIncrementFiberID);
        }

        /// <summary>
        /// No suggested report file name is offered in quick test.
        /// </summary>
        protected override string GetSuggestedReportFileName()
        {
            return null;
        }

        //we provide userInfo and incrementFiberId arguments both of which default to the global user settings.
        private void DoArchive(string filePath, string comments, UserInfo userInfo, bool incrementFiberID)
        {
            // A listener to ReportArchiveStarted can set Handled to take over archiving. This
            // method then returns before anything is written.
            var evtArgs = new CATEventArgs(this);
            _reportArchiveStartedEvent.RaiseEvent(evtArgs);

            if (evtArgs.Handled)
                return;

            ILocationService locSvc = _container.Resolve<ILocationService>();
            String gps;
            // The GPS string is formatted with invariant culture as 'lat,lon', e.g. '45.5,-73.6'.
            // With no known location it is 'NA,NA,NA'.
            if (locSvc.LastKnownLocation != null)
            {
                gps = String.Format(CultureInfo.InvariantCulture, "{0},{1}", locSvc.LastKnownLocation.Latitude, locSvc.LastKnownLocation.Longitude);
            }
            else
            {
                gps = "NA,NA,NA";
            }
            

            // Replace user info 
            if (userInfo == null)
                userInfo = _userInfoStore.GetUserInfo();

            // Set the report type for next archive
            int fiberCountForRep = _currentInspectionResult.LinkedOPMReadings.Count;

            ReportLayout layoutForReporting = ReportLayout.Single; //Default.
            // The BT AlmeTra XML layout takes priority over the MPO layout for connector tests.
            if (FCProEnvironment.IsBTEdition && _reportingSettings.EnableEldeLorXml)
            {
                layoutForReporting = ReportLayout.AlmeTraXml;
            }
            else if (CurrentResult is IConnectorTest)
            {
                layoutForReporting = ReportLayout.MPO;
            }

            // This layout is set only on the legacy engine. The newer engines in GenerateReport
            // choose single or MPO output from the result type.
            _reportingEngine.ReportLayout = layoutForReporting;

            _reportingEngine.UserInfo = userInfo;
            _reportingEngine.ReportCulture = MainThread.CurrentCulture;
            _reportingEngine.IncludeProfileCriteria = _reportingSettings.IncludeProfileCriteria;
            // A connector test reports from _connectorTestCache, with the comments attached to the
            // connector. A single result reports the current combined result, with the comments
            // written onto it.
            if (CurrentResult is IConnectorTest)
            {
                _reportingEngine.CombinedInspectionResult = null;
                _reportingEngine.InspectionResults = _connectorTestCache;
                _reportingEngine.ConnectorComments = comments;

                IConnectorTest connTest = (IConnectorTest)CurrentResult;

                // Progress starts at 'loading individual reports' with zero counts before the
                // per-fiber JSON is built.
                RaiseReportProgressUpdated(new ConsolidatedReportEventArgs(ConsolidatedReportStatus.LoadingIndividualReports, 0, 0, null, ReportFormat.HTML));

                // The per-fiber loop runs inside PseudoWaitHandle.RunAndWait. The
                // ConsolidatedJSONData it sets is later read by GenerateReport's MPO engine.
                PseudoWaitHandle.RunAndWait(() =>
                {
                    FiberInspection individualIR;

                    OverallResult overallResult = new OverallResult();

                    // Device info starts as an empty record. With a selected microscope it is
                    // built from that microscope cast to SCFMicroscope.
                    StrataSyncDevice device = new StrataSyncDevice();
                    if (_mpcSelector.SelectedMicroscope != null)
                    {
                        device = new StrataSyncDevice((SCFMicroscope)_mpcSelector.SelectedMicroscope);
                    }

                    // The per-fiber JSON list is cleared and rebuilt in fiber order. Each fiber
                    // whose inspection is present adds one entry, even when that entry is empty.
                    _reportingEngine.ConnectorItemJsonStrings.Clear();

                    PropertyMap individualReportsMap = new PropertyMap();

                    for (int i = 0; i < connTest.FiberCount; i++)
                    {
                        individualIR = connTest.GetFiber(i) as FiberInspection;
                        if (individualIR != null && individualIR.Inspection != null)
                        {
                            //*** creating JSON for individual reports ***
                            String jsonString = CreateIndividualJsonString(individualIR.Inspection, userInfo, device, gps);
                            _reportingEngine.ConnectorItemJsonStrings.Add(jsonString);
                            if (!MiscUtils.IsNullOrEmpty(jsonString))
                            {
                                try
                                {
                                    PropertyMap indReportProps = new PropertyMap();
                                    SSTUtils.ReadJSONString(jsonString, indReportProps);
                                    // Individual reports are keyed by fiber name, or '<report file
                                    // name>-<index as 4 digits>' when the name is empty; e.g. file
                                    // 'Job12.pdf' and fiber 3 give 'Job12-0003'. A JSON that fails
                                    // to parse or merge is skipped without affecting the others.
                                    String indReportName = MiscUtils.IsNullOrEmpty(individualIR.Inspection.FiberName) ? String.Format("{0}-{1:D4}",Path.GetFileNameWithoutExtension(filePath),i) : individualIR.Inspection.FiberName;
                                    SSTUtils.Merge(indReportProps, individualReportsMap.SetNewPropertyMap(indReportName));
                                }
                                catch
                                {
                                    //do nothing
                                }
                            }


                            if (individualIR.Inspection.CombinedEvaluation != null)
                            {
                                // OverallResult accumulates PASS or FAIL from each evaluated
                                // fiber. Fibers without an evaluation add nothing.
                                overallResult.Update(individualIR.Inspection.CombinedEvaluation.PassesAll ? "PASS" : "FAIL");
                            }
                        }

                    }

                    // The consolidated JSON combines common metadata, the overall result and the
                    // merged individual reports under 'Reports'.
                    _reportingEngine.ConsolidatedJSONData = CreateJsonString(userInfo, overallResult, device, individualReportsMap, gps);
                });

                
            }
            else
            {
                _reportingEngine.ConnectorComments = null;
                _reportingEngine.CombinedInspectionResult = _currentInspectionResult;
                _reportingEngine.CombinedInspectionResult.Comments = comments;
            }
            _reportingEngine.SelectedMicroscope = _mpcSelector.SelectedMicroscope;
            _reportingEngine.PDFPassword = GetPDFPassword();
            // Format starts from the setting, but the file's extension wins: '.pdf' gives PDF and
            // '.html' gives HTML.
            ReportFormat format = _reportingSettings.Format;
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            if (extension == ".pdf" || extension == "pdf")
                format = ReportFormat.PDF;
            else if (extension == ".html" || extension == "html")
                format = ReportFormat.HTML;
            else
            {
                // for internal machines allow IR and CIR formats
                if (FCProAppInfo.IsInternalMachine && (extension.EndsWith("cir") || extension.EndsWith("zip")))
                {
                    // ok
                }
                else
                {
                    // Other extensions get the setting's extension appended, e.g. 'C:\R\F1' with
                    // HTML becomes 'C:\R\F1.html', and 'F1.txt' becomes 'F1.txt.html'. Only
                    // internal machines keep endings in 'cir' or 'zip', which GenerateReport
                    // serializes directly.
                    if (_reportingSettings.Format == ReportFormat.HTML)
                        extension = ".html";
                    else
                        extension = ".pdf";

                    filePath = filePath + extension;
                }
            }

            Logger.Debug("filePath: \"{0}\"", filePath);

            //*** add the JSON data in in the Combined Inspection Results AUX Persistent Data
            string deviceID = "";

            // SCF only: the device-info record is refreshed as in SaveImpl. The current result
            // gets a JSONData entry unless it already has one, so it keeps its first JSON if
            // archived again.
            if (MPCSelector.SelectedMicroscope is SCFMicroscope)
            {
                SCFMicroscope curSCFMic = (SCFMicroscope)MPCSelector.SelectedMicroscope;
                deviceID = curSCFMic.UniqueID;
                //get the strataSync directory
                String strataSyncDir = Path.Combine(_reportingSettings.Folder, deviceID);
                if (!Directory.Exists(strataSyncDir))
                {
                    Directory.CreateDirectory(strataSyncDir);
                }

                StrataSyncDevice strataSyncDevice = new StrataSyncDevice(curSCFMic);

                //check for previously existing device info file
                String deviceInfoJsonFile = Path.Combine(strataSyncDir, @"StrataSync", @"DeviceInfo.json");

                if (File.Exists(deviceInfoJsonFile))
                {
                    strataSyncDevice.readFromFile(deviceInfoJsonFile);
                }

                UserInfo groupUserInfo = _userInfoStore.GetUserInfo();
                strataSyncDevice.fillInUserInfo(groupUserInfo);

                //get the dir of where the file is going to be saved
                DirectoryInfo parentDir = Directory.GetParent(filePath);
                strataSyncDevice.ImportDirPath = parentDir.FullName;
                strataSyncDevice.BaseDirPath = strataSyncDir;

                strataSyncDevice.writeToFile();


                if (!_currentInspectionResult.AuxInfoPersistent.HasProperty(ExtensionMethods.NotNull(@"JSONData")))
                {
                    _currentInspectionResult.AuxInfoPersistent.Set(@"JSONData", CreateIndividualJsonString(_currentInspectionResult, userInfo, new StrataSyncDevice((SCFMicroscope)MPCSelector.SelectedMicroscope), gps));
                }
            }

            //Cache copy of reporting settings as it may change on background thread
            bool saveSupportFiles = _reportingSettings.SaveSupportFiles;
            // Report generation runs through RunAndWaitThrow, with the SCF microscope's IsHostBusy
            // set around it. saveSupportFiles was read before this call so the background work
            // uses a fixed value.
            PseudoWaitHandle.RunAndWaitThrow(() =>
            {
                if (_curSCFMic != null)
                {
                    _curSCFMic.IsHostBusy = true;
                }

                GenerateReport(filePath, format, saveSupportFiles);

                if (_curSCFMic != null)
                {
                    _curSCFMic.IsHostBusy = false;
                }
            });

            // Fiber ID is incremented only after generation returns, and the updated user info is
            // stored, so the next automatic file name uses the new ID.
            if (incrementFiberID)
            {
                userInfo.FiberID.DoIncrement();
                _userInfoStore.PutUserInfo(userInfo);
            }
            // The arguments are a fiber count of 1 and the count of linked OPM readings.
            // TrackSaveReport records the latter as 'orc' when OPM linking is enabled.
            TrackSaveReport(1, fiberCountForRep, _currentInspectionResult);

            // In this edition the customer-analytics record gets just the report's file name,
            // without its folder.
            if (FCProEnvironment.IsComcastEdition)
            {
                //Record CA event
                CARecordSaveReport(Path.GetFileName(filePath), _currentInspectionResult);
            }
        }

        /// <summary>
        /// Picks one of three writers. On internal machines, CIR or zip serializers are used.
        /// Otherwise a newer report engine is used when the environment flag for the result type is
        /// on, or FCProCore.App.SaveInspectionReport with the legacy engine when it is off.
        /// </summary>
        private void GenerateReport(string filePath, ReportFormat format, bool saveSupportFiles)
        {
            //*** possible override of HTML with CIR format ***
            if (FCProAppInfo.IsInternalMachine)
            {
                // On internal machines, a path ending in 'cir' with a single-fiber result is
                // written as a CIR that carries DeviceInfo and UserInfo in AuxInfoPersistent.
                // GetDeviceInfo reads that DeviceInfo back when no SCF microscope is attached.
                if (filePath.EndsWith("cir") && CurrentResult is IFiberInspection)
                {
                    //add the device and user information
                    _currentInspectionResult.AuxInfoPersistent.Set(ExtensionMethods.NotNull(@"DeviceInfo"), GetDeviceInfo());
                    _currentInspectionResult.AuxInfoPersistent.Set(ExtensionMethods.NotNull(@"UserInfo"), _reportingEngine.UserInfo);
                    CombinedInspectionResult.Serialize(_currentInspectionResult, filePath);
                    return;
                }

                // A path ending in 'zip' with a connector test is written by
                // SerializeConnectorTest in the layout that InjectConnectorTest reads.
                if (filePath.EndsWith("zip") && CurrentResult is IConnectorTest)
                {
                    SerializeConnectorTest(filePath);
                    return;
                }
            }

            // Separate environment flags select the newer engine for connector and single-fiber
            // reports.
            bool useNewReportEngine = false;
            if (CurrentResult is IConnectorTest)
            {
                useNewReportEngine = FCProEnvironment.GetBool(@"Reports.MPO.Live.NewEngine");
            }
            else
            {
                useNewReportEngine = FCProEnvironment.GetBool(@"Reports.Simplex.Live.Single.NewEngine");
            }

            if (useNewReportEngine == true)
            {
                ReportEngineBase engine = null;

                if (CurrentResult is IConnectorTest)
                {
                    // The MPO engine receives the consolidated JSON and connector comments built
                    // in DoArchive. Progress is reported as step 1 of 2 before the report is
                    // written.
                    engine = new MPOReportEngine();
                    ((MPOReportEngine)engine).Result = (IConnectorTest)CurrentResult;

                    ((MPOReportEngine)engine).JSONData = _reportingEngine.ConsolidatedJSONData;
                    ((MPOReportEngine)engine).ConnectorComments = _reportingEngine.ConnectorComments;

                    reportingEngine_ProgressUpdated(this, new ConsolidatedReportEventArgs(ConsolidatedReportStatus.WritingConsolidatedReport, 1, 2, filePath, format));
                }
                else
                {
                    engine = new SingleFiberReportEngine();
                    ((SingleFiberReportEngine)engine).Result = (IFiberInspection)CurrentResult;                    
                }

                // Options copy the legacy engine's user info, PDF password and criteria flag, plus
                // the main thread's UI language and formatting culture.
                engine.UserInfo = _reportingEngine.UserInfo;
                engine.Options.Language = MainThread.CurrentUICulture;
                engine.Options.Culture = MainThread.CurrentCulture;
                engine.Options.Format = format;
                engine.Options.PDFPassword = _reportingEngine.PDFPassword;
                engine.Options.IncludeProfileCriteria = _reportingEngine.IncludeProfileCriteria;
                engine.Options.SaveSupportFiles = _reportingSettings.SaveSupportFiles;                

                engine.DeviceInfo = GetDeviceInfo();

                engine.GenerateReport(filePath);

                if (CurrentResult is IConnectorTest)
                {
                    reportingEngine_ProgressUpdated(this, new ConsolidatedReportEventArgs(ConsolidatedReportStatus.LaunchingConsolidatedReport, 0, 0, filePath, format));
                }

                // The newer engines report completion by calling the legacy engine's handlers
                // directly, so IsArchived and ReportArchived behave the same on both paths.
                reportingEngine_WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(filePath, format));
            }
            else
            {
                FCProCore.App.SaveInspectionReport(_reportingEngine, filePath, format, saveSupportFiles);
            }
        }

        private SCFDeviceInfo GetDeviceInfo()
        {
            SCFDeviceInfo deviceInfo = new SCFDeviceInfo() { FirmwareVersion = new Version("0.0.0.0") };

            SCFMicroscope mic = _reportingEngine.SelectedMicroscope as SCFMicroscope;
            if (mic != null)
            {
                deviceInfo.Model = mic.DeviceType.GetDisplayModel();
                // For the USB device type with this product code, '-S' is appended to the display
                // model.
                if ((mic.DeviceType == SCFDeviceType.USB) && (mic.ProductCode == @"0972"))
                {
                    deviceInfo.Model += @"-S";
                }
                deviceInfo.FirmwareVersion = mic.FirmwareVersion;
                deviceInfo.SerialNumber = mic.Label;
            }
            else if (FCProAppInfo.IsInternalMachine)  //Read from cir
            {
                if (CurrentResult is IFiberInspection)
                {
                    CombinedInspectionResult cir = ((IFiberInspection)CurrentResult).Inspection;
                    if (cir.AuxInfoPersistent.HasProperty(ExtensionMethods.NotNull("DeviceInfo")))
                    {
                        SCFDeviceInfo foundVal = cir.AuxInfoPersistent.Get("DeviceInfo") as SCFDeviceInfo;
                        if (foundVal != null)
                            deviceInfo = foundVal;
                    }
                }
                else if (CurrentResult is IConnectorTest)
                {
                    IPropertyMap tpm = _connectorTestCache.AuxInfo.GetPropertyMap("DeviceInfo");
                    if (tpm != null)
                    {
                        deviceInfo.Model = tpm.GetString("Model");
                        Version fwVer = tpm.GetString("FirmwareVersion").TryParseVersion();
                        if (fwVer != null)
                            deviceInfo.FirmwareVersion = fwVer;
                        deviceInfo.SerialNumber = tpm.GetString("SerialNumber");
                    }
                }
            }

            return deviceInfo;
        }

        /// <summary>
        /// Writes the connector cache as a zip that InjectConnectorTest can read back: the cached
        /// results, ConnDef.xml, an optional ConnectorImage.bin, and FiberStates and DeviceInfo in
        /// AuxInfo.
        /// </summary>
        private void SerializeConnectorTest(string zipFilePath)
        {
            IConnectorTest connTest = (IConnectorTest)CurrentResult;
            // GetFiber is called for each viewable fiber and its return value is discarded, so the
            // call matters only for its effect on the connector test and its cache before
            // CacheCurrentItem.
            for (int i = 0; i < connTest.FiberStates.Count; i++)
            {
                if (connTest.FiberStates[i].IsViewable())
                    connTest.GetFiber(i);
            }

            _connectorTestCache.CacheCurrentItem();

            //cache the connector image if available
            byte[] imageBin;
            // The connector image file is written only when the device host returns one.
            if (_curSCFMic.DolphinDevHost.GetConnectorImage(out imageBin))
            {
                File.WriteAllBytes(Path.Combine(_connectorTestCache.CacheDirectory, "ConnectorImage.bin"), imageBin);
            }

            using (var fs = new FileStream(Path.Combine(_connectorTestCache.CacheDirectory, "ConnDef.xml"), FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                ConnectorDefinition.SaveToXml(connTest.ConnectorDefinition, fs);
            }

            //cache the connectors fiber states
            IPropertyList ipl = _connectorTestCache.AuxInfo.SetNewPropertyList("FiberStates");
            // Fiber states are stored as their integer values, in index order.
            for (int i = 0; i < connTest.FiberStates.Count; ++i)
            {
                ipl.AddInt((int)connTest.FiberStates[i]);
            }

            SCFDeviceInfo deviceInfo = GetDeviceInfo();
            IPropertyMap tpm = _connectorTestCache.AuxInfo.SetNewPropertyMap("DeviceInfo");
            tpm.SetString("Model", deviceInfo.Model);
            tpm.SetString("FirmwareVersion", deviceInfo.FirmwareVersion.ToString());
            tpm.SetString("SerialNumber", deviceInfo.SerialNumber);
            _connectorTestCache.CacheAuxInfo();

            // Any existing zip is deleted first so the archive holds only this cache. Entries are
            // added at the zip root, which matches extraction into the cache folder.
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }

            using (ZipFile zip = new ZipFile(zipFilePath))
            {
                zip.AddDirectory(_connectorTestCache.CacheDirectory, ".");
                zip.Save();
            }

            //recorded item to cir zip container - we are done
            RaiseReportProgressUpdated(new ConsolidatedReportEventArgs(ConsolidatedReportStatus.LaunchingConsolidatedReport, 0, 0, null, ReportFormat.HTML));
        }

        /// <summary>
        /// Also writes GPSData into the result's AuxInfoPersistent when it is absent, so later
        /// archives keep the first GPS value. Produces 'pass'/'fail' with '1 passed'/'1 failed'
        /// details when evaluated, plus the selected profile's name when a profile is selected.
        /// </summary>
        private String CreateIndividualJsonString(CombinedInspectionResult cir, IUserInfo userInfo, StrataSyncDevice strataSyncDevice, String gps)
        {
            if (!cir.AuxInfoPersistent.HasProperty(ExtensionMethods.NotNull(@"GPSData")))
            {
                cir.AuxInfoPersistent.Set(@"GPSData", gps);
            }

            string junk = "";

            PropertyMap dataMap = new PropertyMap();
            AppUtils.WriteCommonMetadata(@"TESTDATA.Inspection Report", userInfo, cir.InspectionTimeStamp, gps, junk, strataSyncDevice, dataMap);

            if (cir.CombinedEvaluation != null)
            {
                dataMap.SetString(@"OverallResult", cir.CombinedEvaluation.PassesAll ? @"pass" : @"fail");
                dataMap.SetString(@"ResultDetails", cir.CombinedEvaluation.PassesAll ? @"1 passed" : @"1 failed");
            }

            if (MPCSelector.SelectedProfile != null)
            {
                dataMap.SetString(@"ProfileName", MPCSelector.SelectedProfile.Name);
            }

            return SSTUtils.ToJSONString(dataMap);

        }

        /// <summary>
        /// Consolidated JSON for a connector report, timestamped with DateTime.Now. The per-fiber
        /// reports map is merged under 'Reports'.
        /// </summary>
        public static String CreateJsonString(UserInfo groupUserInfo, OverallResult overallResult, StrataSyncDevice device, PropertyMap reportsMap, String gps)
        {

      
                //*** create JSON from DataBind items ***
                string junk = "";

                PropertyMap dataMap = new PropertyMap();
                AppUtils.WriteCommonMetadata(@"TESTDATA.Inspection Report", groupUserInfo, System.DateTime.Now, gps, junk, device, dataMap);

                dataMap.SetString(@"OverallResult", overallResult.Result());
                dataMap.SetString(@"ResultDetails", overallResult.DetailedResult());

                // Add individual reports
                SSTUtils.Merge(reportsMap, dataMap.SetNewPropertyMap(@"Reports"));

                return SSTUtils.ToJSONString(dataMap);
        }

        /// <summary>
        /// Builds one 'Save Report' activity event from microscope, result, settings and user-info
        /// fields. Any exception is logged as a warning and does not reach the caller.
        /// </summary>
        protected void TrackSaveReport(int fiberCount, int opmReadingCount, CombinedInspectionResult cir, IDictionary<string, string> auxProps = null)
        {
            try
            {
                // Create trace data
                int connTestTraceMode = 0; //FIT Customizable setting
                var auxProperties = new Dictionary<string, string>();
                IMicroscope mic = _mpcSelector.SelectedMicroscope;
                if (mic != null)
                {
                    auxProperties.Add("mic", mic.FullName);
                    // always track AF, even though it may not have it because it gets
                    // logged along with the test outcome which might only apply to scopes that
                    // perform AF
                    if (mic.MicroscopeType != MicroscopeType.FIDO)
                        auxProperties.Add("af", mic.SupportsAutoFocus ? "1" : "0");

                    if (mic is SCFMicroscope)
                    {
                        auxProperties.Add("lbl", ((SCFMicroscope)mic).Label);
                        auxProperties.Add("dvt", ((SCFMicroscope)mic).DeviceType.ToString());
                        if (mic.CurrentFirmware != null)
                            auxProperties.Add("fw", mic.CurrentFirmware.ToString());

                        auxProperties.Add("cxnType", ((SCFMicroscope)mic).ConnectionType.FormatConnectionType());

                        SCFMicroscope scfMic = (SCFMicroscope)mic;

                        // Counters are added only when the microscope reports them and their
                        // values are non-negative.
                        int afCount;
                        if (scfMic.GetAutoFocusCount(out afCount) && afCount >= 0)
                            auxProperties.Add("afCnt", afCount.ToInvariantString());

                        long stepCount;
                        if (scfMic.GetFocusMotorStepCount(out stepCount) && stepCount >= 0)
                            auxProperties.Add("stepCnt", stepCount.ToString(CultureInfo.InvariantCulture));
                    }
                }

                if (cir != null)
                {
                    // evaluation
                    InspectionProfile prof = null;
                    // The profile comes from the low-mag result, falling back to high-mag. When
                    // neither result has one, the profile keys and 'ft' are omitted.
                    if (cir.LowMagResult != null)
                    {
                        prof = cir.LowMagResult.Profile;
                    }
                    if (prof == null && cir.HighMagResult != null)
                    {
                        prof = cir.HighMagResult.Profile;
                    }

                    if (prof != null)
                    {
                        auxProperties.Add("prof", prof.Name);
                        // UID as 16 uppercase hex digits, zero-padded.
                        auxProperties.Add("profUID", prof.UID.ToString("X16"));
                        auxProperties.Add("profAdv", prof.IsProfileAdvanced() ? "1" : "0");
                    }

                    if (cir.AuxInfoPersistent.HasProperty("OpticalSetting"))
                        auxProperties.Add("cal", cir.AuxInfoPersistent.GetString("OpticalSetting"));

                    if (prof != null)
                        auxProperties.Add("ft", prof.FiberType.ToString());

                    if (_mpcSelector.SelectedConnector != null)
                        auxProperties.Add("conn", _mpcSelector.SelectedConnector.Name);

                    if (cir.CombinedEvaluation != null)
                    {
                        auxProperties.Add("pass", cir.CombinedEvaluation.PassesAll ? "1" : "0");
                        if (!cir.CombinedEvaluation.PassesAll)
                        {
                            // For a failing result, zones are listed in order as 1 or 0, e.g.
                            // '1,0,1' when only the middle zone fails.
                            if (cir.CombinedEvaluation.Zones != null)
                                auxProperties.Add("zones", string.Join(",", cir.CombinedEvaluation.Zones.Select(z => z.PassesAll ? "1" : "0")));
                        }
                    }

                    // focus info
                    if (cir.LowMagResult != null && cir.LowMagResult.Image != null && cir.LowMagResult.Image.Metadata != null)
                    {
                        // Focus is recorded as percent quality and region number, e.g.
                        // FocusQuality 0.874 with region 2 gives '87,2'.
                        int quality = (int)Math.Round(cir.LowMagResult.Image.Metadata.FocusQuality * 100);
                        auxProperties.Add("lofo", string.Format("{0},{1}", quality, (int)cir.LowMagResult.Image.Metadata.FocusRegion));
                    }
                    if (cir.HighMagResult != null && cir.HighMagResult.Image != null && cir.HighMagResult.Image.Metadata != null)
                    {
                        int quality = (int)Math.Round(cir.HighMagResult.Image.Metadata.FocusQuality * 100);
                        auxProperties.Add("hifo", string.Format("{0},{1}", quality, (int)cir.HighMagResult.Image.Metadata.FocusRegion));
                    }

                    // comments
                    auxProperties.Add("tcne", !String.IsNullOrWhiteSpace(cir.Comments) ? "1" : "0");


                    // note that custom CIR settings are stored in AuxInfoPersistent for speed
                    if (cir.AuxInfoPersistent.HasProperty("uid"))
                        auxProperties.Add("uid", cir.AuxInfoPersistent.GetString("uid"));
                }

                if (_microscopeSettings.TestOnMFMode != TestOnMFMode.None)
                {
                    auxProperties.Add("tomfMod", _microscopeSettings.TestOnMFMode.ToString());
                    auxProperties.Add("tomfDel", _microscopeSettings.TestOnMFDelay.ToInvariantString());
                }

                //// always report these settings
                ReportFormat format = _reportingSettings.Format;
                // connTestTraceMode is fixed at 0 here, so both settings blocks guarded by it
                // always run.
                if (connTestTraceMode == 0)
                {
                    if (mic != null && mic.MicroscopeType != MicroscopeType.IMAGINE_USB)
                        auxProperties.Add("sve", _reportingSettings.EnableScratchView ? "1" : "0");
                    auxProperties.Add("ssf", _reportingSettings.SaveSupportFiles ? "1" : "0");
                    if (format == ReportFormat.PDF)
                        auxProperties.Add("ppPDF", _reportingSettings.PasswordProtectPDF ? "1" : "0");
                    auxProperties.Add("rm", _reportingSettings.Method.ToString());
                    auxProperties.Add("ipc", _reportingSettings.IncludeProfileCriteria ? "1" : "0");
                }
               
                //// default setting in QT mode is to display
                auxProperties.Add("rd", _reportingSettings.DisplayAfterArchive.ToString());

                auxProperties.Add("aifi", _reportingSettings.AutoIncrementFiberID ? "1" : "0");

                if (_reportingSettings.LinkOPMWithReport)
                    auxProperties.Add("orc", opmReadingCount.ToInvariantString());

                if (connTestTraceMode == 0)
                {
                    ReportLayout layout = _reportingSettings.Layout;
                    auxProperties.Add("layout", layout.ToString());
                    if (layout == ReportLayout.MPO)
                    {
                        auxProperties.Add("count", fiberCount.ToInvariantString());
                    }
                }                

                auxProperties.Add("format", format.ToString());

                // capture those report 'n archive settings !
                int ncols = FCProEnvironment.IsATTEdition ? 14 : 13;
                // userinfo2 encodes each field as three items: a hex hash of the value ('0' when
                // blank), then sort index and active flag for file-name fields (blanks otherwise).
                // Names are the standard ones plus up to two custom names, padded with '' to ncols
                // (14 or 13). A name with no matching field gives three blanks, so 13 names give
                // 39 items.
                var userInfoList = new List<string>(ncols);
                UserInfo userInfo = _userInfoStore.GetUserInfo();
                Dictionary<string, InfoField> infoFieldDic = userInfo.Fields.ToDictionary(fi => fi.Name);

                List<string> stds = new List<string>(UserInfo.StandardFieldNames);
                string[] customs = userInfo.GetCustomFieldNames().Take(2).ToArray();
                stds.AddRange(customs);
                while (stds.Count < ncols)
                    stds.Add("");

                foreach (var fieldName in stds)
                {
                    if (infoFieldDic.ContainsKey(fieldName))
                    {
                        InfoField fld = infoFieldDic[fieldName];
                        if (MiscUtils.IsNullOrWhiteSpace(fld.Value))
                            userInfoList.Add("0");
                        else
                            userInfoList.Add(fld.Value.TryGetHashCode().ToString("X"));
                        if (fld.IsValidFileNameField)
                        {
                            userInfoList.Add(fld.SortIndex.ToInvariantString());
                            userInfoList.Add(fld.IsActive ? "1" : "0");
                        }
                        else
                        {
                            userInfoList.Add("");
                            userInfoList.Add("");
                        }
                    }
                    else
                    {
                        userInfoList.Add("");
                        userInfoList.Add("");
                        userInfoList.Add("");
                    }
                }
                auxProperties.Add("userinfo2", string.Join(",", userInfoList));
                // The custom field names themselves are sent separately, because userinfo2 carries
                // only hashes.
                if (customs.Length > 0)
                    auxProperties.Add("cfn1", customs[0]);
                if (customs.Length > 1)
                    auxProperties.Add("cfn2", customs[1]);
                auxProperties.Add("fs", userInfo.FieldSeparatorField.Value);

                // add other props
                if (auxProps != null)
                {
                    // Caller-supplied properties overwrite keys of the same name set above.
                    foreach (var kvp in auxProps)
                        auxProperties[kvp.Key] = kvp.Value;
                }

                // track it
                ActivityMonitor.Instance.TrackEvent("Inspection", "Save Report", auxProperties);
            }
            catch (Exception ex)
            {
                Logger.Warn("ActivityMonitor exception", ex);
            }
        }

        /// <summary>
        /// Returns early when customer analytics is disabled.
        /// </summary>
        private  void CARecordSaveReport(string fileName, EVTARA.FIT.FiberChek.Inspection.CombinedInspectionResult result)
        {
                if (!CAManager.Instance.IsEnabled)
                    return;

                // The timestamp is sent in UTC. Device fields stay null when the selected
                // microscope is not SCF, and calibration and profile become text through
                // TryToString.
                DateTime timestamp = result.InspectionTimeStamp.ToUniversalTime();
                // This assumes CombinedEvaluation is non-null for Comcast recording.
                bool pass = result.CombinedEvaluation.PassesAll;                
                string deviceFamilyName = null, deviceLabel = null, firmware = null;
                var mic = _mpcSelector.SelectedMicroscope as SCFMicroscope;                
                if (mic != null)
                {
                    deviceFamilyName = mic.DeviceFamily.GetDisplayName();
                    deviceLabel = mic.Label;
                    firmware = mic.CurrentFirmware.TryToString();
                }

                string calibration = MiscUtils.TryToString(_mpcSelector.SelectedCalibration);
                string profile = MiscUtils.TryToString(_mpcSelector.SelectedProfile);
                
                CAManager.Instance.RecordQTSaveReport(timestamp, fileName, pass, calibration, profile, deviceFamilyName, deviceLabel, firmware);
        }

        /// <summary>
        /// Reuses OpenFile, whose .html/.pdf case shows the report viewer. A null or missing path
        /// fails the existence check there and only logs a warning.
        /// </summary>
        private void ViewReportImpl()
        {
            OpenFile(_openedFileReportPath);
        }



        /// <summary>
        /// Stores the combined result and wraps it as a connector test or a single FiberInspection.
        /// It then sets inspected state, posts the matching notice, stamps GPS, and either archives
        /// automatically or pre-fills a quick-save name.
        /// </summary>
        protected override void OnInspectionSuccess(CombinedInspectionResult result)
        {
            // get cir
            Logger.Debug("");

            _currentInspectionResult = result;

            if (_curSCFMic != null)
            {
                var states = _curSCFMic.GetLastConnectorFiberStates();
                // A connector test applies only when the SCF microscope returns fiber states and
                // the selected connector has a fiber type other than None. The WIP cache folder is
                // emptied first so results from an earlier connector do not mix in.
                if (states != null && states.Length > 0 && _mpcSelector.SelectedConnector != null && _mpcSelector.SelectedConnector.FiberType != FiberType.None)
                {
                    // Connector test...
                    String inspCacheDir = Path.Combine(FCProEnvironment.JobsWIPDirectory, "ConnectorTestCache");
                    MiscUtils.ClearDirectoryContents(inspCacheDir);

                    _connectorTestCache = new InspectionResultCollection(inspCacheDir);

                    var connTest = new ConnectorTest(_connectorTestCache, _mpcSelector.SelectedConnector, result, _curSCFMic, _reportingSettings.IncludeConnectorImage);
                    // When the connector fails as a whole, the first fiber in Fail state is loaded
                    // so there is something to show in the report view.
                    if (connTest.PassFailResult == false)
                    {
                        // the connector failed to be inspected, based on incorrect connector def or bad connector,
                        // find a failed fiber and look at that to at least generate a report view
                        for (int i = 0; i < connTest.FiberStates.Count; i++)
                        {
                            if (connTest.FiberStates[i] == RibbonConnectorCellState.Fail)
                            {
                                connTest.GetFiber(i);
                                break;
                            }
                        }
                    }

                    CurrentResult = connTest;
                }
                else
                {
                    // Regular inspection...
                    CurrentResult = new FiberInspection(result);
                }
            }
            else
            {
                // inspection without scope means injected image from e.g. opencirfile
                CurrentResult = new FiberInspection(result);
            }

            // Inspected state: not frozen, not live, away from home. This enables Archive and the
            // inspected branch of Save.
            IsFrozen = false;
            IsLive = false;
            IsInspected = true;
            IsInHomeState = false;
            
            // Only one notice is shown, in this order: high-mag core saturation, then low-mag core
            // saturation, then, in the scratch-artifact edition, a toast with the artifact message
            // if one exists. Otherwise the current error is dismissed.
            if (_currentInspectionResult.HighMagResult != null && !_currentInspectionResult.HighMagResult.Evaluation.PassesCoreSaturation)
            {
                PostErrorNotification(new LocalizedString(MiscUtils.FullName(ErrorCode.HighMagCoreSaturated)));
            }
            else if (_currentInspectionResult.LowMagResult != null && !_currentInspectionResult.LowMagResult.Evaluation.PassesCoreSaturation)
            {
                PostErrorNotification(new LocalizedString(MiscUtils.FullName(ErrorCode.LowMagCoreSaturated)));
            }
            else if (FCProEnvironment.IsScratchArtifactEdition)
            {
                string artifactMsg = _currentInspectionResult.AuxInfo.GetString("ScratchArtifactMessage");
                if (artifactMsg != null)
                {
                    _noteSvc.PostToast(new ToastNotification("ScratchArtifactMessage", artifactMsg));
                }
            }
            else
            {
                DismissErrorNotification();
            }

            // The GPS position is written into the result itself, in the same 'lat,lon' format
            // used by DoArchive.
            ILocationService locSvc = _container.Resolve<ILocationService>();
            if (locSvc.LastKnownLocation != null)
            {
                result.AuxInfoPersistent.Set("GPSData", String.Format(CultureInfo.InvariantCulture, "{0},{1}", locSvc.LastKnownLocation.Latitude, locSvc.LastKnownLocation.Longitude));
            }

            if (FCProEnvironment.IsComcastEdition)
            {
                //Record CA event
                CARecordTestFiber(result);
            }

            // MPO and BT AlmeTra results are never auto-archived. AutoIfPass archives only when
            // the current result passes.
            bool? autoArchive = false;
            // Automatic archiving happens only under Auto, or under AutoIfPass when PassFailResult
            // is true. The MPO layout and the XML-edition case are checked first and override both
            // methods.
            if (_reportingSettings.Layout == ReportLayout.MPO)
            {
                //MPO will not auto save, only produce a result to then save.
                autoArchive = false;
            }
            else if (FCProEnvironment.IsBTEdition && _reportingSettings.EnableEldeLorXml)
            {
                //Order is important here - in BT AlmeTraXml is saved by connector test driver, not test fiber driver
                autoArchive = false;
            }
            else if (_reportingSettings.Method == ReportingMethod.Auto)
            {
                autoArchive = true;
            }
            else if (_reportingSettings.Method == ReportingMethod.AutoIfPass)
            {
                autoArchive = CurrentResult.PassFailResult;
            }
            if (autoArchive == true)
            {
                AutoArchive();
            }
            else if (_reportingSettings.Method == ReportingMethod.QuickSave && string.IsNullOrWhiteSpace(SaveReport.Param1))
            {
                // In QuickSave, an empty SaveReport parameter is filled with the automatic file
                // name, without an extension.
                UserInfo quickSaveUserInfo = _userInfoStore.GetUserInfo();
                SaveReport.Param1 = BuildAutoArchiveFileName(quickSaveUserInfo, null);
            }
        }

        /// <summary>
        /// Same fields as the save-report record, without a file name. CombinedEvaluation is read
        /// directly, so the result must have been evaluated.
        /// </summary>
        private void CARecordTestFiber(CombinedInspectionResult result)
        {
            if (!CAManager.Instance.IsEnabled)
                return;

            DateTime timestamp = result.InspectionTimeStamp.ToUniversalTime();
            bool pass = result.CombinedEvaluation.PassesAll;
            string deviceFamilyName = null, deviceLabel = null, firmware = null;
            var mic = _mpcSelector.SelectedMicroscope as SCFMicroscope;
            if (mic != null)
            {
                deviceFamilyName = mic.DeviceFamily.GetDisplayName();
                deviceLabel = mic.Label;
                firmware = mic.CurrentFirmware.TryToString();
            }

            string calibration = MiscUtils.TryToString(_mpcSelector.SelectedCalibration);
            string profile = MiscUtils.TryToString(_mpcSelector.SelectedProfile);

            CAManager.Instance.RecordQTTestFiber(timestamp, pass, calibration, profile, deviceFamilyName, deviceLabel, firmware);
        }

        /// <summary>
        /// Archives to &lt;Folder&gt;\&lt;deviceID&gt;, which is the folder itself for non-SCF
        /// microscopes. The file name is built from the user-info fields, with the format's
        /// lowercase name as the extension (PDF gives 'pdf'). Fiber ID is always incremented here,
        /// whatever AutoIncrementFiberID says.
        /// </summary>
        protected void AutoArchive()
        {
            Logger.Debug("");

            String filePath = null;
            string extension = null;

            String deviceID = "";
            if (this.MPCSelector.SelectedMicroscope is SCFMicroscope)
            {
                deviceID = ((SCFMicroscope)this.MPCSelector.SelectedMicroscope).UniqueID;
            }

            filePath = Path.Combine(_reportingSettings.Folder, deviceID);
            extension = _reportingSettings.Format.ToString().ToLowerInvariant();

            // Combine strings to create file name
            UserInfo userInfo = _userInfoStore.GetUserInfo();
            string fileName = BuildAutoArchiveFileName(userInfo, extension);
            fileName = MiscUtils.MakeValidFileNameWithPath(filePath, fileName);

            // Execute archive
            DoArchive(Path.Combine(filePath, fileName), null, userInfo, true);
        }

        /// <summary>
        /// Uses active fields in SortIndex order. Fiber ID is taken from userInfo.FiberID, other
        /// empty fields are skipped, and long values are cut to 30 characters. Example with
        /// separator '_': Job 'A12' then Site 'North', extension 'pdf', gives 'A12_North.pdf', with
        /// the Fiber ID inserted at its sort position.
        /// </summary>
        protected string BuildAutoArchiveFileName(UserInfo userInfo, string extension)
        {
            List<string> lst = new List<string>();
            //We are going to break workflow here a little for performance reasons.  UserInfo knows about IsVisible in this context, but this
            //provides a little bit of a short cut and does not need to track the IsVisible setting.  This function is called very rapidly so
            //every little bit helps
            foreach (InfoField fld in userInfo.Fields.Where(f => f.IsActive == true).OrderBy(f => f.SortIndex))
            {
                if (fld.Name == "Fiber ID")
                {
                    lst.Add(userInfo.FiberID.ToString());//Use extension instead of value
                }
                else if (!String.IsNullOrEmpty(fld.Value))
                {
                    string val = fld.Value;
                    if (val.Length > 30)
                    {
                        val = val.Substring(0, 30);
                    }
                    lst.Add(val);
                }
            }

            // Joined with the user's separator, trimmed, then made into a valid file name.
            string fileName = string.Join(userInfo.FieldSeparatorField.Value, lst.ToArray()).Trim();
            fileName = MiscUtils.MakeValidFileName(fileName);

            // A null or empty extension adds no dot, which is how QuickSave gets a bare name.
            if (!string.IsNullOrEmpty(extension))
            {
                fileName = fileName + "." + extension;
            }

            return fileName;
        }

        /// <summary>
        /// Accepts either a zip written by SerializeConnectorTest or an already extracted cache
        /// folder. It rebuilds the ConnectorTest from ConnDef.xml and the cached results, lets the
        /// caller adjust one result, and injects the test.
        /// </summary>
        public void InjectConnectorTest(String path, Action<CombinedInspectionResult> modCIRCallback = null)
        {
            String cacheDir = path;

            // For a zip, the cache folder is the path with '.zip' removed, e.g. 'C:\T\Conn1.zip'
            // gives 'C:\T\Conn1'. A path that is not an existing file is used as the folder
            // directly.
            if (File.Exists(path))
            {
                // zip file
                cacheDir = path.Replace(@".zip", "");

                using (ZipFile zip = ZipFile.Read(path))
                {
                    // Every entry is checked before anything is extracted. If any entry would
                    // resolve outside the cache folder, InvalidDataException is thrown and no file
                    // is written.
                    string baseDir = Path.GetFullPath(cacheDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    string basePrefix = baseDir + Path.DirectorySeparatorChar;
                    foreach (ZipEntry entry in zip)
                    {
                        string target = Path.GetFullPath(Path.Combine(baseDir, entry.FileName)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        if (!target.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(target, baseDir, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException(string.Format("Archive entry \"{0}\" lies outside of the extraction directory.", entry.FileName));
                        }
                    }

                    foreach (ZipEntry entry in zip)
                    {
                        entry.Extract(cacheDir, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }

            _connectorTestCache = new InspectionResultCollection(cacheDir);

            // The callback receives only the first non-null result with an index below
            // GreatestIndex.
            if (modCIRCallback != null)
            {
                //in preflight mode the first index might not be inspection result so we cannot set a constant index
                for (int i = 0; i < _connectorTestCache.GreatestIndex; ++i)
                {
                    CombinedInspectionResult cir = _connectorTestCache.Get(i);
                    if (cir != null)
                    {
                        modCIRCallback(cir);
                        break;
                    }
                }
            }

            // ConnDef.xml is required. Loading throws if the cache does not contain it.
            XElement xe = XDocument.Load(Path.Combine(cacheDir, "ConnDef.xml")).Root;
            ConnectorDefinition connDef = ConnectorDefinition.LoadFromXElement(xe);

            ConnectorImage ci = null;
            string ciFile = Path.Combine(cacheDir, "ConnectorImage.bin");
            // The connector image is loaded only when its file exists and the settings include
            // connector images.
            if (File.Exists(ciFile) && _reportingSettings.IncludeConnectorImage)
            {
                ci = new ConnectorImage(EVTARA.FIT.SmartClassFiber.SCFConnectorImage.FromBinary(File.ReadAllBytes(ciFile)));
            }

            ConnectorTest connTest = new ConnectorTest(_connectorTestCache, connDef, ci);

            //Update the IR to be the last fiber thats been inspected.....
            for (int i = 0; i < connTest.FiberCount; i++)
            {
                // After the loop, _currentInspectionResult is the inspection of the last fiber
                // that has one. DoArchive and OPM linking use it.
                IFiberInspection fIR = connTest.GetFiber(i) as IFiberInspection;

                if (fIR != null)
                {
                    _currentInspectionResult = fIR.Inspection;
                }
            }

            InjectConnectorTest(connTest);
        }

        /// <summary>
        /// Puts an already built connector test into inspected state. The injected flag lets GoLive
        /// run even with no microscope selected.
        /// </summary>
        public void InjectConnectorTest(IConnectorTest connTest)
        {
            _isResultInjected = true;
            CurrentResult = connTest;

            IsFrozen = false;
            IsLive = false;
            IsInspected = true;
            IsInHomeState = false;
        }

        /// <summary>
        /// A file that fails to deserialize gives null, which the overload below ignores.
        /// </summary>
        public void InjectInspectionResult(string cirFilePath)
        {
            CombinedInspectionResult cir;
            CombinedInspectionResult.Deserialize(cirFilePath, out cir);
            InjectInspectionResult(cir);
        }

        /// <summary>
        /// Marks the result as injected and runs the normal success path. _curSCFMic and the
        /// selected connector still decide between a connector test and a single result, as for a
        /// live inspection.
        /// </summary>
        public void InjectInspectionResult(CombinedInspectionResult cir)
        {
            if (cir != null)
            {
                _isResultInjected = true;
                OnInspectionSuccess(cir);
            }
        }

        /// <summary>
        /// Maps button combinations by state. Live: capture freezes in Freeze mode or tests; focus
        /// autofocuses; both autofocus, then capture, or test unless test-on-autofocus is on.
        /// Frozen: capture saves the image; focus or both go live. Inspected: capture saves the
        /// report on IsFVFamily autofocus scopes, else goes live; focus or both go live; mag alone
        /// toggles magnification.
        /// </summary>
        protected override void OnMicroscopeButtonPressed(bool captureBtn, bool focusBtn, bool magBtn, bool saveBtn)
        {
            if (IsLive)
            {
                if (captureBtn && !focusBtn)
                {
                    if (IsFreezeMode)
                        Capture.Execute();
                    else
                        TestFiber.Execute();
                }
                else if (focusBtn && !captureBtn)
                {
                    _liveMicControls.RunAutoFocus.Execute();
                }
                else if (captureBtn && focusBtn)
                {
                    // With both buttons pressed, autofocus is started through ExecuteNow before
                    // the capture or test command.
                    _liveMicControls.RunAutoFocus.ExecuteNow();

                    if (IsFreezeMode)
                        Capture.Execute();
                    else if (_microscopeSettings.AutoFocus.TestOnAutoFocus == false)
                        TestFiber.Execute();
                }
            }
            else if (IsFrozen)
            {
                if (captureBtn && !focusBtn)
                {
                    SaveImage.Execute(null);
                }
                else if (focusBtn && !captureBtn)
                {
                    GoLive.Execute();
                }
                else if (captureBtn && focusBtn)
                {
                    GoLive.Execute();
                }
            }
            else if (IsInspected)
            {
                if (captureBtn && !focusBtn)
                {
                    // For FVs, we prefer capture button to save the report
                    IMicroscope mic = _mpcSelector.SelectedMicroscope;
                    if (mic != null && mic.MicroscopeType.IsFVFamily() && mic.SupportsAutoFocus)
                        SaveReport.Execute();
                    else
                        GoLive.Execute();
                }
                else if (focusBtn && !captureBtn)
                {
                    GoLive.Execute();
                }
                else if (captureBtn && focusBtn)
                {
                    GoLive.Execute();
                }
                else if (magBtn && !captureBtn && !focusBtn)
                {
                    EndfaceDocumentModel.ToggleMagnification.Execute();
                }
            }

            // The save button is handled after the state branches and independently of them, so it
            // can act in addition to a capture-button action.
            if (saveBtn)
            {
                if (IsFreezeMode)
                {
                    SaveImage.Execute(null);
                }
                else
                {
                    SaveReport.Execute();
                }
            }
        }

        /// <summary>
        /// Readings are attached only when linking is enabled, this or the OPM workflow is active,
        /// and an inspected result exists that is not yet archived. Their count later becomes 'orc'
        /// in save tracking.
        /// </summary>
        protected virtual void OnOPMReadingLogged(ReadingsLoggedEventArgs args)
        {
            // Check setting flag
            if (_reportingSettings.LinkOPMWithReport)
            {
                // Check if we are the active application
                if (!IsActive && !OPMWorkflowIsActive)
                    return;

                // Check state
                if (IsInspected && !IsArchived && _currentInspectionResult != null)
                    _currentInspectionResult.LinkedOPMReadings.Add(args.ReadingValues);
            }
        }

        /// <summary>
        /// Going live ends any injected-result session, so GoLive again needs a selected
        /// microscope.
        /// </summary>
        protected override void OnIsLiveChanged()
        {
            base.OnIsLiveChanged();
            if (IsLive)
            {
                _isResultInjected = false;
            }
        }

        /// <summary>
        /// When the workflow becomes active while not live and the selected microscope's video is
        /// stopped, it goes live again without running the GoLive command.
        /// </summary>
        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();

            // Resume video when workflow becomes active
            if (IsActive && !IsLive && _mpcSelector.SelectedMicroscope != null && _mpcSelector.SelectedMicroscope.VideoState == VideoState.STOPPED)
                GoLiveImpl();
        }

        /// <summary>
        /// Selection re-runs the microscope handler so the capture settings match the current
        /// equipment.
        /// </summary>
        protected override void OnIsSelectedChanged()
        {
            //When the workflow selected it might actually be a new instance so need to inform of correct equipment
            OnSelectedMicChanged();
        }

        /// <summary>
        /// Only for FFP-type device families while this workflow is selected in Freeze mode. Low
        /// magnification maps to RAW_IFOV400_MEASUREMENT, anything else to RAW_MEASUREMENT.
        /// </summary>
        protected override void OnMagnificationChanged() 
        {
            // FFP does not allow change in magnification during still capture operation.
            // QT needs to send a command to update the magnification before initiating the capture.
            if (IsSelected && IsFreezeMode && _curSCFMic != null)
            {
                // Legacy device (Dolphin and Sidewinder), no need.
                DevFamily df = _curSCFMic.DeviceFamily;
                if (df == DevFamily.FFP_UDCU || df == DevFamily.IFOV_FFP)
                {                    
                    // Send a command to the FFP that the magnification has changed.
                    var captMode = (_curSCFMic.Magnification == MagnificationType.Low) 
                        ? StillImageCaptureType.RAW_IFOV400_MEASUREMENT : 
                          StillImageCaptureType.RAW_MEASUREMENT;

                    _curSCFMic.StillImageCapture = captMode;
                }                
            }
        }

        /// <summary>
        /// After the base handler, the still-capture type is set as in OnModeChanged. The two
        /// FFP-type families also get auto-center from settings and a SAVEBUTTONMODE SAVE command.
        /// Save's device-family strategy is refreshed, and a pending capture busy item is dismissed
        /// when this workflow is selected.
        /// </summary>
        protected override void OnSelectedMicChanged()
        {
            base.OnSelectedMicChanged();

            if (_curSCFMic != null)
            {
                if (_curSCFMic.DeviceFamily == DevFamily.FFP_UDCU || _curSCFMic.DeviceFamily == DevFamily.IFOV_FFP)
                {
                    if (IsFreezeMode)
                    {
                        var captMode = (_curSCFMic.Magnification == MagnificationType.Low) ? 
                            StillImageCaptureType.RAW_IFOV400_MEASUREMENT : 
                            StillImageCaptureType.RAW_MEASUREMENT;

                        _curSCFMic.StillImageCapture = captMode;
                            
                    }
                    else
                    {
                        _curSCFMic.StillImageCapture = StillImageCaptureType.RAW_TEST_PLUS_MEASUREMENT;
                    }

                    _curSCFMic.IsAutoCenterOn = _microscopeSettings.IsAutoCenterOn;
                    _curSCFMic.SendCommand("SAVEBUTTONMODE SAVE");
                }
                else
                {
                    _curSCFMic.StillImageCapture = StillImageCaptureType.RAW_TEST_PLUS_MEASUREMENT;
                }

                _isNotSidewinderStgy.BaseValue = !(_curSCFMic.DeviceFamily == DevFamily.Sidewinder);
            }
            else
            {
                _isNotSidewinderStgy.BaseValue = true;
            }

            if (IsSelected)
            _noteSvc.TryDismissItem(ref _capturingBusyItem);
        }

        /// <summary>
        /// Changing calibration, profile or connector while not live returns to live video and
        /// discards the frozen or inspected view.
        /// </summary>
        protected override void OnSelectedCalChanged()
        {
            if (!IsLive)
                _goLiveCmd.Execute();
        }

        protected override void OnSelectedProfileChanged()
        {
            if (!IsLive)
                _goLiveCmd.Execute();
        }

        protected override void OnSelectedConnectorChanged()
        {
            if (!IsLive)
                _goLiveCmd.Execute();
        }

        /// <summary>
        /// Stills pushed by the device are accepted only when no host capture is in progress and
        /// this workflow is selected in Freeze mode. Processing is queued asynchronously on the UI
        /// thread when called from another thread.
        /// </summary>
        protected override void curSCFMic_StillImageReceived(object sender, MicroscopeFrameData frame)
        {
            if (!_hostInitiatedCapture)
            {
                if (IsSelected && IsFreezeMode)
                {
                    if (_threadMarshaller.IsInvokeRequired())
                    {
                        _threadMarshaller.InvokeAsync(new Action<MicroscopeFrameData>(OnCaptureCompleted), frame);
                    }
                    else
                        OnCaptureCompleted(frame);
                }
            }
        }

        protected override void OnMicroscopeGoLive()
        {
            GoLive.Execute();
        }

        //Local subscribers
        protected virtual void reportingEngine_WriteToDiskCompleted(object sender, WriteToDiskCompletedEventArgs e)
        {
            // Marshals to the UI thread synchronously before changing state.
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new Action<object, WriteToDiskCompletedEventArgs>(reportingEngine_WriteToDiskCompleted), sender, e);
                return;
            }

            // IsArchived is set only when not live, so a report finishing after the user has gone
            // live does not mark the new session as archived.
            if (!IsLive)
                IsArchived = true;

            var evtArgs = new CATEventArgs<string>(this, e.FilePath);
            _reportArchivedEvent.RaiseEvent(evtArgs);
        }

        private void reportingEngine_ProgressUpdated(object sender, ConsolidatedReportEventArgs e)
        {
            RaiseReportProgressUpdated(e);
        }

        /// <summary>
        /// Mode helpers. Mode values other than Freeze and Test make both false.
        /// </summary>
        private bool IsFreezeMode { get { return Mode == QuickTestMode.Freeze; } }
        private bool IsTestMode { get { return Mode == QuickTestMode.Test; } }

        /// <summary>
        /// Still-capture type by device family and mode. For the two FFP-type families in Freeze
        /// mode, Low magnification gives RAW_IFOV400_MEASUREMENT and other magnifications give
        /// RAW_MEASUREMENT. Every other case, including Test mode, gives RAW_TEST_PLUS_MEASUREMENT.
        /// </summary>
        protected void OnModeChanged()
        {
            if (_curSCFMic != null)
            {
                // Legacy device (Dolphin and Sidewinder), no need.
                DevFamily df = _curSCFMic.DeviceFamily;
                if (df == DevFamily.FFP_UDCU || df == DevFamily.IFOV_FFP)
                {
                    if (IsFreezeMode)
                    {
                        var captMode = 
                            (_curSCFMic.Magnification == MagnificationType.Low) ? 
                            StillImageCaptureType.RAW_IFOV400_MEASUREMENT : 
                            StillImageCaptureType.RAW_MEASUREMENT;

                        _curSCFMic.StillImageCapture = captMode;
                    }
                    else
                    {
                        _curSCFMic.StillImageCapture = StillImageCaptureType.RAW_TEST_PLUS_MEASUREMENT;
                    }
                }
                else
                {
                    _curSCFMic.StillImageCapture = StillImageCaptureType.RAW_TEST_PLUS_MEASUREMENT;
                }
            }
        }

        #endregion
    }
}
