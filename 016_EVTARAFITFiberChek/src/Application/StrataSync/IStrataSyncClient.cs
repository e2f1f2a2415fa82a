/*
 * Contract for a client that runs one StrataSync pass for a device and reports progress through an
 * event.
 */
using System;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncClient
    {
        event EventHandler<SyncStatusEventArgs> SyncStatusUpdated;
        SyncResult Run(EVTARA.FIT.FiberChek.Database.IStrataSyncInfo strataSyncInfo, IStrataSyncDevice device);
    }
}
