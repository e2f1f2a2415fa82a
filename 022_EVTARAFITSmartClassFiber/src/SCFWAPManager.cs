using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using EVTARA.FIT.Communication.Wifi;
using EVTARA.FIT.Logging;


namespace EVTARA.FIT.SmartClassFiber
{
   /// <summary>
   /// WAP manager for the SCF.
   /// Only SSIDs starting with either "FiberChek" or "FBPP-WiFi" are considered when performing WAP discovery.
   /// <para>
   /// Note: For Tantor units, this could be viewed as a pared down version of FoxTalk's FTLeftWAPManager class.
   /// FoxTalk has more requirements to support user interaction to modify the list of SSIDs to which the system should auto-connect.
   /// </para>
   /// </summary>
   public class SCFWAPManager : INotifyPropertyChanged
   {
      /// <summary>
      /// The default FiberChek password (currently undefined for SCF)
      /// </summary>
      private const String DefaultPassword = null;

      private ILogger Logger = LoggingService.GetLogger(typeof(SCFWAPManager));

      /// <summary>
      /// A help for thread sychronization
      /// </summary>
      private object _lock = new object();

      /// <summary>
      /// WAP discovery
      /// </summary>
      private WifiAccessPointDiscovery _wapDisco;

      /// <summary>
      /// Wifi connection manager
      /// </summary>
      private WifiConnectionManager _connectionMgr;

      /// <summary>
      /// Cached SSID value
      /// </summary>
      private String _currentConnection;

      /// <summary>
      /// The most recently available SSIDs
      /// </summary>
      private ISet<String> _availableSSIDs;

      /// <summary>
      /// An event notifying subscribers that the property with the specified name has changed.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Create a WAP manager for the SCF.
      /// </summary>
      public SCFWAPManager()
         : this(new String[] {})
      {
      }

      /// <summary>
      /// Create a WAP manager for the SCF.
      /// </summary>
      /// <param name="autoConnectSSIDs">Initial SSIDs to which the system should auto-connect</param>
      public SCFWAPManager(IEnumerable<String> autoConnectSSIDs)
      {
         _availableSSIDs = new HashSet<String>();
         // The caller's SSIDs are copied into the collection; later changes go through the
         // collection and raise CollectionChanged.
         AutoConnectSSIDs = new ObservableCollection<String>(autoConnectSSIDs);
         AutoConnectSSIDs.CollectionChanged += autoConnectSSIDs_CollectionChanged;

         _wapDisco = new WifiAccessPointDiscovery();
         _wapDisco.ItemArrived += wapDisco_ItemArrived;
         _wapDisco.ItemRemoved += wifiDisco_ItemRemoved;

         _connectionMgr = new WifiConnectionManager();
         _connectionMgr.Connected += connectionMgr_Connected;
         _connectionMgr.Disconnected += connectionMgr_Disconnected;               

         // Initialize the CurrentConnection property...
         if (SSIDMatches(_connectionMgr.CurrentConnection))
         {
            // An existing connection counts only if its SSID matches, so other networks are
            // treated as no connection.
            CurrentConnection = _connectionMgr.CurrentConnection;
         }

         // Check if there are any SSIDs now available...
         foreach (WifiAccessPoint ap in _wapDisco.GetAvailableItems())
         {
            if (SSIDMatches(ap.SSID))
            {
               AddAvailableSSID(ap.SSID);
            }
         }

         // Start WAP discovery if necessary...
         if (_currentConnection == null && AutoConnectSSIDs.Count > 0)
         {
            // Scanning runs only while there is no connection and at least one SSID to
            // auto-connect to.
            _wapDisco.Start();
         }
      }
      
      /// <summary>
      /// The current SSID to which we are connected; or null if there no connection.
      /// </summary>
      public String CurrentConnection
      {
         get { return _currentConnection; }
         private set
         {
            if (_currentConnection != value)
            {
               Logger.Debug("Current SSID connection changed from \"{0}\" to \"{1}\"", _currentConnection, value);

               _currentConnection = value;
               NotifyPropertyChanged("CurrentConnection");

               if (_currentConnection != null)
               {
                  // Once connected, scanning stops; it starts again only after a disconnect if
                  // auto-connect SSIDs remain.
                  _wapDisco.Stop();
               }
               else if (AutoConnectSSIDs.Count > 0)
               {
                  _wapDisco.Start();
               }
            }
         }
      }

      /// <summary>
      /// Retrieve a list of available SSIDs
      /// </summary>
      /// <returns></returns>
      public IEnumerable<String> GetAvailableSSIDs()
      {
         IEnumerable<String> available = null;

         lock (_lock)
         {
            // A copy is returned so callers can enumerate it while discovery threads change the
            // set.
            available = _availableSSIDs.ToArray();
         }

         return available;
      }

      private EventHandler45<String> _ssidArrivedHandlers;
      /// <summary>
      /// Event fired when a new SSID becomes available
      /// </summary>
      public event EventHandler45<String> SSIDArrived
      {
         add { _ssidArrivedHandlers += value; }
         remove { _ssidArrivedHandlers -= value; }
      }

