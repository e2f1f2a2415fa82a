namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// A power-meter reading formatted for display, each part as text.
	/// </summary>
	public interface IFormattedOPMReading
	{
		string Reading { get; }
		string Units { get; }
		string Wavelength { get; }
		string Frequency { get; }
	}
}
