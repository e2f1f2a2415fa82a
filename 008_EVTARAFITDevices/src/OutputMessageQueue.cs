using System;
using System.Collections.Generic;
using System.Threading;

using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Writes device messages to an output stream in order, on its own thread. A message that
	/// has a wait handle holds the queue until its reply sets the handle; when that takes longer
	/// than the sync wait timeout, <see cref="SyncWaitTimedOut"/> is raised and the queue goes on.
	/// </summary>
	public class OutputMessageQueue : IDisposable
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(OutputMessageQueue));

		private readonly Queue<DeviceMessage> _queue = new Queue<DeviceMessage>();
		private readonly IDeviceOutputStream _outStream;
		private readonly int _syncWaitTimeout;
		private readonly Thread _thread;
		private bool _disposed;

		public OutputMessageQueue(IDeviceOutputStream outStream, int syncWaitTimeout)
		{
			_outStream = outStream;
			_syncWaitTimeout = syncWaitTimeout;
			_thread = new Thread(Run) { IsBackground = true, Name = "OutputMessageQueue" };
			_thread.Start();
		}

		/// <summary>
		/// Raised when a message's reply did not arrive within the sync wait timeout.
		/// </summary>
		public event EventHandler SyncWaitTimedOut;

		public void SendDeviceMessage(DeviceMessage msg)
		{
			lock (_queue)
			{
				_queue.Enqueue(msg);
				Monitor.Pulse(_queue);
			}
		}

		/// <summary>
		/// Drops the messages not yet written.
		/// </summary>
		public void Clear()
		{
			lock (_queue)
				_queue.Clear();
		}

		private void Run()
		{
			while (true)
			{
				DeviceMessage msg;
				lock (_queue)
				{
					while (_queue.Count == 0 && !_disposed)
						Monitor.Wait(_queue);
					if (_disposed)
						return;
					msg = _queue.Dequeue();
				}
				try
				{
					_outStream.Write(msg.Data, 0, msg.Data.Length);
					if (msg.WaitHandle != null && !msg.WaitHandle.WaitOne(_syncWaitTimeout))
					{
						var handler = SyncWaitTimedOut;
						if (handler != null)
							handler(this, EventArgs.Empty);
					}
				}
				catch (Exception ex)
				{
					Logger.Warn("Writing a device message failed", ex);
				}
			}
		}

		public void Dispose()
		{
			lock (_queue)
			{
				_disposed = true;
				Monitor.Pulse(_queue);
			}
		}
	}
}
