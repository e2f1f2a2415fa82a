/*
 * Wraps one smart-fiber device connection as a set of registered device members (properties,
 * commands, functions and events) and offers blocking, timeout-bound calls for identity data, raw
 * text commands, unlocking and firmware upload. The constructor builds the members over the shared
 * device interface, registers them with the base host and wires the unlock events and the
 * interface's exception and disconnect events. Most getters return a cached value once it has been
 * initialized and otherwise ask the device, waiting a bounded time. Firmware update runs in order:
 * unlock via a challenge-response exchange, chunked payload upload with checksum check, then a
 * flash command, with the link heartbeat paused around the transfers.
 */
using System;
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using System.Runtime.InteropServices;
using System.IO;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.ObjectProxies;

namespace EVTARA.FIT.SmartClassFiber
{
	/// <summary>
	/// Host for the two SCF interface kinds; most members are thin wrappers that block on a device
	/// member with a timeout, so callers on a time-sensitive thread should expect waits of up to
	/// the stated milliseconds.
	/// </summary>
	public class SCFDeviceHostBase : DeviceHostBase, IDisposable
	{
    /// <summary>
    /// Millisecond timeouts: 500 for ordinary reads, 1000 per unlock-state wait, 20000 per payload
    /// chunk and 15000 per upload request.
    /// </summary>
    protected const int DEFAULT_TIMEOUT = 500;
    protected const int DEFAULT_UNLOCK_TIMEOUT = 1000;
    protected const int DEFAULT_PAYLOAD_TIMEOUT = 20000;
    protected const int DEFAULT_UPLOAD_REQUEST_TIMEOUT = 15000;
   
    protected ReadOnlyDeviceProperty<string> _HardwareAssembly;
    /// <summary>
    /// Counts failed hardware-assembly reads; once it reaches 1 the getter stops asking the device.
    /// </summary>
    protected int _HardwareAssemblyTimeouts = 0;
    protected ReadOnlyDeviceProperty<string> _HardwareVersion;
    protected int _HardwareVersionTimeouts = 0;
    protected ReadOnlyDeviceProperty<Version> _FirmwareVersion;
	  protected DeviceCommand<string> _AdHocCommand;
    protected ReadOnlyDeviceProperty<string> _Model;
    protected ReadOnlyDeviceProperty<string> _SerialNumber;
    protected DeviceCommand _Status;
    protected DeviceFunction<SmartFiberFile> _SaveCameraBuffer;
    protected ReadOnlyDeviceProperty<string> _Label;
    /// <summary>
    /// Cached result of the label parse; DateTime.MinValue means not yet derived or the parse
    /// failed.
    /// </summary>
    private DateTime _ManufacturingDate;
    protected ReadOnlyDeviceProperty<int> _DeviceTime;
    protected EchoCommand _echoCommand;
    private ReadOnlyDeviceProperty<USBSpeed> _Speed;

    protected DeviceCommand _UnlockRequest;
    protected DeviceFunction<bool,uint> _UnlockFunction;
    protected DeviceEvent<bool> _UnlockStateEvent;
    protected DeviceEvent<bool> _UnlockResponseEvent;
    protected DeviceEvent<int> _UnlockChallengeEvent;
    protected bool _isUnlocked = false;
    /// <summary>
    /// Set by the challenge event (registered in the constructor) so TryUnlock can wait for the
    /// challenge handler to have run.
    /// </summary>
    protected ManualResetEvent _UnlockChallengeWaitHandle = new ManualResetEvent(false);

    protected DeviceFunction<UploadInfo> _FlashFirmware;
    protected DeviceFunction<UploadInfo, byte[]> _UploadPayload;
    protected DeviceFunction<UploadInfo, UploadRequestInfo> _UploadRequest;
    protected DeviceCommand _Reset;
    protected DeviceCommand<string> _ResetUSB;
    protected DeviceProperty<bool> _AdvancedFocus;

    protected IThreadMarshaller _threadMarshaller;
    protected InterfaceMessageSynchronizer _synchronizer;

    protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(SCFDeviceHostBase));   

    private bool _isNotResponding;

    /// <summary>
    /// Both public constructors only pick the overload; all setup happens in the protected
    /// constructor below.
    /// </summary>
    public SCFDeviceHostBase(SCFDeviceInterfaceBase2 deviceInterface)
			: this((IDeviceInterface)deviceInterface)
		{
		}

    public SCFDeviceHostBase(SCFDeviceInterfaceBase deviceInterface) : this((IDeviceInterface)deviceInterface)
		{
		}

