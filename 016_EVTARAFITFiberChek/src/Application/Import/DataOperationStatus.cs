/*
 * Names the states of a data operation, including the kind of data being handled: reports,
 * captured images or readings.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    public enum DataOperationStatus
    {
        NotStarted,
        Started,
        Reports,
        CapturedImages,
        OPMReadings,
        Progress,
        Canceled,
        CompletedSuccessfully,
        CompletedWithErrors,
        // Other names for the values above (callers use both).
        InProgress = Progress,
        Updated = Progress,
        Cancelled = Canceled,
        /// <summary>
        /// Completed and Success both equal CompletedSuccessfully (7), and Failed and Failure equal
        /// CompletedWithErrors (8), just as InProgress and Updated equal Progress (5). Such names
        /// compare equal, a switch cannot list them as separate cases, and ToString may print any
        /// of them.
        /// </summary>
        Completed = CompletedSuccessfully,
        Success = CompletedSuccessfully,
        Failed = CompletedWithErrors,
        Failure = CompletedWithErrors,
    }
}
