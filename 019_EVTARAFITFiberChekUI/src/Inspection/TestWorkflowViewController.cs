/*
 * Drives the inspection screen for a single-fiber test workflow and serves as the base of the
 * multi-fiber controller. The test workflow is resolved on first use. Its IsLive, IsFrozen,
 * IsInspected and IsOpenedFileState changes, workflow switches and the InspectionCompleted event
 * all lead to UpdateViews, which runs on the UI thread and picks the live, frozen or inspected
 * layout. The region views (test controls, inspected image controls and results summary) are
 * resolved from the container on first use and reused. In the inspected state the controller
 * colours the frame by pass or fail, may flash it, chooses from the reporting method whether to
 * show the comments field, and two-way binds the microscope magnification and overlays to the
 * document.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Practices.Unity;
	using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Prism.UnityExtensions;
    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Applications.Utils;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.DotNetCommons.WPFUtils;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.FiberChek;
    using EVTARA.FIT.FiberChek.Application;
    using EVTARA.FIT.FiberChek.Application.Workflow;
    using EVTARA.FIT.FiberChek.Application.Inspection;
    using EVTARA.FIT.FiberChek.Application.MotionControl;
    using EVTARA.FIT.FiberChek.Inspection;
    using EVTARA.FIT.FiberChek.Microscopes;
    using EVTARA.FIT.SmartClassFiber;
    using EVTARA.FIT.FiberChek.NEW.Settings;

    public class TestWorkflowViewController : CaptureWorkflowViewController
	{
		/// <summary>
		/// The base constructor calls UpdateViews before this is set, so calls made during base
		/// construction return at once.
		/// </summary>
		private bool _isInitialized;
		
        protected ITestWorkflow _testWorkflow;
		protected IInspectionDocumentModel _testedDocumentModel;

        protected object _testControls;
        protected InspectedImageControls _testedImageControls;
        protected ResultsSummary _testResultsSummary;

        /// <summary>
        /// Set when an inspection completes before the workflow reports IsInspected; UpdateViews
        /// reads and clears it.
        /// </summary>
        protected bool _pendingStartFlashTimer;

        protected IReporting _reportingSettings;
        protected ISelections _selectionSettings;

        protected ReportViewerWindow _detailsWindow;

        /// <summary>
        /// Disposable two-way bindings between the microscope and the current tested document; they
        /// are disposed and cleared when the workflow goes live.
        /// </summary>
        protected IList<IDisposable> _docModelBindings;

        /// <summary>
        /// A static logger shared by all instances and created by the first constructor that runs.
        /// </summary>
        static ILogger Logger;


        public TestWorkflowViewController(IUnityContainer container, IRegionManager regionManager,IInspectionWorkflowManager workflowMgr, 
                                          IReporting reportingSettings, ISelections selectionSettings)
            : base(container, regionManager,workflowMgr)
        {
            if( Logger == null )
            {
                Logger = _container.Resolve<ILoggerFactory>().CreateLogger("TestWorkflowViewController");
            }
            _isInitialized = true;
            
            // Subscribes to the window-wide inspection-completed event so the frame can flash when
            // this workflow's result arrives.
            _container.Resolve<IEventScope>().GetEvent<CombinedInspectionResult>(EventIDs.Window.InspectionCompleted).AddHandler(OnInspectionCompleted);

            _reportingSettings = reportingSettings;
            _selectionSettings = selectionSettings;

			_docModelBindings = new List<IDisposable>();


            UpdateViews();            
        }

        /// <summary>
        /// Base capture logic works through this property, so in the multi-fiber subclass it sees
        /// the multi-fiber workflow.
        /// </summary>
        public override ICaptureWorkflow CaptureWorkflow
        {
            get
            {
                return TestWorkflow;
            }
        }

        public virtual ITestWorkflow TestWorkflow
        {
            get
            {
                // The first access resolves the workflow and subscribes its handlers once; later
                // calls return the same instance.
                if( _testWorkflow == null )
                {
                    _testWorkflow = _container.Resolve<ITestWorkflow>();
                    _testWorkflow.AddPropertyChangedHandler(testWorkflow_PropertyChanged,"IsLive");
                    _testWorkflow.AddPropertyChangedHandler(testWorkflow_PropertyChanged,"IsFrozen");
                    _testWorkflow.AddPropertyChangedHandler(testWorkflow_PropertyChanged,"IsInspected");
                    _testWorkflow.AddPropertyChangedHandler(testWorkflow_PropertyChanged,"IsOpenedFileState");
                }
                return _testWorkflow;
            }
        }

        protected IInspectionDocumentModel TestedDocumentModel
        {
            get { return _testedDocumentModel; }
            set
            {
                // Only a different document is passed to the image controls and recolours the
                // frame; assigning the same model does nothing.
                if( _testedDocumentModel != value )
                {
                    _testedDocumentModel = value;
                    TestedImageControls.CurrentDocument = _testedDocumentModel;

                    UpdateFrameColor();
                }
            }
        }

        protected virtual object TestControls
        {
            get
            {
                if( _testControls == null )
                {
                    _testControls = _container.Resolve<TestControls>();
                }

                return _testControls;
            }
        }

        protected InspectedImageControls TestedImageControls
        {
            get
            {
                if( _testedImageControls == null )
                {
                    _testedImageControls = _container.Resolve<InspectedImageControls>();
                }

                return _testedImageControls;
            }
        }

        protected ResultsSummary TestResultsSummaryView
        {
            get
            {
                if (_testResultsSummary == null)
                {
                    _testResultsSummary = _container.Resolve<ResultsSummary>();
                }
                return _testResultsSummary;
            }
        }

        /// <summary>
        /// Sets the frame green when the combined evaluation passes everything and red when
        /// anything fails. It sets gray when there is no inspection result or no combined
        /// evaluation, and does nothing without an inspection module view. _testedDocumentModel
        /// must already be set.
        /// </summary>
        protected void UpdateFrameColor()
        {
            if( this.InspectionModuleView != null )
            {
                if ( _testedDocumentModel.SourceInspectionResult != null && _testedDocumentModel.SourceInspectionResult.CombinedEvaluation != null )
                {                    
                    if( _testedDocumentModel.SourceInspectionResult.CombinedEvaluation.PassesAll )
                    {
                        FCProUtils.SetFrameColor( this.InspectionModuleView, FrameColor.Green);
                    }
                    else
                    {
                        FCProUtils.SetFrameColor(this.InspectionModuleView, FrameColor.Red);
                    }
                }
                else
                {
                    FCProUtils.SetFrameColor(this.InspectionModuleView, FrameColor.Gray);
                }
            }
        }

        protected void ShowTestControls()
        {
            if( _testControlsRegion != null )
            {
                // The view is added only once. Adding it creates a scoped region manager, and both
                // the return value of FindRegion and its callback store the TestResultsSummary
                // region.
                if( !_testControlsRegion.Views.Contains(TestControls) )
                {
                    IRegionManager scopedRegionManager = _testControlsRegion.Add(TestControls, null, true);
                    _testResultsSummaryRegion = scopedRegionManager.FindRegion("TestResultsSummary",(r)=> _testResultsSummaryRegion = r );
                }
                // Activation runs on every call, so the controls come back to the front after the
                // user switches away.
                _testControlsRegion.Activate(TestControls);
            }
        }

        protected void ShowTestedImageControls()
        {
            if( _imageControlsRegion != null )
            {
                _imageControlsRegion.Activate(TestedImageControls, true);
            }
        }

        override protected void ShowLiveImage()
        {
            base.ShowLiveImage();

            if( this.InspectionModuleView != null )
            {
                // A live image has no verdict, so the frame is reset to gray.
                FCProUtils.SetFrameColor(this.InspectionModuleView, FrameColor.Gray);
            }
        }

        protected void ShowTestedImage()
        {
        }

        /// <summary>
        /// Write-only property. True shows the latest inspection result and its view-details
        /// command in the summary region. False, or a missing result, clears both and deactivates
        /// the view. The value is ignored until the summary region is known.
        /// </summary>
        protected bool ShowTestResultsSummary
        {
            set
            {
                if (_testResultsSummaryRegion != null)
                {
                    if ((value) && (TestWorkflow.LastInspectionResult != null))
                    {
                        TestResultsSummaryView.Model = TestWorkflow.LastInspectionResult;
                        TestResultsSummaryView.ViewDetailsCommand = TestWorkflow.ViewReportDetails;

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

        /// <summary>
        /// Write-only property that applies only when TestControls is the TestControls view, so it
        /// has no effect with other control types such as MultiTestControls.
        /// </summary>
        private bool ShowCommentsField
        {
            set
            {
                if (TestControls is TestControls)
                {
                    ((TestControls)TestControls).ShowCommentsField = value;
                }
            }
        }

		/// <summary>
		/// Flashes the frame only for this workflow while it is selected. If the workflow already
		/// reports IsInspected, the flash starts now on the UI thread. Otherwise the request waits
		/// in _pendingStartFlashTimer until UpdateViews reaches the inspected state.
		/// </summary>
		virtual protected void OnInspectionCompleted(CATEventArgs<CombinedInspectionResult> e)
		{
			if( e.Source == TestWorkflow && TestWorkflow.IsSelected )
			{
				if( TestWorkflow.IsInspected )
				{
					if( _threadMarshaller.IsInvokeRequired() )
					{
						_threadMarshaller.InvokeAsync(()=>
							{
								_flashTimer.Start(400,6,true,1200);
							});
					}
					else
					{
                        _flashTimer.Start(400, 6, true, 1200);
					}
				}
				else
				{
					_pendingStartFlashTimer = true;
				}
			}
		}
		

		#region Protected Methods

			/// <summary>
			/// Reacts only to single-test workflows; multi-fiber workflows also implement
			/// ITestWorkflow and are left to the subclass.
			/// </summary>
			override protected void OnWorkflowChanged(IInspectionWorkflow oldWorkflow,IInspectionWorkflow newWorkflow)
			{
				if( (newWorkflow is ITestWorkflow) && !(newWorkflow is IMultiFiberWorkflow) )
				{
					UpdateViews();
				}
			}

			 override protected void UpdateViews()
			{
				if( !_isInitialized ) return;

				if( _threadMarshaller.IsInvokeRequired() )
				{
					_threadMarshaller.InvokeAsync(UpdateViews);
					return;
				}

				IInspectionWorkflow selectedWorkflow = _workflowMgr.SelectedWorkflow;

				// The same exclusion keeps this layout off the screen while a multi-fiber workflow
				// is selected.
				if( (selectedWorkflow is ITestWorkflow) && !(selectedWorkflow is IMultiFiberWorkflow) )
				{
                    ShowTestControls();

                    ShowFocusMetricsView();

					// States are checked in the order live, frozen, inspected, and the first true
					// one wins; when none is true the views stay unchanged.
					if( TestWorkflow.IsLive )
					{
						ShowLiveImageControls();
						ShowLiveImage();
                        ShowTestResultsSummary = false;

						FocusMetricsView.Model = ((IInspectionWorkflow) TestWorkflow).MPCSelector.Cast<IFocusMetricsSource>();

                        ShowCommentsField = false;

						// Bindings to the previous inspected document are released so the
						// microscope no longer writes into it.
						foreach(IDisposable binding in _docModelBindings)
						{
							binding.Dispose();
						}
						_docModelBindings.Clear();
					}
					else if( TestWorkflow.IsFrozen )
					{
						ShowLiveImageControls();
						ShowCapturedImage();
						// Focus metrics come from the last captured still image instead of the
						// microscope selector.
						FocusMetricsView.Model = new CapturedImageFocusMetrics(TestWorkflow.LastCapturedImage);

                        ShowCommentsField = false;
					}
					else if( TestWorkflow.IsInspected )
					{
						TestedDocumentModel = TestWorkflow.InspectionDocumentModel;
						TryBindMicToDocModel();

						ShowTestedImageControls();

						FiberView.ShowInspectionView(TestedDocumentModel);

                        ShowTestResultsSummary = true;
						// A pending flash is skipped for a result opened from a file, but the
						// request is cleared in both cases.
						if( (_pendingStartFlashTimer) && (!TestWorkflow.IsOpenedFileState) )
						{
                            _flashTimer.Start(400, 6, true, 1200);
                        }
						_pendingStartFlashTimer = false;
                        FocusMetricsView.Model = TestedDocumentModel.Cast<IFocusMetricsSource>();

                        // The comments field is hidden for opened files. Otherwise the reporting
                        // method decides: PassFailYes and PassFailQuestion show it, HasFeatures
                        // hides it, and PassOrFailQuestion shows it only when some evaluation
                        // fails. Any other method leaves the field as it was.
                        if (TestWorkflow.IsOpenedFileState)
                        {
                            ShowCommentsField = false;
                        }
                        else
                        {
                            switch (_reportingSettings.Method)
                            {
                                case ReportingMethod.PassFailYes:
                                case ReportingMethod.PassFailQuestion:
                                    ShowCommentsField = true;
                                    break;
                                case ReportingMethod.HasFeatures:
                                    ShowCommentsField = false;
                                    break;
                                case ReportingMethod.PassOrFailQuestion:
                                    if (TestWorkflow.LastInspectionResult.CombinedEvaluation.PassesAll)
                                    {
                                        ShowCommentsField = false;
                                    }
                                    else
                                    {
                                        ShowCommentsField = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
					}
				}
			}
		#endregion


		private void testWorkflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateViews();
		}

        protected void TryBindMicToDocModel()
        {
            // Only an SCFMicroscope whose hardware type is DolphinMicroHD gets bindings, and only
            // when a tested document is set; in every other case no binding is made.
            SCFMicroscope micro = ((IInspectionWorkflow)TestWorkflow).MPCSelector.SelectedMicroscope as SCFMicroscope;

            if (micro != null)
            {
                if (micro.DolphinDevHost.HardwareType != DolphinHardwareType.DolphinMicroHD)
                    return;
                if (TestedDocumentModel == null) return;

                // Magnification is kept equal in both directions between the microscope and the
                // document.
                var bind1 = new PropertyBinder(micro, "Magnification", TestedDocumentModel, "SelectedMagnification", PropertyBinderMode.TwoWay);
                // Overlay mode maps to a flag: NoOverlay gives false and any other mode gives
                // true. In the other direction, true gives AllOverlays and false gives NoOverlay,
                // and a value of the wrong type converts to null.
                var bind2 = new PropertyBinder(micro, "TestedImageOverlays", TestedDocumentModel, "ShowOverlays", PropertyBinderMode.TwoWay,
                                               mode => mode is OverlayMode ? (OverlayMode)mode != OverlayMode.NoOverlay : (Object)null,
                                               b => b is Boolean ? (Boolean)b ? OverlayMode.AllOverlays : OverlayMode.NoOverlay : (Object)null);

                // Kept so UpdateViews can dispose them when the workflow goes live; each call that
                // reaches this point adds a new pair.
                _docModelBindings.Add(bind1);
                _docModelBindings.Add(bind2);
            }
        }
	}
}