    /// <summary>
		/// Constructor to our <see cref="EVTARA.FIT.SmartClassFiber.SCFDeviceHostBase"/> class.
		/// </summary>
		/// <param name="deviceInterface">Can be either an <see cref="EVTARA.FIT.SmartClassFiber.SCFDeviceInterfaceBase"/> or <see cref="EVTARA.FIT.SmartClassFiber.SCFDeviceInterfaceBase2"/></param>
    protected SCFDeviceHostBase(IDeviceInterface deviceInterface) : base(deviceInterface)
		{
      // Taken before any event wiring because devInterface_ExceptionThrown dispatches through it.
      _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

      //find the synchronizer depending on the type of interface
      if (deviceInterface is SCFDeviceInterfaceBase)
      {
        ((SCFDeviceInterfaceBase)deviceInterface).InputProcException +=
          new EventHandler<ExceptionEventArgs>(devInterface_ExceptionThrown);
        ((SCFDeviceInterfaceBase)deviceInterface).OutputProcException +=
          new EventHandler<ExceptionEventArgs>(devInterface_ExceptionThrown);
        _synchronizer = ((SCFDeviceInterfaceBase)deviceInterface).Synchronizer;
      }
      if (deviceInterface is SCFDeviceInterfaceBase2)
      {
        ((SCFDeviceInterfaceBase2)deviceInterface).InputProcException +=
          new EventHandler<ExceptionEventArgs>(devInterface_ExceptionThrown);
        ((SCFDeviceInterfaceBase2)deviceInterface).OutputProcException +=
          new EventHandler<ExceptionEventArgs>(devInterface_ExceptionThrown);
        _synchronizer = ((SCFDeviceInterfaceBase2)deviceInterface).Synchronizer;
      }

      String modelStr = null;
			Version firmwareVer = new Version(0, 0, 0, 0);
			String serNoStr = null;
      bool isPresent = false;

			// Interfaces that already know the device identity pre-seed these three properties, so
			// their getters can answer without a round trip.
			ISCFDeviceInfo devInfo = deviceInterface as ISCFDeviceInfo;
			if (devInfo != null)
			{
				modelStr = devInfo.Model;
				serNoStr = devInfo.SerialNumber;
				firmwareVer = devInfo.FirmwareVersion;
        // Identity counts as present only when all three values arrived; a single null leaves all
        // three properties uninitialized.
        isPresent = (modelStr != null && serNoStr != null && firmwareVer != null);
			}

			_Model = new ReadOnlyDeviceProperty<string>("Model", "Model", _deviceInterface, modelStr, isPresent, _abortAllWaitingHandle);
			_FirmwareVersion = new ReadOnlyDeviceProperty<Version>("FirmwareVersion", "FirmwareVersion", _deviceInterface, firmwareVer, isPresent, _abortAllWaitingHandle);
      _SerialNumber = new ReadOnlyDeviceProperty<string>("SerialNumber", "SerialNumber", _deviceInterface, serNoStr, isPresent, _abortAllWaitingHandle);
      
      _AdHocCommand = new DeviceCommand<string>("AdHocCommand", _deviceInterface, _abortAllWaitingHandle);

      _Label = new ReadOnlyDeviceProperty<string>("Label", "Label", _deviceInterface, _abortAllWaitingHandle);
      _HardwareAssembly = new ReadOnlyDeviceProperty<string>("HardwareAssembly", "HardwareAssembly", _deviceInterface, "", _abortAllWaitingHandle);
      _HardwareAssemblyTimeouts = 0;
      _HardwareVersion = new ReadOnlyDeviceProperty<string>("HardwareVersion", "HardwareVersion", _deviceInterface, "", _abortAllWaitingHandle);
      _HardwareVersionTimeouts = 0;
      _Status = new DeviceCommand("Status", _deviceInterface, _abortAllWaitingHandle);
      _SaveCameraBuffer = new DeviceFunction<SmartFiberFile>("SaveCameraBuffer", _deviceInterface, _abortAllWaitingHandle);
      _DeviceTime = new ReadOnlyDeviceProperty<int>("DeviceTime", "DeviceTime", _deviceInterface, _abortAllWaitingHandle);


      _echoCommand = new EchoCommand(_deviceInterface,_abortAllWaitingHandle);

     // Built without the abort handle that every other member receives here.
     _Speed = new ReadOnlyDeviceProperty<USBSpeed>("Speed", "Speed", _deviceInterface);
     RegisterMember(_Speed);

     RegisterMember(_DeviceTime);
     RegisterMember(_SaveCameraBuffer);
     RegisterMember(_AdHocCommand);
     RegisterMember(_Model);
     RegisterMember(_SerialNumber);
     RegisterMember(_Label);
     RegisterMember(_HardwareAssembly);
     RegisterMember(_HardwareVersion);
     RegisterMember(_FirmwareVersion);
     RegisterMember(_Status);
     RegisterMember(_echoCommand);


     _UnlockRequest = new DeviceCommand("Unlock", _deviceInterface, _abortAllWaitingHandle);
     _UnlockFunction = new DeviceFunction<bool, uint>("UnlockResponse", _deviceInterface, _abortAllWaitingHandle);

     _UnlockChallengeEvent = new DeviceEvent<int>("UnlockChallenge");
     _UnlockStateEvent = new DeviceEvent<bool>("UnlockState");
     _UnlockResponseEvent = new DeviceEvent<bool>("UnlockResponse");

     RegisterMember(_UnlockFunction);
     RegisterMember(_UnlockResponseEvent);
     RegisterMember(_UnlockChallengeEvent);
     RegisterMember(_UnlockStateEvent);

     // Lets TryUnlock block until a challenge message has arrived.
     _UnlockChallengeEvent.RegisterWaitHandle(_UnlockChallengeWaitHandle);

     // Challenge messages trigger the computed reply; both state and response messages update
     // IsUnlocked through the same handler.
     _UnlockChallengeEvent.MessageReceived += new Action<int>(unlockChallenge_MessageReceived);
     _UnlockStateEvent.MessageReceived += new Action<bool>(unlockStateEvent_MessageReceived);
     _UnlockResponseEvent.MessageReceived += new Action<bool>(unlockStateEvent_MessageReceived);

     _FlashFirmware = new DeviceFunction<UploadInfo>("FlashFirmware", _deviceInterface, _abortAllWaitingHandle);

     _UploadPayload = new DeviceFunction<UploadInfo, byte[]>("UploadPayload", _deviceInterface, _abortAllWaitingHandle);
     _UploadRequest = new DeviceFunction<UploadInfo, UploadRequestInfo>("UploadRequest", _deviceInterface, _abortAllWaitingHandle);
     _Reset = new DeviceCommand("Reset", _deviceInterface, _abortAllWaitingHandle);
     _ResetUSB = new DeviceCommand<string>("ResetUSB", _deviceInterface, _abortAllWaitingHandle);
     _AdvancedFocus = new DeviceProperty<bool>("AdvancedFocus", "AdvancedFocus", _deviceInterface, _abortAllWaitingHandle);

     RegisterMember(_AdvancedFocus);
     RegisterMember(_ResetUSB);
     RegisterMember(_FlashFirmware);
     RegisterMember(_UploadPayload);
     RegisterMember(_UploadRequest);

     // A disconnect of the interface is reported to listeners as Disposed.
     deviceInterface.Disconnected +=new EventHandler(deviceInterface_Disconnected);
		}

