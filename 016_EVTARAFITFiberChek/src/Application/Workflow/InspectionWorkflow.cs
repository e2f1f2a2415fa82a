/*
 * Runs one inspection screen: it keeps the live microscope view, starts fiber tests, turns their
 * results into document models and notifications, and picks where reports are saved. The
 * constructor wires observable properties, commands, can-execute strategies and event-scope
 * events, so later property changes reach the On…Changed hooks through NotifyPropertyChanged. A
 * test either starts on the host through TestFiberImpl or starts on the device through the SCF
 * microscope events. Both paths go through the IInspectionCallbacks methods in the order
 * InspectionStarted, InspectionCaptureCompleted, InspectionCompleted, which share the busy item,
 * timing fields and running flag. Derived classes supply GoLiveImpl, ArchiveImpl, GoToHomeState
 * and the loggers, and may override the empty hooks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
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
using EVTARA.FIT.FiberChek.Properties;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Devices;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// Abstract base for a workflow that inspects fiber endfaces; it is the callback target passed
    /// to FCProCore.App.TestFiber, so it receives the InspectionStarted, InspectionCaptureCompleted
    /// and InspectionCompleted calls.
    /// </summary>
    public abstract class InspectionWorkflow : IInspectionWorkflow, IInspectionCallbacks
    {
        protected IUnityContainer _container;
        protected INotificationService _noteSvc;
        protected IUserInfoStore _userInfoStore;
        protected IMessageBoxService _msgBoxService;
        protected IThreadMarshaller _threadMarshaller;
        protected IMPCSelector _mpcSelector;
        protected ILiveMicroscopeControls _liveMicControls;
        protected SCFMicroscope _curSCFMic;
        protected InspectionReport _reportingEngine;
        protected IWorkflow _opmWorkflow;

        protected IReporting _reportingSettings;
        protected ISelections _selectionSettings;
        protected EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope _microscopeSettings;

        /// <summary>
        /// Raw result of the last failed inspection, stored by OnInspectionFailure and read by
        /// GetSaveReportPath for the microscope serial number.
        /// </summary>
        protected CombinedInspectionResult _currentInspectionResult;
        /// <summary>
        /// Holds the PropertyEvaluator instances built in the constructor, so their lifetime is
        /// tied to this workflow rather than to the local variable that is reused for each one.
        /// </summary>
        protected List<object> _keepAliveRefs;

        /// <summary>
        /// Profile chosen in a committed setup dialog; it is applied through the selector the next
        /// time IsActive becomes true and is then cleared.
        /// </summary>
        protected InspectionProfile _pendingProfileSelectionChange;
        /// <summary>
        /// Calibration chosen in a committed device setup dialog; it is applied and cleared on
        /// activation, in the same way as the pending profile.
        /// </summary>
        protected EVTARA.FIT.FiberChek.Calibrations.Calibration _pendingCalibrationSelectionChange;

        /// <summary>
        /// While true, a microscope VideoState change to Live does not call OnMicroscopeGoLive.
        /// </summary>
        protected bool _hostInitiatedGoLive;
        protected ErrorNotification _curErrorItem;
        /// <summary>
        /// Static, so it is shared by every workflow instance in the process: device IDs already
        /// used for a save, which GetSaveDirectory then no longer suggests as a folder.
        /// </summary>
        protected static HashSet<string> _savedDeviceIDs = new HashSet<string>();
        /// <summary>
        /// Cached PDF password derived by GetPDFPassword; it is cleared to null whenever protection
        /// is not required.
        /// </summary>
        protected string _pdfPassword;
        /// <summary>
        /// Durations in milliseconds of the last test; -1 means the matching start time was never
        /// recorded.
        /// </summary>
        protected int _testFiberTotalDurMS;
        protected int _analysisDurMS;
        /// <summary>
        /// Inspection code of the last completed test that was not swallowed by a preview handler.
        /// </summary>
        protected ErrorCode _lastInspectionCode;
        /// <summary>
        /// Delay in milliseconds between a successful autofocus and the automatic test; it is set
        /// once by the static constructor.
        /// </summary>
        internal static int TestOnAFDelay { get; private set; }
        /// <summary>
        /// True only while TestFiberImpl runs a host-started test; device-reported finishes are
        /// ignored during that time.
        /// </summary>
        protected bool _hostInitiatedTest;
        /// <summary>
        /// Guards InspectionStarted so that a second start notification for the same test does
        /// nothing until InspectionCompleted resets it.
        /// </summary>
        protected bool _testRunning;
        /// <summary>
        /// Busy notification for a running inspection; while it is non-null, microscope button
        /// presses are consumed and dropped.
        /// </summary>
        protected BusyItem _inspRunningBusyItem;

        /// <summary>
        /// DateTime.MinValue marks "not started", which makes InspectionCompleted report -1 for
        /// that duration.
        /// </summary>
        protected DateTime _testFiberStartTime = DateTime.MinValue;
        protected DateTime _analysisStartTime = DateTime.MinValue;

        protected ObservableProperty<bool> _isActive;
        protected ObservableProperty<bool> _isSelected;
        protected ObservableProperty<bool> _isInHomeState;
        protected ObservableProperty<bool> _isLive;
        protected ObservableProperty<bool> _isInspectedProp;
        protected ObservableProperty<IEndfaceMeasurement> _currentResultProp;
        protected ObservableProperty<IEndfaceDocumentModel> _endfaceDocumentProp;

        protected CATActionCommand _goLiveCmd;
        protected CATActionCommand _testFiberCmd;
        protected ParameterizedCATActionCommand<string, string> _archiveCmd;
        protected CATActionCommand _viewReportDetailsCmd;

        protected CanExecuteStrategy _autoFocusCanExeStgy;
        protected CanExecuteStrategy _setMagCanExecStgy;
        protected CanExecuteStrategy _setAutoCenterCanExecStgy;
        protected CanExecuteStrategy _masterCanExecStgy;

        protected IRaisableEvent _goLiveEvent;
        protected IRaisableEvent _inspectionStartedEvent;
        protected IRaisableEvent _inspectionImageCaptureCompleteEvent;
        protected IRaisableEvent<CombinedInspectionResult> _inspectionPreviewCompletedEvent;
        protected IRaisableEvent<CombinedInspectionResult> _inspectionCompletedEvent;
        protected IRaisableEvent _reportArchiveStartedEvent;
        protected IRaisableEvent<String> _reportArchivedEvent;

        /// <summary>
        /// Resolves the shared services from the Unity container, creates the observable state and
        /// commands, and subscribes to selector, microscope and event-scope notifications; every
        /// subscription calls virtual hooks, so derived overrides can run before a derived
        /// constructor has finished.
        /// </summary>
        public InspectionWorkflow(IUnityContainer container, IMPCSelector mpcSelector, IUserInfoStore userInfoStore,
            INotificationService noteSvc, IMessageBoxService msgBoxSvc)
        {
            _container = container;

            _mpcSelector = mpcSelector;
            // Only the property name is forwarded; OnMPCSelectorPropertyChanged dispatches it to a
            // per-property hook.
            _mpcSelector.PropertyChanged += delegate(object o, PropertyChangedEventArgs e) { OnMPCSelectorPropertyChanged(e.PropertyName); };

            _userInfoStore = userInfoStore;
            _noteSvc = noteSvc;
            _msgBoxService = msgBoxSvc;

            // The marshaller is used later to tell whether a call is on the UI thread and to move
            // work there.
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

            _liveMicControls = _container.Resolve<ILiveMicroscopeControls>();

            _reportingSettings = _container.Resolve<IReporting>();
            _selectionSettings = _container.Resolve<ISelections>();
            _microscopeSettings = _container.Resolve<EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope>();

            // Microscope property changes come through the decorator, so they arrive for whichever
            // microscope is currently selected.
            _container.Resolve<IMicroscopeDecorator>().MicroscopePropertyChanged += delegate(object o, PropertyChangedEventArgs e) { OnMicroscopePropertyChanged(e.PropertyName); };

            // Each ObservableProperty reports changes through NotifyPropertyChanged under the
            // given name, and that name is what the switch in NotifyPropertyChanged matches.
            _isActive = new EVTARA.FIT.Applications.ObservableProperty<bool>(this, "IsActive", new Action<string>(NotifyPropertyChanged), PropertyLogger);
            _isSelected = new EVTARA.FIT.Applications.ObservableProperty<bool>(this, "IsSelected", new Action<string>(NotifyPropertyChanged), PropertyLogger);
            // IsInHomeState and IsLive take an extra true argument in their constructors, unlike
            // the other properties.
            _isInHomeState = new EVTARA.FIT.Applications.ObservableProperty<bool>(this, "IsInHomeState", new Action<string>(NotifyPropertyChanged), PropertyLogger, true);
            _isLive = new EVTARA.FIT.Applications.ObservableProperty<bool>(this, "IsLive", new Action<string>(NotifyPropertyChanged), PropertyLogger, true);
            _isInspectedProp = new EVTARA.FIT.Applications.ObservableProperty<bool>(this, "IsInspected", new Action<string>(NotifyPropertyChanged), PropertyLogger);
            _currentResultProp = new EVTARA.FIT.Applications.ObservableProperty<IEndfaceMeasurement>(this, "CurrentResult", new Action<string>(NotifyPropertyChanged), PropertyLogger);
            _endfaceDocumentProp = new EVTARA.FIT.Applications.ObservableProperty<IEndfaceDocumentModel>(this, "EndfaceDocumentModel", new Action<string>(NotifyPropertyChanged), PropertyLogger);

            // Commands wrap the protected Impl methods, so the public command objects reach
            // abstract or virtual behaviour that derived classes supply.
            _goLiveCmd = new EVTARA.FIT.Applications.Commanding.CATActionCommand(this, "GoLive", delegate { GoLiveImpl(); }, CommandLogger);
            _testFiberCmd = new EVTARA.FIT.Applications.Commanding.CATActionCommand(this, "TestFiber", delegate { TestFiberImpl(); }, CommandLogger);
            _archiveCmd = new EVTARA.FIT.Applications.Commanding.ParameterizedCATActionCommand<string, string>(this, "SaveReport", delegate(string filePath, string comments) { ArchiveImpl(filePath, comments); }, CommandLogger);
            _viewReportDetailsCmd = new EVTARA.FIT.Applications.Commanding.CATActionCommand(this, "ViewReportDetails", delegate { ViewReportDetailsImpl(); }, CommandLogger);

            // These strategies use MyChainingFunction, so this workflow takes part in the live
            // microscope commands only while it is selected.
            _autoFocusCanExeStgy = new EVTARA.FIT.Applications.Commanding.CanExecuteStrategy(MyChainingFunction);
            _liveMicControls.RunAutoFocus.AddCanExecuteStrategy(_autoFocusCanExeStgy);

            _setMagCanExecStgy = new EVTARA.FIT.Applications.Commanding.CanExecuteStrategy(MyChainingFunction);
            _liveMicControls.SetMagnification.AddCanExecuteStrategy(_setMagCanExecStgy);
            // Set and toggle magnification share one strategy, so both are enabled or disabled
            // together.
            _liveMicControls.ToggleMagnification.AddCanExecuteStrategy(_setMagCanExecStgy);

            _setAutoCenterCanExecStgy = new EVTARA.FIT.Applications.Commanding.CanExecuteStrategy(MyChainingFunction);
            _liveMicControls.SetIsAutoCenterOn.AddCanExecuteStrategy(_setAutoCenterCanExecStgy);
            // SetViewCenter is attached to the magnification strategy, not the auto-center one.
            _liveMicControls.SetViewCenter.AddCanExecuteStrategy(_setMagCanExecStgy);

            _keepAliveRefs = new List<object>();

            // The base value of all three live-control strategies is IsLive && IsActive &&
            // IsSelected, and it is re-evaluated whenever any of those three properties changes.
            PropertyEvaluator<bool> priorUndone = new PropertyEvaluator<bool>();
            priorUndone.EvaluateFunction = delegate { return (this.IsLive && this.IsActive && this.IsSelected); };
            priorUndone.AddPropertyTrigger(this, "IsLive");
            priorUndone.AddPropertyTrigger(this, "IsActive");
            priorUndone.AddPropertyTrigger(this, "IsSelected");
            priorUndone.PropertyName = "BaseValue";
            priorUndone.Target = _autoFocusCanExeStgy;
            priorUndone.AddTarget(_setMagCanExecStgy);
            priorUndone.AddTarget(_setAutoCenterCanExecStgy);
            _keepAliveRefs.Add(priorUndone);

            // A strategy that ANDs its chain with its base value; its base is IsActive, so GoLive
            // can run only while this workflow is active.
            _masterCanExecStgy = new EVTARA.FIT.Applications.Commanding.CanExecuteStrategy(EVTARA.FIT.Applications.Commanding.ChainingFunctions.AND);

            priorUndone = new PropertyEvaluator<bool>();
            priorUndone.EvaluateFunction = delegate { return (this.IsActive); };
            priorUndone.AddPropertyTrigger(this, "IsActive");
            priorUndone.PropertyName = "BaseValue";
            priorUndone.Target = _masterCanExecStgy;
            _keepAliveRefs.Add(priorUndone);
            _goLiveCmd.CanExecuteStrategy.Add(_masterCanExecStgy);

            // View Report Details is enabled only when the workflow is active, has an inspected
            // result and CurrentResult is non-null.
            priorUndone = new PropertyEvaluator<bool>();
            priorUndone.EvaluateFunction = delegate { return (this.IsActive && this.IsInspected && this.CurrentResult != null); };
            priorUndone.AddPropertyTrigger(this, "IsActive");
            priorUndone.AddPropertyTrigger(this, "IsInspected");
            priorUndone.AddPropertyTrigger(this, "CurrentResult");
            _viewReportDetailsCmd.ConfigureCanExecuteStrategy(priorUndone);

            // GoLive is fetched as an existing raisable event, while the inspection and report
            // events are registered with IInspectionWorkflow as their owner type.
            IEventScope eventScope = container.Resolve<IEventScope>();
            _goLiveEvent = eventScope.GetRaisableEvent(EventIDs.Window.GoLive);
            _inspectionStartedEvent = eventScope.Register(typeof(IInspectionWorkflow), EventIDs.Window.InspectionStarted);
            _inspectionImageCaptureCompleteEvent = eventScope.Register(typeof(IInspectionWorkflow), EventIDs.Window.InspectionImageCaptureComplete);
            _inspectionPreviewCompletedEvent = eventScope.Register<CombinedInspectionResult>(typeof(IInspectionWorkflow), EventIDs.Window.InspectionPreviewCompleted);
            _inspectionCompletedEvent = eventScope.Register<CombinedInspectionResult>(typeof(IInspectionWorkflow), EventIDs.Window.InspectionCompleted);
            _reportArchivedEvent = eventScope.Register<String>(typeof(IInspectionWorkflow), EventIDs.Window.ReportArchived);
            _reportArchiveStartedEvent = eventScope.Register(typeof(IInspectionWorkflow), EventIDs.Window.ReportArchiveStarted);
            // The button event uses EventRaised while the other three use AddHandler; all of them
            // call the virtual handlers below.
            eventScope.GetEvent<ButtonEventArgs>(EventIDs.Window.MicroscopeButtonEvent).EventRaised += OnMicroscopeButtonPressed;
            eventScope.GetEvent<AutoFocusEventArgs>(EventIDs.Window.AutoFocusEvent).AddHandler(OnAutoFocusEvent);
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed).AddHandler(OnSoftwareSetupClosed);
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.DeviceSetupClosed).AddHandler(OnDeviceSetupClosed);
        }

        /// <summary>
        /// Reads TestOnAFDelay from the environment, falls back to 500 ms when it cannot be parsed,
        /// and clamps negative values to 0, so a setting of -20 gives 0 and no sleep.
        /// </summary>
        static InspectionWorkflow()
        {
            TestOnAFDelay = Math.Max(0, MiscUtils.TryParseInt(FCProEnvironment.GetString("TestOnAFDelay"), 500 /*ms*/));
        }

        /// <summary>
        /// Combines the chained can-execute value with this workflow's base value: while selected
        /// it returns prev AND base, otherwise it passes prev through unchanged. For example, prev
        /// true and base false gives false when selected but true when not selected.
        /// </summary>
        protected bool MyChainingFunction(bool prevVal, bool baseVal)
        {
            if ( IsSelected )
                return ( prevVal & baseVal );

            return ( prevVal );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged first and then calls the matching On…Changed hook, so external
        /// listeners see the new value before this class reacts; IsInspected and
        /// EndfaceDocumentModel have no hook.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            var pch = PropertyChanged;
            if (pch != null)
                pch(this, new PropertyChangedEventArgs(propertyName));

            switch (propertyName)
            {
                case "IsActive":
                    OnIsActiveChanged(); break;
                case "IsSelected":
                    OnIsSelectedChanged(); break;
                case "IsInHomeState":
                    OnIsInHomeStateChanged(); break;
                case "IsLive":
                    OnIsLiveChanged(); break;
                case "CurrentResult":
                    OnCurrentResultChanged(); break;
            }
        }

        /// <summary>
        /// IsLoading and IsLoaded are always false and Load does nothing here.
        /// </summary>
        public bool IsLoading
        {
            get { return false; }
        }

        public bool IsLoaded
        {
            get { return false; }
        }

        public void Load() { }

        public bool IsActive
        {
            get { return _isActive.Value; }
            set { _isActive.Value = value; }
        }

        public bool IsSelected
        {
            get { return _isSelected.Value; }
            set { _isSelected.Value = value; }
        }

        public IInspectionWorkflowManager WorkflowManager { get; internal set; }

        /// <summary>
        /// Explicit interface implementation that exposes the typed manager as the base
        /// IWorkflowManager.
        /// </summary>
        IWorkflowManager IWorkflow.WorkflowManager
        {
            get { return WorkflowManager; }
        }

        public IMPCSelector MPCSelector
        {
            get { return _mpcSelector; }
        }

        public bool IsInHomeState
        {
            get { return _isInHomeState.Value; }
            protected set { _isInHomeState.Value = value; }
        }
        public event EventHandler EnteredHomeState;

        public bool IsLive
        {
            get { return _isLive.Value; }
            protected set { _isLive.Value = value; }
        }

        public bool IsInspected
        {
            get { return _isInspectedProp.Value; }
            protected set { _isInspectedProp.Value = value; }
        }

        public IEndfaceMeasurement CurrentResult
        {
            get { return _currentResultProp.Value; }
            protected set { _currentResultProp.Value = value; }
        }

        public IEndfaceDocumentModel EndfaceDocumentModel
        {
            get { return _endfaceDocumentProp.Value; }
            protected set { _endfaceDocumentProp.Value = value; }
        }

        public ICATCommand GoLive
        {
            get { return _goLiveCmd; }
        }

        public ICATCommand TestFiber
        {
            get { return _testFiberCmd; }
        }

        public IParameterizedCATCommand<string, string> SaveReport
        {
            get { return _archiveCmd; }
        }

        public ICATCommand ViewReportDetails
        {
            get { return _viewReportDetailsCmd; }
        }

        public IEvent GoLiveEvent
        {
            get { return _goLiveEvent; }
        }

        public IEvent InspectionStartedEvent
        {
            get { return _inspectionStartedEvent; }
        }

        public IEvent InspectionImageCaptureCompletedEvent
        {
            get { return _inspectionImageCaptureCompleteEvent; }
        }

        public IEvent<CombinedInspectionResult> InspectionCompletedEvent
        {
            get { return _inspectionCompletedEvent; }
        }

        public IEvent ReportArchiveStartedEvent
        {
            get { return _reportArchiveStartedEvent; }
        }

        public IEvent<String> ReportArchivedEvent
        {
            get { return _reportArchivedEvent; }
        }

        protected abstract ILogger Logger { get; }
        protected abstract ILogger PropertyLogger { get; }
        protected abstract ILogger CommandLogger { get; }

        protected abstract void GoLiveImpl();
        protected abstract void ArchiveImpl(string filePath, string comments);

        public event EventHandler<ConsolidatedReportEventArgs> ReportProgressUpdated;

        /// <summary>
        /// Builds an HTML detail report from the combined result of the current fiber image and the
        /// install-relative detail template; nothing happens if there is no document model or its
        /// image is not an IFiberInspection.
        /// </summary>
        protected virtual void ViewReportDetailsImpl()
        {
            if (this.EndfaceDocumentModel != null)
            {
                IFiberInspection currentFiberImage = this.EndfaceDocumentModel.CurrentFiberImage as IFiberInspection;

                if (currentFiberImage != null)
                {
                    EVTARA.FIT.FiberChek.Inspection.Reports.InspectionReport rptEngine = new EVTARA.FIT.FiberChek.Inspection.Reports.InspectionReport();
                    rptEngine.CombinedInspectionResult = currentFiberImage.Inspection;
                    string templFile = Path.Combine(FCProEnvironment.InstallDirectory, FiberChek.Properties.Settings.Default.Reporting_DetailViewTemplate);

                    string html = rptEngine.CreateInspectionDetails(templFile);

                    // TryResolve lets the report be skipped with a warning when no viewer is
                    // registered.
                    var viewer = _container.TryResolve<EVTARA.FIT.FiberChek.Application.Inspection.IReportViewer>();
                    if (viewer != null)
                        viewer.ShowHTML(html);
                    else
                        Logger.Warn("No implementation of IReportViewer");
                }
            }
        }

        /// <summary>
        /// Starts or stops video on activation changes only when the workflow is live and a
        /// microscope is selected, then applies any pending profile or calibration selection.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            if (this.IsLive && _mpcSelector.SelectedMicroscope != null)
            {
                if (this.IsActive)
                {
                    _mpcSelector.SelectedMicroscope.StartVideo();
                    // Auto-center is restored from the saved setting on activation and forced off
                    // on deactivation.
                    _mpcSelector.SelectedMicroscope.IsAutoCenterOn = _microscopeSettings.IsAutoCenterOn;
                }
                else
                {
                    _mpcSelector.SelectedMicroscope.StopVideo();
                    _mpcSelector.SelectedMicroscope.IsAutoCenterOn = false;
                }
            }
            if (this.IsActive)
            {
                // Each pending selection is executed once and then nulled, so a later activation
                // does not apply it again.
                if (_pendingProfileSelectionChange != null)
                {
                    _mpcSelector.SetSelectedProfile.Execute(_pendingProfileSelectionChange);
                    _pendingProfileSelectionChange = null;
                }
                if (_pendingCalibrationSelectionChange != null)
                {
                    _mpcSelector.SetSelectedCalibration.Execute(_pendingCalibrationSelectionChange);
                    _pendingCalibrationSelectionChange = null;
                }
            }
        }

        protected virtual void OnIsSelectedChanged()
        {
        }

        /// <summary>
        /// Raises EnteredHomeState only on a change to true; leaving the home state raises nothing.
        /// </summary>
        protected virtual void OnIsInHomeStateChanged()
        {
            if (_isInHomeState.Value)
            {
                EventHandler h = EnteredHomeState;
                if (h != null)
                    h(this, EventArgs.Empty);
            }
        }

        public abstract void GoToHomeState();

        /// <summary>
        /// Becoming live raises the GoLive event on the UI thread, blocking until it has been
        /// raised; leaving live puts the selected microscope, if any, into standby.
        /// </summary>
        protected virtual void OnIsLiveChanged()
        {
            if ( _isLive.Value )
            {
                if ( _threadMarshaller.IsInvokeRequired() )
                    _threadMarshaller.Invoke(new Action(()=>
                    {
                        _goLiveEvent.RaiseEvent(this);
                    }));
                else
                    _goLiveEvent.RaiseEvent(this);
            }
            else
            {
                if ( _mpcSelector.SelectedMicroscope != null )
                    _mpcSelector.SelectedMicroscope.Standby();
            }
        }

        /// <summary>
        /// Rebuilds the document model for a non-null result, using a ConnectorDocumentModel for an
        /// IConnectorTest and an EndfaceDocumentModel otherwise; a null result leaves the existing
        /// model untouched.
        /// </summary>
        protected virtual void OnCurrentResultChanged()
        {
            if (this.CurrentResult != null)
            {
                bool doBeginInvoke = false;

                // Off the UI thread the rebuild is queued with InvokeAsync, so
                // EndfaceDocumentModel changes later and the lambda reads CurrentResult when it
                // runs, not when it was queued.
                if (_threadMarshaller.IsInvokeRequired())
                {
                    doBeginInvoke = true;
                }

                if (doBeginInvoke)
                {
                    _threadMarshaller.InvokeAsync(new Action(() =>
                    {
                        if (this.CurrentResult is IConnectorTest)
                            this.EndfaceDocumentModel = new ConnectorDocumentModel((IConnectorTest)this.CurrentResult);
                        else
                            this.EndfaceDocumentModel = new EndfaceDocumentModel(this.CurrentResult, _selectionSettings);
                    }));
                }
                else
                {
                    if (this.CurrentResult is IConnectorTest)
                        this.EndfaceDocumentModel = new ConnectorDocumentModel((IConnectorTest)this.CurrentResult);
                    else
                        this.EndfaceDocumentModel = new EndfaceDocumentModel(this.CurrentResult, _selectionSettings);
                }
            }
        }

        /// <summary>
        /// On a committed profile setup with a selection, the profile with the same name in
        /// AvailableProfiles becomes pending; when no name matches, FirstOrDefault sets the pending
        /// profile to null.
        /// </summary>
        protected virtual void OnSoftwareSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
            IProfilesSetupBase profSetup = e.Arg.Source as IProfilesSetupBase;

            if ( profSetup != null && profSetup.SelectedProfile != null && e.Arg.CommitChanges )
                _pendingProfileSelectionChange = _mpcSelector.AvailableProfiles.Where(p => p.Name == profSetup.SelectedProfile.Name).FirstOrDefault();
        }

        /// <summary>
        /// Same name matching as for profiles, applied to calibrations from the device setup
        /// dialog.
        /// </summary>
        protected virtual void OnDeviceSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
            ICalibrationsSetup calSetup = e.Arg.Source as ICalibrationsSetup;

            if ( calSetup != null && calSetup.SelectedCalibration != null && e.Arg.CommitChanges )
                _pendingCalibrationSelectionChange = _mpcSelector.AvailableCalibrations.Where(c => c.Name == calSetup.SelectedCalibration.Name).FirstOrDefault();
        }

        /// <summary>
        /// Maps selector property names to virtual hooks; other names are ignored.
        /// </summary>
        protected virtual void OnMPCSelectorPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "SelectedMicroscope":
                    OnSelectedMicChanged(); break;
                case "SelectedCalibration":
                    OnSelectedCalChanged(); break;
                case "SelectedProfile":
                    OnSelectedProfileChanged(); break;
                case "Magnification":
                    OnMagnificationChanged(); break;
                case "SelectedConnector":
                    OnSelectedConnectorChanged(); break;
            }
        }

        /// <summary>
        /// Reacts only to VideoState changing to Live on the selected microscope, and calls
        /// OnMicroscopeGoLive only when the change was not started by the host.
        /// </summary>
        protected virtual void OnMicroscopePropertyChanged(string propertyName)
        {
            if (propertyName == "VideoState")
            {
                if (MPCSelector.SelectedMicroscope != null && MPCSelector.SelectedMicroscope.VideoState == VideoState.Live)
                {
                    if (!_hostInitiatedGoLive)
                    {
                        OnMicroscopeGoLive();
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: this goes live if needed, then uses the previous SCF microscope for
        /// the M-series check, and only afterwards swaps the event subscriptions to the newly
        /// selected device.
        /// </summary>
        protected virtual void OnSelectedMicChanged()
        {
            Logger.Debug("OnSelectedMicChanged: IsLive = " + IsLive.ToString());
            // A selected workflow that is not live executes GoLive, which the master strategy only
            // lets run while the workflow is active.
            if (IsSelected && !IsLive)
            {
                _goLiveCmd.Execute();
            }

            // _curSCFMic still refers to the microscope selected before this change at this point.
            if (_curSCFMic != null && _curSCFMic.DeviceFamily == DeviceFamily.Mseries)
            {
                GoLiveImpl();
            }

            // Handlers are removed from the old device before they are added to the new one, so
            // the same device never gets duplicate subscriptions.
            if (_curSCFMic != null)
            {
                _curSCFMic.TestStarted -= curSCFMic_TestStarted;
                _curSCFMic.TestFinshed -= curSCFMic_TestFinshed;
                _curSCFMic.StillImageReceived -= curSCFMic_StillImageReceived;
            }
            // Only a selected workflow subscribes to device test events; an unselected one ends
            // with _curSCFMic null.
            _curSCFMic = IsSelected ? this.MPCSelector.SelectedMicroscope as EVTARA.FIT.FiberChek.Microscopes.SCFMicroscope : null;
            if (_curSCFMic != null)
            {
                _curSCFMic.TestStarted += this.curSCFMic_TestStarted;
                _curSCFMic.TestFinshed += this.curSCFMic_TestFinshed;
                _curSCFMic.StillImageReceived += this.curSCFMic_StillImageReceived;
            }
            else
            {
                _curSCFMic = null;
            }

            // A selected workflow clears the busy and error notifications left over from the
            // previous microscope.
            if (IsSelected)
            {
                _noteSvc.TryDismissItem(ref _inspRunningBusyItem);

                DismissErrorNotification();
            }
        }

        protected virtual void OnSelectedCalChanged()
        { }

        protected virtual void OnSelectedProfileChanged()
        {
        }

        protected virtual void OnMagnificationChanged()
        {
        }

        protected virtual void OnSelectedConnectorChanged()
        {
        }

        /// <summary>
        /// An inactive workflow returns without setting Handled, which leaves the press for other
        /// handlers.
        /// </summary>
        protected virtual void OnMicroscopeButtonPressed(CATEventArgs<ButtonEventArgs> args)
        {
            if (!this.IsActive)
                return;

            // An active workflow marks the press handled even when it then ignores it because an
            // inspection is running.
            args.Handled = true;

            if (_inspRunningBusyItem != null) return;

            bool captureBtnPressed = args.Arg.CaptureButtonPressed;
            bool focusBtnPressed = args.Arg.FocusButtonPressed;
            bool magBtnPressed = args.Arg.MagnificationButtonPressed;
            bool saveBtnPressed = args.Arg.SaveButtonPressed;

            OnMicroscopeButtonPressed(captureBtnPressed, focusBtnPressed, magBtnPressed, saveBtnPressed);
        }

        protected virtual void OnMicroscopeButtonPressed(bool captureBtn, bool focusBtn, bool magBtn, bool saveBtn)
        { }

        protected virtual void OnMicroscopeGoLive()
        { }

        /// <summary>
        /// After a successful autofocus on a live, active WPAF device with test-on-autofocus
        /// enabled, this waits TestOnAFDelay ms on the calling thread and then executes TestFiber.
        /// </summary>
        protected virtual void OnAutoFocusEvent(CATEventArgs<AutoFocusEventArgs> e)
        {
            AutoFocusEventArgs args = e.Arg;

            if (args.ErrorCode == ErrorCode.Operation_Success &&
                args.EventType == AutoFocusEventType.IAutoFocusCompleted &&
                IsLive && IsActive && _curSCFMic != null &&
                _curSCFMic.TestOnAutoFocus && _curSCFMic.DeviceFamily == DeviceFamily.WPAF_Device)
            {
                if (TestOnAFDelay > 0)
                    Thread.Sleep(TestOnAFDelay);

                TestFiber.Execute();

                ActivityMonitor.Instance.TrackEvent("Inspection", "AutoFocus", "TestOnAutoFocus");
            }
        }

        /// <summary>
        /// Device-started tests enter the shared start callback only for the selected workflow; the
        /// _testRunning guard there drops repeated starts.
        /// </summary>
        protected virtual void curSCFMic_TestStarted(object sender, EventArgs e)
        {
            if (IsSelected)
                ((IInspectionCallbacks)this).InspectionStarted();
        }

        /// <summary>
        /// Finishes reported by the device are ignored while a host-started test runs, because that
        /// path gets its completion through the callbacks passed to TestFiber.
        /// </summary>
        protected virtual void curSCFMic_TestFinshed(object sender, CombinedInspectionResult inspectionResult)
        {
            if (!_hostInitiatedTest && IsSelected)
            {
                // The scratch view is built before InspectionCompleted so the result already
                // carries it when completion events fire.
                if (_reportingSettings.EnableScratchView)
                {
                    this.BuildScratchView(inspectionResult);
                }
                ((IInspectionCallbacks)this).InspectionCompleted(inspectionResult);
            }
        }

        protected virtual void curSCFMic_StillImageReceived(object sender, MicroscopeFrameData frame)
        {
        }

        /// <summary>
        /// Collects the test options from the selector and settings, then runs
        /// FCProCore.App.TestFiber with this workflow as the callback target.
        /// </summary>
        protected virtual void TestFiberImpl()
        {
            EVTARA.FIT.FiberChek.Microscopes.IMicroscope mic = _mpcSelector.SelectedMicroscope;
            InspectionProfile prof = _mpcSelector.SelectedProfile;
            IInspectionCallbacks cb = this;
            bool scratchView = _reportingSettings.EnableScratchView;
            // The direct cast requires the selected microscope to be an SCFMicroscope; any other
            // type throws InvalidCastException, and a null microscope throws
            // NullReferenceException.
            bool findDefects = ((SCFMicroscope)mic).InspectOutsideZones;

            // Multi-fiber connectors and VFL devices turn the scratch view off whatever the
            // reporting setting says.
            if (_mpcSelector.SelectedConnector != null && _mpcSelector.SelectedConnector.FiberType == FiberType.MultiFiber)
            {
                scratchView = false; // MT ribbon
            }
            if (mic.DeviceType == EVTARA.FIT.SmartClassFiber.SCFDeviceType.VFL)
            {
                scratchView = false;
            }
            findDefects = ((SCFMicroscope)mic).InspectOutsideZones;

            bool doCentration = _microscopeSettings.Centration.EnableTest;
            double centrationHLimit = _microscopeSettings.Centration.HorizontalLimit, centrationVLimit = _microscopeSettings.Centration.VerticalLimit;

            // The radial centration limit is passed only when an SCF microscope is subscribed;
            // otherwise it stays null.
            int? radialCentrationLimitUM = null;
            if (_curSCFMic != null)
                radialCentrationLimitUM = _curSCFMic.MinCentrationUM;

            try
            {
                // Set before the test starts, so a TestFinshed event raised during the call does
                // not complete the inspection a second time.
                _hostInitiatedTest = true;

                bool doTestFiberAsDeviceOp = false;
                // With the flag false, an SCFMicroscope's test is run through
                // PseudoWaitHandle.RunAndWait; otherwise TestFiber is called directly.
                if (mic is SCFMicroscope && !doTestFiberAsDeviceOp)
                    PseudoWaitHandle.RunAndWait(() => FCProCore.App.TestFiber(mic, prof, cb, scratchView, findDefects, doCentration, centrationHLimit, centrationVLimit, radialCentrationLimitUM));
                else
                    FCProCore.App.TestFiber(mic, prof, cb, scratchView, findDefects, doCentration, centrationHLimit, centrationVLimit, radialCentrationLimitUM);
            }
            finally
            {
                // The finally block clears the flag and the busy item even when the test throws.
                _hostInitiatedTest = false;
                _noteSvc.TryDismissItem(ref _inspRunningBusyItem);
            }
        }

        /// <summary>
        /// Start callback: dismisses any error notification, posts the busy item, raises
        /// InspectionStarted and records the start time for the total duration.
        /// </summary>
        void IInspectionCallbacks.InspectionStarted()
        {
            if (_testRunning)
                return;

            _testRunning = true;
            Logger.Debug("Running Inspection...");

            _noteSvc.TryDismissItem(ref _curErrorItem);
            _inspRunningBusyItem = _noteSvc.PostBusyItem("Running Inspection...".Localize());

            CATEventArgs args = new CATEventArgs(this);
            _inspectionStartedEvent.RaiseEvent(args);

            _testFiberStartTime = DateTime.Now;
        }

        /// <summary>
        /// Capture callback: updates the busy message if one is shown, raises the capture-complete
        /// event and marks the start of analysis timing.
        /// </summary>
        void IInspectionCallbacks.InspectionCaptureCompleted()
        {
            Logger.Debug("Image Capture Finished. Running Analysis...");
            if (_inspRunningBusyItem != null)
                _inspRunningBusyItem.Message = "Image Capture Finished. Running Analysis...".Localize();

            CATEventArgs args = new CATEventArgs(this);
            _inspectionImageCaptureCompleteEvent.RaiseEvent(args);

            _analysisStartTime = DateTime.Now;
        }

        /// <summary>
        /// Completion callback: computes the durations, lets preview handlers veto further
        /// processing, records telemetry, and then routes the result by inspection code.
        /// </summary>
        void IInspectionCallbacks.InspectionCompleted(CombinedInspectionResult result)
        {
            _testRunning = false;

            Logger.Debug("Inspection Completed");

            // For example, a start at 10:00:00.000 and a completion at 10:00:02.500 give 2500;
            // when there is no recorded start the value stays -1.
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
                CATEventArgs<CombinedInspectionResult> ar = new CATEventArgs<CombinedInspectionResult>(this, result);
                // A preview handler that sets Handled stops tracking, the success or failure hooks
                // and the completed event; the finally block still dismisses the busy item.
                _inspectionPreviewCompletedEvent.RaiseEvent(ar);

                if (ar.Handled)
                    return;

                TrackTestFiber(result, _testFiberTotalDurMS, _analysisDurMS);

                _lastInspectionCode = result.InspectionCode;

                // Codes not listed here only update _lastInspectionCode and telemetry: neither
                // hook runs and no completed event is raised.
                switch (result.InspectionCode)
                {
                    case ErrorCode.Inspection_Completed:
                        {
                            OnInspectionSuccess(result);
                            ar = new CATEventArgs<CombinedInspectionResult>(this, result);
                            _inspectionCompletedEvent.RaiseEvent(ar);
                        }
                        break;
                    // Each of these codes, cancellation included, goes through OnInspectionFailure
                    // before the completed event is raised.
                    case ErrorCode.Inspection_EmptyReference:
                    case ErrorCode.Inspection_GroupZoneIncorrect:
                    case ErrorCode.Inspection_InvalidConnector:
                    case ErrorCode.Inspection_Invalid_Measurement_Mode:
                    case ErrorCode.Inspection_MismatchZones:
                    case ErrorCode.Inspection_PinNotDetected:
                    case ErrorCode.Inspection_ProfileDetectionFailed:
                    case ErrorCode.Inspection_TooBrightOrTooDim:
                    case ErrorCode.Parameter_BlurImageLQ:
                    case ErrorCode.Parameter_ConnectorNotRight:
                    case ErrorCode.Parameter_FocusPointBroken:
                    case ErrorCode.Parameter_LensNotCleanOrDefected:
                    case ErrorCode.Parameter_TipSurfaceDirty:
                    case ErrorCode.Parameter_TweezerInImage:
                    case ErrorCode.Operation_ClientCanceled:
                        {
                            OnInspectionFailure(result);
                            ar = new CATEventArgs<CombinedInspectionResult>(this, result);
                            _inspectionCompletedEvent.RaiseEvent(ar);
                        }
                        break;
                }
            }
            finally
            {
                _noteSvc.TryDismissItem(ref _inspRunningBusyItem);
            }
        }

        /// <summary>
        /// Sends one "Test Fiber" event with labels describing the device, profile, result and
        /// timings; it does nothing when activity tracking is disabled, and any exception is logged
        /// so that completion still goes ahead.
        /// </summary>
        protected virtual void TrackTestFiber(CombinedInspectionResult cir, int testFiberTime, int analysisTime)
        {
            if (!ActivityMonitor.Instance.IsEnabled)
                return;

            try
            {
                Dictionary<string, string> kvpLabel = new Dictionary<string, string>();
                // The "Inspection_" prefix is removed, so Inspection_Completed is sent as
                // "Completed".
                kvpLabel.Add("code", cir.InspectionCode.ToString().Replace("Inspection_", ""));

                EVTARA.FIT.FiberChek.Microscopes.IMicroscope mic = _mpcSelector.SelectedMicroscope;
                if (mic != null)
                {
                    kvpLabel.Add("mic", mic.FullName);
                    // The autofocus flag is added only for microscope types other than NONE and
                    // VIDEO.
                    if (mic.MicroscopeType != MicroscopeType.NONE && mic.MicroscopeType != MicroscopeType.VIDEO)
                        kvpLabel.Add("af", mic.SupportsAutoFocus ? "1" : "0");
                    if (mic is SCFMicroscope)
                    {
                        kvpLabel.Add("lbl", ((SCFMicroscope)mic).Label);
                        SCFDeviceType dtype = ((SCFMicroscope)mic).DeviceType;
                        kvpLabel.Add("dvt", dtype.ToString());
                        if (mic.CurrentFirmware != null)
                            kvpLabel.Add("fw", mic.CurrentFirmware.ToString());
                        // Host initiation is recorded only for the OPM device types.
                        if (dtype == SCFDeviceType.OPMKIT || dtype == SCFDeviceType.OPM || dtype == SCFDeviceType.OPMPRO)
                        {
                            kvpLabel.Add("hostInit", _hostInitiatedTest.ToString());
                        }
                        kvpLabel.Add("cxnType", SCFUtils.FormatConnectionType(mic.ConnectionType));
                    }
                }

                // The profile comes from the low-magnification result, with the high-magnification
                // one as fallback.
                InspectionProfile prof = null;
                if (cir.LowMagResult != null)
                    prof = cir.LowMagResult.Profile;
                if (prof == null && cir.HighMagResult != null)
                    prof = cir.HighMagResult.Profile;
                if (prof != null)
                    kvpLabel.Add("prof", prof.Name);

                if (cir.AuxInfoPersistent.HasProperty("OpticalSetting"))
                {
                    kvpLabel.Add("cal", cir.AuxInfoPersistent.GetString("OpticalSetting"));
                }

                if (prof != null)
                    kvpLabel.Add("ft", prof.FiberType.ToString());

                if (_mpcSelector.SelectedConnector != null)
                    kvpLabel.Add("conn", _mpcSelector.SelectedConnector.Name);

                if (cir.CombinedEvaluation != null)
                {
                    kvpLabel.Add("pass", cir.CombinedEvaluation.PassesAll ? "1" : "0");
                    // Per-zone results are listed only on failure; three zones where the second
                    // fails give "1,0,1".
                    if (!cir.CombinedEvaluation.PassesAll && cir.CombinedEvaluation.Zones != null)
                        kvpLabel.Add("zones", string.Join(",", cir.CombinedEvaluation.Zones.Select(z => z.PassesAll ? "1" : "0")));
                }

                if (cir.LowMagResult != null && cir.LowMagResult.Image != null && cir.LowMagResult.Image.Metadata != null)
                {
                    // Focus quality is scaled by 100 and rounded, then joined with the integer
                    // focus region, so 0.873 and region 2 give "87,2".
                    int focus = (int)Math.Round(cir.LowMagResult.Image.Metadata.FocusQuality * 100.0);
                    kvpLabel.Add("lofo", string.Format("{0},{1}", focus, (int)(cir.LowMagResult.Image.Metadata.FocusRegion)));
                }
                if (cir.HighMagResult != null && cir.HighMagResult.Image != null && cir.HighMagResult.Image.Metadata != null)
                {
                    int focus = (int)Math.Round(cir.HighMagResult.Image.Metadata.FocusQuality * 100.0);
                    kvpLabel.Add("hifo", string.Format("{0},{1}", focus, (int)(cir.HighMagResult.Image.Metadata.FocusRegion)));
                }

                if (_microscopeSettings.TestOnMFMode != TestOnMFMode.Off)
                {
                    kvpLabel.Add("tomfMod", _microscopeSettings.TestOnMFMode.ToString());
                    kvpLabel.Add("tomfDel", _microscopeSettings.TestOnMFDelay.ToInvariantString());
                }

                kvpLabel.Add("layout", _reportingSettings.Layout.ToString());
                // Durations of -1 or 0 are left out of the labels.
                if (testFiberTime > 0)
                    kvpLabel.Add("totalDur", testFiberTime.ToInvariantString());
                if (analysisTime > 0)
                    kvpLabel.Add("anlysDur", analysisTime.ToInvariantString());

                // A random 64-bit id is formatted as 16 uppercase hex digits and also stored in
                // the result's persistent info, so a saved result can be matched to its tracked
                // event.
                ulong uid = MiscUtils.ToULong(Guid.NewGuid());
                kvpLabel.Add("uid", uid.ToString("X16"));
                cir.AuxInfoPersistent.Set("uid", uid.ToString("X16"));

                ActivityMonitor.Instance.TrackEvent("Inspection", "Test Fiber", kvpLabel);
            }
            catch (Exception x)
            {
                Logger.Warn("ActivityMonitor exception", x);
            }
        }

        /// <summary>
        /// Sends separate timing events for the total and analysis durations, labelled with
        /// microscope, profile, fiber type, OS and hardware; labels default to "unknown" when the
        /// result lacks those parts.
        /// </summary>
        private static void TrackTiming(CombinedInspectionResult result, int testFiberTime, int analysisTime)
        {
            Dictionary<string, string> kvpLabel = new Dictionary<string, string>();

            if (result != null)
            {
                string mic = "unknown";
                string prof = "unknown";
                string fiberType = "unknown";

                if (result.LowMagResult != null && result.LowMagResult.Image != null)
                {
                    mic = result.LowMagResult.Image.Metadata.MicroscopeFullName;
                }
                else if (result.HighMagResult != null && result.HighMagResult.Image != null)
                {
                    mic = result.HighMagResult.Image.Metadata.MicroscopeFullName;
                }

                if (result.LowMagResult != null && result.LowMagResult.Profile != null)
                {
                    prof = result.LowMagResult.Profile.Name;
                }
                else if (result.HighMagResult != null && result.HighMagResult.Profile != null)
                {
                    prof = result.HighMagResult.Profile.Name;
                }

                if (result.LowMagResult != null && result.LowMagResult.Profile != null)
                {
                    fiberType = FiberTypeUtils.GetName(result.LowMagResult.Profile.FiberType);
                }
                else if (result.HighMagResult != null && result.HighMagResult.Profile != null)
                {
                    fiberType = FiberTypeUtils.GetName(result.HighMagResult.Profile.FiberType);
                }

                kvpLabel.Add("mic", mic);
                kvpLabel.Add("prof", prof);
                kvpLabel.Add("ft", fiberType);
                kvpLabel.Add("os", ComputerInfo.OS);
                kvpLabel.Add("hw", string.Format("{0} {1} GB RAM", ComputerInfo.Processor, ComputerInfo.TotalRAMGB.ToString("f1")));

                // The two 64-bit halves of a random GUID are XORed into one id, formatted with at
                // least eight hex digits.
                byte[] tmp = Guid.NewGuid().ToByteArray();
                ulong tmp0 = BitConverter.ToUInt64(tmp, 0);
                ulong tmp1 = BitConverter.ToUInt64(tmp, 8);
                kvpLabel.Add("id", (tmp0 ^ tmp1).ToString("X8"));
            }
            // A duration of -1 means it was not measured, so no timing is sent for it.
            if (testFiberTime != -1)
            {
                ActivityMonitor.Instance.TrackTiming("Inspection/Test Fiber", ActivityMonitor.GetKVPLabelString(kvpLabel), testFiberTime);
            }
            if (analysisTime != -1)
            {
                ActivityMonitor.Instance.TrackTiming("Inspection/Test Fiber/Analysis", ActivityMonitor.GetKVPLabelString(kvpLabel), analysisTime);
            }
        }

        protected virtual void OnInspectionSuccess(CombinedInspectionResult result)
        { }

        /// <summary>
        /// Failure handling returns to live view, stores the result, then either logs a cancel or
        /// shows a message suited to the code.
        /// </summary>
        protected virtual void OnInspectionFailure(CombinedInspectionResult result)
        {
            GoLiveImpl();

            _currentInspectionResult = result;

            // Setting CurrentResult runs OnCurrentResultChanged; the next line then sets the
            // document model property to null.
            CurrentResult = new FiberInspection(result);
            _endfaceDocumentProp.Value = null;

            // A user cancel is only logged and shows no notification.
            if (result.InspectionCode == ErrorCode.Operation_ClientCanceled)
                Logger.Debug("User canceled inspection");
            else
            {
                Logger.Error("Inspection error = " + _currentInspectionResult.InspectionCode.ToString());

                // Zone mismatch posts a localized notification naming the microscope, and only
                // when one is selected.
                if (result.InspectionCode == ErrorCode.Inspection_MismatchZones)
                {
                    EVTARA.FIT.FiberChek.Microscopes.IMicroscope mic = _mpcSelector.SelectedMicroscope;
                    if (mic != null)
                    {
                        LocalizedString msg = new LocalizedString("NotifyNoPassFail", mic.DisplayName, "Main Window/Setup".Localize(), "Licensing".Localize());
                        PostErrorNotification(msg);
                    }
                }
                else if (result.InspectionCode == ErrorCode.Inspection_InvalidConnector)
                {
                    string msg = result.InspectionCode.Localize(FCProAppInfo.AppName);

                    // The invalid-connector message box is queued onto the UI thread without
                    // waiting for it.
                    _threadMarshaller.InvokeAsync(() =>
                    {
                        _msgBoxService.Show(msg, MessageBoxResponse.Ok, MessageBoxType.Warning);
                    });
                }
                else
                    PostErrorNotification(new LocalizedString(result.InspectionCode.FullName()));
            }
        }

        /// <summary>
        /// Returns the full path for saving a report, or null when the user cancels or the format
        /// is refused. The consolidated-report path of the BT edition comes first; when it leaves
        /// filePath empty, a generic save dialog runs; a relative result is finally rooted under
        /// the reporting folder.
        /// </summary>
        protected string GetSaveReportPath(string filePath, string comments)
        {
            string devSerNo = "";

            // Only SCF microscopes supply a device ID; otherwise devSerNo stays empty and no
            // folder is suggested.
            if (this.MPCSelector.SelectedMicroscope is EVTARA.FIT.FiberChek.Microscopes.SCFMicroscope)
                devSerNo = ((EVTARA.FIT.FiberChek.Microscopes.SCFMicroscope)this.MPCSelector.SelectedMicroscope).UniqueID;

            string saveDir = GetSaveDirectory(devSerNo);

            if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.Consolidate)
            {
                if (_reportingSettings.EnableEldeLorXml)
                {
                    // Connector tests cannot be exported in this XML format, so the user is warned
                    // and null is returned.
                    if ( this.CurrentResult is EVTARA.FIT.FiberChek.Measurement.IConnectorTest )
                    {
                        this._msgBoxService.Show("AlmeTra Xml format is not supported with Sidewinder ribbon connector tests.", MessageBoxResponse.Ok, MessageBoxType.Warning);
                        return ( null );
                    }

                    // The serial number comes from the last failed inspection result stored in
                    // _currentInspectionResult.
                    string serNo = _currentInspectionResult.AuxInfoPersistent.Get("MicroscopeSerialNo") as string;

                    // Whole seconds since the Unix epoch (UTC) make the work order file name
                    // unique per second, for example ZALRONEX-F-<serial>-1700000000.xml.
                    Int64 epochTime = (Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

                    // The work order name is the fixed prefix, the serial number and the epoch
                    // seconds.
                    string workorderid = "ZALRONEX-F-" + serNo + "-" + epochTime.ToString() + ".xml";

                    UserInfo ui = _userInfoStore.GetUserInfo();

                    // The dialog may change the comments and user info through ref and the object;
                    // the user info is written back only when the dialog is confirmed.
                    if (_container.Resolve<IBTDialogService>().SaveAlmeTraReport(workorderid, ref comments, ui))
                    {
                        filePath = Path.Combine(SyncAgentPaths.AlmeTraXmlDir, workorderid);
                        this._userInfoStore.PutUserInfo(ui);
                    }
                    else
                        return ( null );
                }
                else
                {
                    FileDialogParams fdp = new FileDialogParams();
                    fdp.Filter = "Html Files (*.html)|*.html|PDF Files (*.pdf)|*.pdf";
                    
                    // Filter indices are 1-based: 1 selects HTML and 2 selects PDF.
                    fdp.FilterIndex = (_reportingSettings.Format == ReportFormat.HTML) ? 1 : 2;

                    // The device folder and initial name are preset only for a non-empty relative
                    // caller path; a rooted path is not offered.
                    if (!MiscUtils.IsNullOrEmpty(filePath) && !Path.IsPathRooted(filePath))
                    {
                        if (saveDir != null)
                            fdp.InitialDirectory = saveDir;
                        fdp.InitialFileName = filePath;
                    }

                    UserInfo ui = _userInfoStore.GetUserInfo();
                    // A null return means the dialog was canceled; otherwise the device is
                    // recorded as saved so its folder is not suggested again.
                    filePath = _container.Resolve<IBTDialogService>().SaveFile(fdp, ref comments, ui);

                    if (filePath == null)
                        return ( null );

                    _userInfoStore.PutUserInfo(ui);
                    OnDeviceSaved(devSerNo);
                }
            }
            // Reached outside the consolidated BT path, or when that path returned an empty path
            // instead of null.
            if (MiscUtils.IsNullOrEmpty(filePath))
            {
                IFileDialogService _fileDvc = this._container.Resolve<IFileDialogService>();
                FileDialogParams fdp = new FileDialogParams();
                fdp.Filter = "Html Files (*.html)|*.html|PDF Files (*.pdf)|*.pdf";
                // Internal machines get a third filter for raw combined results.
                if (FCProAppInfo.IsInternalMachine)
                {
                    fdp.Filter += "|CombinedInspectionResult Files (*.fcir)|*.fcir";
                }
                    
                fdp.FilterIndex = (_reportingSettings.Format == ReportFormat.HTML) ? 1 : 2;

                // The suggested device folder is created if missing before it is offered as the
                // initial directory.
                if (saveDir != null)
                {
                    if (!Directory.Exists(saveDir))
                        Directory.CreateDirectory(saveDir);
                    fdp.InitialDirectory = saveDir;
                }

                fdp.InitialFileName = GetSuggestedReportFileName();

                filePath = _fileDvc.GetSaveFilePath(fdp);

                // An empty path from the dialog is treated as a cancel.
                if (MiscUtils.IsNullOrEmpty(filePath))
                    return ( null ); // cmd cancel only case
                OnDeviceSaved(devSerNo);
            }

            // A relative name is placed under the reporting folder and device subfolder; for
            // example, device A12 and "rpt.pdf" give Folder\A12\rpt.pdf, with surrounding spaces
            // trimmed from the name.
            if (!Path.IsPathRooted(filePath))
                filePath = Path.Combine(_reportingSettings.Folder, devSerNo, filePath.Trim());

            return ( filePath );
        }

        /// <summary>
        /// Derived classes may supply a default file name for the save dialog; the base gives none.
        /// </summary>
        protected virtual string GetSuggestedReportFileName()
        {
            return ( null );
        }

        /// <summary>
        /// When PDF protection is set, or the edition flags require it, returns a password that
        /// stays the same on a given machine, computed once and cached; otherwise it clears the
        /// cache and returns null.
        /// </summary>
        protected string GetPDFPassword()
        {
            if (_reportingSettings.PasswordProtectPDF ||
                FCProEnvironment.IsATTEdition || FCProEnvironment.IsBTEdition)
            {
                if (_pdfPassword == null)
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        // The machine name is hashed as UTF-16 with MD5, and the 16-byte hash is
                        // shown as an uppercase hyphenated GUID string.
                        byte[] hash = md5.ComputeHash(Encoding.Unicode.GetBytes(Environment.MachineName));
                        _pdfPassword = new Guid(hash).ToString("D").ToUpper();
                    }
                }
            }
            else
            {
                _pdfPassword = null;
            }

            return (_pdfPassword);
        }

        /// <summary>
        /// Suggests the device subfolder only until that device has had a save; a blank ID also
        /// gives null. For example, "A12" gives Folder\A12 the first time and null after
        /// OnDeviceSaved("A12").
        /// </summary>
        protected string GetSaveDirectory(string deviceUniqueID)
        {
            if (string.IsNullOrWhiteSpace(deviceUniqueID))
                return ( null );

            if ( ! _savedDeviceIDs.Contains(deviceUniqueID) )
                return ( Path.Combine(_reportingSettings.Folder, deviceUniqueID) );

            return ( null );
        }

        /// <summary>
        /// Creates the high-magnification scratch image only when a microscope is selected, the
        /// result has a high-magnification profile and no scratch view exists yet.
        /// </summary>
        protected void BuildScratchView(CombinedInspectionResult result)
        {
            if ( this.MPCSelector.SelectedMicroscope != null &&
                 result.HighMagResult != null && result.HighMagResult.Profile != null && result.HighMagScratchView == null )
            {
                // Invoke runs the creation on the UI thread and blocks the caller until it is
                // done, so the view is set before completion continues.
                _threadMarshaller.Invoke(new Action(() =>
                {
                    result.HighMagScratchView = FCProImage.CreateScratchViewImage(result.HighMagResult.Image, result.HighMagResult.Profile.ScratchSensitivity,
                                                    this.MPCSelector.SelectedMicroscope.MicroscopeType);
                }));
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void RaiseReportProgressUpdated(ConsolidatedReportEventArgs args)
        {
            if (ReportProgressUpdated != null)
                ReportProgressUpdated(this, args);
        }

        /// <summary>
        /// Adds to the process-wide set shared by all workflows; duplicate IDs are ignored by the
        /// HashSet.
        /// </summary>
        protected void OnDeviceSaved(string deviceUniqueID)
        {
            _savedDeviceIDs.Add(deviceUniqueID);
        }

        /// <summary>
        /// Only one error notification is tracked, so the previous one is dismissed before the new
        /// one is posted.
        /// </summary>
        protected void PostErrorNotification(LocalizedString message)
        {
            DismissErrorNotification();
            _curErrorItem = _noteSvc.PostErrorNotification(message);
        }

        /// <summary>
        /// Safe to call repeatedly; the field is nulled after dismissal.
        /// </summary>
        protected void DismissErrorNotification()
        {
            if (_curErrorItem != null)
            {
                _curErrorItem.Dismiss();
                _curErrorItem = null;
            }
        }

        /// <summary>
        /// Resolves the OPM module on first access and caches it, reporting false if resolution
        /// gave null.
        /// </summary>
        protected bool OPMWorkflowIsActive
        {
            get 
            {
                if (_opmWorkflow == null)
                    _opmWorkflow = _container.Resolve<OPMModule>();
                if ( _opmWorkflow == null )
                    return ( false );
                return (_opmWorkflow.IsActive);
            }
        }
    }
}
