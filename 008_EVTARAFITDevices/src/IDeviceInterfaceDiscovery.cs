using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Defines a discovery mechanism of device interfaces.
	/// </summary>
	/// <typeparam name="T">The type of device interface discovered.</typeparam>
	public interface IDeviceInterfaceDiscovery<T> : IDisposable
	{
		/// <summary>
		/// Returns the device interfaces currently discovered.
		/// </summary>
		IEnumerable<T> GetAvailableDevices();
		event EventHandler<DeviceDiscoveryEventArgs<T>> DeviceArrived;
		event EventHandler<DeviceDiscoveryEventArgs<T>> DeviceRemoved;
	}
}
