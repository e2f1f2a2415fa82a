using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NativeWifi;

namespace EVTARA.FIT.Engineering
{
    /// <summary>
    /// Interaction logic for WifiDiscovery.xaml
    /// </summary>
    public partial class WifiDiscovery : Window
    {
        public WifiDiscovery()
        {
            InitializeComponent();
            PopulateListBox();
        }

        static string GetStringForSSID(NativeWifi.Wlan.Dot11Ssid ssid)
        {
            // Only the first SSIDLength bytes of the fixed-size SSID array are valid.
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        static string ASCIIToHex(string inputString)
        {
            // Each character becomes hex with no zero padding, e.g. '\n' gives "A" rather than
            // "0A", so only characters at or above 0x10 produce two digits.
            string result = "";
            foreach (char c in inputString)
            {
                result += Convert.ToInt32(c).ToString("X");
            }
            return result;
        }

        private class MappedValues
        {
            public string SSID { get; set; }
            public uint SignalStrength { get; set; }
        }

        private void PopulateListBox()
        {
            // The string that will be displayed in list box
            var Networks = new Dictionary<int, MappedValues>();

            // used for grooming the display in the UI
            var LongestSSID = (uint)0;

            // Networks are numbered from zero across all interfaces, so a network that two
            // adapters both see is listed once per adapter.
            WlanClient client = new WlanClient();
            int counter = 0;
            foreach (WlanClient.WlanInterface wlanInterface in client.Interfaces)
            {
                Wlan.WlanAvailableNetwork[] networks = wlanInterface.GetAvailableNetworkList(0);
                foreach (Wlan.WlanAvailableNetwork network in networks)
                {
                    var localNetwork = network;
                    var localSSIDString = GetStringForSSID(localNetwork.dot11Ssid);
                    // Only SSIDs that begin with these instrument prefixes are listed.
                    if ((localSSIDString.StartsWith("Tantor")) ||
                        (localSSIDString.StartsWith("FiberChek")))
                    {
                        if (localNetwork.dot11Ssid.SSIDLength > LongestSSID)
                        {
                            LongestSSID = localNetwork.dot11Ssid.SSIDLength;
                        }
                        var mapValues = new MappedValues();
                        mapValues.SignalStrength = localNetwork.wlanSignalQuality;
                        mapValues.SSID = localSSIDString;
                        Networks.Add(counter, mapValues); //add to Dictionary
                        counter++;
                    }
                }
            }

            // sort the dictionary
            var byDescendingSignalStrength =
                from item in Networks
                orderby item.Value.SignalStrength descending
                select item;

            // Compile string stream for display
            foreach (var sortedItem in byDescendingSignalStrength)
            {
                var sortedNetwork = sortedItem.Value.SSID;

                //  How many Tabs to groom the display
                uint tabsCount = LongestSSID - (Convert.ToUInt32(sortedNetwork.Length));
                tabsCount++;
                tabsCount = tabsCount / 4; // each tab = 4 spaces

                for (uint lpCounter = 0; lpCounter <= tabsCount; lpCounter++)
                    sortedNetwork += "\t";

                // The tab is what WifiNetworkDoubleClick and WifiNetworkEnterKey use to split the
                // SSID back out, so the SSID must be followed by at least one tab.
                sortedNetwork += "Strength " + sortedItem.Value.SignalStrength;
                WifiNetworks.Items.Add(sortedNetwork);
            }
        }

        private void connectToWifiNetwork(string SSID)
        {
            WlanClient client = new WlanClient();
            foreach (WlanClient.WlanInterface wlanInterface in client.Interfaces)
            {
                Wlan.WlanAvailableNetwork[] networks = wlanInterface.GetAvailableNetworkList(0);
                foreach (Wlan.WlanAvailableNetwork network in networks)
                {
                    // Every matching entry writes the profile again and connects again, and so
                    // does every interface that sees the SSID.
                    if (GetStringForSSID(network.dot11Ssid) == SSID)
                    {
                        var ssidString = SSID;
                        var ssidNetworkHex = ASCIIToHex(ssidString);
                        var passphrase16bit = PasswordTxtBox.Text;
                        // The name and passphrase are XML-escaped. The hex form is built from the
                        // unescaped SSID, because it must match the raw SSID bytes.
                        var profileXml = string.Format(
                            @"<?xml version=""1.0""?>
<WLANProfile xmlns=""http://www.microsoft.com/networking/WLAN/profile/v1"">
	<name>{0}</name>
	<SSIDConfig>
		<SSID>
			<hex>{1}</hex>
			<name>{0}</name>
		</SSID>
	</SSIDConfig>
	<connectionType>ESS</connectionType>
	<connectionMode>manual</connectionMode>
	<MSM>
		<security>
			<authEncryption>
				<authentication>WPA2PSK</authentication>
				<encryption>AES</encryption>
				<useOneX>false</useOneX>
			</authEncryption>
			<sharedKey>
				<keyType>passPhrase</keyType>
				<protected>false</protected>
				<keyMaterial>{2}</keyMaterial>
			</sharedKey>
		</security>
	</MSM>
	<MacRandomization xmlns=""http://www.microsoft.com/networking/WLAN/profile/v3"">
		<enableRandomization>false</enableRandomization>
	</MacRandomization>
</WLANProfile>
", System.Security.SecurityElement.Escape(ssidString), ssidNetworkHex, System.Security.SecurityElement.Escape(passphrase16bit));
                        // With overwrite set to true, any existing profile of the same name is
                        // replaced for all users.
                        wlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true);

                        // connect to the network
                        try
                        {
                            // The profile name is the SSID itself, so it matches the profile
                            // written above. Connect failures are swallowed, and the window closes
                            // either way.
                            wlanInterface.Connect(Wlan.WlanConnectionMode.Profile,
                                                                  Wlan.Dot11BssType.Any,
                                                                  ssidString);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        private void WifiNetworkDoubleClick(object sender,
                    MouseButtonEventArgs e)
        {
            if (WifiNetworks.SelectedItem == null)
                return;

            // find the SSID portion of the "XXX\t\tStrength yyy" string
            var ssidSelected = WifiNetworks.SelectedItem.ToString();
            var endOfStringIDX = ssidSelected.IndexOf("\t");
            // This relies on the tab added by PopulateListBox; without one, IndexOf returns -1 and
            // Substring throws.
            ssidSelected = ssidSelected.Substring(0, endOfStringIDX);

            connectToWifiNetwork(ssidSelected);

            // Sleep prior to closing window so there is enough time
            // between when connecting and when checking
            // widow closes too quickly otherwise and network profile not updated
            System.Threading.Thread.Sleep(500);
            Close();
        }

        private void WifiNetworkEnterKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (WifiNetworks.SelectedItem == null)
                    return;

                // find the SSID portion of the "XXX\t\tStrength yyy" string
                var ssidSelected = WifiNetworks.SelectedItem.ToString();
                var endOfStringIDX = ssidSelected.IndexOf("\t");
                ssidSelected = ssidSelected.Substring(0, endOfStringIDX);

                connectToWifiNetwork(ssidSelected);

                // Sleep prior to closing window so there is enough time
                // between when connecting and when checking
                // widow closes too quickly otherwise and network profile not updated
                System.Threading.Thread.Sleep(500);
                Close();
            }
        }
    }
}
