/*
 * Status window for an ORCA firmware update. On "Status_Finished" it enables OK, fills the
 * progress bar and shows a localized message for success, lost connection or failure. Closing is
 * refused while OK is disabled. Once closing is allowed, it releases the owner's input blocker and
 * detaches from the model, and OnClosed sets the wait handle that the finished handler waits on.
 */
using System;
using System.ComponentModel;
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils.UI;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.UI.ORCA
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateStatusDialog.xaml
    /// </summary>
    public partial class FirmwareUpdateStatusDialog : CustomWindow
    {
        private CommonFirmwareUpdateModel _model;
        private UserInputBlocker _inputBlocker;
        private PseudoWaitHandle _windowClosedWaitHandle;

        public FirmwareUpdateStatusDialog(CommonFirmwareUpdateModel model)
        {
            InitializeComponent();
            _model = model;
            _model.UpdateStatus += model_UpdateStatus;
            Loaded += this_Loaded;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner != null)
                _inputBlocker = new UserInputBlocker(Owner);

            GetTemplateChild("PART_CloseButton");
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // While OK is disabled, any close attempt is cancelled here before cleanup, including
            // Close from CancelBtn_Click or from the owning view's "Closed" status, so the blocker
            // and the subscription stay in place.
            if (!OKBtn.IsEnabled)
            {
                e.Cancel = true;
                return;
            }
            if (_inputBlocker != null)
                _inputBlocker.Dispose();
            _inputBlocker = null;
            if (_model != null)
                _model.UpdateStatus -= model_UpdateStatus;
            _model = null;
        }

        private void model_UpdateStatus(string status)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Unlike BeginInvoke, Invoke holds the model's thread until this handler has
                // finished on the UI thread. For success or a lost connection, that includes the
                // wait below.
                Dispatcher.Invoke(new Action<string>(model_UpdateStatus), status);
                return;
            }
           
            if (status == "Status_Finished")
            {
                var result = (FirmwareResult)_model.UpdateResult;
                OKBtn.IsEnabled = true;
                progressBar.IsIndeterminate = false;
                progressBar.Value = 100;

                if (result == FirmwareResult.Success)
                {
                    StatusLbl.Text = "Firmware Success".Localize();
                    _windowClosedWaitHandle = new PseudoWaitHandle();
                    // OnClosed sets this handle, so this wait is tied to the window being closed.
                    _windowClosedWaitHandle.WaitOne();
                }
                else if (result == FirmwareResult.ConnectionLost)
                {
                    StatusLbl.Text = "Firmware Connection Lost".Localize();
                    _windowClosedWaitHandle = new PseudoWaitHandle();
                    // This is the same wait as in the success branch.
                    _windowClosedWaitHandle.WaitOne();
                }
                else
                    StatusLbl.Text = "Firmware Failed".Localize();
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

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The handle is null unless a success or lost-connection result created one; setting
            // it releases the wait in model_UpdateStatus.
            if (_windowClosedWaitHandle != null)
                _windowClosedWaitHandle.Set();
        }
    }
}
