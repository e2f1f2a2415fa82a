/*
 * Shows progress for a job import or export in a status dialog by listening to the workflow
 * manager's progress events. Both the import and the export event are subscribed whatever the
 * direction; the flag only picks the title and node name. Each event is marshaled onto the UI
 * thread synchronously, so the sender waits while the dialog updates and can read back a cancel
 * request set on the event arguments. Cancel only sets a flag that the next progress event turns
 * into e.Cancel; the finished and cancelled states then enable OK, which closes the dialog, and
 * closing removes the handlers.
 */
using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.UI.Jobs
{
    public class ImportAndExportJobStatusDialog : CommonStatusDialog
    {
        private readonly IJobWorkflowManager _jobWorkflowMgr;
        /// <summary>
        /// Set by the Cancel button and read on each progress event.
        /// </summary>
        private bool _cancel;

        public ImportAndExportJobStatusDialog(IJobWorkflowManager jobWorkflowMgr, bool isImport)
        {
            _okayToClose = false;

            _jobWorkflowMgr = jobWorkflowMgr;
            _jobWorkflowMgr.ExportJobProgress += jobWorkflowMgr_ExportJobProgress;
            _jobWorkflowMgr.ImportJobProgress += jobWorkflowMgr_ImportJobProgress;

            if (isImport)
            {
                Title = "Importing Job".Localize();
                FTreeProps.SetNodeName(this, "ImportJobDialog");
            }
            else
            {
                Title = "Exporting Job".Localize();
                FTreeProps.SetNodeName(this, "ExportJobDialog");
            }

            FTreeProps.SetIsRootNode(this, true);
        }

        private void jobWorkflowMgr_ExportJobProgress(object sender, ExportJobProgressEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Dispatcher.Invoke blocks the raising thread until this handler has run on the UI
                // thread, so a cancel set below is visible to the sender when the event returns.
                Dispatcher.Invoke((EventHandler<ExportJobProgressEventArgs>)jobWorkflowMgr_ExportJobProgress, sender, e);
                return;
            }

            // Cancellation travels back through the event args, so it takes effect only when the
            // next progress event arrives.
            if (_cancel)
            {
                e.Cancel = true;
            }

            switch (e.Status)
            {
                case ExportJobStatus.Zipping:
                    {
                        StatusText = "Preparing files...".Localize();

                        // NaN means no fraction is known, so the bar switches to indeterminate;
                        // otherwise the fraction is scaled to percent, for example 0.42 shows as
                        // 42.
                        if (double.IsNaN(e.FractionCompleted))
                        {
                            _progressBar.IsIndeterminate = true;
                        }
                        else
                        {
                            _progressBar.IsIndeterminate = false;
                            _progressBar.Value = e.FractionCompleted * 100;
                        }
                        break;
                    }
                // Finished and Cancelled both end the dialog the same way: closing allowed, Cancel
                // hidden, OK enabled.
                case ExportJobStatus.Finished:
                    {
                        _progressBar.Value = 100;
                        StatusText = "Finished".Localize();
                        OkayToClose = true;
                        _cancelBtn.Visibility = System.Windows.Visibility.Collapsed;
                        _okBtn.IsEnabled = true;
                        break;
                    }
                case ExportJobStatus.Cancelled:
                    {
                        StatusText = "Canceled".Localize();
                        OkayToClose = true;
                        _cancelBtn.Visibility = System.Windows.Visibility.Collapsed;
                        _okBtn.IsEnabled = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void jobWorkflowMgr_ImportJobProgress(object sender, ImportJobProgressEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((EventHandler<ImportJobProgressEventArgs>)jobWorkflowMgr_ImportJobProgress, sender, e);
                return;
            }

            if (_cancel)
            {
                e.Cancel = true;
            }

            // Mirrors the export handler, with Unzipping in place of Zipping.
            switch (e.Status)
            {
                case ImportJobStatus.Unzipping:
                    {
                        StatusText = "Preparing files...".Localize();

                        if (double.IsNaN(e.FractionCompleted))
                        {
                            _progressBar.IsIndeterminate = true;
                        }
                        else
                        {
                            _progressBar.IsIndeterminate = false;
                            _progressBar.Value = e.FractionCompleted * 100;
                        }
                        break;
                    }
                case ImportJobStatus.Finished:
                    {
                        _progressBar.Value = 100;
                        StatusText = "Finished".Localize();
                        OkayToClose = true;
                        _cancelBtn.Visibility = System.Windows.Visibility.Collapsed;
                        _okBtn.IsEnabled = true;
                        break;
                    }
                case ImportJobStatus.Cancelled:
                    {
                        StatusText = "Canceled".Localize();
                        OkayToClose = true;
                        _cancelBtn.Visibility = System.Windows.Visibility.Collapsed;
                        _okBtn.IsEnabled = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Unsubscribing here stops the manager from keeping the closed dialog alive through its
        /// handler references.
        /// </summary>
        protected override void OnClosed()
        {
            if (_jobWorkflowMgr != null)
            {
                _jobWorkflowMgr.ExportJobProgress -= jobWorkflowMgr_ExportJobProgress;
                _jobWorkflowMgr.ImportJobProgress -= jobWorkflowMgr_ImportJobProgress;
            }
        }

        /// <summary>
        /// Only records the request and allows closing; the job keeps running until its next
        /// progress event sees the flag.
        /// </summary>
        protected override void OnCancelClick()
        {
            _cancel = true;
            _okayToClose = true;
        }

        protected override void OnOKClick()
        {
            Close(); 
        }
    }
}
