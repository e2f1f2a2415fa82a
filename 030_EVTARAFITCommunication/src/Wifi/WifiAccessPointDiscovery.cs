/*
 * Finds the Wi-Fi networks in range and joins one of them. WifiAccessPointDiscovery polls every
 * wireless interface on a timer, decodes each SSID through WifiAccessPoint.GetSSID and reconciles
 * the result with the base class items, removing vanished networks and adding the visible ones.
 * WifiConnectionManager writes a WLAN profile for the chosen network, connects with it and raises
 * Disconnected, then Connected, when it replaces an earlier join.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;

using NativeWifi;

using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication.Wifi
{
	/// <summary>
	/// A Wi-Fi network in range.
	/// </summary>
	public class WifiAccessPoint
	{
		public WifiAccessPoint(string ssid)
		{
			SSID = ssid;
		}

		public string SSID { get; private set; }

		/// <summary>
		/// Decodes only the first SSIDLength bytes of the fixed SSID buffer as ASCII, so bytes
		/// above 127 turn into '?' characters.
		/// </summary>
		internal static string GetSSID(Wlan.Dot11Ssid ssid)
		{
			return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
		}
	}

	/// <summary>
	/// Lists the Wi-Fi networks the wireless interfaces see, looking again every three seconds
	/// between <see cref="Start"/> and <see cref="Stop"/>.
	/// </summary>
	public class WifiAccessPointDiscovery : DiscoveryBase<WifiAccessPoint, string>
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(WifiAccessPointDiscovery));
		private const int PollIntervalMS = 3000;
		private Timer _timer;

		public WifiAccessPointDiscovery()
			: base(ap => ap.SSID)
		{
		}

		/// <summary>
		/// True when this machine has a wireless interface.
		/// </summary>
		public static bool MachineSupportsWifi
		{
			// Any exception from creating the client or reading its interfaces, such as when no
			// WLAN service runs, gives false instead of propagating.
			get
			{
				try
				{
					return new WlanClient().Interfaces.Length > 0;
				}
				catch (Exception ex)
				{
					Logger.Debug("No WLAN service: {0}", ex.Message);
					return false;
				}
			}
		}

		public void Start()
		{
			// A due time of zero runs the first Refresh at once, and calling Start again while a
			// timer exists changes nothing.
			if (_timer == null)
				_timer = new Timer(o => Refresh(), null, 0, PollIntervalMS);
		}

		public void Stop()
		{
			// Clearing the field atomically means that when two callers race, only one gets the
			// timer and disposes it.
			var timer = Interlocked.Exchange(ref _timer, null);
			if (timer != null)
				timer.Dispose();
		}

		private void Refresh()
		{
			string[] visible;
			try
			{
				// Networks with an empty SSID are dropped, and one seen by several interfaces
				// collapses into one entry. On failure the items are left as they were.
				visible = new WlanClient().Interfaces
					.SelectMany(i => i.GetAvailableNetworkList(0))
					.Select(n => WifiAccessPoint.GetSSID(n.dot11Ssid))
					.Where(s => s.Length > 0).Distinct().ToArray();
			}
			catch (Exception ex)
			{
				Logger.Debug("Cannot list Wi-Fi networks: {0}", ex.Message);
				return;
			}
			WifiAccessPoint[] gone;
			lock (_lock)
				gone = Items.Values.Where(ap => !visible.Contains(ap.SSID)).ToArray();
			foreach (var ap in gone)
				RemoveItem(ap);
			foreach (var ssid in visible)
				AddItem(new WifiAccessPoint(ssid));
		}
	}

	/// <summary>
	/// Joins Wi-Fi networks through the first wireless interface.
	/// </summary>
	public class WifiConnectionManager
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(WifiConnectionManager));

		public event EventHandler Connected;
		public event EventHandler Disconnected;

		/// <summary>
		/// The SSID this manager last joined, or null.
		/// </summary>
		public string CurrentConnection { get; private set; }

		/// <summary>
		/// Joins the network: an open network when the password is null, else WPA2-PSK.
		/// </summary>
		public void Connect(string ssid, string password)
		{
			var previous = CurrentConnection;
			try
			{
				// Only the first interface is used, and the profile overwrites any profile with
				// the same name before connecting.
				var wlan = new WlanClient().Interfaces.FirstOrDefault();
				if (wlan == null)
					throw new InvalidOperationException("No wireless interface.");
				wlan.SetProfile(Wlan.WlanProfileFlags.AllUser, ProfileXml(ssid, password), true);
				wlan.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid);
			}
			catch (Exception ex)
			{
				Logger.Warn("Cannot join {0}: {1}", ssid, ex.Message);
				return;
			}
			// A failure returned above, so it leaves CurrentConnection unchanged and fires no
			// event. Disconnected fires only after an earlier join, even to the same SSID, and
			// always before Connected.
			CurrentConnection = ssid;
			if (previous != null && Disconnected != null)
				Disconnected(this, EventArgs.Empty);
			if (Connected != null)
				Connected(this, EventArgs.Empty);
		}

		private static string ProfileXml(string ssid, string password)
		{
			// Escaping keeps characters such as & and < from breaking the XML: SSID A&B becomes
			// A&amp;B.
			var name = SecurityElement.Escape(ssid);
			var security = password == null
				? "<authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption>"
				: "<authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption>"
				  + "<sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>" + SecurityElement.Escape(password) + "</keyMaterial></sharedKey>";
			return "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + name
				+ "</name><SSIDConfig><SSID><name>" + name + "</name></SSID></SSIDConfig><connectionType>ESS</connectionType><connectionMode>manual</connectionMode>"
				+ "<MSM><security>" + security + "</security></MSM></WLANProfile>";
		}
	}
}
