/*
 * Report info carrying a list of OPMRecord readings alongside the inherited ReportInfo fields.
 */
namespace EVTARA.FIT.FiberChek.Reports
{
    using EVTARA.FIT.USBPowerMeter;
    using System.Collections.Generic;

    public class OpmReportInfo : ReportInfo, IOpmReportInfo
    {
        public IList<OPMRecord> Readings { get; set; }
    }
}
