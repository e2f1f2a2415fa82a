/*
 * Import workflow that reports counts of inspection reports, grouped reports, captured images and
 * readings. It raises status events both for importing and for deleting all stored data, and
 * offers a cancel method for each.
 */
using EVTARA.FIT.Applications.Commanding;
using System;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    public interface ISmartFiberImportWorkflow : IImportWorkflow
    {
        int InspectionReportCount { get; }
        int GroupedInspectionReportCount { get; }
        int CapturedImageCount { get; }
        int OPMReadingsCount { get; }
        event EventHandler<ImportEventArgs> ImportStatusUpdated;
        void CancelImport();

        ICATCommand DeleteAllStoredData { get; }
        event EventHandler<ImportEventArgs> DeleteStatusUpdated;
        void CancelDeleteAllStoredData();

    }
}
