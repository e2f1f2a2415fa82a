/*
 * Defines the two public enums of the sync feature: the coarse status of a sync as it runs, and
 * its final result. Each member is tagged through Localize with a key from Strings.
 */
using EVTARA.FIT.FiberChek.Application.StrataSync.Localization;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum SyncStatus
    {
        [Localize(Strings.Initializing)]
        Initializing,
        [Localize(Strings.Connecting)]
        Connecting,
        [Localize(Strings.DownloadingFiles)]
        DownloadingFiles,
        [Localize(Strings.UploadingFiles)]
        UploadingFiles,
        [Localize(Strings.SyncComplete)]
        SyncComplete,
        [Localize(Strings.Error)]
        Error,
        [Localize(Strings.Unknown)]
        Unknown,
        /// <summary>
        /// Aborted carries the same Error key as Error.
        /// </summary>
        [Localize(Strings.Error)]
        Aborted,
    }

    /// <summary>
    /// Values run from 0 to 10 by position and do not line up with tscResult_e. For example, 2 is
    /// Error_SyncFailure here but TSC_STATUS_SUCCESS_HOLDING_BIN there, so converting between the
    /// two has to go by name, not by number.
    /// </summary>
    public enum SyncResult
    {
        [Localize(Strings.Success)]
        Success,
        [Localize(Strings.SuccessHoldingBin)]
        Success_HoldingBin,
        [Localize(Strings.Error_SyncFailure)]
        Error_SyncFailure,
        [Localize(Strings.Error_NetworkError)]
        Error_NetworkError,
        [Localize(Strings.Error_TPPBusy)]
        Error_TPPBusy,
        [Localize(Strings.Error_GeneralError)]
        Error_GeneralError,
        [Localize(Strings.Error_OpenError)]
        Error_OpenError,
        [Localize(Strings.Error_SyncImmediatebortError)]
        Error_SyncImmediateAbort,
        [Localize(Strings.Error_UserAbort)]
        Error_UserAbort,
        [Localize(Strings.Error_NoAccountID)]
        Error_NoAccountID,
        [Localize(Strings.Unknown)]
        Unknown,
        // Another name for Error_NoAccountID.
        NoAccountID = Error_NoAccountID,
    }
}
