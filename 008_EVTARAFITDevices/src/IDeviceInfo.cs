using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Identity of a device.
	/// </summary>
	public interface IDeviceInfo
	{
		string Model { get; }
		string SerialNumber { get; }
		Version FirmwareVersion { get; }
		DateTime? CalibrationDate { get; }
	}

	/// <summary>
	/// Settable <see cref="IDeviceInfo"/>.
	/// </summary>
	public class DeviceInfo : IDeviceInfo
	{
		public DeviceInfo()
		{
		}

		/// <summary>
		/// Copies the identity of another device info.
		/// </summary>
		public DeviceInfo(IDeviceInfo other)
		{
			if (other == null)
				return;
			Model = other.Model;
			SerialNumber = other.SerialNumber;
			FirmwareVersion = other.FirmwareVersion;
			CalibrationDate = other.CalibrationDate;
		}

		public string Model { get; set; }
		public string SerialNumber { get; set; }
		public Version FirmwareVersion { get; set; }
		public DateTime? CalibrationDate { get; set; }
	}
}
