using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// A helper class that watches for a change to the host Windows IP configuration that affect the Tantor IP address.
    /// When a change is detected, the provided TantorTCPStreamDiscovery is updated so that any new Tantor instruments
    /// can be discovery at the their new IP address.
    /// </summary>
    public class TantorIPAddressWatcher : IDisposable
    {
        TantorTCPStreamDiscovery _streamDisco;
        bool _filterIPAddress;
        Func<IPAddress, bool> _ipAddressMatchFunc;
        System.Timers.Timer _pollTimer;
        bool _autoRefresh;

        /// <summary>
        /// Initializes a new instance of the <see cref="TantorIPAddressWatcher"/> class.
        /// </summary>
        /// <param name="streamDisco">The stream discovery object that listens for Tantor TCP instruments.</param>
        /// <param name="ipAddressMatchFunc">If specified, use this predicate check to determine if a given IP Address is from a device of interest.</param>
        public TantorIPAddressWatcher(TantorTCPStreamDiscovery streamDisco, Func<IPAddress, bool> ipAddressMatchFunc = null)
        {
            // streamDisco must not be null; it is used right away and no check is made.
            _streamDisco = streamDisco;
            _ipAddressMatchFunc = ipAddressMatchFunc ?? DefaultIPAddressMatch;

            // The address is set once up front, so discovery has a current value before any change
            // event or poll happens.
            _streamDisco.IPAddress = GetTantorWifiIPAddress();

            // we want to be notified of any change that affects an interface IP address, like connecting to a WiFi network
            NetworkChange.NetworkAddressChanged += networkChange_NetworkAddressChanged;

            _pollTimer = new System.Timers.Timer();
            // Polls every 2 seconds, but only while AutoRefresh is on and no device is present
            // (see UpdatePollTimerEnabled).
            _pollTimer.Interval = 2000;
            _pollTimer.Elapsed += pollTimer_Elapsed;

            _streamDisco.ItemArrived += streamDisco_ItemArrivedRemoved;
            _streamDisco.ItemRemoved += streamDisco_ItemArrivedRemoved;
        }

        void streamDisco_ItemArrivedRemoved(object sender, EVTARA.FIT.Communication.IMessageStream<byte[]> e)
        {
            UpdatePollTimerEnabled();
        }

        void UpdatePollTimerEnabled()
        {
            if (AutoRefresh)
            {
                // if at least one device has arrived, we only need to check when that device is removed.
                if (_streamDisco.GetAvailableItems().Any())
                {
                    _pollTimer.Enabled = false;
                }
                else
                {
                    _pollTimer.Enabled = true;
                }
            }
            else
            {
                _pollTimer.Enabled = false;
            }
        }

        void pollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a pool thread, and the network change event can fire
            // at the same moment; Refresh therefore locks.
            Refresh();
        }

        void networkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to automatically refresh the IP address.  Setting this
        /// to true polls until the device arrives.  Setting this to false is meant for those isolated cases where it
        /// is known ahead of time that the IP address needs to be refreshed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [auto refresh]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoRefresh
        {
            get { return _autoRefresh; }
            set
            {
                if (_autoRefresh != value)
                {
                    _autoRefresh = value;
                    UpdatePollTimerEnabled();
                }
            }
        }

        object _lock = new object();

        /// <summary>
        /// Refreshes the IP address.  Trigger this refresh when a device needs to be discovered at a new IP address.
        /// </summary>
        public void Refresh()
        {
            lock (_lock)
            {
                // After Dispose sets this to null, a late timer tick or network event does
                // nothing.
                if (_streamDisco != null)
                {
                    _streamDisco.IPAddress = GetTantorWifiIPAddress();
                }
            }
        }

        static bool DefaultIPAddressMatch(IPAddress ip)
        {
            string ipString = ip.ToString();
            if (ipString.StartsWith("192.168.0.1") && ipString.Length >= "192.168.0.100".Length) // ip ends in at least 3 chars/digits
            {
                return true;
            }
            return false;
        }

        string GetTantorWifiIPAddress()
        {
            // The first IPv4 address on a Wi-Fi interface that is up and passes the predicate
            // wins; null is returned when none matches, and that null is assigned to the
            // discovery.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Wifi interface is operating
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                    networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties adapterProperties = networkInterface.GetIPProperties();

                    // IP address matches predicate
                    foreach (UnicastIPAddressInformation unicastIPAddress in adapterProperties.UnicastAddresses)
                    {
                        if (unicastIPAddress.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && // only look at ipv4
                            _ipAddressMatchFunc(unicastIPAddress.Address))
                        {
                            return unicastIPAddress.Address.ToString();
                        }
                    }
                }
            }
            return null;
        }

        public void Dispose()
        {
            // The static NetworkChange event would otherwise keep this object alive and keep
            // calling Refresh after disposal.
            NetworkChange.NetworkAddressChanged -= networkChange_NetworkAddressChanged;

            if (_streamDisco != null)
            {
                _streamDisco.ItemArrived -= streamDisco_ItemArrivedRemoved;
                _streamDisco.ItemRemoved -= streamDisco_ItemArrivedRemoved;
                _streamDisco = null;
            }

            if (_pollTimer != null)
            {
                _pollTimer.Stop();
                _pollTimer.Elapsed -= pollTimer_Elapsed;
                _pollTimer.Dispose();
                _pollTimer = null;
            }
        }
    }
}
