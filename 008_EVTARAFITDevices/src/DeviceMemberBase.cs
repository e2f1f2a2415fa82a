using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Handles the interface messages of one message type.
	/// </summary>
	public interface IInputMessageHandler
	{
		void OnInputMessage(InterfaceMessage msg);
	}

	/// <summary>
	/// A proxy of one device member: it sends an <see cref="InterfaceMessage"/> of its message type
	/// and takes the reply of the same type that the device host hands to it.
	/// </summary>
	public abstract class DeviceMemberBase : IInputMessageHandler
	{
		private readonly ISendInterfaceMessage _msgSender;
		private readonly WaitHandle _abortWaitHandle;
		private readonly ManualResetEvent _replyEvent = new ManualResetEvent(false);

		protected DeviceMemberBase(object messageType, ISendInterfaceMessage msgSender, WaitHandle abortWaitHandle)
		{
			MessageType = messageType;
			_msgSender = msgSender;
			_abortWaitHandle = abortWaitHandle;
		}

		/// <summary>
		/// The message type this member sends and answers to.
		/// </summary>
		public object MessageType { get; private set; }

		/// <summary>
		/// Raised after each call, saying whether the reply came in time.
		/// </summary>
		public event EventHandler<ExecutedEventArgs> Executed;

		/// <summary>
		/// Takes a message of this member's type from the device.
		/// </summary>
		public abstract void OnInputMessage(InterfaceMessage msg);

		/// <summary>
		/// Sends a message of this member's type with the given data.
		/// </summary>
		protected bool Send(object data)
		{
			if (_msgSender == null)
				return false;
			return _msgSender.SendInterfaceMessage(new InterfaceMessage(MessageType, data));
		}

		/// <summary>
		/// Forgets any earlier reply; call before sending a request whose reply is awaited.
		/// </summary>
		protected void ResetReply()
		{
			_replyEvent.Reset();
		}

		/// <summary>
		/// Releases the callers waiting for a reply.
		/// </summary>
		protected void SignalReply()
		{
			_replyEvent.Set();
		}

		/// <summary>
		/// Waits for the reply, the abort handle or the timeout; returns true when the reply came.
		/// Raises <see cref="Executed"/>.
		/// </summary>
		protected bool WaitForReply(WaitTimeOut timeOut)
		{
			bool replied;
			if (_abortWaitHandle == null)
				replied = _replyEvent.WaitOne(timeOut.Milliseconds);
			else
				replied = WaitHandle.WaitAny(new[] { _replyEvent, _abortWaitHandle }, timeOut.Milliseconds) == 0;
			OnExecuted(!replied, timeOut);
			return replied;
		}

		protected void OnExecuted(bool timedOut, WaitTimeOut timeOut)
		{
			var handler = Executed;
			if (handler != null)
				handler(this, new ExecutedEventArgs(timedOut, timeOut));
		}

		/// <summary>
		/// Converts message data to T: the data itself when it is a T, else the default value.
		/// </summary>
		protected static T ConvertData<T>(object data)
		{
			return data is T ? (T)data : default(T);
		}

		public override string ToString()
		{
			return GetType().Name + " " + MessageType;
		}
	}
}
