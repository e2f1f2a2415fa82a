using System;
using System.Threading;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using System.IO.Ports;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EVTARA.FIT.Communication;
 
namespace EVTARA.FIT.SmartClassFiber
{
	/// <summary>
	/// A traceable implementation of a SerialDevice that supports multiple connections
	/// to the same serial port using ConnectionPathID and HardwareID.
	/// </summary>
    [Obsolete("Use COMPortStream in EVTARA.FIT.Communication.")]
	public class SerialStream : IDeviceIOStream
	{
		#region constructors
		/// <summary>
		/// One stream per port name within this process; keys are case-sensitive, while the
		/// cross-process mutex name is upper-cased.
		/// </summary>
		private static Dictionary<string,SerialStream> _StreamMap = new Dictionary<string, SerialStream>();

		private static object _SLock = new object();

		static SerialStream()
		{
			FilterLogVideoFrames = true;
		}

		/// <summary>
		/// Factory method
		/// </summary>
		/// <param name="portName"></param>
		/// <returns></returns>
		public static SerialStream Get(string portName)
		{
			// Passes default(HardwareID), so a stream made through this overload reports no
			// hardware identity.
			return Get(portName, default(HardwareID));
		}

		/// <summary>
		/// Owned named mutex that marks this port as taken by this process; released only in
		/// Dispose.
		/// </summary>
		Mutex _comPortGlobalMutex;

