using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Timers;
using EVTARA.FIT.Logging;


namespace EVTARA.FIT.SmartClassFiber
{
   /// <summary>
   /// Supports monitoring the IP address of the wireless interface.
   /// 
   /// Note: This class is based loosely on the implementation of WifiSubnetWatcher.
   /// </summary>
   public class WifiIPAddressWatcher : IDisposable
   {
      protected ILogger Logger = LoggingService.GetLogger(typeof(WifiIPAddressWatcher));

      /// <summary>
      /// A predicate function that answers whether an IP address is the one we want.
      /// </summary>
      protected Func<IPAddress, bool> _ipAddressMatchFunc;


      /// <summary>
      /// A help for thread sychronization
      /// </summary>
      private object _lock = new object();

      private string _ipAddress;
      private Timer _pollTimer;
      private bool _autoRefresh;
      private bool _autoRefreshPaused;


      /// <summary>
      /// An event fired when the system's IP address has changed.
      /// </summary>
      public event EventHandler IPAddressChanged;


      /// <summary>
      /// Create a new instance of this type.
      /// </summary>
      /// <param name="ipAddressMatchFunc">A predicate function that answers whether an IP address is the one we want.</param>
      public WifiIPAddressWatcher(Func<IPAddress, bool> ipAddressMatchFunc = null)
      {
         _ipAddressMatchFunc = ipAddressMatchFunc ?? DefaultIPAddressMatch;

         // Address changes trigger a refresh even when polling is off.
         NetworkChange.NetworkAddressChanged += networkChange_NetworkAddressChanged;

         _pollTimer = new Timer();
         _pollTimer.Interval = 2 * 1000;  // 2 secs
         _pollTimer.Elapsed += pollTimer_Elapsed;
      }

      /// <summary>
      /// Get the IP address of the currently active WiFi network...
      /// </summary>
      public string IPAddress
      {
         get { return _ipAddress; }
         protected set
         {
            if (_ipAddress != value)
            {
               // The change event fires only when the address really changes, including to null
               // when no matching interface is up.
               Logger.Debug("IP address changed from \"{0}\" to \"{1}\"", _ipAddress, value);
               _ipAddress = value;

               // Fire the IPAddressChanged event...
               if (IPAddressChanged != null)
               {
                  // Raised on the timer or network-change thread, inside the lock held by Refresh.
                  IPAddressChanged(this, EventArgs.Empty);
               }
            }
         }
      }
      
      /// <summary>
      /// Set this property to TRUE to automatically monitor the IP address of the wireless interface... 
      /// </summary>
      public bool AutoRefresh
      {
         get
         {
            return _autoRefresh;
         }
         set
         {
            if (_autoRefresh != value)
            {
               _autoRefresh = value;
               UpdatePollTimerEnabled();
            }
         }
      }

      /// <summary>
      /// Sometimes we don't need to know the IP address all of the time, e.g....
      /// The IP address only has to be correct when we are actually connected.
      /// </summary>
      public void ResumeAutoRefresh()
      {
         _autoRefreshPaused = false;
         UpdatePollTimerEnabled();
      }

      /// <summary>
      /// Sometimes we don't need to know the IP address all of the time, e.g....
      /// The IP address only has to be correct when we are actually connected.
      /// </summary>
      public void PauseAutoRefresh()
      {
         _autoRefreshPaused = true;
         UpdatePollTimerEnabled();
      }


      /// <summary>
      /// Determine the IP address of the wireless interface.
      /// </summary>
      public void Refresh()
      {
         lock (_lock)
         {
            // The lock keeps timer and network-change refreshes from running at the same time.
            IPAddress = GetWifiIPAddress();
         }
      }


      #region Helpers

      private void UpdatePollTimerEnabled()
      {
         // The timer runs only when auto-refresh is on and not paused; pausing keeps the
         // AutoRefresh setting.
         if (_autoRefresh && !_autoRefreshPaused)
         {
            _pollTimer.Enabled = true;
         }
         else
         {
            _pollTimer.Enabled = false;  // no need to keep it running
         }
      }
      #endregion

      #region Events

      private void pollTimer_Elapsed(object sender, ElapsedEventArgs e)
      {
         Refresh();
      }

      private void networkChange_NetworkAddressChanged(object sender, EventArgs e)
      {
         Refresh();
      }

      #endregion

      #region IPAddress Match
      /// <summary>
      /// Default network adapter selection. Use an external matching function to customize...
      /// </summary>
      /// <param name="ip">An IP address.</param>
      /// <returns>TRUE if the IP address is between "192.168.0.10" and "192.168.0.199", else FALSE.</returns>
      protected static bool DefaultIPAddressMatch(IPAddress ip)
      {
         String ipString = ip.ToString();
         if (ipString.StartsWith("192.168.0.1") && ipString.Length >= 12)  // between 192.168.0.10 and 192.168.0.199
         {
            return true;
         }
         return false;
      }

      #endregion

      #region Anti-enterprise-ware

      /************************************************************************/
      /// <summary>
      /// Determine the IP address of the wireless interface underlyingly connected to this system.
      /// </summary>
      /// <returns></returns>
      protected virtual string GetWifiIPAddress()
      {
         // The environment setting SCFHostIPAddress names the address to listen on instead of the
         // Wi-Fi adapter's (for example 127.0.0.1 to reach a device or stand-in on this machine).
         var hostIPAddress = Environment.GetEnvironmentVariable("SCFHostIPAddress");
         if (!string.IsNullOrEmpty(hostIPAddress))
            return hostIPAddress;

         foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
         {
            // Only wireless adapters that are up are checked; the first matching IPv4 address
            // wins.
            if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
               && nic.OperationalStatus == OperationalStatus.Up)
            {
               // Since a single wireless card could conceivably accomodate multiple connections,
               // we need to identify the one connection over which we are to communicate...
               //
               foreach (var addr in nic.GetIPProperties().UnicastAddresses)
               {
                  if (addr.Address.AddressFamily == AddressFamily.InterNetwork
                     && _ipAddressMatchFunc(addr.Address))
                  {
                     return addr.Address.ToString();
                  }
               }
            }
         }

         return null;  // no active WiFi connection
      }

      #endregion

      #region IDisposable Members

      public virtual void Dispose()
      {
         NetworkChange.NetworkAddressChanged -= networkChange_NetworkAddressChanged;

         if (_pollTimer != null)
         {
            _pollTimer.Stop();
            _pollTimer.Elapsed -= pollTimer_Elapsed;
            _pollTimer.Dispose();
            _pollTimer = null;
         }
      }

      #endregion
   }
}
