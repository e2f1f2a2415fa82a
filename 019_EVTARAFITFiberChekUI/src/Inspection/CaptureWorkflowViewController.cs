/*
 * Keeps the inspection views in step with a capture workflow, switching between the live image and
 * the last captured image. The constructor and OnWorkflowChanged both call UpdateViews, which
 * picks the image view and the focus-metrics source from CaptureWorkflow.IsLive. OnGoLive and
 * OnImageCaptured make the same switch on each capture event. The workflow and the inspection
 * module view are both resolved from the container on first use and then cached.
 */
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.Logging;


namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    public class CaptureWorkflowViewController : WorkflowViewController
    {
        protected ICaptureWorkflow _captureWorkflow;
        protected InspectionModuleView _inspectionModuleView;
        private static ILogger Logger;

        public CaptureWorkflowViewController(IUnityContainer container, IRegionManager regionManager, IInspectionWorkflowManager workflowMgr)
            : base(container, regionManager, workflowMgr)
        {
            // Logger is static, so the first instance names it after its own runtime type and
            // every later instance, including subclasses, shares that logger.
            if (Logger == null)
            {
                Logger = container.Resolve<ILoggerFactory>().CreateLogger(GetType().Name);
            }   

            // Sets up the views for whichever workflow is already selected; the properties it uses
            // resolve lazily, so it can run here.
            UpdateViews();
        }


        protected override void OnWorkflowChanged(IInspectionWorkflow oldWorkflow, IInspectionWorkflow newWorkflow)
        {
            // Multi-fiber capture workflows are filtered out here but not in UpdateViews, so the
            // constructor still sets up views for them.
            if (newWorkflow is ICaptureWorkflow && !(newWorkflow is ITestWorkflow) && !(newWorkflow is IMultiFiberWorkflow))
            {
                if (InspectionModuleView != null)
                {
                    InspectionModuleView.SetFrameColor(FrameColor.Gray);
                }
                UpdateViews();
            }
        }

        public virtual ICaptureWorkflow CaptureWorkflow
        {
            get
            {
                // Only a non-null result is cached; if it is null, the next access resolves again.
                if (_captureWorkflow == null)
                {
                    _captureWorkflow = (ICaptureWorkflow)_container.Resolve<ICaptureWorkflow>();
                }
                return _captureWorkflow;
            }
        }

        protected override void UpdateViews()
        {
            var selectedWorkflow = _workflowMgr.SelectedWorkflow;
            if (selectedWorkflow is ICaptureWorkflow && !(selectedWorkflow is ITestWorkflow))
            {
                ShowCaptureControls();
                ShowLiveImageControls();
                ShowFocusMetricsView();
                // Live mode reads focus metrics from the MPC selector, while a stopped capture
                // computes them from LastCapturedImage.
                if (CaptureWorkflow.IsLive)
                {
                    ShowLiveImage();
                    FocusMetricsView.Model = CaptureWorkflow.MPCSelector.Cast<IFocusMetricsSource>();
                }
                else
                {
                    ShowCapturedImage();
                    FocusMetricsView.Model = new CapturedImageFocusMetrics(CaptureWorkflow.LastCapturedImage);

                }
                if (InspectionModuleView != null)
                {
                    InspectionModuleView.SetFrameColor(FrameColor.Gray);
                }
            }
        }

        protected override void OnGoLive()
        {
            Logger.Trace("On Go Live");
            ShowLiveImage();
            ShowLiveImageControls();   
            // Same source as the live branch of UpdateViews, so the metrics follow the camera
            // again after a capture.
            FocusMetricsView.Model = CaptureWorkflow.MPCSelector.Cast<IFocusMetricsSource>();
            
        }

        protected override void OnImageCaptured()
        {
            Logger.Trace("Image Captured");
            ShowCapturedImage();
            ShowLiveImageControls();            
            FocusMetricsView.Model = new CapturedImageFocusMetrics(CaptureWorkflow.LastCapturedImage);
        }

        protected InspectionModuleView InspectionModuleView
        {
            get
            {
                // Until an existing view is found, each access queries the container again, which
                // is why callers check for null.
                if (_inspectionModuleView == null)
                {
                    _inspectionModuleView = _container.ResolveExisting<InspectionModuleView>();
                }
                return _inspectionModuleView;
            }
        }        
    }
}
