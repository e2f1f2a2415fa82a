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
		P5000IBunny,
		P5ki,
		SCF_EmbeddedFocis,
		SCF_FOCIS,
		SCF_FTBx_ONT,
		SCF_MP60,
		SCF_P5000i,
		Undefined,
	}
}
