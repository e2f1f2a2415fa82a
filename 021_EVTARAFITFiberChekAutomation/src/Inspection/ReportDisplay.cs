namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Where a report is shown after it is archived; None means it is not shown. The server maps
	/// it by name onto its settings, so the names must stay the same as there.
	/// </summary>
	public enum ReportDisplay
	{
		FCPro,
		IE,
		DefaultBrowser,
		None
	}
}
