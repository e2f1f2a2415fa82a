using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace EVTARA.FIT.Engineering.Automation
{
    public class FCTRemoteAccess : MarshalByRefObject
    {
        /// <summary>
        /// Set once by ConfigureRemoteAutomation; GetLocalInstance wraps it.
        /// </summary>
        static FITCommTest _FirstInstance;
        /// <summary>
        /// Created on the first remote request and reused afterwards. It must be static because
        /// SingleCall builds a new FCTRemoteAccess for every call.
        /// </summary>
        static FITCommTestImpl _LocalInstance;
        static IChannel _Channel;

        /// <summary>
        /// Activator.GetObject only builds a proxy, so the GetLocalInstance call is the first round
        /// trip. Any failure there, such as no host on that port, is caught and returned as null.
        /// </summary>
        public static IFITCommTest Connect(int remotePort)
        {
            EnsureClientChannel();

            try
            {
                var remoteAccess = (FCTRemoteAccess)Activator.GetObject(typeof(FCTRemoteAccess), string.Format("ipc://localhost:{0}/FCTRemoteAccess", remotePort));
                return remoteAccess.GetLocalInstance();
            }
            catch (Exception)
            {
            }

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public IFITCommTest GetLocalInstance()
        {
            // Before the host is configured this returns null to the client.
            if (_LocalInstance == null && _FirstInstance != null)
                _LocalInstance = new FITCommTestImpl(_FirstInstance);
            return _LocalInstance;
        }

        internal static void ConfigureRemoteAutomation(FITCommTest fct, int remotePort)
        {
            // Later calls are ignored, even with another port; the first instance and channel stay
            // in place.
            if (_FirstInstance != null)
                return;

            _FirstInstance = fct;

            // Register IPC channel
            var channelProp = new Hashtable();
            channelProp["port"] = remotePort;
            channelProp["typeFilterLevel"] = TypeFilterLevel.Full;
            // Restricts pipe access to the Windows account running the host, by its account name.
            channelProp["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
            channelProp["name"] = "FITCommTest";
            // Names the pipe "localhost:{port}", which is the host part of the URL that Connect
            // builds.
            channelProp["portName"] = "localhost:" + remotePort;

            // Build format provider
            var serverProvider = new BinaryServerFormatterSinkProvider();
            // Full filter level lets the host deserialize object references and delegates from
            // clients, for example a handler passed to DeviceMessageLogged.
            serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

            var channel = new IpcChannel(
                channelProp,
                null,
                serverProvider);
            // Mono's IpcChannel is not securable: RegisterChannel with ensureSecurity throws there.
            ChannelServices.RegisterChannel(channel, Type.GetType("Mono.Runtime") == null);

            RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(FCTRemoteAccess),
                "FCTRemoteAccess",
                WellKnownObjectMode.SingleCall);
        }

        /// <summary>
        /// The client channel also gets a server sink, so the host can call back into this process
        /// for event handlers. It is registered only once per process.
        /// </summary>
        static void EnsureClientChannel()
        {
            if (_Channel == null)
            {
                var channelProp = new Hashtable();
                channelProp["name"] = "remotingClient";
                channelProp["port"] = 0; // any port
                // The pipe name comes from a new Guid's hash in hex, for example
                // "localhost:1A2B3C4D", so several client processes can each have a different one.
                channelProp["portName"] = string.Concat("localhost:", Guid.NewGuid().GetHashCode().ToString("X"));
                channelProp["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;

                var serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

                var clientProvider = new BinaryClientFormatterSinkProvider();

                _Channel = new IpcChannel(
                    channelProp,
                    clientProvider,
                    serverProvider);

                ChannelServices.RegisterChannel(_Channel, Type.GetType("Mono.Runtime") == null);
            }
        }
    }

    /// <summary>
    /// Actual implementation of remote automation interface.
    /// </summary>
    internal class FITCommTestImpl : MarshalByRefObject, IFITCommTest
    {
        FITCommTest _fct;
        EVTARA.FIT.SmartClassFiber.SCFGenericDevice2 _device;
        /// <summary>
        /// Cached reply to the LABEL command, cleared whenever the device changes.
        /// </summary>
        string _deviceLabel;

        public FITCommTestImpl(FITCommTest fct)
        {
            _fct = fct;
            _fct.PropertyChanged += fct_PropertyChanged;
        }

        void fct_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new or removed device clears the cached label, so the next read queries the new
            // device.
            if (e.PropertyName == "Device")
                _deviceLabel = null;
        }

        /// <summary>
        /// Without this, the default remoting lease expires after a few idle minutes and client
        /// proxies to this object stop working.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // Returning null disables lease based lifecycle management
            return null;
        }

        public void ConnectDevice(string cxnString)
        {
            _fct.Connect(cxnString);
        }

        public void DisconnectDevice()
        {
            _fct.Disconnect();
        }

        public string ConnectionString
        {
            get { return _fct.ConnectionString; }
        }

        public string[] GetAvailableConnections()
        {
            // Copied to a string array, which serializes by value.
            return _fct.AvailableConnections.ToArray();
        }

        public bool IsDeviceConnected
        {
            get { return _fct.Device != null; }
        }

        public string DeviceModel
        {
            get { return _fct.Device != null ? _fct.Device.Model : null; }
        }

        public string DeviceSerialNumber
        {
            get { return _fct.Device != null ? _fct.Device.SerialNumber : null; }
        }

        public string DeviceFirmwareVersion
        {
            get { return _fct.Device != null ? _fct.Device.FirmwareVersion : null; }
        }

        public string DeviceLabel
        {
            get
            {
                // The label is queried once per device with a 1000 ms timeout. A timeout leaves
                // the cache null, so the next read tries again.
                if (_deviceLabel == null && _fct.Device != null)
                {
                    var resp = _fct.Device.SendAndReceive("LABEL", 1000);
                    if (!resp.TimedOut)
                        _deviceLabel = resp.Response;
                }
                return _deviceLabel;
            }
        }

        public void Send(string msg)
        {
            // With no device, the message is dropped silently.
            if (_fct.Device != null)
                _fct.Device.Send(msg);
        }

        public CmdResponse SendAndReceive(string cmd)
        {
            // Passes -1 to the device call unchanged.
            return SendAndReceive(cmd, -1);
        }

        public CmdResponse SendAndReceive(string cmd, int timeout)
        {
            // With no device, this builds a response marked TimedOut with a null Response, so
            // callers always get an object back. The overloads below do the same.
            return _fct.Device != null ?
                new CmdResponse(_fct.Device.SendAndReceive(cmd, timeout)) :
                new CmdResponse(cmd, null, timeout, true);
        }

        public CmdResponse SendAndReceive(string cmd, string arg)
        {
            return SendAndReceive(cmd, arg, -1);
        }

        public CmdResponse SendAndReceive(string cmd, string arg, int timeout)
        {
            return _fct.Device != null ?
                new CmdResponse(_fct.Device.SendAndReceive(cmd, arg, timeout)) :
                new CmdResponse(cmd, arg, timeout, true);
        }

        public CmdResponse Receive(string cmd)
        {
            return Receive(cmd, -1);
        }

        public CmdResponse Receive(string cmd, int timeout)
        {
            return _fct.Device != null ?
                new CmdResponse(_fct.Device.Receive(cmd, timeout)) :
                new CmdResponse(cmd, null, timeout, true);
        }

        public MultiPartResponse SendAndReceiveMultiPart(string sendCmd, string receiveCmd, string completionEcho, int timeout)
        {
            return _fct.Device != null ?
                new MultiPartResponse(_fct.Device.SendAndReceiveMultiPart(sendCmd, receiveCmd, completionEcho, timeout)) :
                new MultiPartResponse(sendCmd, receiveCmd, completionEcho, timeout, true);
        }

        /// <summary>
        /// Handlers go straight to the host's event, so a remote subscriber's delegate is called
        /// across the process boundary.
        /// </summary>
        public event EventHandler45<string> DeviceMessageLogged
        {
            add { _fct.DeviceMessageLogged += value; }
            remove { _fct.DeviceMessageLogged -= value; }
        }

        EVTARA.FIT.Communication.Streams.UDPSender _udpSender;

        /// <summary>
        /// Sends each log line as a UTF-8 UDP datagram to loopback:listenerPort. Calling again with
        /// the same port does nothing, a different port retargets the existing sender, and zero or
        /// a negative port stops sending.
        /// </summary>
        public void UPDSendDeviceMessageLogs(int listenerPort)
        {
            if (listenerPort > 0)
            {
                if (_udpSender != null && _udpSender.DefaultEndpoint != null &&
                    _udpSender.DefaultEndpoint.Port == listenerPort)
                    return;

                // The log handler is attached only when the sender is created, so switching ports
                // does not attach it twice.
                if (_udpSender == null)
                {
                    _udpSender = new EVTARA.FIT.Communication.Streams.UDPSender();
                    _fct.DeviceMessageLogged += fct_DeviceMessageLogged;
                }

                // Auto-stops and starts itself
                _udpSender.DefaultEndpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, listenerPort);
            }
            else
            {
                // After a stop, the next positive port creates a new sender and subscribes again.
                _udpSender = null;
                _fct.DeviceMessageLogged -= fct_DeviceMessageLogged;
            }
        }

        void fct_DeviceMessageLogged(object sender, string e)
        {
            if (_udpSender != null && _udpSender.DefaultEndpoint != null)
                _udpSender.Send(System.Text.Encoding.UTF8.GetBytes(e));
        }
    }


    /// <summary>
    /// Remote access class representing the return value of a FITCommTest device command.
    /// </summary>
    [Serializable]
    public class CmdResponse
    {
        /// <summary>
        /// Copies every field, so the result can be serialized apart from the device's own response
        /// type.
        /// </summary>
        public CmdResponse(EVTARA.FIT.SmartClassFiber.SCFCmdResponse source)
        {
            Cmd = source.Cmd;
            Arg = source.Arg;
            Response = source.Response;
            TimeOut = source.TimeOut;
            TimedOut = source.TimedOut;
            CmdError = source.CmdError;
        }

        /// <summary>
        /// Used when there is no device. Response stays null and CmdError stays false.
        /// </summary>
        public CmdResponse(string cmd, string arg, int timeout, bool timedOut)
        {
            Cmd = cmd;
            Arg = arg;
            TimeOut = timeout;
            TimedOut = timedOut;
        }

        public string Cmd { get; private set; }
        public string Arg { get; private set; }
        public string Response { get; private set; }
        public int TimeOut { get; private set; }
        public bool TimedOut { get; private set; }
        public bool CmdError { get; private set; }
    }


    /// <summary>
    /// Remote access class representing the return value of a FITCommTest device command.
    /// </summary>
    [Serializable]
    public class MultiPartResponse
    {
        public MultiPartResponse(EVTARA.FIT.SmartClassFiber.SCFMultiPartResponse source)
        {
            SendCmd = source.SendCmd;
            ReceiveCmd = source.ReceiveCmd;
            CompletionEcho = source.CompletionEcho;
            TimedOut = source.TimedOut;
            TimeOut = source.TimeOut;
            // Each part is reduced to its OriginalString text.
            Responses = source.Responses.Select(r => r.OriginalString).ToList();
        }

        public MultiPartResponse(string sendCmd, string receiveCmd, string completionEcho, int timeout, bool timedOut)
        {
            SendCmd = sendCmd;
            ReceiveCmd = receiveCmd;
            CompletionEcho = completionEcho;
            TimeOut = timeout;
            TimedOut = timedOut;
            // An empty list rather than null, so clients can enumerate the parts without a check.
            Responses = new System.Collections.Generic.List<string>();
        }

        public string SendCmd { get; private set; }
        public string ReceiveCmd { get; private set; }
        public string CompletionEcho { get; private set; }
        public System.Collections.Generic.IList<string> Responses { get; private set; }
        public bool TimedOut { get; private set; }
        public int TimeOut { get; private set; }
    }
}