    /// <summary>
    /// Claims the exception so later subscribers skip it, then rethrows it wrapped in
    /// MessageProcThreadException on the marshaller's dispatcher, so a failure in the interface's
    /// input or output processing surfaces there instead of being lost.
    /// </summary>
    private void devInterface_ExceptionThrown(object sender, ExceptionEventArgs args)
    {
      if (args.Handled)
        return;

      args.Handled = true;
      _threadMarshaller.DispatcherBeginInvoke(new Action(()=>
      {
        throw new MessageProcThreadException(args.Exception);
      }));
    }


    public void SendCommand(string command)
		{
      _AdHocCommand.Execute(command);
		}

    /// <summary>
    /// Returns the cached speed at once if known; otherwise waits the default device timeout and
    /// reports whether a value arrived.
    /// </summary>
    public bool GetSpeed(out USBSpeed speed)
    {
      if (_Speed.ValueInitialized)
      {
        speed = _Speed.Value;
        return true;
      }
      return _Speed.GetValue(Devices.WaitTimeOut.Default, out speed);      
    }
    /// <summary>
    /// Makes at most one 500 ms read over the host's lifetime; after that single timeout it returns
    /// the cached value, which starts as the empty string.
    /// </summary>
    public string GetHardwareAssembly()
    {
      if (!_HardwareAssembly.ValueInitialized && _HardwareAssemblyTimeouts < 1)
      {
        String val;
        bool retVal = _HardwareAssembly.GetValue(DEFAULT_TIMEOUT, out val);
        if (!retVal)
          _HardwareAssemblyTimeouts++;
      }
      return _HardwareAssembly.Value;
    }

    /// <summary>
    /// Same one-attempt rule as GetHardwareAssembly, with its own timeout counter.
    /// </summary>
    public string GetHardwareVersion()
    {
      if (!_HardwareVersion.ValueInitialized && _HardwareVersionTimeouts < 1)
      {
        String val;
        bool retVal = _HardwareVersion.GetValue(DEFAULT_TIMEOUT, out val);
        if (!retVal)
          _HardwareVersionTimeouts++;
      }
      return _HardwareVersion.Value;
    }

		public bool GetVersion(out Version version)
		{
      if (_FirmwareVersion.ValueInitialized)
      {
        version = _FirmwareVersion.Value;
        return true;
      }
      // Firmware version may already be initialized from ISCFDeviceInfo in the constructor, in
      // which case no request is sent.
      return _FirmwareVersion.GetValue(DEFAULT_TIMEOUT, out version);			
		}

    public Version FirmwareVersion
    {
      get
      {
        if (!_FirmwareVersion.ValueInitialized)
        {
          Version res;
          GetVersion(out res);
        }
        // Falls back to version 0.0 when the read failed and no value is held.
        return _FirmwareVersion.Value ?? new Version(0, 0);
      }
    }

    public bool GetModel(out String model)
    {
      if (_Model.ValueInitialized)
      {
        model = _Model.Value;
        return true;
      }

      // Uses a longer 2500 ms wait and records the outcome in IsNotResponding, so a failed model
      // read also sets the environment flag in that setter.
      bool result = _Model.GetValue(2500, out model);
      IsNotResponding = !result;
      return result;
		}

