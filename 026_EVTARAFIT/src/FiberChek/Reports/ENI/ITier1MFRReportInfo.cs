/*
 * Tier1 MFR measurement report data: linked inspection images, overall pass/fail and pass and fail
 * counts, plus IReportInfo's shared fields.
 */
using System.Collections.Generic;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports.ENI
{
    public interface ITier1MFRReportInfo : IReportInfo
    {
        Tier1MFRMeasurement Measurement { get; }
        IList<MScopeTestedImageData> LinkedInspections { get; }
        bool OverallPassFail { get; }
        int PassCount { get; }
        int FailCount { get; }
    }
}
