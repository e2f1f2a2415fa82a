namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// The kind of device that an IJDSUDeviceInfo describes.
	/// </summary>
	public enum EVTARADeviceClass
	{
		Microscope,
		OpticalPowerMeter,
		OLP_82
	}
}
