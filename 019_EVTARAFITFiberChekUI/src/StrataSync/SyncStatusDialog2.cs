/*
 * Shows StrataSync progress in a status dialog. A CallbackHelper hands out a callback delegate,
 * and each call raises SyncStatusEvent, which the dialog handles. The handler moves the work to
 * the UI thread and turns the status and result into text, an icon and a progress value. Pressing
 * Cancel only sets a flag that goes back to the caller through the next callback's arguments.
 * Closing the dialog disposes the helper, which drops its subscribers.
 */
using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.FiberChek.UI.StrataSync
{
	public class SyncStatusDialog2 : CommonStatusDialog
	{
		private CallbackHelper _callbackHelper;
        /// <summary>
        /// Set by the Cancel button and reported to the sync code only through e.Cancel on the next
        /// status callback.
        /// </summary>
        private bool _cancel;

        internal SyncStatusDialog2(CallbackHelper callbackHelper)
		{
			StatusText = "Initializing...".Localize() + Environment.NewLine;
			_statusLabel.TextAlignment = System.Windows.TextAlignment.Center;
			Title = "StrataSync";
			SizeToContent = System.Windows.SizeToContent.Height;
            // Scales the base width by the GlobalUIScaling resource when it is a double; a scale
            // of 1.5 gives 525.
            var scaling = TryFindResource("GlobalUIScaling");
            if (scaling != null && scaling is Double)
            {
                Width = 350.0 * (double) scaling;
            }
            else
            {
                Width = 350.0;
            }
		   
            _progressBar.IsIndeterminate = true;
			// Subscribed before the helper is stored; the subscription is removed only when the
			// helper is disposed on close.
			callbackHelper.SyncStatusEvent += model_SSStatusUpdated;
			_callbackHelper = callbackHelper;
		}

        protected override void OnCancelClick()
        {
            _cancel = true;
        }

        void model_SSStatusUpdated(SyncEventArgs e)
        {
            // Written before marshalling, so the calling thread sees the cancel request in the
            // same args without waiting for the UI update.
            e.Cancel = _cancel;
            // call on Dispatcher Thread
            if (!Dispatcher.CheckAccess())
            {
                // Posts instead of blocking, so the sync thread keeps running while the dialog
                // re-runs this handler on its own thread.
                Dispatcher.BeginInvoke((Action<SyncEventArgs>)model_SSStatusUpdated, e);
                return;
            }

            switch (e.Status)
            {
                case SyncStatus2.PreparingFiles:
                    StatusText = "Preparing files...".Localize() + Environment.NewLine;
                    _progressBar.IsIndeterminate = true;
                    break;
                case SyncStatus2.Initializing:
                    StatusText = "Initializing...".Localize() + Environment.NewLine;
                    _progressBar.IsIndeterminate = true;
                    break;
                case SyncStatus2.UploadingFiles:
                    _progressBar.IsIndeterminate = false;
                    // Skipped when the total is zero, which avoids dividing by zero.
                    if (e.TotalUploadCount > 0)
                    {
                        // Shows the next file's index capped at the total; with 2 of 5 done it
                        // reads file 3 of 5 at 40 percent, and with 5 of 5 it reads file 5 of 5 at
                        // 100.
                        StatusText = "Uploading file {#1} of {#2}".Localize(Math.Min(e.TotalUploadCount, e.CurrentUploadCount + 1), e.TotalUploadCount);
                        _progressBar.Value = 100.0 * e.CurrentUploadCount / e.TotalUploadCount;
                    }

                    if (e.CurrentDevice != null &&  e.CurrentFileName != null)
                    {
                        // Adds a second line with the device ID and file name; otherwise a blank
                        // line keeps the text height stable.
                        StatusText += string.Format("{0}{1}/{2}", Environment.NewLine, e.CurrentDevice.UniqueID, e.CurrentFileName);
                    }
                    else
                    {
                        StatusText += Environment.NewLine;
                    }
                    break;
                case SyncStatus2.Done:
                    switch (e.Result)
                    {
                        case SyncResult2.Success:
                            StatusText = "Sync Successful".Localize();
                            _progressBar.Value = 100;
                            break;
                        case SyncResult2.Success_InHoldingBin:
                            // Reads the device's model and serial number, so this result expects
                            // CurrentDevice to be present.
                            StatusText = "InHoldingBinMessage".Localize(e.CurrentDevice.Model + " " + e.CurrentDevice.SerialNo);
                            StatusIconType = IconType.Warning;
                            break;
                        case SyncResult2.UserCancelled:
                            StatusText = "Cancelled".Localize();
                            break;
                        case SyncResult2.NeedsLogin:
                            StatusText = "SSError_NeedsLogin".Localize();
                            StatusIconType = IconType.Error;
                             break;
                        case SyncResult2.Error_NoInternet:
                            StatusText = "SSError_NoInternet".Localize();
                            StatusIconType = IconType.Error;
                            break;
                        case SyncResult2.Error_LostConnection:
                            StatusText = "SSError_LostConnection".Localize();
                            StatusIconType = IconType.Error;
                            break;
                        case SyncResult2.Error_ServerError:
                            StatusText = "SSError_ServerError".Localize();
                            StatusIconType = IconType.Error;
                            break;
                        case SyncResult2.Unknown:
                        case SyncResult2.Error_Other:
                            StatusText = "Unknown Error".Localize();
                            StatusIconType = IconType.Error;
                                break;
                        default:
                            StatusText = "Unknown Error".Localize();
                            StatusIconType = IconType.Error;
                                break;
                    }
                    // Every Done result ends here: it stops the animation, allows closing, enables
                    // OK and hides Cancel.
                    StatusText += Environment.NewLine;
                    _progressBar.IsIndeterminate = false;
                    _okayToClose = true;
                    _okBtn.IsEnabled = true;
                    _cancelBtn.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }
        }

        protected override void OnOKClick()
        {
            Close();
        }
        
        protected override void OnClosed()
        {
            base.OnClosed();
            // Clears the helper's event so later callbacks from the sync code no longer reach this
            // closed dialog.
            _callbackHelper.Dispose();
        }

        /// <summary>
        /// Separates the sync code from the dialog. The sync code receives only the delegate from
        /// GetCallback, and the dialog subscribes to the event.
        /// </summary>
        internal class CallbackHelper : IDisposable
        {
            public event Action<SyncEventArgs> SyncStatusEvent;

            public CallbackHelper()
            {
            }

            void RaiseEvent(SyncEventArgs args)
            {
                // With no subscriber, such as after Dispose, a callback does nothing.
                if (SyncStatusEvent != null)
                {
                    SyncStatusEvent(args);
                }
            }

            public Action<SyncEventArgs> GetCallback()
            {
                return RaiseEvent;
            }

            public void Dispose()
            {
                SyncStatusEvent = null;
            }
        }
    }
}
