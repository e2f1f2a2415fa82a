/*
 * Drives the inspection views while a job workflow is selected. It shows test controls, live-image
 * or inspected-image views, focus metrics and a status-bar test name. When the workflow reports a
 * finished consolidated report, it opens a report status dialog. On close, the dialog sends job
 * analytics and either finishes the job or leaves it to resume. UpdateViews is the central
 * refresh, re-run on workflow changes and relevant property changes, and always marshalled to the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.NEW.Settings;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using IJobWorkflow = EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow;


namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    public class JobWorkflowViewController : WorkflowViewController
    {
        /// <summary>
        /// Stays false until the constructor body runs, so any call to the virtual UpdateViews that
        /// arrives before then returns without touching views.
        /// </summary>
        private bool _isInitialized;
        protected object _testControls;

        private GeneratingReportStatusDialog _reportStatusDialog;

        // Captured when the an event is posted by the workflow, reported when the dialog closes.
        private string _lastReportPath;

        private IFiberViewStatusBar _fiberViewStatusBar;

        public JobWorkflowViewController(IUnityContainer container,
                         IRegionManager regionManager,
                         IInspectionWorkflowManager workflowMgr,
						 IReporting reportingSettings)
            : base(container, regionManager, workflowMgr, reportingSettings)
        {
            _isInitialized = true;
            UpdateViews();
        }

        protected override IInspectionWorkflow ResolveWorkflow()
        {
            return _container.Resolve<IJobWorkflow>();
        }

        private IJobWorkflow JobWorkflow
        {
            get { return (IJobWorkflow)Workflow; }
        }

        /// <summary>
        /// Only the Finished status opens the dialog; other progress statuses are ignored here.
        /// </summary>
        protected override void OnWorkflowReportProgressUpdated(ConsolidatedReportEventArgs e)
        {
            if (e.Status == ConsolidatedReportStatus.Finished)
            {
                bool result = _reportingSettings.DisplayAfterArchive != ReportDisplay.None;
                var dialog = new GeneratingReportStatusDialog(JobWorkflow, false);
                dialog.Owner = ShellWindow;
                dialog.Closed += reportStatusDialog_Closed;
                // Kept so the Closed handler can read ResumeJob and knows a dialog is pending;
                // cleared when that dialog closes.
                _reportStatusDialog = dialog;
                dialog.Show();
            }
        }

        private void reportStatusDialog_Closed(object sender, EventArgs e)
        {
            if (_reportStatusDialog != null)
            {
                // Analytics failures are swallowed so the job still finishes or resumes below.
                try
                {
                    JobInfo jobInfo = JobWorkflow.JobInfo;
                    var dictlist = new Dictionary<string, string>();
                    // Generated names are sent as an empty string, and navigation is reported as
                    // "grid" when the job has a definition, otherwise "linear".
                    dictlist.Add("name", jobInfo.HasGeneratedName ? "" : jobInfo.Name);
                    dictlist.Add("nav", jobInfo.JobDefinition != null ? "grid" : "linear");
                    dictlist.Add("count", JobWorkflow.TestedFiberCount.ToInvariantString());
                    int? labelCount = JobWorkflow.LabelProvider.GetNonEmptyLabelCount();
                    // labelCount is sent only when the provider returns a value.
                    if (labelCount != null)
                    {
                        dictlist.Add("labelCount", labelCount.Value.ToInvariantString());
                    }
                    dictlist.Add("resumed", _reportStatusDialog.ResumeJob? "true" : "false");
                    dictlist.Add("uid", jobInfo.UID.ToString());
                    EVTARA.FIT.Analytics.ActivityMonitor.Instance.TrackEvent("Jobs", "Generate Report", dictlist);
                }
                catch
                {
                }

                // Unsubscribed before finishing the job so this handler cannot run again for the
                // same dialog.
                _reportStatusDialog.Closed -= reportStatusDialog_Closed;

                // Unless the user chose to resume, the job is finished now and the report path
                // captured by the OnReportArchived override is passed on.
                if (!_reportStatusDialog.ResumeJob)
                {
                    JobWorkflow.FinishJob.ExecuteNow();

                    OnReportArchived(_lastReportPath);
                }
                _reportStatusDialog = null;
            }
        }

        protected override object TestControls
        {
            get
            {
                // Resolved from the container on first access and reused afterwards.
                if (_testControls == null)
                {
                    _testControls = _container.Resolve<MultiTestControls>();
                }

                return _testControls;
            }
        }

        protected override void UpdateViews()
        {
            if (!_isInitialized)
            {
                return;
            }

            // Calls from other threads re-enter this method asynchronously on the UI thread and
            // return at once.
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.InvokeAsync(UpdateViews);
                return;
            }

            IInspectionWorkflow workflow = _workflowMgr.SelectedWorkflow;

            // Checks the manager's selected workflow, while the branches below read the base
            // Workflow property.
            if (workflow is IJobWorkflow)
            {
                ShowTestControls(); // jobs
                ShowFocusMetricsView();
                if (Workflow.IsLive)
                {
                    ShowLiveImageControls();
                    ShowLiveImage();
                    ShowTestResultsSummary = false; // jobs
                    FocusMetricsView.Model = Workflow.MPCSelector.Cast<IFocusMetricsSource>(); // jobs
                    // Going live disposes and clears the document-model bindings made for the
                    // previous inspected image.
                    foreach (var binding in _docModelBindings)
                    {
                        binding.Dispose();
                    }
                    _docModelBindings.Clear();
                }
                else if (Workflow.IsInspected)
                {
                    EndfaceDocumentModel = Workflow.EndfaceDocumentModel;
                    TryBindMicToDocModel();
                    ShowTestedImageControls();
                    FiberView.ShowInspectionView(EndfaceDocumentModel);
                    UpdateFrameColor();
                    ShowTestResultsSummary = true;
                    //REP-5812 by default we don't want to flash the results. Only flash when we just finished an inspection.
                    if (_pendingStartFlashTimer)
                    {
                        _flashTimer.Start(400, 6, true, 1200);
                    }
                    _pendingStartFlashTimer = false;
                    FocusMetricsView.Model = EndfaceDocumentModel.Cast<IFocusMetricsSource>(); // jobs
                }

                TrySetStatusMessage((workflow as IJobWorkflow).CurrentTestName);
            }
        }

        protected override void OnWorkflowChanged(IInspectionWorkflow oldWorkflow, IInspectionWorkflow newWorkflow)
        {
            // Switching to any other kind of workflow clears the status message instead of
            // refreshing views.
            if (newWorkflow is IJobWorkflow)
            {
                UpdateViews();
                return;
            }

            TrySetStatusMessage(null);
        }

        protected override void OnWorkflowPropertyChanged(string propertyName)
        {
            // Only these workflow properties affect what UpdateViews shows.
            if (propertyName == "IsLive" || propertyName == "IsInspected" ||
                propertyName == "EndfaceDocumentModel" || propertyName == "CurrentTestName")
            {
                UpdateViews();
            }
        }

        protected override void OnGoLive()
        {
        }

        protected override void OnReportArchived(CATEventArgs<string> args)
        {
            // Stores the archived report path until the report status dialog closes and passes it
            // on.
            _lastReportPath = args.Arg;
        }

        private void TrySetStatusMessage(string text)
        {
            // TryResolve may return null, so resolution is retried on later calls until a status
            // bar is registered.
            if (_fiberViewStatusBar == null)
            {
                _fiberViewStatusBar = _container.TryResolve<IFiberViewStatusBar>();
            }
            if (_fiberViewStatusBar != null)
            {
                _fiberViewStatusBar.StatusMessage = text;
            }
        }
    }
}
