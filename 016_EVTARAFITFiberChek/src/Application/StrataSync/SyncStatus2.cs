/*
 * Sync stages, numbered 0 to 3 in declaration order.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum SyncStatus2
    {
        PreparingFiles,

        Initializing,

        UploadingFiles,

        Done
    }
}
