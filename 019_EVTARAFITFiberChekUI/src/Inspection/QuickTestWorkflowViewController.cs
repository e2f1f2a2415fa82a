/*
 * Switches the quick-test screen's controls, fiber view and focus-metrics panel as the selected
 * workflow moves through its live, frozen and inspected states. The constructor subscribes to the
 * ImageCaptured event and draws the views once. Later redraws come from workflow changes, from the
 * property names listed in OnWorkflowPropertyChanged, and from the capture handler. UpdateViews
 * marshals itself onto the UI thread and acts only when the selected workflow is a quick-test
 * workflow but not a job workflow. Capture and test controls are resolved once, cached and
 * activated in the test-controls region.
 */
using System;
using Microsoft.Practices.Unity;using EVTARA.FIT.Applications.Events;

using Microsoft.Practices.Prism.Regions;using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Graphix;using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    public class QuickTestWorkflowViewController : WorkflowViewController
    {
        /// <summary>
        /// UpdateViews is virtual and returns at once until the constructor body sets this flag, so
        /// no view work runs before construction finishes.
        /// </summary>
        bool _isInitialized;

        protected object _captureControls;
        protected object _testControls;

        #region Constructor

        public QuickTestWorkflowViewController(IUnityContainer container,
            IRegionManager regionManager,
            IInspectionWorkflowManager workflowMgr,
            IReporting reportingSettings)
            : base(container, regionManager, workflowMgr, reportingSettings)
        {
            _isInitialized = true;

            _container.Resolve<IEventScope>().GetEvent<FCProImage>(EventIDs.Window.ImageCaptured).AddHandler(OnImageCaptured);
            // Draws the initial state now that the flag is set.
            UpdateViews();
        }

        #endregion Constructor

        protected override void OnWorkflowChanged(IInspectionWorkflow oldWorkflow, IInspectionWorkflow newWorkflow)
        {
            // A workflow that is also a job workflow is not redrawn here.
            if ((newWorkflow is IQuickTestWorkflow) && !(newWorkflow is IJobWorkflow))
            {
                UpdateViews();
            }
        }

        protected override IInspectionWorkflow ResolveWorkflow()
        {
            return _container.Resolve<IQuickTestWorkflow>();
        }

        #region Protected Properties

        /// <summary>
        /// The cast throws if Workflow is not a quick-test workflow; UpdateViews uses it only after
        /// checking the type of the manager's selected workflow.
        /// </summary>
        IQuickTestWorkflow QTWorkflow
        {
            get { return (IQuickTestWorkflow)Workflow; }
        }

        object CaptureControls
        {
            get
            {
                // Resolved on first access and then reused, so the region is always given the same
                // instance.
                if (_captureControls == null)
                {
                    _captureControls = _container.Resolve<CaptureControls>();
                }
                return _captureControls;
            }
        }

        protected override object TestControls
        {
            get
            {
                if (_testControls == null)
                {
                    _testControls = _container.Resolve<TestControls>();
                }
                return _testControls;
            }
        }

        bool ShowCommentsField
        {
            set
            {
                // Does nothing when TestControls yields anything other than the concrete
                // TestControls type.
                if (TestControls is TestControls)
                {
                    ((TestControls)TestControls).ShowCommentsField = value;
                }
            }
        }


        #endregion Protected Properties

        #region Protected Methods

        #region Classified for XAP (TBI)
        protected override void OnGoLive()
        {
            Logger.Trace("On Go Live");

            ShowLiveImage();
            ShowLiveImageControls();
            FocusMetricsView.Model = MiscUtils.Cast<IFocusMetricsSource>(Workflow.MPCSelector);
        }

        /// <summary>
        /// Shows the captured microscope view, then feeds focus metrics from the current result's
        /// HighMagImage, falling back to LowMagImage, then UnknownImage.
        /// </summary>
        private void OnImageCaptured()
        {
            Logger.Trace("Image Captured");
            FiberView.ShowCapturedMicroscopeView();
            ShowLiveImageControls();

            FCProImage imageForFocusMetricsAnalysis = null;
            IFiberImage fiberImage = Workflow.CurrentResult as IFiberImage;
            if (fiberImage != null)
            {
                if (fiberImage.HighMagImage != null)
                    imageForFocusMetricsAnalysis = fiberImage.HighMagImage;
                else if (fiberImage.LowMagImage != null)
                    imageForFocusMetricsAnalysis = fiberImage.LowMagImage;
                else
                    imageForFocusMetricsAnalysis = fiberImage.UnknownImage;
            }
            if (imageForFocusMetricsAnalysis != null)
            {
                FocusMetricsView.Model = new CapturedImageFocusMetrics(imageForFocusMetricsAnalysis);
            }
            else
            {
                // Cleared when the current result is not an IFiberImage or the chosen image is
                // null.
                FocusMetricsView.Model = null;
            }
        }

        private void ShowCaptureControls()
        {
            // Does nothing until the test-controls region exists.
            if (_testControlsRegion != null)
            {
                _testControlsRegion.Activate(CaptureControls, true);

            }
        }
        #endregion

        /// <summary>
        /// Any other property name causes no redraw.
        /// </summary>
        protected override void OnWorkflowPropertyChanged(string propertyName)
        {
            if (propertyName == "IsLive"
                || propertyName == "IsFrozen"
                || propertyName == "IsInspected"
                || propertyName == "IsOpenedFileState"
                || propertyName == "Mode")
            {
                UpdateViews();
            }
        }


        #region PrepareForPortableSE(Analyze)

        /// <summary>
        /// Update Views
        /// </summary>
        protected override void UpdateViews()
        {
            if (!_isInitialized)
            {
                return;
            }
            // From another thread the method queues itself on the UI thread and returns; the views
            // are updated only when the queued call runs.
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.InvokeAsync(new Action(UpdateViews));
                return;
            }
            IInspectionWorkflow workflow = _workflowMgr.SelectedWorkflow;
            if (workflow is IQuickTestWorkflow && !(workflow is IJobWorkflow))
            {
                // Freeze mode shows the capture controls, and every other mode shows the test
                // controls.
                if (QTWorkflow.Mode == QuickTestMode.Freeze)
                {
                    ShowCaptureControls();
                }
                else
                {
                    ShowTestControls();
                }
                ShowFocusMetricsView();
                // States are checked in order: live, then frozen, then inspected. If none applies,
                // only the controls and the focus-metrics view are updated.
                if (Workflow.IsLive)
                {
                    ShowLiveImageControls();
                    ShowLiveImage();
                    ShowTestResultsSummary = false;
                    FocusMetricsView.Model = MiscUtils.Cast<IFocusMetricsSource>(Workflow.MPCSelector);
                    ShowCommentsField = false;
                    // Disposes and drops every document-model binding, so none stay attached while
                    // the image is live.
                    foreach (var disposable in _docModelBindings)
                    {
                        disposable.Dispose();
                    }
                    _docModelBindings.Clear();
                }
                else if (QTWorkflow.IsFrozen)
                {
                    EndfaceDocumentModel = Workflow.EndfaceDocumentModel;
                    ShowTestedImageControls();
                    FiberView.ShowInspectionView(EndfaceDocumentModel);
                    ShowTestResultsSummary = false;
                    FocusMetricsView.Model = MiscUtils.Cast<IFocusMetricsSource>(EndfaceDocumentModel);
                    ShowCommentsField = false;
                }
                else if (QTWorkflow.IsInspected)
                {
                    EndfaceDocumentModel = Workflow.EndfaceDocumentModel;
                    TryBindMicToDocModel();
                    ShowTestedImageControls();
                    FiberView.ShowInspectionView(EndfaceDocumentModel);
                    ShowTestResultsSummary = true;
                    // The flash runs only for a pending request and never for a result opened from
                    // a file. The pending flag is cleared even when the flash is skipped, so one
                    // request flashes at most once.
                    if (_pendingStartFlashTimer && !QTWorkflow.IsOpenedFileState)
                    {
                        _flashTimer.Start(400, 6, true, 1200);
                    }
                    _pendingStartFlashTimer = false;
                    FocusMetricsView.Model = MiscUtils.Cast<IFocusMetricsSource>(EndfaceDocumentModel);

                    // A result opened from a file never shows the comments field, and the return
                    // skips the reporting-method rules below.
                    if (QTWorkflow.IsOpenedFileState)
                    {
                        ShowCommentsField = false;
                        return;
                    }

                    // Auto and Manual show comments, and Never hides them. Fail hides them only
                    // when a current result exists and PassFailResult is true; a missing or failed
                    // result shows the field.
                    switch (_reportingSettings.Method)
                    {
                        case ReportingMethod.Auto:
                        case ReportingMethod.Manual:
                            ShowCommentsField = true;
                            break;
                        case ReportingMethod.Never:
                            ShowCommentsField = false;
                            break;
                        case ReportingMethod.Fail:
                            if (Workflow.CurrentResult != null && Workflow.CurrentResult.PassFailResult == true)
                            {
                                ShowCommentsField = false;
                                break;
                            }
                            ShowCommentsField = true;
                            break;
                    }
                }
            }
        }
        #endregion

        protected override void OnWorkflowReportProgressUpdated(ConsolidatedReportEventArgs e)
        {
            // Only a completed run with zero targets opens the status dialog.
            if (e.Status == ConsolidatedReportStatus.Completed && e.TargetCount == 0)
            {
                // True for every DisplayAfterArchive value except None.
                var autoClose = !(_reportingSettings.DisplayAfterArchive == ReportDisplay.None);
                // The dialog is a WPF window, so it is created on the application dispatcher's
                // thread. From another thread, the call is queued with BeginInvoke.
                if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<bool>(ShowReportStatusDialog), autoClose);
                }
                else
                {
                    ShowReportStatusDialog(autoClose);
                }
            }
        }

        private void ShowReportStatusDialog(bool autoClose)
        {
            // Shown without blocking and owned by the shell window, so this method returns before
            // the dialog closes.
            var dialog = new GeneratingReportStatusDialog(QTWorkflow, autoClose) { Owner = (System.Windows.Window)ShellWindow };
            dialog.Show();
        }

        #endregion Protected Methods
    }
}
