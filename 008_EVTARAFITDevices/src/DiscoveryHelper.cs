using System;
using System.Collections.Generic;
namespace EVTARA.FIT.Devices.Legacy
{
	/// <summary>
	/// A test/sample device interface discovery mechanism that exposes methods manipulating the set
	/// of found devices.
	/// </summary>
	/// <typeparam name="T">The type of device interface discovered.</typeparam>
	public class DiscoveryHelper<T,K> : DiscoveryBase<T,K> where T : IDiscoverable
	{

		/// <summary>
		/// Exposes the protected add, remove and Items members publicly so that tests can drive
		/// discovery by hand.
		/// </summary>
		public DiscoveryHelper(Func<T, K> keySelector)
			: this(keySelector, EqualityComparer<K>.Default)
		{
		}
		public DiscoveryHelper(Func<T, K> keySelector, IEqualityComparer<K> keyComparer)
			: base(keySelector, keyComparer)
		{
		}

		/// <summary>
		/// Adds the specified device interface to the set of discovered devices.
		/// </summary>
		/// <param name="devInterface"></param>
		/// <returns></returns>
		public new bool AddItem(T item)
		{
			// SuppressEvents still applies, so an add can return true without raising ItemArrived.
			return base.AddItem(item);
		}

		/// <summary>
		/// Removes the specified device interface to the set of discovered devices.
		/// </summary>
		/// <param name="devInterface"></param>
		/// <returns></returns>
		public new bool RemoveItem(T item)
		{
			return base.RemoveItem(item);
		}

		/// <summary>
		/// Returns the dictionary of devices currently visible to the discovery object used to add
		/// or remove items.
		/// </summary>
		public new IDictionary<K, T> Items
		{
			// This is the live dictionary without the lock; enumerate it only while holding
			// _itemsLock.
			get { return base.Items; }
		}

	} // end DiscoveryHelper
}
