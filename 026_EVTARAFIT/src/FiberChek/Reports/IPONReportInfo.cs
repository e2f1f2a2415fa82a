/*
 * Report data adding a list of PONReadingTuple entries to IReportInfo's fields.
 */
using System.Collections.Generic;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports
{
    public interface IPONReportInfo : IReportInfo
    {
        IList<PONReadingTuple> Readings { get; }
    }
}
