using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Design;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Communication;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Communication.Discovery;


namespace EVTARA.FIT.SmartClassFiber
{
   /// <summary>
   /// A TCP stream that is intended for use by the NetworkDeviceManager class
   /// </summary>
   public class TCPDeviceStream : TCPServerStream
   {
      static ILogger Logger = LoggingService.GetLogger(typeof(TCPDeviceStream));

      /// <summary>
      /// Create a TCP stream
      /// </summary>
      /// <param name="ipAddress">The IP address of the network adapter to use</param>
      /// <param name="port">The port number</param>
      public TCPDeviceStream(string ipAddress, int port)
         : base(ipAddress, port)
      {
      }

      /// <summary>
      /// A positive value delays every Send on all streams by that many milliseconds, since the
      /// property is static.
      /// </summary>
      public static int SendSleepMS { get; set; }

      /// <summary>
      /// Get/set the hardware ID...
      /// </summary>
      public HardwareID HardwareID
      {
         get
         {
            // A default HardwareID is returned when none is stored or the stored value has another
            // type, so the getter never throws for a missing key.
            var result = new HardwareID();
            if (Properties.ContainsKey("HardwareID"))
            {
               var propVal = Properties["HardwareID"];
               if (propVal is HardwareID)
               {
                  result = (HardwareID)propVal;
               }
            }

            return result;
         }

         internal set
         {
            Properties["HardwareID"] = value;
         }
      }


      /// <summary>
      /// Get/set the family of the devices this stream's port is for (Unknown when not set).
      /// </summary>
      public DeviceFamily DeviceFamily
      {
         get
         {
            object family;
            return Properties.TryGetValue("DeviceFamily", out family) && family is DeviceFamily ? (DeviceFamily)family : DeviceFamily.Unknown;
         }

         internal set
         {
            Properties["DeviceFamily"] = value;
         }
      }

      public String StreamFormat
      {
         get
         {
            if (Properties.ContainsKey("StreamFormat"))
            {
               // A non-string stored value yields null.
               return (Properties["StreamFormat"] as String);
            }

            return null;
         }

         internal set
         {
            Properties["StreamFormat"] = value;
         }

      }

      /// <summary>
      /// Stream messages to the destination
      /// </summary>
      /// <param name="msg">Message to write to stream</param>
      public override void Send(byte[] msg)
      {
         // The delay runs on the sending thread before each message.
         if (SendSleepMS > 0) { Thread.Sleep(SendSleepMS); }
         base.Send(msg);
      }

   } //end TCPDeviceStream

   /// <summary>
   /// Utility class to discover the arrival and removal of TCP network device streams
   /// </summary>
   public class TCPDeviceStreamDiscovery : DiscoveryBase<TCPDeviceStream, String>, IDiscovery<IMessageStream<byte[]>>, IDisposable
   {
      ILogger Logger = LoggingService.GetLogger(typeof(TCPDeviceStreamDiscovery));

      #region Member Variables

      private string _ipAddress;
      private int _port;
      private TCPDeviceStream _tcpServer;
      private bool _isDisposed = false;
      private WifiIPAddressWatcher _ipAddressWatcher;
      private bool? _useByteArrayPool;

      /// <summary>
      /// A collection of event handler associated with devices/streams arriving
      /// </summary>
      private EventHandler45<IMessageStream<byte[]>> _arrivedHandlers;

      /// <summary>
      /// A collection of event handler associated with devices/streams being removed
      /// </summary>
      private EventHandler45<IMessageStream<byte[]>> _removedHandlers;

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
      static TCPDeviceStreamDiscovery()
      {
         TCPDeviceStreamDiscovery.UseByteArrayPool = true;
      }

      /// <summary>
      /// Get/set the IP address for which the server should bind
      /// </summary>
      public string IPAddress
      {
         get { return _ipAddress; }
         set
         {
            if (_ipAddress != value)
            {
               _ipAddress = value;
               OnIPAddressChanged();
            }
         }
      }

