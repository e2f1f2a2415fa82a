using System;
using System.Collections.Generic;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A test/sample device interface discovery mechanism that exposes methods manipulating the set
	/// of found devices.
	/// </summary>
	/// <typeparam name="T">The type of device interface discovered.</typeparam>
	[Obsolete]
	public class DeviceInterfaceDiscoveryHelper<T, K> : DeviceInterfaceDiscoveryBase<T, K>
		where T : IDeviceInterface
	{
		/// <summary>
		/// Exposes the device add, remove and dictionary members publicly so that tests can drive
		/// discovery by hand.
		/// </summary>
		public DeviceInterfaceDiscoveryHelper(Func<T, K> keySelector)
			: this(keySelector, EqualityComparer<K>.Default)
		{
		}
		public DeviceInterfaceDiscoveryHelper(Func<T, K> keySelector, IEqualityComparer<K> keyComparer)
			: base(keySelector, keyComparer)
		{
		}

		/// <summary>
		/// Adds the specified device interface to the set of discovered devices.
		/// </summary>
		/// <param name="devInterface"></param>
		/// <returns></returns>
		public new bool AddDevice(T item)
		{
			// A duplicate key returns false and raises no DeviceArrived event.
			return base.AddDevice(item);
		}

		/// <summary>
		/// Removes the specified device interface to the set of discovered devices.
		/// </summary>
		/// <param name="devInterface"></param>
		/// <returns></returns>
		public new bool RemoveDevice(T item)
		{
			return base.RemoveDevice(item);
		}

		/// <summary>
		/// Returns the dictionary of devices currently visible to the discovery object used to add
		/// or remove items.
		/// </summary>
		public new IDictionary<K, T> Devices
		{
			// The live dictionary is exposed without the lock.
			get { return base.Devices; }
		}

		/// <summary>
		/// Releases any resources held by this instance.
		/// </summary>
		public override void Dispose()
		{
		}
	} // end DeviceInterfaceDiscoveryHelper
}
