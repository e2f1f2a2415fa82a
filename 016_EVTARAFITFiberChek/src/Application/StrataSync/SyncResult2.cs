/*
 * Possible results of a sync. Unknown is the default value 0.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum SyncResult2
    {
        Unknown,

        Success,

        Success_InHoldingBin,

        NeedsLogin,

        UserCancelled,

        Error_NoInternet,

        Error_LostConnection,

        Error_ServerError,

        Error_Other,

        // Other names for the values above (callers use both).
        CanNotReachStrataSyncServer = Error_NoInternet,
        NotLoggedIn = NeedsLogin,
        Synchronized = Success,
    }
}