      /// <summary>
      /// Get the TCP port to use in setting up the tcp client connection
      /// </summary>
      public int Port
      {
         get { return _port; }
      }

      /// <summary>
      /// The hardware ID associated with this stream
      /// </summary>
      public HardwareID HardwareID { get; set; }

      /// <summary>
      /// The type of stream i.e. image type returned by the stream
      /// </summary>
      public string StreamFormat { get; set; }

      /// <summary>
      /// The family of the devices that connect on this port (the streams carry it).
      /// </summary>
      public DeviceFamily DeviceFamily { get; set; }

      /// <summary>
      /// Receive and send buffer sizes of the streams; 0 keeps the stream's default.
      /// </summary>
      public int ReceiveBufferSize { get; set; }

      public int SendBufferSize { get; set; }

      /// <summary>
      /// Whether this instance's streams read into pooled arrays (the static UseByteArrayPool when
      /// not set).
      /// </summary>
      public bool UseByteArrayPoolForStreams
      {
         get { return _useByteArrayPool ?? UseByteArrayPool; }
         set { _useByteArrayPool = value; }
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
      /// <param name="port">The TCP port on which to listen</param>
      /// <param name="ipAddress"></param>
      public TCPDeviceStreamDiscovery(int port, string ipAddress)
         : base(s => ((IMessageStream)s).ConnectionString)
      {
         _port = port;
         // Goes through the setter, so a non-null address starts the server right away.
         IPAddress = ipAddress;
      }

      public TCPDeviceStreamDiscovery(int port, WifiIPAddressWatcher ipAddressWatcher,
          HardwareID harwareID, String streamFormat)
         : base(s => ((IMessageStream)s).ConnectionString)
      {
         _port = port;
         _ipAddressWatcher = ipAddressWatcher;
         HardwareID = harwareID;
         // Set before the address so the first server started gets the hardware ID and stream
         // format.
         StreamFormat = streamFormat;
         if (_ipAddressWatcher != null)
         {
            // The current address can start the server here; Refresh then sets it again, and that
            // only matters if the address has changed.
            IPAddress = _ipAddressWatcher.IPAddress;

            _ipAddressWatcher.IPAddressChanged += ipAddressWatcher_IPAddressChanged;
            _ipAddressWatcher.Refresh();
         }
      }

      /// <summary>
      /// Listens on the port for one device family, at the address the watcher reports.
      /// </summary>
      public TCPDeviceStreamDiscovery(int port, WifiIPAddressWatcher ipAddressWatcher, DeviceFamily deviceFamily,
          String streamFormat, int receiveBufferSize, int sendBufferSize, bool useByteArrayPool)
         : base(s => ((IMessageStream)s).ConnectionString)
      {
         _port = port;
         _ipAddressWatcher = ipAddressWatcher;
         DeviceFamily = deviceFamily;
         StreamFormat = streamFormat;
         ReceiveBufferSize = receiveBufferSize;
         SendBufferSize = sendBufferSize;
         _useByteArrayPool = useByteArrayPool;
         if (_ipAddressWatcher != null)
         {
            IPAddress = _ipAddressWatcher.IPAddress;

            _ipAddressWatcher.IPAddressChanged += ipAddressWatcher_IPAddressChanged;
            _ipAddressWatcher.Refresh();
         }
      }
      #endregion

      void ipAddressWatcher_IPAddressChanged(object sender, EventArgs e)
      {
         // Runs on whatever thread the watcher raises the event on, for example a timer thread.
         IPAddress = _ipAddressWatcher.IPAddress;
      }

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
         if (_ipAddress != null
             && _tcpServer == null
             && !_isDisposed)
         {
            Logger.Debug("Starting TCP server on port {0}...", _port);

            _tcpServer = new TCPDeviceStream(_ipAddress, _port);
            _tcpServer.UseByteArrayPool = _useByteArrayPool ?? UseByteArrayPool;
            if (ReceiveBufferSize > 0) _tcpServer.ReceiveBufferSize = ReceiveBufferSize;
            if (SendBufferSize > 0) _tcpServer.SendBufferSize = SendBufferSize;
            _tcpServer.DeviceFamily = DeviceFamily;
            _tcpServer.Connected += new EventHandler(tcpServer_Connected);
            _tcpServer.Disposed += new EventHandler(tcpServer_Disposed);
            _tcpServer.HardwareID = HardwareID;
            // A null format is not written, so the stream's StreamFormat then reads as null.
            if (StreamFormat != null) // this should NEVER be NULL...
            {
               _tcpServer.StreamFormat = StreamFormat;
            }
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
         Logger.Debug("Client connected to TCP server on port {0}", _port);
         // Connected clients are published through DiscoveryBase, which calls OnItemArrived.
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
            // Handlers are removed before the field is cleared so the old stream can't reach this
            // instance again.
            _tcpServer.Connected -= new EventHandler(tcpServer_Connected);
            _tcpServer.Disposed -= new EventHandler(tcpServer_Disposed);
            Logger.Debug("Disposed TCP server on port {0}", _port);
            RemoveItem(_tcpServer);
            _tcpServer = null;
         }

         if (_isDisposed)
         {
            return;
         }

         // A positive delay restarts after a sleep on a pool thread; zero restarts right away on
         // the disposing thread.
         if (RestartDelayMS > 0)
         {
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
         // Set first so the server's Disposed handler does not restart it.
         _isDisposed = true;

         // Clean up the TCP server
         if (_tcpServer != null)
         {
            _tcpServer.Dispose();
         }

         if (_ipAddressWatcher != null)
         {
            // Only the handler is removed; the watcher itself is not disposed, because the caller
            // passed it in.
            _ipAddressWatcher.IPAddressChanged -= ipAddressWatcher_IPAddressChanged;
            _ipAddressWatcher = null;
         }
      }
      #endregion

      #region IDiscovery<IMessageStream<byte[]>> Members

      /// <summary>
      /// Event fired when an item has been added to the collection of those available
      /// </summary>
      protected override void OnItemArrived(TCPDeviceStream item)
      {
         base.OnItemArrived(item);

         if (_arrivedHandlers != null)
         {
            _arrivedHandlers(this, item);
         }

         if (_ipAddressWatcher != null)
         {
            // While a client is connected the address is not polled, so an address change can't
            // tear down the live stream.
            _ipAddressWatcher.PauseAutoRefresh();
         }
      }

      /// <summary>
      /// Event fired when an item has been removed from the collection of those available
      /// </summary>
      protected override void OnItemRemoved(TCPDeviceStream item)
      {
         base.OnItemRemoved(item);

         if (_removedHandlers != null)
         {
            _removedHandlers(this, item);
         }

         if (_ipAddressWatcher != null)
         {
            // Polling resumes once the stream is gone so a new address can be picked up.
            _ipAddressWatcher.ResumeAutoRefresh();
         }
      }

      #endregion

      #region IDiscovery<IMessageStream<byte[]>> Explicit Interface Implementation

      /// <summary>
      /// Get a collection of available messages streams
      /// </summary>
      /// <returns>A collection of the messages streams</returns>
      IEnumerable<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.GetAvailableItems()
      {
         // Exposes the typed TCPDeviceStream items as message streams for the IDiscovery
         // interface.
         return base.GetAvailableItems();
      }

      /// <summary>
      /// Event handler for when a network device's message stream becomes available
      /// </summary>
      event EventHandler45<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.ItemArrived
      {
         add { this._arrivedHandlers += value; }
         remove { this._arrivedHandlers -= value; }
      }

      /// <summary>
      /// Event handler for when a network device's message stream is no longer available
      /// </summary>
      event EventHandler45<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.ItemRemoved
      {
         add { this._removedHandlers += value; }
         remove { this._removedHandlers -= value; }
      }

      #endregion

   }
}
