using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Carries the bytes read from or written to a device stream.
	/// </summary>
	public class DataEventArgs : EventArgs
	{
		public DataEventArgs(byte[] bytes)
		{
			Bytes = bytes;
		}

		public byte[] Bytes { get; private set; }
	}

	/// <summary>
	/// A device stream that raises an event for each block of bytes read.
	/// </summary>
	public interface IDeviceInputStream
	{
		event EventHandler<DataEventArgs> DataRead;
	}

	/// <summary>
	/// A device stream that bytes can be written to.
	/// </summary>
	public interface IDeviceOutputStream
	{
		void Write(byte[] bytes, int startIndex, int length);
		void FlushBuffers();
	}

	/// <summary>
	/// A bidirectional byte stream to one device (HID, Bluetooth, serial).
	/// </summary>
	public interface IDeviceIOStream : IDeviceInputStream, IDeviceOutputStream, IDisposable
	{
		void Open();
		void Close();
		event EventHandler Closed;
		bool IsOpen { get; }
		bool IsDisposed { get; }
		object ConnectionPathID { get; }
	}
}
