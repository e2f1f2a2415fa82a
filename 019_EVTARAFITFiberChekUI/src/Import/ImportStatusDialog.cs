/*
 * Shows the progress and outcome of importing stored data through an ISmartFiberImportWorkflow.
 * The constructor subscribes to ImportStatusUpdated and, when the workflow is also an
 * IOrcaImportWorkflow, to ImportFileConflict; it also records the device selected at that moment.
 * Status events update the text, progress bar and buttons. Conflict events open a modal
 * ImportFileConflictDialog on the UI thread and write the user's choice back into the event
 * arguments. Cancel sets a flag that returns to the workflow with the next Updated event, and
 * closing detaches both handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Diagnostics;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    public class ImportStatusDialog : CommonStatusDialog
    {
        private ISmartFiberImportWorkflow _model;
        private bool _doCancel;
        /// <summary>
        /// Device selected when the dialog opened; the Failed branch compares it by reference with
        /// the current selection to detect a device switch.
        /// </summary>
        private object _importDevice;

        private TextBox _failuresTextBox;

        public ImportStatusDialog(ISmartFiberImportWorkflow model)
        {
            StatusText = "Starting...".Localize();
            Title = "Import Stored Data".Localize();
            _progressBar.IsIndeterminate = true;
            // Holds the list of failed items; stays collapsed until a Failed status, then is shown
            // in place of the progress bar.
            _failuresTextBox = new TextBox
            {
                Margin = new Thickness(0, 20, 0, 20),
                IsReadOnly = true,
                Visibility = Visibility.Collapsed,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MaxHeight = 200
            };
            AuxiliaryChild = _failuresTextBox;

            _model = model;
            _model.ImportStatusUpdated += model_ImportStatusUpdated;
            _importDevice = _model.SelectedDevice;
            // The conflict event exists only on IOrcaImportWorkflow, so other workflows get no
            // conflict handler.
            var deviceImport = model as IOrcaImportWorkflow;
            if (deviceImport != null)
            {
                deviceImport.ImportFileConflict += deviceImport_ImportFileConflict;
            }
            FTreeProps.SetNodeName(this, "ImportStatusDialog");
        }

        void deviceImport_ImportFileConflict(object sender, NameConflictEventArgs e)
        {
            // The event may arrive on a worker thread. Dispatcher.Invoke re-runs this method on
            // the UI thread and blocks the caller until it returns, so the resolution is set
            // before the raising code reads it.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<object, NameConflictEventArgs>(deviceImport_ImportFileConflict),
                                  new[] {sender, e});
                return;

            }
            var dialog = new ImportFileConflictDialog();
            dialog.FileName = e.Name;
            dialog.FileNameRenamed = e.NameRenamed;
            dialog.RemainingConflictCount = e.RemainingConflictCount;
            // Owned by this dialog, so the prompt stays above it while ShowDialog blocks until the
            // user answers.
            dialog.Owner = this;
            dialog.ShowDialog();

            // The user's choice, and whether to repeat it, travel back to the workflow in the
            // event arguments.
            e.Resolution = dialog.Resolution;
            e.RepeatResolution = dialog.RepeatResolution;
        }

        private void model_ImportStatusUpdated(object sender, ImportEventArgs e)
        {
            switch (e.Status)
            {
                case DataOperationStatus.Updated:
                    StatusText = TranslationTables.Lookup("Saved {#1} of {#2}", e.CurrentCount, e.TotalCount);
                    _progressBar.IsIndeterminate = false;
                    int ocaCnt = 0;
                    int smartSetCnt = 0;

                    if (_model != null)
                    {
                        // Progress counts against the total minus the OPM readings: TotalCount 20,
                        // OPMReadingsCount 5 and CurrentCount 6 give 6 of 15, so the bar shows 40.
                        ocaCnt = e.TotalCount - _model.OPMReadingsCount - smartSetCnt;
                    }
                    // A zero or negative denominator leaves the bar unchanged instead of dividing
                    // by zero.
                    if (ocaCnt > 0)
                    {
                        _progressBar.Value = (100.0 * e.CurrentCount) / ocaCnt;
                    }
                    // Hands any pending cancel request back to the workflow on each Updated
                    // notification.
                    e.CancelAll = _doCancel;
                    break;
                case DataOperationStatus.Cancelled:
                    StatusText =  TranslationTables.Lookup("Canceled. {#1} of {#2} items successfully saved.", e.CurrentCount, e.TotalCount);
                    _progressBar.IsIndeterminate = false;
                    _okayToClose = true;
                    _okBtn.IsEnabled = true;
                    _cancelBtn.Visibility = Visibility.Collapsed;
                    break;
                case DataOperationStatus.Completed:
                    _statusLabel.Text = "Finished".Localize();
                    _progressBar.IsIndeterminate = false;
                    _progressBar.Value = 100;
                    _okayToClose = true;
                    _okBtn.IsEnabled = true;
                    _cancelBtn.Visibility = Visibility.Collapsed;
                    break;
                case DataOperationStatus.Failed:
                    StatusIconType = IconType.Error;
                    var abortError = "";
                    if (_model != null)
                    {
                        // Stays true unless an ORCA workflow with a selected device reports it
                        // disconnected, so other workflows abort only on a device switch.
                        bool isConnectedCheck = true;
                        var orca = _model as IOrcaImportWorkflow;
                        if (orca != null && orca.SelectedDevice != null)
                            isConnectedCheck = orca.SelectedDevice.IsConnected;
                        if (_importDevice != _model.SelectedDevice || (_model.SelectedDevice != null && !isConnectedCheck))
                            abortError = "OperationAbortedError".Localize(FCProAppInfo.AppName) + "\n";
                    }

                    string statusText = TranslationTables.Lookup("{#1} of {#2} items successfully saved.{NL}The following items failed:",
                                        e.CurrentCount, e.TotalCount);
                    StatusText = abortError + statusText;
                    _failuresTextBox.Text = string.Join("\n", e.FailedItems.ToArray());
                    _okayToClose = true;
                    _okBtn.IsEnabled = true;
                    _cancelBtn.Visibility = Visibility.Collapsed;
                    _failuresTextBox.Visibility = Visibility.Visible;
                    _progressBar.Visibility = Visibility.Collapsed;
                    break;
            }

        }

        protected override void OnCancelClick()
        {
            // The flag is set first, so an Updated event raised during the cancel call already
            // carries CancelAll.
            _doCancel = true;
            if (_model != null)
                _model.CancelDeleteAllStoredData();
            _cancelBtn.IsEnabled = false;
            System.Windows.Forms.Application.DoEvents();
        }

        protected override void OnOKClick()
        {
            Close();
        }

        protected override void OnClosed()
        {
            // Both handlers are detached so the workflow no longer calls into a closed window;
            // clearing _model makes a repeat close do nothing.
            if (_model != null)
            {
                _model.ImportStatusUpdated -= model_ImportStatusUpdated;
                var deviceImport = _model as IOrcaImportWorkflow;
                if (deviceImport != null)
                {
                    deviceImport.ImportFileConflict -= deviceImport_ImportFileConflict;
                }
                   
            }
            _model = null;
        }
    }
}
