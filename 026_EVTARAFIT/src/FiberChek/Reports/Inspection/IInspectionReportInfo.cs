/*
 * Inspection report data: the combined inspection result plus calibration name and label, on top
 * of IReportInfo fields.
 */
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Reports.Inspection
{
    public interface IInspectionReportInfo : IReportInfo
    {
        CombinedInspectionResult Result { get; }
        string CalibrationName { get; }
        string CalibrationLabel { get; }
    }
}
