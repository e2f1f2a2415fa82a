/*
 * Exercises discovery helpers that remove duplicates by a key function. The string helper keys by
 * upper-case text, and the legacy device-interface helper keys by ConnectionPathID. Each test
 * adds, re-adds and removes items, counting the arrival and removal events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using Xunit;
using Legacy = EVTARA.FIT.Devices.Legacy;

namespace EVTARA.FIT.Communication.Tests
{
	public class DiscoveryTests
	{
		[Fact]
		public void AddAndRemove_RaiseEachEventOnce_ByKey()
		{
			// Keys are upper-cased, so "com3" and "COM3" count as the same item.
			var disco = new DiscoveryHelper<string, string>(s => s.ToUpperInvariant());
			var arrived = new List<string>();
			var removed = new List<string>();
			disco.ItemArrived += (s, e) => arrived.Add(e);
			disco.ItemRemoved += (s, e) => removed.Add(e);

			Assert.True(disco.AddItem("com3"));
			Assert.False(disco.AddItem("COM3"));     // same key: no second event
			Assert.True(disco.AddItem("com4"));
			Assert.True(disco.RemoveItem("COM3"));   // removal goes by key
			Assert.False(disco.RemoveItem("com3"));

			// Arrival events carry the first spelling added. The removal event carries the
			// argument given to RemoveItem, "COM3", not the stored "com3".
			Assert.Equal(new[] { "com3", "com4" }, arrived);
			Assert.Equal(new[] { "COM3" }, removed);
			Assert.Equal(new[] { "com4" }, disco.GetAvailableItems());
		}

		/// <summary>
		/// A stub interface whose only meaningful member is the path passed in, which serves as the
		/// key.
		/// </summary>
		class Item : IDeviceInterface
		{
			public Item(string path) { ConnectionPathID = path; }
			public object ConnectionPathID { get; private set; }
			public void Connect() { }
			public void Disconnect() { }
			public bool IsConnected { get { return true; } }
			public bool IsDisposed { get { return false; } }
			public string ModelInfo { get { return null; } }
			public object Discoverer { get { return null; } }
			public event EventHandler Disconnected;
			public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;
			public bool SendInterfaceMessage(InterfaceMessage msg) { return true; }
			public void Dispose() { }
		}

		[Fact]
		public void LegacyDeviceDiscovery_RaisesItemAndDeviceEventsOnce()
		{
#pragma warning disable 612, 618
			var disco = new DeviceInterfaceDiscoveryHelper<Item, object>(d => d.ConnectionPathID);
#pragma warning restore 612, 618
			int itemArrived = 0, deviceArrived = 0, deviceRemoved = 0;
			Item seen = null;
			disco.ItemArrived += (s, e) => itemArrived++;
			disco.DeviceArrived += (s, e) => { deviceArrived++; seen = e.DeviceInterface; };
			disco.DeviceRemoved += (s, e) => deviceRemoved++;

			var a = new Item("USB1");
			Assert.True(disco.AddDevice(a));
			// A different instance with the same path "USB1" is treated as a duplicate and
			// rejected.
			Assert.False(disco.AddDevice(new Item("USB1")));
			Assert.True(disco.RemoveDevice(a));

			Assert.Equal(1, itemArrived);
			Assert.Equal(1, deviceArrived);
			// DeviceArrived carries the first instance added, not the rejected duplicate.
			Assert.Same(a, seen);
			Assert.Equal(1, deviceRemoved);
			Assert.Empty(disco.GetAvailableDevices());
		}
	}
}
