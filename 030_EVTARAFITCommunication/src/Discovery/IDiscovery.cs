using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Discovery
{
	/// <summary>
	/// A set of discovered items that raises an event when an item arrives or is removed.
	/// </summary>
	public interface IDiscovery<T>
	{
		IEnumerable<T> GetAvailableItems();
		event EventHandler45<T> ItemArrived;
		event EventHandler45<T> ItemRemoved;
	}
}
