namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// The model of a power meter. Its values are those of the power-meter library's device type,
	/// which the server passes on as they are.
	/// </summary>
	public enum OPMDeviceType
	{
		_UNDEFINED = -1,
		NoDevice = 0,
		USBPowerMeter8,
		AdvancedOPM,
		PowerChekOPM,
		OPM_SERIES_X,
		FIP_200B,
		Ingenieur,
		LVTESPower,
		PowerMaster,
		USB_P5000i,
		Virtual_Powermeter,
		PowerChek,
		MasterORCA,
		OLPsx,
		POWERPRO,
		EADAPTER,
		TEST,
		UNKNOWN
	}
}
