using System;
using System.Net;
using System.Threading;

namespace EVTARA.FIT.Devices.Firmware
{
	/// <summary>
	/// A web client whose file download gives up when no data has arrived for a given time: it then
	/// cancels the download and raises <see cref="TimedOut"/> (before DownloadFileCompleted, which reports
	/// the cancellation).
	/// </summary>
	public class WebClientEx : WebClient
	{
		private Timer _idleTimer;
		private int _timeoutMs = Timeout.Infinite;

		public event EventHandler TimedOut;

		/// <summary>
		/// Starts downloading the address into the file; userToken comes back as the UserState of the
		/// progress and completion events.
		/// </summary>
		public void DownloadFileAsync(Uri address, string fileName, object userToken, int timeoutMs)
		{
			_timeoutMs = timeoutMs;
			StopTimer();
			_idleTimer = new Timer(OnIdle, null, timeoutMs, Timeout.Infinite);
			DownloadFileAsync(address, fileName, userToken);
		}

		protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
		{
			var timer = _idleTimer;
			if (timer != null)
				timer.Change(_timeoutMs, Timeout.Infinite);
			base.OnDownloadProgressChanged(e);
		}

		protected override void OnDownloadFileCompleted(System.ComponentModel.AsyncCompletedEventArgs e)
		{
			StopTimer();
			base.OnDownloadFileCompleted(e);
		}

		private void OnIdle(object state)
		{
			if (_idleTimer == null)
				return;
			StopTimer();
			var handler = TimedOut;
			if (handler != null)
				handler(this, EventArgs.Empty);
			CancelAsync();
		}

		private void StopTimer()
		{
			var timer = Interlocked.Exchange(ref _idleTimer, null);
			if (timer != null)
				timer.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				StopTimer();
			base.Dispose(disposing);
		}
	}
}
