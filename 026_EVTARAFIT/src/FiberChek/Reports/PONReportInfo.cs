/*
 * Report info holding PONReadingTuple groups, each of which carries its own readings list.
 */
namespace EVTARA.FIT.FiberChek.Reports
{
    using System.Collections.Generic;
    using EVTARA.FIT.ENI;

    public class PONReportInfo : ReportInfo, IPONReportInfo
    {
        public IList<PONReadingTuple> Readings { get; set; }
    }
}
