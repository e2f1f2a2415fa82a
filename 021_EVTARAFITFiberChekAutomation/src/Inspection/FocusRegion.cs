namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public enum FocusRegion
	{
		/// <summary>
		/// Focus quality bands reported as CurrentFocusRegion. Undefined means no focus value yet;
		/// High is the top band, to which the server limits what it reports.
		/// </summary>
		Undefined = -1,
		Red,
		Yellow,
		Green,
		Blue,
		High
	}
}
