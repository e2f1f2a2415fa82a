/*
 * Shows the device and latest firmware versions for a microscope and opens a non-modal status
 * dialog when an update starts. Once a model arrives through OnModelSet, the view listens to its
 * status and property events. The status handler moves to the UI thread and, on the start status,
 * creates a FirmwareUpdateStatusDialog owned by the window found on Loaded. Both subscriptions are
 * removed when the model reports IsClosed.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
	using Microsoft.Win32;
    using EVTARA.FIT.DotNetCommons.WPFUtils;
    using EVTARA.FIT.FiberChek.Application.Setup;
    using EVTARA.FIT.FiberChek.UI.ORCA;

    public class MicFirmwareUpdateView : CommonFirmwareUpdateView
    {
        Window _myWindow;

        public MicFirmwareUpdateView()
		{
            this.Loaded += new RoutedEventHandler(this_Loaded);
            this._devFWVerTxtBlk.SetupBinding(TextBlock.TextProperty, this, "DataContext.DeviceFirmwareVersion");
            this._latestFWVerTxtBlk.SetupBinding(TextBlock.TextProperty, this, "DataContext.LatestAvailableVersion");
        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            // _myWindow stays null until Loaded, so a dialog opened before then has no owner.
            _myWindow = this.FindVisualParent<Window>();
        }

        protected override void OnModelSet()
        {
            if (_model == null) return;

            _model.UpdateStatus += model_UpdateStatus;
            _model.PropertyChanged += model_PropertyChanged;
        }

        void model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to IsClosed that leaves it true detaches the handlers, so a closed
            // model no longer reaches this view.
            if (e.PropertyName == "IsClosed")
            {
                if (_model.IsClosed)
                {
                    _model.UpdateStatus -= model_UpdateStatus;
                    _model.PropertyChanged -= model_PropertyChanged;
                }
            }
        }

        void model_UpdateStatus(string status)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Status events may come from a worker thread, so the call re-queues itself on the
                // dispatcher with the same status and returns.
                this.Dispatcher.BeginInvoke(new Action<string>(model_UpdateStatus), status);
                return;
            }

            if( status == "Status_Started")
            {
                FirmwareUpdateStatusDialog statusDialog = new FirmwareUpdateStatusDialog(_model);
                statusDialog.Owner = _myWindow;

                statusDialog.Show();
            }
        }
    }
}
