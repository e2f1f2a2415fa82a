/*
 * Defines the sync settings as properties with change notification: tenant code, auto-sync
 * interval, proxy server, port and credentials, sync server address, and enabled and last-success
 * flags. ProxyUrl has only a getter.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Database
{
    public interface IStrataSyncInfo : INotifyPropertyChanged
    {
        bool HadSuccessfulSync {get; set;}
        string TenantCode { get; set; }
        string AutoSyncingInterval { get; set; }
        string ProxyServer { get; set; }
        string ProxyPort { get; set; }
        string ProxyUsername { get; set; }
        string ProxyPassword { get; set; }
        string ProxyUrl { get; }
        string StrataSyncServer { get; set; }
        bool IsStrataSyncEnabled { get; set; }
    }
}
