/*
 * Carries a sync status plus optional upload progress and result for event handlers. The shorter
 * constructors leave both counts at zero, and Result stays null unless the constructor taking a
 * SyncResult is used.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public class SyncStatusEventArgs : EventArgs
    {
        public SyncStatusEventArgs(SyncStatus status, int totalUploadCount, int currentUploadCount)
        {
            Status = status;
            TotalUploadCount = totalUploadCount;
            CurrentUploadCount = currentUploadCount;
        }

        public SyncStatusEventArgs(SyncStatus status) : this(status, 0, 0)
        {
        }

        public SyncStatusEventArgs(SyncStatus status, SyncResult result) : this(status, 0, 0)
        {
            Result = result;
        }

        public SyncStatus Status { get; private set; }
        public int TotalUploadCount { get; private set; }
        public int CurrentUploadCount { get; private set; }
        public SyncResult? Result { get; private set; }
    }
}
