// Stand-in for the Managed Wifi API (NativeWifi, over the Windows WLAN service): this machine has no
// wireless interface, so the client lists none and there is no network to see or join.
using System;

namespace NativeWifi
{
    /// <summary>The WLAN types the callers name.</summary>
    public static class Wlan
    {
        /// <summary>An SSID: its first SSIDLength bytes of SSID.</summary>
        public struct Dot11Ssid
        {
            public uint SSIDLength;

            public byte[] SSID;
        }

        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 1,
            IncludeAllManualHiddenProfiles = 2
        }

        [Flags]
        public enum WlanProfileFlags
        {
            AllUser = 0,
            GroupPolicy = 1,
            User = 2
        }

        public enum WlanConnectionMode
        {
            Profile = 0,
            TemporaryProfile,
            DiscoverySecure,
            DiscoveryUnsecure,
            Auto,
            Invalid
        }

        public enum WlanReasonCode
        {
            Success = 0
        }

        /// <summary>A network seen by an interface; wlanSignalQuality is 0 to 100.</summary>
        public struct WlanAvailableNetwork
        {
            public string profileName;

            public Dot11Ssid dot11Ssid;

            public Dot11BssType dot11BssType;

            public uint wlanSignalQuality;

            public bool securityEnabled;
        }
    }

    /// <summary>A client of the WLAN service; with no wireless interface its list is empty.</summary>
    public class WlanClient
    {
        public WlanClient()
        {
            Interfaces = new WlanInterface[0];
        }

        public WlanInterface[] Interfaces { get; private set; }

        /// <summary>A wireless interface (none exist here).</summary>
        public class WlanInterface
        {
            private WlanInterface()
            {
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                return new Wlan.WlanAvailableNetwork[0];
            }

            public Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                throw new InvalidOperationException("No wireless interface.");
            }

            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                throw new InvalidOperationException("No wireless interface.");
            }
        }
    }
}
