/*
 * Report data adding a list of LossReading entries to IReportInfo's fields.
 */
using System.Collections.Generic;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports
{
    public interface ILossReportInfo : IReportInfo
    {
        IList<LossReading> Readings { get; }
    }
}
