/*
 * Status window for a StrataSync run. The model reports progress through a callback, and the
 * dialog turns each status into a localized message, a progress-bar state and, once the run ends,
 * an enabled OK button. CallbackHelper links the two: its GetCallback delegate goes to the sync
 * operation and forwards each status to SyncStatusEvent, which the constructor subscribes to.
 * Disposing the helper clears that event, so later callbacks reach no handler. Updates can arrive
 * on any thread and are re-posted to the UI thread before controls are touched.
 */
using System;
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.FiberChek.UI.StrataSync
{
	public class SyncStatusDialog : CommonStatusDialog
	{
		#region Constructors (1) 

		internal SyncStatusDialog(CallbackHelper callbackHelper)
		{
			StatusText = "Initializing...".Localize();
			Title = "StrataSync".Localize();
			// No cancel is offered; OK is enabled only on completion, error or abort.
			_cancelBtn.Visibility = Visibility.Hidden;
			SizeToContent = SizeToContent.Height;

			// Width scales with GlobalUIScaling when that resource is a double; a scale of 1.5
			// gives 525.
			var res = TryFindResource("GlobalUIScaling");
			if (res != null && res is double)
				this.Width = 350 * (double)res;
			else
			    this.Width = 350;

			_progressBar.IsIndeterminate = true;
			
			callbackHelper.SyncStatusEvent += model_SSStatusUpdated;
		}
		#endregion Constructors 


		#region Event Handlers (1) 

		private void model_SSStatusUpdated(SyncStatusEventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				// Re-posts the same call to the UI thread, where CheckAccess passes.
				Dispatcher.BeginInvoke(new Action<SyncStatusEventArgs>(model_SSStatusUpdated), e);
				return;
			}
			switch (e.Status)
			{
				case SyncStatus.Initializing:
					StatusText = "Initializing...".Localize();
					_progressBar.IsIndeterminate = true;
					break;
				case SyncStatus.Connecting:
					StatusText = "Connecting...".Localize();
					_progressBar.IsIndeterminate = true;
					break;
				case SyncStatus.DownloadingFiles:
					StatusText = "Downloading files...".Localize();
					_progressBar.IsIndeterminate = true;
					break;
				case SyncStatus.UploadingFiles:
					_progressBar.IsIndeterminate = false;
					if (e.TotalUploadCount > 0)
					{
						// Shows the 1-based file in progress, capped at the total, while the bar
						// shows files finished. Example: current 1 of 4 gives "file 2 of 4" at 25;
						// current 4 of 4 gives "4 of 4".
						StatusText = "Uploading file {#1} of {#2}".Localize(
						                           Math.Min(e.TotalUploadCount, e.CurrentUploadCount + 1),
						                           e.TotalUploadCount);
						_progressBar.Value = 100 * ((double) e.CurrentUploadCount/e.TotalUploadCount);
					}
					else
					{
						// A zero total skips the division and shows a full bar.
						StatusText = "Uploading file".Localize();
						_progressBar.Value = 100;
					}
					break;
				case SyncStatus.SyncComplete:
					StatusText = "Sync Complete".Localize();
					if (e.Result != null) StatusText = getSyncResultMessage((SyncResult) e.Result);
					
					_progressBar.IsIndeterminate = false;
					_progressBar.Value = 100;
					_okayToClose = true;
					_okBtn.IsEnabled = true;
					break;
				case SyncStatus.Error:
				case SyncStatus.Aborted:
					StatusText = "Sync Error".Localize();
					if (e.Result != null) StatusText = getSyncResultMessage((SyncResult)e.Result);

					StatusIconType = IconType.Error;
					// With no account ID, the progress bar is hidden entirely.
					if (e.Result == SyncResult.NoAccountID)
						_progressBar.Visibility = Visibility.Hidden;

					_progressBar.IsIndeterminate = false;
					_progressBar.Value = 0;
					_okayToClose = true;
					_okBtn.IsEnabled = true;
					break;
			}
		}


		#endregion Event Handlers 

		#region Methods (3) 

		// Private Methods (1) 

		private string getSyncResultMessage(SyncResult syncResult)
		{
            // Results not listed below yield an empty string, which is still passed to Localize.
            string s = "";

			switch (syncResult)
			{
				case SyncResult.Success:
					s = "Sync Successful";
					break;
				case SyncResult.Success_HoldingBin:
					s = "In Holding Bin. Use StrataSync Web Interface to move it to Inventory";
					break;
				case SyncResult.Error_SyncFailure:
					s = "Sync Failure";
					break;
				case SyncResult.Error_NetworkError: 
					s = "Network Error";
					break;
				case SyncResult.Error_TPPBusy:
					s = "Unable to connect. Try again later";
					break;
				case SyncResult.Error_GeneralError:
					s = "General Error";
					break;
                case SyncResult.Error_OpenError:
                    s = "Unable to connect. Check network settings or Account ID.";
                    break;
                case SyncResult.Error_UserAbort:
                case SyncResult.Error_SyncImmediateAbort:
					s = "Sync Aborted";
					break;
				case SyncResult.NoAccountID:
					s = "NoAccountID";
					break;
			}
			return s.Localize();
		}

		/// <summary>
		/// OK simply closes the window.
		/// </summary>
		protected override void OnOKClick()
		{
			Close();
		}
		// Internal Classes (1) 

		internal class CallbackHelper : IDisposable
		{
			#region Events and Delegates (1) 

			public event Action<SyncStatusEventArgs> SyncStatusEvent;
			#endregion Events and Delegates 



			#region Methods (3) 

			// Private Methods (1) 

			private void RaiseEvent(SyncStatusEventArgs args)
			{
				// With no subscriber, either before the constructor subscribes or after Dispose,
				// the status is dropped.
				if (SyncStatusEvent != null)
				{
					SyncStatusEvent(args);
				}
			}

			// Public Methods (2) 

			public Action<SyncStatusEventArgs> GetCallback()
			{
				// The returned delegate stays callable after Dispose but then raises nothing.
				return RaiseEvent;
			}


			public void Dispose()
			{
				SyncStatusEvent = null;
			}

			#endregion Methods 
		}

		#endregion Methods 
	}
}
