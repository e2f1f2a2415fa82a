namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// The units of a power reading: absolute dBm, dB relative to the reference, or linear mW.
	/// </summary>
	public enum OPMPowerUnits
	{
		dBm,
		dB,
		mW
	}
}
