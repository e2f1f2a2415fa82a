/*
 * Holds the data for a job status report: start and end times, the expected fiber count and a list
 * of tested fibers as label, pass flag and time.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports {
    public class JobStatusReportInfo : ReportInfo, IJobStatusReportInfo {
        public JobStatusReportInfo() {
            // Created here so FiberSummary is never null after construction, and its private
            // setter keeps callers from replacing it.
            FiberSummary = new List<Tuple<String, bool, DateTime>>();
        }

        /// <summary>
        /// Gets the fiber summary.
        /// </summary>
        /// <value>The fiber summary.</value>
        public IList<Tuple<String, bool, DateTime>> FiberSummary { get; private set; }

        public DateTime JobStart { get; set; }

        public DateTime JobEnd { get; set; }

        public int TotalFibers { get; set; }
    }
}
