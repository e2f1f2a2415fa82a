/*
 * Turns each PowerChek composite stream that a stream discovery reports into a PowerChek device
 * interface, and removes and disconnects that interface when its stream goes away. Streams already
 * present at construction are handled like arrivals.
 */
using System;
using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Makes a <see cref="PowerChekDeviceInterface"/> for each PowerChek meter that the composite
    /// stream discovery reports, keyed by its connection path (the serial number).
    /// </summary>
    public class PCKDeviceInterfaceDiscovery : DiscoveryBase<IOPMDeviceInterface, object>
    {
        public PCKDeviceInterfaceDiscovery(IDiscovery<PowerChekCompositeStream> streamDisco)
            : base(di => di.ConnectionPathID)
        {
            streamDisco.ItemArrived += (s, e) => OnStreamArrived(e);
            streamDisco.ItemRemoved += (s, e) => OnStreamRemoved(e);
            foreach (var stream in streamDisco.GetAvailableItems())
                OnStreamArrived(stream);
        }

        private void OnStreamArrived(PowerChekCompositeStream stream)
        {
            lock (_lock)
            {
                // Looks up by the stream's connection string, which only matches when the
                // interface's ConnectionPathID equals it; a stream already present is ignored.
                if (Items.ContainsKey(stream.ConnectionString))
                    return;
            }
            AddItem(new PowerChekDeviceInterface(stream, this));
        }

        private void OnStreamRemoved(PowerChekCompositeStream stream)
        {
            IOPMDeviceInterface devInterface;
            lock (_lock)
            {
                if (!Items.TryGetValue(stream.ConnectionString, out devInterface))
                    return;
            }
            // Removed from the list before Disconnect, so listeners see the removal first.
            RemoveItem(devInterface);
            devInterface.Disconnect();
        }
    }
}
