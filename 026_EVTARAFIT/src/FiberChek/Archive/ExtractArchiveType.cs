/*
 * Selects how much of an archive is extracted: complete data, report data or pass/fail data.
 */
namespace EVTARA.FIT.FiberChek.Archive
{
    public enum ExtractArchiveType
    {
        EA_CompleteData,
        EA_ReportData,
        EA_PassFailData
    }
}
