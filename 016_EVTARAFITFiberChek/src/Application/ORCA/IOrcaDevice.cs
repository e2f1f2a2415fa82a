using cat = EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Communication;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Database;
using Graphix = EVTARA.FIT.FiberChek.Graphix;
using Microscopes = EVTARA.FIT.FiberChek.Microscopes;
using Globalization = System.Globalization;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	/// <summary>
	/// A handheld test unit that works either as a power meter or as a microscope and stores
	/// profiles, images and readings.
	/// </summary>
	public interface IOrcaDevice : IProfileStore, Import.IDataStorageDevice, INotifyPropertyChanged
	{
		object ConnectionPathID { get; }

		bool IsConnected { get; }

		string DisplayName { get; }

		SCFDeviceType DeviceType { get; }
		EVTARA.FIT.Devices.DeviceFamily DeviceFamily { get; }
		/// <summary>
		/// A unit of this family with no display of its own.
		/// </summary>
		bool IsScreenlessViper { get; }

		OPM.IOPMDevice LogicalOPM { get; }
		Microscopes.SCFMicroscope LogicalPCM { get; }
		/// <summary>
		/// Selects which of the two logical devices the unit presents.
		/// </summary>
		OrcaLogicalDevice LogicalDeviceMode { get; set; }

		string DeviceHardwareAssembly { get; }
		string DeviceHardwareVersion { get; }
		Version DeviceFirmwareVersion { get; }
		/// <summary>
		/// Firmware version of the built-in power meter part.
		/// </summary>
		Version V2OpmFirmwareVersion { get; }

		DateTime CurrentDateTime { get; }
		/// <summary>
		/// Sets the device clock to the host clock.
		/// </summary>
		void SyncDateTime();

		IList<StoredImageInfo> GetStoredImageInfos();
		IDictionary<string, StoredGroupInfo> GetStoredGroupInfos();

		/// <summary>
		/// The handle comes from the stored image list; false means the import failed.
		/// </summary>
		bool ImportConnectorMetaData(string handle, out StorageMetadata metadata);
		/// <summary>
		/// The low, high and single magnification images are returned separately; which are filled
		/// depends on what was stored.
		/// </summary>
		bool ImportImage(string handle, out Graphix.FCProImage lowMag, out Graphix.FCProImage highMag, out Graphix.FCProImage singleImage);
		bool ImportInspection(StoredImageInfo info, out FiberChek.Inspection.CombinedInspectionResult inspectionResult, out UserInfo userInfo);

		/// <summary>
		/// Locking and unlocking should be paired around imports and deletions.
		/// </summary>
		bool LockImageStore();
		bool UnlockImageStore();

		StoredOPMData GetOPMData();
		bool DeleteOPMData();
		bool DeleteAllStoredData();
		bool DeleteStoredImage(StoredImageInfo info);

		/// <summary>
		/// Set while firmware is being written.
		/// </summary>
		bool UpdateInProgress { get; set; }

		string Model { get; }
		string SerialNumber { get; }
		string Label { get; }
		string UniqueID { get; }
		DateTime ManufacturingDate { get; }

		Globalization.CultureInfo SelectedLanguage { get; }
		bool SetSelectedLanguage(Globalization.CultureInfo locale);
		/// <summary>
		/// First firmware version that supports language selection.
		/// </summary>
		Version LanguageEnablingVersion { get; }
		IList<Globalization.CultureInfo> GetEnabledLanguages();

		void ShowAdvancedDialog();

		/// <summary>
		/// Gets the OPM calibration expiration date.
		/// </summary>
		DateTime OPMCalExpDate { get; }

		/// <summary>
		/// Imports all available log files from the connected ORCA to the specified directory.
		/// </summary>
		/// <param name="destDir">The directory where log files will be imported.</param>
		/// <returns>Number of log files downloaded.</returns>
		int ImportLogs(string destDir);

		/// <summary>
		/// Clears the log files on the ORCA.
		/// </summary>
		void DeleteLogs();

		bool NeedsUpdate { get; }
		bool NeedsWifiUpdate { get; }
		int UpdateWifi();

		/// <summary>
		/// Set while the host is busy with the device.
		/// </summary>
		bool HostBusy { get; set; }

		/// <summary>
		/// Occurs when an image has been saved to the device's internal memory.  Either an inspection,
		/// a connector image, or a connector image with inspected ferrule.
		/// </summary>
		event EventHandler ImageSavedOnDevice;

		/// <summary>
		/// Gets the battery level percent if available.
		/// </summary>
		int? BatteryLevelPercent { get; }

		/// <summary>
		/// Gets the battery voltage if available.
		/// </summary>
		double? BatteryLevelVolts { get; }

		/// <summary>
		/// Gets the charging status if available.
		/// </summary>
		BatteryStatus? BatteryStatus { get; }

		/// <summary>
		/// Null when the device does not report this setting.
		/// </summary>
		AutoOffTime? AutoOffOnBattery { get; set; }

		AutoOffTime? AutoOffOnPower { get; set; }
		AutoOffTime? ScreensaverOnBattery { get; set; }
		AutoOffTime? ScreensaverOnPower { get; set; }

		string GetUserInfoFieldValue(UserInfoFieldID fieldID);
		void SetUserInfoFieldValue(UserInfoFieldID fieldID, string value);

		/// <summary>
		/// Whether the device can erase all stored data in one step.
		/// </summary>
		bool SupportsFastDeleteAll { get; }

		/// <summary>
		/// True while a factory reset is running.
		/// </summary>
		bool IsFRInProgress { get; }
	}

	/// <summary>
	/// NONE means the unit is acting as neither logical device.
	/// </summary>
	public enum OrcaLogicalDevice { NONE, OPM, PCM }
}
