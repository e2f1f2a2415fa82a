/*
 * Manages one device connection for a test window. It discovers USB serial ports matching the
 * selected hardware IDs, and optionally Wi-Fi devices, then opens a COM, Bluetooth or TCP stream
 * and wraps it in an SCFBinaryMsgStream and an SCFGenericDevice2. It then sends the configured
 * init commands and, after an unlock, the post-unlock commands. Connect calls Disconnect first,
 * and ConnectionString serves as the connected marker that auto-connect, port removal and stream
 * disposal all check. Device traffic is traced through a per-window logger, and an FCTAppender
 * returns those events as timestamped strings through DeviceMessageLogged. The active stream is
 * also handed to a TCPBridge, and settings round-trip through a JSON property map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using System.Text;

using InTheHand.Net.Sockets;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;

using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;
using BluetoothStream = EVTARA.FIT.Communication.Streams.BluetoothStream;

namespace EVTARA.FIT.Engineering
{
    public class FITCommTest : INotifyPropertyChanged, IDisposable, ISCFMessageLogger
    {
        #region Static
        /// <summary>
        /// Shared by all instances for diagnostics; device traffic goes to the per-window
        /// DeviceMsgLogger instead.
        /// </summary>
        public static readonly ILogger Logger = LoggingService.GetLogger(typeof(FITCommTest));
        /// <summary>
        /// Named "DeviceMsgLogger" plus the window ID, so fctAppender_LoggingEventReceived can pick
        /// out this instance's traffic by logger name. ConfigureLogging fetches it again after a
        /// reload.
        /// </summary>
        private ILogger DeviceMsgLogger;

        /// <summary>
        /// Grayscale palette where entry i is RGB(i,i,i), so an 8-bit pixel value maps straight to
        /// its brightness; CreateBitmap assigns it to every frame bitmap.
        /// </summary>
        internal static readonly ColorPalette GrayScalePalette;

        /// <summary>
        /// The 8bpp bitmap exists only to obtain a ColorPalette of the right size. The copy kept in
        /// GrayScalePalette is filled here and assigned later, because editing a bitmap's Palette
        /// in place does not change the bitmap.
        /// </summary>
        static FITCommTest()
        {

            Bitmap bitmap = new Bitmap(320, 240, PixelFormat.Format8bppIndexed);
            GrayScalePalette = bitmap.Palette;
            // An 8bpp indexed palette has 256 entries, so i runs over every byte value from 0 to
            // 255.
            for (int i = 0; i < bitmap.Palette.Entries.Length; ++i)
            {
                GrayScalePalette.Entries[i] = Color.FromArgb(i, i, i);
            }
        }

        /// <summary>
        /// Turns a raw 8-bit grayscale frame into a Bitmap, or returns null when image is null.
        /// image.Image must hold at least Width*Height bytes, because they are copied as one block
        /// starting at the locked buffer's first row.
        /// </summary>
        public static Bitmap CreateBitmap(VideoImage image)
        {
            if (image != null)
            {
                // Create the fiber optic image
                Bitmap b = new Bitmap(image.Width, image.Height, PixelFormat.Format8bppIndexed);
                // Without this palette the index values would be drawn with the default 8bpp
                // palette instead of as gray levels.
                b.Palette = GrayScalePalette;

                BitmapData bmd = b.LockBits(new Rectangle(0, 0, b.Width,
                b.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);

                // Single contiguous copy of Width*Height bytes; for a 320x240 frame that is 76,800
                // bytes.
                Marshal.Copy(image.Image, 0, bmd.Scan0, b.Width * b.Height);
                // The bits must be unlocked before the bitmap is returned, or the pixel buffer
                // stays locked for any later drawing.
                b.UnlockBits(bmd);
                return b;
            }
            return null;
        }
        #endregion

        #region COM Port Connection
        /// <summary>
        /// Raised by AddComPort and RemoveComPort after the port list changes, carrying the port
        /// name.
        /// </summary>
        public event EventHandler<EventArgs<String>> ComPortArrived;
        public event EventHandler<EventArgs<String>> ComPortRemoved;

        private bool _isLinux;
        /// <summary>
        /// Connect uses this prefix to route a connection string to ConnectCOMPort, and Disconnect
        /// uses it to decide whether to release the port from the shared in-use list.
        /// </summary>
        private string _comPortPrefix = "COM";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by each property setter only when the value actually changes, so listeners see no
        /// redundant notifications.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// windowID only makes the device-message logger name unique, so several instances can log
        /// side by side. AvailableConnections is a read-only view over _usbComPorts and follows its
        /// changes. Discovery does not start here; InitDiscovery has to be called.
        /// </summary>
        public FITCommTest(int windowID)
        {
            _autoConnect = true;
            _usbComPorts = new ObservableCollection<string>();
            this.AvailableConnections = new ReadOnlyObservableCollection<string>(_usbComPorts);

            _deviceInitCommands = new List<string>();
            _postUnlockCommands = new List<string>();

            _deviceMgsLoggerName = "DeviceMsgLogger" + windowID.ToString();
            DeviceMsgLogger = LoggingService.GetLogger(_deviceMgsLoggerName);

            // Subscribes to the first FCTAppender already in the log4net repository, if there is
            // one. ConfigureLogging repeats this because reloading the configuration can replace
            // the appenders.
            _fctAppender = log4net.LogManager.GetRepository().GetAppenders().OfType<FCTAppender>().FirstOrDefault();
            if (_fctAppender != null)
            {
                _fctAppender.LoggingEventReceived += fctAppender_LoggingEventReceived;
            }

            _tcpBridge = new TCPBridge();
            // Bytes that a bridge client sends are traced as sent device messages by
            // bridgeClientStream_MessageReceived.
            _tcpBridge.ClientMessageReceived += new EventHandler45<byte[]>(bridgeClientStream_MessageReceived);

            // On Unix, serial devices are named by path, so the prefix becomes /dev/tty. _isLinux
            // also switches COMPortStream to read-loop mode in ConnectCOMPort.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                _isLinux = true;
                _comPortPrefix = "/dev/tty";
            }//end if
        }

        #region Settings
        /// <summary>
        /// Null until LoadSettings runs; SaveSettings writes into this map, so LoadSettings has to
        /// be called first.
        /// </summary>
        private IPropertyMap _settings;

        /// <summary>
        /// Reads the JSON file into a fresh map and applies only the keys that are present. A
        /// missing key leaves the current value, so AutoConnect stays true from the constructor.
        /// Command lists are appended to the existing lists rather than replacing them.
        /// </summary>
        public void LoadSettings(string filePath)
        {
            _settings = new PropertyMap();
            SSTUtils.ReadJSON(filePath, _settings);

            if (_settings.HasProperty("AutoConnect"))
                this.AutoConnect = _settings.GetBool("AutoConnect");
            if (_settings.HasProperty("AutoUnlock"))
                this.AutoUnlock = _settings.GetBool("AutoUnlock");

            if (_settings.HasProperty("DiscoverDolphins"))
                this.DiscoverDolphins = _settings.GetBool("DiscoverDolphins");
            if (_settings.HasProperty("DiscoverOrcas"))
                this.DiscoverOrcas = _settings.GetBool("DiscoverOrcas");
            if (_settings.HasProperty("DiscoverSturgeons"))
                this.DiscoverSturgeons = _settings.GetBool("DiscoverSturgeons");
            if (_settings.HasProperty("DiscoverTantors"))
                this.DiscoverTantors = _settings.GetBool("DiscoverTantors");
            // Wi-Fi discovery has no public property, so the field is set directly and raises no
            // change notification.
            if (_settings.HasProperty("DiscoverWifiTantors"))
                _discoverWifiTantors = _settings.GetBool("DiscoverWifiTantors");
            if (_settings.HasProperty("DiscoverPacus"))
                this.DiscoverPacus = _settings.GetBool("DiscoverPacus");
            if (_settings.HasProperty("DiscoverSidewinders"))
                this.DiscoverSidewinders = _settings.GetBool("DiscoverSidewinders");
            if (_settings.HasProperty("DiscoverVipers"))
                this.DiscoverVipers = _settings.GetBool("DiscoverVipers");
            if (_settings.HasProperty("DiscoverRavens"))
                this.DiscoverRavens = _settings.GetBool("DiscoverRavens");

            var deviceInitCmds = _settings.GetPropertyList("DeviceInitCommands");
            if (deviceInitCmds != null)
            {
                _deviceInitCommands.AddRange(deviceInitCmds.AsStringList());
            }

            var postUnlockCmds = _settings.GetPropertyList("PostUnlockCommands");
            if (postUnlockCmds != null)
            {
                _postUnlockCommands.AddRange(postUnlockCmds.AsStringList());
            }

            var port = _settings.GetInt("RemoteAutomationPort");
            ConnectionPolarity polarity;
            // If the polarity string does not parse as a ConnectionPolarity name, it is ignored
            // and the current polarity stays.
            if (_settings.HasProperty("ConnectionPolarity"))
                if (Enum.TryParse(_settings.GetString("ConnectionPolarity"), out polarity))
                    this.ConnectionPolarity = polarity;

            // Remote automation is set up only for a positive port; 0 or a negative value leaves
            // it off.
            if (port > 0)
            {
                Automation.FCTRemoteAccess.ConfigureRemoteAutomation(this, port);
            } //end if
        }

        /// <summary>
        /// Copies every current value back into the loaded map, rebuilds both command lists from
        /// the in-memory lists and writes the JSON. A write failure is logged rather than thrown to
        /// the caller.
        /// </summary>
        public void SaveSettings(string filePath)
        {
            _settings.SetBool("AutoConnect", this.AutoConnect);
            _settings.SetBool("AutoUnlock", this.AutoUnlock);
            _settings.SetBool("DiscoverDolphins", this.DiscoverDolphins);
            _settings.SetBool("DiscoverOrcas", this.DiscoverOrcas);
            _settings.SetBool("DiscoverSturgeons", this.DiscoverSturgeons);
            _settings.SetBool("DiscoverTantors", this.DiscoverTantors);
            _settings.SetBool("DiscoverWifiTantors", _discoverWifiTantors);
            _settings.SetBool("DiscoverPacus", this.DiscoverPacus);
            _settings.SetBool("DiscoverSidewinders", this.DiscoverSidewinders);
            _settings.SetBool("DiscoverVipers", this.DiscoverVipers);
            _settings.SetBool("DiscoverRavens", this.DiscoverRavens);
            _settings.SetString("ConnectionPolarity", this.ConnectionPolarity.ToString());

            var deviceInitCmds = _settings.SetNewPropertyList("DeviceInitCommands");
            foreach (var cmd in _deviceInitCommands)
            {
                deviceInitCmds.AddString(cmd);
            }

            var postUnlockCmds = _settings.SetNewPropertyList("PostUnlockCommands");
            foreach (var cmd in _postUnlockCommands)
            {
                postUnlockCmds.AddString(cmd);
            }
            
            try
            {
                SSTUtils.WriteJSON(_settings, filePath);
            }
            catch (Exception exc)
            {
                Logger.Error(exc.ToString());
            }
            
        }

        public IPropertyMap Settings
        {
            get { return _settings; }
        }

        #endregion Settings

        /// <summary>
        /// Reloads log4net from the XML file, fetches the device logger again, and moves the event
        /// subscription from the old FCTAppender to the one the new configuration defines. If the
        /// same appender instance survives the reload, the -= followed by += leaves exactly one
        /// subscription, not two.
        /// </summary>
        public void ConfigureLogging(string configFilePath)
        {
            t = typeof(IPCAppender);  //this is here so the IPCAppender DLL gets copied to the output directory automatically

            XmlConfigurator.Configure(new FileInfo(configFilePath));
            DeviceMsgLogger = LoggingService.GetLogger(_deviceMgsLoggerName);

            if (_fctAppender != null)
            {
                _fctAppender.LoggingEventReceived -= fctAppender_LoggingEventReceived;
            }
            _fctAppender = log4net.LogManager.GetRepository().GetAppenders().OfType<FCTAppender>().FirstOrDefault();
            if (_fctAppender != null)
            {
                _fctAppender.LoggingEventReceived += fctAppender_LoggingEventReceived;
            }
        }

        /// <summary>
        /// Looks for Log4NetConfig_FITCommTest.xml in the directory of the executing assembly.
        /// </summary>
        public void ConfigureLogging()
        {
            var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string path = Path.Combine(exeDir, "Log4NetConfig_FITCommTest.xml");
            this.ConfigureLogging(path);
        }

        #region Discovery
        /// <summary>
        /// Rebuilds USB discovery from the current Discover flags, so call it again after changing
        /// any of them. Outside CLI mode the existing connection is dropped first. The old watcher
        /// is unhooked and disposed and the port list is cleared. Every matching port already
        /// present is then added, which may auto-connect, before arrival and removal events are
        /// hooked.
        /// </summary>
        public void InitDiscovery()
        {
            if (!RunningCLI)
            {
                Disconnect();
            }

            // The handlers are removed before Dispose so the old watcher's events no longer reach
            // this instance's port list.
            if (_usbComPortDisco != null)
            {
                _usbComPortDisco.ItemArrived -= usbComPortDisco_ItemArrived;
                _usbComPortDisco.ItemRemoved -= usbComPortDisco_ItemRemoved;
                _usbComPortDisco.Dispose();
            }
            _usbComPorts.Clear();

            var hardwareIDs = new List<HardwareID>();

            if (DiscoverDolphins)
                hardwareIDs.AddRange(HardwareIDs.Dolphin);
            if (DiscoverOrcas)
                hardwareIDs.AddRange(HardwareIDs.Orca);
            if (DiscoverSturgeons)
                hardwareIDs.AddRange(HardwareIDs.Sturgeon);
            if (DiscoverTantors)
                hardwareIDs.AddRange(HardwareIDs.Tantor);
            if (DiscoverPacus)
                hardwareIDs.AddRange(HardwareIDs.Pacu);
            if (DiscoverSidewinders)
                hardwareIDs.AddRange(HardwareIDs.Sidewinder);
            if (DiscoverVipers)
                hardwareIDs.AddRange(HardwareIDs.Viper);
            if (DiscoverRavens)
            {
                // Ravens use a single hardware ID given inline instead of a predefined set.
                hardwareIDs.Add(new HardwareID(0x158E, 0x2020, "MI_00"));
            }  //end if
            _usbComPortDisco = new USBCOMPortDiscovery(hardwareIDs);

            // Ports present at startup go through AddComPort here. With AutoConnect, each one is
            // tried in turn until one connects, because ConnectionString stays null after a failed
            // attempt.
            foreach (COMPortInfo info in _usbComPortDisco.GetAvailableItems())
            {
                AddComPort(info.PortName);
            }

            _usbComPortDisco.ItemArrived += usbComPortDisco_ItemArrived;
            _usbComPortDisco.ItemRemoved += usbComPortDisco_ItemRemoved;

            // Wi-Fi discovery runs only when DiscoverWifiTantors was set in the loaded settings.
            if (_discoverWifiTantors)
            {
                _wifiDisco = new TantorTCPStreamDiscovery();
                _wifiDisco.ItemArrived += wifiDisco_ItemArrived;
                _wifiDisco.ItemRemoved += wifiDisco_ItemRemoved;
                _ipAddressWatcher = new TantorIPAddressWatcher(_wifiDisco, null);
            }
        }

        private TantorTCPStreamDiscovery _wifiDisco;
        private TantorIPAddressWatcher _ipAddressWatcher;

        /// <summary>
        /// Drops the connection only when the stream that disappeared is the one in use.
        /// </summary>
        void wifiDisco_ItemRemoved(object sender, IMessageStream<byte[]> e)
        {
            if (this.ConnectionString == e.ConnectionString)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Unlike a USB arrival, which connects only when nothing is connected, any Wi-Fi arrival
        /// replaces the current connection. Unlike Connect, this path does not attach the message
        /// logger and does not give the stream to the TCP bridge.
        /// </summary>
        void wifiDisco_ItemArrived(object sender, IMessageStream<byte[]> e)
        {
            Disconnect();
            var scfStream = SCFBinaryMsgStream.Get(e);
            _binaryMsgStream = scfStream;
            scfStream.Open();
            Device = new SCFGenericDevice2(scfStream);
            this.ConnectionString = e.ConnectionString;
            foreach (var initCmd in _deviceInitCommands)
            {
                _device.Send(initCmd);
            }

            if (AutoUnlock)
            {
                this.Unlock(1000);
            }
        }

        void usbComPortDisco_ItemArrived(object sender, DiscoveryEventArgs<COMPortInfo> e)
        {
            AddComPort(e.Item.PortName);
        }

        void usbComPortDisco_ItemRemoved(object sender, DiscoveryEventArgs<COMPortInfo> e)
        {
            RemoveComPort(e.Item.PortName);
        }

        /// <summary>
        /// The check against the static _ConnectedCOMPorts keeps this instance from auto-connecting
        /// to a port that another instance in the process already holds.
        /// </summary>
        private void AddComPort(string portName)
        {
            _usbComPorts.Add(portName);
            ComPortArrived?.Invoke(this, new EventArgs<string>(portName));
            if (AutoConnect && ConnectionString == null)
            {
                if (!_ConnectedCOMPorts.Contains(portName))
                {
                   Connect(portName);
                } //end if
            }
        }

        /// <summary>
        /// Removing the active port disconnects; removing any other port only updates the list and
        /// raises the event.
        /// </summary>
        private void RemoveComPort(string portName)
        {
            _usbComPorts.Remove(portName);
            ComPortRemoved?.Invoke(this, new EventArgs<string>(portName));
            if (ConnectionString == portName)
            {
                Disconnect();
            }
        }
        #endregion

        #region Connection
        /// <summary>
        /// Static, so all instances in the process share it. ConnectCOMPort adds a port when it
        /// opens and Disconnect removes it, which lets AddComPort skip ports already in use.
        /// </summary>
        private static List<string> _ConnectedCOMPorts = new List<string>();
        /// <summary>
        /// Kept so Disconnect can detach the message logger and StartTCPBridge can reach the
        /// underlying byte stream.
        /// </summary>
        private SCFBinaryMsgStream _binaryMsgStream;

        /// <summary>
        /// Sets the communication device.
        /// </summary>
        public SCFGenericDevice2 Device
        {
            get
            {
                return _device;
            }
            private set
            {
                if (_device != value)
                {
                    _device = value;
                    NotifyPropertyChanged("Device");
                }
            }
        }

        SCFGenericDevice2 _device;
        string _connectionString;
        ObservableCollection<string> _usbComPorts;

        USBCOMPortDiscovery _usbComPortDisco;

        List<string> _deviceInitCommands;
        List<string> _postUnlockCommands;

        public ConnectionType ConnectionType { get; set; }
        /// <summary>
        /// Client makes ConnectTCP dial out; any other value makes it listen as a server and wait
        /// for a client.
        /// </summary>
        public ConnectionPolarity ConnectionPolarity { get; set; }

        /// <summary>
        /// Set together with Device on a successful connect and cleared with it in Disconnect.
        /// AddComPort treats null as not connected, and the Disposed handlers compare against it to
        /// find the active stream.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            private set
            {
                if (_connectionString != value)
                {
                    _connectionString = value;
                    NotifyPropertyChanged("ConnectionString");
                }
            }
        }

        /// <summary>
        /// Chooses the transport from the form of the string. A string starting with the COM prefix
        /// is opened as a serial port, and one starting with either of the two Bluetooth name
        /// prefixes is found by Bluetooth device name. Anything else is parsed as host:port TCP;
        /// for example "COM3" goes to ConnectCOMPort and "host:5000" to ConnectTCP. A null string
        /// only disconnects.
        /// </summary>
        public void Connect(string cxnString)
        {
            Disconnect();

            if (cxnString == null)
            {
                return;
            }

            IMessageStream<byte[]> msgStream = null;
            if (cxnString.StartsWith(_comPortPrefix))
            {
                msgStream = ConnectCOMPort(cxnString);
            }
            else if (cxnString.StartsWith("FiberChek") || cxnString.StartsWith("TANTOR"))
            {
                msgStream = ConnectBTByName(cxnString);
            }
            else
            {
                msgStream = ConnectTCP(cxnString);
            }

            // If the transport failed, the previous connection is already gone and
            // ConnectionString stays null, so a later port arrival can still auto-connect.
            if (msgStream != null)
            {
                var scfStream = SCFBinaryMsgStream.Get(msgStream);
                _binaryMsgStream = scfStream;
                // This instance receives the stream's traffic through ISCFMessageLogger until
                // Disconnect clears the logger.
                _binaryMsgStream.MessageLogger = this;
                Device = new SCFGenericDevice2(scfStream);
                this.ConnectionString = cxnString;
                // Init commands go out in list order before any unlock; Unlock then sends the
                // post-unlock commands.
                foreach (var initCmd in _deviceInitCommands)
                {
                    _device.Send(initCmd);
                }

                if (AutoUnlock)
                {
                    this.Unlock(1000);
                }
            }

            // Runs even when msgStream is null, which clears the bridge's source after a failed
            // connect.
            _tcpBridge.SourceStream = msgStream;
        }

        /// <summary>
        /// Returns an open stream, or null for a blank name or a port that fails to open; only a
        /// successful open is recorded in the shared _ConnectedCOMPorts. On Linux the stream uses
        /// pooled arrays and a dedicated read-loop thread with a 64 KiB buffer.
        /// </summary>
        public IMessageStream<byte[]> ConnectCOMPort(string comPortName)
        {
            if (!string.IsNullOrWhiteSpace(comPortName))
            {
                var connection = new COMPortStream(comPortName);
                if (_isLinux)
                {
                    connection.UseByteArrayPool = true;
                    connection.UseReadLoop = true;
                    connection.UseReadLoopDedicatedThread = true;
                    connection.ReadLoopBufferSize = 65536;
                } //end if  

                connection.Open();
                if (!connection.IsOpen)
                {
                    Logger.Warn("Failed to open COM port " + comPortName);
                    connection.Dispose();
                }
                else
                {
                    _ConnectedCOMPorts.Add(comPortName);
                    return connection;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for up to 255 Bluetooth devices and takes the first whose name matches exactly,
        /// then connects and opens a stream to it. It returns null when no device has that name or
        /// the stream does not open.
        /// </summary>
        public IMessageStream<byte[]> ConnectBTByName(string deviceName)
        {
            var bthComponent = new BluetoothClient();
            BluetoothDeviceInfo[] oBTDevice;

            oBTDevice = bthComponent.DiscoverDevices(255, true, true, false, false);

            var device = oBTDevice.FirstOrDefault(d => d.DeviceName == deviceName);
            if (device == null)
            {
                Logger.Warn("Failed to find Bluetooth device with name " + deviceName);
                return null;
            }

            var btStream = new BluetoothStream(device, new[] { device.ClassOfDevice.ValueAsInt32 }, 1024);
            btStream.Connect();
            btStream.Open();
            if (!btStream.IsOpen)
            {
                Logger.Warn("Failed to open Bluetooth stream for device " + deviceName);
                btStream.Dispose();
                return null;
            }
            return btStream;
        }

        /// <summary>
        /// Expects exactly one colon, as in "host:port"; any other shape returns null, and a port
        /// that does not parse becomes 0. With Client polarity it dials out. Otherwise it starts a
        /// server on that address and blocks the calling thread until a client connects or
        /// Disconnect sets the cancel event.
        /// </summary>
        public IMessageStream<byte[]> ConnectTCP(string ipAddressAndPort)
        {
            if (string.IsNullOrWhiteSpace(ipAddressAndPort))
            {
                return null;
            }
            var parts = ipAddressAndPort.Split(':');
            if (parts.Length != 2)
            {
                return null;
            }
            var ipAddress = parts[0];
            var port = MiscUtils.TryParseInt(parts[1], 0);

            if (ConnectionPolarity == EVTARA.FIT.Engineering.ConnectionPolarity.Client)
                return ConnectTCPClient(ipAddress, port);

            //start a server

            var tcpStream = new TCPServerStream(ipAddress, port);

            // The cancel event is created once and reused. Reset is needed because Connect has
            // just called Disconnect, which set the event and would otherwise end this wait at
            // once.
            if (_cancelConnectEvent == null)
            {
                _cancelConnectEvent = new ManualResetEvent(false);
            }
            _cancelConnectEvent.Reset();

            //wait for connect or cancel event
            var connectEvent = new ManualResetEvent(false);
            tcpStream.Connected += (object o, EventArgs e) =>
            {
                connectEvent.Set();
                Logger.Debug("TCP server received client connection");
            };

            // A server stream that never became the active connection can be disposed without
            // touching the current device.
            tcpStream.Disposed += (object o, EventArgs e) =>
            {
                Logger.Debug("TCP server disposed on port {0}.", port);
                if (tcpStream.ConnectionString == _connectionString)
                {
                    //Device is disconnected when the active stream is disposed
                    this.Disconnect();
                }
            };

            tcpStream.ReadExceptionThrown += (object o, ExceptionEventArgs e) =>
            {
                // Read errors raised after the stream has been disposed are not logged.
                if (!tcpStream.IsDisposed)
                {
                    Logger.Warn(String.Format("TCP server on port {0} read exception:\r\n{1}", port, e.Exception), e.Exception);
                }
            };
            tcpStream.WriteExceptionThrown += (object o, ExceptionEventArgs e) =>
            {
                Logger.Warn(String.Format("TCP server on port {0} write exception:\r\n{1}", port, e.Exception), e.Exception);
            };

            Logger.Debug("TCP server waiting for client connection on {0}...", ipAddressAndPort);

            try
            {
                // Start throws SocketException when the port is already bound; that case returns
                // null instead of waiting.
                tcpStream.Start();
            }
            catch (System.Net.Sockets.SocketException)
            {
                Logger.Debug("TCP port {0} alread in use.", port);
                return null;
            }

            // WaitAny returns the index of the handle that was signalled: 0 means a client
            // connected and the stream is opened, and 1 means cancel, so the unused server is
            // disposed. There is no timeout; only a connection or Disconnect ends the wait.
            if (WaitHandle.WaitAny(new[] { connectEvent, _cancelConnectEvent }) == 0)
            {
                tcpStream.Open();
                return tcpStream;
            }
            else
            {
                tcpStream.Dispose();
                Logger.Debug("TCP server connection canceled.");
                return null;
            }
        }

        /// <summary>
        /// Any exception from Start is logged and yields null. The Disposed handler is attached
        /// only after Start succeeds, and it disconnects only if this stream is still the active
        /// one.
        /// </summary>
        private IMessageStream<byte[]> ConnectTCPClient(string ipAddress, int port)
        {
            var tcpStream = new TCPClientStream(ipAddress, port);

            try
            {
                tcpStream.Start();

                tcpStream.Disposed += (object o, EventArgs e) =>
                {
                    Logger.Debug("TCP client disposed on port {0}.", port);
                    if (tcpStream.ConnectionString == _connectionString)
                    {
                        this.Disconnect();
                    }
                };
            }
            catch
            {
                Logger.Debug("Failed to connect TCP client to server at {0}:{1}", ipAddress, port);
                return null;
            }

            return tcpStream;
        }

        /// <summary>
        /// Set by Disconnect to end a pending server wait in ConnectTCP, which blocks the thread
        /// that called it.
        /// </summary>
        private ManualResetEvent _cancelConnectEvent;

        /// <summary>
        /// Also cancels any pending TCP server wait. The COM port is released from the shared list
        /// before ConnectionString is cleared, because the removal looks the port up by that
        /// string. The device is disposed and Device and ConnectionString cleared only when a
        /// device exists.
        /// </summary>
        public void Disconnect()
        {
            if (_cancelConnectEvent != null)
            {
                _cancelConnectEvent.Set();
            }
            if (ConnectionString != null && ConnectionString.StartsWith(_comPortPrefix))
            {
                _ConnectedCOMPorts.Remove(ConnectionString);
            }
            if (_device != null)
            {
                _device.Dispose();
                Device = null;
                ConnectionString = null;
            }
            if (_binaryMsgStream != null)
            {
                _binaryMsgStream.MessageLogger = null;
            }
            // Cleared on every call, even when no device was connected.
            _tcpBridge.SourceStream = null;
        }

        public bool AutoConnect
        {
            get
            {
                return _autoConnect;
            }
            set
            {
                if (_autoConnect != value)
                {
                    _autoConnect = value;
                    NotifyPropertyChanged("AutoConnect");
                }
            }
        }

        bool _autoConnect;
        bool _autoUnlock;
        bool _discoverDolphins;
        bool _discoverOrcas;
        bool _discoverSturgeons;
        bool _discoverTantors;
        bool _discoverWifiTantors;
        bool _discoverPacus;
        bool _discoverSidewinders;
        bool _discoverVipers;
        bool _discoverRavens;

        /// <summary>
        /// Lists discovered USB COM ports only; Wi-Fi and TCP connections never appear here.
        /// </summary>
        public ReadOnlyObservableCollection<string> AvailableConnections { get; private set; }

        public bool DiscoverDolphins
        {
            get
            {
                return _discoverDolphins;
            }
            set
            {
                if (_discoverDolphins != value)
                {
                    _discoverDolphins = value;
                    NotifyPropertyChanged("DiscoverDolphins");
                }
            }
        }

        public bool DiscoverOrcas
        {
            get
            {
                return _discoverOrcas;
            }
            set
            {
                if (_discoverOrcas != value)
                {
                    _discoverOrcas = value;
                    NotifyPropertyChanged("DiscoverOrcas");
                }
            }
        }

        public bool DiscoverSturgeons
        {
            get
            {
                return _discoverSturgeons;
            }
            set
            {
                if (_discoverSturgeons != value)
                {
                    _discoverSturgeons = value;
                    NotifyPropertyChanged("DiscoverSturgeons");
                }
            }
        }

        public bool DiscoverTantors
        {
            get
            {
                return _discoverTantors;
            }
            set
            {
                if (_discoverTantors != value)
                {
                    _discoverTantors = value;
                    NotifyPropertyChanged("DiscoverTantors");
                }
            }
        }

        public bool DiscoverPacus
        {
            get
            {
                return _discoverPacus;
            }
            set
            {
                if (_discoverPacus != value)
                {
                    _discoverPacus = value;
                    NotifyPropertyChanged("DiscoverPacus");
                }
            }
        }

        public bool DiscoverSidewinders
        {
            get
            {
                return _discoverSidewinders;
            }
            set
            {
                if (_discoverSidewinders != value)
                {
                    _discoverSidewinders = value;
                    NotifyPropertyChanged("DiscoverSidewinders");
                }
            }
        }

        public bool DiscoverVipers
        {
            get
            {
                return _discoverVipers;
            }
            set
            {
                if (_discoverVipers != value)
                {
                    _discoverVipers = value;
                    NotifyPropertyChanged("DiscoverVipers");
                }
            }
        }

        public bool DiscoverRavens
        {
            get
            {
                return _discoverRavens;
            }
            set
            {
                if (_discoverRavens != value)
                {
                    _discoverRavens = value;
                    NotifyPropertyChanged("DiscoverRavens");
                }
            }
        }

        public bool AutoUnlock
        {
            get
            {
                return _autoUnlock;
            }
            set
            {
                if (_autoUnlock != value)
                {
                    _autoUnlock = value;
                    NotifyPropertyChanged("AutoUnlock");
                }
            }
        }

        /// <summary>
        /// Returns the live list, so edits change what Connect sends and what SaveSettings writes.
        /// </summary>
        public IList<string> DeviceInitCommands
        {
            get
            {
                return _deviceInitCommands;
            }
        }

        public IList<string> PostUnlockCommands
        {
            get
            {
                return _postUnlockCommands;
            }
        }

        /// <summary>
        /// Returns false when no device is connected or the device's unlock fails. Post-unlock
        /// commands are sent in list order, and only after a successful unlock. Connect and the
        /// Wi-Fi arrival handler call this with 1000 when AutoUnlock is set.
        /// </summary>
        public Boolean Unlock(int timeout)
        {
            if (this.Device != null)
            {
                if (this.Device.Unlock(timeout) == true)
                {
                    foreach (var cmd in _postUnlockCommands)
                    {
                        this.Device.Send(cmd);
                    }

                    return true;
                }
            }

            return false;
        }

        #endregion Connection

        #region Firmware Update
        /// <summary>
        /// True only when a device is present and the count it reports is positive and equals the
        /// data length. For example, uploading 4096 bytes succeeds only on a result of 4096, and an
        /// empty array always returns false.
        /// </summary>
        public bool UploadData(byte[] data)
        {
            int result = 0;
            if (this.Device != null)
            {
                result = this.Device.Upload(data);
            }

            return result > 0 && result == data.Length;
        }

        /// <summary>
        /// Uploads the hex image, then sends FBI and maps the numeric reply: 1 is success, 0 an
        /// invalid hex file and -1 a flash failure. Any other value, including a non-numeric reply
        /// (parsed as -2), is Unknown.
        /// </summary>
        public UpdateFirmwareResult UpdateFirmware(byte[] hexFile)
        {
            if (!UploadData(hexFile))
            {
                return UpdateFirmwareResult.UploadHexFailed;
            }

            // The timeout grows with image size: 3000 plus one unit per 100 bytes. A 200,000-byte
            // file gives 3000 + 2000 = 5000.
            var timeout = 3000 + (hexFile.Length / (2 * 50));

            var response = this.Device.SendAndReceive("FBI", timeout);
            if (response.TimedOut)
            {
                return UpdateFirmwareResult.FlashTimedOut;
            }

            var result = MiscUtils.TryParseInt(response.Response, -2);
            switch (result)
            {
                case -1:
                    return UpdateFirmwareResult.FlashFailed;
                case 0:
                    return UpdateFirmwareResult.InvalidHexFile;
                case 1:
                    return UpdateFirmwareResult.Success;
                default:
                    return UpdateFirmwareResult.Unknown;
            }
        }
        #endregion Firmware Update

        /// <summary>
        /// Stops USB discovery, disconnects (which disposes the device and clears it), stops the
        /// bridge, and unsubscribes from the appender so the appender's event no longer references
        /// this instance.
        /// </summary>
        public void Dispose()
        {
            if (_usbComPortDisco != null)
            {
                _usbComPortDisco.Dispose();
            }
            Disconnect();
            _tcpBridge.Stop();
            if (_device != null)
            {
                _device.Dispose();
            }
            if (_fctAppender != null)
            {
                _fctAppender.LoggingEventReceived -= fctAppender_LoggingEventReceived;
            }
        }
        #endregion COM Port Connection

        #region TCP Bridge
        Type t;
        /// <summary>
        /// When true, InitDiscovery keeps the existing connection instead of disconnecting before
        /// it rebuilds discovery.
        /// </summary>
        public bool RunningCLI;

        /// <summary>
        /// When connected, gives the bridge the raw byte stream beneath the binary message layer,
        /// then starts the bridge on the given address and port.
        /// </summary>
        public void StartTCPBridge(string ipAddress, int port)
        {
            if (_binaryMsgStream != null)
            {
                _tcpBridge.SourceStream = _binaryMsgStream.InnerByteStream;
            }
            _tcpBridge.Start(ipAddress, port);
        }

        /// <summary>
        /// Only payloads shorter than 256 bytes are decoded as ASCII, trimmed and traced as sent;
        /// longer payloads are not logged.
        /// </summary>
        void bridgeClientStream_MessageReceived(object sender, byte[] data)
        {
            if (data.Length < 256)
            {
                string msg = Encoding.ASCII.GetString(data).Trim();
                bool windows1252 = true;

                if (msg == "ECH HB" && windows1252)
                {
                    //supress heartbeat messages
                    return;
                }
                ((ISCFMessageLogger)this).LogSentMessage(this.ConnectionString, msg, string.Empty, data);
            }
        }

        public void StopTCPBridge()
        {
            _tcpBridge.Stop();
        }
        #endregion TCP Bridge

        /// <summary>
        /// Only the rendered text is logged; the connection string, type code and raw bytes are
        /// ignored. "Write: " and "Read:  " are both seven characters, so message text lines up in
        /// the trace.
        /// </summary>
        void ISCFMessageLogger.LogSentMessage(string cxnString, string renderedMsg, object typeCode, byte[] msgData)
        {
            renderedMsg = "Write: " + renderedMsg;
            DeviceMsgLogger.Trace(renderedMsg);
        }

        void ISCFMessageLogger.LogReceivedMessage(string cxnString, string renderedMsg, byte typeCode, byte[] msgData)
        {
            renderedMsg = "Read:  " + renderedMsg;
            DeviceMsgLogger.Trace(renderedMsg);
        }

        /// <summary>
        /// Carries each device trace line as "MM/dd HH:mm:ss.fff", a tab, then the message, after
        /// it has passed through the FCTAppender.
        /// </summary>
        public event EventHandler45<string> DeviceMessageLogged;
        string _deviceMgsLoggerName;
        private FCTAppender _fctAppender;
        private TCPBridge _tcpBridge;

        /// <summary>
        /// Filters by logger name so each window republishes only its own device traffic; window 2,
        /// for example, accepts only events from DeviceMsgLogger2. Nothing arrives unless the
        /// log4net configuration routes that logger to an FCTAppender.
        /// </summary>
        void fctAppender_LoggingEventReceived(object sender, log4net.Core.LoggingEvent e)
        {
            if ((DeviceMessageLogged != null) && (e.LoggerName == _deviceMgsLoggerName))
            {
                string msg = $"{e.TimeStamp:MM/dd HH:mm:ss.fff}\t{e.RenderedMessage}";

                DeviceMessageLogged(this, msg);
            }
        }
    }
}
