namespace EVTARA.FIT.Devices.Firmware
{
	/// <summary>
	/// The firmware lines that firmware packages are built for.
	/// </summary>
	public enum FirmwareFamily
	{
		None,
		All_IP5000i,
		FBPPWiFi,
		FTM5,
		FiberChek,
		IP5000i,
		Mava,
		OPM,
		ORCA,
		SCF_EmbeddedFocis,
		SCF_FOCIS,
		SCF_FTBx_ONT,
		SCF_MP60,
		SCF_P5000i,
		Undefined,
		// The P5000i line under the other names its callers use.
		P5ki = IP5000i,
		P5000IBunny = IP5000i,
	}
}
