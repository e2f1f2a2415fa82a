using System;
using System.Collections.Generic;
using System.Threading;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// A message that was waited for, or the fact that the wait timed out.
	/// </summary>
	public class ReceivedMessage<T> : IReceivedMessage<T>
	{
		public ReceivedMessage(T message, bool timedOut)
		{
			Message = message;
			TimedOut = timedOut;
		}

		public T Message { get; private set; }
		public bool TimedOut { get; private set; }
	}

	/// <summary>
	/// Pairs sent messages with the received messages that have the same header, so a caller
	/// can send a request and wait for its reply.
	/// </summary>
	public abstract class MessageSynchronizerBase<TMsg, THdr> : IDetachable, IDisposable
		where TMsg : class
	{
		private readonly Func<TMsg, THdr> _headerOf;
		private readonly Dictionary<THdr, TMsg> _received;
		private readonly object _lock = new object();
		private ISendMessage<TMsg> _sender;
		private IReceiveMessage<TMsg> _receiver;

		protected MessageSynchronizerBase(ISendMessage<TMsg> sender, IReceiveMessage<TMsg> receiver, Func<TMsg, THdr> headerOf, IEqualityComparer<THdr> comparer)
		{
			_headerOf = headerOf;
			_received = new Dictionary<THdr, TMsg>(comparer ?? EqualityComparer<THdr>.Default);
			_sender = sender;
			_receiver = receiver;
			if (_receiver != null)
				_receiver.MessageReceived += receiver_MessageReceived;
		}

		private void receiver_MessageReceived(object sender, TMsg msg)
		{
			if (msg == null)
				return;
			var header = _headerOf(msg);
			if (header == null)
				return;
			lock (_lock)
			{
				_received[header] = msg;
				Monitor.PulseAll(_lock);
			}
		}

		/// <summary>
		/// Sends the message and waits for a received message with the same header.
		/// </summary>
		/// <param name="clearPrevious">Forget a message with that header received before.</param>
		/// <param name="timeout">Milliseconds; -1 waits forever.</param>
		public IReceivedMessage<TMsg> SendAndReceive(TMsg msg, bool clearPrevious, int timeout)
		{
			var header = _headerOf(msg);
			if (clearPrevious)
				lock (_lock)
					_received.Remove(header);
			var sender = _sender;
			if (sender == null)
				throw new InvalidOperationException("The synchronizer is detached.");
			sender.Send(msg);
			return Receive(header, false, timeout);
		}

		/// <summary>
		/// Waits for a received message with the given header, and takes it.
		/// </summary>
		public IReceivedMessage<TMsg> Receive(THdr header, bool clearPrevious, int timeout)
		{
			var end = Environment.TickCount + timeout;
			lock (_lock)
			{
				if (clearPrevious)
					_received.Remove(header);
				while (true)
				{
					TMsg msg;
					if (_received.TryGetValue(header, out msg))
					{
						_received.Remove(header);
						return new ReceivedMessage<TMsg>(msg, false);
					}
					var remaining = timeout < 0 ? Timeout.Infinite : end - Environment.TickCount;
					if (timeout >= 0 && remaining <= 0)
						return new ReceivedMessage<TMsg>(null, true);
					Monitor.Wait(_lock, remaining);
				}
			}
		}

		public void Detach(bool recursive = true)
		{
			if (_receiver != null)
				_receiver.MessageReceived -= receiver_MessageReceived;
			_receiver = null;
			_sender = null;
		}

		public void Dispose()
		{
			Detach();
		}
	}

	/// <summary>
	/// A <see cref="MessageSynchronizerBase{TMsg,THdr}"/> over a stream of header/payload messages.
	/// </summary>
	public class MessageSynchronizer<TMsg, THdr, TPay> : MessageSynchronizerBase<TMsg, THdr>
		where TMsg : Message<THdr, TPay>
	{
		public MessageSynchronizer(IMessageStream<TMsg> stream, IEqualityComparer<THdr> comparer)
			: base(stream, stream, m => m.Header, comparer)
		{
		}
	}
}
