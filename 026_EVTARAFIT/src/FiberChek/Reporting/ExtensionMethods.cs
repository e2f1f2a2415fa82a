/*
 * Treats both single and grouped MPO report types as MPO.
 */
namespace EVTARA.FIT.FiberChek.Reporting
{
	public static class ExtensionMethods
	{
		public static bool IsMPOType(this ReportType reportType)
		{ return reportType == ReportType.MPO || reportType == ReportType.GroupedMPO; }
	}
}
