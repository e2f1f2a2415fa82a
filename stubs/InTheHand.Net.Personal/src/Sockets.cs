// Stand-in for 32feet.NET (InTheHand.Net.Sockets): discovery finds no device and connecting fails as for a
// device that is out of range, since this machine has no Bluetooth radio.
using System;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    /// <summary>What is known of a remote device; with no radio only its address.</summary>
    public class BluetoothDeviceInfo
    {
        private readonly BluetoothAddress _address;

        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            _address = address;
            DeviceName = address.ToString();
            ClassOfDevice = new ClassOfDevice(0);
        }

        public BluetoothAddress DeviceAddress
        {
            get { return _address; }
        }

        public string DeviceName { get; set; }

        public ClassOfDevice ClassOfDevice { get; private set; }

        public bool Connected
        {
            // Fixed at false here, as are Authenticated and Remembered, and LastSeen at
            // DateTime.MinValue; the library reports these from the system's record of the device.
            get { return false; }
        }

        public bool Authenticated
        {
            get { return false; }
        }

        public bool Remembered
        {
            get { return false; }
        }

        public DateTime LastSeen
        {
            get { return DateTime.MinValue; }
        }

        /// <summary>Reloads the device's state; with no radio nothing changes.</summary>
        public void Refresh()
        {
        }

        /// <summary>Queries the device's SDP records; the device does not answer.</summary>
        public ServiceRecord[] GetServiceRecords(Guid service)
        {
            throw new SocketException((int)SocketError.HostUnreachable);
        }

        public override bool Equals(object obj)
        {
            var other = obj as BluetoothDeviceInfo;
            return other != null && other._address.Equals(_address);
        }

        public override int GetHashCode()
        {
            return _address.GetHashCode();
        }
    }

    /// <summary>An RFCOMM client; with no radio discovery is empty and connecting fails.</summary>
    public class BluetoothClient : IDisposable
    {
        private bool _disposed;

        public bool Connected
        {
            get { return false; }
        }

        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            return DiscoverDevices(255, true, true, true);
        }

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown)
        {
            return DiscoverDevices(maxDevices, authenticated, remembered, unknown, false);
        }

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            CheckDisposed();
            // Every argument is ignored, so the limit and the kind flags change nothing; the
            // library runs a device inquiry.
            return new BluetoothDeviceInfo[0];
        }

        public BluetoothDeviceInfo[] DiscoverDevicesInRange()
        {
            return DiscoverDevices(255, false, false, false, true);
        }

        public void Connect(BluetoothAddress address, Guid service)
        {
            Connect(new BluetoothEndPoint(address, service));
        }

        public void Connect(BluetoothEndPoint remoteEP)
        {
            CheckDisposed();
            if (remoteEP == null)
                throw new ArgumentNullException("remoteEP");
            // After the null check every call throws, so the client never connects; the library
            // opens an RFCOMM connection.
            throw new SocketException((int)SocketError.HostUnreachable);
        }

        public NetworkStream GetStream()
        {
            CheckDisposed();
            throw new InvalidOperationException("The client is not connected.");
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private void CheckDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }
    }
}
