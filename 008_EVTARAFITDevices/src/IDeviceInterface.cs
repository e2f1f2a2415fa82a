using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A connection to one device, through which a device host sends and receives interface
	/// messages.
	/// </summary>
	public interface IDeviceInterface : IDiscoverable, IDisposable, ISendInterfaceMessage, IInterfaceMessageReceived
	{
		void Connect();
		void Disconnect();
		bool IsConnected { get; }
		bool IsDisposed { get; }
		/// <summary>
		/// Identifies the physical connection (port name, address).
		/// </summary>
		object ConnectionPathID { get; }
		string ModelInfo { get; }
		/// <summary>
		/// The discovery object that found this interface, if any.
		/// </summary>
		object Discoverer { get; }
		event EventHandler Disconnected;
	}
}
