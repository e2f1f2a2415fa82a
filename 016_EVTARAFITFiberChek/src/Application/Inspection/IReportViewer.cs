/*
 * Contract for showing a report, either from a file path or from an HTML string.
 */
#pragma warning disable 1591

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public interface IReportViewer
	{
		void Show(string filePath);
		void ShowHTML(string html);
	}
}
