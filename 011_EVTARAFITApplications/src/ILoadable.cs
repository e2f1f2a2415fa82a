/*
 * Contract for an object that is loaded on demand and exposes loading and loaded flags with
 * property-change notification.
 */
using System.ComponentModel;
using EVTARA.FIT.Applications.Commanding;


namespace EVTARA.FIT.Applications
{
    public interface ILoadable : INotifyPropertyChanged
    {
        bool IsLoading { get; }
        bool IsLoaded { get; }
        void Load();
    }
}
