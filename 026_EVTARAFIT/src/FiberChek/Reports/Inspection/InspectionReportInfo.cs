/*
 * Carries an inspection report's combined result plus calibration name and label on top of the
 * shared report fields.
 */
using EVTARA.FIT.FiberChek.Inspection;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;

namespace EVTARA.FIT.FiberChek.Reports.Inspection
{
    public class InspectionReportInfo : ReportInfo, IInspectionReportInfo {
        public CombinedInspectionResult Result { get; set; }
        public string CalibrationName { get; set; }
        public string CalibrationLabel { get; set; }
    }
}
