/*
 * Carries a consolidated report's progress to event handlers: a status, a current and a target
 * count, the output file path and the report format. All five are set once in the constructor and
 * are read-only outside the class.
 */
using System;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    public class ConsolidatedReportEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored exactly as given, with no checks, so a null path or a current count
        /// above the target passes through unchanged.
        /// </summary>
        public ConsolidatedReportEventArgs(ConsolidatedReportStatus status, 
                                           int currentCount, 
                                           int targetCount, 
                                           string filePath, 
                                           ReportFormat format)
        {
            Status = status;
            CurrentCount = currentCount;
            TargetCount = targetCount;
            FilePath = filePath;
            Format = format;
        }

        public ConsolidatedReportStatus Status { get; private set; }

        public int CurrentCount { get; private set; }

        public int TargetCount { get; private set; }

        public string FilePath { get; private set; }

        public ReportFormat Format { get; private set; }
    }   
}
