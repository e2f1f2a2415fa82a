/*
 * Status window for an OPM firmware update that reacts to the model's UpdateStatus strings.
 * "Status_BootComplete" moves it from the cancellable phase to the writing phase, and
 * "Status_Finished" shows the translated result and enables OK. While it is shown with an Owner it
 * holds a UserInputBlocker on that owner, and closing releases the blocker and detaches from the
 * model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils.UI;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateStatusDialog.xaml
    /// </summary>
    public partial class FirmwareUpdateStatusDialog : CustomWindow
    {
        private OPMFirmwareUpdate _model;
        private UserInputBlocker _inputBlocker;
       
        public FirmwareUpdateStatusDialog(OPMFirmwareUpdate model)
        {
            InitializeComponent();
            _model = model;
            _model.UpdateStatus += model_UpdateStatus;
            Loaded += this_Loaded;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // A blocker is created only when an owner was assigned before the window loaded;
            // OnClosing disposes it.
            if (Owner != null)
                _inputBlocker = new UserInputBlocker(Owner);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_inputBlocker != null)
                _inputBlocker.Dispose();
            _inputBlocker = null;
            if (_model != null)
                _model.UpdateStatus -= model_UpdateStatus;
            // Clearing _model makes any status still queued on the dispatcher return early at the
            // null check in model_UpdateStatus.
            _model = null;
        }

        private void model_UpdateStatus(string status)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Status events can come from another thread; BeginInvoke re-runs this handler on
                // the UI thread without making the caller wait.
                Dispatcher.BeginInvoke(new Action<string>(model_UpdateStatus), status);
                return;
            }
            if (_model == null)
                return;
            if (status == "Status_BootComplete")
            {
                StatusLbl.Text = "Writing Firmware".Localize();
                // Once writing begins the update can no longer be cancelled here; OK is shown but
                // stays disabled until Status_Finished.
                CancelBtn.Visibility = Visibility.Hidden;
                OKBtn.Visibility = Visibility.Visible;
                OKBtn.IsEnabled = false;

                var ev = new PseudoWaitHandle();
                ev.WaitOne(1000);
            }
            else if (status == "Status_Finished")
            {
                var result = (OPMFirmwareResult)_model.UpdateResult;
                // The result's enum name is the lookup key, so this text comes from
                // TranslationTables rather than from Localize.
                StatusLbl.Text = TranslationTables.Lookup(result.ToString());
                OKBtn.IsEnabled = true;
                progressBar.IsIndeterminate = false;
                progressBar.Value = 100;
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _model.CancelUpdate();
            Close();
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
