namespace EVTARA.FIT.Devices.Firmware
{
	/// <summary>
	/// A firmware package file opened for an update; the package kinds (firmware or factory reset, per
	/// device line) add what their updaters read from it.
	/// </summary>
	public interface IFirmwarePackage
	{
		FirmwareFamily Family { get; }
	}

	/// <summary>
	/// Marks the description of a factory reset package (as opposed to a firmware update package).
	/// </summary>
	public interface IFactoryResetPackageInfo : IFirmwarePackageInfo
	{
	}
}
