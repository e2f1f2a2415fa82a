using System;
using System.Collections.Generic;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A message that the device sends on its own (a notice); nothing is sent to the device.
	/// </summary>
	public class DeviceEvent : DeviceMemberBase
	{
		public DeviceEvent(object messageType)
			: base(messageType, null, null)
		{
		}

		public event Action MessageReceived;

		public override void OnInputMessage(InterfaceMessage msg)
		{
			var handler = MessageReceived;
			if (handler != null)
				handler();
		}
	}

	/// <summary>
	/// A device notice that carries a value.
	/// </summary>
	public class DeviceEvent<T> : DeviceMemberBase
	{
		private readonly List<EventWaitHandle> _waitHandles = new List<EventWaitHandle>();

		public DeviceEvent(object messageType)
			: base(messageType, null, null)
		{
		}

		public event Action<T> MessageReceived;

		/// <summary>
		/// The handle is set each time the notice arrives.
		/// </summary>
		public void RegisterWaitHandle(EventWaitHandle waitHandle)
		{
			lock (_waitHandles)
				_waitHandles.Add(waitHandle);
		}

		public void UnregisterWaitHandle(EventWaitHandle waitHandle)
		{
			lock (_waitHandles)
				_waitHandles.Remove(waitHandle);
		}

		public override void OnInputMessage(InterfaceMessage msg)
		{
			var value = ConvertData<T>(msg == null ? null : msg.Data);
			var handler = MessageReceived;
			if (handler != null)
				handler(value);
			lock (_waitHandles)
				foreach (var h in _waitHandles)
					h.Set();
		}
	}
}
