using System;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Hands received messages on from a queue thread, so the inner stream's reader is never
	/// held up by the handlers; sent messages go through a second queue when
	/// <see cref="QueueSentMessages"/> is set.
	/// </summary>
	public class QueuedStreamAdapter<T> : StreamAdapter<T, T>
	{
		private readonly ThreadProcQueue<T> _receiveQueue;
		private readonly ThreadProcQueue<T> _sendQueue;

		public QueuedStreamAdapter(IMessageStream<T> innerStream)
		{
			_receiveQueue = new ThreadProcQueue<T>(msg => RaiseOuterMessageReceived(msg));
			_sendQueue = new ThreadProcQueue<T>(msg => { var inner = InnerStream; if (inner != null) inner.Send(msg); });
			_receiveQueue.Start();
			_sendQueue.Start();
			AdaptProtected(innerStream);
		}

		/// <summary>
		/// When true, <see cref="Send"/> returns at once and the message is sent from the queue.
		/// </summary>
		public bool QueueSentMessages { get; set; }

		public event EventHandler<ExceptionEventArgs> ReceiveQueueException
		{
			add { _receiveQueue.ExceptionThrown += value; }
			remove { _receiveQueue.ExceptionThrown -= value; }
		}

		public event EventHandler<ExceptionEventArgs> SendQueueException
		{
			add { _sendQueue.ExceptionThrown += value; }
			remove { _sendQueue.ExceptionThrown -= value; }
		}

		protected override void OnInnerMessageReceived(T msg)
		{
			_receiveQueue.Enqueue(msg);
		}

		public override void Send(T msg)
		{
			if (QueueSentMessages)
				_sendQueue.Enqueue(msg);
			else
			{
				var inner = InnerStream;
				if (inner == null)
					throw new InvalidOperationException("Cannot send message because InnerStream is null");
				inner.Send(msg);
			}
		}

		protected override void OnDispose()
		{
			_receiveQueue.Terminate();
			_sendQueue.Terminate();
		}
	}
}