		/// <summary>
		/// Factory method
		/// </summary>
		/// <param name="portName"></param>
		/// <param name="hardwareID"></param>
		/// <returns></returns>
		public static SerialStream Get(string portName, HardwareID hardwareID)
		{
			SerialStream sd = null;
			lock(_SLock)
			{
				if (_StreamMap.ContainsKey(portName))
					sd = (_StreamMap[portName]);
				else
				{
                    // If the mutex cannot be created, the catch below swallows the error and the
                    // stream is still made with a null mutex.
                    Mutex gpMutex = null;
                    try
                    {
                        bool bNew = false;
                        // The named mutex is created already owned, so a second process asking for
                        // the same port finds bNew false and gets null instead of a stream.
                        gpMutex = new System.Threading.Mutex(true, "GlobalMutex_" + portName.ToUpperInvariant(), out bNew);
                        // Returning here leaves the map untouched, so a later call in this process
                        // will try the mutex again.
                        if(!bNew)
                            return null;
                    }
                    catch
                    {
                    }
					// The constructor does not open the port; callers must call OpenPort or Open
					// before reading or writing.
					sd = new SerialStream(portName, hardwareID);
                    sd._comPortGlobalMutex = gpMutex;
					_StreamMap[portName] = sd;
				}
			}
			return sd;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="portName"></param>
		/// <param name="hardwareID"></param>
		private SerialStream(string portName, HardwareID hardwareID)
        {
			_portName =  portName;
			_hardwareID = hardwareID;
			_comPort = new SerialPort();
			_lock = new Object();
		}
		#endregion

		#region DataRead event
		/// <summary>
		/// StreamIDevice DataRead Event
		/// </summary>
		public event EventHandler<DataEventArgs> DataRead;
        #endregion

		#region Write method
		/// <summary>
		/// StreamIDevice Write Method
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="startIndex"></param>
		/// <param name="length"></param>
		public void Write(byte[] bytes, int startIndex, int length)
		{
			// Errors are logged and swallowed, so callers cannot tell from this overload whether
			// bytes reached the device.
			try
			{
                if (IsTraceLoggingEnabled && IsTraceLoggingEnabled_Global)
                {
                    // The whole array is logged, not just the startIndex..length slice that is
                    // written.
                    Log(PortName, false, bytes);
                }
				// Writes to a closed port are silently dropped.
				if (_comPort.IsOpen)
				{
					_comPort.Write(bytes, startIndex, length);
				}
			}
			catch (Exception ex)
			{
                //Ignore error - device will have been removed in the app.
                Logger.Debug("Error Writing to COM Port (Device may have been removed). " + ex.Message)
                    ;
			}
		}

		/// <summary>
		/// Write to the serial port with a specified timeout
		/// </summary>
		/// <returns>true if write successful, false otherwise</returns>
		public bool Write(byte[] data, int startIndex, int length, int timeout)
		{
			bool result = true;
			// The port's own timeout is restored in finally, so the per-call timeout never leaks
			// into later writes.
			int originalTimeout = _comPort.WriteTimeout;
			try
			{			 
                if (IsTraceLoggingEnabled && IsTraceLoggingEnabled_Global)
                {
                    Log(PortName, false, data);
                }
                if (_comPort.IsOpen)
                {
                    _comPort.WriteTimeout = timeout;
                    _comPort.Write(data, startIndex, length);
                }
			}
			catch (TimeoutException)
			{
				result = false;
				Logger.Info("Timout expired writing to port {0}", PortName);
			}
			finally
			{
				_comPort.WriteTimeout = originalTimeout;
			}
			return result;
		}
		#endregion

		#region Open/Close methods

        /// <summary>
        /// Throws if the port is not open.
        /// </summary>
        public void FlushBuffers()
        {
            _comPort.DiscardInBuffer();
            _comPort.DiscardOutBuffer();
        }
 
        /// <summary>
		/// Opens the serial port and possibly starts data flowing
		/// </summary>
		public bool OpenPort()
		{
			try
			{
				lock (_lock)
				{
					if (string.IsNullOrEmpty(_portName))
						return false;

					// Reopening an already open port tears down the old SerialPort completely
					// before a fresh one is built.
					if (_comPort.IsOpen)
					{
						// Unhook before closing so no DataReceived event fires on a port being
						// disposed.
						_comPort.DataReceived -= comPort_DataReceived;
						_comPort.Close();
						// Polls until Close takes effect; this never times out if the port stays
						// open.
						while (_comPort.IsOpen)
						{
							Thread.Sleep(100);
						}

						_comPort.Dispose();
					}

					// Force garbage collection to attempt to catch
					// object that may still be pointing to the SerialPort instance
					// when the channel was reopened.
					// Without this, the new SerialPort isn't really created,
					// we are using the old one (GC has a delay in collecting objects)
					GC.Collect();

					// Create a new object to reopen the com port
					_comPort = new SerialPort();
                    // DTR is raised before Open so the line is asserted as soon as the port opens.
                    _comPort.DtrEnable = true;
					// Set the port, parity, and baud rate
					_comPort.PortName = _portName;
                    _comPort.Handshake = Handshake.None;
					_comPort.StopBits = StopBits.One;
					_comPort.DataBits = 8;
					_comPort.Parity = Parity.None;
					// 16384 bytes leaves room for bursts between DataReceived events.
					_comPort.ReadBufferSize = 16384;
					// The handler is attached before Open so no incoming data is missed.
					_comPort.DataReceived += comPort_DataReceived;
					_comPort.Encoding = System.Text.Encoding.UTF8;
					
					// Open and begin DataReceived notifications
					_comPort.Open();
                    // Drops bytes left over from before this open so the first DataRead holds only
                    // fresh data.
                    _comPort.DiscardInBuffer();
                    _comPort.DiscardOutBuffer();
	                // -1 means reads wait indefinitely.
	                _comPort.ReadTimeout = -1;  
					// Returns false rather than throwing on any failure, including an empty port
					// name.
					return true;
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(string.Format("Error opening SerialPort for port name {0}", _portName), ex);
				return false;
			}
		}

        /// <summary>
        /// Discards OpenPort's result; callers that need to know about failure should use OpenPort
        /// or check IsOpen.
        /// </summary>
        public void Open()
        {
            OpenPort();
        }

        public void ClosePort()
        {
	        try
	        {
		        lock (_lock)
		        {
                    if (_comPort.IsOpen)
                    {
                        // Workaround for .NET SerialPort TimeoutException problem that 
                        // occurs on _comPort.Close(), an internal EventLoopRunner thread
                        // never terminates. Only an issue with some USB-to-Serial converters 
                        // as well as any Bluetooth serial ports.
                        ManualResetEvent closeComplete = new ManualResetEvent(false);
                        // Close runs on a pool thread so a hung close cannot block the caller for
                        // more than the 2 seconds waited below.
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            try
                            {
                                SafeDisconnect(_comPort);
                                _comPort.Close();
                            }
                            catch { }
                            closeComplete.Set();
                        });
                        // After the 2 s timeout this method returns even if the close is still
                        // pending on the pool thread.
                        closeComplete.WaitOne(2000);    // Wait max 2 seconds for port to close
                    }

			        // The handler is removed even when the port was already closed.
			        _comPort.DataReceived -= comPort_DataReceived;
		        }
            }
	        catch
	        {
	        }

	    }

		/// <summary>
		/// Shuts down the serial port and sends a Closed event
		/// </summary>
		public void Close()
		{
            // Closed is raised even if closing failed, since ClosePort swallows all errors.
            ClosePort();
            if (Closed != null)
                Closed(this, EventArgs.Empty);
		}

        /// <summary>
        /// Occurs when tread is closed
        /// </summary>
	    public event EventHandler Closed;

        /// <summary>
        /// Used to determine if port is open or not
        /// </summary>
        public bool IsOpen
        {
            get { return _comPort.IsOpen; }
        }		
		#endregion

