using System;
using System.Collections.Generic;

using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication.Streams
{
	/// <summary>
	/// What the byte streams share: properties, connection names, the received-message event and
	/// the dispose pattern.
	/// </summary>
	public abstract class ByteStreamBase : IMessageStream<byte[]>
	{
		protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(ByteStreamBase));

		private readonly IDictionary<string, object> _properties = new Dictionary<string, object>();
		private volatile bool _isDisposed;

		public IDictionary<string, object> Properties { get { return _properties; } }

		public abstract string ConnectionString { get; }

		public ConnectionType ConnectionType { get; set; }

		/// <summary>
		/// Takes receive buffers from <see cref="ByteArrayPool"/>; a handler that keeps a buffer
		/// must copy it, because the receiver of the message may release it.
		/// </summary>
		public bool UseByteArrayPool { get; set; }

		public abstract bool IsOpen { get; }

		public bool IsDisposed
		{
			get { return _isDisposed; }
			protected set { _isDisposed = value; }
		}

		public abstract bool Open();

		public abstract void Send(byte[] msg);

		public event EventHandler45<byte[]> MessageReceived;

		public event EventHandler Disposed;

		/// <summary>
		/// Copies the first count bytes of the buffer into a message and raises
		/// <see cref="MessageReceived"/>.
		/// </summary>
		protected void RaiseMessageReceived(byte[] buffer, int count)
		{
			var msg = UseByteArrayPool ? ByteArrayPool.Next(count) : new byte[count];
			Buffer.BlockCopy(buffer, 0, msg, 0, count);
			var handler = MessageReceived;
			if (handler != null)
				handler(this, msg);
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		protected abstract void Close();

		public void Dispose()
		{
			if (_isDisposed)
				return;
			_isDisposed = true;
			try
			{
				Close();
			}
			catch (Exception ex)
			{
				Logger.Debug("Closing {0} failed: {1}", ConnectionString, ex.Message);
			}
			var handler = Disposed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public override string ToString()
		{
			return ConnectionString;
		}
	}
}
