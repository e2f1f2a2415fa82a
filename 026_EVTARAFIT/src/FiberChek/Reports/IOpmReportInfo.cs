/*
 * Report data adding a list of OPMRecord entries to IReportInfo's fields.
 */
using System.Collections.Generic;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Reports
{
    public interface IOpmReportInfo : IReportInfo
    {
        IList<OPMRecord> Readings { get; }
    }
}
