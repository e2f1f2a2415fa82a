/*
 * Event data for export and import progress. Each type carries a status and a completed fraction
 * fixed at construction, plus a settable Cancel flag that lets a handler pass a request back to
 * the code that raised the event.
 */
namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    using System;

    public class ExportJobProgressEventArgs : EventArgs
    {
        public ExportJobProgressEventArgs(ExportJobStatus status, double fractionCompleted)
        {
            Status = status;
            FractionCompleted = fractionCompleted;
        }

        public ExportJobStatus Status { get; private set; }

        public double FractionCompleted { get; private set; }

        public Boolean Cancel { get; set; }
    }

    public class ImportJobProgressEventArgs : EventArgs
    {
        public ImportJobProgressEventArgs(ImportJobStatus status, double fractionCompleted)
        {
            Status = status;
            FractionCompleted = fractionCompleted;
        }

        public ImportJobStatus Status { get; private set; }

        public double FractionCompleted { get; private set; }

        public Boolean Cancel { get; set; }
    }
}
