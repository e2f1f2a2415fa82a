namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// What a reading holds: a value, a reading above or below the meter's range, no number, or
	/// Dark when no meter is selected.
	/// </summary>
	public enum OPMReadingValueType
	{
		Value,
		Above,
		Below,
		NaN,
		Dark
	}
}