      private EventHandler45<String> _ssidRemovedHandlers;
      /// <summary>
      /// Event fired when an SSID is no longer available
      /// </summary>
      public event EventHandler45<String> SSIDRemoved
      {
         add { _ssidRemovedHandlers += value; }
         remove { _ssidRemovedHandlers -= value; }
      }

      /// <summary>
      /// A collection of SSIDs to which the application should attempt to connect
      /// </summary>
      public ObservableCollection<String> AutoConnectSSIDs { get; private set; }

      /// <summary>
      /// Force the manager to start scanning for available SSIDs.
      /// </summary>
      /// <remarks>Use sparingly; allow the manager to manage the start/stop logic so we don't end up continuously scanning.</remarks>
      public void ForceStart()
      {
         _wapDisco.Start();
      }

      /// <summary>
      /// Force the manager to stop scanning for available SSIDs.
      /// </summary>
      public void ForceStop()
      {
         _wapDisco.Stop();
      }

      #region Event Handlers

      private void wapDisco_ItemArrived(object sender, WifiAccessPoint e)
      {
         if (SSIDMatches(e.SSID))
         {
            AddAvailableSSID(e.SSID);
         }
      }

      private void wifiDisco_ItemRemoved(object sender, WifiAccessPoint e)
      {
         if (SSIDMatches(e.SSID))
         {
            RemoveAvailableSSID(e.SSID);
         }
      }

      private void connectionMgr_Connected(object sender, EventArgs e)
      {
         if (SSIDMatches(_connectionMgr.CurrentConnection))
         {
            CurrentConnection = _connectionMgr.CurrentConnection;
         }
      }

      private void connectionMgr_Disconnected(object sender, EventArgs e)
      {
         CurrentConnection = null;
      }
      #endregion

      #region Helpers

      /// <summary>
      /// Answer whether an SSID is a standard Tantor/Pacu SSID, e.g. one starting with "FiberChek"
      /// </summary>
      /// <param name="ssid"></param>
      /// <returns></returns>
      private static bool SSIDMatches(string ssid)
      {
         // Null SSIDs never match, so a missing connection name is treated as no match.
         return ssid != null && (ssid.StartsWith("FiberChek") || ssid.StartsWith("FBPP-WiFi"));
      }

      /// <summary>
      /// Add an SSID from the list of available SSID's
      /// </summary>
      /// <param name="ssid">The name of the SSID</param>
      private void AddAvailableSSID(string ssid)
      {
         Logger.Trace("Adding Tantor/Pacu SSID \"{0}\"...", ssid);

         // Track the new SSID...
         lock (_lock)
         {
            _availableSSIDs.Add(ssid);
         }

         // Notify subscribers that an SSID arrived...
         if (_ssidArrivedHandlers != null)
         {
            // Subscribers are notified for every matching SSID, whether or not it is in the
            // auto-connect list.
            _ssidArrivedHandlers(this, ssid);
         }

         // Check if we should be connecting to this SSID now...
         if (_currentConnection == null && AutoConnectSSIDs.Contains(ssid))
         {
            Logger.Debug("Connecting to Tantor/Pacu SSID \"{0}\"...", ssid);
            _connectionMgr.Connect(ssid, DefaultPassword);
         }
      }

      /// <summary>
      /// Remove an SSID from the list of available SSID's
      /// </summary>
      /// <param name="ssid">The name of the SSID</param>
      private void RemoveAvailableSSID(string ssid)
      {
         Logger.Trace("Removing Tantor/Pacu SSID \"{0}\"...", ssid);

         // Forget the removed SSID...
         lock (_lock)
         {
            _availableSSIDs.Remove(ssid);
         }

         // Notify subscribers that an SSID is removed...
         if (_ssidRemovedHandlers != null)
         {
            _ssidRemovedHandlers(this, ssid);
         }
      }

      /// <summary>
      /// Event Handler for when the AutoConnectedSSIDs collection changes
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void autoConnectSSIDs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         // Connect if needed...
         if (e.NewItems != null && _currentConnection == null)
         {
            // Only the first new SSID in the change is considered for connecting.
            var newSsid = e.NewItems.OfType<String>().FirstOrDefault();
            // The available set is read here without taking _lock.
            if (newSsid != null && _availableSSIDs.Contains(newSsid))
            {
               Logger.Debug("Connecting to Tantor/Pacu SSID \"{0}\"...", newSsid);
               _connectionMgr.Connect(newSsid, DefaultPassword);
            }
         }

         // Start discovery if needed...
         if (_currentConnection == null && AutoConnectSSIDs.Count > 0)
         {
            // Adding or removing SSIDs while disconnected restarts scanning as long as the list is
            // not empty.
            _wapDisco.Start();
         }
      }

      /// <summary>
      /// Horribly clunky wrapper around the PropertyChanged event
      /// </summary>
      /// <param name="propertyName"></param>
      private void NotifyPropertyChanged(String propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }
      #endregion
   }
}
