using System;
using System.Collections.Generic;
using System.Threading;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A device value that is read with a query (an interface message without data) and cached
	/// from every reply of its message type.
	/// </summary>
	public class ReadOnlyDeviceProperty<T> : DeviceMemberBase
	{
		private readonly object _lock = new object();
		private T _value;

		public ReadOnlyDeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender)
			: this(name, messageType, msgSender, default(T), false, null)
		{
		}

		public ReadOnlyDeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
			: this(name, messageType, msgSender, default(T), false, cancelWaitHandle)
		{
		}

		public ReadOnlyDeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, T initialValue)
			: this(name, messageType, msgSender, initialValue, false, null)
		{
		}

		public ReadOnlyDeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, T initialValue, WaitHandle cancelWaitHandle)
			: this(name, messageType, msgSender, initialValue, false, cancelWaitHandle)
		{
		}

		/// <param name="isPresent">True when the initial value is already the device's value.</param>
		public ReadOnlyDeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, T initialValue, bool isPresent, WaitHandle cancelWaitHandle)
			: base(messageType, msgSender, cancelWaitHandle)
		{
			Name = name;
			_value = initialValue;
			ValueInitialized = isPresent;
		}

		public string Name { get; private set; }

		/// <summary>
		/// The last value the device reported (or the initial value).
		/// </summary>
		public T Value { get { lock (_lock) return _value; } }

		/// <summary>
		/// True once the device has reported a value.
		/// </summary>
		public bool ValueInitialized { get; private set; }

		/// <summary>
		/// True when the device's last reply was an error.
		/// </summary>
		public bool ReturnedError { get; private set; }

		/// <summary>
		/// Raised when a reply changes the value.
		/// </summary>
		public event PropertyChangeEventHandler<T> PropertyChanged;

		/// <summary>
		/// Queries the device without waiting.
		/// </summary>
		public void RequestValue()
		{
			Send(null);
		}

		/// <summary>
		/// Queries the device and waits for its reply. With <see cref="WaitTimeOut.Never"/> the cached
		/// value is returned without a query.
		/// </summary>
		/// <returns>True when a value without error is in hand.</returns>
		public bool GetValue(WaitTimeOut timeOut, out T value)
		{
			if (timeOut.Milliseconds == 0)
			{
				value = Value;
				return ValueInitialized && !ReturnedError;
			}
			ResetReply();
			RequestValue();
			var replied = WaitForReply(timeOut);
			value = Value;
			return replied && !ReturnedError;
		}

		/// <summary>
		/// Forgets the cached value.
		/// </summary>
		public void ClearCachedValue()
		{
			lock (_lock)
			{
				_value = default(T);
				ValueInitialized = false;
			}
		}

		public override void OnInputMessage(InterfaceMessage msg)
		{
			if (msg == null)
				return;
			bool changed = false;
			T oldValue;
			T newValue;
			lock (_lock)
			{
				oldValue = _value;
				ReturnedError = msg.HasError;
				if (!msg.HasError)
				{
					newValue = ConvertData<T>(msg.Data);
					changed = !ValueInitialized || !EqualityComparer<T>.Default.Equals(oldValue, newValue);
					_value = newValue;
					ValueInitialized = true;
				}
				newValue = _value;
			}
			SignalReply();
			if (changed)
			{
				var handler = PropertyChanged;
				if (handler != null)
					handler(this, new PropertyChangedEventArgs<T>(Name, oldValue, newValue));
			}
		}
	}

	/// <summary>
	/// A device value that can also be set: the set request is an interface message that carries
	/// the new value; the device answers with the value it took.
	/// </summary>
	public class DeviceProperty<T> : ReadOnlyDeviceProperty<T>
	{
		public DeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender)
			: base(name, messageType, msgSender)
		{
		}

		public DeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
			: base(name, messageType, msgSender, cancelWaitHandle)
		{
		}

		public DeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, T initialValue)
			: base(name, messageType, msgSender, initialValue)
		{
		}

		public DeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, T initialValue, WaitHandle cancelWaitHandle)
			: base(name, messageType, msgSender, initialValue, cancelWaitHandle)
		{
		}

		public DeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, T initialValue, bool isPresent, WaitHandle cancelWaitHandle)
			: base(name, messageType, msgSender, initialValue, isPresent, cancelWaitHandle)
		{
		}

		/// <summary>
		/// Sends the new value without waiting.
		/// </summary>
		public void RequestSetValue(T value)
		{
			Send(value);
		}

		/// <summary>
		/// Sends the new value and waits for the device's reply.
		/// </summary>
		/// <returns>True when the device answered without error in time.</returns>
		public virtual bool SetValue(WaitTimeOut timeOut, T value)
		{
			ResetReply();
			RequestSetValue(value);
			return WaitForReply(timeOut) && !ReturnedError;
		}
	}
}
