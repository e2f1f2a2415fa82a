using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// A connection that messages are sent and received on.
	/// </summary>
	public interface IMessageStream : IDisposable
	{
		/// <summary>
		/// Names the connection (port name, address and port).
		/// </summary>
		string ConnectionString { get; }
		ConnectionType ConnectionType { get; }
		bool IsOpen { get; }
		bool IsDisposed { get; }
		/// <summary>
		/// Opens the connection; returns whether it is open.
		/// </summary>
		bool Open();
		event EventHandler Disposed;
		/// <summary>
		/// Named values that discovery attaches to the stream (e.g. "HardwareID", "StreamFormat").
		/// </summary>
		IDictionary<string, object> Properties { get; }
	}

	/// <summary>
	/// Sends messages of type T.
	/// </summary>
	public interface ISendMessage<T>
	{
		void Send(T msg);
	}

	/// <summary>
	/// Raises the messages of type T that arrive.
	/// </summary>
	public interface IReceiveMessage<T>
	{
		event EventHandler45<T> MessageReceived;
	}

	/// <summary>
	/// A stream of messages of type T.
	/// </summary>
	public interface IMessageStream<T> : IMessageStream, ISendMessage<T>, IReceiveMessage<T>
	{
	}

	/// <summary>
	/// An object that can be unhooked from the stream below it.
	/// </summary>
	public interface IDetachable
	{
		/// <param name="recursive">Also detach the streams below.</param>
		void Detach(bool recursive = true);
	}

	/// <summary>
	/// The outcome of waiting for a message.
	/// </summary>
	public interface IReceivedMessage<T>
	{
		T Message { get; }
		bool TimedOut { get; }
	}

	/// <summary>
	/// A message made of a header and a payload.
	/// </summary>
	public class Message<THeader, TPayload>
	{
		public Message(THeader header, TPayload payload)
		{
			Header = header;
			Payload = payload;
		}

		public THeader Header { get; protected set; }
		public TPayload Payload { get; protected set; }

		public override string ToString()
		{
			return string.Format("{0}: {1}", Header, Payload);
		}
	}
}
