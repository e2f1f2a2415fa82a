using System;
using System.Collections.Generic;
using InTheHand.Net.Sockets;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Discovers the Bluetooth streams of paired devices and pairs or unpairs devices.
    /// </summary>
    public interface IBluetoothDiscovery : IDiscovery<EVTARA.FIT.Communication.Streams.BluetoothStream>
    {
        IEnumerable<BluetoothDeviceInfo> GetAvailablePairedDevices();
        IEnumerable<BluetoothDeviceInfo> GetAvailableUnpairedDevices();
        IEnumerable<BluetoothDeviceInfo> GetAllPairedDevices();
        Boolean PairAndConnect(BluetoothDeviceInfo deviceInfo);
        void UnpairDevice(BluetoothDeviceInfo deviceInfo);
    }

    /// <summary>
    /// Both stream contracts expose the discovery object that the discovery passes in when it
    /// creates the stream.
    /// </summary>
    internal interface IMinnowStream : IDeviceIOStream
    {
        Object Discoverer { get; }
    }

    internal interface IPowerChekStream : IDeviceIOStream
    {
        Object Discoverer { get; }
        /// <summary>
        /// PowerChek streams also report whether traffic goes over Bluetooth or the USB tether.
        /// </summary>
        PowerChekStreamMode Mode { get; }
        event EventHandler<EventArgs<PowerChekStreamMode>> ModeChanged;
    }

    /// <summary>
    /// This PowerChek Connection Mode enumeration is used to represent the source of an incoming or outgoing event or data or command 
    /// from or to the PowerChek.
    /// </summary>
    public enum PowerChekStreamMode
    {
        /// <summary>
        /// Input or Output from/to a PowerChek over the Bluetooth connection.
        /// </summary>
        BT = 0,
        /// <summary>
        /// Input or Output from/to a PowerChek over a USB tether connection.
        /// </summary>
        USB = 1
    }
}
