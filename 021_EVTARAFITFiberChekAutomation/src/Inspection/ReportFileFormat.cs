/*
 * The two file formats a report can be written in.
 */
namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public enum ReportFileFormat
	{
		HTML,
		PDF
	}
}
