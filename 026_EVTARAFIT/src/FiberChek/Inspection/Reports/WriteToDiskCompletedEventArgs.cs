/*
 * Carries a file path and report format to event handlers; both are fixed at construction since
 * the setters are private.
 */
using System;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    public class WriteToDiskCompletedEventArgs : EventArgs
    {
        public WriteToDiskCompletedEventArgs(string filePath, ReportFormat format)
        {
            FilePath = filePath;
            Format = format;
        }

        public string FilePath { get; private set; }

        public ReportFormat Format { get; private set; }
    }
}
