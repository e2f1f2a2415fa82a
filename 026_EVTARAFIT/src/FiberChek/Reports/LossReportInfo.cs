using System.Collections.Generic;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports
{
    /// <summary>
    /// Report data for loss readings.
    /// </summary>
    public class LossReportInfo : ReportInfo, ILossReportInfo
    {
        /// <summary>
        /// Gets or sets the readings.
        /// </summary>
        /// <value>The readings.</value>
        public IList<LossReading> Readings { get; set; }
    }
}
