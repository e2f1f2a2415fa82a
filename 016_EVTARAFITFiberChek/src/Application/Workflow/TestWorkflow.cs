/*
 * Runs the test-fiber side of the capture workflow. It exposes TestFiber, SaveReport,
 * ViewReportDetails and ViewReport commands, and their enabled state is recomputed from observable
 * flags (IsActive, IsLive, IsFrozen, IsInspected, IsArchived, IsOpenedFileState) and from the
 * selector's microscope, calibration and profile. A test runs through FCProCore.App.TestFiber with
 * this object passed as IInspectionCallbacks. The InspectionStarted, InspectionCaptureCompleted
 * and InspectionCompleted callbacks then raise window events, time the run, post status text and,
 * on success, store LastInspectionResult, which rebuilds InspectionDocumentModel. Saving goes
 * through ArchiveImpl or AutoArchive into DoArchive, which hands the shared report engine to
 * SaveInspectionReport; the engine's completion event then sets IsArchived. Microscope-initiated
 * tests, progress and button presses arrive through handlers attached in OnSelectedMicChanged, and
 * usage telemetry is sent through ActivityMonitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.FiberChek.Microscopes;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.BT;
using Microsoft.Practices.Prism.UnityExtensions;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.SmartClassFiber;
using System.IO;
using EVTARA.FIT.FiberChek.Properties;
using System.Windows.Forms;
using EVTARA.FIT.SST;
using EVTARA.FIT.Analytics;
using System.Text.RegularExpressions;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Profiles;
using System.Security.Cryptography;
using log4net;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
	/// <summary>
	/// Main work flow for use with Test Fiber command.
	/// </summary>
	public class TestWorkflow : CaptureWorkflow, ITestWorkflow
	{
		/// <summary>
		/// Backing stores for the public state flags. Each one is built in the constructor with
		/// this object's NotifyPropertyChanged, so every change raises a property notification
		/// under the name that the command evaluators register as a trigger.
		/// </summary>
		protected ObservableProperty<bool> _isFrozenProp;
		protected ObservableProperty<bool> _isInspectedProp;
		protected ObservableProperty<bool> _isArchivedProp;
		protected ObservableProperty<bool> _isOpenedFileStateProp;
		/// <summary>
		/// Most recent inspection result. Setting it runs the NotifyPropertyChanged override, which
		/// replaces InspectionDocumentModel to match.
		/// </summary>
		protected ObservableProperty<CombinedInspectionResult> _lastInspResultProp;
		protected ObservableProperty<IInspectionDocumentModel> _inspDocModelProp;
		/// <summary>
		/// Commands handed out by the TestFiber, SaveReport, ViewReportDetails and ViewReport
		/// properties; their availability is wired to PropertyEvaluators in the constructor.
		/// </summary>
		protected CATActionCommand _testFiberCmd;
		protected ParameterizedCATActionCommand<string, string> _archiveCmd;
		protected CATActionCommand _viewReportDetailsCmd;
		protected CATActionCommand _viewReportCmd;
		/// <summary>
		/// Chained into the selector's SelectNextAvailableMicroscope command. Its BaseValue is
		/// false while an opened file is displayed, which blocks switching microscopes in that
		/// state.
		/// </summary>
		protected CanExecuteStrategy _canSelectNextMicStgy;

		/// <summary>
		/// Events registered on the window event scope under ITestWorkflow. The inspection events
		/// are raised from the IInspectionCallbacks methods and the archive events from DoArchive
		/// and the report engine's completion handler.
		/// </summary>
		protected IRaisableEvent _inspectionStartedEvent;
		protected IRaisableEvent _inspectionImageCaptureCompleteEvent;
		/// <summary>
		/// Raised before the final completed event. A handler that sets Handled makes
		/// InspectionCompleted return early, skipping telemetry, state changes and the completed
		/// event.
		/// </summary>
		protected IRaisableEvent<CombinedInspectionResult> _inspectionPreviewCompletedEvent;
		protected IRaisableEvent<CombinedInspectionResult> _inspectionCompletedEvent;
		protected IRaisableEvent _reportArchiveStartedEvent;
		protected IRaisableEvent<string> _reportArchivedEvent;

		/// <summary>
		/// One report engine reused for every archive. DoArchive overwrites its properties before
		/// each save, and its WriteToDiskCompleted handler is attached once in the constructor.
		/// </summary>
		protected InspectionReport _reportingEngine;
		/// <summary>
		/// Path of an .html or .pdf report beside an opened image or .fcir file. OpenFile sets it
		/// through TryGetReportPath, ViewReportImpl opens it, and GoLiveImpl clears it.
		/// </summary>
		protected string _openedFileReportPath;
		/// <summary>
		/// Cached by GetPDFPassword after it is first derived, and reset to null whenever password
		/// protection does not apply.
		/// </summary>
		protected string _pdfPassword;
		/// <summary>
		/// Start times use DateTime.MinValue to mean "not started", and durations use -1 to mean
		/// "not measured"; InspectionCompleted computes the durations and resets the starts.
		/// </summary>
		protected DateTime _testFiberStartTime = DateTime.MinValue;
		protected int _testFiberTotalDurMS = 0;
		protected DateTime _analysisStartTime = DateTime.MinValue;
		protected int _analysisDurMS = 0;
		/// <summary>
		/// Code of the latest completed inspection. OnSelectedMicChanged reads it to decide whether
		/// a leftover failure message should be cleared.
		/// </summary>
		protected ErrorCode _lastInspectionCode = ErrorCode.Inspection_Successful;
		/// <summary>
		/// True only while TestFiberImpl is inside its try block. While it is set,
		/// curSCFMic_TestFinshed skips its completion handling, and the Test Fiber telemetry for
		/// BTM8xx hardware reports it as "hostInit".
		/// </summary>
		private bool _hostInitiatedTest;
		/// <summary>
		/// Set by InspectionStarted and cleared by InspectionCompleted, so a second start
		/// notification for the same run is ignored.
		/// </summary>
		private bool _testRunning;
		/// <summary>
		/// Set once the first still image reports Current &gt;= Target; the still-image progress
		/// handler then maps into the second progress stage instead of the first.
		/// </summary>
		private bool _firstImageReceived;
		/// <summary>
		/// OPMModule resolved lazily and cached by OPMWorkflowIsActive.
		/// </summary>
		private IWorkflow _opmWorkflow;

		/// <summary>
		/// Static and shared by all instances. The first constructed instance creates them from the
		/// container's ILoggerFactory, and later instances reuse them.
		/// </summary>
		protected static ILoggerFactory LoggerFactory;
		private static ILogger Logger;
		private static ILogger PropertyLogger;
		private static ILogger CommandLogger;

		/// <summary>
		/// Initializes a new instance of the TestWorkflow class.
		/// </summary>
		/// <param name="container"></param>
		/// <param name="mpcSelector"></param>
		/// <param name="userInfoStore"></param>
		/// <param name="statusMsgHandler"></param>
		/// <param name="appStatus"></param>
		/// <param name="msgBoxSvc"></param>
        public TestWorkflow(IUnityContainer container, IMPCSelector mpcSelector, IUserInfoStore userInfoStore, IStatusMessageHandler statusMsgHandler, IApplicationStatus appStatus, IMessageBoxService msgBoxSvc)
            : base(container, mpcSelector, appStatus, msgBoxSvc, statusMsgHandler, userInfoStore)
		{
			// The loggers are static, so only the first instance resolves the factory. Every later
			// instance skips this block and uses the same loggers.
			if (Logger == null)
			{
				LoggerFactory = _container.Resolve<ILoggerFactory>();
				Logger = LoggerFactory.CreateLogger("TestWorkflow");
				PropertyLogger = LoggerFactory.CreateLogger("TestWorkflow.ObservableProperty");
				CommandLogger = LoggerFactory.CreateLogger("TestWorkflow.Command");
			}

			// The names passed here must match the strings used in AddPropertyTrigger calls and in
			// the NotifyPropertyChanged switch, because notifications are matched by name.
			_isFrozenProp = new ObservableProperty<bool>(this, "IsFrozen", NotifyPropertyChanged, PropertyLogger);
			_isInspectedProp = new ObservableProperty<bool>(this, "IsInspected", NotifyPropertyChanged, PropertyLogger);
			_isArchivedProp = new ObservableProperty<bool>(this, "IsArchived", NotifyPropertyChanged, PropertyLogger);
			_isOpenedFileStateProp = new ObservableProperty<bool>(this, "IsOpenedFileState", NotifyPropertyChanged, PropertyLogger);
			_lastInspResultProp = new ObservableProperty<CombinedInspectionResult>(this, "LastInspectionResult", NotifyPropertyChanged, PropertyLogger);
			_inspDocModelProp = new ObservableProperty<IInspectionDocumentModel>(this, "InspectionDocumentModel", NotifyPropertyChanged, PropertyLogger);

            // TestFiber can run only when the workflow is active and live, and a responsive
            // microscope that supports inspection is selected along with a calibration and a
            // profile.
            _testFiberCmd = new CATActionCommand(this, "TestFiber", TestFiberImpl, CommandLogger);
            PropertyEvaluator<bool> testFiberEval = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () =>
                {
                    if (!IsActive) return false;
                    if (!IsLive) return false;

                    // An SCFMicroscope must also have USB video and pass/fail enabled. For any
                    // other microscope type the cast gives null, and those two checks are skipped.
                    MicroscopeBase mic = _mpcSelector.SelectedMicroscope;
                    SCFMicroscope scfMic = mic as SCFMicroscope;
                    if (mic != null && mic.SupportsInspection && !mic.IsNotResponding && (scfMic == null || scfMic.IsUSBVideoEnabled && scfMic.IsPassFailEnabled) &&
                        _mpcSelector.SelectedCalibration != null && _mpcSelector.SelectedProfile != null)
                    {
                        return true;
                    }
                    return false;
                }
            };
            // The evaluator recomputes only when one of these named properties changes on this
            // workflow or on the selector.
            testFiberEval.AddPropertyTrigger(this, "IsActive");
            testFiberEval.AddPropertyTrigger(this, "IsLive");
            testFiberEval.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            testFiberEval.AddPropertyTrigger(_mpcSelector, "SelectedCalibration");
            testFiberEval.AddPropertyTrigger(_mpcSelector, "SelectedProfile");
            _testFiberCmd.ConfigureCanExecuteStrategy(testFiberEval);

            // SaveReport takes a file path and comments. It is enabled for an active workflow
            // holding an inspected, not yet archived result that did not come from an opened file.
            _archiveCmd = new ParameterizedCATActionCommand<string, string>(this, "SaveReport", ArchiveImpl, CommandLogger);
            PropertyEvaluator<bool> archiveEval = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () =>
                {
                    return IsActive && IsInspected && !IsArchived && !IsOpenedFileState && LastInspectionResult != null;
                }
            };
            archiveEval.AddPropertyTrigger(this, "IsActive");
            archiveEval.AddPropertyTrigger(this, "IsInspected");
            archiveEval.AddPropertyTrigger(this, "IsArchived");
            archiveEval.AddPropertyTrigger(this, "IsOpenedFileState");
            archiveEval.AddPropertyTrigger(this, "LastInspectionResult");
            _archiveCmd.ConfigureCanExecuteStrategy(archiveEval);

            // The details view needs only a current result, so unlike SaveReport it also works for
            // opened files and already archived results.
            _viewReportDetailsCmd = new CATActionCommand(this, "ViewReportDetails", ViewReportDetailsImpl, CommandLogger);
            PropertyEvaluator<bool> viewReportDetailsEval = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () =>
                {
                    return IsActive && IsInspected && LastInspectionResult != null;
                }
            };
            viewReportDetailsEval.AddPropertyTrigger(this, "IsActive");
            viewReportDetailsEval.AddPropertyTrigger(this, "IsInspected");
            viewReportDetailsEval.AddPropertyTrigger(this, "LastInspectionResult");
            _viewReportDetailsCmd.ConfigureCanExecuteStrategy(viewReportDetailsEval);

            // ViewReport sets IsSupported rather than CanExecute, so the command is offered only
            // in opened-file state. Whether it can run is set separately in OpenFile, depending on
            // whether a report file exists next to the opened image.
            _viewReportCmd = new CATActionCommand(this, "ViewReport", ViewReportImpl, CommandLogger);
            PropertyEvaluator<bool> viewReportEval = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () =>
                {
                    return IsOpenedFileState;
                }
            };
            viewReportEval.AddPropertyTrigger(this, "IsOpenedFileState");
            _viewReportCmd.ConfigureIsSupportedStrategy(viewReportEval);

            // Availability of the base class's save-image command. The branches are tried in
            // order: frozen needs a captured image; live needs a responding microscope (an SCF one
            // also needs USB video); inspected needs a selected image with pixel data. The order
            // matches GetImageToSave.
            PropertyEvaluator<bool> saveEval = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () =>
                {
                    if (!IsActive) return false;

                    if (IsFrozen)
                    {
                        return LastCapturedImage != null;
                    }
                    else if (IsLive)
                    {
                        MicroscopeBase mic = _mpcSelector.SelectedMicroscope;
                        SCFMicroscope scfMic = mic as SCFMicroscope;
                        if (mic != null && !mic.IsNotResponding)
                        {
                            if (scfMic == null)
                            {
                                return true;
                            }
                            else
                            {
                                return scfMic.IsUSBVideoEnabled;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (IsInspected)
                    {
                        return InspectionDocumentModel != null && InspectionDocumentModel.SelectedImage != null && InspectionDocumentModel.SelectedImage.Image != null;
                    }

                    return false;
                }
            };
            saveEval.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            saveEval.AddPropertyTrigger(this, "IsActive");
            saveEval.AddPropertyTrigger(this, "IsLive");
            saveEval.AddPropertyTrigger(this, "IsFrozen");
            saveEval.AddPropertyTrigger(this, "IsInspected");
            // A nested path trigger, so saving is re-evaluated when the document model's selected
            // image or its Image changes, not only when the model itself is replaced.
            saveEval.AddPropertyTrigger(this, "InspectionDocumentModel.SelectedImage.Image");
            _saveCmd.ConfigureCanExecuteStrategy(saveEval);

            // Each event is registered under ITestWorkflow with a window-level ID. Subscribers
            // reach them through the public IEvent properties below.
            var eventScope = _container.Resolve<IEventScope>();
            _inspectionStartedEvent = eventScope.Register(typeof(ITestWorkflow),  EventIDs.Window.InspectionStarted);
            _inspectionImageCaptureCompleteEvent = eventScope.Register(typeof(ITestWorkflow),  EventIDs.Window.InspectionImageCaptureComplete);
            _inspectionPreviewCompletedEvent = eventScope.Register<CombinedInspectionResult>(typeof(ITestWorkflow),  EventIDs.Window.InspectionPreviewCompleted);
            _inspectionCompletedEvent = eventScope.Register<CombinedInspectionResult>(typeof(ITestWorkflow),  EventIDs.Window.InspectionCompleted);
            _reportArchivedEvent = eventScope.Register<string>(typeof(ITestWorkflow),  EventIDs.Window.ReportArchived);
            _reportArchiveStartedEvent = eventScope.Register(typeof(ITestWorkflow),  EventIDs.Window.ReportArchiveStarted);

            // OPM readings are subscribed on the root scope, so readings logged anywhere in the
            // application arrive. Autofocus events come from this window's scope only.
            eventScope.Root.GetEvent<ReadingsLoggedEventArgs>( EventIDs.Application.OPMReadingsLogged).AddHandler(OnOPMReadingLogged);
            eventScope.GetEvent<AutoFocusEventArgs>( EventIDs.Window.AutoFocusEvent).AddHandler(OnAutoFocusEvent);

			// The completion handler is attached once here, and every later DoArchive call on this
			// engine reports through it.
			_reportingEngine = new InspectionReport();
			_reportingEngine.WriteToDiskCompleted += new EventHandler<WriteToDiskCompletedEventArgs>(reportingEngine_WriteToDiskCompleted);

			// The evaluator below writes into this strategy's BaseValue, and MyChainingFunction
			// combines that value into the result of the chained command.
			_canSelectNextMicStgy = new CanExecuteStrategy(MyChainingFunction);            

            // Targets the strategy's BaseValue property instead of a command, so any change to
            // IsOpenedFileState pushes !IsOpenedFileState into _canSelectNextMicStgy.
            PropertyEvaluator<bool> canSNMicStg = new PropertyEvaluator<bool>() {EvaluateFunction = ()=>
                                                                                       {
                                                                                        return !IsOpenedFileState; }, 
            PropertyName = "BaseValue", Target = _canSelectNextMicStgy };

            canSNMicStg.AddPropertyTrigger(this, "IsOpenedFileState");
            // Evaluated once now, so BaseValue is correct before IsOpenedFileState first changes.
            canSNMicStg.Evaluate();

			_mpcSelector.SelectNextAvailableMicroscope.AddCanExecuteStrategy(_canSelectNextMicStgy);
            // Added to _keepAliveRefs so the evaluator stays reachable for as long as this
            // workflow is.
            _keepAliveRefs.Add(canSNMicStg);
        }

		/// <summary>
		/// Notify that the propertyName via the NotifyPropertyChanged Event.
		/// </summary>
		/// <param name="propertyName"></param>
		protected override void NotifyPropertyChanged(string propertyName)
		{
			// The base runs first, so listeners see the LastInspectionResult change before the
			// document model is replaced.
			base.NotifyPropertyChanged(propertyName);

			switch (propertyName)
			{
				case "LastInspectionResult":
					// A non-null result gets a new InspectionDocumentModel. Off the UI thread, the
					// model is built with InvokeAsync, so InspectionDocumentModel may still hold
					// the previous model when this method returns.
					if (LastInspectionResult != null)
					{
						if (_threadMarshaller.IsInvokeRequired())
						{
							_threadMarshaller.InvokeAsync((Action)(() => 
								{ InspectionDocumentModel = new InspectionDocumentModel(LastInspectionResult, LoggerFactory, _selectionSettings); }));
						}
						else
						{
							InspectionDocumentModel = new InspectionDocumentModel(LastInspectionResult, LoggerFactory, _selectionSettings); 
						}
					}
					else
					{
                        // A null result gives a NullInspectionDocumentModel rather than null, and
                        // it is set on the calling thread.
                        InspectionDocumentModel = new NullInspectionDocumentModel();
					}
					break;
			}
		}

		/// <summary>
		/// Performs the Capture Action
		/// </summary>
		protected override void CaptureImpl()
		{           
			base.CaptureImpl();
			// State changes only after a successful capture. If the base leaves LastCapturedImage
			// null, the flags keep their previous values.
			if (LastCapturedImage != null)
			{
				IsFrozen = true;
				IsInspected = false;
			}
		}

		/// <summary>
		/// Provides the logic for the "Go Live" mode of the Operation
		/// </summary>
		protected override void GoLiveImpl()
		{		
			// All result-related flags are cleared before the base switches to live, and the
			// opened report path is dropped so ViewReport no longer refers to an earlier file.
			IsFrozen = false;
			IsInspected = false;
			IsArchived = false;
			IsOpenedFileState = false;
			_openedFileReportPath = null;
			base.GoLiveImpl();
            // Removes the "AlmeTra XML saved" status that reportingEngine_WriteToDiskCompleted
            // posts in this edition and layout.
            if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.AlmeTra)
            {
                _statusMsgHandler.ClearMessage();
            }
			// Returns the connected SCF device to capturing inspection still images after each
			// return to live.
			if (_curSCFMic != null)
			{
				_curSCFMic.DolphinDevHost.StillImageCapture = StillImageCaptureType.InspectionImages;
			}
		}

		/// <summary>
		/// Returns a FCProImageBase image regardless of Active State.
		/// </summary>
		/// <returns></returns>
		protected override FCProImageBase GetImageToSave()
		{
			// Uses the same precedence as the save evaluator: a frozen capture first, then the
			// selected inspection image. Live state and all other states return null.
			if (IsFrozen)
			{
				return LastCapturedImage;
			}
			else if (IsInspected && InspectionDocumentModel != null)
			{
				return InspectionDocumentModel.SelectedImage;
			}

			return null;
		}

		/// <summary>
		/// A Command Property that can be evaluated to execute the Test Fiber action.
		/// </summary>
		public ICATCommand TestFiber { get { return _testFiberCmd; } }

		/// <summary>
		/// A Boolean property that can be used to determine the frozen state. This is true when the FCProImageBase's are displayed on the camera. 
		/// </summary>
		public virtual bool IsFrozen 
		{
			get { return _isFrozenProp.Value; }
			protected set { _isFrozenProp.Value = value; }
		}
		/// <summary>
		/// A Property that can be used to determine the inspected state. This is true when the Inspection visuals are displayed on the camera.
		/// </summary>
		public bool IsInspected
		{
			get { return _isInspectedProp.Value; }
			protected set { _isInspectedProp.Value = value; }
		}
		/// <summary>
		/// A Boolean property that can be used to determine the resulted archived state. TRUE when the result has been archived.
		/// </summary>
		public virtual bool IsArchived
		{
			get { return _isArchivedProp.Value; }
			protected set { _isArchivedProp.Value = value; }
		}
		/// <summary>
		/// A Boolean property that can be used to determine whether or not a .img or .fcir file has been opened. TRUE if a .img or .fcir file has been opened.
		/// </summary>
		public virtual bool IsOpenedFileState
		{
			get { return _isOpenedFileStateProp.Value; }
			protected set { _isOpenedFileStateProp.Value = value; }
		}
		/// <summary>
		/// A Property that reprents the result set by the most recent inspection.
		/// </summary>
		public CombinedInspectionResult LastInspectionResult
		{
			get { return _lastInspResultProp.Value; }
			protected set { _lastInspResultProp.Value = value; }
		}
		/// <summary>
		/// A Property that represents the current model for displaying Inspection documents.
		/// </summary>
		public IInspectionDocumentModel InspectionDocumentModel
		{
			get { return _inspDocModelProp.Value; }
			protected set { _inspDocModelProp.Value = value; }
		}

		/// <summary>
		/// Derived from ITestWorkflow
		/// A notification event that no data, but indicates that the InspectionStarted.
		/// </summary>
		public IEvent InspectionStartedEvent { get { return _inspectionStartedEvent; } }

		/// <summary>
		/// Derived from ITestWorkflow
		/// A notification event that no data, but indicates that the Image Capture portion 
		/// of the inspection has completed.
		/// </summary>
		public IEvent InspectionImageCaptureCompletedEvent { get { return _inspectionImageCaptureCompleteEvent; } }

		/// <summary>
		/// Derived from ITestWorkflow
		/// A notification event providing the Inspection Result parameter
		/// that notifes that the Inspection has Completed
		/// </summary>
		public IEvent<CombinedInspectionResult> InspectionCompletedEvent { get { return _inspectionCompletedEvent; } }

		/// <summary>
		/// Called from TestFiberCmd Execute.
		/// </summary>
		private void TestFiberImpl()
		{
			// The microscope is not null-checked because the TestFiber evaluator allows execution
			// only with a selected microscope.
			MicroscopeBase microscope = _mpcSelector.SelectedMicroscope;
			InspectionProfile profile = _mpcSelector.SelectedProfile;
			IInspectionCallbacks callbacks = this;
			bool scratchView = _reportingSettings.EnableScratchView;
			bool findDefects = false;
			// For these listed microscope types, the SCF microscope's own InspectOutsideZones
			// decides whether defects outside zones are found. Every other type uses the P5000i
			// setting.
			switch (microscope.MicroscopeType )
			{
				case MicroscopeType.DAxiII:
				case MicroscopeType.DAxxI_DHxI_FIP_ExxI:
				case MicroscopeType.DAxxI_DHxI_FVP:
				case MicroscopeType.DAxxI_DHxI_Micro:
					{
						findDefects = ((SCFMicroscope)microscope).InspectOutsideZones;
						break;
					}
				default:
					{
                        findDefects = _microscopeSettings.P5000i.FindDefectsOutsizeZones; 
						break;
					}
			}
			bool doCentration = _microscopeSettings.Centration.EnableTest;
			double horizontalCentrationLimit = _microscopeSettings.Centration.HorizontalLimit;
			double verticalCentrationLimit = _microscopeSettings.Centration.VerticalLimit;
            // A radial centration limit is passed only for an SCF microscope on a BTMDeviceHost.
            // Otherwise null is passed with the horizontal and vertical limits.
            int? radialCentrationLimitUM = null;
            if (microscope is SCFMicroscope)
            {
                BTMDeviceHost btmDevHost = microscope.Cast<SCFMicroscope>().DolphinDevHost as BTMDeviceHost;
                if (btmDevHost != null)
                {
                    radialCentrationLimitUM = btmDevHost.MinCentrationUM;
                }
            }
			try
			{
				// The flag stays set for the whole call. The finally block clears it and IsBusy
				// even if TestFiber throws, so the callbacks and curSCFMic_TestFinshed see the
				// right state afterwards.
				_hostInitiatedTest = true;
				bool wasBusy = false;
				// Both branches pass the same arguments; SCF microscopes only run the call through
				// PseudoWaitHandle.RunAndWait.
				if (microscope is SCFMicroscope && !wasBusy)
				{
					// put on a modeless screen, wait for animation
					PseudoWaitHandle.RunAndWait(() =>
					{
						FCProCore.App.TestFiber(microscope, profile, callbacks, scratchView, findDefects, doCentration, horizontalCentrationLimit, verticalCentrationLimit, radialCentrationLimitUM);
					});
				}
				else
				{
					FCProCore.App.TestFiber(microscope, profile, callbacks, scratchView, findDefects, doCentration, horizontalCentrationLimit, verticalCentrationLimit, radialCentrationLimitUM);
				}
			}
			finally
			{
				_hostInitiatedTest = false;
				// InspectionStarted sets IsBusy to true; it is reset here in case the completion
				// callback did not clear it.
				_appStatus.IsBusy = false;
			}
		}

		/// <summary>
		/// Derived from ITestWorkflow
		/// Saves the inspection report.
		/// </summary>
		public IParameterizedCATCommand<string, string> SaveReport { get { return _archiveCmd; } }
		/// <summary>
		/// Implementation Method for Save Report.
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="comments"></param>
		protected virtual void ArchiveImpl(string filePath, string comments)
		{
			// Stays null unless a BT dialog below collects user info. In that case DoArchive loads
			// it from the store instead.
			UserInfo userInfo = null;

			// Empty for a non-SCF microscope. Path.Combine then contributes nothing for it, so
			// reports land directly in the folder.
			string microscopeId = "";
			if (_mpcSelector.SelectedMicroscope is SCFMicroscope)
			{
				SCFMicroscope mic = (SCFMicroscope)_mpcSelector.SelectedMicroscope;
				microscopeId = mic.UniqueID;
			}
			string defSaveDir = GetSaveDirectory(microscopeId);

			if (FCProEnvironment.IsBTEdition)
			{
				if (_reportingSettings.Layout == ReportLayout.AlmeTra)
				{
					// The AlmeTra file name is the fixed prefix, the first six characters of the
					// serial in upper case, and six hex digits. For serial "abc123xyz" and rn
					// 41459 (0xA1F3) it ends in "ABC12300A1F3.xml". The serial needs at least six
					// characters for Substring, and Next(0xffffff) returns 0 to 0xFFFFFE, which
					// "X6" always pads to six digits.
					string serialNo = LastInspectionResult.AuxInfo.Get("MicroscopeSerialNo") as string;
					int rn = new Random().Next(0xffffff);
					string hexSuffix = rn.ToString("X6");
					string fileName = "EVTARA-F-" + serialNo.ToUpperInvariant().Substring(0, 6) + hexSuffix + ".xml";

					userInfo = _userInfoStore.GetUserInfo();

					IBTDialogService btFileSave = _container.Resolve<IBTDialogService>();
					// The dialog may rewrite comments by reference. A false return cancels the
					// whole save before anything is written.
					if (btFileSave.SaveAlmeTraReport(fileName, ref comments, userInfo))
					{
						filePath = Path.Combine(SyncAgentPaths.AlmeTraXmlDir, fileName);
					}
					else
					{
						return;
					}
				}
				else
				{
					// FilterIndex is 1-based and follows the filter order: 1 selects HTML and 2
					// selects PDF.
					FileDialogParams fdp = new FileDialogParams();
					fdp.Filter = "Html Files (*.html)|*.html|PDF Files (*.pdf)|*.pdf";
					fdp.FilterIndex = _reportingSettings.Format == ReportFormat.Html ? 1 : 2;
					// A relative name passed in, such as a QuickSave suggestion, only seeds the
					// dialog in the default directory. A rooted path is not used as a starting
					// point.
					if (!filePath.IsNullOrEmpty() && !Path.IsPathRooted(filePath))
					{
						if (defSaveDir != null)
						{
							fdp.InitialDirectory = defSaveDir;
						}
						fdp.InitialFileName = filePath;
					}
					userInfo = _userInfoStore.GetUserInfo();
					// open a file dialog to get an absolute pathname
					IBTDialogService btFileSave = _container.Resolve<IBTDialogService>();
					// The dialog returns the chosen path, and null means the user cancelled.
					filePath = btFileSave.SaveFile(fdp, ref comments, userInfo);
					if (filePath == null)
					{
						return;
					}
					OnDeviceSaved(microscopeId);
				}
			}
			// Reached in non-BT editions when no path was supplied, and in BT editions only if the
			// dialog returned an empty string.
			if (filePath.IsNullOrEmpty())
			{
				FileDialogParams fdp = new FileDialogParams();
				fdp.Filter = "Html Files (*.html)|*.html|PDF Files (*.pdf)|*.pdf";
				fdp.FilterIndex = _reportingSettings.Format == ReportFormat.Html ? 1 : 2;

				if (defSaveDir != null)
				{
					// The default directory is created first, so the dialog can open inside it
					// even on first use.
					if (!Directory.Exists(defSaveDir))
					{
						Directory.CreateDirectory(defSaveDir);
					}
					fdp.InitialDirectory = defSaveDir;
				}

				// An empty result from the save dialog means cancel, and the method returns
				// without archiving.
				filePath = _container.Resolve<IFileDialogService>().GetSaveFilePath(fdp);

				if (filePath.IsNullOrEmpty())
				{
					return;
				}

				OnDeviceSaved(microscopeId);
			}

			// Relative names are placed under the report folder and microscope ID, or under the
			// AlmeTra directory. For example, folder "C:\Reports", ID "M1" and "fiber.pdf" give
			// "C:\Reports\M1\fiber.pdf".
			if (!Path.IsPathRooted(filePath))
			{
                if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.AlmeTra)
                {
                    filePath = Path.Combine(SyncAgentPaths.AlmeTraXmlDir, filePath);
                }
                else
                {
				    filePath = Path.Combine(_reportingSettings.Folder, microscopeId, filePath);
                }
			}

			// DoArchive stores user info only when it increments the fiber ID. Otherwise, user
			// info collected by a dialog is stored here.
			DoArchive(filePath, comments, userInfo, _reportingSettings.AutoIncrementFiberID);
			if (!_reportingSettings.AutoIncrementFiberID && userInfo != null)
			{
				_userInfoStore.PutUserInfo(userInfo);				
			}
		}
		private void DoArchive(string filePath, string comments, UserInfo userInfo, bool incrementFiberID)
		{
			// A ReportArchiveStarted handler that sets Handled stops the archive before anything
			// is configured or written.
			CATEventArgs args = new CATEventArgs(this);
			_reportArchiveStartedEvent.RaiseEvent(args);
			if (args.Handled) return;

			if (userInfo == null)
			{
				userInfo = _userInfoStore.GetUserInfo();
			}

			// The linked OPM reading count is captured for the save telemetry at the end.
			int opmReadingCount = LastInspectionResult.LinkedOPMReadings.Count;
            ReportLayout layout = ReportLayout.Normal;
            if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.AlmeTra)
            {
                layout = ReportLayout.AlmeTra;
            }
			
			// The shared engine is reconfigured for each save. The comments are written into
			// LastInspectionResult itself, so they stay on the result after the save.
			_reportingEngine.ReportLayout = layout;
			_reportingEngine.UserInfo = userInfo;
			_reportingEngine.CombinedInspectionResult = LastInspectionResult;
			_reportingEngine.CombinedInspectionResult.Comments = comments;
			_reportingEngine.SelectedMicroscope = _mpcSelector.SelectedMicroscope;
			_reportingEngine.PDFPassword = GetPDFPassword();

			// A known file extension overrides the configured format. An unknown one is replaced
			// by the configured format's extension, except in AlmeTra layout, which keeps ".xml".
			// For example, "fiber.txt" with an HTML setting becomes "fiber.html", and "fiber"
			// becomes "fiber.html" too.
			ReportFormat format = _reportingSettings.Format;
			string fileExt = Path.GetExtension(filePath).ToLowerInvariant();
			if (fileExt == ".pdf")
			{
				format = ReportFormat.PDF;
			}
			else if (fileExt == ".html")
			{
				format = ReportFormat.Html;
			}
			else if (layout != ReportLayout.AlmeTra)
			{
				fileExt = _reportingSettings.Format == ReportFormat.Html ? ".html" : ".pdf";
				filePath = Path.ChangeExtension(filePath, fileExt);
			}

            // For SCF microscopes only, DeviceInfo.json under the microscope's folder is loaded if
            // present, updated with the stored user info and the report's parent directory, and
            // written back. JSON metadata is also attached to the result.
            SCFMicroscope mic = null;
            string microscopeId = "";
            if (_mpcSelector.SelectedMicroscope is SCFMicroscope)
            {
                mic = (SCFMicroscope)_mpcSelector.SelectedMicroscope;
                microscopeId = mic.UniqueID;

                // Save Device Info for StrataSync
                string txName = Path.Combine(_reportingSettings.Folder, microscopeId);
                if (!Directory.Exists(txName))
                {
                    Directory.CreateDirectory(txName);
                }

                StrataSyncDevice stSyncDev = new StrataSyncDevice(mic);
                string dataFile = Path.Combine(txName, "StrataSync\\DeviceInfo.json");
                if (File.Exists(dataFile))
                {
                    stSyncDev.readFromFile(dataFile);
                }

                UserInfo ui = _userInfoStore.GetUserInfo();
                stSyncDev.fillInUserInfo(ui);

                DirectoryInfo info = Directory.GetParent(filePath);
                stSyncDev.ImportDirPath = info.FullName;
                stSyncDev.BaseDirPath = txName;
                stSyncDev.writeToFile();

                // "NA,NA,NA" and the empty jsonData are passed to WriteCommonMetadata as
                // placeholder values for this report entry.
                string nullString = "NA,NA,NA";

                // JSON Encoding
                string jsonData = "";
                StrataSyncDevice dummy = new StrataSyncDevice((SCFMicroscope)_mpcSelector.SelectedMicroscope);
                PropertyMap values = new PropertyMap();
                AppUtils.WriteCommonMetadata("TESTDATA.Inspection Report", userInfo, LastInspectionResult.InspectionTimeStamp, nullString, jsonData, dummy, values);
                // Pass/fail summary for a single fiber. The map is serialized into
                // AuxInfoPersistent, so it is saved together with the result.
                values.SetString("OverallResult", LastInspectionResult.CombinedEvaluation.PassesAll ? "pass" : "fail");
                values.SetString("ResultDetails", LastInspectionResult.CombinedEvaluation.PassesAll ? "1 passed" : "1 failed");
                values.SetString("ProfileName", MPCSelector.SelectedProfile.Name);
                LastInspectionResult.AuxInfoPersistent.Set("JSONData", values.ToJSONString(false));
            }

			// The call only starts the write. Completion is reported through WriteToDiskCompleted,
			// which is what sets IsArchived.
			bool saveSupportFiles = _reportingSettings.SaveSupportFiles;
			FCProCore.App.SaveInspectionReport(_reportingEngine, filePath, format, saveSupportFiles);
			// The fiber ID is incremented and persisted right after the save call, so the next
			// archive uses the next ID. AutoArchive always passes true here.
			if (incrementFiberID)
			{
				userInfo.FiberID.DoIncrement();
				_userInfoStore.PutUserInfo(userInfo);
			}
            
			
			// fiberCount is always 1 from this path. It appears in the telemetry only for the
			// Compact layout.
			TrackSaveReport(1, opmReadingCount, LastInspectionResult);
		}

		/// <summary>
		/// Builds a flat key/value record of the microscope, result and reporting settings and
		/// sends it as a "Save Report" event. Any exception is caught and logged as a warning, so
		/// telemetry failures never reach the caller.
		/// </summary>
		protected void TrackSaveReport(int fiberCount, int opmReadingCount, CombinedInspectionResult cir = null)
		{
			try
			{
				bool reducedDetails = false;
				Dictionary<string, string> kvps = new Dictionary<string, string>();
				MicroscopeBase mic = _mpcSelector.SelectedMicroscope;
				if (mic != null)
				{
					kvps.Add("mic", mic.FullName);

					// No autofocus key is sent for DMS101i or StrataSync microscope types.
					if (mic.MicroscopeType != MicroscopeType.DMS101i && mic.MicroscopeType != MicroscopeType.StrataSync)
						kvps.Add("af", mic.SupportsAutoFocus ? "1" : "0");

					if (mic is SCFMicroscope)
					{
						kvps.Add("lbl", ((SCFMicroscope)mic).Label);
						kvps.Add("hwt", ((SCFMicroscope)mic).DolphinDevHost.HardwareType.ToString());
						if (mic.CurrentFirmware != null)
						{
							kvps.Add("fw", mic.CurrentFirmware.ToString());
						}
						kvps.Add("cxnType", SCFUtils.FormatConnectionType(mic.ConnectionType));
					}
				}

				if (cir != null)
				{
					// The profile comes from the low-mag result, or from the high-mag result if
					// the low-mag one is missing.
					InspectionProfile profile = null;
					if (cir.LowMagResult != null)
					{
						profile = cir.LowMagResult.Profile;
					}
					if (profile == null && cir.HighMagResult != null)
					{
						profile = cir.HighMagResult.Profile;
					}
					if (profile != null)
					{
						kvps.Add("prof", profile.Name);
					}

					if (cir.AuxInfoPersistent.HasProperty("OpticalSetting"))
					{
						kvps.Add("cal", cir.AuxInfoPersistent.GetString("OpticalSetting"));
					}

					if (profile != null)
					{
						kvps.Add("ft", profile.FiberType.ToString());
					}

					if (cir.CombinedEvaluation != null)
					{
						kvps.Add("pass", cir.CombinedEvaluation.PassesAll ? "1" : "0");
						if (!cir.CombinedEvaluation.PassesAll && cir.CombinedEvaluation.Zones != null)
						{
							// One digit per zone, sent only when the overall result fails. For
							// example, zones pass, fail, pass give "1,0,1".
							kvps.Add("zones", string.Join(",", cir.CombinedEvaluation.Zones.Select(z => z.PassesAll ? "1" : "0")));
						}
					}

					if (cir.LowMagResult != null && cir.LowMagResult.Image != null && cir.LowMagResult.Image.Metadata != null)
					{
						// Focus quality is scaled to a rounded percentage and paired with the
						// region as an int; 0.876 in region 2 is sent as "88,2".
						int focusQual = (int)Math.Round(cir.LowMagResult.Image.Metadata.FocusQuality * 100);
						kvps.Add("lofo", string.Format("{0},{1}", focusQual, (int)cir.LowMagResult.Image.Metadata.FocusRegion));
					}
					if (cir.HighMagResult != null && cir.HighMagResult.Image != null && cir.HighMagResult.Image.Metadata != null)
					{
						int focusQual = (int)Math.Round(cir.HighMagResult.Image.Metadata.FocusQuality * 100);
						kvps.Add("hifo", string.Format("{0},{1}", focusQual, (int)cir.HighMagResult.Image.Metadata.FocusRegion));
					}

					kvps.Add("tcne", !string.IsNullOrWhiteSpace(cir.Comments) ? "1" : "0");
					// The uid was stored on this result by TrackTestFiber, which ties this save
					// event to the test event of the same inspection.
					if (cir.AuxInfoPersistent.HasProperty("uid"))
					{
						kvps.Add("uid", cir.AuxInfoPersistent.GetString("uid"));
					}
				}

				ReportFormat format = _reportingSettings.Format;
				if (!reducedDetails)
				{
					if (mic != null && mic.MicroscopeType != MicroscopeType.StrataSync)
					{
						kvps.Add("sve", _reportingSettings.EnableScratchView ? "1" : "0");
					}
					kvps.Add("ssf", _reportingSettings.SaveSupportFiles ? "1" : "0");
					if (format == ReportFormat.PDF)
					{
						kvps.Add("ppPDF", _reportingSettings.PasswordProtectPDF ? "1" : "0");
					}
					kvps.Add("rm", _reportingSettings.Method.ToString());
				}
				kvps.Add("rd", _reportingSettings.DisplayAfterArchive.ToString());
				if (_reportingSettings.LinkOPMWithReport)
				{
					kvps.Add("orc", opmReadingCount.ToInvariantString());
				}
				if (!reducedDetails)
				{
					ReportLayout layout = _reportingSettings.Layout;
					kvps.Add("layout", layout.ToString());
					// The fiber count is reported only for the Compact layout.
					if (layout == ReportLayout.Compact)
					{
						kvps.Add("count", fiberCount.ToInvariantString());
					}
				}
				kvps.Add("format", format.ToString());

				// Only the shape of the user info is sent: the custom-field count and, for each
				// standard field present, whether it is non-blank, plus sort index and active flag
				// for file-name fields. Field values themselves are not included.
				UserInfo userInfo = _userInfoStore.GetUserInfo();
				PropertyMap userInfoMap = new PropertyMap();
				IPropertyList fieldList = userInfoMap.SetNewPropertyList("f");
				if (!reducedDetails)
				{
					userInfoMap.SetInt("cfc", userInfo.GetCustomFieldNames().Count());
				}
				// Duplicate field names make ToDictionary throw. The catch below then logs a
				// warning and no event is sent.
				Dictionary<string, InfoField> fieldsByName = userInfo.Fields.ToDictionary(fi => fi.Name);
				foreach (string fieldName in UserInfo.StandardFieldNames)
				{
					if (fieldsByName.ContainsKey(fieldName))
					{
						InfoField field = fieldsByName[fieldName];
						IPropertyMap fieldMap = fieldList.AddNewPropertyMap();
						fieldMap.SetBool("ne", !field.Value.IsNullOrWhiteSpace());
						if (field.IsValidFileNameField)
						{
							fieldMap.SetInt("si", field.SortIndex);
							fieldMap.SetBool("ia", field.IsActive);
						}
					}
				}

				// Compact JSON of the user-info map, sent as one string value.
				StringBuilder sb = new StringBuilder();
				userInfoMap.WriteJSON(sb, false);
				kvps.Add("userinfo", sb.ToString());
				ActivityMonitor.Instance.TrackEvent("Inspection", "Save Report", kvps);
			}
			catch (Exception ex)
			{
				Logger.Warn("ActivityMonitor exception", ex);
			}
		}

		protected string GetPDFPassword()
		{
			// Cleared when password protection is off outside the ATT and BT editions. Otherwise
			// it is derived once: an MD5 hash of the machine name in UTF-16 becomes a 16-byte
			// GUID, formatted "D" (8-4-4-4-12 hex) in upper case. The same machine therefore
			// always produces the same password.
			if (!_reportingSettings.PasswordProtectPDF && !FCProEnvironment.IsATTEdition && !FCProEnvironment.IsBTEdition)
			{
				_pdfPassword = null;
			}
			else if (_pdfPassword == null)
			{
				using (MD5 md5 = MD5.Create())
				{
					byte[] hash = md5.ComputeHash(Encoding.Unicode.GetBytes(Environment.MachineName));
					_pdfPassword = new Guid(hash).ToString("D").ToUpper();
				}
			}
			return _pdfPassword;
		}

		/// <summary>
		/// Asynchonous event reporting result of async save.
		/// Note this event may occur on a worker thread.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void reportingEngine_WriteToDiskCompleted(object sender, WriteToDiskCompletedEventArgs e)
		{
			// Called on a worker thread, it re-invokes itself on the UI thread and waits, so the
			// code below runs only on the UI thread.
			if (_threadMarshaller.IsInvokeRequired())
			{
				_threadMarshaller.Invoke((Action<object, WriteToDiskCompletedEventArgs>)reportingEngine_WriteToDiskCompleted, sender, e);
				return;
			}
			// Setting IsArchived disables SaveReport and stops OPM readings from linking to this
			// result.
			IsArchived = true;
			var args = new CATEventArgs<string>(this, e.FilePath);
			_reportArchivedEvent.RaiseEvent(args);

            // In AlmeTra layout, the user is told the name of the saved XML file. GoLiveImpl
            // clears this message later.
            if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.AlmeTra)
            {
                _statusMsgHandler.PostMessage(new LocalizedString("AlmeTraXmlSaved", Path.GetFileName(e.FilePath)));
            }
		}

		/// <summary>
		/// Event triggered when ReportArchiveStarted.
		/// </summary>
		public IEvent ReportArchiveStartedEvent
		{
			get
			{
				return _reportArchiveStartedEvent;
			}
		}
		/// <summary>
		/// Event triggered when ReportArchived.
		/// </summary>
		public IEvent<string> ReportArchivedEvent
		{
			get
			{
				return _reportArchivedEvent;
			}
		}

		public ICATCommand ViewReportDetails { get { return _viewReportDetailsCmd; } }

		private void ViewReportDetailsImpl()
		{
			if (LastInspectionResult != null)
			{
				// A fresh InspectionReport is used, so the shared archive engine's settings are
				// left untouched.
				var ir = new InspectionReport();
				ir.CombinedInspectionResult = LastInspectionResult;

				// The detail template is resolved under the install directory, and the rendered
				// HTML goes to a path chosen by CreateInspectionDetails.
				var detailViewFilePath = Path.Combine(FCProEnvironment.InstallDirectory, Settings.Default.Reporting_DetailViewTemplate);
				var tempPath = ir.CreateInspectionDetails(detailViewFilePath);

				// The viewer is optional. With no registration, only a warning is logged.
				var viewer = _container.TryResolve<IReportViewer>();
				if (viewer != null)
				{
					viewer.ShowHTML(tempPath);
				}
				else
				{
					Logger.Warn("No implementation of IReportViewer");
				}
			}
		}

		public virtual void OpenFile(string filePath)
		{
			// A missing file, including a null path from ViewReportImpl, is logged and ignored,
			// and no event is raised.
			if (!File.Exists(filePath))
			{
				Logger.Warn("Tried to open file \"{0}\" but it does not exist.", filePath);
				return;
			}

			// The extension is lowercased before dispatch, so ".PDF" and ".pdf" are handled alike.
			string ext = Path.GetExtension(filePath).ToLowerInvariant();
			switch (ext)
			{
				// Reports are only displayed and leave the workflow state unchanged. The
				// file-opened event is raised even when no viewer is available.
				case ".html":
				case ".pdf":
					IReportViewer viewer = _container.TryResolve<IReportViewer>();
					if (viewer != null)
					{
						viewer.Show(filePath);
					}
					else
					{
						Logger.Warn("No implementation of IReportViewer");
					}
					_fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
					break;
				case ".png":
				case ".bmp":
				case ".gif":
				case ".jpg":
				case ".jpeg":
				case ".fcir":
					// With no microscope selected and no file already open, the application
					// model's OpenFile command handles the file. Otherwise the file is loaded into
					// this workflow.
					if (_mpcSelector.SelectedMicroscope == null && !IsOpenedFileState)
					{
						_container.Resolve<IApplicationModel>().OpenFile.Execute(filePath);
					}
					else
					{
                        CombinedInspectionResult inspectionResult = null;
                        IInspectionDocumentModel inspDocModel = null;
                        if (ext == ".fcir")
						{
                            // An .fcir file is deserialized into a result. Image files build a
                            // document model, whose SourceInspectionResult may be null for a plain
                            // image.
                            CombinedInspectionResult.Deserialize(filePath, out inspectionResult);
                            if(inspectionResult != null)
                            {
                                inspDocModel = new InspectionDocumentModel(inspectionResult, _container.Resolve<ILoggerFactory>());
                            }
						}
						else
                        {
                            inspDocModel = new InspectionDocumentModel(filePath);
                            inspectionResult = inspDocModel.SourceInspectionResult;
						}
                        // If nothing could be loaded, break skips the state change and the
                        // file-opened event.
                        if (inspectionResult == null && inspDocModel == null)
                        {
                            break;
                        }

                        // The workflow manager is forced to make this workflow active before its
                        // state changes.
                        InspectionWorkflowManager workflowMgr = WorkflowManager as InspectionWorkflowManager;
                        if (workflowMgr != null)
                        {
                            workflowMgr.OverrideActiveWorkflow(this);
                        }

                        // Setting the result rebuilds the document model, possibly asynchronously.
                        // The file's own model is used only when there is no result, or when no
                        // model is present yet.
                        LastInspectionResult = inspectionResult;
                        if ((inspectionResult == null || InspectionDocumentModel == null) && inspDocModel != null)
                        {
                            InspectionDocumentModel = inspDocModel;
                        }
                        // The command can execute only if a matching report exists on disk. A null
                        // path gives false from File.Exists.
                        _openedFileReportPath = TryGetReportPath(filePath);
                        _viewReportCmd.CanExecuteStrategy.BaseValue = File.Exists(_openedFileReportPath);
                        // The workflow enters an inspected, non-live state. IsOpenedFileState then
                        // disables archiving and the switch to the next microscope until
                        // GoLiveImpl clears it.
                        IsFrozen = false;
                        IsLive = false;
                        IsInspected = true;
                        IsInHomeState = false;
                        IsOpenedFileState = true;                        
                   }
					_fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
					break;
				// OPM files only raise the event, and any other extension is ignored.
				case ".opm":
					_fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
					break;
				default:
					break;
			}
		}

		private string TryGetReportPath(string imageFilePath)
		{
			string htmlPath = null;
			try
			{
				// Magnification tags are stripped, then .html is tried, falling back to .pdf. For
				// example, "C:\R\fiber1[lowmag].png" gives "C:\R\fiber1.html", or
				// "C:\R\fiber1.pdf" if no HTML exists; the .pdf path is returned whether or not it
				// exists.
				htmlPath = Regex.Replace(imageFilePath, @"\[lowmag\]|\[highmag\]|\[highmag-scratchview\]", "");
				htmlPath = Path.ChangeExtension(htmlPath, "html");
				if (!File.Exists(htmlPath))
				{
					htmlPath = Path.ChangeExtension(htmlPath, "pdf");
				}
			}
			catch { }

			// If a path call throws, the exception is swallowed and the value assigned last is
			// returned, which may still be null.
			return htmlPath;
		}

		public ICATCommand ViewReport { get { return _viewReportCmd; } }

		private void ViewReportImpl()
		{
			OpenFile(_openedFileReportPath);
		}

        /// <summary>
        /// Sends an externally produced result through the normal completion path with no document
        /// visuals, so telemetry, state changes, auto-archive and events all apply.
        /// </summary>
        public void InjectInspectionResult(CombinedInspectionResult inspectionResult)
        {
            ((IInspectionCallbacks)this).InspectionCompleted(null, inspectionResult);
        }

		#region IInspectionCallBacks implementation

		void IInspectionCallbacks.InspectionStarted()
		{
			if (_testRunning)
				return;  // ignore dup call
			// Cleared again in InspectionCompleted. _firstImageReceived is reset so still-image
			// progress starts in stage 1.
			_testRunning = true;
			_firstImageReceived = false;
			
			Logger.Debug("Running Inspection...");
			_statusMsgHandler.PostMessage( "Running Inspection...");

			// IsBusy stays true until InspectionCompleted's finally block or TestFiberImpl's
			// finally block resets it.
			_appStatus.IsBusy = true;
			var args = new CATEventArgs(this);
			_inspectionStartedEvent.RaiseEvent(args);

			// Start of total test time, used by InspectionCompleted.
			_testFiberStartTime = DateTime.Now;
		}

		void IInspectionCallbacks.InspectionCaptureCompleted()
		{
			Logger.Debug("Image Capture Finished. Running Analysis...");
			_statusMsgHandler.PostMessage( "Image Capture Finished. Running Analysis...");

			var args = new CATEventArgs(this);
			_inspectionImageCaptureCompleteEvent.RaiseEvent(args);

			// Start of the analysis phase, so analysis time excludes image capture.
			_analysisStartTime = DateTime.Now;
		}

		void IInspectionCallbacks.InspectionCompleted(FCProDocumentVisuals document, CombinedInspectionResult result)
		{
			_testRunning = false;
			Logger.Debug("Inspection Completed");

			// Each duration stays -1 when its start was never recorded. Completion 4.25 s after
			// the start gives 4250. Both start times are reset so the next run is not measured
			// from a stale start.
			_testFiberTotalDurMS = -1;
			if (_testFiberStartTime != DateTime.MinValue)
			{
				_testFiberTotalDurMS = (int)(DateTime.Now - _testFiberStartTime).TotalMilliseconds;
			}
			_testFiberStartTime = DateTime.MinValue;
			_analysisDurMS = -1;
			if (_analysisStartTime != DateTime.MinValue)
			{
				_analysisDurMS = (int)(DateTime.Now - _analysisStartTime).TotalMilliseconds;
			}
			_analysisStartTime = DateTime.MinValue;

			try
			{
				var args = new CATEventArgs<CombinedInspectionResult>(this, result);
				// If a preview handler takes over, the method returns here, and only the finally
				// block still runs to clear IsBusy.
				_inspectionPreviewCompletedEvent.RaiseEvent(args);
				if (args.Handled)
					return;		// handler took over tieing up loose ends

                // Telemetry is sent for every code before the outcome is applied, and it also
                // stores the uid on the result.
                TrackTestFiber(result, _testFiberTotalDurMS, _analysisDurMS);
				_lastInspectionCode = result.InspectionCode;
				// Success goes to OnInspectionSuccess and the listed failure codes go to
				// OnInspectionFailure. Any other code gets neither handler and no completed event;
				// IsBusy is still cleared.
				switch (result.InspectionCode)
				{
					case ErrorCode.Inspection_Successful:
						OnInspectionSuccess(result);
                        // New args are used, so a Handled flag left over from the preview event
                        // does not carry into the completed event.
                        args = new CATEventArgs<CombinedInspectionResult>(this, result);
						_inspectionCompletedEvent.RaiseEvent(args);
						break;
					case ErrorCode.Inspection_NonPC_Connection:
					case ErrorCode.Inspection_PC_Connection:
					case ErrorCode.Inspection_Dirty_Tip:
					case ErrorCode.Inspection_DynamicRange:
					case ErrorCode.Inspection_NoFiber:
					case ErrorCode.Inspection_Too_Dim:
					case ErrorCode.Inspection_Vibration:
					case ErrorCode.Inspection_Unsupported_Fiber_PMK:
					case ErrorCode.Inspection_Unknown_Error:
					case ErrorCode.Inspection_Unsupported_Fiber_Type:
					case ErrorCode.Inspection_Unsupported_PassFail:
					case ErrorCode.Inspection_External_Test_Error:
					{
						OnInspectionFailure(result);
                        args = new CATEventArgs<CombinedInspectionResult>(this, result); 
						_inspectionCompletedEvent.RaiseEvent(args);
						break;
					}
				}
			}
			finally
			{
				_appStatus.IsBusy = false;
			}
		}

		private void TrackTestFiber(CombinedInspectionResult cir, int testFiberTime, int analysisTime)
		{
			// Returns at once when monitoring is disabled, so no uid is written to the result in
			// that case.
			if (!ActivityMonitor.Instance.IsEnabled)
				return;

			try
			{
				Dictionary<string, string> kvps = new Dictionary<string, string>();
				// The enum name is sent without its prefix; for example, Inspection_NoFiber is
				// sent as "NoFiber".
				kvps.Add("code", cir.InspectionCode.ToString().Replace("Inspection_", ""));
				MicroscopeBase mic = _mpcSelector.SelectedMicroscope;
				if (mic != null)
				{
					kvps.Add("mic", mic.FullName);

					if (mic.MicroscopeType != MicroscopeType.DMS101i && mic.MicroscopeType != MicroscopeType.StrataSync)
						kvps.Add("af", mic.SupportsAutoFocus ? "1" : "0");

					if (mic is SCFMicroscope)
					{
						kvps.Add("lbl", ((SCFMicroscope)mic).Label);
						DolphinHardwareType dhT = ((SCFMicroscope)mic).DolphinDevHost.HardwareType;
						kvps.Add("hwt", dhT.ToString());
						if (mic.CurrentFirmware != null)
						{
							kvps.Add("fw", mic.CurrentFirmware.ToString());
						}
						// For BTM8xx hardware, this records whether TestFiberImpl was running,
						// which tells apart tests started from the host and tests started on the
						// device.
						if (dhT == DolphinHardwareType.BTM8xx)
						{
							kvps.Add("hostInit", _hostInitiatedTest.ToString());
						}
						kvps.Add("cxnType", SCFUtils.FormatConnectionType(mic.ConnectionType));
					}
				}

				InspectionProfile profile = null;
				if (cir.LowMagResult != null)
				{
					profile = cir.LowMagResult.Profile;
				}
				if (profile == null && cir.HighMagResult != null)
				{
					profile = cir.HighMagResult.Profile;
				}
				if (profile != null)
				{
					kvps.Add("prof", profile.Name);
				}

                if (cir.AuxInfoPersistent.HasProperty("OpticalSetting"))
                {
                    kvps.Add("cal", cir.AuxInfoPersistent.GetString("OpticalSetting"));
                }

				if (profile != null)
				{
					kvps.Add("ft", profile.FiberType.ToString());
				}

				if (cir.CombinedEvaluation != null)
				{
					kvps.Add("pass", cir.CombinedEvaluation.PassesAll ? "1" : "0");
					if (!cir.CombinedEvaluation.PassesAll && cir.CombinedEvaluation.Zones != null)
					{
						kvps.Add("zones", string.Join(",", cir.CombinedEvaluation.Zones.Select(z => z.PassesAll ? "1" : "0")));
					}
				}

				if (cir.LowMagResult != null && cir.LowMagResult.Image != null && cir.LowMagResult.Image.Metadata != null)
				{
					int focusQual = (int)Math.Round(cir.LowMagResult.Image.Metadata.FocusQuality * 100);
					kvps.Add("lofo", string.Format("{0},{1}", focusQual, (int)cir.LowMagResult.Image.Metadata.FocusRegion));
				}
				if (cir.HighMagResult != null && cir.HighMagResult.Image != null && cir.HighMagResult.Image.Metadata != null)
				{
					int focusQual = (int)Math.Round(cir.HighMagResult.Image.Metadata.FocusQuality * 100);
					kvps.Add("hifo", string.Format("{0},{1}", focusQual, (int)cir.HighMagResult.Image.Metadata.FocusRegion));
				}

				kvps.Add("layout", _reportingSettings.Layout.ToString());
				// Durations are sent only when positive, so unmeasured (-1) and zero values are
				// omitted.
				if (testFiberTime > 0)
				{
					kvps.Add("totalDur", testFiberTime.ToInvariantString());
				}
				if (analysisTime > 0)
				{
					kvps.Add("anlysDur", analysisTime.ToInvariantString());
				}

				// A random 64-bit id is formatted as 16 hex digits and kept in AuxInfoPersistent,
				// so a later TrackSaveReport for this result sends the same uid.
				ulong uid = Guid.NewGuid().ToULong();
				kvps.Add("uid", uid.ToString("X16"));
				cir.AuxInfoPersistent.Set("uid", uid.ToString("X16"));
				ActivityMonitor.Instance.TrackEvent("Inspection", "Test Fiber", kvps);
			}
			catch (Exception ex)
			{
				Logger.Warn("ActivityMonitor exception", ex);
			}
		}

		/// <summary>
		/// Sends timing events for the total and analysis durations, skipping any that are -1. When
		/// a result is given, the label includes microscope, profile, fiber type, OS and hardware.
		/// </summary>
		private static void TrackTiming(CombinedInspectionResult result, int testFiberTime, int analysisTime)
		{
			Dictionary<string, string> kvps = new Dictionary<string, string>();
			if (result != null)
			{
				string microscopeName = "unknown";
				string profileName = "unknown";
				string fiberType = "unknown";

				// Each name comes from the low-mag result first, then the high-mag one, and stays
				// "unknown" if neither provides it.
				if (result.LowMagResult != null && result.LowMagResult.Image != null)
				{
					microscopeName = result.LowMagResult.Image.Metadata.MicroscopeFullName;
				}
				else if (result.HighMagResult != null && result.HighMagResult.Image != null)
				{
					microscopeName = result.HighMagResult.Image.Metadata.MicroscopeFullName;
				}

				if (result.LowMagResult != null && result.LowMagResult.Profile != null)
				{
					profileName = result.LowMagResult.Profile.Name;
				}
				else if (result.HighMagResult != null && result.HighMagResult.Profile != null)
				{
					profileName = result.HighMagResult.Profile.Name;
				}

				if (result.LowMagResult != null && result.LowMagResult.Profile != null)
				{
					fiberType = FiberTypeUtils.GetName(result.LowMagResult.Profile.FiberType);
				}
				else if (result.HighMagResult != null && result.HighMagResult.Profile != null)
				{
					fiberType = FiberTypeUtils.GetName(result.HighMagResult.Profile.FiberType);
				}

				kvps.Add("mic", microscopeName);
				kvps.Add("prof", profileName);
				kvps.Add("ft", fiberType);

				kvps.Add("os", ComputerInfo.OS);
				kvps.Add("hw", ComputerInfo.Processor + " " + ComputerInfo.TotalRAMGB.ToString("f1") + " GB RAM");

				// The id is the XOR of a new GUID's two 64-bit halves. "X8" pads it to at least
				// eight hex digits, and a larger value prints in full.
				byte[] guid = Guid.NewGuid().ToByteArray();
				ulong lower = BitConverter.ToUInt64(guid, 0);
				ulong upper = BitConverter.ToUInt64(guid, 8);
				kvps.Add("id", (lower ^ upper).ToString("X8"));
			}

			if (testFiberTime != -1)
			{
				ActivityMonitor.Instance.TrackTiming("Inspection/Test Fiber", ActivityMonitor.GetKVPLabelString(kvps), testFiberTime);
			}
			if (analysisTime != -1)
			{
				ActivityMonitor.Instance.TrackTiming("Inspection/Test Fiber/Analysis", ActivityMonitor.GetKVPLabelString(kvps), analysisTime);
			}
		}

        protected void BuildScratchView(CombinedInspectionResult result)
		{
            // Runs only with a selected microscope, a high-mag result that has a profile, and no
            // existing scratch view. The view is built synchronously on the UI thread, so it
            // exists before the caller continues.
            if (_mpcSelector.SelectedMicroscope != null && result.HighMagResult != null && result.HighMagResult.Profile != null && result.HighMagScratchView == null)
			{
                _threadMarshaller.Invoke((Action)(() =>
				{
                    // Uses the high-mag image, glass centre, hole diameter and the profile's
                    // scratch sensitivity, together with the selected microscope's type and name.
                    result.HighMagScratchView = FCProImage.CreateScratchViewImage(
                        result.HighMagResult.Image,
                        result.HighMagResult.RawResult.XGlassCenterPix,
                        result.HighMagResult.RawResult.YGlassCenterPix,
                        result.HighMagResult.RawResult.HoleDiameter,
                        result.HighMagResult.Profile.ScratchSensitivity,
                        _mpcSelector.SelectedMicroscope.MicroscopeType,
                        _mpcSelector.SelectedMicroscope.FullName);
				}));
			}
		}

		protected virtual void OnInspectionSuccess(CombinedInspectionResult result)
		{
			Logger.Debug("");
			// The result is stored first, which rebuilds the document model. The flags then put
			// the workflow into the inspected, non-live state.
			LastInspectionResult = result;
            IsFrozen = false;
            IsLive = false;
            IsInspected = true;
            IsInHomeState = false;

			// Status precedence is: high-mag core saturation posts OverFocus, low-mag core
			// saturation posts UnderFocus, then any scratch-artifact warning in that edition, else
			// the status is cleared. In the scratch-artifact edition with no warning, the previous
			// message stays.
			if (LastInspectionResult.HighMagResult != null && !LastInspectionResult.HighMagResult.Evaluation.PassesCoreSaturation)
			{
                _statusMsgHandler.PostMessage(ErrorCode.Inspection_OverFocus);
			}
			else if (LastInspectionResult.LowMagResult != null && !LastInspectionResult.LowMagResult.Evaluation.PassesCoreSaturation)
			{
				_statusMsgHandler.PostMessage(ErrorCode.Inspection_UnderFocus);
			}
            else if (FCProEnvironment.IsScratchArtifactEdition)
            {
                string warningMsg = LastInspectionResult.AuxInfo.GetString("ScratchArtifactMessage");
                if (warningMsg != null)
                {
                    _statusMsgHandler.PostText(warningMsg);
                }
            }
			else
			{
				_statusMsgHandler.ClearMessage();
			}

			// The Compact layout never auto-archives, Auto always does, AutoIfPass does only when
			// every zone passes, and any other method does not.
			bool doAutoArchive = false;
			if (_reportingSettings.Layout == ReportLayout.Compact)
			{
				doAutoArchive = false;
			}
			else if (_reportingSettings.Method == ReportingMethod.Auto)
			{
				doAutoArchive = true;
			}
			else if (_reportingSettings.Method == ReportingMethod.AutoIfPass)
			{
				doAutoArchive = LastInspectionResult.CombinedEvaluation.PassesAll;
			}

			// QuickSave does not archive. It pre-fills SaveReport's file name only if none is set
			// yet, with no extension, which DoArchive adds from the configured format.
			if (doAutoArchive)
			{
				AutoArchive();
			}
			else if (_reportingSettings.Method == ReportingMethod.QuickSave
				&& SaveReport.Param1.IsNullOrWhiteSpace())
			{
				// to make a good suggestion for a filename, we need the first few user info fields filled in
				UserInfo userInfo = _userInfoStore.GetUserInfo();
				SaveReport.Param1 = BuildAutoArchiveFileName(userInfo, null);
			}
		}

		protected virtual void OnInspectionFailure(CombinedInspectionResult result)
		{
            // GoLiveImpl runs first and clears the inspected and frozen flags. The failing result
            // is then stored and the model's backing value set to null directly.
            GoLiveImpl();
            LastInspectionResult = result;
			_inspDocModelProp.Value = null;
			Logger.Error("Inspection error = " + LastInspectionResult.InspectionCode);

            // Unsupported pass/fail shows a localized licensing notice naming the microscope. An
            // external test error shows a warning box queued on the UI thread. Every other failure
            // posts its code as the status message.
            if (result.InspectionCode == ErrorCode.Inspection_Unsupported_PassFail)
            {
                MicroscopeBase mic = _mpcSelector.SelectedMicroscope;
                if (mic != null)
                {
                    LocalizedString text = new LocalizedString("NotifyNoPassFail", mic.DisplayName, "Main Window/Setup".Localize(), "Licensing".Localize());

                    _statusMsgHandler.PostMessage(text);
                }
            }
            else if (result.InspectionCode == ErrorCode.Inspection_External_Test_Error)
            {
                String message = ((Enum)result.InspectionCode).Localize(FCProAppInfo.AppName);

                _threadMarshaller.InvokeAsync((Action)(() =>
                {
                    _msgBoxService.Show(message, MessageBoxResponse.OK, MessageBoxType.Warning);
                }));
            }
            else
			{
				_statusMsgHandler.PostMessage(result.InspectionCode);
			}
		}

		protected void AutoArchive()
		{
			Logger.Debug("");
			string filePath = null;
			string fileExt = null;
			// In AlmeTra layout, reports go to the sync agent's XML directory as .xml. Otherwise
			// they go to the report folder under the microscope ID, and the extension is the
			// Format name lowercased, such as "pdf".
			if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.AlmeTra)
			{
				filePath = SyncAgentPaths.AlmeTraXmlDir;
				fileExt = "xml";
			}
			else
			{
				string microscopeId = "";
				if (_mpcSelector.SelectedMicroscope is SCFMicroscope)
				{
					SCFMicroscope mic = (SCFMicroscope)_mpcSelector.SelectedMicroscope;
					microscopeId = mic.UniqueID;
				}

				filePath = Path.Combine(_reportingSettings.Folder, microscopeId);
				fileExt = _reportingSettings.Format.ToString().ToLowerInvariant();
			}

			UserInfo userInfo = _userInfoStore.GetUserInfo();

			// The name comes from the user-info fields, and MakeValidFileNameWithPath replaces
			// characters that are not allowed with "_".
			string fileName = BuildAutoArchiveFileName(userInfo, fileExt);
			fileName = filePath.MakeValidFileNameWithPath(fileName, "_");

			// No comments are passed, and the fiber ID is always incremented after an
			// auto-archive.
			DoArchive(Path.Combine(filePath, fileName), null, userInfo, true);
		}

		protected string BuildAutoArchiveFileName(UserInfo userInfo, string extension)
		{
			List<string> vals = new List<string>();
			// Active fields are taken in SortIndex order. Fiber ID uses FiberID.ToString(), empty
			// values are skipped, and other values are cut to 30 characters. For example, Site
			// "North", Fiber ID "7" and an empty Cable with separator "_" and extension "pdf" give
			// "North_7.pdf".
			foreach (InfoField info in userInfo.Fields.Where(f => f.IsActive).OrderBy(f => f.SortIndex))
			{
				if (info.Name == "Fiber ID")
				{
					vals.Add(userInfo.FiberID.ToString());
				}
				else if (!string.IsNullOrEmpty(info.Value))
				{
					var val = info.Value;
					if (val.Length > 30)
						val = val.Substring(0, 30);
					vals.Add(val);
				}
			}

			string name = string.Join(userInfo.FieldSeparatorField.Value, vals.ToArray());
			name = name.MakeValidFileName("_");
			// A null or empty extension leaves the name bare, as the QuickSave suggestion uses it.
			if (!string.IsNullOrEmpty(extension))
			{
				name += "." + extension;
			}
			return name;
		}

		protected virtual void OnOPMReadingLogged(ReadingsLoggedEventArgs args)
		{
			// Readings attach only when linking is enabled, this workflow or the OPM workflow is
			// active, and an inspected result is not yet archived. After archiving, new readings
			// are dropped for that result.
			if (_reportingSettings.LinkOPMWithReport)
			{
				if (IsActive || OPMWorkflowIsActive)
				{
					if (IsInspected && !IsArchived && LastInspectionResult != null)
					{
						LastInspectionResult.LinkedOPMReadings.Add(args.ReadingValues);
					}
				}
			}
		}

		protected bool OPMWorkflowIsActive
		{
			get
			{
				// The OPM module is resolved on first use and cached for later calls.
				if (_opmWorkflow == null)
				{
					_opmWorkflow = _container.Resolve<OPMModule>(); 
				}

				if(_opmWorkflow == null)
				{
					return false;
				}

				return _opmWorkflow.IsActive;
			}
		}

		protected override void OnSelectedCalChanged()
		{
			// Changing the calibration, or the profile below, sends the workflow back to live
			// through the GoLive command, leaving any frozen, inspected or opened-file state.
			if (!IsLive)
			{
				_goLiveCmd.Execute();
			}
		}
		protected override void OnSelectedProfileChanged()
		{
			if (!IsLive)
			{
				_goLiveCmd.Execute();
			}
		}

		protected override void OnMicroscopeButtonPressed(CATEventArgs<ButtonEventArgs> args)
		{
			// Inactive workflows leave the event unhandled. Otherwise it is marked handled before
			// any action.
			if (!IsActive)
				return;
			args.Handled = true;

			bool captureButtonPressed = args.Arg.CaptureButtonPressed;
			bool focusButtonPressed = args.Arg.FocusButtonPressed;
			bool magButtonPressed = args.Arg.MagnificationButtonPressed;

			// Live state: capture runs the test, and focus runs autofocus. With both pressed, the
			// test follows autofocus only when TestOnAutoFocus is off; when it is on,
			// OnAutoFocusEvent starts the test.
			if (IsLive)
			{
				if (captureButtonPressed && !focusButtonPressed)
				{
					TestFiber.Execute();
				}
				else if (focusButtonPressed && !captureButtonPressed)
				{
					_liveMicControls.RunAutoFocus.Execute();
				}
				else if (captureButtonPressed && focusButtonPressed)
				{
					if (!_microscopeSettings.AutoFocus.TestOnAutoFocus)
					{
						_liveMicControls.RunAutoFocus.ExecuteNow();
						TestFiber.Execute();
					}
					else
					{
						_liveMicControls.RunAutoFocus.Execute();
					}
				}
			}
			else if (IsFrozen)
			{
				if (captureButtonPressed && !focusButtonPressed)
				{
					SaveImage.Execute(null);
				}
				else if (focusButtonPressed && !captureButtonPressed)
				{
					GoLive.Execute();
				}
				else if (captureButtonPressed && focusButtonPressed)
				{
					GoLive.Execute();
				}
			}
			else if (IsInspected) // only SCF microscopes have these event
			{
				// Inspected state: on FV-family microscopes with autofocus, capture saves the
				// report; elsewhere it returns to live. Any press with focus returns to live, and
				// magnification alone toggles the displayed magnification.
				if (captureButtonPressed && !focusButtonPressed)
				{
					MicroscopeBase microscope = _mpcSelector.SelectedMicroscope;

					if 
					(
						microscope != null &&
						MicroscopeUtils.IsFVFamily(microscope.MicroscopeType) &&
						microscope.SupportsAutoFocus
					)
					{
						SaveReport.Execute();
					}
					else
					{
						GoLive.Execute();
					}
				}
				else if (focusButtonPressed && !captureButtonPressed)
				{
					GoLive.Execute();
				}
				else if (captureButtonPressed && focusButtonPressed)
				{
					GoLive.Execute();
				}
				else if (magButtonPressed && !captureButtonPressed && !focusButtonPressed)
				{
					InspectionDocumentModel.ToggleMagnification.Execute();
				}
			}
		}

		protected virtual void OnAutoFocusEvent(CATEventArgs<AutoFocusEventArgs> e)
		{
			AutoFocusEventArgs args = e.Arg;
			// Only a successful AutoFocusBegan event while the workflow is live and active can
			// trigger a test.
			if (args.ErrorCode == ErrorCode.Inspection_Successful && args.EventType == AutoFocusEventType.AutoFocusBegan && IsLive && IsActive)
			{
				bool testOnAutoFocus = _microscopeSettings.AutoFocus.TestOnAutoFocus;
				if (_curSCFMic != null)
				{
					// BTM8xx tests only when the application setting is on and the microscope's
					// own TestOnAutoFocus is off. DMxI tests when either one is on, and all other
					// hardware follows the application setting alone.
					switch (_curSCFMic.DolphinDevHost.HardwareType)
					{
						case DolphinHardwareType.BTM8xx:
							testOnAutoFocus = !_curSCFMic.TestOnAutoFocus && _microscopeSettings.AutoFocus.TestOnAutoFocus;
							break;
						case DolphinHardwareType.DMxI:
							testOnAutoFocus = _curSCFMic.TestOnAutoFocus || _microscopeSettings.AutoFocus.TestOnAutoFocus;
							break;
					}
				}

				if (testOnAutoFocus)
				{
					TestFiber.Execute();
					ActivityMonitor.Instance.TrackEvent("Inspection", "AutoFocus", "TestOnAutoFocus");
				}
			}
		}

		protected override void OnSelectedMicChanged()
		{
			base.OnSelectedMicChanged();
			if (_curSCFMic != null)
			{
				// Handlers are detached from the previous microscope and device host before the
				// fields change, so no handler stays attached to the old device or gets attached
				// twice.
				_curSCFMic.TestStarted -= curSCFMic_TestStarted;
                _curSCFMic.TestFinshed -= curSCFMic_TestFinshed;
                _curSCFMic.StillImageProgress -= curSCFMic_StillImageProgress;
                _curSCFMic.FeatureMapProgress -= curSCFMic_FeatureMapProgress;
                _curSCFMic.InspectionXmlProgress -= curSCFMic_InspectionXmlProgress;
			}
            if (_curBTMDevHost != null)
            {
                _curBTMDevHost.SaveButtonPressed -= curBTMDevHost_SaveButtonPressed;
            }
            
            // Device events are followed only while this workflow is selected. Otherwise
            // _curSCFMic and _curBTMDevHost become null and nothing is attached.
            _curSCFMic = IsSelected ? _mpcSelector.SelectedMicroscope as SCFMicroscope : null;
			if (_curSCFMic != null)
			{
				_curSCFMic.TestStarted += curSCFMic_TestStarted;
                _curSCFMic.TestFinshed += curSCFMic_TestFinshed;
                _curSCFMic.StillImageProgress += curSCFMic_StillImageProgress;
                _curSCFMic.FeatureMapProgress += curSCFMic_FeatureMapProgress;
                _curSCFMic.InspectionXmlProgress += curSCFMic_InspectionXmlProgress;
				// BTM8xx devices are set to host capture-button mode and given the auto-center
				// setting. They are also sent the save-button mode command, whose presses reach
				// curBTMDevHost_SaveButtonPressed.
				if (_curSCFMic.DolphinDevHost.HardwareType == DolphinHardwareType.BTM8xx)
				{
                    _curSCFMic.SetCaptureButtonMode(CaptureButtonMode.Host);
					_curSCFMic.IsAutoCenterOn = _microscopeSettings.IsAutoCenterOn;
					_curSCFMic.DolphinDevHost.SendCommand("SAVEBUTTONMODE SAVE");
				}
                _curSCFMic.DolphinDevHost.StillImageCapture = StillImageCaptureType.InspectionImages;

                _curBTMDevHost = _curSCFMic.DolphinDevHost as BTMDeviceHost;
                if (_curBTMDevHost != null)
                {
                    _curBTMDevHost.SaveButtonPressed += curBTMDevHost_SaveButtonPressed;
                }
			}
            else
            {
                _curBTMDevHost = null;
            }

            // If this workflow is selected again while live after a failed inspection, the
            // leftover failure message is cleared.
            if (IsSelected && _lastInspectionCode != ErrorCode.Inspection_Successful && IsLive)
            {
                _statusMsgHandler.ClearMessage();
            }
		}

        private void curSCFMic_TestStarted(object sender, EventArgs e)
        {
            // A test started on the device enters the same start path, and _testRunning ignores a
            // duplicate start for the same run.
            if (IsSelected)
            {
                ((IInspectionCallbacks)this).InspectionStarted();
            }
        }

        private void curSCFMic_TestFinshed(object sender, CombinedInspectionResult inspectionResult)
        {
            // Ignored while TestFiberImpl is running. The scratch view is built before completion
            // handling when scratch view is enabled.
            if (!_hostInitiatedTest && IsSelected)
            {
                if (_reportingSettings.EnableScratchView)
                {
                    BuildScratchView(inspectionResult);
                }
                ((IInspectionCallbacks)this).InspectionCompleted(null, inspectionResult);
            }
        }

        protected override void curSCFMic_StillImageProgress(object sender, ProgressEventArgs e)
		{
			if (IsSelected)
			{
				// Progress has four stages. Each still image fills 0–37.5% (stage 1) or 37.5–75%
				// (stage 2). For example, the second image at 2 of 4 gives 18.75 + 37.5 = 56.25,
				// posted as "56% (2 of 4)".
				double pct = (100.0 * e.Current) / e.Target;
				if (e.Current >= e.Target)
				{
                    _firstImageReceived = true;
				}
                pct *= 0.375;
                if (_firstImageReceived)
                {
                    pct += 37.5;
                }
                _statusMsgHandler.PostText(string.Format("Running Inspection... {0:f0}% ({1} of 4)", pct, _firstImageReceived ? 2 : 1));
            }
        }

        private void curSCFMic_FeatureMapProgress(object sender, ProgressEventArgs e)
        {
            if (IsSelected)
            {
                // The feature map fills 75–87.5%; halfway gives 75 + 6.25 = 81.25, shown as "81%
                // (3 of 4)".
                double pct = (100.0 * e.Current) / e.Target;
                pct = 75 + (pct * 0.125);
                _statusMsgHandler.PostText(string.Format("Running Inspection... {0:f0}% (3 of 4)", pct));
            }
        }

        private void curSCFMic_InspectionXmlProgress(object sender, ProgressEventArgs e)
        {
            if (IsSelected)
            {
                // Inspection XML fills the last 87.5–100%, so a finished transfer reads "100% (4
                // of 4)".
                double pct = (100.0 * e.Current) / e.Target;
                pct = 87.5 + (pct * 0.125);
                _statusMsgHandler.PostText(string.Format("Running Inspection... {0:f0}% (4 of 4)", pct));
            }
		}

        protected override void curBTMDevHost_SaveButtonPressed(object sender, EventArgs e)
        {
            // A save-button press on the BTM device host runs the SaveReport command.
            SaveReport.Execute();
		}

		protected override void OnIsActiveChanged()
		{
			base.OnIsActiveChanged();
			// Each time the workflow becomes active, the SCF device is set back to capturing
			// inspection still images.
			if (IsActive && _curSCFMic != null)
			{
				_curSCFMic.DolphinDevHost.StillImageCapture = StillImageCaptureType.InspectionImages;
			}
		}

		#endregion
	}
}
