/*
 * Turns a binary message stream for one device connection into a device interface. A message
 * processor built on the stream turns incoming data into interface messages, which are raised
 * again as InterfaceMessageReceived, either on a thread-pool thread or synchronously depending on
 * DispatchMessageReceived. Outgoing messages go the other way: enum message types are first
 * translated to names through a legacy map and then handed to the processor. Connection state,
 * device info and heartbeat events are forwarded straight to the stream. The subclasses only
 * choose constructors, switch off video frame processing, or add fixed capability flags and a
 * caller-supplied device type.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Communication;
using System.IO.Ports;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Communication.ObjectProxies;
using System.Threading;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.DotNetCommons.Collections;
using InterfaceMessage = EVTARA.FIT.Devices.InterfaceMessage;
using OrcaDeviceType = EVTARA.FIT.SmartClassFiber.SCFDeviceType;

namespace EVTARA.FIT.SmartClassFiber
{
	public class SCFDeviceInterfaceBase : IDeviceInterface,
        IInterfaceMessageReceived,
        ISCFDeviceInfo,
        ISendMessage<InterfaceMessage>,
        IReceiveMessage<InterfaceMessage>
	{
		/// <summary>
		/// Assigned only by the byte-stream constructor, after the chained constructor has finished
		/// all other setup; it stays null when the object is built from a binary stream.
		/// </summary>
		private IMessageStream<byte[]> _byteStream = null;
        private ISCFBinaryMsgStream _binaryMsgStream = null;
		/// <summary>
		/// Created over the same stream in the constructor; inbound messages arrive through its
		/// MessageReceived, and all outbound sends go through it.
		/// </summary>
		private SCFMessageProcessor _msgProcessor2 = null;

        private HardwareID _hardwareID = default(HardwareID);

        /// <summary>
        /// Receives this object in both roles, so its sends and receives pass through the explicit
        /// ISendMessage and IReceiveMessage members, which go to the processor.
        /// </summary>
        private InterfaceMessageSynchronizer _synchronizer = null;

        /// <summary>
        /// Defaults to true in the constructor, so handlers run on thread-pool threads unless a
        /// caller turns this off.
        /// </summary>
        public bool DispatchMessageReceived { get; set; }

        public event EventHandler<ExceptionEventArgs> InputProcException
        {
            add { _binaryMsgStream.InputProcException += value; }
            remove { _binaryMsgStream.InputProcException -= value; }
        }

        public event EventHandler<ExceptionEventArgs> OutputProcException
        {
            add { _binaryMsgStream.OutputProcException += value; }
            remove { _binaryMsgStream.OutputProcException -= value; }
        }


        public SCFDeviceInterfaceBase(ISCFBinaryMsgStream msgStream)
        {
        	_binaryMsgStream = msgStream;
			_msgProcessor2 = new SCFMessageProcessor(_binaryMsgStream);
			_msgProcessor2.MessageReceived += msgProcessor2_InterfaceMessageReady;
            // The hardware ID is looked up once, from the connection string, and is not refreshed
            // afterwards.
            _hardwareID = COMPortStreamDiscovery.GetHardwareID(_binaryMsgStream.ConnectionString);
            _synchronizer = new InterfaceMessageSynchronizer(this, this);
            DispatchMessageReceived = true;
        }

        /// <summary>
        /// The chained constructor wraps the raw byte stream via SCFBinaryMsgStream.Get and does
        /// all the wiring, so only the byte-stream reference is stored here.
        /// </summary>
        public SCFDeviceInterfaceBase(IMessageStream<byte[]> byteStream)
            : this(SCFBinaryMsgStream.Get(byteStream))
        {
        	_byteStream = byteStream;
        }

        private void OnInterfaceMessageReceived(InterfaceMessageEventArgs args)
        {
			if (InterfaceMessageReceived != null)
			{
				InterfaceMessageReceived(this, args);
			}
        }

		/// <summary>
		/// Takes an object so it fits ThreadPool.QueueUserWorkItem. A handler exception is caught
		/// here because an unhandled exception on a pool thread would end the process; it is passed
		/// to the thread marshaller instead and rethrown there wrapped in a ThreadException.
		/// </summary>
		private void TryDispatchInterfaceMessage(object args)
		{
			try
			{
				OnInterfaceMessageReceived((InterfaceMessageEventArgs)args);
			}
			catch (Exception e)
			{
				ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(new Action<Exception>(RethrowException), e);
			}
		}

		private void RethrowException(Exception e)
		{
			throw new ThreadException(e);	
		}

        /// <summary>
        /// A VideoFrame message is rebuilt from its header and payload only, so its error flag is
        /// not carried over. Every other message keeps header, payload and HasError.
        /// </summary>
        void msgProcessor2_InterfaceMessageReady(object sender, InterfaceMessage msg)
        {
        	EVTARA.FIT.Devices.InterfaceMessage intMsg = null;
            if (msg.Header == "VideoFrame")
            {
                intMsg = new EVTARA.FIT.Devices.InterfaceMessage("VideoFrame", msg.Payload);
            }
			else
			{
				intMsg = new EVTARA.FIT.Devices.InterfaceMessage(msg.Header, msg.Payload, msg.HasError);
			}

			// Queued dispatch lets the processor carry on at once, but queued items can run
			// concurrently, so handlers may see messages out of order. With synchronous dispatch,
			// handlers run on the processor's thread and their exceptions propagate back into it.
			if (DispatchMessageReceived)
			{
				ThreadPool.QueueUserWorkItem(TryDispatchInterfaceMessage, new InterfaceMessageEventArgs(intMsg));
			}
			else
			{
				OnInterfaceMessageReceived(new InterfaceMessageEventArgs(intMsg));
			}
        }

        public string ComPortName
        {
            get { return _binaryMsgStream.ConnectionString; }
        }

        public HardwareID HardwareID
        {
            get { return _hardwareID; }
        }

        public void Reconnect(IDeviceIOStream ioStream)
        {
        }

        internal void SetModelInfo(string modelInfo)
        {
            ModelInfo = modelInfo;
        }

        internal void ShowDiagWindow(bool show)
        {
            _binaryMsgStream.ShowDiagWindow(show);
        }

        internal SmartFiberDiag DiagWindow
        {
        	get { return null; }
        }

        internal bool ProcessVideoFrames
        {
        	get { return _msgProcessor2.ProcessVideoFrames; }
        	set { _msgProcessor2.ProcessVideoFrames = value; }
        }

        public void Connect()
        {
			_binaryMsgStream.Open();
        }

        /// <summary>
        /// The stream is detached recursively but the reference is kept, so IsConnected and the
        /// info properties can still be read afterwards.
        /// </summary>
        public void Disconnect()
        {
            _binaryMsgStream.Detach(true);
			if (Disconnected != null)
			{
				Disconnected(this, EventArgs.Empty);
			}
        }

        public bool IsConnected
        {
            get { return _binaryMsgStream.IsOpen; }
        }

		public bool IsDisposed
		{
			get { return _binaryMsgStream.IsDisposed; }
		}

		#region IDiscoverable Members
		public object ConnectionPathID
		{
			get { return _binaryMsgStream.ConnectionString; }
		}

		#endregion

		public string ModelInfo { get; internal set; }

		internal ISCFBinaryMsgStream BinaryMsgStream
		{
			get { return _binaryMsgStream; }
		}

		/// <summary>The device family of the stream (see SCFBinaryMsgStream.DeviceFamily).</summary>
		public DeviceFamily DeviceFamily
		{
			get { return _binaryMsgStream.DeviceFamily; }
		}

        public object Discoverer { get; protected set; }

		#region IDeviceInterface Members
		public event EventHandler Disconnected;

		/// <summary>
		/// Returns false only when the stream is not open. When MessageType is neither a string nor
		/// a MessageType, msgType stays null and nothing is sent, yet true is still returned.
		/// </summary>
		public bool SendInterfaceMessage(EVTARA.FIT.Devices.InterfaceMessage msg)
		{
			if(!IsConnected)
			{
				return false;
			}
			string msgType = null;
			if(msg.MessageType is string)
			{
				msgType = (string)msg.MessageType;
			}
			else if(msg.MessageType is MessageType)
			{
				// An enum message type is sent under the name it maps to in
				// SCFMessageTypes.LegacyNamesMap.
				msgType = DotNetCommons.Collections.CollectionExtensions.Get(SCFMessageTypes.LegacyNamesMap, (MessageType)msg.MessageType);
			}

			if (msgType != null)
			{
				InterfaceMessage intMsg = new InterfaceMessage(msgType, msg.Data);
				_msgProcessor2.Send(intMsg);
			}
			return true;
		}

		public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;
		#endregion

		/// <summary>
		/// Disposes the stream and raises Disconnected, but leaves the processor subscription in
		/// place; Detach is what unhooks it.
		/// </summary>
		public void Dispose()
        {
        	if (_binaryMsgStream != null)
			{
				_binaryMsgStream.Dispose();
			}
			if (Disconnected != null)
			{
				Disconnected(this, EventArgs.Empty);
			}
        }

        /// <summary>
        /// The handler is removed before the processor is detached, so no message reaches this
        /// object while it is being torn down. The stream itself is detached only when recursive is
        /// true, but the reference is dropped in every case. After this, any member that reads
        /// _binaryMsgStream must not be called.
        /// </summary>
        public void Detach(bool recursive = true)
        {
			if (_msgProcessor2 != null)
			{
				_msgProcessor2.MessageReceived -= msgProcessor2_InterfaceMessageReady;
				_msgProcessor2.Detach(recursive);
			}

			if (_binaryMsgStream != null)
			{
				if (recursive)
				{
					_binaryMsgStream.Detach(true);
				}
			}
			_binaryMsgStream = null;
        }

		#region ISendMessage<InterfaceMessage> Members
		/// <summary>
		/// Goes straight to the processor, skipping the connection check and message-type
		/// translation done by SendInterfaceMessage.
		/// </summary>
		void ISendMessage<InterfaceMessage>.Send(InterfaceMessage msg)
		{
			_msgProcessor2.Send(msg);
		}
		#endregion

		#region IReceiveMessage<InterfaceMessage> Members
		/// <summary>
		/// Subscribers are attached directly to the processor, so they get the raw messages on its
		/// thread, without the VideoFrame rebuild or thread-pool dispatch.
		/// </summary>
		event EventHandler45<InterfaceMessage> IReceiveMessage<InterfaceMessage>.MessageReceived
		{
			add { _msgProcessor2.MessageReceived += value; }
			remove { _msgProcessor2.MessageReceived -= value; }
		}
		#endregion

		public InterfaceMessageSynchronizer Synchronizer
		{
			get { return _synchronizer; }
		}
		#region IHasConnectionStream Members
		public ConnectionType ConnectionType
		{	
			get
			{
				return _binaryMsgStream.ConnectionType;
			}
		}
        #endregion

        #region IHeartbeatDevInterface Members

        public event System.ComponentModel.CancelEventHandler LostHeartbeat
        {
            add { _binaryMsgStream.LostHeartbeat += value; }
            remove { _binaryMsgStream.LostHeartbeat -= value; }
        }

        public event EventHandler RegainedHeartbeat
        {
            add { _binaryMsgStream.RegainedHeartbeat += value; }
            remove { _binaryMsgStream.RegainedHeartbeat -= value; }
        }

        public event EventHandler ConnectionTypeChanged
        {
            add { _binaryMsgStream.ConnectionTypeChanged += value; }
            remove { _binaryMsgStream.ConnectionTypeChanged -= value; }
        }

		#endregion

		public ISCFBinaryMsgStream MsgStream
		{
			get { return _binaryMsgStream; }
		}

        #region ISCFDeviceInfo and IDeviceInfo Members

        public SCFDeviceType DeviceType
        {
            get { return _binaryMsgStream.DeviceType; }
        }

        public string Model
        {
			get { return _binaryMsgStream.Model; }
        }

        public Version FirmwareVersion
        {
			get { return _binaryMsgStream.FirmwareVersion; }
        }
        
		/// <summary>
		/// When set, this replaces the serial number reported by the stream; setting it back to
		/// null restores the stream's value.
		/// </summary>
		private string _serialNumberOverride = null;
		public string SerialNumber
		{
			get
			{
				if (_serialNumberOverride != null)
				{
					return _serialNumberOverride;
				}
				return _binaryMsgStream.SerialNumber;
			}
			set
			{
				_serialNumberOverride = value;
			}
		}

        public DateTime? CalibrationDate
        {
			get { return _binaryMsgStream.CalibrationDate; }
        }

        #endregion
    }

    public class OrcaDevInterface : SCFDeviceInterfaceBase
    {
        public OrcaDevInterface(ISCFBinaryMsgStream msgStream)
            : base(msgStream)
        {
        }

        public OrcaDevInterface(IMessageStream<byte[]> byteStream)
            : base(byteStream)
        {
        }
    }

    public class OrcaOPMDevInterface : OrcaDevInterface, IOPMDeviceInterface
    {
        public OrcaOPMDevInterface(ISCFBinaryMsgStream msgStream)
            : base(msgStream)
        {
			// Runs after the base constructor has built the processor, so video frame handling is
			// off before any caller can connect.
			ProcessVideoFrames = false;
        }

        public OrcaOPMDevInterface(IMessageStream<byte[]> byteStream)
            : base(byteStream)
        {
			ProcessVideoFrames = false;
        }

        /// <summary>
        /// Fixed answers that identify this interface as the ORCA kind and not OLP87, with no
        /// unlock step.
        /// </summary>
        public bool PerformUnlock
        {
            get { return false; }
        }

		public bool IsORCA
		{
			get { return true; }
		}

		public bool IsOLP87
		{
			get { return false; }
		}

        #region IOPMDeviceInterface Members
        public event EventHandler Reconnected;
        #endregion
    }

    public class DolphinDevInterface : SCFDeviceInterfaceBase, IMicroscopeDevInterface
    {
        public DolphinDevInterface(ISCFBinaryMsgStream msgStream) 
            : base(msgStream)
        {
        }

        public DolphinDevInterface(IMessageStream<byte[]> byteStream)
            : base(byteStream)
        {
        }
    }

    public class OrcaPCMDevInterface : OrcaDevInterface, IMicroscopeDevInterface
    {
		public OrcaPCMDevInterface(ISCFBinaryMsgStream msgStream)
			: base(msgStream)
        {
		}

		public OrcaPCMDevInterface(IMessageStream<byte[]> byteStream)
			: base(byteStream)
		{
		}
    }

    public class OrcaBTMDevInterface : OrcaDevInterface, IMicroscopeDevInterface
    {
        /// <summary>
        /// Supplied by the caller and never read from the stream; it drives both SupportsAutoFocus
        /// and the hiding DeviceType property.
        /// </summary>
        private OrcaDeviceType _deviceType;

		public OrcaBTMDevInterface(ISCFBinaryMsgStream msgStream, OrcaDeviceType deviceType)
			: base(msgStream)
        {
            _deviceType = deviceType;
        }

		public OrcaBTMDevInterface(IMessageStream<byte[]> byteStream, OrcaDeviceType deviceType)
			: base(byteStream)
		{
			_deviceType = deviceType;
		}

        #region IOrcaBTMDevInterface Members

        public bool SupportsAutoFocus
        {
            get
            {
                // True for exactly five device types. For example, FVAi_2200 gives true, while any
                // type not listed gives false.
                return _deviceType == OrcaDeviceType.FVAi_2400   ||  
                       _deviceType == OrcaDeviceType.FVAi_2400_L || 
                       _deviceType == OrcaDeviceType.FVAi_2200   || 
                       _deviceType == OrcaDeviceType.FVAi_2080   ||
					   _deviceType == OrcaDeviceType.FiberChek;
            }
        }

        /// <summary>
        /// Hides the base DeviceType, which reads the stream, with the constructor argument. A
        /// reference typed as SCFDeviceInterfaceBase still gets the stream's value.
        /// </summary>
        public new OrcaDeviceType DeviceType
        {
            get { return _deviceType; }
        }

        #endregion
    }
}
