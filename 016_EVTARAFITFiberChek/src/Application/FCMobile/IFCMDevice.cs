/*
 * Represents a discoverable device that also acts as a profile store, with a display name, device
 * name and device ID, and change notification.
 */
using System.ComponentModel;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Application.FCMobile
{
    public interface IFCMDevice : IDiscoverable, INotifyPropertyChanged,
        IProfileStore
    {
        string DisplayName { get; }

        string DeviceName { get; }

        string DeviceID { get; }
    }
}
