using System.Collections.Generic;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports.ENI {
    /// <summary>
    /// A class containing information about a Tier1-only (OLTS) ENI report.
    /// Tier1ReportInfo objects are created by ENIReportInfoGenerator and
    /// then passed into Tier1ReportXmlGenerator which can serialize the object
    /// information into an XML form for HTML report generation.
    /// For information about the Tier1 OLTS test, see Tier1Measurement.
    /// </summary>
    public class Tier1ReportInfo : ReportInfo, ITier1ReportInfo {
        public EVTARA.FIT.ENI.Tier1Measurement Measurement { get; set; }
        public IList<MScopeTestedImageData> LinkedInspections { get; set; }
        /// <summary>
        /// OverallPassFail is written as the report's top-level Result, separate from the
        /// measurement's own Tier1Result, so the two can differ.
        /// </summary>
        public bool OverallPassFail { get; set; }

        /// <summary>
        /// PassCount and FailCount are not read by Tier1ReportXmlGenerator.
        /// </summary>
        public int PassCount { get; set; }
        public int FailCount { get; set; }
    }
}
