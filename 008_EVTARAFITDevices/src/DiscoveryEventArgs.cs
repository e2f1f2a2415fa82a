using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Says whether a discovered item arrived or was removed. Several spellings of the same two
	/// values are in use.
	/// </summary>
	public enum DiscoveryEventType
	{
		ItemArrived,
		ItemRemoved,
		Arrived = ItemArrived,
		Arrive = ItemArrived,
		Removed = ItemRemoved,
	}

	/// <summary>
	/// Carries the item of a discovery event.
	/// </summary>
	/// <typeparam name="T">The type of discovered items.</typeparam>
	public class DiscoveryEventArgs<T> : EventArgs
	{
		public DiscoveryEventArgs(T item, DiscoveryEventType eventType)
		{
			Item = item;
			EventType = eventType;
		}

		/// <summary>
		/// The item that arrived or was removed.
		/// </summary>
		public T Item { get; private set; }

		/// <summary>
		/// Whether the item arrived or was removed.
		/// </summary>
		public DiscoveryEventType EventType { get; private set; }
	}

	/// <summary>
	/// Discovery event arguments of a device interface discovery.
	/// </summary>
	/// <typeparam name="T">The type of device interface.</typeparam>
	public class DeviceDiscoveryEventArgs<T> : DiscoveryEventArgs<T>
	{
		public DeviceDiscoveryEventArgs(T item, DiscoveryEventType eventType)
			: base(item, eventType)
		{
		}

		/// <summary>
		/// The device interface that arrived or was removed.
		/// </summary>
		public T DeviceInterface { get { return Item; } }
	}
}
