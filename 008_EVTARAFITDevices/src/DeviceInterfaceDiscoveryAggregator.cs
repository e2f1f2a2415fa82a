using System;
using System.Collections.Generic;
using System.Linq;
namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Represents a discovery mechanism that aggregates the results of more than one discovery mechanism.
	/// </summary>
	/// <typeparam name="T">The base type of devices that this discovery mechanism operates on.</typeparam>
	[Obsolete]
	public class DeviceInterfaceDiscoveryAggregator<T> : DeviceInterfaceDiscoveryBase<T,int>, IDeviceInterfaceDiscoveryAggregator<T>
		where T : IDeviceInterface
	{
		private Dictionary<int, object> _innerDiscoveries;
		private object _lock;

		/// <summary>
		/// Creates a key for the specified device interface (whose port might be null).
		/// </summary>
		/// <param name="devInterface">The device interface to create a key for.</param>
		/// <returns>A key constructed from the hash code, if any, of the specified device interface instance.</returns>
		static int KeyFunction(T devInterface) 
		{
			// A null interface gets key 0; otherwise the key is the runtime type combined with the
			// path id, so the same path seen by two sources is stored once.
			var hash = 0;
			if (devInterface != null)
			{
				hash = devInterface.GetType().GetHashCode();
				if (devInterface.ConnectionPathID != null)
					hash ^= devInterface.ConnectionPathID.GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Initializes an instance of this class with a function that computes a key that is identical for
		/// duplicate device interfaces.
		/// </summary>
		public DeviceInterfaceDiscoveryAggregator()
			: base(KeyFunction)
		{
			_innerDiscoveries = new Dictionary<int, object>();
			_lock = new object();
		}
		/// <summary>
		/// Adds the specified discovery mechanism to the inner list of discovery mechanisms.
		/// </summary>
		/// <typeparam name="U">The type of device interface consumed by the specified discovery mechanism.</typeparam>
		/// <param name="discovery">A discovery mechanism that operates on device interfaces of type U.</param>
		/// <remarks>Does nothing if the specified discovery object is this object.</remarks>
		public void Add<U>(IDeviceInterfaceDiscovery<U> discovery)
			where U : T
		{
			// Adding itself is refused, because it would feed its own events back into itself.
			if (object.ReferenceEquals(discovery, this))
				// Cannot add this to this as an inner discovery object
				return;
			lock (_lock)
			{
				// Inner discoveries are keyed by U's type combined with the instance hash, so one
				// instance added under two type arguments is tracked twice.
				var id = ComputeHash(discovery);

				if (!this._innerDiscoveries.ContainsKey(id))
				{
					this._innerDiscoveries.Add(id, discovery);
					// Add discoveries
					foreach (var inner_device in discovery.GetAvailableDevices())
						this.AddDevice(inner_device);
					discovery.DeviceArrived += this.discovery_DeviceArrived;
					discovery.DeviceRemoved += this.discovery_DeviceRemoved;
				}
			}
		}
		/// <summary>
		/// Removes the specified discovery mechanism from the inner list of discovery mechanisms.
		/// </summary>
		/// <typeparam name="U">The type of device interface consumed by the specified discovery mechanism.</typeparam>
		/// <param name="discovery">A discovery mechanism that operates on device interfaces of type U.</param>
		/// <remarks>Does nothing if the specified discovery object is this object.</remarks>
		public void Remove<U>(IDeviceInterfaceDiscovery<U> discovery)
			where U : T
		{
			if (object.ReferenceEquals(discovery, this))
				// Cannot add/remove this to/from the set of inner discoveries.
				return;
			lock(_lock)
			{
				var id = ComputeHash(discovery);
				if (this._innerDiscoveries.ContainsKey(id))
				{
					this._innerDiscoveries.Remove(id);
					// Remove event handlers
					discovery.DeviceArrived -= this.discovery_DeviceArrived;
					discovery.DeviceRemoved -= this.discovery_DeviceRemoved;
					// Remove devices
					foreach (var inner_device in discovery.GetAvailableDevices())
						this.RemoveDevice(inner_device);
				}
			}
		}

		static int ComputeHash<U>(IDeviceInterfaceDiscovery<U> discovery)
			where U : T
		{
			var hash = typeof(U).GetHashCode();
			if (discovery != null)
				hash ^= discovery.GetHashCode();
			return hash;
		}

		void discovery_DeviceArrived<U>(object sender, DeviceDiscoveryEventArgs<U> e)
			where U : T
		{
			this.AddDevice(e.DeviceInterface);
		}
		void discovery_DeviceRemoved<U>(object sender, DeviceDiscoveryEventArgs<U> e)
			where U : T
		{
			this.RemoveDevice(e.DeviceInterface);
		}

		/// <summary>
		/// Releases any resources held by this instance.
		/// </summary>
		public override void Dispose()
		{
			// Only inner discoveries that are IDisposable are disposed; this aggregator owns every
			// source added to it.
			foreach (var disc in this._innerDiscoveries.Values.OfType<IDisposable>())
				disc.Dispose();
			this._innerDiscoveries.Clear();
			// All subscribers are dropped, so no events fire after disposal.
			this._arrivedEvent.RemoveAll();
			this._removedEvent.RemoveAll();
		}
	} // end DeviceInterfaceDiscoveryAggregator

}
