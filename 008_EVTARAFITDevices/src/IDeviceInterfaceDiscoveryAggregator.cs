using System;
namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Defines methods needed by an implementation of a device interface aggregation discovery mechanism.
	/// </summary>
	/// <typeparam name="T">The type of device interface used by concrete classes.</typeparam>
	[Obsolete]
	public interface IDeviceInterfaceDiscoveryAggregator<T> : IDeviceInterfaceDiscovery<T>
		where T : IDeviceInterface
	{
		/// <summary>
		/// Adds the specified discovery object to the internal list of discovery objects to aggregate.
		/// </summary>
		/// <typeparam name="U">The type of device interface derived from T that discovery object produces.</typeparam>
		/// <param name="discovery">The discovery object.</param>
		void Add<U>(IDeviceInterfaceDiscovery<U> discovery) where U : T;
		/// <summary>
		/// Removes the specified discovery object from the internal list of discovery objects to aggregate.
		/// </summary>
		/// <typeparam name="U">The type of device interface derived from T that discovery object produces.</typeparam>
		/// <param name="discovery">The discovery object.</param>
		void Remove<U>(IDeviceInterfaceDiscovery<U> discovery) where U : T;
	}

}