    /// <summary>
    /// Blocks up to 2.5 s on first use; returns "Unknown" when the device did not answer.
    /// </summary>
    public String Model
    {
      get
      {
        String model;
        if (!GetModel(out model))
          model = "Unknown";
        return model;
      }
    }
    public bool GetLabel(out String label, int timeout = DEFAULT_TIMEOUT)
    {
      if (_Label.ValueInitialized)
      {
        label = _Label.Value;
        return true;
      }

      // The read always waits DEFAULT_TIMEOUT.
      bool result = _Label.GetValue(DEFAULT_TIMEOUT, out label);

      return result;
    }

    public String Label
    {
      get
      {
        String label;
        if (!GetLabel(out label))
          label = "Unknown";
        return label;
      }
    }

    /// <summary>
    /// Derives the date from the label on first success and caches it; on failure it returns
    /// DateTime.MinValue and tries again on the next read.
    /// </summary>
    public DateTime ManufacturingDate
    {
      get
      {
        if (_ManufacturingDate == DateTime.MinValue)
        {
          string label;
          if (_Label.ValueInitialized == false)
            _Label.GetValue(DEFAULT_TIMEOUT, out label);
          else
            label = _Label.Value;
          if (label != null)
          {
            try
            {
              // Label layout as parsed here: character 0 is a month letter, characters 1–2 the
              // day, characters 3–4 the year after 2000. For example a first letter 'C' (code 67)
              // gives month 67 - 65 + 1 = 3.
              string dataCode = label.Substring(3, 2);
              string modelCode = label.Substring(0, 1);
              string dateCode = label.Substring(1, 2);
              // Non-numeric day or year text falls back to 1 and 0 via TryParseInt; a short label
              // or an out-of-range month or day throws and is only logged.
              _ManufacturingDate = new DateTime(2000 + dataCode.TryParseInt(0), modelCode.ToCharArray()[0] - 65 + 1, dateCode.TryParseInt(1));
            }
            catch (Exception ex)
            {
              Logger.Error(ex.Message);
            }
          }
        }
        return _ManufacturingDate;
      }
    }

    /// <summary>
    /// Never cached: every call asks the device and waits up to 500 ms.
    /// </summary>
    public bool GetDeviceTime(out int time)
    {
      return _DeviceTime.GetValue(DEFAULT_TIMEOUT, out time);
    }

    public bool GetSerialNumber(out String serNo)
    {
      if (_SerialNumber.ValueInitialized)
      {
        serNo = _SerialNumber.Value;
        return true;
      }

      // As with the model, the outcome of an uncached read updates IsNotResponding.
      bool result = _SerialNumber.GetValue(DEFAULT_TIMEOUT, out serNo);
      IsNotResponding = !result;
      return result;
		}

    /// <summary>
    /// Blocks up to 500 ms on first use; gives the empty string when no serial number could be
    /// read.
    /// </summary>
    public String SerialNumber
    {
      get
      {
        String serialNumber;
        if (!GetSerialNumber(out serialNumber))
        {
          serialNumber = "";
        }
        return serialNumber;
      }
    }

    public void Status()
    {
      _Status.Execute();
    }

    public bool IsConnected { get { return _deviceInterface.IsConnected; } }

    /// <summary>
    /// Connects only when not already connected and logs whether the interface reports a connection
    /// afterwards; no exception is raised on failure.
    /// </summary>
    public void Connect()
    {
      if (!_deviceInterface.IsConnected)
      {
        Logger.Debug("Connecting...");
        _deviceInterface.Connect();
        if (_deviceInterface.IsConnected)
          Logger.Debug("Connection successful");
        else
          Logger.Warn("Failed to connect the device interface");
      }
      else
        Logger.Trace("Already connected");
    }

    /// <summary>
    /// Mirror of Connect: acts only when connected and logs the outcome.
    /// </summary>
    public void Disconnect()
    {
      if (_deviceInterface.IsConnected)
      {
        Logger.Debug("Disconnecting...");
        _deviceInterface.Disconnect();
        if (!_deviceInterface.IsConnected)
          Logger.Debug("Disconnection successful");
        else
          Logger.Warn("Failed to disconnect the device interface");
      }
      else
        Logger.Trace("Already disconnected");
    }

    public object ConnectionPathID
    {
      get
      {
        return _deviceInterface.ConnectionPathID;
      }
    }

    /// <summary>
    /// Reads the type from whichever SCF interface kind is held; any other interface gives the
    /// enum's default value.
    /// </summary>
    public ConnectionType ConnectionType
    {
      get
      {
        if (_deviceInterface is SCFDeviceInterfaceBase)
          return ((SCFDeviceInterfaceBase)_deviceInterface).ConnectionType;
        else if (_deviceInterface is SCFDeviceInterfaceBase2)
          return ((SCFDeviceInterfaceBase2)_deviceInterface).ConnectionType;
        else
          return default(ConnectionType);
      }
    }

    public bool GetCameraBuffer(out SmartFiberFile file)
    {
      // Waits up to 10 s for the camera buffer file.
      return _SaveCameraBuffer.ExecuteAndWait(10000, out file);
    }

    /// <summary>
    /// Only works with an SCFDeviceInterfaceBase; the cast throws for the other interface kind.
    /// </summary>
    public void ShowDiagnostics(bool on)
    {
      ((SCFDeviceInterfaceBase)_deviceInterface).ShowDiagWindow(on);
    }

