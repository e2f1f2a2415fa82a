using System.Collections.Generic;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports.ENI {
    /// <summary>
    /// A class containing information about a specific Tier1 MFR (Multi-fiber, or MPO) report.
    /// See Tier1ReportInfo for information about generating the corresponding XML data.
    /// </summary>
    public class Tier1MFRReportInfo : ReportInfo, ITier1MFRReportInfo {
        /// <summary>
        /// The MFR generator writes no FiberFaces section, so LinkedInspections is not read by
        /// Tier1ReportXmlGenerator.
        /// </summary>
        public EVTARA.FIT.ENI.Tier1MFRMeasurement Measurement { get; set; }
        public IList<MScopeTestedImageData> LinkedInspections { get; set; }

        /// <summary>
        /// Becomes the top-level Result, independent of the measurement's own pass/fail.
        /// </summary>
        public bool OverallPassFail { get; set; }

        public int PassCount { get; set; }
        public int FailCount { get; set; }
    }
}
