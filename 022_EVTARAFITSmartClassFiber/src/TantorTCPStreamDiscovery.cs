using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Logging;


namespace EVTARA.FIT.SmartClassFiber
{
   /// <summary>
   /// An instance of this class will listen for the arrival/removal of instances that implement the
   /// IMessageStream<byte[]> interface at a specified port on a selected network adapter. The IP addresses
   /// served are available on adapter that is either configured for DHCP or has a static IP address
   /// whose subnet matches "192.168.0.XX".
   /// </summary>
   public class TantorTCPStreamDiscovery : DiscoveryBase<IMessageStream<byte[]>, string>, IDisposable
   {
      #region Member Variables

      private ILogger Logger = LoggingService.GetLogger(typeof(TantorTCPStreamDiscovery));
      private string _ipAddress;
      private int _port;
      private TCPServerStream _tcpServer;
      private bool _isDisposed = false;

      #endregion

      #region Properties

      /// <summary>
      /// Determines whether instance(s) of this class will use a pool of byte arrays (one per expected message length)
      /// when reading data from the streams they create, or alternatively new byte arrays (introducing more stress
      /// on the garbarge collector). TRUE by default.
      /// A writable static property allows for dynamic switching between pooling or not pooling at runtime
      /// </summary>
      public static bool UseByteArrayPool { get; set; }

      /// <summary>
      /// Static constructor...
      /// </summary>
      static TantorTCPStreamDiscovery()
      {
         // Pooling is on unless a caller turns it off; the value is copied into each server when
         // it starts, so a change only affects servers started afterwards.
         TantorTCPStreamDiscovery.UseByteArrayPool = true;
      }

      /// <summary>
      /// Get/set the IP address for which the server should bind
      /// </summary>
      public string IPAddress
      {
         get { return _ipAddress; }
         set
         {
            // Assigning the same address again does nothing, so an unchanged address never tears
            // down a connected server.
            if (_ipAddress != value)
            {
               Logger.Debug("IP address changed from \"{0}\" to \"{1}\"", _ipAddress, value);
               _ipAddress = value;
               // A running server is disposed rather than rebound; its Disposed handler then
               // starts a new one on the new address.
               OnIPAddressChanged();
            }
         }
      }
      
      /// <summary>
      /// Get/set the TCP port to use in setting up the tcp client connection
      /// </summary>
      public int Port
      {
         get { return _port; }
         set { _port = value; }
      }

      /// <summary>
      /// The delay in milliseconds before the server is restarted after it closes.
      /// A value of 0 indicates that the server should be restarted immediately.
      /// </summary>
      public int RestartDelayMS { get; set; }

      #endregion
      
      #region Constructors

      /// <summary>
      /// Create a new instance of this type
      /// </summary>
      public TantorTCPStreamDiscovery()
         : base(s => ((IMessageStream)s).ConnectionString)
      {
         // Default listening port; set Port before the first IPAddress assignment, because the
         // port is read only when a server starts.
         _port = 5002;
      }
      #endregion

      /// <summary>
      /// Handler for ip address changed event
      /// </summary>
      private void OnIPAddressChanged()
      {
         // Check if the server is running
         if (_tcpServer != null)
         {
            // Decommission the current tcp server
            _tcpServer.Dispose();
         }
         else
         {
            // Create a tcp server
            StartServer();
         }
      }

      /// <summary>
      /// Start a new tcp server
      /// </summary>
      private void StartServer()
      {
         // At most one server exists at a time, and none starts without an address or after
         // Dispose.
         if (_ipAddress != null
             && _tcpServer == null
             && !_isDisposed)
         {
            Logger.Debug("Starting server...");

            _tcpServer = new TCPServerStream(_ipAddress, _port);
            _tcpServer.UseByteArrayPool = UseByteArrayPool;
            _tcpServer.Connected += new EventHandler(tcpServer_Connected);
            _tcpServer.Disposed += new EventHandler(tcpServer_Disposed);
            _tcpServer.Start();
         }
      }

      /// <summary>
      /// Handler for tcp client finished connecting event
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void tcpServer_Connected(object sender, EventArgs e)
      {
         // Only the current server is reported, so a Connected event from an old server would add
         // the new one instead.
         AddItem(_tcpServer);
      }

      /// <summary>
      /// Handler for event when tcp stream is disposed
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void tcpServer_Disposed(object sender, EventArgs e)
      {
         if (_tcpServer != null)
         {
            // Handlers are removed before the field is cleared so a disposed server can't call
            // back into this instance.
            _tcpServer.Connected -= tcpServer_Connected;
            _tcpServer.Disposed -= tcpServer_Disposed;
            RemoveItem(_tcpServer);
            _tcpServer = null;
         }

         // After Dispose no restart happens, even though the server's Disposed event still reaches
         // this handler.
         if (_isDisposed)
         {
            return;
         }

         if (RestartDelayMS > 0)
         {
            // A positive delay sleeps on a pool thread, so the caller of Dispose is not blocked; a
            // server started late still checks _isDisposed first.
            ThreadPool.QueueUserWorkItem(o =>
            {
               Thread.Sleep(RestartDelayMS);
               StartServer();
            });
         }
         else
         {
            StartServer();
         }
      }

      #region IDisposable Members

      /// <summary>
      /// Dispose of the resources used by this instance
      /// </summary>
      public void Dispose()
      {
         // Set before disposing the server so the Disposed handler sees it and skips the restart.
         _isDisposed = true;

         // Clean up the TCP server
         if (_tcpServer != null)
         {
            _tcpServer.Dispose();
         }
      }

      #endregion
   }
}
