/*
 * Tracks Wi-Fi access points whose SSID starts with "FiberChek" or "Tantor". It keeps a locked set
 * of those seen and raises TantorArrived and TantorRemoved as they come and go. A connection
 * manager reports connects and disconnects, which keep CurrentTantor in step and raise
 * PropertyChanged. When no Tantor is connected and an arriving or newly listed SSID is in
 * AutoConnectTantors, it asks the connection manager to connect with a null second argument.
 * Access point discovery is started only once the auto-connect list is non-empty or ForceStart is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Communication.Wifi;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EVTARA.FIT.SmartClassFiber
{
	public class TantorWAPManager: INotifyPropertyChanged
	{
		#region Static fields/ctors/methods
		
		private const string DefaultPassword = "helloecho";
		
		#endregion
		
		#region Public events
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		#endregion
		
		#region Constructor
		
		/// <summary>
		/// Starts with an empty auto-connect list, so discovery waits for ForceStart or an added
		/// entry.
		/// </summary>
		public TantorWAPManager() : this(new string[0])
		{
		}
		
		#region Fields

		private ILogger Logger = LoggingService.GetLogger(typeof(TantorWAPManager));
		
		private object _lock = new object();
		
		private WifiAccessPointDiscovery _wapDisco;
		
		private WifiConnectionManager _connectionMgr;
		
        #endregion
		
		
		/// <summary>
		/// Order matters here. The set and the auto-connect list must exist before any handler can
		/// run. CurrentTantor is read before the initial scan so that AddAvailableTantor skips
		/// connecting when a Tantor is already connected.
		/// </summary>
		public TantorWAPManager(IEnumerable<string> autoConnectTantors)
		{
			_availableTantors = new HashSet<string>();
			AutoConnectTantors = new ObservableCollection<string>(autoConnectTantors);
			AutoConnectTantors.CollectionChanged += autoConnectTantors_CollectionChanged;
			
			// Detect Tantor APs
			_wapDisco = new WifiAccessPointDiscovery();
			_wapDisco.ItemArrived += wapDisco_ItemArrived;
			_wapDisco.ItemRemoved += wifiDisco_ItemRemoved;
			
			// Monitor Tantor connection tatus
			_connectionMgr = new WifiConnectionManager();
			_connectionMgr.Connected += connectionMgr_Connected;
			_connectionMgr.Disconnected += connectionMgr_Disconnected;
			
			// Check current connection status
			if (SSIDMatches(_connectionMgr.CurrentConnection))
			{
				CurrentTantor = _connectionMgr.CurrentConnection;
			}
			
			// See if there are any known Tantors around now -- but don't try to connect to them
			foreach (var ap in _wapDisco.GetAvailableItems())
			{
				// Only the first matching access point is recorded here; any others enter the set
				// only when discovery later reports them as arrivals.
				if (SSIDMatches(ap.SSID))
				{
					AddAvailableTantor(ap.SSID);
					
					// Stop after finding the first Tantor; this will be where the app's connection should go
					// next
					break;
				}
			}
			
			if (AutoConnectTantors.Count > 0)
			{
				_wapDisco.Start();
			}
		}
		
		#endregion
		
		#region Tantor connect/disconnect
		
		private string _currentTantorConnection;
		
		public string CurrentTantor
		{
			get
			{
				return _currentTantorConnection;
			}
			private set
			{
				// Raises PropertyChanged only on an actual change, so setting the same SSID twice
				// is silent.
				if (_currentTantorConnection != value)
				{
					_currentTantorConnection = value;
					
					NotifyPropertyChanged("CurrentTantor");
				}
			}
		}
		
		#endregion
		
		#region Tantor arrival/removal (and auto-connect)
		
		private ISet<string> _availableTantors;
		public IEnumerable<string> GetAvailableTantors()
		{
			IEnumerable<string> tantors;
			lock (_lock)
			{
				// Copies the set under the lock, so callers can enumerate the snapshot while
				// arrivals and removals keep changing the set.
				tantors = _availableTantors.ToArray();
			}
			
			return tantors;
		}
			
		public event EventHandler45<string> TantorArrived;
		public event EventHandler45<string> TantorRemoved;
		
		public ObservableCollection<string> AutoConnectTantors { get; private set; }
		
		public void ForceStart()
		{
			_wapDisco.Start();
		}
		
		private void wapDisco_ItemArrived(object sender, WifiAccessPoint e)
		{
			if (SSIDMatches(e.SSID))
			{
				AddAvailableTantor(e.SSID);
			}
		}
		
		private void wifiDisco_ItemRemoved(object sender, WifiAccessPoint e)
		{
			if (SSIDMatches(e.SSID))
			{
				RemoveAvailableTantor(e.SSID);
			}
		}
		
		private void connectionMgr_Connected(object sender, EventArgs e)
		{
			if (SSIDMatches(_connectionMgr.CurrentConnection))
			{
				CurrentTantor = _connectionMgr.CurrentConnection;
			}
		}
		
		private void connectionMgr_Disconnected(object sender, EventArgs e)
		{
			// Cleared on any disconnect, whether or not the dropped network was a Tantor.
			CurrentTantor = null;
		}
		
		private static bool SSIDMatches(string ssid)
		{
			// This is a case-sensitive prefix test: "Tantor-01" and "FiberChek 2" match, while
			// "MyTantor" and null do not.
			return ssid != null && (ssid.StartsWith("FiberChek") || ssid.StartsWith("Tantor"));
		}
		
		private void AddAvailableTantor(string ssid)
		{
			Logger.Debug("Adding Tantor SSID \"{0}\"...", ssid);
			
			lock (_lock)
			{
				_availableTantors.Add(ssid);
			}
			
			// Events are raised after the lock is released, so handlers may call
			// GetAvailableTantors.
			if (TantorArrived != null)
			{
				TantorArrived(this, ssid);
			}
			
			// Auto-connect is attempted only while no Tantor is connected; if one already is, the
			// SSID is just recorded.
			if (_currentTantorConnection == null && AutoConnectTantors.Contains(ssid))
			{
				_connectionMgr.Connect(ssid, null);
			}
		}
		
		private void RemoveAvailableTantor(string ssid)
		{
			Logger.Debug("Removing Tantor SSID \"{0}\"...", ssid);
			
			lock (_lock)
			{
				_availableTantors.Remove(ssid);
			}
			
			if (TantorRemoved != null)
			{
				TantorRemoved(this, ssid);
			}
		}
		
		private void autoConnectTantors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only the first string among the added items is tried. Removals and resets have no
			// NewItems and never connect, but they still reach the discovery check below.
			if (e.NewItems != null && _currentTantorConnection == null)
			{
				// See if a Tantor is already available for connection
				string ssid = e.NewItems.OfType<string>().FirstOrDefault();
				
				if (ssid != null && _availableTantors.Contains(ssid))
				{
					Logger.Debug("Connecting to Tantor SSID \"{0}\"...", ssid);
					
					_connectionMgr.Connect(ssid, null);
				}
			}
			
			// Ensure discovery is in progress
			if (AutoConnectTantors.Count > 0)
			{
				_wapDisco.Start();
			}
		}
		
		#endregion
	}
}