		#region private methods
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Both checks are needed: without a subscriber the bytes are left in the driver
                // buffer rather than read and lost.
                if (_comPort.IsOpen)
                    if (DataRead != null)
                    {
                        // Reads only what is buffered now; a message may arrive split across
                        // several DataRead events.
                        int bytesToRead = _comPort.BytesToRead;
                        byte[] receivedData = ByteArrayPool.Next(bytesToRead);
                        int bytesRead = _comPort.Read(receivedData, 0, bytesToRead);
                        if (bytesRead < bytesToRead)
                            Array.Resize(ref receivedData, bytesRead);

                        if (IsTraceLoggingEnabled && IsTraceLoggingEnabled_Global)
                        {
                            Log(PortName, true, receivedData);
                        }
                        // Checked again because the last subscriber may have detached while
                        // reading.
                        if (DataRead != null)
                            DataRead(this, new DataEventArgs(receivedData));
                    }
            }
            catch
            {
                //Ignore error - device will have been removed in the app.
            }
        }        
        #endregion
        
		#region properties
        /// <summary>
        /// Indicates whether the underlying disposable object has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Obtains the serial port name string.
        /// A string can be used because an instance of the port is not
        /// created if it doesn't exist.
        /// </summary>
        public object ConnectionPathID
        {
            get { return _portName; }
        }

		/// <summary>
		/// A serial port street is indentified by the serial port name.
		/// </summary>
		public string PortName
		{
			get { return _portName; }
		}

		/// <summary>
		/// HardwareID instance if any was used when creating the instance 
		/// of this instance.
		/// </summary>
		public HardwareID HardwareID
		{
			get { return _hardwareID; }
		}
		#endregion

        #region Dispose and Helper Methods
        /// <summary>
        /// Releases the global port mutex, disconnects and disposes the serial port
        /// and raises the Closed event.
        /// </summary>
        public void Dispose()
        {
	        try
	        {
                // The mutex is released first so another process can claim the port as soon as
                // possible.
                if (_comPortGlobalMutex != null)
                    _comPortGlobalMutex.Close();
	        }
	        catch
	        {
	        }

			try
			{
                if (_comPort != null)
                {
                    if (_comPort.IsOpen)
                        SafeDisconnect(_comPort);
                    _comPort.Dispose();
                }
			}
			catch (Exception ex)
			{
				Logger.Error(string.Format("Error Disposing of comport on Port {0}. {1}", PortName, ex.Message));
			}
	        // The stream leaves the map, so a later Get builds a new instance and takes the mutex
	        // again.
	        IsDisposed = true;
	        lock (_SLock)
	        {
		        _StreamMap.Remove(PortName);
	        }
			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Cross platform workaround for a SerialPort resource release issue that results in a TimeoutException
		/// thrown from an internal eventloop thread on .NET 2.0 SP2 and .NET 3.5 SP1 platforms.
		/// </summary>
		private static void SafeDisconnect(SerialPort port)
		{
            Logger.Debug("{0}: SafeDisconnect",port.PortName);
			// BaseStream is taken before any close because it is needed after the port is shut
			// down.
			Stream internalSerialStream = port.BaseStream;
			// Prevent the SerialPort finalizer from running
			// because it seems to hang and deadlock the kernel
			// after the 1st dispose call has given a TimeoutException
			// on some platforms.
			GC.SuppressFinalize(port);
			GC.SuppressFinalize(internalSerialStream);
			// Work around .NET SerialPort by telling the internal EventLoopRunner to end
			ShutdownEventLoopHandler(internalSerialStream);
			try
			{
				Logger.Trace("Disposing internal serial stream");
				internalSerialStream.Close();
			}
			catch (Exception ex)
			{
				Logger.Trace("Exception in serial stream shutdown of port {0}: {1}", port.PortName, (ex.Message ?? "").TrimEnd('\n', '\r'));
			}
			try
			{
				Logger.Trace("Disposing serial port");
				port.Close();
			}
			catch (Exception ex)
			{
				Logger.Debug("Exception in port {0} shutdown: {1}", port.PortName, (ex.Message ?? "").TrimEnd('\n', '\r'));
			}
		}

		/// <summary>
		/// Workaround for .NET SerialPort TimeoutException problem that occurs on _comPort.Close(),
		/// an internal EventLoopRunner thread never terminates. Only an issue with some USB-to-Serial converters 
		/// as well as any Bluetooth serial ports.
		/// </summary>
		/// <param name="internalSerialStream"></param>
		private static void ShutdownEventLoopHandler(Stream internalSerialStream)
		{
			try
			{
				Logger.Trace("Working around .NET SerialPort class Dispose bug");
				// Reaches private framework fields by name; if they are renamed, the null checks
				// below log a warning and skip the workaround.
				FieldInfo field = internalSerialStream.GetType().GetField("eventRunner", BindingFlags.NonPublic | BindingFlags.Instance);
				if (field == null)
				{
					Logger.Warn("Unable to find EventLoopRunner field. SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhandled exception policy is enabled from the application's config file.");
					return;
				}
				object eventRunner = field.GetValue(internalSerialStream);
				Type eventRunnerType = eventRunner.GetType();
				FieldInfo endEventLoopField = eventRunnerType.GetField("endEventLoop", BindingFlags.NonPublic | BindingFlags.Instance);
				FieldInfo eventLoopEndedSignalField = eventRunnerType.GetField("eventLoopEndedSignal", BindingFlags.NonPublic | BindingFlags.Instance);
				FieldInfo waitCommEventWaitHandleField = eventRunnerType.GetField("waitCommEventWaitHandle", BindingFlags.NonPublic | BindingFlags.Instance);

				if (endEventLoopField == null || eventLoopEndedSignalField == null || waitCommEventWaitHandleField == null)
				{
					Logger.Warn("Unable to find the EventLoopRunner internal wait handle or loop signal fields. SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhandled exception policy is enabled from the application's config file.");
					return;
				}

				Logger.Trace("Waiting for the SerialPort internal EventLoopRunner thread to finish...");

				WaitHandle eventLoopEndedSignal = (WaitHandle)eventLoopEndedSignalField.GetValue(eventRunner);
				ManualResetEvent waitCommEventWaitHandle = (ManualResetEvent)waitCommEventWaitHandleField.GetValue(eventRunner);

				// Setting endEventLoop asks the internal loop to exit on its next pass.
				endEventLoopField.SetValue(eventRunner, true);

				// Loops with 2 s waits until the loop signals its end; it has no overall limit.
				do
				{
					// It may block on WaitCommEvent(), so unblock it (SetCommMask does unblocks WaitCommEvent)
					waitCommEventWaitHandle.Set();
				}
				while (!eventLoopEndedSignal.WaitOne(2000));
				Logger.Trace("Wait completed. Now it is safe to continue disposal.");
			}
			catch (Exception ex)
			{
				Logger.Warn("SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhandled exception policy is enabled from the application's config file: {0}", ex);
			}
		}
		#endregion

		#region Trace Logging Members

        private static bool _IsTraceLoggingEnabled_Global = true;
        /// <summary>
        /// Set to true (the default) to enable serial port based trace logging.  If false no
        /// trace logging will occur.  If no IDevice objects are listening to trace messages,
        /// they will not be output, even if this flag is set to
        /// true.
        /// </summary>
        public static bool IsTraceLoggingEnabled_Global
        {
            get { return _IsTraceLoggingEnabled_Global; }
            set { _IsTraceLoggingEnabled_Global = value; }
        }

        /// <summary>
        /// Set to true to enable serial port based trace logging.
        /// <para>If the static flag <see cref="IsTraceLoggingEnabled_Global"/>
        /// or this flag (false by default) is set to false no
        /// trace logging will occur. If both values are true, and IDevices are listening to trace messages then trace
        /// messages will be generated.  The feature must be enabled for both IsTraceLoggingEnabled_Global and
        /// IsTraceLoggingEnabled to take affect.</para>
        /// </summary>
        public bool IsTraceLoggingEnabled { get; set; }

        /// <summary>
        /// Set to true (the default) to filter the serial port trace logging of video frames and any other 100-byte or largr binary.
        /// </summary>
        public static bool FilterLogVideoFrames { get; set; }

	    class LogItem
	    {
	        public byte[] Bytes;
	        public string PortName;
	        public bool IsRead;
	    }

	    private static void Log(string portName, bool isRead, byte[] bytes)
	    {
		    LogProc(new LogItem() { PortName = portName, IsRead = isRead, Bytes = bytes });
	    }

	    static void LogProc(LogItem item)
	    {
			if (!Logger.IsTraceEnabled)
				return;
	        // With filtering on, only payloads of 1 to 99 bytes are logged; empty arrays are
	        // skipped too.
	        if (!FilterLogVideoFrames || (0 < item.Bytes.Length && item.Bytes.Length < 100))
	        {
				string s = System.Text.Encoding.UTF8.GetString(item.Bytes).Trim('\r', '\n');
                // Keeps only text whose first character is between '\n' and '}'; any other leading
                // byte is treated as binary and dropped.
                if (s.Length == 0 || !FilterLogVideoFrames || ('\n' <= s[0] && s[0] <= '}'))//Filter out PCMAC info.
					TraceLogger.Trace(string.Format("{0}: {1}{2}", item.PortName, item.IsRead ? "Read:  " : "Write: ", s));
	        }
	    }
	    #endregion

		#region fields
		private static readonly ILogger Logger = LoggingService.GetLogger("SerialStream");
		private static readonly ILogger TraceLogger = LoggingService.GetLogger("SerialStream.Trace");
		private string _portName ;
		private SerialPort _comPort;
		private object _lock;
		HardwareID _hardwareID;
		#endregion
	}
}
