using System;

namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// Represents a EVTARA device
	/// </summary>
	public interface IJDSUDeviceInfo
	{
		//These properties are not Observable because they are constant properties,
		//and reading from the remoted cache is faster and easier.

		//NOTE: Always use 'DisplayName' when displaying the device name to a user
		//or when storing the device name in a configuration file.

		//NOTE: Always use 'FixedName' when concatenating a file name
		//with the name of a device.

		/// <summary>
		/// Gets the display name of the device, if available.
		/// This property returns the most suitable name for displaying to the user,
		/// such as "Microscope" instead of "Monarch_Microscope".
		/// This should be used when displaying results to the user, or when
		/// storing references to these names, such as in a configuration file.
		/// Do not use this to create file names, because this could contain
		/// characters that are not valid in file names.  Use FixedName for this instead.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets the device's name with invalid filename characters removed or replaced,
		/// or null if the name could not be determined.
		/// This property returns a deterministic name for the device, and any invalid
		/// filename characters are removed or replaced.
		/// This name should be used when generating file names.  Do not use this when displaying
		/// names to the user, use DisplayName for this instead.
		/// </summary>
		string FixedName { get; }
		
		/// <summary>
		/// SerialNumber, DeviceClass and FirmwareVersion are constant for a device.
		/// </summary>
		string SerialNumber { get; }

		EVTARADeviceClass DeviceClass { get; }

		Version FirmwareVersion { get; }
	}
}
