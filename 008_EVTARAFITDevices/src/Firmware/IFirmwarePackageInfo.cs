using System;

namespace EVTARA.FIT.Devices.Firmware
{
	/// <summary>
	/// Describes a firmware package that is on this machine or can be downloaded.
	/// </summary>
	public interface IFirmwarePackageInfo
	{
		FirmwareFamily Family { get; }
		string DisplayVersion { get; }
		int Revision { get; }
		bool IsLocked { get; }
		string LocalPath { get; }
		string RemotePath { get; }
		bool NeedsDownload { get; }
		double SizeMB { get; }
	}
}
