using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using Microsoft.Win32.SafeHandles;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Represents a HID IO stream.
    /// </summary>
    public class HIDIOStream : IDeviceIOStream, IDiscoverable
    {
        // ReSharper disable InconsistentNaming
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(HIDIOStream));
        // ReSharper restore InconsistentNaming

        #region Fields

        private string _hidPath;
        /// <summary>
        /// Zero means no handle. A failed open and Dispose both reset it to zero.
        /// </summary>
        private IntPtr _nativeHandle = IntPtr.Zero;
        /// <summary>
        /// HID report lengths include the leading report ID byte. Reads strip that byte and writes
        /// reserve it.
        /// </summary>
        private Int16 _inputBufferLength;
        private Int16 _outputBufferLength;

        private FileStream _fileStream;

        private bool _isOpen;
        private bool _disposing;
        #endregion

        /// <summary>
        /// Initializes a new HIDIOStream instance.
        /// </summary>
        public HIDIOStream(String hidPath)
        {
            _hidPath = hidPath;
            // Share mode 0 opens the device exclusively. The overlapped flag matches the
            // FileStream created with isAsync true.
            _nativeHandle = Win32Usb.CreateFile(hidPath,
                                                Win32Usb.GENERIC_READ | Win32Usb.GENERIC_WRITE,
                                                0,
                                                IntPtr.Zero,
                                                Win32Usb.OPEN_EXISTING,
                                                Win32Usb.FILE_FLAG_OVERLAPPED,
                                                IntPtr.Zero);
            if (_nativeHandle != new IntPtr(Win32Usb.INVALID_HANDLE_VALUE))
            {
                IntPtr ptrToPreparsedData;
                if (Win32Usb.HidD_GetPreparsedData(_nativeHandle, out ptrToPreparsedData))
                {
                    try
                    {
                        Win32Usb.HidCaps hidCaps;
                        // ReSharper disable once UnusedVariable
                        var result = Win32Usb.HidP_GetCaps(ptrToPreparsedData, out hidCaps);
                        _inputBufferLength = hidCaps.InputReportByteLength;
                        _outputBufferLength = hidCaps.OutputReportByteLength;
                        // The SafeFileHandle does not own the handle, so closing the stream leaves
                        // it open. Dispose closes it separately.
                        _fileStream = new FileStream(new SafeFileHandle(_nativeHandle, false),
                                                     FileAccess.ReadWrite,
                                                     _outputBufferLength,
                                                     true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex.Message);
                        Logger.Debug("throwing HID Excpetion...");

                        var hidEx = HIDDeviceException.GenerateWithWinError("Failed to get the detailed rawData from the hid. " +
                                                                      ex.ToString());
                        Win32Usb.CloseHandle(_nativeHandle);
                        _nativeHandle = IntPtr.Zero;
                        throw hidEx;
                    }
                    finally
                    {
                        // Preparsed data is freed on both success and failure; only the report
                        // lengths are kept.
                        Win32Usb.HidD_FreePreparsedData(ref ptrToPreparsedData);
                    }
                }
                else
                {
                    Logger.Debug("throwing HID Excpetion...");
                    var hidEx = HIDDeviceException.GenerateWithWinError("GetPreparsedData failed");
                    Win32Usb.CloseHandle(_nativeHandle);
                    _nativeHandle = IntPtr.Zero;
                    throw hidEx;
                }
            }
            else
            {
                // Replaces INVALID_HANDLE_VALUE with the zero sentinel used elsewhere in this
                // class.
                _nativeHandle = IntPtr.Zero;

                Logger.Debug("throwing HID Excpetion...");

                throw HIDDeviceException.GenerateWithWinError("Failed to create device file");
            }
        }

		/// <summary>
		/// Starts the HIDIO Stream
		/// </summary>
		public void Start()
		{
			Open();
		}

		#region IDeviceIOStream Members

		/// <summary>
		/// Flushes the input and output buffers.
		/// </summary>
		//Underlying file handle doesn't support flushing.
		public void FlushBuffers()
        { }

        /// <summary>
        /// Opens the stream to send and receive data.
        /// </summary>
        public void Open()
        {
            // Repeated calls do not start a second read loop.
            if (_isOpen)
                return;

            BeginAsyncRead();

            _isOpen = true;
        }

        /// <summary>
        /// Does nothing; implicitly required by an abstraction
        /// </summary>
        public void Close()
        { }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Gets a value indicating whether the stream is open and available for sending or receiving messages.
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed { get; private set; }

		/// <summary>
		/// Gets the native operating system handle for this instance.
		/// </summary>
		public IntPtr Handle 
		{ 
			get 
			{
				return this._nativeHandle; 
			}
		}

        /// <summary>
        /// Gets the hid path of this connection.
        /// </summary>
        public string Path
        {
            get { return _hidPath; }
        }

        /// <summary>
        /// Gets the connection path ID.
        /// </summary>
        public Object ConnectionPathID
        {
            get { return _hidPath; }
        }

        /// <summary>
        /// Occurs when this instance is disposed; internal use only.
        /// </summary>
        internal event EventHandler Disposed;

        /// <summary>
        /// Reads data asynchronously and raises DataRead event when successful
        /// </summary>
        private void BeginAsyncRead()
        {
            // A fresh buffer is used for each read and passed as AsyncState, so the callback
            // receives the filled array.
            var inputBuffer = new Byte[_inputBufferLength];
            // When the stream is null no read is queued, which ends the read loop.
            _fileStream?.BeginRead(inputBuffer, 0, _inputBufferLength, ReadCompleted, inputBuffer);
        }

        /// <summary>
        /// Called when data is read back as a continuation of BeginAsyncRead
        /// </summary>
        /// <param name="iResult">The result of the operation retrieved by calling AsyncState.</param>        
        protected void ReadCompleted(IAsyncResult iResult)
        {
            try
            {
                // Once Dispose has begun, a completing read is dropped and no new read is queued.
                if (_fileStream != null && !_disposing)
                {
                    // ReSharper disable once UnusedVariable
                    var len = _fileStream.EndRead(iResult);
                    try
                    {
                        // Byte 0 is the report ID and is dropped. The whole buffer is used, not
                        // the returned count: an input length of 65 gives 64 data bytes.
                        var buffer = (byte[])iResult.AsyncState;
                        var hidData = new byte[buffer.Length - 1];
                        System.Array.Copy(buffer, 1, hidData, 0, hidData.Length);

                        if (DataRead != null)
                            DataRead(this, new DataEventArgs(hidData));

                        if (Logger.IsTraceEnabled)
                            Logger.Trace("Receive: {0}", FormatByteArray(hidData));
                    }
                    catch (Exception ex)
                    {
                        // Handler and logging failures are swallowed so the finally still queues
                        // the next read.
                        Logger.Debug(ex.Message);
                    }
                    finally
                    {
                        BeginAsyncRead();
                    }
                }
            }
            catch (IOException ex)
            {
                // An IOException from EndRead or from queuing the next read marks the stream
                // closed and disposes it.
                _isOpen = false;
                Logger.Debug(ex.Message);
                Dispose();
            }
        }

        #endregion //IDeviceIOStream members

        #region IDeviceOutputStream Members
        
        /// <summary>
        /// Disposes the <see cref="HIDIOStream"/> instance and raises the Disposed event.
        /// </summary>
        public void Dispose()
        {
            // Nested calls, such as from a failing read or write during disposal, return at once.
            if (_disposing || IsDisposed) return;

            _disposing = true;

            Logger.Debug("disposing");

	        try
	        {
		        if (_fileStream != null)
		        {
			        // The stream is closed before the native handle because it does not own that
			        // handle.
			        _fileStream.Close();
			        _fileStream = null;
		        }

		        if (_nativeHandle != IntPtr.Zero)
		        {
			        Logger.Debug("Closing {0}", ((int)_nativeHandle));
			        Win32Usb.CloseHandle(_nativeHandle);
			        _nativeHandle = IntPtr.Zero;
		        }
	        }
	        catch (Exception ex)
	        {
				Logger.Warn(ex.Message);
			}
	        
			// Disposed is raised even if closing failed.
			IsDisposed = true;

			if (Disposed != null)
				Disposed(this, EventArgs.Empty);
		}

        /// <summary>
        /// Occurs when data has been successfully read from the device
        /// </summary>
        public event EventHandler<DataEventArgs> DataRead;

        /// <summary>
        /// Writes specified data to the device
        /// </summary>
        public void Write(byte[] bytes, int startIndex, int length)
        {
            if (Logger.IsTraceEnabled)
                Logger.Trace("Send:    {0}", FormatByteArray(bytes));

            //raise the DataWritten event with the Minnow 8-byte format
            //for anyone still list in this event (should be nobody outside debugging reasons)
            if (DataWritten != null)
            {
                // Listeners always get exactly 8 bytes: shorter data is zero-padded and longer
                // data is cut.
                var eightBytes = new byte[8];
                Array.Copy(bytes, startIndex, eightBytes, 0, Math.Min(length, 8));
                DataWritten(this, new DataEventArgs(eightBytes));
            }

	        // HidD_SetOutputReport can be used here but it may take more time than WriteFile.
	        var hidDataTx = new byte[_outputBufferLength];
            // Byte 0 stays zero as the report ID, and the rest is zero-padded to the full report.
            // Data longer than the output length minus one throws here, outside the try.
            Array.Copy(bytes, startIndex, hidDataTx, 1, length);

            try
            {
                if (_fileStream != null && !_disposing)
                {
                    _fileStream.Write(hidDataTx, 0, hidDataTx.Length);
                }
            }
            catch (Exception ex)
            {
                //Really we should only be here at application shutdown or when a user physically
                //removes a USB cable (but we aren't notified of that...doh!)
                Logger.Debug(ex.Message);
                // A failed write is treated as a lost device: the stream is marked closed and
                // disposed.
                _isOpen = false;
                Dispose();
            }
        }

        /// <summary>
        /// Converts the specified byte array to a formatted string
        /// </summary>
        private static string FormatByteArray(byte[] bytes)
        {
            var sb = new System.Text.StringBuilder();
            for (var i = 0; i < bytes.Length; ++i)
            {
                sb.AppendFormat("{0:X2} ", bytes[i]);
            }
            // {0x01, 0xAB} gives "01 AB".
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Occurs when data is written to the device, carrying the first eight bytes.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CS0067")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event EventHandler<DataEventArgs> DataWritten;

        #endregion //IDeviceOutputStream members

        internal int InputBufferLength
        {
            get { return _inputBufferLength; }
        }

        internal Stream BaseStream
        {
            get
            {
                return _fileStream;
            }
        }

    }
}
