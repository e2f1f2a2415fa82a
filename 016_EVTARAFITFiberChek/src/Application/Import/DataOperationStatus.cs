using System;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    /// <summary>
    /// Progress stages of an import or delete, in the order the counts come in.
    /// </summary>
    public enum DataOperationStatus
    {
        NotStarted,
        Started,
        Reports,
        CapturedImages,
        OPMReadings,
        /// <summary>
        /// A general progress update within a stage.
        /// </summary>
        Progress,
        Canceled,
        CompletedSuccessfully,
        CompletedWithErrors,
    }
}
