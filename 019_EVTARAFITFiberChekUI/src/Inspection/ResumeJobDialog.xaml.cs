/*
 * Modal dialog listing existing jobs so the user can pick one to resume, import a job from a zip
 * file, or delete one after confirmation. OK, Cancel and row double-click set the dialog result.
 * SelectedJob reads the list's selection. The list is reloaded from the workflow manager after
 * each import or successful delete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for ResumeJobDialog.xaml
    /// </summary>
    public partial class ResumeJobDialog : CustomWindow
    {
        private IJobWorkflowManager _workflowMgr;
        private IFileDialogService _fileDialogSvc;
        private INotificationService _noteSvc;
        private IMessageBoxService _msgBoxSvc;

        public ResumeJobDialog(IJobWorkflowManager workflowMgr, IFileDialogService fileDialogSvc, INotificationService noteSvc, IMessageBoxService msgBoxSvc)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _workflowMgr = workflowMgr;
            _fileDialogSvc = fileDialogSvc;
            // ItemsSource is replaced with a fresh list rather than edited, so reloading after
            // import or delete also resets the selection.
            _existingJobsListBox.ItemsSource = _workflowMgr.GetExistingJobs();
            _noteSvc = noteSvc;
            _msgBoxSvc = msgBoxSvc;
        }

        public JobInfo SelectedJob
        {
            // Null when no row is selected.
            get { return _existingJobsListBox.SelectedItem as JobInfo; }
            set { _existingJobsListBox.SelectedItem = value; }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void dataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            // A null path means the user cancelled the file picker, and nothing is imported.
            var srcZipFile = _fileDialogSvc.GetOpenFilePath(new FileDialogParams{Filter = "Zip Files (*.zip)|*.zip"});
            if (srcZipFile != null)
            {
                BusyItem busyItem = _noteSvc.PostBusyItem("ResumeJobDialog.ImportJob");
                // RunAndWait blocks this handler until the import finishes, while the busy
                // notification is shown.
                PseudoWaitHandle.RunAndWait(() =>
                {
                    _workflowMgr.ImportJob(srcZipFile);
                });
                busyItem.Dismiss();
                _existingJobsListBox.ItemsSource = _workflowMgr.GetExistingJobs();
            }
        }

        private void deleteJobMI_Click(object sender, RoutedEventArgs e)
        {
            OnDeleteJob(SelectedJob);
        }

        private void dataGridRow_KeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine(e.Key);
            // Both Delete and Backspace delete the selected job.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                OnDeleteJob(SelectedJob);
            }
        }

        private void OnDeleteJob(JobInfo jobInfo)
        {
            // A null job is ignored, and the list is reloaded only when the user confirms and the
            // delete succeeds.
            if (jobInfo != null)
            {
                string msg = string.Format("Are you sure you want to delete the job named \"{0}\"?", jobInfo.Name);
                MessageBoxResponse result = _msgBoxSvc.Show(msg, MessageBoxResponse.YES | MessageBoxResponse.NO);
                if (result == MessageBoxResponse.YES)
                {
                    bool success = _workflowMgr.DeleteJob(jobInfo);
                    if (success)
                    {
                        _existingJobsListBox.ItemsSource = _workflowMgr.GetExistingJobs();
                    }
                }
            }
        }
    }
}
