/*
 * Wraps an RFCOMM serial connection to one Bluetooth device as an event-driven byte stream. The
 * constructor registers a pairing handler and connects at once: first through the serial-port
 * service, and if that yields no stream, through a channel read from the device's service records.
 * Open starts a chain of asynchronous reads. Each completed read raises DataRead and queues the
 * next one, until the remote end closes, an I/O error occurs or Dispose runs. Write copies the
 * requested slice, passes it through PreprocessWriteBuffer and writes it synchronously, and Close
 * disposes the stream and raises Closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Bluetooth.AttributeIds;
using InTheHand.Net.Sockets;

using EVTARA.FIT.Logging;


namespace EVTARA.FIT.Devices
{
	[Obsolete("Use BluetoothStream class in EVTARA.FIT.Communication project.")]
	public class BluetoothStream : IDeviceIOStream, IDiscoverable
	{
		protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(BluetoothStream));

		#region Constructor, Auth Handler

		/// <summary>
		/// Constructs an instance of this class with the specified arguments.
		/// </summary>
		/// <param name="deviceInfo"></param>
		/// <param name="classOfDeviceFilter"></param>
		public BluetoothStream(BluetoothDeviceInfo deviceInfo, IEnumerable<int> classOfDeviceFilter, int readBufferLength)
		{
			// The filter is copied into a set, so later changes to the caller's sequence do not
			// change pairing decisions.
			_classOfDeviceFilter = new HashSet<int>(classOfDeviceFilter);
			_inputBufferLength = readBufferLength;
			_deviceInfo = deviceInfo;

			// pair with bluetooth device
			_btAuth = new BluetoothWin32Authentication(AuthenticationHandler);

			// The authentication handler is registered just above, before connecting, so pairing
			// requests raised during the connect attempt can reach it. _deviceInfo is already set
			// because the handler compares against it. A failed connection leaves _baseStream null
			// instead of throwing, and Open then starts no reads.
			_baseStream = ConnectDevice(deviceInfo);
		}

		private void AuthenticationHandler(object sender, BluetoothWin32AuthenticationEventArgs e)
		{
			Logger.Debug("Entering Bluetooth authentication handler...");
			var target = this._deviceInfo;
			// Only requests from the device this instance was built for are answered. Requests
			// from any other device, or with no device, are left unanswered here.
			if (target == null || e.Device == null || !target.DeviceAddress.Equals(e.Device.DeviceAddress))
			{
				Logger.Debug("Ignoring pairing request from device {0}", e.Device == null ? null : e.Device.DeviceAddress);
				return;
			}
			// A matching address is still ignored unless its class-of-device value is in the
			// filter given to the constructor.
			if (!this._classOfDeviceFilter.Contains(e.Device.ClassOfDevice.ValueAsInt32))
			{
				Logger.Debug("Ignoring class of device {0}", e.Device.ClassOfDevice.ValueAsInt32);
				return;
			}

			Logger.Debug("AuthenticationMethod = {0}", e.AuthenticationMethod);
			// Legacy pairing is answered with a fixed PIN, and every other method is accepted by
			// confirming.
			if (e.AuthenticationMethod == BluetoothAuthenticationMethod.Legacy)
			{
				Logger.Debug("Using pin \"1234\"");
				e.Pin = "1234";
			}
			else
				e.Confirm = true; // Doesn't matter because displayed pin doesn't matter as long as we are authenticating against ourselves.

			Logger.Debug("NumberOrPassKey = {0}", e.NumberOrPasskey);
		}

		#endregion

		#region Device ConnectionPathID Handling

		public void FlushBuffers()
		{
		}	// no buffers to flush

		private NetworkStream ConnectDevice(BluetoothDeviceInfo bdiDevice)
		{
			if (bdiDevice == null)
				throw new ArgumentNullException("You passed in a null BluetoothDeviceInfo.");

			Logger.Debug("Connecting to device {0}", bdiDevice.DeviceName);
			NetworkStream netStream = null;

			// The authentication state is only logged, and the connect attempt goes ahead either
			// way.
			if (!bdiDevice.Authenticated)
			{
				Logger.Debug("Not yet authenticated");
			}

			try
			{
				// The first attempt connects by the serial-port service and lets the stack resolve
				// the channel.
				_blueToothClient.Connect(bdiDevice.DeviceAddress, BluetoothService.SerialPort);
				Logger.Debug("{0} Connection state {1}", bdiDevice.DeviceName, _blueToothClient.Connected);
				netStream = _blueToothClient.GetStream();
			}
			catch (SocketException sockEx)
			{
				Logger.Warn("Cannot get stream on socket on device {0} {1}", bdiDevice.DeviceName, sockEx);
			}
			// When the first attempt yields no stream, the client is disposed and replaced with a
			// fresh one for the fallback, which may itself return null.
			if (netStream == null)
			{
				_blueToothClient.Dispose();
				_blueToothClient = new BluetoothClient();
				netStream = ConnectDeviceOld(bdiDevice);
			}
			// This is recorded even when both attempts failed, so DeviceInfo is set whenever a
			// connection was attempted.
			_connectedBDIInfo = bdiDevice;

			return netStream;
		}

		private NetworkStream ConnectDeviceOld(BluetoothDeviceInfo bdiDevice)
		{
			string powercheckService = POWERCHEK_SERVICE;

			Logger.Debug("Getting service records from device {0}", new object[] { bdiDevice.DeviceName });

			ServiceRecord[] records= null;
			try
			{
				// A socket error during this service-record query leaves records null, and the
				// method then returns null.
				records= bdiDevice.GetServiceRecords(BluetoothService.SerialPort);
			}
			catch (SocketException skx)
			{
				Logger.Warn("Socket exception on SDP request. Did the device turn off or move out of range? SocketErrorCode: " + skx.SocketErrorCode);
				// discard and the caller will handle it
			}

			if(records==null)
			{
				Logger.Warn("Unable to retrieve service records from device {0}.", bdiDevice.DeviceName);
				
				return null;
			}

			string service = "unknown";
			int port = -1;
			// Each record overwrites port and service, so the values used below come from the last
			// record. A record without a service name keeps the previous name.
			foreach (ServiceRecord record in records)
			{
				port = ServiceRecordHelper.GetRfcommChannelNumber(record);

				try
				{
					ServiceAttributeId key = UniversalAttributeId.ServiceName;
					service = record.GetPrimaryMultiLanguageStringAttributeById(key);
					Logger.Debug("The key found for record: " + record.AttributeIds.Aggregate("", (a, b) => a.ToString() + " " + b.ToString()));
				}
				catch (KeyNotFoundException exc)
				{
					Logger.Warn("The key couldn't be found for record: " + record.AttributeIds.Aggregate("", (a, b) => a.ToString() + " " + b.ToString()), exc);
				}
			}

			if (service == null)
			{
				Logger.Warn("No service name for device {0}", bdiDevice.DeviceName);
			}

			// Null is returned here only when the service name equals POWERCHEK_SERVICE and no
			// channel was found. Any other name falls through to the connect below.
			if (powercheckService.Equals(service, StringComparison.InvariantCulture) && port == -1)
			{
				Logger.Warn("No service port for device {0}", bdiDevice.DeviceName);
				
				return null;
			}

			Logger.Debug("service port = {0}", port.ToString());

			byte portAsByte = (byte)port;

			NetworkStream netStream = null;
			BluetoothEndPoint ep;
			try
			{
				// Connects directly to the RFCOMM channel number taken from the records, with no
				// service class.
				ep = new BluetoothEndPoint(bdiDevice.DeviceAddress, BluetoothService.Empty, portAsByte);
				_blueToothClient.Connect(ep);
			}
			catch (SocketException ex)
			{
				Logger.Warn("connect socket exception: {0}{1}", Environment.NewLine, ex);
			}
			if (_blueToothClient.Connected)
			{
				try
				{
					netStream = _blueToothClient.GetStream();
				}
				catch (SocketException ex)
				{
					Logger.Warn("Get stream socket exception: {0}", ex);
				}
			}
			// On any failure the client is closed and null is returned, so the constructor stores
			// a null stream.
			if (netStream == null)
			{
				_blueToothClient.Close();
			}
			_connectedBDIInfo = bdiDevice;

			return netStream;
		}

		#endregion

		#region IDeviceConnection

		public void Start()
		{
			this.Open();
		}

		public const string POWERCHEK_SERVICE = "AMP-SPP";
		public void Open()
		{
			// Repeat calls are ignored, so at most one read chain is started per instance.
			if (_isOpen) return;

			BeginAsyncRead();
			_isOpen = true;
			this.OnOpened();
		}

		protected virtual void OnOpened()
		{
		}

		public void Close()
		{
			this.Dispose();
			// Closed is raised on every call, even when Dispose has already run.
			if (null != this._closedEvent)
				this._closedEvent(this, EventArgs.Empty);
		}

		public event EventHandler Closed
		{
			// Subscription is lock-free: the combined delegate is stored only if the field still
			// holds the value it was built from. Otherwise the loop retries with the newer value.
			// The other two events use the same pattern.
			add { EventHandler prev; EventHandler handler = this._closedEvent; do { prev = handler; var comb = (EventHandler)Delegate.Combine(prev, value); handler = Interlocked.CompareExchange(ref this._closedEvent, comb, prev); } while (handler != prev); }
			remove { EventHandler prev; EventHandler handler = this._closedEvent; do { prev = handler; var remv = (EventHandler)Delegate.Remove(prev, value); handler = Interlocked.CompareExchange(ref this._closedEvent, remv, prev); } while(handler != prev);  }
		}
		private EventHandler _closedEvent = null;

		public bool IsOpen
		{
			get { return _isOpen; }
		}

		public bool IsDisposed
		{
			get;
			private set;
		}

		public object ConnectionPathID
		{
			// This comes from the device passed to the constructor, so it is available even when
			// connecting failed.
			get { return _deviceInfo.DeviceAddress; }
		}

		private BluetoothDeviceInfo _deviceInfo;

		public bool IsConnected
		{
			// Reports false when there is no client or its connection is down.
			get { if (_blueToothClient == null) return false; return _blueToothClient.Connected; }
		}

		internal void Connect()
		{
			// Not sure if we need it anymore.
		}

		#endregion

		public BluetoothDeviceInfo DeviceInfo
		{
			get { return _connectedBDIInfo; }
		}

		#region IO

		#region Input Connection

		private void BeginAsyncRead()
		{
			// Each read gets a fresh buffer, passed as the async state. ReadCompleted therefore
			// receives the buffer that was filled, and later reads never overwrite data already
			// handed to handlers.
			var buffer = new byte[_inputBufferLength];
			if (_baseStream != null)
			{
				_baseStream.BeginRead(buffer, 0, _inputBufferLength, new AsyncCallback(ReadCompleted), buffer);
			}
		}

		protected void ReadCompleted(IAsyncResult iResult)
		{
			try
			{
				// Once Dispose has begun, the completion is dropped without EndRead and the chain
				// stops.
				if (_baseStream != null && !_disposing)
				{
					int count = _baseStream.EndRead(iResult);
					// Zero bytes means the remote end closed, so the stream is closed and no
					// further read is started.
					if (count == 0)
					{
						// remote end closed the stream
						_isOpen = false;
						Close();
						return;
					}
					// Errors from preprocessing or from subscribers are only logged, and the
					// finally block still queues the next read, so one failing handler does not
					// stop reception.
					try
					{
						var buffer = (byte[])iResult.AsyncState;
						byte[] data = PreprocessReadBuffer(buffer, count);
						if (_dataReadEventHandler != null)
						{
							_dataReadEventHandler(this, new DataEventArgs(data));
						}
						if (Logger.IsTraceEnabled) Logger.Trace("Receive: {0}", FormatByteArray(data));
						OnDataRead(data);
					}
					catch (Exception ex)
					{
						Logger.Debug(ex.Message);
					}
					finally
					{
						BeginAsyncRead();
					}
				}
			}
			catch (System.IO.IOException ex)
			{
				// stream is closed
				_isOpen = false;
				Logger.Debug(ex.Message);
				Close();
			}
		}

		/// <summary>
		/// Allows derived sync w change the bytes that we have read. It will return the result
		/// to the DataRead event handler.
		/// </summary>
		/// <param name="buffer">the contents</param>
		/// <param name="bytesRead">the number of bytes read from the device</param>
		/// <returns></returns>
		protected virtual byte[] PreprocessReadBuffer(byte[] buffer, int bytesRead)
		{
			// Example: a 256-byte buffer with bytesRead 5 gives a new 5-byte array holding
			// buffer[0] to buffer[4].
			var result = new byte[bytesRead];
			Array.Copy(buffer, 0, result, 0, bytesRead);
			return result;
		}

		protected virtual void OnDataRead(byte[] buffer)
		{
		}

		#endregion // end Input Connection

		#region IDevice

		public void Dispose()
		{
			// _disposing is set before the stream is closed, so a read completion or Write on
			// another thread sees it and stops using the stream.
			if (_disposing || IsDisposed) return;
			_disposing = true;

			Logger.Debug("BluetoothStream.Dispose");

			try
			{
				if (_baseStream != null)
				{
					_baseStream.Close();
					_baseStream = null;
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(ex.Message);
			}
			_isOpen = false;

			_btAuth.Dispose();
			IsDisposed = true;
		}

		#endregion

		#region IDeviceInputStream

		public event EventHandler<DataEventArgs> DataRead
		{
			add { EventHandler<DataEventArgs> prev; EventHandler<DataEventArgs> handler = this._dataReadEventHandler; do { prev = handler; var comb = (EventHandler<DataEventArgs>)Delegate.Combine(prev, value);  handler = Interlocked.CompareExchange(ref this._dataReadEventHandler, comb, prev); } while (handler != prev); }
			remove { EventHandler<DataEventArgs> prev; EventHandler<DataEventArgs> handler = this._dataReadEventHandler; do { prev = handler; var remv = (EventHandler<DataEventArgs>)Delegate.Remove(prev, value); handler = Interlocked.CompareExchange(ref this._dataReadEventHandler, remv, prev); } while (handler != prev); }
		}
		private EventHandler<DataEventArgs> _dataReadEventHandler;

		#endregion // end IDeviceInputStream

		#region IDeviceOutputStream

		public void Write(byte[] bytes, int startIndex, int length)
		{
			if (Logger.IsTraceEnabled) Logger.Trace("Send:    {0}", FormatByteArray(bytes));
			// DataWritten subscribers get a copy of the whole array, ignoring startIndex and
			// length, before PreprocessWriteBuffer runs.
			if (_dataWrittenEventHandler != null)
			{
				var buffer = new byte[bytes.Length];
				Array.Copy(bytes, 0, buffer, 0, bytes.Length);
				_dataWrittenEventHandler(this, new DataEventArgs(buffer));
			}
			// Example: bytes of length 10 with startIndex 2 and length 4 give a 4-byte slice of
			// bytes[2] to bytes[5], which is what reaches the stream after preprocessing.
			var slice = new byte[length];
			Array.Copy(bytes, startIndex, slice, 0, length);
			byte[] data = PreprocessWriteBuffer(slice);
			try
			{
				if (_baseStream != null && !_disposing)
				{
					_baseStream.Write(data, 0, data.Length);
				}
			}
			catch (Exception ex)
			{
				// Any write failure marks the stream as not open and closes it, which raises
				// Closed.
				Logger.Debug(ex.Message);
				_isOpen = false;
				Close();
			}
		}

		/// <summary>
		/// Example: { 0x0A, 0xFF } gives "0A FF", with the trailing space trimmed.
		/// </summary>
		static string FormatByteArray(byte[] bytes)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < bytes.Length; ++i)
			{
				sb.AppendFormat("{0:X2} ", bytes[i]);
			}
			return sb.ToString().TrimEnd();
		}

		/// <summary>
		/// Allows derived classes to change the bytes that we are about to write to the port.
		/// It will also send these bytes to the DataWritten event handler.
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		protected virtual byte[] PreprocessWriteBuffer(byte[] buffer)
		{
			return buffer;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public event EventHandler<DataEventArgs> DataWritten
		{
			add { EventHandler<DataEventArgs> prev; EventHandler<DataEventArgs> handler = this._dataWrittenEventHandler; do { prev = handler; var comb = (EventHandler<DataEventArgs>)Delegate.Combine(prev, value);  handler = Interlocked.CompareExchange(ref this._dataWrittenEventHandler, comb, prev); } while (handler != prev); }
			remove { EventHandler<DataEventArgs> prev; EventHandler<DataEventArgs> handler = this._dataWrittenEventHandler; do { prev = handler; var remv = (EventHandler<DataEventArgs>)Delegate.Remove(prev, value); handler = Interlocked.CompareExchange(ref this._dataWrittenEventHandler, remv, prev); } while (handler != prev); }
		}
		private EventHandler<DataEventArgs> _dataWrittenEventHandler;

		#endregion // end IDeviceOutputStream

		#endregion // end IO

		#region DLL STUFF

		IntPtr _nativeHandle = IntPtr.Zero;

		#endregion

		#region Private Fields

		/// <summary>
		/// The constructor replaces this with readBufferLength, which sets the size of every read
		/// buffer.
		/// </summary>
		int _inputBufferLength = 256;

		NetworkStream				_baseStream;
		BluetoothDeviceInfo			_connectedBDIInfo;
		ISet<int>					_classOfDeviceFilter;
		bool						_isOpen;
		bool						_disposing;
		BluetoothWin32Authentication _btAuth;
		ManualResetEvent			btConnectionComplete = new ManualResetEvent(false);

		#endregion

		/// <summary>
		/// Created with the instance, so it exists before the constructor's connect attempt.
		/// ConnectDevice may dispose it and swap in a new one.
		/// </summary>
		private BluetoothClient		_blueToothClient = new BluetoothClient();
	}
}
