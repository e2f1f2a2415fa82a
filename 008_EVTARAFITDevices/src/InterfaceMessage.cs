using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A message between a device host and its device interface: a message type (a name, a
	/// <see cref="Devices.MessageType"/> or a type code) and its data. The newer object-interface
	/// code names the same two parts Header and Payload; both names are kept on this one class.
	/// </summary>
	public class InterfaceMessage
	{
		public InterfaceMessage(object msgType)
			: this(msgType, null, false)
		{
		}

		public InterfaceMessage(object msgType, object data)
			: this(msgType, data, false)
		{
		}

		public InterfaceMessage(object msgType, object data, bool hasError)
		{
			MessageType = msgType;
			Data = data;
			HasError = hasError;
		}

		/// <summary>
		/// The message type; replies carry the type of the request they answer.
		/// </summary>
		public object MessageType { get; private set; }

		/// <summary>
		/// The argument of a request or the value of a reply; null for a plain query.
		/// </summary>
		public object Data { get; private set; }

		/// <summary>
		/// True when the device answered the request with an error.
		/// </summary>
		public bool HasError { get; private set; }

		/// <summary>
		/// The message type as a string (the object-interface name of <see cref="MessageType"/>).
		/// </summary>
		public string Header { get { return MessageType == null ? null : MessageType.ToString(); } }

		/// <summary>
		/// The object-interface name of <see cref="Data"/>.
		/// </summary>
		public object Payload { get { return Data; } }

		public override string ToString()
		{
			return string.Format("{0}={1}{2}", MessageType, Data, HasError ? " (error)" : "");
		}
	}

	/// <summary>
	/// Carries an <see cref="InterfaceMessage"/>.
	/// </summary>
	public class InterfaceMessageEventArgs : EventArgs
	{
		public InterfaceMessageEventArgs(InterfaceMessage message)
		{
			Message = message;
		}

		public InterfaceMessage Message { get; private set; }
	}

	/// <summary>
	/// Sends interface messages to a device.
	/// </summary>
	public interface ISendInterfaceMessage
	{
		bool SendInterfaceMessage(InterfaceMessage msg);
	}

	/// <summary>
	/// Raises the interface messages that come from a device.
	/// </summary>
	public interface IInterfaceMessageReceived
	{
		event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;
	}

	/// <summary>
	/// A named message type, compared by reference.
	/// </summary>
	public class MessageType
	{
		public MessageType(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
