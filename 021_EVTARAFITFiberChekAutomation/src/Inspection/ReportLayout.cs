namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// The layout of a saved report.
	/// </summary>
	public enum ReportLayout
	{
		Portrait,
		Landscape,
		Pdf,
		CsvFile
	}
}
