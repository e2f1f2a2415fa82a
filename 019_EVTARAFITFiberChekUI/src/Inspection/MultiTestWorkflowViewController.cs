/*
 * Controls the inspection screen while a multi-fiber workflow is selected, reusing the regions and
 * helpers of the single-test controller. The workflow is resolved from the container on first use.
 * Its IsLive, IsInspected and InspectionDocumentModel changes, and any switch to a multi-fiber
 * workflow, all lead to UpdateViews. UpdateViews runs on the UI thread and picks either the live
 * or the inspected layout. Consolidated-report progress opens a status dialog owned by the shell
 * window.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
	using Microsoft.Practices.Unity;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Prism.UnityExtensions;
    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Applications.Utils;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.Logging;
	using EVTARA.FIT.FiberChek;
	using EVTARA.FIT.FiberChek.Application;
	using EVTARA.FIT.FiberChek.Application.Workflow;
    using EVTARA.FIT.FiberChek.Inspection.Reports;
    using EVTARA.FIT.Inspection;
    using EVTARA.FIT.FiberChek.Inspection;
    using EVTARA.FIT.FiberChek.NEW.Settings;

    public class MultiTestWorkflowViewController : TestWorkflowViewController
	{
		/// <summary>
		/// The base constructor calls the virtual UpdateViews before this constructor body runs, so
		/// this override returns at once until the flag is set here.
		/// </summary>
		bool _isInitialized;

        IMultiFiberWorkflow _multiTestWorkflow;

        ShellWindow _shellWindow;
        GeneratingReportStatusDialog _reportStatusDialog;


        public MultiTestWorkflowViewController(IUnityContainer container, IRegionManager regionManager, IInspectionWorkflowManager workflowMgr, 
                                               IReporting reportingSettings, ISelections selectionSettings)
            : base(container, regionManager,workflowMgr,reportingSettings,selectionSettings )
        {
            _isInitialized = true;

            UpdateViews();
        }
        
        #region Properties

            /// <summary>
            /// Replaces the base workflow, so every base member that uses TestWorkflow works on the
            /// multi-fiber workflow instead.
            /// </summary>
            public override ITestWorkflow TestWorkflow
            {
                get
                {
                    return MultiTestWorkflow;
                }
            }

            public IMultiFiberWorkflow MultiTestWorkflow
            {
                get
                {
                    // The first access resolves the workflow and subscribes its handlers; the null
                    // check keeps them from being added twice.
                    if( _multiTestWorkflow == null )
                    {
                        _multiTestWorkflow = _container.Resolve<IMultiFiberWorkflow>();
                        _multiTestWorkflow.AddPropertyChangedHandler(multiTestWorkflow_PropertyChanged,"IsLive");
                        _multiTestWorkflow.AddPropertyChangedHandler(multiTestWorkflow_PropertyChanged,"IsInspected");
                        _multiTestWorkflow.AddPropertyChangedHandler(multiTestWorkflow_PropertyChanged,"InspectionDocumentModel");

                        _multiTestWorkflow.ReportProgressUpdated += new EventHandler<ConsolidatedReportEventArgs>(multiTestWorkflow_ReportProgressUpdated);
                    }
                    return _multiTestWorkflow;
                }
            }
        #endregion

        private void multiTestWorkflow_ReportProgressUpdated(object sender, ConsolidatedReportEventArgs e)
        {
            if (e.Status == ConsolidatedReportStatus.Started)
            {
                // True unless the reporting setting is DoNotDisplay; the value is passed to the
                // dialog.
                bool bTestType = (_reportingSettings.DisplayAfterArchive != ReportDisplay.DoNotDisplay);

                var dialog = new GeneratingReportStatusDialog(_multiTestWorkflow,bTestType);
                // The shell window is resolved on the first report and then reused.
                if (_shellWindow == null)
                {
                    _shellWindow = _container.Resolve<ShellWindow>();
                }
                dialog.Owner = _shellWindow;
                // Only the latest dialog is tracked, and its Closed handler clears that reference.
                dialog.Closed += reportStatusDialog_Closed;
                _reportStatusDialog = dialog;
                dialog.Show();
            }
        }

        void reportStatusDialog_Closed(object sender, EventArgs e)
        {
            if (_reportStatusDialog != null)
            {
                _reportStatusDialog.Closed -= reportStatusDialog_Closed;
                _reportStatusDialog = null;
            }
        }

        protected override object TestControls
        {
            get
            {
                if( _testControls == null )
                {
                    // Supplies MultiTestControls instead of TestControls, so the base
                    // ShowTestControls puts this view in the region.
                    _testControls = _container.Resolve<MultiTestControls>();
                }

                return _testControls;
            }
        }

        protected override void UpdateViews()
		{
			// This flag is set only at the end of this class's constructor.
			if( !_isInitialized ) return;

			// Property changes may be raised off the UI thread, so the call is re-queued
			// asynchronously and returns.
			if( _threadMarshaller.IsInvokeRequired() )
			{
				_threadMarshaller.InvokeAsync(UpdateViews);
				return;
			}

			IInspectionWorkflow selectedWorkflow = _workflowMgr.SelectedWorkflow;

			// Nothing changes unless a multi-fiber workflow is selected. When neither IsLive nor
			// IsInspected is true, the current views stay as they are.
			if( selectedWorkflow is IMultiFiberWorkflow )
			{
                ShowTestControls();
                ShowFocusMetricsView();

                if (MultiTestWorkflow.IsLive)
                {
                    ShowLiveImageControls();
                    ShowLiveImage();
                    ShowTestResultsSummary = false;

                    FocusMetricsView.Model = ((IInspectionWorkflow)MultiTestWorkflow).MPCSelector.Cast<IFocusMetricsSource>();

                    // Going live disposes the microscope-to-document bindings that
                    // TryBindMicToDocModel made for the last inspected document.
                    foreach (IDisposable binding in _docModelBindings)
                    {
                        binding.Dispose();
                    }
                    _docModelBindings.Clear();
                }
                else if ( MultiTestWorkflow.IsInspected)
				{
                    TestedDocumentModel = TestWorkflow.InspectionDocumentModel;
					TryBindMicToDocModel();

                    ShowTestedImageControls();
                    FiberView.ShowInspectionView(TestedDocumentModel);
                    UpdateFrameColor();

                    ShowTestResultsSummary = true;
                    // A flash requested by OnInspectionCompleted before IsInspected became true
                    // starts here, and the request is then cleared.
                    if (_pendingStartFlashTimer)
                    {
                        _flashTimer.Start(400, 6, true, 1200);
                    }
					_pendingStartFlashTimer = false;
                    FocusMetricsView.Model = TestedDocumentModel.Cast<IFocusMetricsSource>();
                }
			}
		}

		
		override protected void OnWorkflowChanged(IInspectionWorkflow oldWorkflow,IInspectionWorkflow newWorkflow)
		{
			// Reacts only when switching to a multi-fiber workflow, which the base override
			// ignores.
			if( newWorkflow is IMultiFiberWorkflow )
			{
				UpdateViews();
			}
		}

		void multiTestWorkflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateViews();
		}

        /// <summary>
        /// This workflow takes no action here on go-live or on image capture.
        /// </summary>
        override protected void OnGoLive()
        {
        }

        override protected void OnImageCaptured()
        {
        }
	}
}
