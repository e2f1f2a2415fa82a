using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Defines a set of discovered items that raises an event when an item arrives or is removed.
	/// </summary>
	/// <typeparam name="T">The type of discovered items.</typeparam>
	public interface IDiscoveryBase<T>
	{
		/// <summary>
		/// Returns the current set of discovered items.
		/// </summary>
		IEnumerable<T> GetAvailableItems();
		/// <summary>
		/// Raised when an item is added to the set.
		/// </summary>
		event EventHandler<DiscoveryEventArgs<T>> ItemArrived;
		/// <summary>
		/// Raised when an item is removed from the set.
		/// </summary>
		event EventHandler<DiscoveryEventArgs<T>> ItemRemoved;
	}
}
