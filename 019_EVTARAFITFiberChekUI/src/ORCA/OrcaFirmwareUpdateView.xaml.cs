/*
 * Firmware update view for an ORCA model that drives a FirmwareUpdateStatusDialog from
 * UpdateStatus strings. "Status_Started" opens the dialog, "Closed" asks it to close, and
 * "Status_Finished" is left to the dialog. Any other string is read as a progress fraction.
 */
using System;
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.ORCA;

namespace EVTARA.FIT.FiberChek.UI.ORCA
{
    public class OrcaFirmwareUpdateView : CommonFirmwareUpdateView
    {
        private Window _myWindow;
        /// <summary>
        /// Holds the dialog opened by Status_Started while it is open; the dialog's Closed handler
        /// resets the field to null.
        /// </summary>
        private FirmwareUpdateStatusDialog _dialog;
       
        public OrcaFirmwareUpdateView()
        {
            Loaded += this_Loaded;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            _myWindow = this.FindVisualParent<Window>();
        }

        protected override void OnModelSet()
        {
            _model.UpdateStatus += model_UpdateStatus;
            Unloaded += (o, e) => _model.UpdateStatus -= model_UpdateStatus;
        }

        private void model_UpdateStatus(string status)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string>(model_UpdateStatus), status);
                return;
            }
            if (status == "Status_Started")
            {
                var dlg = new FirmwareUpdateStatusDialog((OrcaFirmwareUpdate)_model);
                dlg.Owner = _myWindow;
                dlg.Show();
                dlg.Closed += (o, e) => _dialog = null;
                _dialog = dlg;
            }
            else if (status == "Status_Finished")
            {
                //the dialog shows the result itself
            }
            else if (status == "Closed")
            {
                // The dialog may refuse this close while its OK button is still disabled.
                if (_dialog != null)
                    _dialog.Close();
            }
            else
            {
                // Progress arrives as a fraction, with 0.0 as the fallback for unparsable text, so
                // "0.25" sets the bar to 25. This branch needs _dialog to have been set by an
                // earlier Status_Started.
                var progress = MiscUtils.TryParseDouble(status, 0.0d);
                _dialog.progressBar.IsIndeterminate = false;
                _dialog.progressBar.Value = progress * 100.0d;
            }
        }
    }
}
