using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// The discovery form of <see cref="HardwareDiscovery"/>: lists the present devices with the wanted
	/// hardware ids and raises <see cref="ItemArrived"/>/<see cref="ItemRemoved"/> as they come and go
	/// (it watches from construction until it is disposed).
	/// </summary>
	public class HardwareDiscovery2 : IDisposable
	{
		private readonly HardwareDiscovery _discovery;

		public HardwareDiscovery2(IEnumerable<HardwareID> hardwareIDs)
		{
			_discovery = new HardwareDiscovery(hardwareIDs);
			_discovery.DeviceArrived += (s, e) => Raise(ItemArrived, e.Item);
			_discovery.DeviceRemoved += (s, e) => Raise(ItemRemoved, e.Item);
			_discovery.GetAvailableDevices();
			_discovery.InitializeNotification();
		}

		public event EventHandler45<HardwareDiscoveryInfo> ItemArrived;
		public event EventHandler45<HardwareDiscoveryInfo> ItemRemoved;

		/// <summary>
		/// The present devices with a wanted hardware id.
		/// </summary>
		public IEnumerable<HardwareDiscoveryInfo> GetAvailableItems()
		{
			return _discovery.GetAvailableDevices();
		}

		private void Raise(EventHandler45<HardwareDiscoveryInfo> handler, HardwareDiscoveryInfo info)
		{
			if (handler != null)
				handler(this, info);
		}

		public void Dispose()
		{
			_discovery.Dispose();
		}
	}
}
