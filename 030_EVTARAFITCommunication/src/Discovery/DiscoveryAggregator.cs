using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Discovery
{
	/// <summary>
	/// One discovery set made of the items of several discoveries.
	/// </summary>
	public class DiscoveryAggregator<T> : DiscoveryBase<T, T>
	{
		public DiscoveryAggregator()
			: base(item => item)
		{
		}

		public void AddDiscovery(IDiscovery<T> discovery)
		{
			AddDiscovery<T>(discovery);
		}

		/// <summary>
		/// Takes the discovery's present items, and its arrivals and removals from now on.
		/// </summary>
		public void AddDiscovery<U>(IDiscovery<U> discovery) where U : T
		{
			discovery.ItemArrived += (s, item) => AddItem(item);
			discovery.ItemRemoved += (s, item) => RemoveItem(item);
			foreach (var item in discovery.GetAvailableItems())
				AddItem(item);
		}
	}

	/// <summary>
	/// The items of another discovery that pass a test.
	/// </summary>
	public class DiscoveryFilter<T> : DiscoveryBase<T, T>
	{
		private readonly Func<T, bool> _filter;

		public DiscoveryFilter(IDiscovery<T> discovery, Func<T, bool> filter)
			: base(item => item)
		{
			_filter = filter;
			discovery.ItemArrived += (s, item) => { if (_filter(item)) AddItem(item); };
			discovery.ItemRemoved += (s, item) => RemoveItem(item);
			foreach (var item in discovery.GetAvailableItems())
				if (_filter(item))
					AddItem(item);
		}
	}
}
