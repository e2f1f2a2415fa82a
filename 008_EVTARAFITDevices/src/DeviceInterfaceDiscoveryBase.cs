using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices.Legacy;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// This base class encapsulates the functionality needed by its derived classes
	/// to manage discovery of devices of types that derive from IDeviceInterface.
	/// </summary>
	/// <typeparam name="T">The type of device interface to discover.</typeparam>
	[Obsolete]
	public abstract class DeviceInterfaceDiscoveryBase<T, K> : DiscoveryBase<T, K>, IDeviceInterfaceDiscovery<T>
		where T : IDeviceInterface
	{
		/// <summary>
		/// Releases any resources held by this instance.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Initializes an instance of this class with the default key comparer.
		/// </summary>
		/// <param name="keySelector">A function that computes the key for an item.</param>
		protected DeviceInterfaceDiscoveryBase(Func<T, K> keySelector)
			: this(keySelector, EqualityComparer<K>.Default)
		{
		}
		/// <summary>
		/// Initializes an instance of this class with a specified key computation function and
		/// key comparer.
		/// </summary>
		/// <param name="keySelector">A function that computes the key for an item.</param>
		/// <param name="keyComparer">An equality comparer for keys.</param>
		protected DeviceInterfaceDiscoveryBase(Func<T, K> keySelector, IEqualityComparer<K> keyComparer)
			: base(keySelector, keyComparer)
		{
		}

		protected override DiscoveryEventArgs<T> NewDiscoveryEventArgs(T item, DiscoveryEventType eventType)
		{
			// Arrival and removal events from this class carry DeviceDiscoveryEventArgs, which the
			// Device events below rely on.
			return new DeviceDiscoveryEventArgs<T>(item, eventType);
		}

		/// <summary>
		/// Adds the specified device interface to the set of discovered devices.
		/// </summary>
		/// <param name="devInterface"></param>
		/// <returns></returns>
		protected bool AddDevice(T devInterface)
		{
			return base.AddItem(devInterface);
		}

		/// <summary>
		/// Removes the specified device interface from the set of discovered devices based on its hash code.
		/// </summary>
		/// <param name="devInterface"></param>
		/// <returns></returns>
		protected bool RemoveDevice(T devInterface)
		{
			return base.RemoveItem(devInterface);
		}

		/// <summary>
		/// Returns the dictionary of devices currently visible to the discovery object used to add
		/// or remove items.
		/// </summary>
		protected IDictionary<K, T> Devices
		{
			get { return this.Items; }
		}

		/// <summary>
		/// Returns the current set of discovered items.
		/// </summary>
		/// <returns>An enumerable of discovered items.</returns>
		public IEnumerable<T> GetAvailableDevices()
		{
			return base.GetAvailableItems();
		}

		/// <summary>
		/// Represents the method that will handle the device arrived event.
		/// </summary>
		public event EventHandler<DeviceDiscoveryEventArgs<T>> DeviceArrived
		{
			// These events share their handler lists with ItemArrived and ItemRemoved, so one
			// notification reaches subscribers of both.
			add { this._arrivedEvent.Add(value); }
			remove { this._arrivedEvent.Remove(value); }
		}
		/// <summary>
		/// Represents the method that will handle the device removed event.
		/// </summary>
		public event EventHandler<DeviceDiscoveryEventArgs<T>> DeviceRemoved
		{
			add { this._removedEvent.Add(value); }
			remove { this._removedEvent.Remove(value); }
		}
	} // end DeviceInterfaceDiscoveryBase
}
