using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// A stream of TOut messages built on an inner stream of TIn messages: derived classes turn
	/// inner messages into outer ones (<see cref="OnInnerMessageReceived"/>) and outer messages
	/// into inner ones (<see cref="Send"/>). Disposing the adapter disposes the inner stream, and
	/// the adapter is disposed when the inner stream is.
	/// </summary>
	public abstract class StreamAdapter<TOut, TIn> : IMessageStream<TOut>, IDetachable
	{
		private readonly IDictionary<string, object> _properties = new Dictionary<string, object>();
		private IMessageStream<TIn> _innerStream;
		private bool _isDisposed;

		/// <summary>
		/// The stream this adapter is built on; null once detached.
		/// </summary>
		protected IMessageStream<TIn> InnerStream { get { return _innerStream; } }

		/// <summary>
		/// Builds this adapter on the given inner stream, in place of any earlier one.
		/// </summary>
		protected void AdaptProtected(IMessageStream<TIn> innerStream)
		{
			Unhook();
			_innerStream = innerStream;
			if (_innerStream != null)
			{
				_innerStream.MessageReceived += innerStream_MessageReceived;
				_innerStream.Disposed += innerStream_Disposed;
			}
		}

		private void Unhook()
		{
			if (_innerStream == null)
				return;
			_innerStream.MessageReceived -= innerStream_MessageReceived;
			_innerStream.Disposed -= innerStream_Disposed;
		}

		private void innerStream_MessageReceived(object sender, TIn msg)
		{
			OnInnerMessageReceived(msg);
		}

		private void innerStream_Disposed(object sender, EventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// Takes a message of the inner stream.
		/// </summary>
		protected abstract void OnInnerMessageReceived(TIn msg);

		/// <summary>
		/// Raises <see cref="MessageReceived"/> with an outer message.
		/// </summary>
		protected void RaiseOuterMessageReceived(TOut msg)
		{
			var handler = MessageReceived;
			if (handler != null)
				handler(this, msg);
		}

		public abstract void Send(TOut msg);

		public event EventHandler45<TOut> MessageReceived;

		public event EventHandler Disposed;

		public virtual string ConnectionString
		{
			get { return _innerStream == null ? null : _innerStream.ConnectionString; }
		}

		public virtual ConnectionType ConnectionType
		{
			get { return _innerStream == null ? ConnectionType.None : _innerStream.ConnectionType; }
		}

		public virtual bool IsOpen
		{
			get { return _innerStream != null && _innerStream.IsOpen; }
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		public virtual bool Open()
		{
			return _innerStream != null && _innerStream.Open();
		}

		/// <summary>
		/// The inner stream's properties, or the adapter's own once detached.
		/// </summary>
		public IDictionary<string, object> Properties
		{
			get { return _innerStream == null ? _properties : _innerStream.Properties; }
		}

		/// <summary>
		/// Unhooks this adapter from its inner stream, and, when recursive, the inner stream
		/// from the streams below it. The streams stay open.
		/// </summary>
		public virtual void Detach(bool recursive = true)
		{
			var inner = _innerStream;
			Unhook();
			_innerStream = null;
			var detachable = inner as IDetachable;
			if (recursive && detachable != null)
				detachable.Detach(true);
		}

		/// <summary>
		/// Lets derived classes release their resources when the adapter is disposed.
		/// </summary>
		protected virtual void OnDispose()
		{
		}

		public void Dispose()
		{
			if (_isDisposed)
				return;
			_isDisposed = true;
			OnDispose();
			var inner = _innerStream;
			Unhook();
			if (inner != null)
				inner.Dispose();
			var handler = Disposed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
