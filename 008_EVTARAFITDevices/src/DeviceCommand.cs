using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A device command: an interface message sent without waiting for a reply.
	/// </summary>
	public class DeviceCommand : DeviceMemberBase
	{
		public DeviceCommand(object messageType, ISendInterfaceMessage msgSender)
			: this(messageType, msgSender, null)
		{
		}

		public DeviceCommand(object messageType, ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle)
			: base(messageType, msgSender, cancelWaitHandle)
		{
		}

		public void Execute()
		{
			SendCommand(null);
		}

		protected void SendCommand(object data)
		{
			Send(data);
			OnExecuted(false, WaitTimeOut.Never);
		}

		/// <summary>
		/// A command expects no reply; a message of its type is offered to
		/// <see cref="LastChanceHandler"/>.
		/// </summary>
		public override void OnInputMessage(InterfaceMessage msg)
		{
			LastChanceHandler(ref msg);
		}

		/// <summary>
		/// Lets a derived command handle a message of its type. Does nothing here.
		/// </summary>
		protected virtual void LastChanceHandler(ref InterfaceMessage msg)
		{
		}
	}

	/// <summary>
	/// A device command with an argument.
	/// </summary>
	public class DeviceCommand<T> : DeviceCommand
	{
		public DeviceCommand(object messageType, ISendInterfaceMessage msgSender)
			: base(messageType, msgSender)
		{
		}

		public DeviceCommand(object messageType, ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle)
			: base(messageType, msgSender, cancelWaitHandle)
		{
		}

		public void Execute(T arg)
		{
			SendCommand(arg);
		}
	}

	/// <summary>
	/// A device function: a request whose reply of the same message type carries the result.
	/// </summary>
	public class DeviceFunction<TResult> : DeviceMemberBase
	{
		private TResult _result;
		private bool _hasError;

		public DeviceFunction(object messageType, ISendInterfaceMessage msgSender)
			: this(messageType, msgSender, null)
		{
		}

		public DeviceFunction(object messageType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
			: base(messageType, msgSender, cancelWaitHandle)
		{
		}

		/// <summary>
		/// Sends the request without waiting.
		/// </summary>
		public void Execute()
		{
			Send(null);
		}

		/// <summary>
		/// Sends the request and waits for the result.
		/// </summary>
		public bool ExecuteAndWait(WaitTimeOut timeOut, out TResult result)
		{
			return SendAndWait(null, timeOut, out result);
		}

		protected bool SendAndWait(object arg, WaitTimeOut timeOut, out TResult result)
		{
			ResetReply();
			Send(arg);
			var replied = WaitForReply(timeOut);
			result = replied ? _result : default(TResult);
			return replied && !_hasError;
		}

		public override void OnInputMessage(InterfaceMessage msg)
		{
			if (msg == null)
				return;
			_hasError = msg.HasError;
			_result = ConvertData<TResult>(msg.Data);
			SignalReply();
		}
	}

	/// <summary>
	/// A device function with an argument.
	/// </summary>
	public class DeviceFunction<TResult, TArg> : DeviceFunction<TResult>
	{
		public DeviceFunction(object messageType, ISendInterfaceMessage msgSender)
			: base(messageType, msgSender)
		{
		}

		public DeviceFunction(object messageType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
			: base(messageType, msgSender, cancelWaitHandle)
		{
		}

		public void Execute(TArg arg)
		{
			Send(arg);
		}

		public bool ExecuteAndWait(WaitTimeOut timeOut, out TResult result, TArg arg)
		{
			return SendAndWait(arg, timeOut, out result);
		}
	}
}
