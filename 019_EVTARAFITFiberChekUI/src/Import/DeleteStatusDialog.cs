/*
 * Shows the progress and outcome of deleting stored data through an ISmartFiberImportWorkflow. The
 * constructor subscribes to the workflow's DeleteStatusUpdated event and records which device is
 * selected at that moment. Each status event then updates the status text, the progress bar and
 * the buttons. Cancel sets a flag that goes back to the workflow in the next Updated event's
 * arguments, and closing the dialog detaches the handler and drops the workflow reference.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Diagnostics;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    public class DeleteStatusDialog : CommonStatusDialog
    {
        private ISmartFiberImportWorkflow _model;
        private bool _doCancel;
        /// <summary>
        /// Device selected when the dialog opened; the Failed branch compares it by reference with
        /// the current selection to detect a device switch.
        /// </summary>
        private object _importDevice;

        private TextBox _failuresTextBox;

        public DeleteStatusDialog(ISmartFiberImportWorkflow model)
        {
            StatusText = "Starting...".Localize();
            Title = "Delete Stored Data".Localize();
            _progressBar.IsIndeterminate = true;
            // Read-only list of failed items, hidden until a Failed status arrives; capped at 200
            // pixels high, with a scroll bar beyond that.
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
            _model.DeleteStatusUpdated += model_DeleteStatusUpdated;
            _importDevice = _model.SelectedDevice;
            FTreeProps.SetNodeName(this, "DeleteStatusDialog");
        }

        private void model_DeleteStatusUpdated(object sender, ImportEventArgs e)
        {
            switch (e.Status)
            {
                case DataOperationStatus.Updated:
                    StatusText =  TranslationTables.Lookup("Deleted {#1} of {#2}", e.CurrentCount, e.TotalCount);
                    _progressBar.IsIndeterminate = false;
                    int ocaCnt = 0;
                    int smartSetCnt = 0;
                    
                    if (_model != null)
                    {
                        // Progress is measured against the total minus the workflow's OPM
                        // readings: TotalCount 10, OPMReadingsCount 4 and CurrentCount 3 give 3 of
                        // 6, so the bar reads 50.
                        ocaCnt = e.TotalCount - _model.OPMReadingsCount - smartSetCnt;
                    }
                    // When the denominator is zero or negative, the bar keeps its previous value
                    // instead of dividing by zero.
                    if (ocaCnt > 0)
                    {
                        _progressBar.Value = (100.0 * e.CurrentCount) / ocaCnt;
                    }
                    // The cancel request reaches the workflow through the event arguments, so it
                    // takes effect at an Updated notification.
                    e.CancelAll = _doCancel;
                    break;
                case DataOperationStatus.Cancelled:
                    StatusText =  TranslationTables.Lookup("Canceled. {#1} of {#2} items successfully deleted.", e.CurrentCount, e.TotalCount);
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
                        // Defaults to true, so a workflow that is not an IOrcaImportWorkflow, or
                        // that has no device selected, is never treated as disconnected.
                        bool isConnectedCheck = true;
                        if (_model is IOrcaImportWorkflow && ((IOrcaImportWorkflow) _model).SelectedDevice != null)
                            isConnectedCheck = ((IOrcaImportWorkflow) _model).SelectedDevice.IsConnected;
                        // The abort message is prefixed when the selected device is not the one
                        // captured at construction, or when the selected ORCA device reports it is
                        // no longer connected.
                        if (_importDevice != _model.SelectedDevice || (_model.SelectedDevice != null && !isConnectedCheck))
                            abortError = "OperationAbortedError".Localize(FCProAppInfo.AppName) + "\n";
                    }

                   string statusText = TranslationTables.Lookup("{#1} of {#2} items successfully deleted.{NL}The following items failed:",
                                                                 e.CurrentCount, e.TotalCount);
                    StatusText = abortError + statusText;
                    // Each failed item goes on its own line; the text box then takes the progress
                    // bar's place.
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
            // The flag is set before the workflow is called, so an Updated event raised during
            // that call already reports CancelAll.
            _doCancel = true;
            if(_model != null)
                _model.CancelImport();
            _cancelBtn.IsEnabled = false;
            // Processes pending Windows messages right away, so the disabled Cancel button and any
            // queued updates are handled before this returns.
            System.Windows.Forms.Application.DoEvents();
        }

        protected override void OnOKClick()
        {
            Close();
        }

        protected override void OnClosed()
        {
            // Detaching stops status events from reaching a closed window; the null check makes a
            // second close harmless.
            if (_model != null)
                _model.DeleteStatusUpdated -= model_DeleteStatusUpdated;
            _model = null;
        }
    }
}
