/*
 * Report data adding a list of BBPowReading entries to IReportInfo's fields.
 */
using System.Collections.Generic;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports
{
    public interface IBBPowReportInfo : IReportInfo
    {
        IList<BBPowReading> Readings { get; }
    }
}
