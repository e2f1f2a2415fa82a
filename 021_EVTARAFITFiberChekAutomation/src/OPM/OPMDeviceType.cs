namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// The model of a power meter. Its values are those of the power-meter library's device type,
	/// which the server passes on as they are.
	/// </summary>
	public enum OPMDeviceType
	{
	}
}
