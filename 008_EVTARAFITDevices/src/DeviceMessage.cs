using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A message in the device's own byte format, tagged with the type code of the interface
	/// message it belongs to.
	/// </summary>
	public class DeviceMessage
	{
		public DeviceMessage(object typeCode, byte[] data)
		{
			TypeCode = typeCode;
			Data = data;
		}

		public object TypeCode { get; private set; }
		public byte[] Data { get; private set; }
		/// <summary>
		/// Set when the reply to this message has arrived; null when no reply is awaited.
		/// </summary>
		public EventWaitHandle WaitHandle { get; set; }
	}

	/// <summary>
	/// Carries a <see cref="DeviceMessage"/>.
	/// </summary>
	public class DeviceMessageEventArgs : EventArgs
	{
		public DeviceMessageEventArgs(DeviceMessage message)
		{
			Message = message;
		}

		public DeviceMessage Message { get; private set; }
	}

	/// <summary>
	/// Sends device messages.
	/// </summary>
	public interface ISendDeviceMessage
	{
		void SendDeviceMessage(DeviceMessage msg);
	}

	/// <summary>
	/// Raises the device messages that come from a device.
	/// </summary>
	public interface IDeviceMessageReceived
	{
		event EventHandler<DeviceMessageEventArgs> DeviceMessageReceived;
	}

	/// <summary>
	/// Turns a device input stream into device messages.
	/// </summary>
	public interface IInputStreamAdapter
	{
		void Adapt(IDeviceInputStream inStream);
	}

	/// <summary>
	/// Translates interface messages into device messages and back.
	/// </summary>
	public interface IMessageProcessor
	{
		/// <summary>
		/// Raised with the device message to send for an interface message.
		/// </summary>
		event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;
		/// <summary>
		/// Raised with the interface message decoded from a device message.
		/// </summary>
		event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;
		void ProcessMessage(InterfaceMessage interfaceMsg);
		void ProcessMessage(DeviceMessage deviceMsg);
	}
}
