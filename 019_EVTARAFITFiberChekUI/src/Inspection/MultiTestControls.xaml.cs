/*
 * Drives the job buttons of the inspection screen. The start, report and job buttons each open a
 * context menu, and the menu items run dialogs whose results are handed to the
 * IJobWorkflowManager. Starting and resuming jobs, including resuming a freshly imported one, are
 * queued on the dispatcher at Background priority rather than run inside the click handler. Export
 * runs on a thread-pool thread and import goes through PseudoWaitHandle.RunAndWait, each behind a
 * busy item from the notification service. The manager's Started progress events open a status
 * dialog on the UI thread, while cancel and finish act through commands on the IJobWorkflow held
 * in Model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Threading;

using Microsoft.Practices.Prism.Regions;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons.Threading;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;


using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.NEW;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.UI.Jobs;

using EVTARA.FIT.Logging;
using IJobWorkflow = EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow;
using Window = System.Windows.Window;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for MultiTestControls.xaml
    /// </summary>
    public partial class MultiTestControls : UserControl
    {
        /// <summary>
        /// Creates a new instance of MultiTestControls
        /// </summary>
        /// <param name="jobWorkflow">An IJobWorkflow which this MultiTestControls will be bound to.
        /// The IJobWorkflow may be null.</param>
        /// <param name="jobWorkflowMgr">An IJobWorkflowManager that will be used to start, resume, import and export jobs.</param>
        /// <param name="eventScope">An IEventScope.</param>
        public MultiTestControls(IJobWorkflow jobWorkflow,
                                 IJobWorkflowManager jobWorkflowMgr,
                                 IEventScope eventScope,
                                 IMessageBoxService msgBoxSvc,
                                 IFileDialogService fileDialogSvc,
                                 INotificationService noteSvc,
                                 IRegionManager regionMgr,
                                 IUserInfoStore userInfoStore)
        {
            ReferenceCounter.AddReference(this);

            InitializeComponent();
            // Model also becomes the DataContext, so the XAML bindings follow the workflow passed
            // in, which may be null.
            Model = jobWorkflow;

            _jobWorkflowMgr = jobWorkflowMgr;
            // Subscribed here for the life of the control, so any export or import started through
            // this manager opens a status dialog owned by this control's window.
            _jobWorkflowMgr.ExportJobProgress += jobWorkflowMgr_ExportJobProgress;
            _jobWorkflowMgr.ImportJobProgress += jobWorkflowMgr_ImportJobProgress;

            _msgBoxService = msgBoxSvc;
            _userInfoStore = userInfoStore;
            _fileDialogSvc = fileDialogSvc;
            _noteSvc = noteSvc;

            // The menus are opened by setting IsOpen from the click handlers, so each is given its
            // button as PlacementTarget to position it next to that button.
            _startBtnContextMenu.PlacementTarget = _startBtn;
            _reportBtnContextMenu.PlacementTarget = _reportBtn;
            _jobBtnContextMenu.PlacementTarget = _jobBtn;

            // The Dralevo edition hides the report button and the save-and-close item and shows
            // the finish-job item instead.
            if (FCProEnvironment.IsDralevoEdition)
            {
                _reportBtn.Visibility = Visibility.Collapsed;
                _saveAndCloseMI.Visibility = Visibility.Collapsed;
                _finishJobMI.Visibility = Visibility.Visible;
            }
        }

        private void OnReportArchived(CATEventArgs<string> e)
        {
            // The cast requires Model to implement IWorkflow; only the selected workflow reacts.
            if (!((IWorkflow)Model).IsSelected)
                return;

            _commentsTxtBx.Text = string.Empty;
            Window win = Window.GetWindow(this);
            // Making the window itself the focused element in its focus scope moves logical focus
            // out of the just-cleared comments box.
            System.Windows.Input.FocusManager.SetFocusedElement(win, win);
        }

        public IJobWorkflow Model
        {
            get { return _model; }
            set
            {
                // DataContext is reassigned only when a different workflow is set, so setting the
                // same instance does not rebind.
                if (_model != value)
                {
                    _model = value;
                    DataContext = value;
                }
            }
        }

        internal bool HighlightTestBtn
        {
            // Wraps the ImageButton attached IsHighlighted property of the test button.
            get { return ImageButton.GetIsHighlighted(_testBtn); }
            set { ImageButton.SetIsHighlighted(_testBtn, value); }
        }

        #region Event handlers
        #region Common button events
        private void retestBtn_PreviewClick(object sender, RoutedEventArgs e)
        {
            if (Model != null && Model.IsInspected)
            {
                // Only when a result already exists: answering No marks the preview as handled,
                // which stops the retest click; any other answer lets it through.
                e.Handled = _msgBoxService.Show("DiscardTestWarning".Localize(),
                                                MessageBoxResponse.Yes | MessageBoxResponse.No, 
                                                MessageBoxType.Question) == MessageBoxResponse.No;
            }
        }
        #endregion

        #region Start/New/Resume button event handlers
        private void startBtn_Click(object sender, RoutedEventArgs e)
        {
            _startBtnContextMenu.IsOpen = true;
        }

        private void newJobMI_Click(object sender, RoutedEventArgs e)
        {
            _startBtnContextMenu.IsOpen = false;
            // The same label provider backs the dialog and the new job, so the labels it offers
            // match the ones the job uses.
            DefaultTestLabelProvider labelProvider = new DefaultTestLabelProvider(_userInfoStore);
            StartJobDialog dlg = new StartJobDialog(labelProvider);
            UserInfo userInfo = _userInfoStore.GetUserInfo();
            dlg.OperatorEmail = userInfo.OperatorEmailField.Value;
            // The dialog is owned by the nearest Window ancestor, or by none if the control is not
            // yet in a window.
            dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            if (dlg.ShowDialog() == true)
            {
                // The fiber name base is saved only when it changed; in the Dralevo edition a
                // changed operator email is saved too, so both changes mean two PutUserInfo calls.
                if (dlg.FiberNameBase != userInfo.FiberID.Name)
                {
                    userInfo.FiberID.Name = dlg.FiberNameBase;
                    _userInfoStore.PutUserInfo(userInfo);
                }
                if (FCProEnvironment.IsDralevoEdition && (dlg.OperatorEmail != userInfo.OperatorEmailField.Value))
                {
                    userInfo.OperatorEmailField.Value = dlg.OperatorEmail;
                    _userInfoStore.PutUserInfo(userInfo);
                }
                string jobName = dlg.JobName;

                // jobName is copied to a local before queuing; Background priority lets this
                // handler return and higher-priority dispatcher work run before the job starts.
                Dispatcher.BeginInvoke((Action)(() => _jobWorkflowMgr.StartNewJob(jobName, (ITestLabelProvider)labelProvider)),
                                       DispatcherPriority.Background);
            }
        }

        private void newJobFromDefintionMI_Click(object sender, RoutedEventArgs e)
        {
            _startBtnContextMenu.IsOpen = false;
            StartJobFromDefinitionDialog dlg = new StartJobFromDefinitionDialog();

            UserInfo userInfo = _userInfoStore.GetUserInfo();
            dlg.OperatorEmail = userInfo.OperatorEmailField.Value;
            // The dialog offers the job definitions the manager reports; the chosen one is passed
            // unchanged to StartNewJob.
            dlg.AvailableJobDefinitions = _jobWorkflowMgr.GetLabelGridProviders();
            
            dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            if (dlg.ShowDialog() == true)
            {
                if (FCProEnvironment.IsDralevoEdition && (dlg.OperatorEmail != userInfo.OperatorEmailField.Value))
                {
                    userInfo.OperatorEmailField.Value = dlg.OperatorEmail;
                    _userInfoStore.PutUserInfo(userInfo);
                }
                string jobName = dlg.JobName;
                IJobDefinition jobDef = dlg.SelectedJobDefinition;

                Dispatcher.BeginInvoke((Action)(() => _jobWorkflowMgr.StartNewJob(jobName, jobDef)),
                                       DispatcherPriority.Background);
            }
        }

        private void resumeJobMI_Click(object sender, RoutedEventArgs e)
        {
            _startBtnContextMenu.IsOpen = false;
            // The resume dialog receives the manager and the file, notification and message
            // services so it can list and pick jobs itself.
            ResumeJobDialog dlg = new ResumeJobDialog(_jobWorkflowMgr, _fileDialogSvc, _noteSvc, _msgBoxService);
            dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            if (dlg.ShowDialog() == true)
            {
                JobInfo jobInfo = dlg.SelectedJob;

                // Only a confirmed dialog resumes; the chosen JobInfo is captured before the
                // deferred call.
                Dispatcher.BeginInvoke((Action)(() => _jobWorkflowMgr.ResumeExistingJob(jobInfo)),
                                       DispatcherPriority.Background);
            }
        }

        // Don't allow the user to do a right-click hold to pop up context menu.
        void _HandledMouseButtonEvent(object sender, MouseButtonEventArgs e)
        {
            // Marking right-button events handled keeps the button's own menu from opening on a
            // right-click hold.
            e.Handled = true;
        }
        #endregion

        #region Report submenu events
        private void reportBtn_Click(object sender, RoutedEventArgs e)
        {
            _reportBtnContextMenu.IsOpen = true;
        }
        #endregion

        #region Job submenu events
        private void jobBtn_Click(object sender, RoutedEventArgs e)
        {
            _jobBtnContextMenu.IsOpen = true;
        }

        private void exportJobMI_Click(object sender, RoutedEventArgs e)
        {
            FileDialogParams param = new FileDialogParams { Filter = "Zip Files (*.zip)|*.zip" };
            // The suggested name is the last segment of the job's data directory plus .zip, e.g.
            // C:\Jobs\JobA gives JobA.zip.
            param.InitialFileName = Path.GetFileName(Model.DataDirectory) + ".zip";
            string destZipFile = _fileDialogSvc.GetSaveFilePath(param);
            // The directory is read on the UI thread before the work item, so the background
            // export does not touch Model.
            string jobDir = Model.DataDirectory;
            // A null path means the save dialog was cancelled, and nothing is exported.
            if (destZipFile != null)
            {
                BusyItem busyItem = _noteSvc.PostBusyItem("JobWorkflow.ExportJob", null);
                // ExportJob runs on a thread-pool thread so the UI stays responsive; the busy item
                // is dismissed once ExportJob returns.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    _jobWorkflowMgr.ExportJob(jobDir, destZipFile);
                    busyItem.Dismiss();
                });
            }
        }

        private void cancelJobMI_Click(object sender, RoutedEventArgs e)
        {
            // With no tested fibers the job is discarded without asking; otherwise only a Yes
            // answer continues.
            if (Model.TestedFiberCount > 0)
            {
                MessageBoxResponse res = _msgBoxService.Show("CancelGroupWarning".Localize(),
                                                             MessageBoxResponse.Yes | MessageBoxResponse.No,
                                                             MessageBoxType.Question);

                if (res != MessageBoxResponse.Yes)
                    return;
            }

            Model.DiscardJob.Execute();
        }

        private void jobWorkflowMgr_ExportJobProgress(object sender, ExportJobProgressEventArgs e)
        {
            // Only the Started status opens a window; other statuses are ignored here.
            if (e.Status == ExportJobStatus.Started)
            {
                if (!Dispatcher.CheckAccess())
                {
                    // The event can arrive from the thread-pool export, so it is re-raised
                    // synchronously on the UI thread before any window is created.
                    Dispatcher.Invoke(new EventHandler<ExportJobProgressEventArgs>(jobWorkflowMgr_ExportJobProgress), sender, e);
                    return;
                }
                // The false argument selects export mode; the import handler passes true.
                ImportAndExportJobStatusDialog dlg = new ImportAndExportJobStatusDialog(_jobWorkflowMgr, false);
                dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
                // Show is non-modal, so the status dialog stays open alongside the main window.
                dlg.Show();
            }
        }

        private void jobWorkflowMgr_ImportJobProgress(object sender, ImportJobProgressEventArgs e)
        {
            if (e.Status == ImportJobStatus.Started)
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new EventHandler<ImportJobProgressEventArgs>(jobWorkflowMgr_ImportJobProgress), sender, e);
                    return;
                }
                ImportAndExportJobStatusDialog dlg = new ImportAndExportJobStatusDialog(_jobWorkflowMgr, true);
                dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
                dlg.Show();
            }
        }

        private void importJobMI_Click(object sender, RoutedEventArgs e)
        {
            FileDialogParams param = new FileDialogParams { Filter = "Zip Files (*.zip)|*.zip" };
            string srcZipFile = _fileDialogSvc.GetOpenFilePath(param);
            if (srcZipFile != null)
            {
                BusyItem busyItem = _noteSvc.PostBusyItem("JobWorkflow.ImportJob", null);
                JobInfo jobInfo = null;
                // jobInfo is read right after this call, so the code relies on the import having
                // finished when RunAndWait returns.
                PseudoWaitHandle.RunAndWait(() => jobInfo = _jobWorkflowMgr.ImportJob(srcZipFile));
                busyItem.Dismiss();
                // A null JobInfo from the import leaves the current job in place; otherwise the
                // imported job is resumed at Background priority.
                if (jobInfo != null)
                {
                    Dispatcher.BeginInvoke((Action)(() => _jobWorkflowMgr.ResumeExistingJob(jobInfo)),
                                           DispatcherPriority.Background);
                }

            }
        }
        #endregion

        #region Job Management submenu events
        private void finishJobMI_Click(object sender, RoutedEventArgs e)
        {
            // Finishing is left to the workflow's FinishJob command; Model must be set when this
            // item is clicked.
            Model.FinishJob.Execute();
        }

        #endregion

        #endregion

        #region Private data members
        /// <summary>
        /// The services below come from the constructor and are used by the menu handlers; _model
        /// backs the Model property.
        /// </summary>
        IMessageBoxService _msgBoxService;
        IJobWorkflow _model;
        IJobWorkflowManager _jobWorkflowMgr;
        IUserInfoStore _userInfoStore;
        IFileDialogService _fileDialogSvc;
        INotificationService _noteSvc;
        #endregion
    }
}
