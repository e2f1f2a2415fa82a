using System;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// Progress of a StrataSync v2 sync. A callback sets Cancel to stop the sync; Result is null
    /// unless a result is passed.
    /// </summary>
    public class SyncEventArgs : EventArgs
    {
        public SyncEventArgs(SyncStatus2 status, IStrataSyncDevice currentDevice, string currentFileName, int totalUploadCount, int currentUploadCount)
        {
            Status = status;
            CurrentDevice = currentDevice;
            CurrentFileName = currentFileName;
            TotalUploadCount = totalUploadCount;
            CurrentUploadCount = currentUploadCount;
        }

        public SyncEventArgs(SyncStatus2 status, IStrataSyncDevice currentDevice, string currentFileName, int totalUploadCount)
            : this(status, currentDevice, currentFileName, totalUploadCount, 0)
        {
        }

        public SyncEventArgs(SyncStatus2 status) : this(status, null, null, 0, 0)
        {
        }

        public SyncEventArgs(SyncResult2 result, IStrataSyncDevice currentDevice) : this(SyncStatus2.Done, currentDevice, null, 0, 0)
        {
            Result = result;
        }

        public SyncEventArgs(SyncResult2 result) : this(result, null)
        {
        }

        public SyncStatus2 Status { get; private set; }
        public SyncResult2? Result { get; private set; }
        public IStrataSyncDevice CurrentDevice { get; private set; }
        public string CurrentFileName { get; private set; }
        public int TotalUploadCount { get; private set; }
        public int CurrentUploadCount { get; private set; }

        /// <summary>
        /// Set by a callback to stop the sync.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