    /// <summary>
    /// Flag indicating if we are cycling the USB attachment
    /// </summary>
    public bool ResettingUSB { get; private set; }

    /// <summary>
    /// Lazily built text command channel, created inside CommandSynchronizer under
    /// _cmdSynchronizerLock.
    /// </summary>
    private SCFStringMsgSynchronizer _cmdSynchronizer;
    private readonly object _cmdSynchronizerLock = new object();

    /// <summary>
    /// Sends a raw device command and waits up to timeout ms for its reply, on this host's
    /// connection (as the engineering console does).
    /// </summary>
    public SCFCmdResponse SendAndReceive(string cmd, string arg, int timeout = -1)
    {
      // A timeout of -1 is passed through to the synchronizer unchanged.
      return CommandSynchronizer.SendAndReceive(cmd, arg, timeout);
    }

    public SCFCmdResponse SendAndReceive(string cmd, int timeout = -1)
    {
      return CommandSynchronizer.SendAndReceive(cmd, timeout);
    }

    /// <summary>
    /// Waits up to timeout ms for the device's reply to a command, sending nothing.
    /// </summary>
    public SCFCmdResponse Receive(string cmd, int timeout = -1)
    {
      return CommandSynchronizer.Receive(cmd, timeout);
    }

    /// <summary>
    /// The product code of the unit (its "PRODUCTCODE" reply, read once); null when it does not answer.
    /// </summary>
    public string ProductCode
    {
      get
      {
        // A failed read leaves the field null, so the next access asks the device again; a success
        // is never re-read.
        if (_productCode == null)
          TryGetResponse("PRODUCTCODE", null, DEFAULT_TIMEOUT, out _productCode);
        return _productCode;
      }
    }
    private string _productCode;

    /// <summary>
    /// Tells the unit that the PC is busy with it ("HOSTBUSY ON"/"HOSTBUSY OFF"), so that the unit holds
    /// its own actions back; reads the last value set.
    /// </summary>
    public bool HostBusy
    {
      // Gives the last value written here, not the device's state.
      get { return _hostBusy; }
      set
      {
        // The flag is stored before the command is sent, so it changes even if the device never
        // receives the command.
        _hostBusy = value;
        SendCommand("HOSTBUSY " + (value ? BoolOnOff.ON : BoolOnOff.OFF));
      }
    }
    private bool _hostBusy;

    /// <summary>
    /// Sends a text command and gives its reply; false when the unit does not answer in time or answers
    /// "??cmd??".
    /// </summary>
    protected bool TryGetResponse(string cmd, string arg, int timeout, out string response)
    {
      SCFCmdResponse reply = SendAndReceive(cmd, arg, timeout);
      // A timed-out reply and a command-error reply both map to a null response and a false
      // return.
      response = (reply.TimedOut || reply.CmdError) ? null : reply.Response;
      return response != null;
    }

    /// <summary>
    /// True when the unit knows the command (answers it within the timeout, without "??cmd??").
    /// </summary>
    protected bool IsCommandSupported(string cmd)
    {
      string response;
      return TryGetResponse(cmd, null, DEFAULT_TIMEOUT, out response);
    }

    /// <summary>
    /// Built on the interface's binary message stream the first time it is needed and shared by all
    /// text command calls; the lock keeps concurrent first callers from each building their own.
    /// </summary>
    private SCFStringMsgSynchronizer CommandSynchronizer
    {
      get
      {
        lock (_cmdSynchronizerLock)
        {
          if (_cmdSynchronizer == null)
          {
            // Anything that is not an SCFDeviceInterfaceBase is cast to SCFDeviceInterfaceBase2.
            IMessageStream<SCFBinaryMessage> stream = _deviceInterface is SCFDeviceInterfaceBase
              ? ((SCFDeviceInterfaceBase)_deviceInterface).BinaryMsgStream
              : ((SCFDeviceInterfaceBase2)_deviceInterface).BinaryMsgStream;
            _cmdSynchronizer = new SCFStringMsgSynchronizer(new SCFStringMsgStream(stream));
          }
          return _cmdSynchronizer;
        }
      }
    }

    /// <summary>
    /// The device family of the connection (Unknown for an interface that is not an SCF one).
    /// </summary>
    public DeviceFamily DeviceFamily
    {
      get
      {
        if (_deviceInterface is SCFDeviceInterfaceBase)
          return ((SCFDeviceInterfaceBase)_deviceInterface).DeviceFamily;
        if (_deviceInterface is SCFDeviceInterfaceBase2)
          return ((SCFDeviceInterfaceBase2)_deviceInterface).DeviceFamily;
        return DeviceFamily.Unknown;
      }
    }

    /// <summary>
    /// Flag indicating if the host has failed a callback attempt
    /// </summary>
    public bool IsNotResponding 
    {
      get
      {
        return _isNotResponding;
      }
      set
      {
        // Setting true also sets the process environment variable "p5kForceFS" to "true"; setting
        // false does not remove it.
        _isNotResponding = value;

        //if we are not responding, set this flag, guaranteeing us a filesystem list...
        if (value)
          Environment.SetEnvironmentVariable("p5kForceFS", "true");
      }
    }

