using System.ComponentModel;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Represents a service that posts notifications that are used to indicate global things like busy, warning messages, etc.
    /// </summary>
    public interface INotificationService : INotifyPropertyChanged
    {
        void PostBusyItem(BusyItem item);
        void PostErrorNotification(ErrorNotification item);
        void DismissAllBusyItems();
        void PostToast(ToastNotification item);

        /// <summary>
        /// These values are read-only. Change them through the Post and Dismiss methods, and watch
        /// PropertyChanged for updates.
        /// </summary>
        bool IsBusy { get; }
        string TopBusyMessage { get; }
        string TopBusyTypeCode { get; }
        string TopErrorMessage { get; }
        string TopErrorTypeCode { get; }
    }
}
