/*
 * Firmware update view for an OPM model. Once the base class supplies a model, it listens to
 * UpdateStatus and, on "Status_Started", opens a FirmwareUpdateStatusDialog owned by the window
 * that contains this view. The dialog handles every later status.
 */
using System;
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    public class OPMFirmwareUpdateView : CommonFirmwareUpdateView
    {
        private Window _myWindow;

        public OPMFirmwareUpdateView()
        {
            Loaded += this_Loaded;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Found on Loaded, so a start status that arrives before loading gives the dialog a
            // null owner and no input blocker.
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
                // The cast requires the model to be an OPMFirmwareUpdate; any other model type
                // throws here.
                var dlg = new FirmwareUpdateStatusDialog((OPMFirmwareUpdate)_model)
                {
                    Owner = _myWindow
                };
                dlg.Show();
            }
        }

    }
}