    /// <summary>
    /// Property for setting advanced focus in the module. 
    /// </summary>
    public bool AdvancedFocus
    {
    
      // Each read goes to the device with a 500 ms wait; the success flag of GetValue is not
      // checked.
      get 
      {
        bool res;
        _AdvancedFocus.GetValue(DEFAULT_TIMEOUT, out res);
        return res;
      }

      set
      {
        _AdvancedFocus.SetValue(DEFAULT_TIMEOUT, value);
      }
    }

    #region Echo Functions


    /// <summary>
    /// The echo functions perform a round-trip message and evaluate the results for correctness.
    /// </summary>
    /// <param name="echo"></param>
    /// <param name="timeoutMS"></param>
    /// <returns></returns>
    public bool Echo(string echo, int timeoutMS)
    {
      // The timed form returns the command's verdict; the untimed form below returns nothing to
      // the caller.
      return _echoCommand.Execute(echo, timeoutMS);
    }

    public void Echo(string echo)
    {
      _echoCommand.Execute(echo);
    }

    #endregion




    public bool IsUnlocked
    {
      get
      {
        return _isUnlocked;
      }
      set
      {
        // Raises the change notification only on a real change, so repeated identical state
        // messages stay silent.
        if (_isUnlocked != value)
        {
          _isUnlocked = value;
          this.NotifyPropertyChanged("IsUnlocked");
        }
      }
    }

    /// <summary>
    /// Makes up to 3 attempts, 20 ms apart. Each attempt sends Unlock and waits up to 1 s for a
    /// state message. If that message says locked, it waits up to 10 s for the challenge (whose
    /// handler sends the computed reply) and then up to 1 s for the final state, and stops as soon
    /// as IsUnlocked is true.
    /// </summary>
    public bool TryUnlock()
    {
      Logger.Debug("");
      for (int i = 0; i < 3; i++)
      {
        String val;
        // The challenge reply is computed from the serial number, so it is fetched first if
        // absent.
        if (_SerialNumber.Value == null)
          _SerialNumber.GetValue(WaitTimeOut.Default, out val);
        ManualResetEvent unlockStateWaitHandle = new ManualResetEvent(false);
        _UnlockStateEvent.RegisterWaitHandle(unlockStateWaitHandle);
        _UnlockRequest.Execute();
        // If no state message comes within 1 s, the challenge wait is skipped and the attempt
        // counts as failed unless a message already set IsUnlocked.
        if (unlockStateWaitHandle.WaitOne(SCFDeviceHostBase.DEFAULT_UNLOCK_TIMEOUT) && !IsUnlocked)
        {
          _UnlockChallengeWaitHandle.WaitOne(10000);
          unlockStateWaitHandle.WaitOne(SCFDeviceHostBase.DEFAULT_UNLOCK_TIMEOUT);
          // The per-attempt handle is unregistered only on this branch.
          _UnlockStateEvent.UnregisterWaitHandle(unlockStateWaitHandle); 
        }
        if (IsUnlocked)
          break;
        Thread.Sleep(20);
      }
      Logger.Debug(IsUnlocked ? "Successfully unlocked." : "Failed to unlock device!");
      return IsUnlocked;
    }

    private void unlockStateEvent_MessageReceived(bool obj)
    {
      this.IsUnlocked = obj;      
    }

    private void unlockChallenge_MessageReceived(int obj)
    {
      // Runs on the message that delivers the challenge; the reply goes straight back through the
      // UnlockResponse function.
      uint response = (uint)getChallengeResponse(obj);
      _UnlockFunction.Execute(response);
    }


    /// <summary>
    /// Mixes the serial number into a fixed key, rotates each 16-bit half by an amount taken from
    /// the challenge, and XORs the result with the challenge.
    /// </summary>
    private int getChallengeResponse(int challenge)
    {
      int sKey = 0x5553444A; 
     
      string serialNumber = _SerialNumber.Value.ToString(); // convert serial number to string
      // The serial number after its first two characters is parsed as hexadecimal; a null serial
      // number or non-hex text throws here, on the event thread.
      sKey ^= int.Parse(serialNumber.Substring(2), System.Globalization.NumberStyles.HexNumber);
      
      // rotate left key[LSHORT] key[RSHORT] by rl
      int rl = (challenge & 0xFF) ; // get rotate Left bits
      uint lShort = (uint)(sKey & 0xFFFF); // Then uint will not propagate the MSB of left shifts!!
      // Rotates the low half right by the low challenge byte mod 16; e.g. rl = 4 and lShort =
      // 0x1234 give 0x0123 | (0x1234000 & 0xFFFF = 0x4000) = 0x4123. When rl % 16 is 0 the left
      // shift moves all bits above the mask and the half is unchanged.
      uint rl0 = ((lShort >> rl % 16) | (lShort << (16 - (rl % 16)))) & 0xFFFF;

      // rotate right key[UNIT_RSHORT] key[UNIT_LSHORT]
      int rr = challenge >> 24 & 0xFF; // get rotate Right bits
      int rShort = (int)sKey >> 16 & 0xFFFF;
      // Rotates the high half left by the top challenge byte mod 16; e.g. rr = 4 and 0x1234 give
      // 0x2340 | 0x0001 = 0x2341.
      uint rr0 = (((uint)rShort << rr % 16) | ((uint)rShort >> (16 - (rr % 16)))) & 0xFFFF;

      // The rotated high half goes back into the upper 16 bits and the rotated low half into the
      // lower 16.
      sKey = (int)(rr0 << 16 | rl0);
      uint sResponse = (uint)(challenge ^ sKey);


      return (int)sResponse;
    }
    
