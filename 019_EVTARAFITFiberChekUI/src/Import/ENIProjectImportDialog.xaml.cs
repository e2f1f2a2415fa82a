/*
 * Modal window that imports one or more named projects in sequence through a shared import
 * workflow and shows progress for each. The constructor subscribes to the workflow's progress and
 * name-conflict events and prepares the first project, and loading the window starts the import.
 * Progress events update the labels, bar and table, and the OK button either moves on to the next
 * project or closes. Cancel requests sit in fields and reach the workflow through each progress
 * event's operation, and closing is refused until the final import has finished.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.FiberChek.Application;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    /// <summary>
    /// Interaction logic for ENIProjectImportDialog.xaml
    /// </summary>
    public partial class ENIProjectImportDialog : CustomWindow
    {
        public static ProjectImportStatus Importing = ProjectImportStatus.Importing;
        public static ProjectImportStatus Complete = ProjectImportStatus.Complete; 
        public static ProjectImportStatus Error = ProjectImportStatus.Error;
        public static ProjectImportStatus CompleteWithError = ProjectImportStatus.CompleteWithError;

        private IENIProjectImportWorkflow _workflow;
        private INotificationService _noteSvc;
        private IMessageBoxService _msgBoxSvc;
        private int _progressBarTotal;
        /// <summary>
        /// Checked in OnClosing and set true only when an operation finishes and it is the last
        /// project or all remaining projects were cancelled.
        /// </summary>
        private bool _okayToClose;
        /// <summary>
        /// Copied into the operation's Cancel flag on every progress event, which is how a cancel
        /// click reaches the workflow.
        /// </summary>
        private bool _cancelCurProject;
        private IList<string> _projectNames;
        private int _curProjIndex = -1;
        private bool _cancelAllProjects;

        public ENIProjectImportDialog(
            IENIProjectImportWorkflow workflow,
            string projectName,
            INotificationService noteSvc,
            IMessageBoxService msgBoxSvc)
            : this(workflow, new[] { projectName }, noteSvc, msgBoxSvc)
        {
        }

        public ENIProjectImportDialog(
            IENIProjectImportWorkflow workflow,
            IList<string> projectNames,
            INotificationService noteSvc,
            IMessageBoxService msgBoxSvc)
        {
            InitializeComponent();

            _workflow = workflow;
            _projectNames = projectNames;
            _noteSvc = noteSvc;
            _msgBoxSvc = msgBoxSvc;
            workflow.ImportProgressUpdated += workflow_ImportProgressUpdated;
            workflow.ImportFileConflict += workflow_ImportFileConflict;
            this.Loaded += this_Loaded;

            // Each measurement type the selected device doesn't support has its grid row collapsed
            // to zero height. With no selected device, every row stays.
            if (_workflow.SelectedDevice != null)
            {
                var appSupport = _workflow.SelectedDevice.Device.GetAppSupport();
                if (!appSupport.BBPow)
                {
                    opmRow.Height = new GridLength(0);
                }
                if (!appSupport.PON)
                {
                    ponRow.Height = new GridLength(0);
                }
                if (!appSupport.Loss)
                {
                    lossRow.Height = new GridLength(0);
                }
                if (!appSupport.ReturnLoss)
                {
                    rlossRow.Height = new GridLength(0);
                }
                if (!appSupport.Tier1)
                {
                    tier1Row.Height = new GridLength(0);
                }
            }

            InitProject();
        }

        internal bool UnexpectedError { get; set; }

        private void InitProject()
        {
            // The index starts at -1, so the first call moves it to 0. Another name must remain,
            // or indexing past the end of _projectNames fails, and okBtn_Click checks this before
            // calling.
            _curProjIndex++;
            var project = _projectNames[_curProjIndex];
            if (_projectNames.Count > 1)
            {
                // For example, the second of three projects has index 1 and shows as "2 of 3".
                _xOfyLbl.Text = "Importing project {#1} of {#2}".Localize(_curProjIndex + 1, _projectNames.Count);
            }
            else
            {
                _xOfyRow.Height = new GridLength(0);
            }
            _nameLbl.Text = project;
            _statusLbl.Text = "Importing...".Localize();
            // Flags are reset per project so that a cancel of the previous project does not carry
            // over.
            _okayToClose = false;
            _cancelCurProject = false;
            _cancelBtn.Visibility = Visibility.Visible;
            _cancelBtn.IsEnabled = true;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the first import once the window has loaded, deferred through the dispatcher
            // instead of running inside the constructor.
            Dispatcher.DelayInvoke(ImportCurProject, 750);
        }

        private void ImportCurProject()
        {
            var busyItem = _noteSvc.PostBusyItem("ENIImportWorkflow.ImportProject");
            PseudoWaitHandle.RunAndWait(() => _workflow.ImportProject(_projectNames[_curProjIndex]));
            busyItem.Dismiss();
        }

        private void workflow_ImportProgressUpdated(object sender, ProjectImportEventArgs e)
        {
            // Progress can arrive from another thread. The synchronous Invoke reruns this handler
            // on the UI thread and holds the raising call until it returns, so the Cancel value
            // set below is in place first.
            if (!this.Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<object, ProjectImportEventArgs>(workflow_ImportProgressUpdated), sender, e);
                return;
            }

            var op = e.ImportOperation;

            // A cancel click reaches the workflow only through the next progress event's
            // operation.
            op.Cancel = _cancelCurProject;

            if (op.IsDone)
            {
                _cancelBtn.Visibility = Visibility.Collapsed;
                _cancelBtn.IsEnabled = false;

                // With three names, closing becomes allowed only when index 2 finishes, unless all
                // remaining projects were cancelled.
                _okayToClose = _curProjIndex == _projectNames.Count - 1 || _cancelAllProjects;
                _okBtn.Visibility = Visibility.Visible;
                _okBtn.IsEnabled = true;
            }

            switch (op.Status)
            {
                case ProjectImportStatus.Complete:
                    _statusLbl.Text = "Finished".Localize();
                    break;
                case ProjectImportStatus.Cancelled:
                    _statusLbl.Text = "Cancelled".Localize();
                    break;
                case ProjectImportStatus.CompleteWithError:
                    _statusLbl.Text = "Finished with errors".Localize();
                    // The failure list is shown at Background priority, so the message box opens
                    // after this handler returns instead of inside it.
                    Dispatcher.BeginInvoke(new Action<IList<string>>(OnCompleteWithErrors), System.Windows.Threading.DispatcherPriority.Background, op.FailedImports);
                    break;
                case ProjectImportStatus.Error:
                    _statusLbl.Text = "Unexpected Error".Localize();
                    UnexpectedError = true;
                    Dispatcher.BeginInvoke(new Action(OnUnexpectedError), System.Windows.Threading.DispatcherPriority.Background);
                    break;
            }

            // The first event for a new operation only records its target total and rebinds the
            // window. Later events for the same operation move the bar.
            if (this.DataContext != op)
            {
                _progressBarTotal = GetTargetTotal(op);
                this.DataContext = op;
            }

            else
            {
                var completedTotal = GetCompletedTotal(op);
                if (_progressBarTotal > 0)
                {
                    // Example: a target of 40 and 10 completed give 25. A zero target shows the
                    // bar full instead of dividing by zero.
                    _progressBar.Value = 100.0 * ((double)completedTotal / _progressBarTotal);
                }
                else
                {
                    _progressBar.Value = 100.0;
                }
                // The operation stays the DataContext, so the text and content bindings in the
                // table are refreshed by hand to re-read its counts.
                foreach (var bindingTarget in _tableGrid.VisualChildren().OfType<FrameworkElement>())
                {
                    var bindingExp = BindingOperations.GetBindingExpressionBase(bindingTarget, TextBlock.TextProperty);
                    if (bindingExp != null)
                    {
                        bindingExp.UpdateTarget();
                    }
                    bindingExp = BindingOperations.GetBindingExpressionBase(bindingTarget, ContentControl.ContentProperty);
                    if (bindingExp != null)
                    {
                        bindingExp.UpdateTarget();
                    }
                }
            }

        }

        /// <summary>
        /// Every inspection, captured image, Tier1 and Tier1MFR record is one unit. OPM, PON, Loss
        /// and Return Loss add one unit per type that has any target. For example, 5 inspections, 3
        /// images and 12 OPM records give 9.
        /// </summary>
        private static int GetTargetTotal(ProjectImportOperation op)
        {
            var total = op.InspectionCounts.Target + op.CapturedImageCounts.Target
                + op.Tier1RecordCounts.Target + op.Tier1MFRRecordCounts.Target;
            if (op.OPMRecordCounts.Target > 0) total++;
            if (op.PONRecordCounts.Target > 0) total++;
            if (op.LossRecordCounts.Target > 0) total++;
            if (op.ReturnLossRecordCounts.Target > 0) total++;
            return total;
        }

        /// <summary>
        /// Mirrors GetTargetTotal using imported plus skipped items, so a measurement type counts
        /// its single unit as soon as any of its records is done. The two methods must stay in step
        /// for the bar to end at 100.
        /// </summary>
        private static int GetCompletedTotal(ProjectImportOperation op)
        {
            var total = op.InspectionCounts.Imported + op.InspectionCounts.Skipped
                + op.CapturedImageCounts.Imported + op.CapturedImageCounts.Skipped
                + op.Tier1RecordCounts.Imported + op.Tier1RecordCounts.Skipped
                + op.Tier1MFRRecordCounts.Imported + op.Tier1MFRRecordCounts.Skipped;
            if (op.OPMRecordCounts.Imported + op.OPMRecordCounts.Skipped > 0) total++;
            if (op.PONRecordCounts.Imported + op.PONRecordCounts.Skipped > 0) total++;
            if (op.LossRecordCounts.Imported + op.LossRecordCounts.Skipped > 0) total++;
            if (op.ReturnLossRecordCounts.Imported + op.ReturnLossRecordCounts.Skipped > 0) total++;
            return total;
        }

        private void workflow_ImportFileConflict(object sender, NameConflictEventArgs e)
        {
            // The synchronous Invoke matters because the workflow reads the resolution from e once
            // the event returns.
            if (!this.Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<object, NameConflictEventArgs>(workflow_ImportFileConflict), sender, e);
                return;
            }
            // The modal conflict dialog blocks until the user chooses, and its resolution and
            // repeat choice are copied back onto the event args.
            ImportFileConflictDialog dlg = new ImportFileConflictDialog();
            dlg.FileName = e.Name;
            dlg.FileNameRenamed = e.NameRenamed;
            dlg.RemainingConflictCount = e.RemainingConflictCount;
            dlg.Owner = this;
            dlg.ShowDialog();
            e.Resolution = dlg.Resolution;
            e.RepeatResolution = dlg.RepeatResolution;
            // A CancelAll choice asks about the remaining projects only when more follow.
            // Answering Yes sets both cancel flags.
            if (e.Resolution == NameConflictResolution.CancelAll
                && _curProjIndex < _projectNames.Count - 1
                && MessageBox.Show(this, "Do you want to cancel all remaining projects?".Localize(), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _cancelCurProject = _cancelAllProjects = true;
            }
        }

        private void OnUnexpectedError()
        {
            _msgBoxSvc.Show(
                "An unexpected error occurred during import.".Localize(),
                "",
                MessageBoxResponse.Ok,
                MessageBoxType.Error);
        }

        private void OnCompleteWithErrors(IList<string> failedItems)
        {
            var message = "The following files failed to import:".Localize() + "\r\n\r\n" + string.Join("\r\n", failedItems);
            _msgBoxSvc.Show(
                message,
                "",
                MessageBoxResponse.Ok,
                MessageBoxType.Error);
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same condition as _okayToClose. The window closes after the last project or a
            // cancel-all; otherwise the next name is prepared and its import is queued at
            // Background priority.
            if (_curProjIndex == _projectNames.Count - 1 || _cancelAllProjects)
            {
                Close();
            }
            else
            {
                InitProject();
                this.Dispatcher.BeginInvoke(new Action(ImportCurProject), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flag reaches the workflow on the next progress event. If more projects remain,
            // the user may also cancel all of them.
            _cancelCurProject = true;
            if (_curProjIndex < _projectNames.Count - 1
                && MessageBox.Show(this, "Do you want to cancel all remaining projects?".Localize(), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _cancelAllProjects = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Set after base.OnClosing so that every close attempt, including the title-bar
            // button, is refused until _okayToClose is true.
            e.Cancel = !_okayToClose;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unsubscribing drops the workflow's references to this window. The view passes the
            // same workflow to each new dialog, so old handlers would otherwise keep running.
            _workflow.ImportProgressUpdated -= workflow_ImportProgressUpdated;
            _workflow.ImportFileConflict -= workflow_ImportFileConflict;
        }
    }
}
