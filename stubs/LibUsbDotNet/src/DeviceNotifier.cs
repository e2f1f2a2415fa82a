// Stand-in for LibUsbDotNet's device notification (LibUsbDotNet.DeviceNotify): the notifier is made and
// can be enabled, but no USB device arrival or removal is ever reported.
using System;
using LibUsbDotNet.DeviceNotify.Info;

namespace LibUsbDotNet.DeviceNotify
{
    public enum EventType
    {
        DeviceArrival = 0x8000,
        DeviceQueryRemove = 0x8001,
        DeviceQueryRemoveFailed = 0x8002,
        DeviceRemovePending = 0x8003,
        DeviceRemoveComplete = 0x8004,
        DeviceTypeSpecific = 0x8005,
        CustomEvent = 0x8006
    }

    public class DeviceNotifyEventArgs : EventArgs
    {
        public DeviceNotifyEventArgs(EventType eventType, IUsbDeviceNotifyInfo device)
        {
            EventType = eventType;
            Device = device;
        }

        public EventType EventType { get; private set; }

        /// <summary>The device that arrived or left; null for events not about a USB device.</summary>
        public IUsbDeviceNotifyInfo Device { get; private set; }
    }

    public interface IDeviceNotifier
    {
        bool Enabled { get; set; }

        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    public static class DeviceNotifier
    {
        /// <summary>A notifier of USB arrivals and removals; here none ever comes.</summary>
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            return new SilentDeviceNotifier();
        }

        private sealed class SilentDeviceNotifier : IDeviceNotifier
        {
            public SilentDeviceNotifier()
            {
                Enabled = true;
            }

            public bool Enabled { get; set; }

            public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
        }
    }
}

namespace LibUsbDotNet.DeviceNotify.Info
{
    /// <summary>What a notification tells of the USB device.</summary>
    public interface IUsbDeviceNotifyInfo
    {
        int IdVendor { get; }

        int IdProduct { get; }

        string SerialNumber { get; }

        string Name { get; }
    }
}
