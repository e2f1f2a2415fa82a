namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public enum FocusRegion
	{
		/// <summary>
		/// Focus quality bands reported as CurrentFocusRegion.
		/// </summary>
		Red,
		Yellow,
		Green,
		Blue
	}
}
