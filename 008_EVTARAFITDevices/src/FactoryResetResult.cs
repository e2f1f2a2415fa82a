namespace EVTARA.FIT.SmartClassFiber
{
	/// <summary>
	/// The outcome of a factory reset (reflashing a device with its factory reset package); beside
	/// <see cref="FirmwareResult"/>.
	/// </summary>
	public enum FactoryResetResult
	{
		Success,
		SuccessRebootRequired,
		Error,
		NoFirmware,
		ConnectionLost,
		DeployProgramOffline,
	}
}