    #region Update Firmware

    /// <summary>
    /// Maps outcomes to FirmwareResult: null input is FirmwareNotFound, a failed unlock or upload
    /// stays UploadFailed, and the flash status decides the rest.
    /// </summary>
    public FirmwareResult UpdateFirmware(byte[] firmware)
    {
      if (firmware == null)
        return FirmwareResult.FirmwareNotFound;

      FirmwareResult result = FirmwareResult.UploadFailed;
     
      try
      {
        bool performFlash = TryUnlock();

        if (performFlash)
        {
          SmartFiberFile file = new SmartFiberFile();
          file.Data = firmware;
          file.Name = "Hex File";

          if (this.UploadPayload(file, 3))
          {
            // The heartbeat is paused again for the flash step because UploadPayload already
            // resumed it when it returned.
            PauseHeartbeat();
            UploadInfo response;
            // Flashing may take up to 60 s.
            _FlashFirmware.ExecuteAndWait(60000, out response);
            ResumeHeartbeat();
            // Flash status -1 means the flash is corrupted, 0 means the hex file was rejected, 1
            // means success; any other value leaves UploadFailed.
            switch (response.FlashStatus)
            {
              case -1:
                result = FirmwareResult.CorruptFlash;
                Logger.Error("Firmware update failed during flashing. Flash corrupted! Reflash ASAP!");
                break;
              case 0:
                result = FirmwareResult.InvalidFirmware;
                Logger.Error("Firmware update failed during Intel Hexfile Parsing.");
                break;
              case 1:
                result = FirmwareResult.Success;
                Logger.Debug("Firmware update successful!");
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception in the sequence is reported as FirmwareNotFound, not UploadFailed.
        result = FirmwareResult.FirmwareNotFound;
        Logger.Error("Fatal error during firmware upload.", ex);
      }
      return result;
    }

    /// <summary>
    /// Tries up to retryCount times, sleeping 3 s after each failure including the last; a
    /// retryCount of 0 returns false without trying.
    /// </summary>
    protected bool UploadPayload(SmartFiberFile file, uint retryCount)
    {
      bool status = false;
      for (int i = 0; i < retryCount; i++)
      {
        status = UploadPayload(file);
        if (status)
          break;
        Thread.Sleep(3000);
      }
      return status;
    }

    /// <summary>
    /// Sends the file in chunks: for each chunk an upload request states its length and offset, and
    /// only an accepted request (status 1) is followed by the bytes. The device's per-chunk
    /// checksums are summed and compared at the end with a local byte sum, and the heartbeat is
    /// paused for the whole transfer.
    /// </summary>
    public bool UploadPayload(SmartFiberFile file)
    {
      try
      {
        PauseHeartbeat();
        UploadInfo uploadResponse = null;
        bool ok = true;
        int streamPos = 0;
        int currentLength = 0;
        int remaining = file.Data.Length;
        int checksum0 = 0;
        // Reference checksum is the plain sum of all bytes as an int.
        for (int i = 0; i < file.Data.Length; i++)
          checksum0 += file.Data[i];

        USBSpeed speed = USBSpeed.FS;
        // If the speed cannot be read, speed keeps whatever GetSpeed wrote into it.
        GetSpeed(out speed);

        int checksum1 = 0;
        byte[] data = null;

        const int MaxDataSize = 1048576;
        const int MaxDataDebug = 262144;
        // 1 MiB chunks at high speed, 256 KiB otherwise; a 600000-byte file at full speed goes as
        // 262144, 262144 and 75712.
        int maxSize = (speed == USBSpeed.HS) ? MaxDataSize : MaxDataDebug;

        // Non-USB links use 262145-byte chunks whatever speed was reported.
        if (!ConnectionType.HasFlag(ConnectionType.USB))
          maxSize = 262145;

        //if we are in USB but in FS mode, altsetting limits our tx packet speed
        while (remaining > 0)
        {
          if (remaining > maxSize)
          {
            currentLength = maxSize;
          }
          else
          {
            currentLength = remaining;
          }

          // The buffer is reused while chunk length stays the same, so only the shorter last chunk
          // costs a new allocation.
          if (data == null || data.Length != currentLength)
            data = new byte[currentLength];

          remaining -= currentLength;

          Array.Copy(file.Data, streamPos, data, 0, currentLength);

          UploadRequestInfo reqInfo = new UploadRequestInfo(currentLength, streamPos);
          // Upload request waits up to 15 s; the offset is advanced right after, whether or not
          // the request is accepted.
          this._UploadRequest.ExecuteAndWait(DEFAULT_UPLOAD_REQUEST_TIMEOUT, out uploadResponse, reqInfo);
          
          streamPos += currentLength;

          if (uploadResponse != null && uploadResponse.UploadStatus == 1)
          {
            // Chunk send waits up to 20 s; a timeout or a status other than 1 ends the whole
            // upload as failed.
            if (!_UploadPayload.ExecuteAndWait(SCFDeviceHostBase.DEFAULT_PAYLOAD_TIMEOUT, out uploadResponse, data))
            {
              Logger.Error("Failed to send file {0}, Upload Status = {1}",
                file.ToString(),
                uploadResponse != null ? uploadResponse.ToString() : "Timed Out - No Response"
                );
              ok = false;
              break;
            }
            else
              if (uploadResponse != null && uploadResponse.UploadStatus != 1)
              {
                Logger.Error("Failed to send file {0}, Upload Status = {1}",
                  file.ToString(),
                  uploadResponse != null ? uploadResponse.ToString() : "Upload Info either not recieved or Status != 1"
                  );
                ok = false;
                break;
              }

            checksum1 += uploadResponse.UploadChecksum;
            // On non-USB links each chunk is followed by a 200 ms pause.
            if (!ConnectionType.HasFlag(ConnectionType.USB))
              Thread.Sleep(200);
          }
          else
          {
            Logger.Error("Upload Request Failed {0}, Upload Status = {1}",
              file.ToString(),
              uploadResponse != null ? uploadResponse.ToString() : "Upload Info either not recieved or Status != 1"
              );
            ok = false;
            break;
          }
        }

        //Validate checksums
        if (ok)
          ok = (uploadResponse != null) && (uploadResponse.UploadSize == currentLength) && (checksum1 == checksum0);

        return ok;
      }
      finally
      {
        // Runs even when a chunk step throws, so the heartbeat state saved by PauseHeartbeat is
        // restored on every exit.
        ResumeHeartbeat();
      }
    }
    #endregion

    public virtual void Reset()
    {
      _Reset.Execute();
    }

    public void ResetUSB(string param)
		{
			// Set before the command is sent and not cleared in this class.
			ResettingUSB = true;
			_ResetUSB.Execute(param);
		}

    /// <summary>
    /// Disposes the shared device interface this host was built on.
    /// </summary>
    public virtual void Dispose()
    {
      if (_deviceInterface != null)
        _deviceInterface.Dispose();
    }

    internal void Detach()
    {
      DetatchDeviceInterface();
    }

    public event EventHandler Disposed;

    /// <summary>
    /// Forwards an interface disconnect as Disposed; this class does not raise it from Dispose.
    /// </summary>
    private void deviceInterface_Disconnected(object sender, EventArgs e)
    {
      if (Disposed != null)
        Disposed(this, EventArgs.Empty);
    }

    /// <summary>
    /// Heartbeat state saved by PauseHeartbeat for ResumeHeartbeat; a second pause without a resume
    /// in between would overwrite it with false.
    /// </summary>
    bool _heartbeatWasEnabled;

    /// <summary>
    /// If we are conected via USB or TCP, there is a heartbeat running
    /// on TCP that need to be stopped during firmware upload or the process
    /// that processes the messages that are received from the heartbeat will fail.
    /// </summary>
    protected void PauseHeartbeat()
    {
      // Does nothing when no heartbeating stream applies, e.g. for a plain USB link.
      SCFBinaryMsgStream heartbeatingStream = GetHeartbeatingStream();
      if (heartbeatingStream != null)
      {
        _heartbeatWasEnabled = heartbeatingStream.IsHeartbeatEnabled;
        heartbeatingStream.IsHeartbeatEnabled = false;
      }
    }

    /// <summary>
    /// Resume the heartbeat
    /// </summary>
    protected void ResumeHeartbeat()
    {
      SCFBinaryMsgStream heartbeatingStream = GetHeartbeatingStream();

      if (heartbeatingStream != null)
      {
        heartbeatingStream.IsHeartbeatEnabled = _heartbeatWasEnabled;
      }
    }

    /// <summary>
    /// Only SCFDeviceInterfaceBase connections are considered. A composite stream yields its TCP
    /// part if that is a binary message stream, else its Bluetooth part; a single stream counts
    /// only if it is not USB.
    /// </summary>
    private SCFBinaryMsgStream GetHeartbeatingStream()
    {
      SCFBinaryMsgStream heartbeatingStream = null;
      SCFDeviceInterfaceBase deviceInterface = this._deviceInterface as SCFDeviceInterfaceBase;
      if (deviceInterface != null)
      {
        SCFCompositeStream compositeStream = deviceInterface.MsgStream as SCFCompositeStream;
        if (compositeStream != null)
        {
          heartbeatingStream = compositeStream.TCPStream as SCFBinaryMsgStream ?? compositeStream.BTStream as SCFBinaryMsgStream;
        }
        else
        {
          if (!deviceInterface.MsgStream.ConnectionType.HasFlag(ConnectionType.USB))
            heartbeatingStream = deviceInterface.MsgStream as SCFBinaryMsgStream;
        }
      }
      return heartbeatingStream;
    }
  }
}
