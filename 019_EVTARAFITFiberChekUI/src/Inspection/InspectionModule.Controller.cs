/*
 * Abstract base controller that ties one inspection workflow to views placed in Prism regions. The
 * constructor finds the regions, hooks workflow-selection changes and the window's go-live,
 * inspection-completed and report-archived events, and resolves the flash timer. Views and the
 * workflow are resolved from the Unity container on first use and cached. Subclasses supply the
 * workflow, the test controls and the view refresh logic. Event handlers act only when the event
 * concerns this controller's workflow and that workflow is selected. For SCF3 microscopes,
 * microscope properties are also bound two-way to the document model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Applications.Events;
using System.Windows;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.DotNetCommons;
using System.Diagnostics;
using System.Windows.Interactivity;
using EVTARA.FIT.FiberChek.UI.FiberView;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Services;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    public abstract class WorkflowViewController
    {
        protected IUnityContainer _container;

        protected IRegionManager _windowRegionMgr;
        protected IRegion _testControlsRegion;
        protected IRegion _imageControlsRegion;
        protected IRegion _testResultsSummaryRegion;
        protected IRegion _focusMeterRegion;

        protected IFlashTimer _flashTimer;
        /// <summary>
        /// OnInspectionCompleted sets this when the workflow is selected but not yet inspected,
        /// recording that the flash should start later.
        /// </summary>
        protected bool _pendingStartFlashTimer;
        protected IThreadMarshaller _threadMarshaller;
        /// <summary>
        /// Holds the PropertyBinder objects created by TryBindMicToDocModel so they stay
        /// referenced.
        /// </summary>
        protected IList<IDisposable> _docModelBindings;

        protected IReporting _reportingSettings;

        protected IInspectionWorkflowManager _workflowMgr;
        protected IInspectionWorkflow _workflow;
        /// <summary>
        /// Remembers the last SelectedWorkflow so OnWorkflowChanged receives both the old and the
        /// new value; it starts as null.
        /// </summary>
        private IInspectionWorkflow _prevWorkflow;
        protected ITestOnMFBehavior _testOnMF;
        protected IMicroscopeView _microscopeView;
        protected object _liveImageControls;
        protected FocusMetricsView _focusMetricsView;
        protected IFiberView _fiberView;
        protected InspectionModuleView _inspectionModuleView;
        protected IEndfaceDocumentModel _endfaceDocumentModel;
        protected ResultsSummary2 _testResultsSummary;
        protected InspectedImageControls2 _testedImageControls2;
        protected ShellWindow _shellWindow;
        protected static ILogger Logger = LoggingService.GetLogger(typeof(WorkflowViewController));

        /// <summary>
        /// Subclasses supply the workflow and test controls and react to selection changes, view
        /// refreshes and go-live requests.
        /// </summary>
        protected abstract IInspectionWorkflow ResolveWorkflow();
        protected abstract void OnWorkflowChanged(IInspectionWorkflow oldWorkflow, IInspectionWorkflow newWorkflow);
        protected abstract void UpdateViews();
        protected abstract void OnGoLive();
        protected abstract object TestControls { get; }

        public WorkflowViewController(IUnityContainer container, IRegionManager regionManager, IInspectionWorkflowManager workflowMgr, IReporting reportingSettings)
        {
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            ReferenceCounter.AddReference(this);

            ///Register with unity so children may locate this parent
            container.RegisterInstance(this, new ContainerControlledLifetimeManager());
            _container = container;
            _windowRegionMgr = regionManager;
            _workflowMgr = workflowMgr;
            _reportingSettings = reportingSettings;

            // A region may not exist yet; the callback stores it once it appears and calls
            // UpdateViews so the views get placed then.
            _testControlsRegion = _windowRegionMgr.FindRegion("TestControls", (r) => { _testControlsRegion = r; UpdateViews(); });
            _imageControlsRegion = _windowRegionMgr.FindRegion("ImageControls", (r) => { _imageControlsRegion = r; UpdateViews(); });
            _focusMeterRegion = _windowRegionMgr.FindRegion("FocusMeter", (r) => { _focusMeterRegion = r; UpdateViews(); });

            // The workflow manager must implement INotifyPropertyChanged or the cast fails. Only
            // "SelectedWorkflow" changes are forwarded, and the old value passed is null on the
            // first change.
            MiscUtils.Cast<INotifyPropertyChanged>(_workflowMgr).PropertyChanged += (o, e) => { if (e.PropertyName == "SelectedWorkflow") {
                OnWorkflowChanged(_prevWorkflow, _workflowMgr.SelectedWorkflow); _prevWorkflow = _workflowMgr.SelectedWorkflow; } };
            _docModelBindings = new List<IDisposable>();

            IEventScope eventScope = _container.Resolve<IEventScope>();
            // The go-live, inspection-completed and report-archived events are window-wide, so
            // their handlers must filter to this controller's workflow.
            eventScope.GetEvent(EventIDs.Window.GoLive).AddHandler(() => OnGoLive());
            eventScope.GetEvent<CombinedInspectionResult>(EventIDs.Window.InspectionCompleted).AddHandler(OnInspectionCompleted);
            eventScope.GetEvent<string>(EventIDs.Window.ReportArchived).AddHandler(OnReportArchived);

            _flashTimer = _container.Resolve<IFlashTimer>();
        }

        protected IInspectionWorkflow Workflow
        {
            get
            {
                // The workflow is resolved once and its handlers are hooked once. ResolveWorkflow
                // must not return null, or the event hookup throws a NullReferenceException.
                if (object.ReferenceEquals(_workflow, null))
                {
                    _workflow = ResolveWorkflow();
                    _workflow.PropertyChanged += (o, e) => OnWorkflowPropertyChanged(e.PropertyName);
                    _workflow.ReportProgressUpdated += (o, e) => OnWorkflowReportProgressUpdated(e);

                    // Looks for the ITestOnMFBehavior instance whose Workflow is this one. If none
                    // exists, _testOnMF stays null and the ready highlighting never happens.
                    _testOnMF = _container.Instances<ITestOnMFBehavior>().FirstOrDefault((b) => { return b.Workflow == _workflow; });
                    if (_testOnMF != null) _testOnMF.PropertyChanged += testOnMF_PropertyChanged;
                }

                return _workflow;
            }
        }

        protected virtual void OnWorkflowReportProgressUpdated(ConsolidatedReportEventArgs e)
        {
        }

        protected virtual void OnWorkflowPropertyChanged(string propertyName)
        {
        }

        protected virtual void OnInspectionCompleted(CATEventArgs<CombinedInspectionResult> e)
        {
            // Completions raised by other workflows, or arriving while this workflow is not
            // selected, are ignored.
            if (ReferenceEquals(e.Source, Workflow) && Workflow.IsSelected)
            {
                if (Workflow.IsInspected)
                {
                    // The timer is started directly when no marshalling is needed, otherwise
                    // through an asynchronous invoke with the same arguments.
                    if (!_threadMarshaller.IsInvokeRequired())
                    {
                        _flashTimer.Start(400, 6, true, 1200);
                    }
                    else
                    {
                        _threadMarshaller.InvokeAsync(new Action(() => _flashTimer.Start(400, 6, true, 1200)));
                    }
                }
                else //trigger after success of live image
                {
                    // Only the flag is set here; no flash starts on this path.
                    _pendingStartFlashTimer = true;
                }
            }
        }

        protected virtual void ShowLiveImage()
        {
            // When called off the marshaller's thread, the method re-queues itself there, and that
            // second call takes the else branch.
            if (_threadMarshaller.IsInvokeRequired())
                _threadMarshaller.InvokeAsync(new Action(() => ShowLiveImage()));
            else
            {
                FiberView.ShowLiveMicroscopeView();
                // The frame is reset to gray for the live image, but only when the module view has
                // been resolved.
                if (InspectionModuleView != null)
                    this.InspectionModuleView.SetFrameColor(FrameColor.Gray);
            }
        }

        /// <summary>
        /// To be Invoked only
        /// </summary>
        protected bool ShowTestResultsSummary
        {
            // Setter only. True with a document model fills the summary and activates it; false or
            // a missing model clears the model and command and deactivates it. This has no effect
            // until ShowTestControls has found the TestResultsSummary region.
            set
            {
                if (_testResultsSummaryRegion != null)
                {
                    if (value && Workflow.EndfaceDocumentModel != null)
                    {

                        TestResultsSummaryView.Model = Workflow.EndfaceDocumentModel;
                        TestResultsSummaryView.ViewDetailsCommand = Workflow.ViewReportDetails;
                        _testResultsSummaryRegion.Activate(TestResultsSummaryView, true);
                    }
                    else
                    {
                        TestResultsSummaryView.Model = null;
                        TestResultsSummaryView.ViewDetailsCommand = null;
                        _testResultsSummaryRegion.TryDeactivate(TestResultsSummaryView);
                    }
                }
            }
        }

        protected virtual void ShowLiveImageControls()
        {
            if (_imageControlsRegion != null)
            {
                _imageControlsRegion.Activate(LiveImageControls, true);
            }
        }

        protected virtual void ShowFocusMetricsView()
        {
            if (_focusMeterRegion != null)
            {
                _focusMeterRegion.Activate(FocusMetricsView, true);
            }
        }

        protected void UpdateFrameColor()
        {
            // Both the module view and a document model are required. A null Source or a null
            // PassFailResult gives Gray, true gives Green and false gives Red.
            if (InspectionModuleView != null && _endfaceDocumentModel != null)
            {
                bool? passed = null;
                if (_endfaceDocumentModel.Source != null) passed = _endfaceDocumentModel.Source.PassFailResult;

                FrameColor color = FrameColor.Gray;
                if (passed != null) color = passed.Value ? FrameColor.Green : FrameColor.Red;

                this.InspectionModuleView.SetFrameColor(color);
            }
        }

        protected void ShowTestControls()
        {
            if (_testControlsRegion != null)
            {
                // Test controls are added to the region only once. The TestResultsSummary region
                // is looked up through the scoped manager that Add returns, so it exists only
                // after this first add.
                if (!_testControlsRegion.Views.Contains(TestControls))
                {
                    IRegionManager scoped = _testControlsRegion.Add(TestControls, null, true);

                    _testResultsSummaryRegion = scoped.FindRegion("TestResultsSummary", (r) => _testResultsSummaryRegion = r);
                }

                _testControlsRegion.Activate(TestControls);
            }
        }

        protected void ShowTestedImageControls()
        {
            if (_imageControlsRegion != null)
            {
                _imageControlsRegion.Activate(TestedImageControls2, true);
            }
        }

        protected void TryBindMicToDocModel()
        {
            // Only an SCFMicroscope of device type SCF3 with a document model gets bindings; any
            // other microscope leaves the model unbound.
            SCFMicroscope mic = Workflow.MPCSelector.SelectedMicroscope as SCFMicroscope;
            if (mic != null)
            {
                if (mic.DeviceType == SCFDeviceType.SCF3 && EndfaceDocumentModel != null)
                {
                    PropertyBinder magBinder = new PropertyBinder(mic, "Magnification", EndfaceDocumentModel, "Magnification", PropertyBinderMode.TwoWay);
                    // The converters map OverlayMode to bool, where anything but None is true.
                    // They map bool back so that true gives ReportNoImage and false gives None;
                    // any other type converts to null.
                    PropertyBinder boolBinder = new PropertyBinder(mic, "TestedImageOverlays", EndfaceDocumentModel, "ShowOverlays", PropertyBinderMode.TwoWay,
                        (mode) => mode is OverlayMode ? (OverlayMode)mode != OverlayMode.None : (object)null,
                        (b) => b is bool ? (bool)b ? OverlayMode.ReportNoImage : OverlayMode.None : (object)null);

                    _docModelBindings.Add(magBinder);
                    _docModelBindings.Add(boolBinder);
                }
            }
        }


        protected virtual void OnReportArchived(CATEventArgs<string> args)
        {
            // Unwraps the event argument and passes the file path to the overload below.
            OnReportArchived(args.Arg);
        }

        protected void OnReportArchived(string filePath)
        {
            // Only the selected workflow displays the archived report.
            if (!Workflow.IsSelected)
                return;

            // When both the BT edition flag and EnableEldeLorXml are set, the report is not
            // displayed at all.
            if(FCProEnvironment.IsBTEdition && _reportingSettings.EnableEldeLorXml)
                return;

            Exception resultingException = null;
            // The DisplayAfterArchive setting picks the viewer, and other values show nothing. A
            // failure in any branch is caught and logged below, not rethrown.
            switch (_reportingSettings.DisplayAfterArchive)
            {
                case ReportDisplay.FCPro:
                    try { _container.Resolve<IReportViewer>().Show(filePath); }
                    catch (Exception exp) { resultingException = exp; }
                    break;
                case ReportDisplay.IE:
                    // The path is wrapped in quotes so a path containing spaces reaches the
                    // browser as one argument.
                    try { Process.Start("iexplore.exe", "\"" + filePath + "\""); }
                    catch (Exception exp) { resultingException = exp; }
                    break;
                case ReportDisplay.DefaultBrowser:
                    // Starting the file path itself lets the shell open it with the program
                    // associated with its type.
                    try { Process.Start("\"" + filePath + "\""); }
                    catch (Exception exp) { resultingException = exp; }
                    break;
            }
            if (resultingException != null)
                Logger.Error("Error trying to show report viewer for path \"{0}\" \n{1}", filePath, resultingException);
        }

        protected ShellWindow ShellWindow
        {
            get
            {
                // Like the other view getters, this resolves from the container on first access
                // and then returns the cached instance.
                if (object.ReferenceEquals(_shellWindow, null))
                {
                    _shellWindow = _container.Resolve<ShellWindow>();
                }

                return _shellWindow;
            }
        }

        protected IFiberView FiberView
        {
            get
            {
                if (_fiberView == null)
                {
                    _fiberView = _container.Resolve<IFiberView>();
                }
                return _fiberView;
            }
        }

        protected object LiveImageControls
        {
            get
            {
                if (_liveImageControls == null)
                {
                    _liveImageControls = _container.Resolve<MicImageControls>();
                }
                return _liveImageControls;
            }
        }

        protected FocusMetricsView FocusMetricsView
        {
            get
            {
                if (_focusMetricsView == null)
                {
                    _focusMetricsView = _container.Resolve<FocusMetricsView>();
                }
                return _focusMetricsView;
            }
        }

        protected InspectionModuleView InspectionModuleView
        {
            get
            {
                if (_inspectionModuleView == null)
                {
                    // Unlike the other getters this uses ResolveExisting. The result is cached
                    // only when non-null, because a null field is resolved again on the next
                    // access, and callers null-check it.
                    _inspectionModuleView = _container.ResolveExisting<InspectionModuleView>();
                }

                return _inspectionModuleView;
            }
        }

        protected IEndfaceDocumentModel EndfaceDocumentModel
        {
            get
            {
                return _endfaceDocumentModel;
            }
            set
            {
                // Assigning the same model does nothing. A new model, including null, is passed to
                // the tested-image controls and the frame colour is recomputed.
                if (_endfaceDocumentModel != value)
                {
                    _endfaceDocumentModel = value;
                    TestedImageControls2.CurrentDocument = _endfaceDocumentModel;
                    UpdateFrameColor();
                }
            }
        }

        protected InspectedImageControls2 TestedImageControls2
        {
            get
            {
                if (_testedImageControls2 == null)
                    _testedImageControls2 = _container.Resolve<InspectedImageControls2>();

                return _testedImageControls2;
            }
        }

        protected ResultsSummary2 TestResultsSummaryView
        {
            get
            {
                if (_testResultsSummary == null)
                    _testResultsSummary = _container.Resolve<ResultsSummary2>();

                return _testResultsSummary;
            }
        }

        void testOnMF_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsReady changes matter, and the reaction is marshalled because the event may
            // come from another thread.
            if (e.PropertyName == "IsReady")
            {
                _threadMarshaller.InvokeAsync(new Action(OnTestOnMFReadyChanged));
            }
        }

        void OnTestOnMFReadyChanged()
        {
            // When ready, the test button is highlighted on either control type and a localized
            // toast is shown, then cleared after three seconds. Other TestControls types get no
            // highlight.
            if (_testOnMF.IsReady)
            {
                if (TestControls is TestControls)
                {
                    ((TestControls)TestControls).HighlightTestBtn = true;
                }
                else if (TestControls is MultiTestControls)
                {
                    ((MultiTestControls)TestControls).HighlightTestBtn = true;
                }

                ShellWindow.ToastControl.Text = "TestOnMFReadyMessage".Localize();
                _threadMarshaller.DelayInvoke(new Action(() => ShellWindow.ToastControl.Text = ""), TimeSpan.FromSeconds(3));
            }
            else
            {
                // When no longer ready, the toast is cleared at once and the highlight removed.
                ShellWindow.ToastControl.Text = "";
                if (TestControls is TestControls)
                {
                    ((TestControls)TestControls).HighlightTestBtn = false;
                }
                else if (TestControls is MultiTestControls)
                {
                    ((MultiTestControls)TestControls).HighlightTestBtn = false;
                }
            }
        }
    }
}
