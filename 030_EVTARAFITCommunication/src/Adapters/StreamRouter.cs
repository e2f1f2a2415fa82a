/*
 * Presents a set of named streams as one IMessageStream. AddStream hooks each stream's
 * MessageReceived through a handler that tags messages with the stream's name.
 * OnStreamMessageReceived passes a message on only when it comes from the input stream or no input
 * is set, and Send goes to the output stream or, lacking one, to some other stream. The
 * dictionaries and the input and output names are shared state guarded by one lock, while events
 * are raised and streams called outside it. A stream's Disposed event, like RemoveStream, unhooks
 * that stream and clears any input or output selection that named it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Joins several named streams to one device into one stream: messages are sent on the
	/// output stream and taken from the input stream (from every stream while no input is set).
	/// A stream that is disposed leaves the router.
	/// </summary>
	public class StreamRouter<T> : IMessageStream<T>
	{
		private readonly object _lock = new object();
		private readonly IDictionary<string, IMessageStream<T>> _streams = new Dictionary<string, IMessageStream<T>>();
		/// <summary>
		/// Each handler is kept by stream so the lambda that captured the name can later be
		/// unsubscribed.
		/// </summary>
		private readonly Dictionary<IMessageStream<T>, EventHandler45<T>> _handlers = new Dictionary<IMessageStream<T>, EventHandler45<T>>();
		private readonly IDictionary<string, object> _properties = new Dictionary<string, object>();
		private string _input;
		private string _output;
		private bool _isDisposed;

		/// <summary>
		/// The streams by name.
		/// </summary>
		protected IDictionary<string, IMessageStream<T>> StreamMap { get { return _streams; } }

		public IEnumerable<string> StreamNames { get { lock (_lock) return _streams.Keys.ToArray(); } }

		public int StreamCount { get { lock (_lock) return _streams.Count; } }

		public virtual void AddStream(string name, IMessageStream<T> stream)
		{
			lock (_lock)
			{
				// A stream already registered under this name is unhooked first but stays open.
				RemoveStream(name);
				_streams[name] = stream;
				EventHandler45<T> handler = (s, msg) => OnStreamMessageReceived(name, msg);
				_handlers[stream] = handler;
				stream.MessageReceived += handler;
				stream.Disposed += stream_Disposed;
			}
		}

		public virtual bool RemoveStream(string name)
		{
			lock (_lock)
			{
				IMessageStream<T> stream;
				if (!_streams.TryGetValue(name, out stream))
					return false;
				_streams.Remove(name);
				EventHandler45<T> handler;
				if (_handlers.TryGetValue(stream, out handler))
				{
					stream.MessageReceived -= handler;
					_handlers.Remove(stream);
				}
				stream.Disposed -= stream_Disposed;
				if (_input == name)
					_input = null;
				if (_output == name)
					_output = null;
				return true;
			}
		}

		private void stream_Disposed(object sender, EventArgs e)
		{
			string name;
			lock (_lock)
				name = _streams.Where(p => ReferenceEquals(p.Value, sender)).Select(p => p.Key).FirstOrDefault();
			if (name != null)
				RemoveStream(name);
		}

		/// <summary>
		/// Takes messages only from the named stream.
		/// </summary>
		public void SetInput(string name)
		{
			// A name with no stream here makes OnStreamMessageReceived drop every message.
			lock (_lock)
				_input = name;
		}

		/// <summary>
		/// Sends messages on the named stream.
		/// </summary>
		public void SetOutput(string name)
		{
			// A name with no stream here makes OutputStream fall back to another stream.
			lock (_lock)
				_output = name;
		}

		private void OnStreamMessageReceived(string name, T msg)
		{
			string input;
			lock (_lock)
				input = _input;
			if (input != null && input != name)
				return;
			var handler = MessageReceived;
			if (handler != null)
				handler(this, msg);
		}

		private IMessageStream<T> OutputStream
		{
			get
			{
				lock (_lock)
				{
					IMessageStream<T> stream;
					if (_output != null && _streams.TryGetValue(_output, out stream))
						return stream;
					// The fallback is whichever stream the dictionary enumerates first. With no
					// streams it returns null, which makes Send throw.
					return _streams.Values.FirstOrDefault();
				}
			}
		}

		public void Send(T msg)
		{
			var stream = OutputStream;
			if (stream == null)
				throw new InvalidOperationException("No stream to send on.");
			stream.Send(msg);
		}

		public event EventHandler45<T> MessageReceived;

		public event EventHandler Disposed;

		/// <summary>
		/// The output stream's connection string.
		/// </summary>
		public virtual string ConnectionString
		{
			get
			{
				var stream = OutputStream;
				return stream == null ? null : stream.ConnectionString;
			}
		}

		/// <summary>
		/// The link types of all streams.
		/// </summary>
		public virtual ConnectionType ConnectionType
		{
			get
			{
				// The flags are ORed, so a USB stream and a TCP stream give 0x05.
				lock (_lock)
					return _streams.Values.Aggregate(ConnectionType.None, (t, s) => t | s.ConnectionType);
			}
		}

		public bool IsOpen
		{
			get { lock (_lock) return _streams.Values.Any(s => s.IsOpen); }
		}

		public bool IsDisposed { get { return _isDisposed; } }

		public bool Open()
		{
			IMessageStream<T>[] streams;
			lock (_lock)
				streams = _streams.Values.ToArray();
			foreach (var s in streams)
				s.Open();
			return IsOpen;
		}

		public IDictionary<string, object> Properties { get { return _properties; } }

		/// <summary>
		/// Disposes every stream.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;
			_isDisposed = true;
			IMessageStream<T>[] streams;
			lock (_lock)
			{
				streams = _streams.Values.ToArray();
				// RemoveStream unhooks each stream's Disposed before the streams are disposed
				// below, so their Disposed events do not call back into the router.
				foreach (var name in _streams.Keys.ToArray())
					RemoveStream(name);
			}
			foreach (var s in streams)
				s.Dispose();
			var handler = Disposed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
