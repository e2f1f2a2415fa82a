using System;
using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Discovers power meters as device hosts.
    /// </summary>
    public interface IOPMDevHostDiscovery : IDiscovery<OPMDeviceHost>
    {
    }

    /// <summary>
    /// Makes one <see cref="OPMDeviceHost"/> for each OPM device interface that the given discovery
    /// reports, keyed by connection path, and disposes it when the interface goes.
    /// </summary>
    public class OPMDeviceHostDiscovery : DiscoveryBase<OPMDeviceHost, object>, IOPMDevHostDiscovery
    {
        public OPMDeviceHostDiscovery(IDiscovery<IOPMDeviceInterface> interfaceDisco)
            : base(host => host.ConnectionPathID)
        {
            interfaceDisco.ItemArrived += interfaceDisco_ItemArrived;
            interfaceDisco.ItemRemoved += interfaceDisco_ItemRemoved;
            foreach (var devInterface in interfaceDisco.GetAvailableItems())
            {
                OnInterfaceArrived(devInterface);
            }
        }

        private void interfaceDisco_ItemArrived(object sender, IOPMDeviceInterface e)
        {
            OnInterfaceArrived(e);
        }

        private void interfaceDisco_ItemRemoved(object sender, IOPMDeviceInterface e)
        {
            OPMDeviceHost host;
            lock (_lock)
            {
                if (!Items.TryGetValue(e.ConnectionPathID, out host))
                    return;
            }
            RemoveItem(host);
            host.Dispose();
        }

        private void OnInterfaceArrived(IOPMDeviceInterface devInterface)
        {
            lock (_lock)
            {
                if (Items.ContainsKey(devInterface.ConnectionPathID))
                    return;
            }
            devInterface.Connect();
            // PowerChek meters get their own host, with tips, units and links.
            if (devInterface is PowerChekDeviceInterface)
                AddItem(new PowerChekDeviceHost(devInterface));
            else
                AddItem(new OPMDeviceHost(devInterface));
        }
    }
}
