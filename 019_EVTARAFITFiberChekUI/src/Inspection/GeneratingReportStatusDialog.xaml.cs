/*
 * Shows report-generation progress for either a job workflow or a quick-test workflow, and decides
 * when the dialog may close. Each constructor subscribes to its workflow's ReportProgressUpdated
 * event, and OnClosed detaches from whichever workflow was set. Progress events drive the bar and
 * the status text. Completed either closes the dialog at once or leaves a result message, and
 * Failed closes it. Only the job-workflow dialog has the Yes/No auxiliary panel, whose buttons set
 * ResumeJob before closing.
 */
using System;
using System.Windows.Forms;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Application.Workflow;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    public class GeneratingReportStatusDialog : CommonStatusDialog
    {
        /// <summary>
        /// Only one of the two workflow fields is set, depending on which constructor ran, so
        /// OnClosed checks each one for null.
        /// </summary>
        private IJobWorkflow _jobWorkflow;
        private IQuickTestWorkflow _quickTestWorkflow;
        private bool _autoCloseOnCompleted;
        /// <summary>
        /// Stays null in the quick-test dialog. The Completed branch uses this to choose between
        /// the Yes/No panel and the OK button.
        /// </summary>
        private GeneratingReportStatusDialogAuxChild _auxChild;

        public GeneratingReportStatusDialog(IJobWorkflow workflow, bool autoCloseOnCompleted)
        {
            _jobWorkflow = workflow;
            _jobWorkflow.ReportProgressUpdated += workflow_ReportProgressUpdated;
            // Closing stays blocked and the cancel button stays hidden until the workflow reports
            // Completed or Failed.
            _okayToClose = false;
            _cancelBtn.Visibility = Visibility.Collapsed;
            _autoCloseOnCompleted = autoCloseOnCompleted;
            Title = "Generating Report".Localize();

            #region AuxiliaryChild
            _auxChild = new GeneratingReportStatusDialogAuxChild();
            _auxChild.Visibility = Visibility.Collapsed;
            // Yes means the job is not resumed and No means it is. Callers read ResumeJob after
            // the dialog has closed.
            _auxChild.YesButton.Click += (o, e) =>
            {
                ResumeJob = false;
                Close();
            };
            _auxChild.NoButton.Click += (o, e) =>
            {
                ResumeJob = true;
                Close();
            };
            AuxiliaryChild = _auxChild;
            #endregion

            #region FT node is set for this UI
            FTreeProps.SetNodeName(this, "GeneratingReportDialog");
            FTreeProps.SetIsRootNode(this, true);
            FTreeProps.SetNodeName(_auxChild.YesButton, "Yes");
            FTreeProps.SetNodeName(_auxChild.NoButton, "No");
            #endregion
        }

        public GeneratingReportStatusDialog(IQuickTestWorkflow workflow, bool autoCloseOnCompleted)
        {
            _quickTestWorkflow = workflow;
            _quickTestWorkflow.ReportProgressUpdated += workflow_ReportProgressUpdated;
            _okayToClose = false;
            _cancelBtn.Visibility = Visibility.Collapsed;
            _autoCloseOnCompleted = autoCloseOnCompleted;
            // Quick-test progress starts as an indeterminate bar. It becomes determinate once a
            // BeginSeriesImagesGeneration event arrives.
            _progressBar.IsIndeterminate = true;
            Title = "Generating Report".Localize();
        }

        private void workflow_ReportProgressUpdated(object sender, ConsolidatedReportEventArgs e)
        {
            // Events may be raised on another thread. The call is then re-run synchronously on the
            // UI thread before any control is touched.
            if (!CheckAccess())
            {
                Dispatcher.Invoke(new Action<object, ConsolidatedReportEventArgs>(workflow_ReportProgressUpdated), sender, e);
                return;
            }

            switch (e.Status)
            {
                case ConsolidatedReportStatus.BeginSeriesImagesGeneration:
                    _progressBar.IsIndeterminate = false;
                    // Example: CurrentCount 3 and TargetCount 4 give 0.75. The bar then shows 75,
                    // and the text is formatted as a whole percentage of about 75% in the current
                    // culture's style.
                    double updatedValue = (double)e.CurrentCount / e.TargetCount;
                    _progressBar.Value = updatedValue*100;
                    StatusText = string.Format("{0:p0}", updatedValue);
                    // Pumps pending messages so the updated bar and text are drawn before control
                    // returns to the workflow.
                    System.Windows.Forms.Application.DoEvents();
                    break;
                case ConsolidatedReportStatus.Completed:
                    // Closing is allowed from here on, both for the automatic close and for the
                    // user's later choice.
                    OkayToClose = true;
                    if (_autoCloseOnCompleted)
                    {
                        Close();
                    }
                    else
                    {
                        _progressBar.Value = 100;
                        StatusText = "Report saved to {N}".Localize(e.FilePath);
                        if (_auxChild != null)
                        {
                            _auxChild.Visibility = Visibility.Visible;
                            // The Yes/No panel replaces the OK button, so the user has to decide
                            // whether the job resumes.
                            _okBtn.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            _okBtn.IsEnabled = true;
                        }
                    }
                    break;
                case ConsolidatedReportStatus.Failed:
                    OkayToClose = true;
                    Close();
                    break;
            }
        }

        protected override void OnOKClick()
        {
            Close();
        }

        protected override void OnClosed()
        {
            // Detaching the handler stops the workflow from holding this dialog and from sending
            // events to a closed window.
            if(_jobWorkflow!=null)
                _jobWorkflow.ReportProgressUpdated -= workflow_ReportProgressUpdated;
            if (_quickTestWorkflow != null)
                _quickTestWorkflow.ReportProgressUpdated -= workflow_ReportProgressUpdated;
        }

        public bool ResumeJob { get; private set; } //During the final report generation error dialog box, the operator can decide whether to abort the job or not.
    }
}
