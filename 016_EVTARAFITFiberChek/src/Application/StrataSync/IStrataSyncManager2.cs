/*
 * Drives sync with the server: checking it can be reached, logging in and out, listing syncable
 * devices, and syncing all of them or one. Progress is reported through the callback.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    using System;

    public interface IStrataSyncManager2
    {
        bool CanReachServer();

        bool GetNeedsLogin();
        LoginResult PerformLogin();

        /// <summary>
        /// ustatsData is optional and defaults to null, so callers can leave it out.
        /// </summary>
        SyncResult2 SyncAll(Action<SyncEventArgs> callbacks, IDictionary<string, string> ustatsData = null);

        SyncResult2 SyncDevice(IStrataSyncDevice device, Action<SyncEventArgs> callbacks, IDictionary<string, string> ustatsData = null);

        IEnumerable<IStrataSyncDevice> GetSyncableDevices();

        IStrataSyncUser GetLoggedInUser();

        bool Logout();
    }
}
