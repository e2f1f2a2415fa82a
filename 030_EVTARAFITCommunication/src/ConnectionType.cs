using System;

namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// The kinds of link a stream runs over; a composite stream ORs those of its links.
	/// Usb/USBNormal, WiFi and LAN are other spellings of USB, Wifi and Network.
	/// </summary>
	[Flags]
	public enum ConnectionType
	{
		None = 0,
		USB = 0x01,
		Usb = USB,
		USBNormal = USB,
		Serial = 0x02,
		TCP = 0x04,
		Network = 0x08,
		LAN = Network,
		AccessPoint = 0x10,
		Wifi = 0x20,
		WiFi = Wifi,
		Bluetooth = 0x40,
		Heartbeat = 0x80,
		FiberChek = 0x100,
		All = USB | Serial | TCP | Network | AccessPoint | Wifi | Bluetooth | Heartbeat,
	}
}
