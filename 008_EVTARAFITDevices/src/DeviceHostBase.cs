using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Base of the classes that present a device as properties, commands, functions and events
	/// (device members). Each message from the device interface goes to the members registered
	/// for its message type.
	/// </summary>
	public abstract class DeviceHostBase : INotifyPropertyChanged
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(DeviceHostBase));

		/// <summary>
		/// The interface that messages are sent through and come from.
		/// </summary>
		protected IDeviceInterface _deviceInterface;
		/// <summary>
		/// Set to release every member that waits for a reply (on detach).
		/// </summary>
		protected readonly EventWaitHandle _abortAllWaitingHandle = new ManualResetEvent(false);

		private readonly Dictionary<object, List<DeviceMemberBase>> _members = new Dictionary<object, List<DeviceMemberBase>>();

		protected DeviceHostBase(IDeviceInterface deviceInterface)
		{
			_deviceInterface = deviceInterface;
			if (_deviceInterface != null)
				_deviceInterface.InterfaceMessageReceived += deviceInterface_InterfaceMessageReceived;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Routes the messages of the member's message type to the member.
		/// </summary>
		protected void RegisterMember(DeviceMemberBase member)
		{
			if (member == null)
				return;
			lock (_members)
			{
				List<DeviceMemberBase> list;
				if (!_members.TryGetValue(member.MessageType, out list))
					_members[member.MessageType] = list = new List<DeviceMemberBase>();
				if (!list.Contains(member))
					list.Add(member);
			}
		}

		/// <summary>
		/// Registers every device member held in a field declared by the given type.
		/// </summary>
		protected void RegisterAllMembers(Type type)
		{
			foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (typeof(DeviceMemberBase).IsAssignableFrom(field.FieldType))
					RegisterMember(field.GetValue(this) as DeviceMemberBase);
			}
		}

		/// <summary>
		/// Stops taking messages from the device interface and releases the waiting members.
		/// </summary>
		public void DetatchDeviceInterface()
		{
			if (_deviceInterface != null)
				_deviceInterface.InterfaceMessageReceived -= deviceInterface_InterfaceMessageReceived;
			_abortAllWaitingHandle.Set();
		}

		/// <summary>
		/// Hands a message from the device to the members of its message type.
		/// </summary>
		protected virtual void OnInputMessage(InterfaceMessage msg)
		{
			if (msg == null || msg.MessageType == null)
				return;
			DeviceMemberBase[] targets = null;
			lock (_members)
			{
				List<DeviceMemberBase> list;
				if (_members.TryGetValue(msg.MessageType, out list))
					targets = list.ToArray();
			}
			if (targets == null)
			{
				if (Logger.IsTraceEnabled)
					Logger.Trace("No device member for message {0}", msg.MessageType);
				return;
			}
			foreach (var member in targets)
				member.OnInputMessage(msg);
		}

		private void deviceInterface_InterfaceMessageReceived(object sender, InterfaceMessageEventArgs e)
		{
			try
			{
				OnInputMessage(e.Message);
			}
			catch (Exception ex)
			{
				Logger.Warn("Handling device message failed", ex);
			}
		}
	}
}
