/*
 * Presents a device connection as a stream of InterfaceMessage objects, and also through the
 * legacy IDeviceInterface, ISendInterfaceMessage and IInterfaceMessageReceived contracts. The
 * constructor places an SCFBinaryMsgStream obtained for the raw byte stream under an
 * SCFMessageProcessor. Decoded messages come back through msgProcessor_InterfaceMessageReady and
 * go to new-style subscribers and, after ToLegacyMessage, to legacy ones. Sends take the reverse
 * path through the processor, with legacy messages converted by FromLegacyMessage. Dispose
 * detaches the chain, disposes the binary stream and clears its field, after which IsOpen is false
 * and Send does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.ObjectProxies;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek;
using ObjectProxies = EVTARA.FIT.Communication.ObjectProxies;
using InterfaceMessage = EVTARA.FIT.Devices.InterfaceMessage;
using LegacyInterfaceMessage = EVTARA.FIT.Devices.InterfaceMessage;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFDeviceInterfaceBase2 : IObjectInterface, IDeviceInterface, IDiscoverable, ISendInterfaceMessage,
        IInterfaceMessageReceived
    {
        IMessageStream<byte[]> _byteStream;
        SCFBinaryMsgStream _binaryMsgStream;
        SCFMessageProcessor _msgProcessor;
        IDictionary<String, Object> _auxInfo;
        InterfaceMessageSynchronizer _synchronizer;
        IDictionary<String, Object> _properties;
        EventHandler _disconnectedHandlers;
        EventHandler<InterfaceMessageEventArgs> _legacyIntMsgReceivedHandlers;

        /// <summary>
        /// SCFBinaryMsgStream.Get is handed the raw stream rather than a new binary stream being
        /// built here; the handler is attached before any Open call, so no decoded message arrives
        /// unseen.
        /// </summary>
        public SCFDeviceInterfaceBase2(IMessageStream<byte[]> byteStream)
        {
            _byteStream = byteStream;
            _binaryMsgStream = SCFBinaryMsgStream.Get(byteStream);

            _msgProcessor = new SCFMessageProcessor(_binaryMsgStream);
            _msgProcessor.MessageReceived += msgProcessor_InterfaceMessageReady;

            _auxInfo = new Dictionary<String, Object>();

            _synchronizer = new InterfaceMessageSynchronizer(this);

            // Defaults to handing each message to the thread pool.
            DispatchMessageReceived = true;
        }

        public bool DispatchMessageReceived { get; set; }

        /// <summary>
        /// When DispatchMessageReceived is set, subscribers run on a pool thread and the
        /// processor's thread returns at once; otherwise they run on the processor's thread, and
        /// their exceptions propagate back to it.
        /// </summary>
        private void msgProcessor_InterfaceMessageReady(object sender, InterfaceMessage e)
        {
            if (DispatchMessageReceived)
            {
                ThreadPool.QueueUserWorkItem(TryDispatchInterfaceMessage, e);
            }
            else
            {
                OnInterfaceMessageReceived(e);
            }
        }

        /// <summary>
        /// New-style subscribers are called first; a message with no legacy mapping is skipped for
        /// legacy subscribers only.
        /// </summary>
        private void OnInterfaceMessageReceived(InterfaceMessage msg)
        {
            // invoke subscribers to ObjectProxies.IMessageStream<InterfaceMessage>
            if (MessageReceived != null)
            {
                MessageReceived(this, msg);
            }

            if (_legacyIntMsgReceivedHandlers != null)
            {
                // convert and invoke subscribers to legacy IInterfaceMessageReceived
                var legacyMessage = ToLegacyMessage(msg);
                if (legacyMessage != null)
                {
                    _legacyIntMsgReceivedHandlers(this, new InterfaceMessageEventArgs(legacyMessage));
                }
            }
        }

        /// <summary>
        /// An unhandled exception on a pool thread would end the process, so handler exceptions are
        /// instead wrapped in a ThreadException and rethrown through the thread marshaller.
        /// </summary>
        private void TryDispatchInterfaceMessage(Object args)
        {
            InterfaceMessage msg = (args as InterfaceMessage);
            try
            {
                OnInterfaceMessageReceived(msg);
            }
            catch (Exception e)
            {
                ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(
                    new Action<Exception>(RethrowException), e);
            }
        }

        private void RethrowException(Exception e)
        {
            throw new ThreadException(e);
        }

        /// <summary>
        /// Subscription goes straight to the binary stream, so these events can only be used while
        /// that stream is still set, before Dispose.
        /// </summary>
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

        /// <summary>
        /// Same value as ConnectionString.
        /// </summary>
        public string ComPortName
        {
            get { return _binaryMsgStream.ConnectionString; }
        }

        public string SerialNumber { get; set; }

        internal void SetModelInfo(string modelInfo)
        {
            ModelInfo = modelInfo;
        }

        internal void ShowDiagWindow(bool show)
        {
        }

        internal bool ProcessVideoFrames
        {
            get { return _msgProcessor.ProcessVideoFrames; }
            set { _msgProcessor.ProcessVideoFrames = value;  }
        }

        public InterfaceMessageSynchronizer Synchronizer
        {
            get { return _synchronizer; }
        }
        public IDictionary<String, Object> Properties
        {
            // Created on first access.
            get { return (_properties ?? (_properties = new Dictionary<String, Object>())); }
        }

        public bool Open()
        {
            return _binaryMsgStream.Open();
        }

        #region IObjectInterface
        #region IMessageStream Interface

        public event EventHandler Disposed;

        public IDictionary<String, Object> AuxInfo
        {
            get { return _auxInfo; }
        }

        /// <summary>
        /// A message sent while the stream is closed or disposed is dropped without any signal.
        /// </summary>
        public void Send(InterfaceMessage msg)
        {
            if (IsOpen)
            {
                _msgProcessor.Send(msg);
            }
        }

        public event EventHandler45<InterfaceMessage> MessageReceived;

        public bool IsOpen
        {
            // Dispose nulls the stream, so this is false afterwards.
            get { return _binaryMsgStream != null && _binaryMsgStream.IsOpen; }
        }

        public bool IsDisposed
        {
            get { return _binaryMsgStream == null || _binaryMsgStream.IsDisposed; }
        }

        /// <summary>
        /// Detach runs first so the processor stops forwarding before the stream is disposed. A
        /// second call skips the stream but raises Disposed again.
        /// </summary>
        public void Dispose()
        {
            Detach();
            if (_binaryMsgStream != null)
            {
                _binaryMsgStream.Dispose();
                _binaryMsgStream = null;
            }
            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }

        #endregion

        public string ConnectionString
        {
            get { return _binaryMsgStream.ConnectionString; }
        }

        public ConnectionType ConnectionType
        {
            get { return _binaryMsgStream.ConnectionType; }
        }

        public String ModelInfo { get; internal set; }

        internal SCFBinaryMsgStream BinaryMsgStream
        {
            get { return _binaryMsgStream; }
        }

        /// <summary>The device family of the stream (see SCFBinaryMsgStream.DeviceFamily).</summary>
        public DeviceFamily DeviceFamily
        {
            get { return _binaryMsgStream.DeviceFamily; }
        }

        public object Discoverer { get; protected set; }

        /// <summary>
        /// Always unhooks this object from the processor; only a recursive call also detaches the
        /// binary stream beneath it.
        /// </summary>
        public void Detach(bool recursive = true)
        {
            _msgProcessor.MessageReceived -= msgProcessor_InterfaceMessageReady;
            _msgProcessor.Detach(recursive);
            if (recursive && _binaryMsgStream != null)
            {
                _binaryMsgStream.Detach(true);
            }
        }
        #endregion

        #region conversions and adapters to/from IDeviceInterface

        /// <summary>
        /// VideoFrame keeps its name; other headers go through ReverseLegacyNamesMap, and null
        /// means the message has no legacy form.
        /// </summary>
        private static LegacyInterfaceMessage ToLegacyMessage(InterfaceMessage msg)
        {
            if (msg.Header == "VideoFrame")
            {
                return new LegacyInterfaceMessage("VideoFrame", msg.Payload);
            }

            MessageType legacyMsgType = SCFMessageTypes.ReverseLegacyNamesMap.Get(msg.Header);
            if (legacyMsgType != null)
            {
                return new LegacyInterfaceMessage(legacyMsgType, msg.Payload);
            }

            return null;
        }

        /// <summary>
        /// Only message types of type MessageType with an entry in LegacyNamesMap can be converted;
        /// anything else yields null.
        /// </summary>
        private static InterfaceMessage FromLegacyMessage(LegacyInterfaceMessage msg)
        {
            if (msg.MessageType is MessageType)
            {
                string messageName = SCFMessageTypes.LegacyNamesMap.Get((MessageType)msg.MessageType);
                if (messageName != null)
                {
                    return new InterfaceMessage(messageName, msg.Data);
                }

            }

            return null;
        }

        #region IDeviceInterface

        void IDeviceInterface.Connect()
        {
            Open();
        }

        /// <summary>
        /// Disposed is raised inside Dispose, before the legacy Disconnected handlers run.
        /// </summary>
        void IDeviceInterface.Disconnect()
        {
            Dispose();
            if (_disconnectedHandlers != null) // legacy code
            {
                _disconnectedHandlers(this, EventArgs.Empty);
            }
        }

        bool IDeviceInterface.IsConnected
        {
            get { return IsOpen; }
        }

        bool IDeviceInterface.IsDisposed
        {
            get { return IsDisposed; }
        }

        event EventHandler IDeviceInterface.Disconnected
        {
            add { _disconnectedHandlers += value; }
            remove { _disconnectedHandlers -= value; }
        }

        object IDeviceInterface.ConnectionPathID
        {
            get { return ConnectionString; }
        }

        string IDeviceInterface.ModelInfo
        {
            get { return ModelInfo;  }
        }

        /// <summary>
        /// Returns null whatever the public Discoverer property holds.
        /// </summary>
        object IDeviceInterface.Discoverer
        {
            get { return null; }
        }

        #endregion

        #region ISendInterfaceMessage (legacy)
        /// <summary>
        /// False means either the stream is closed or the message has no mapping; true only means
        /// it was handed to Send.
        /// </summary>
        bool ISendInterfaceMessage.SendInterfaceMessage(LegacyInterfaceMessage legacyMsg)
        {
            if (!IsOpen)
            {
                return false;
            }
            var msg = FromLegacyMessage(legacyMsg);
            if (msg == null) 
            {
                return false;
            }

            Send(msg);
            return true;
        }
        #endregion

        #region IInterfaceMessageReceived (legacy)

        event EventHandler<InterfaceMessageEventArgs> IInterfaceMessageReceived.InterfaceMessageReceived
        {
            add { _legacyIntMsgReceivedHandlers += value; }
            remove { _legacyIntMsgReceivedHandlers -= value; }
        }
        #endregion

        #endregion

    }
}
