using System;

using InTheHand.Net.Sockets;

using EVTARA.FIT.Devices;

using LegacyBluetoothStream = EVTARA.FIT.Devices.BluetoothStream;

namespace EVTARA.FIT.Communication.Streams
{
	/// <summary>
	/// A byte stream to a Bluetooth device over the serial port profile. <see cref="Connect"/>
	/// pairs and connects through the older device stream of EVTARA.FIT.Devices, which this
	/// class presents as a message stream.
	/// </summary>
	public class BluetoothStream : ByteStreamBase, IDiscoverable
	{
		private readonly BluetoothDeviceInfo _deviceInfo;
		private readonly int[] _classOfDeviceFilter;
		private readonly int _readBufferLength;
		private LegacyBluetoothStream _stream;

		public BluetoothStream(BluetoothDeviceInfo deviceInfo, int[] classOfDeviceFilter, int readBufferLength)
		{
			_deviceInfo = deviceInfo;
			_classOfDeviceFilter = classOfDeviceFilter;
			_readBufferLength = readBufferLength;
			ConnectionType = ConnectionType.Bluetooth;
		}

		/// <summary>
		/// Pairs only with the class of device that the given device itself reports.
		/// </summary>
		public BluetoothStream(BluetoothDeviceInfo deviceInfo, int readBufferLength)
			: this(deviceInfo, new[] { deviceInfo.ClassOfDevice.ValueAsInt32 }, readBufferLength)
		{
		}

		public BluetoothDeviceInfo DeviceInfo { get { return _deviceInfo; } }

		public override string ConnectionString
		{
			get { return _deviceInfo == null ? null : _deviceInfo.DeviceAddress.ToString(); }
		}

		public bool IsConnected
		{
			get { var s = _stream; return s != null && s.IsConnected; }
		}

		/// <summary>
		/// Pairs with the device when needed and connects to its serial port service.
		/// </summary>
		public void Connect()
		{
			if (_stream != null)
				return;
			var stream = new LegacyBluetoothStream(_deviceInfo, _classOfDeviceFilter, _readBufferLength);
			stream.DataRead += stream_DataRead;
			stream.Closed += stream_Closed;
			_stream = stream;
		}

		private void stream_DataRead(object sender, DataEventArgs e)
		{
			RaiseMessageReceived(e.Bytes, e.Bytes.Length);
		}

		private void stream_Closed(object sender, EventArgs e)
		{
			Dispose();
		}

		public override bool IsOpen
		{
			get { var s = _stream; return s != null && s.IsOpen; }
		}

		/// <summary>
		/// Connects when not yet connected and starts reading.
		/// </summary>
		public override bool Open()
		{
			Connect();
			_stream.Open();
			return IsOpen;
		}

		public override void Send(byte[] msg)
		{
			var stream = _stream;
			if (stream == null)
				throw new InvalidOperationException("Not connected: " + ConnectionString);
			stream.Write(msg, 0, msg.Length);
		}

		protected override void Close()
		{
			var stream = _stream;
			if (stream != null)
			{
				stream.DataRead -= stream_DataRead;
				stream.Closed -= stream_Closed;
				stream.Dispose();
			}
		}
	}
}
