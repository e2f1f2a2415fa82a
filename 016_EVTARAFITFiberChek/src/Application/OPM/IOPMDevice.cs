using cat = EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.FiberChek.Profiles;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace EVTARA.FIT.FiberChek.Application.OPM
{
	/// <summary>
	/// Common contract for optical power meters; changes are made through commands rather than
	/// setters.
	/// </summary>
	public interface IOPMDevice : IDiscoverable, INotifyPropertyChanged
	{
		/// <summary>
		/// The initialize command.  Should return true if initialized successfully.
		/// </summary>
		cat.ICATCommand Initialize { get; }
		/// <summary>
		/// Indicates whether the device has been initialized. (see <seealso cref="Initialize"/>)
		/// </summary>
		bool IsInitialized { get; }

		/// <summary>
		/// Indicates whether the device has been unlocked for use.
		/// </summary>
		bool IsUnlocked { get; }
		/// <summary>
		/// Command to try unlocking the device.  Should return true if unlocked successfully.
		/// </summary>
		cat.ICATCommand TryUnlock { get; }

		/// <summary>
		/// Gets the device type.
		/// </summary>
		DeviceType DeviceType { get; }

		/// <summary>
		/// Gets the serial number.
		/// </summary>
		byte[] SerialNumber { get; }

		/// <summary>
		/// The serial number bytes in text form for display.
		/// </summary>
		string SerialNumberString { get; }

		/// <summary>
		/// The full device ID.  For PC-OPM it returns the model string.  For PC-OPW it is formatted as [type] SF500PB [model] [serial number].
		/// </summary>
		string UniqueID { get; }

		/// <summary>
		/// Version reported by the connected device.
		/// </summary>
		Version CurrentFirmwareVersion { get; }

		/// <summary>
		/// Newest version available to flash; when it is greater than the current version, an
		/// update is pending.
		/// </summary>
		Version LatestFirmwareVersion { get; }

		/// <summary>
		/// Reads a summary of the device identity.
		/// </summary>
		IDeviceInfo GetDeviceInfo();

		/// <summary>
		/// Time between readings while readings are running.
		/// </summary>
		double ReadingInterval { get; set; }
		/// <summary>
		/// Raised for each reading that arrives while readings are running.
		/// </summary>
		event Action<IReadingValues> ReadingRecieved;

		/// <summary>
		/// The latest reading formatted in the current units.
		/// </summary>
		FormattedReadingValue CurrentFormattedReading { get; }

		IReadingValues CurrentReadingValues { get; }

		cat.ICATCommand StartReadings { get; }
		cat.ICATCommand StopReadings { get; }

		/// <summary>
		/// Gets the preferred power units.
		/// </summary>
		PowerUnits Units { get; }
		/// <summary>
		/// Sets the preferred power units.  Units will be sent to the underlying OPM.
		/// </summary>
		cat.ICATCommand<PowerUnits> SetUnits { get; }
		/// <summary>
		/// Sets REF to current value for PC OPM.
		/// </summary>
		cat.ICATCommand SetReference { get; }
		/// <summary>
		/// Gets the current wavelength, in nanometers.
		/// </summary>
		int Wavelength { get; }
		/// <summary>
		/// Sets the current wavelength, in nanometers.
		/// </summary>
		cat.ICATCommand<int> SetWavelength { get; }

		/// <summary>
		/// Turns automatic wavelength detection on or off.
		/// </summary>
		cat.ICATCommand<bool> SetIsAutoWavelengthMode { get; }

		bool IsAutoWavelengthMode { get; }

		/// <summary>
		/// Wavelengths stored on the meter, with their settings.
		/// </summary>
		ReadOnlyObservableCollection<StoredWavelength> StoredWavelengthInfo { get; }

		cat.ICATCommand<IEnumerable<StoredWavelength>> UpdateWavelengthInfo { get; }

		/// <summary>
		/// The list may hold no more than MaxAllowableStoredWavelengths entries.
		/// </summary>
		ReadOnlyObservableCollection<int> StoredWavelengths { get; }

		cat.ICATCommand<IEnumerable<int>> AddStoredWavelengths { get; }

		cat.ICATCommand<IEnumerable<int>> RemoveStoredWavelengths { get; }

		/// <summary>
		/// Counts the readings held in device memory without loading them.
		/// </summary>
		int GetStoredReadingCount();

		/// <summary>
		/// Loads the readings that have been recorded, in order from oldest to newest.
		/// </summary>
		IEnumerable<IReadingValues> GetStoredReadings();

		/// <summary>
		/// Erases the readings held in device memory.
		/// </summary>
		cat.ICATCommand ClearStoredReadings { get; }

		#region properties for PC only

		/// <summary>
		/// Raised when the device stores a reading, with the stored values.
		/// </summary>
		event System.EventHandler<DotNetCommons.EventArgs<IReadingValues>> ValueStored;
		event EventHandler ValueDeleted;
		event EventHandler ButtonPressed;
		event EventHandler ButtonHeld;

		/// <summary>
		/// Reading level used to check pass or fail.
		/// </summary>
		double Threshold { get; }

		cat.ICATCommand<double> SetThreshold { get; }

		/// <summary>
		/// When on, the device stays powered rather than turning itself off.
		/// </summary>
		bool IsPermPowerMode { get; }

		cat.ICATCommand<bool> SetPermPowerMode { get; }

		#endregion properties for PC only

		/// <summary>
		/// Identifies the physical connection, so the same device seen twice can be matched.
		/// </summary>
		object ConnectionPathID { get; }

		bool IsConnected { get; }

		string DisplayName { get; }

		/// <summary>
		/// Flashes the newest firmware and reports the result.
		/// </summary>
		OPMFirmwareResult UpdateFirmware();

		int MaxAllowableStoredWavelengths { get; }

		/// <summary>
		/// True while the shown reading is held and not updated.
		/// </summary>
		bool AreReadingsFrozen { get; }

		int HardwareVersion { get; }

	}
}
