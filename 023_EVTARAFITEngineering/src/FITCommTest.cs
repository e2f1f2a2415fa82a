/*
 * Manages one device connection for an engineering test window. It discovers USB COM ports, and
 * optionally Wi-Fi streams, and connects over a serial port, Bluetooth by device name, or a TCP
 * server socket. The raw byte stream is wrapped in an SCFBinaryMsgStream and an SCFGenericDevice2,
 * then the configured init commands are sent and, if enabled, an unlock followed by the
 * post-unlock commands. LoadSettings supplies the discovery flags and command lists that
 * InitDiscovery and the connect paths read. A static list of open COM ports is shared by all
 * instances so two windows do not auto-connect to the same port. It also builds grayscale bitmaps,
 * uploads firmware, rebroadcasts the stream over TCP and traces device traffic.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.IO;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.SST;
using EVTARA.FIT.SmartClassFiber;

using InTheHand.Net.Sockets;
using InTheHand.Net;

namespace EVTARA.FIT.Engineering
{
	public class FITCommTest : INotifyPropertyChanged, IDisposable, EVTARA.FIT.SmartClassFiber.ISCFMessageLogger
	{
		/// <summary>
		/// Class-wide logger for connection warnings and debug output, separate from the per-window
		/// device traffic logger below.
		/// </summary>
		internal static readonly ILogger Logger = LoggingService.GetLogger(typeof(FITCommTest));
		/// <summary>
		/// Named per window in the constructor and written only by the ISCFMessageLogger methods,
		/// so each window's traffic trace stays separate.
		/// </summary>
		private ILogger DeviceMsgLogger;
		internal static readonly ColorPalette GrayScalePalette;

		/// <summary>
		/// ColorPalette has no public constructor, so the palette is taken from a throwaway 8bpp
		/// bitmap and its 256 entries are overwritten so that index i becomes RGB(i, i, i).
		/// </summary>
		static FITCommTest()
		{
			var bmp = new Bitmap(320, 240, PixelFormat.Format8bppIndexed);
			GrayScalePalette = bmp.Palette;
			for (int i = 0; i < bmp.Palette.Entries.Length; i++)
			{
				GrayScalePalette.Entries[i] = Color.FromArgb(i, i, i);
			}
		}

		/// <summary>
		/// Returns null for a null image. Otherwise each source byte becomes a palette index, so
		/// byte 128 renders as mid-gray RGB(128,128,128) through GrayScalePalette.
		/// </summary>
		public static Bitmap CreateBitmap(VideoImage image)
		{
			if (image != null)
			{
				var bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format8bppIndexed);
				// A new 8bpp indexed bitmap starts with a default colour palette, so the gray
				// palette must be assigned before the pixels mean gray levels.
				bmp.Palette = GrayScalePalette;

				// Lock the bitmap's bits.  
				Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
				BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.WriteOnly, bmp.PixelFormat);

				// Copies exactly Width*Height bytes in one block from the start of the locked
				// buffer. For a 320x240 image that is 76800 bytes.
				Marshal.Copy(image.Image, 0, bmpData.Scan0, bmp.Width * bmp.Height);

				// Unlock the bits.
				bmp.UnlockBits(bmpData);

				return bmp;
			}
			return null;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string propertyName)
		{
			// The handler is copied to a local first, so an unsubscribe on another thread between
			// the null check and the call cannot leave a null delegate.
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public FITCommTest(int windowID)
		{
			// Auto-connect defaults to on, so the first discovered COM port is connected unless
			// settings turn it off.
			_autoConnect = true;

			_usbComPorts = new ObservableCollection<string>();
			// The UI gets a read-only view over the same collection, so ports added or removed by
			// discovery show up without copying.
			AvailableConnections = new ReadOnlyObservableCollection<string>(_usbComPorts);

			_deviceInitCommands = new List<string>();
			_postUnlockCommands = new List<string>();

			DeviceMsgLogger = LoggingService.GetLogger("DeviceMsgLogger" + windowID.ToString());
		}

		/// <summary>
		/// Only keys present in the file override the current values. The command lists are
		/// appended to, not replaced, so loading twice leaves each command listed twice.
		/// </summary>
		public void LoadSettings(string filePath)
		{
			_settings = new PropertyMap();
			SSTUtils.ReadJSON(filePath, _settings);
			if (_settings.HasProperty("AutoConnect")) AutoConnect = _settings.GetBool("AutoConnect");
			if (_settings.HasProperty("AutoUnlock")) AutoUnlock = _settings.GetBool("AutoUnlock");
			if (_settings.HasProperty("DiscoverDolphins")) DiscoverDolphins = _settings.GetBool("DiscoverDolphins");
			if (_settings.HasProperty("DiscoverOrcas")) DiscoverOrcas = _settings.GetBool("DiscoverOrcas");
			if (_settings.HasProperty("DiscoverSturgeons")) DiscoverSturgeons = _settings.GetBool("DiscoverSturgeons");
			if (_settings.HasProperty("DiscoverTantors")) DiscoverTantors = _settings.GetBool("DiscoverTantors");
			if (_settings.HasProperty("DiscoverWifiTantors")) DiscoverWifiTantors = _settings.GetBool("DiscoverWifiTantors");
			if (_settings.HasProperty("DiscoverPacus")) DiscoverPacus = _settings.GetBool("DiscoverPacus");
			var initCmds = _settings.GetPropertyList("DeviceInitCommands");
			if (initCmds != null) _deviceInitCommands.AddRange(initCmds.AsStringList());
			initCmds = _settings.GetPropertyList("PostUnlockCommands");
			if (initCmds != null) _postUnlockCommands.AddRange(initCmds.AsStringList());
		}

		/// <summary>
		/// Writes the current flags and lists back into the map read by LoadSettings, so that
		/// method must have run first. Other keys read from the file are written out again
		/// unchanged.
		/// </summary>
		public void SaveSettings(string filePath)
		{
			_settings.SetBool("AutoConnect", AutoConnect);
			_settings.SetBool("AutoUnlock", AutoUnlock);
			_settings.SetBool("DiscoverDolphins", DiscoverDolphins);
			_settings.SetBool("DiscoverOrcas", DiscoverOrcas);
			_settings.SetBool("DiscoverSturgeons", DiscoverSturgeons);
			_settings.SetBool("DiscoverTantors", DiscoverTantors);
			_settings.SetBool("DiscoverWifiTantors", DiscoverWifiTantors);
			_settings.SetBool("DiscoverPacus", DiscoverPacus);
			var deviceCmds = _settings.SetNewPropertyList("DeviceInitCommands");
			foreach (var cmd in _deviceInitCommands) deviceCmds.AddString(cmd);
			deviceCmds = _settings.SetNewPropertyList("PostUnlockCommands");
			foreach (var cmd in _postUnlockCommands) deviceCmds.AddString(cmd);
			SSTUtils.WriteJSON(_settings, filePath);
		}

		public IPropertyMap Settings { get { return _settings; } }
		private IPropertyMap _settings;

		/// <summary>
		/// Disconnects and unhooks the previous USB watcher before building a new one, so a stale
		/// watcher cannot add ports or trigger connects. Discovery flags take effect only here.
		/// </summary>
		public void InitDiscovery()
		{
			Disconnect();
			if (_usbComPortDisco != null)
			{
				_usbComPortDisco.ItemArrived -= usbComPortDisco_ItemArrived;
				_usbComPortDisco.ItemRemoved -= usbComPortDisco_ItemRemoved;
				_usbComPortDisco.Dispose();
			}
			var commDevices = new List<HardwareID>();
			if (DiscoverDolphins) commDevices.AddRange(HardwareIDs.Dolphin);
			if (DiscoverOrcas) commDevices.AddRange(HardwareIDs.Orca);
			if (DiscoverSturgeons) commDevices.AddRange(HardwareIDs.Sturgeon);
			if (DiscoverTantors) commDevices.AddRange(HardwareIDs.Tantor);
			if (DiscoverPacus) commDevices.AddRange(HardwareIDs.Pacu);
			_usbComPortDisco = new USBCOMPortDiscovery(commDevices);
			// Ports already present are added before the arrival handlers are attached. Each
			// AddComPort may auto-connect, and later arrivals come through the handlers.
			foreach (var port in _usbComPortDisco.GetAvailableItems())
				AddComPort(port.PortName);
			_usbComPortDisco.ItemArrived += usbComPortDisco_ItemArrived;
			_usbComPortDisco.ItemRemoved += usbComPortDisco_ItemRemoved;

			if (DiscoverWifiTantors)
			{
				_wifiDisco = new TantorTCPStreamDiscovery();
				_wifiDisco.ItemArrived += wifiDisco_ItemArrived;
				_wifiDisco.ItemRemoved += wifiDisco_ItemRemoved;
				_ipAddressWatcher = new TantorIPAddressWatcher(_wifiDisco, null);
			}
		}

		private void wifiDisco_ItemRemoved(object sender, IMessageStream<byte[]> e)
		{
			// Only the stream currently in use causes a disconnect. Other removed streams are
			// ignored.
			if (ConnectionString == e.ConnectionString) Disconnect();
		}

		private void wifiDisco_ItemArrived(object sender, IMessageStream<byte[]> e)
		{
			// A newly arrived Wi-Fi stream replaces any current connection. No message logger is
			// attached on this path, so its traffic is not traced.
			Disconnect();
			var binaryMsgStream = SCFBinaryMsgStream.Get(e);
			_binaryMsgStream = binaryMsgStream;
			binaryMsgStream.Open();
			Device = new SCFGenericDevice2(binaryMsgStream);
			ConnectionString = e.ConnectionString;
			foreach (var cmd in _deviceInitCommands) _device.Send(cmd);
			if (AutoUnlock)
			{
				Unlock(1000);
			}
		}

		private void usbComPortDisco_ItemArrived(object sender, DiscoveryEventArgs<COMPortInfo> e)
		{
			AddComPort(e.Item.PortName);
		}
		private void usbComPortDisco_ItemRemoved(object sender, DiscoveryEventArgs<COMPortInfo> e)
		{
			RemoveComPort(e.Item.PortName);
		}

		private void AddComPort(string portName)
		{
			_usbComPorts.Add(portName);
			// Connects only when auto-connect is on, nothing is connected (ConnectionString null)
			// and no instance holds the port. If one window has COM3 open, a second window lists
			// COM3 but does not connect to it.
			if(AutoConnect && ConnectionString == null && !_ConnectedCOMPorts.Contains(portName))
				Connect(portName);
		}

		private void RemoveComPort(string portName)
		{
			// Removing the active port also tears down the device, so Device never points at a
			// vanished port.
			_usbComPorts.Remove(portName);
			if (ConnectionString == portName)
				Disconnect();
		}

		public SCFGenericDevice2 Device
		{
			get { return _device; }
			// Private setter: only connect and disconnect change the device, and listeners are
			// notified only when the reference actually changes.
			private set
			{
				if (_device != value)
				{
					_device = value;
					NotifyPropertyChanged("Device");
				}
			}
		}
		private SCFGenericDevice2 _device;
		private SCFBinaryMsgStream _binaryMsgStream;

		public ConnectionType ConnectionType { get; set; }

		public string ConnectionString
		{
			get { return _connectionString; }
			// Null means not connected. AddComPort relies on this to decide whether auto-connect
			// may run.
			private set
			{
				if (_connectionString != value)
				{
					_connectionString = value;
					NotifyPropertyChanged("ConnectionString");
				}
			}
		}
		private string _connectionString;

		/// <summary>
		/// Only the COM and TANTOR prefixes do anything. The TANTOR branch matches Bluetooth
		/// devices by exact name and sends no init commands.
		/// </summary>
		public void ConnectOld(string connectionString)
		{
			Disconnect();

			if (connectionString.StartsWith("COM"))
			{
				if (!String.IsNullOrWhiteSpace(connectionString))
				{
					var comStream = new COMPortStream(connectionString);
					var binaryMsgStream = SCFBinaryMsgStream.Get(comStream);
					_binaryMsgStream = binaryMsgStream;
					comStream.Open();
					Device = new SCFGenericDevice2(binaryMsgStream);
					ConnectionString = connectionString;
					foreach (var cmd in _deviceInitCommands)
						_device.Send(cmd);
					if (AutoUnlock)
					{
						Unlock(1000);
					}
				}
			}
			else if (connectionString.StartsWith("TANTOR"))
			{
				if (!String.IsNullOrWhiteSpace(connectionString))
				{
					var localDiscovery = new BluetoothClient();
					var bDevices = localDiscovery.DiscoverDevices(255, false, true, false, false);
					// If no discovered device name matches, the address stays
					// BluetoothAddress.None and the connection check below fails with a message
					// box.
					BluetoothAddress tgtAddress = BluetoothAddress.None;
					for (int i = 0; i < bDevices.Length; i++)
					{
						if (connectionString == bDevices[i].DeviceName)
						{
							tgtAddress = bDevices[i].DeviceAddress;
							break;
						}
					}
					InTheHand.Net.Sockets.BluetoothDeviceInfo x = new InTheHand.Net.Sockets.BluetoothDeviceInfo(tgtAddress);
					BluetoothStream bluetoothStream = new BluetoothStream(x, new int[] { 0x2416C4 }, 256);
					if (!bluetoothStream.IsConnected)
					{
						MessageBox.Show("Failed to connect.");
						bluetoothStream.Dispose();
						return;
					}
					bluetoothStream.Open();

					var binaryMsgStream = SCFBinaryMsgStream.Get(bluetoothStream);
					_binaryMsgStream = binaryMsgStream;
					Device = new SCFGenericDevice2(binaryMsgStream);
					ConnectionString = connectionString;
					if (AutoUnlock)
					{
						Unlock(1000);
					}
				}
			}
		}

		/// <summary>
		/// Routes by prefix: "COM7" goes to ConnectCOMPort, names starting "FiberChek" or "TANTOR"
		/// go to Bluetooth, and anything else is treated as "host:port" for a TCP server. A null
		/// string only disconnects.
		/// </summary>
		public void Connect(string cxnString)
		{
			Disconnect();

			// The null check comes after Disconnect, so Connect(null) still closes any current
			// connection.
			if (cxnString == null) return;
            
			IMessageStream<byte[]> bin = null;
			if (cxnString.StartsWith("COM"))
            {
                bin = ConnectCOMPort(cxnString);
            }
            else if(cxnString.StartsWith("FiberChek") || cxnString.StartsWith("TANTOR"))
            {
                bin = ConnectBTByName(cxnString);
            }
            else
            {
                bin = ConnectTCP(cxnString);
            }
            
			if (bin != null)
			{
                var scfMsgStream = SCFBinaryMsgStream.Get(bin);
                _binaryMsgStream = scfMsgStream;
				// Registers this object so sent and received messages are traced. Disconnect
				// clears this registration.
				_binaryMsgStream.MessageLogger = this;

				Device = new SCFGenericDevice2(scfMsgStream);
				ConnectionString = cxnString;
				
				// Init commands go out in list order before any unlock. The post-unlock commands
				// follow only if Unlock succeeds.
				foreach (var cmd in _deviceInitCommands)
					_device.Send(cmd);
				if (AutoUnlock)
				{
					Unlock(1000);
				}
			}
		}

		/// <summary>
		/// Returns the raw opened stream for the caller to wrap, or null for a blank name or a port
		/// that fails to open.
		/// </summary>
		public IMessageStream<byte[]> ConnectCOMPort(string comPortName)
		{
			if (!String.IsNullOrWhiteSpace(comPortName))
			{
				var comStream = new COMPortStream(comPortName);
				var binaryMsgStream = SCFBinaryMsgStream.Get(comStream);
				_binaryMsgStream = binaryMsgStream;
				comStream.Open();
				if(!comStream.IsOpen)
				{
					Logger.Warn("Failed to open COM port " + comPortName);
					comStream.Dispose();
					return null;
				}

				// The port is recorded in the shared list only after a successful open. Disconnect
				// removes it again.
				_ConnectedCOMPorts.Add(comPortName);
				return comStream;
			}
			return null;
		}
        
		/// <summary>
		/// Uses the first discovered device whose name matches exactly, with a 1024 buffer size. It
		/// returns null when none matches or the stream fails to open, and disposes the stream in
		/// the open-failure case.
		/// </summary>
		public IMessageStream<byte[]> ConnectBTByName(String deviceName)
        {
            var lcl_discovery = new BluetoothClient();
            var lcl_bDevices = lcl_discovery.DiscoverDevices(255, true, true, false, false);
			BluetoothDeviceInfo lcl_device = lcl_bDevices.FirstOrDefault(d => d.DeviceName == deviceName);
            if (lcl_device == null)
            {
                Logger.Warn("Failed to find Bluetooth device with name " + deviceName);
                return null;
            }

            BluetoothStream lcl_bluetoothStream = new BluetoothStream(lcl_device, 1024);
            lcl_bluetoothStream.Connect();
            lcl_bluetoothStream.Open();
            if (!lcl_bluetoothStream.IsOpen)
            {
                Logger.Warn("Failed to open Bluetooth stream for device " + deviceName);
                lcl_bluetoothStream.Dispose();
                return null;
            }
			return lcl_bluetoothStream;
        }
        
        /// <summary>
        /// Listens as a TCP server and blocks the caller until a client connects or the cancel
        /// event is set. "host:5000" splits into two parts. A string without exactly one colon
        /// returns null, and a non-numeric port falls back to 0.
        /// </summary>
        public IMessageStream<byte[]> ConnectTCP(string ipAddressAndPort)
        {
			if (String.IsNullOrWhiteSpace(ipAddressAndPort))
				return null;

			var parts = ipAddressAndPort.Split(new char[]{':'});
			if (parts.Length != 2)
				return null;
			var IPAddress = parts[0];
			var port = MiscUtils.TryParseInt(parts[1], 0);

			var tcpStream = new TCPServerStream(IPAddress, port);
			if (_cancelConnectEvent == null) _cancelConnectEvent = new ManualResetEvent(false);
			// Connect calls Disconnect, which sets this event, just before calling here. Without
			// the reset the wait below would return as cancelled at once.
			_cancelConnectEvent.Reset();
			var connectEvent = new ManualResetEvent(false);
			tcpStream.Connected += (o, e) =>
			{
				connectEvent.Set();
				Logger.Debug("TCP server received client connection");
			};
			tcpStream.Disposed += (o, e) => 
			{
				Logger.Debug("TCP server disposed on port {0}.", port);
			};
			tcpStream.ReadExceptionThrown += (o, e) =>
			{
				// Read errors after disposal are expected during shutdown, so only errors on a
				// live stream are logged.
				if (!tcpStream.IsDisposed)
				{
					Logger.Warn(string.Format("TCP server on port {0} read exception:\r\n{1}", port, e.Exception), e.Exception);
				}
			};
			tcpStream.WriteExceptionThrown += (o, e) =>
			{
				Logger.Warn(string.Format("TCP server on port {0} write exception:\r\n{1}", port, e.Exception), e.Exception);
			};
			Logger.Debug("TCP server waiting for client connection on {0}...", ipAddressAndPort);
			// A false result means the listen socket could not be started, so there is nothing to
			// wait on.
			if (!tcpStream.Start())
			{
				Logger.Debug("TCP port {0} alread in use.", port);
				return null;
			}
			// Index 0 is the client-connected event. Index 1 means Disconnect cancelled the wait,
			// so the server is disposed.
			int nextEvt = WaitHandle.WaitAny(new WaitHandle[] { connectEvent, _cancelConnectEvent });
			if (nextEvt == 0)
			{
				tcpStream.Open();
				return tcpStream;
			}
			tcpStream.Dispose();
			Logger.Debug("TCP server connection canceled.");
			return null;
        }

        /// <summary>
        /// Starts a server without waiting for a client, opening the stream or sending init
        /// commands. Convert.ToInt32 throws FormatException on a non-numeric port.
        /// </summary>
        public void ConnectTCP(string IPAddress, String Port)
        {
            Disconnect();

            if (!String.IsNullOrWhiteSpace(IPAddress) && !String.IsNullOrWhiteSpace(Port))
            {
                var tcpStream = new TCPServerStream(IPAddress, Convert.ToInt32(Port));
                tcpStream.ReceiveBufferSize = 1024;
                tcpStream.SendBufferSize = 1024;
                tcpStream.Start();
                tcpStream.Disposed += new EventHandler(server_disposed);
                var binaryMsgStream = SCFBinaryMsgStream.Get(tcpStream);
                _binaryMsgStream = binaryMsgStream;
                Device = new SCFGenericDevice2(binaryMsgStream);
                ConnectionString = IPAddress + ":" + Port;
            }
        }
        
        public void server_disposed(object sender, EventArgs e)
        {
            int i = 0;
            i += 1;
        }
        
		/// <summary>
		/// Setting the cancel event releases a ConnectTCP call blocked on another thread. The COM
		/// port leaves the shared list while ConnectionString still holds its name, so other
		/// instances may then auto-connect to it.
		/// </summary>
		public void Disconnect()
		{
			if (_cancelConnectEvent != null) _cancelConnectEvent.Set();
			if (ConnectionString != null && ConnectionString.StartsWith("COM"))
			{
				_ConnectedCOMPorts.Remove(ConnectionString);
			}
			if (_device != null)
			{
				_device.Dispose();
				Device = null;
				// Clearing the connection string only when a device existed raises both
				// notifications together and re-enables auto-connect in AddComPort.
				ConnectionString = null;
			}
			if (_binaryMsgStream != null)
			{
				_binaryMsgStream.MessageLogger = null;
			}
		}

		/// <summary>
		/// Like each flag below, this raises PropertyChanged only when the value actually changes.
		/// </summary>
		public bool AutoConnect
		{
			get { return _autoConnect; }
			set
			{
				if (_autoConnect != value)
				{
					_autoConnect = value;
					NotifyPropertyChanged("AutoConnect");
				}
			}
		}
		private bool _autoConnect;

		public ReadOnlyObservableCollection<string> AvailableConnections { get; private set; }
		private ObservableCollection<string> _usbComPorts;
		private List<string> _deviceInitCommands;
		private List<string> _postUnlockCommands;

		/// <summary>
		/// This and the other Discover flags choose the hardware ID groups and the Wi-Fi watcher,
		/// but only at the next InitDiscovery.
		/// </summary>
		public bool DiscoverDolphins
		{
			get { return _discoverDolphins; }
			set
			{
				if (_discoverDolphins != value)
				{
					_discoverDolphins = value;
					NotifyPropertyChanged("DiscoverDolphins");
				}
			}
		}
		private bool _discoverDolphins;

		public bool DiscoverOrcas
		{
			get { return _discoverOrcas; }
			set
			{
				if (_discoverOrcas != value)
				{
					_discoverOrcas = value;
					NotifyPropertyChanged("DiscoverOrcas");
				}
			}
		}
		private bool _discoverOrcas;

		public bool DiscoverSturgeons
		{
			get { return _discoverSturgeons; }
			set
			{
				if (_discoverSturgeons != value)
				{
					_discoverSturgeons = value;
					NotifyPropertyChanged("DiscoverSturgeons");
				}
			}
		}
		private bool _discoverSturgeons;

		public bool DiscoverTantors
		{
			get { return _discoverTantors; }
			set
			{
				if (_discoverTantors != value)
				{
					_discoverTantors = value;
					NotifyPropertyChanged("DiscoverTantors");
				}
			}
		}
		private bool _discoverTantors;

		public bool DiscoverWifiTantors
		{
			get { return _discoverWifiTantors; }
			set
			{
				if (_discoverWifiTantors != value)
				{
					_discoverWifiTantors = value;
					NotifyPropertyChanged("DiscoverWifiTantors");
				}
			}
		}
		private bool _discoverWifiTantors;

		public bool DiscoverPacus
		{
			get { return _discoverPacus; }
			set
			{
				if (_discoverPacus != value)
				{
					_discoverPacus = value;
					NotifyPropertyChanged("DiscoverPacus");
				}
			}
		}
		private bool _discoverPacus;


		/// <summary>
		/// When true, every successful connect path calls Unlock with a 1000 ms timeout.
		/// </summary>
		public bool AutoUnlock
		{
			get { return _autoUnlock; }
			set
			{
				if (_autoUnlock != value)
				{
					_autoUnlock = value;
					NotifyPropertyChanged("AutoUnlock");
				}
			}
		}
		private bool _autoUnlock;

		/// <summary>
		/// Exposes the live list, so edits apply to the next connection and are written by
		/// SaveSettings.
		/// </summary>
		public IList<String> DeviceInitCommands
		{
			get { return _deviceInitCommands; }
		}

		public IList<String> PostUnlockCommands
		{
			get { return _postUnlockCommands; }
		}

		/// <summary>
		/// Returns false when there is no device or the device unlock fails. Post-unlock commands
		/// are sent only after a successful unlock.
		/// </summary>
		public bool Unlock(int timeout)
		{
			if (Device != null && Device.Unlock(timeout))
			{
				foreach(var cmd in _postUnlockCommands)
				{
					Device.Send(cmd);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when some bytes were uploaded and the count equals the data length. An empty
		/// array or a missing device yields false.
		/// </summary>
		public bool UploadData(byte[] data)
		{
			int uploadedBytes = 0;
			if (Device != null)
				uploadedBytes = Device.Upload(data);
			return (uploadedBytes > 0 && uploadedBytes == data.Length);
		}

		/// <summary>
		/// The flash timeout grows with file size: a 200000-byte file gives 3000 + 2000 = 5000 ms.
		/// A reply of -1, 0 or 1 maps to failed, invalid file or success. An unparsable reply
		/// becomes -2 and, like any other value, maps to Unknown.
		/// </summary>
		public UpdateFirmwareResult UpdateFirmware(byte[] hexFile)
		{
			bool uploaded = UploadData(hexFile);
			if (!uploaded)
				return UpdateFirmwareResult.UploadHexFailed;

			int timeout = 3000 + (hexFile.Length / 100);
			// A successful upload means Device was non-null, so the device can be used here.
			var resp = Device.SendAndReceive("FBI", timeout);
			if (resp.TimedOut)
				return UpdateFirmwareResult.FlashTimedOut;
			int respVal = MiscUtils.TryParseInt(resp.Response, -2);
			switch (respVal)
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

		public void Dispose()
		{
			if (_usbComPortDisco != null) _usbComPortDisco.Dispose();
			if (_device != null) _device.Dispose();
		}

		/// <summary>
		/// Static, so the list reflects ports opened by every instance in the process. This is what
		/// makes the auto-connect check in AddComPort work across windows.
		/// </summary>
		private static List<string> _ConnectedCOMPorts = new List<string>();
		/// <summary>
		/// Created lazily by ConnectTCP and signalled by Disconnect to abort a pending client wait.
		/// </summary>
		private ManualResetEvent _cancelConnectEvent;
		private USBCOMPortDiscovery _usbComPortDisco;
		private TantorTCPStreamDiscovery _wifiDisco;
		private TantorIPAddressWatcher _ipAddressWatcher;
		private TCPClientStream _rebroadcastClientStream;
		private EVTARA.FIT.Communication.Adapters.StreamJoiner<byte[]> _joiner;

		/// <summary>
		/// Joins the current connection's inner byte stream with a TCP client stream, so a
		/// connection must exist first. A pool thread retries Start every 2 seconds and enables the
		/// joiner once Start succeeds.
		/// </summary>
		public void StartRebroadcastOverIP(string ipAddress, int port)
		{
			_rebroadcastClientStream = new TCPClientStream(ipAddress, port);
			_joiner = new EVTARA.FIT.Communication.Adapters.StreamJoiner<byte[]>(_binaryMsgStream.InnerByteStream, _rebroadcastClientStream, false);
			System.Threading.ThreadPool.QueueUserWorkItem((o) =>
			{
				while(true)
				{
					try
					{
						// StopRebroadcastOverIP nulls this field, which ends the retry loop on its
						// next pass.
						if (_rebroadcastClientStream == null) break;
						_rebroadcastClientStream.Start();
						_joiner.IsEnabled = true;
						break;
					}
					catch { System.Threading.Thread.Sleep(2000); }
				}
			});
		}

		/// <summary>
		/// Detaches the joiner before disposing the client stream, and nulls both so a pending
		/// retry loop exits.
		/// </summary>
		public void StopRebroadcastOverIP()
		{
			if (_joiner != null)
			{
				_joiner.Detach(true);
				_joiner = null;
			}
			if (_rebroadcastClientStream != null)
			{
				_rebroadcastClientStream.Dispose();
				_rebroadcastClientStream = null;
			}
		}

		void ISCFMessageLogger.LogSentMessage(string cxnString, string renderedMsg, object typeCode, byte[] msgData)
		{
			// The trailing space in "Write: " and the two spaces in "Read:  " keep both prefixes
			// the same width, so rendered messages line up in the trace.
			DeviceMsgLogger.Trace("Write: " + renderedMsg);
		}

		void ISCFMessageLogger.LogReceivedMessage(string cxnString, string renderedMsg, byte typeCode, byte[] msgData)
		{
			DeviceMsgLogger.Trace("Read:  " + renderedMsg);
		}
	}
}
