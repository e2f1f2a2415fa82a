using System.Collections.Generic;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports
{
    /// <summary>
    /// Report data for power-meter readings.
    /// </summary>
    public class BBPowReportInfo : ReportInfo, IBBPowReportInfo
    {
        /// <summary>
        /// Gets or sets the readings.
        /// </summary>
        /// <value>The readings.</value>
        public IList<BBPowReading> Readings { get; set; }
    }
}
