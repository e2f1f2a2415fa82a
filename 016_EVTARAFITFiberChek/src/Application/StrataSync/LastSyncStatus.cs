/*
 * Status text for the last sync. Each constant's value is its display text, so SyncNeeded is "Sync
 * Needed", with a space.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public static class LastSyncStatus
    {
        public const string Ok = "Ok";

        public const string Synchronizing = "Synchronizing";

        public const string Failed = "Failed";

        public const string SyncNeeded = "Sync Needed";

        public const string UpgradeNeeded = "Upgrade Needed";
    }
}
