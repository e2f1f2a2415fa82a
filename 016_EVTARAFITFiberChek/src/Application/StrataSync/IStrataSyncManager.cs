/*
 * Contract for the StrataSync coordinator. It reports whether sync is enabled and has succeeded,
 * lists the syncable devices, and syncs a device with progress sent to a callback, optionally
 * using explicit sync info.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncManager : INotifyPropertyChanged
    {
        bool HadSuccessfulSync { get; }
        bool IsStrataSyncEnabled { get; }
        IEnumerable<IStrataSyncDevice> GetSyncableDevices();
        void SyncDevice(IStrataSyncDevice device, Action<SyncStatusEventArgs> syncStatusCallback);
        void SyncDevice(IStrataSyncDevice device, IStrataSyncInfo ssInfo, Action<SyncStatusEventArgs> syncStatusCallback);
    }
}
