namespace EVTARA.FIT.FiberChek.Application.OPM
{
	/// <summary>
	/// The units in which power can be
	/// </summary>
	public enum PowerUnits
	{
		/// <summary>
		/// Absolute power in decibel-milliwatts; dB is relative to the stored reference and mW is
		/// linear power.
		/// </summary>
		dBm,
		dB,
		mW,
	}
}
