/*
 * Stages of consolidated report generation. The aliases share values with earlier stages:
 * Completed equals PrimaryReportCompleted (3), Failed equals Error (6), and Finished equals
 * Started (1).
 */
namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    public enum ConsolidatedReportStatus
    {
        NotStarted,
        Started,
        PrimaryReportGenerating,
        PrimaryReportCompleted,
        SecondaryReportsGenerating,
        SecondaryReportsCompleted,
        Error,
        LoadingIndividualReports,
        WritingConsolidatedReport,
        LaunchingConsolidatedReport,
        BeginSeriesImagesGeneration = PrimaryReportGenerating,
        Completed = PrimaryReportCompleted,
        Failed = Error,
        Finished = Started
    }
}
