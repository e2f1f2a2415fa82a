/*
 * Turns each HID byte stream of format "Minnow" from a stream discovery into a
 * MinnowDeviceInterface, kept by connection path. Both constructors subscribe to arrivals and
 * removals first, then add the streams already available. Other streams are ignored.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Makes a <see cref="MinnowDeviceInterface"/> for each HID byte stream of format "Minnow"
    /// (the message-stream form of <see cref="MinnowDeviceInterfaceDiscovery"/>), keyed by its
    /// connection path (the HID path).
    /// </summary>
    public class MinnowDeviceInterfaceDiscovery2 : DiscoveryBase<IOPMDeviceInterface, object>
    {
        public MinnowDeviceInterfaceDiscovery2(IDiscovery<IMessageStream<byte[]>> streamDisco)
            : base(di => di.ConnectionPathID)
        {
            // Subscribing before AddAll means a stream that arrives during the first enumeration
            // is still seen.
            streamDisco.ItemArrived += (s, e) => OnStreamArrived(e);
            streamDisco.ItemRemoved += (s, e) => OnStreamRemoved(e);
            AddAll(streamDisco.GetAvailableItems());
        }

        public MinnowDeviceInterfaceDiscovery2(IDiscovery<HIDByteStream> streamDisco)
            : base(di => di.ConnectionPathID)
        {
            streamDisco.ItemArrived += (s, e) => OnStreamArrived(e);
            streamDisco.ItemRemoved += (s, e) => OnStreamRemoved(e);
            AddAll(streamDisco.GetAvailableItems());
        }

        private void AddAll(IEnumerable<IMessageStream<byte[]>> streams)
        {
            foreach (var stream in streams)
                OnStreamArrived(stream);
        }

        /// <summary>
        /// A stream that is not an HIDByteStream never matches, so with the first constructor only
        /// HID streams count.
        /// </summary>
        private static bool IsMinnowStream(IMessageStream<byte[]> stream)
        {
            var hid = stream as HIDByteStream;
            return hid != null && hid.StreamFormat == "Minnow";
        }

        private void OnStreamArrived(IMessageStream<byte[]> stream)
        {
            if (!IsMinnowStream(stream))
                return;
            lock (_lock)
            {
                // A path already held is skipped, so a stream seen by both AddAll and ItemArrived
                // yields one interface.
                if (Items.ContainsKey(stream.ConnectionString))
                    return;
            }
            AddItem(new MinnowDeviceInterface(stream, this));
        }

        private void OnStreamRemoved(IMessageStream<byte[]> stream)
        {
            IOPMDeviceInterface devInterface;
            lock (_lock)
            {
                if (!IsMinnowStream(stream) || !Items.TryGetValue(stream.ConnectionString, out devInterface))
                    return;
            }
            // The interface leaves the items before it is disconnected.
            RemoveItem(devInterface);
            devInterface.Disconnect();
        }
    }
}
