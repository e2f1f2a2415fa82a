using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.ENI
{
  /// <summary>
  /// Host for one instrument. It exposes identity, calibration and firmware properties, creates and
  /// caches test-app objects, and logs the error state after each command runs.
  /// </summary>
  public class ENIDeviceHost : DeviceHostBase, IDisposable, IENIDeviceHost, IDiscoverable
  {
    // Used for standard "GetValue" methods on the ENI properties
    public const int DEFAULT_TIME_OUT = 500;

    protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(ENIDeviceHost));

    /// <summary>
    /// Numbers are given as pairs for HardwareID, and the trailing comments show the same values in
    /// hex.
    /// </summary>
    public static readonly HardwareID[] HARDWARE_IDS = 
    {
      new HardwareID(1317, 42151),	//  INI FAP : PID 05 25, VID A4 A7
      new HardwareID(5518, 2053),		//  FTR APP : PID 15 8E, VID 08 05
    };
  
    public ENIDeviceHost(ENIDeviceInterface deviceInterface)
      : base(deviceInterface)
    {
      _deviceAppMap = new Dictionary<string, DeviceAppBase>();
      _adHocCommand = new DeviceCommand<string>("AdHocCommand", _deviceInterface);
      _adHocQuery   = new DeviceFunction<string, string>("AdHocQuery", _deviceInterface);
        _instName     = new ReadOnlyDeviceProperty<string>("InstrumentName", "InstrumentName", _deviceInterface);
      _serialNumber = new ReadOnlyDeviceProperty<string>("SerialNumber","SerialNumber", _deviceInterface);
      _firmwareVersion = new ReadOnlyDeviceProperty<string>("FirmwareVersion", "FirmwareVersion", _deviceInterface);
      _hardwareAssembly = new ReadOnlyDeviceProperty<string>("HardwareAssembly", "HardwareAssembly", _deviceInterface);
      _hardwareVersion = new ReadOnlyDeviceProperty<string>("HardwareVersion", "HardwareVersion", _deviceInterface);
      _macAddress      = new ReadOnlyDeviceProperty<string>("MacAddress", "MacAddress", _deviceInterface);
      _mfgDate = new ReadOnlyDeviceProperty<DateTime>("ManufactureDate", "ManufactureDate", _deviceInterface);
      _calDate = new ReadOnlyDeviceProperty<DateTime>("CalibrationDate", "CalibrationDate", _deviceInterface);
      _lastError = new ReadOnlyDeviceProperty<ErrorInfo>("LastError", "LastError", _deviceInterface);

      // Setup some DeviceApp related members we need to intercept
      _deviceAppNamesProp = new ReadOnlyDeviceProperty<IEnumerable<string>>("SupportedAppTypes", "SupportedAppTypes", _deviceInterface);
      _selectedAppName = new ENIDeviceProperty<string>("SelectedAppName", "SelectedAppName", _deviceInterface);
      _visibleAppName = new ENIDeviceProperty<string>("VisibleAppName", "VisibleAppName", _deviceInterface);
      _doScreenShotCmd = new DeviceCommand("DoScreenShot", _deviceInterface);
      _lastScreenShot = new ReadOnlyDeviceProperty<Image>("LastScreenShot", "LastScreenShot", _deviceInterface);
      _linkedAppTable = new ReadOnlyDeviceProperty<IDictionary<CaseInsensitiveString, bool>>("LinkedAppTable", "LinkedAppTable", _deviceInterface);
      // Every device member has to be created before the two registration calls below, because
      // those calls find members through reflection over instance fields and skip fields that are
      // still null.
      _pcmConnect = new DeviceCommand("PCMConnect", _deviceInterface);

      // Register all device members
      RegisterAllMembers(typeof(ENIDeviceHost));

      // Make sure we catch any command failures
      RegisterForErrorInfo(this, typeof(ENIDeviceHost));

      // If we didn't attach an already connected interface, do it now
      if (!_deviceInterface.IsConnected)
      {
        _deviceInterface.Connect();
      }
    }

    #region Common Members
    private ErrorInfo _lastErrorCached = ErrorInfo.NoError;

    // Command members
    private readonly DeviceCommand<string> _adHocCommand;
    private readonly DeviceFunction<string, string> _adHocQuery;
    private readonly ReadOnlyDeviceProperty<string> _instName;
    private readonly ReadOnlyDeviceProperty<string> _serialNumber;
    private readonly ReadOnlyDeviceProperty<string> _firmwareVersion;
    private readonly ReadOnlyDeviceProperty<string> _hardwareAssembly;
    private readonly ReadOnlyDeviceProperty<string> _hardwareVersion;
    private readonly ReadOnlyDeviceProperty<string> _macAddress;
    private readonly ReadOnlyDeviceProperty<DateTime> _mfgDate;
    private readonly ReadOnlyDeviceProperty<DateTime> _calDate;
    private readonly ReadOnlyDeviceProperty<ErrorInfo> _lastError;

    protected internal void RegisterForErrorInfo(DeviceHostBase devHost, Type compileTimeType)
    {
      foreach (FieldInfo finfo in compileTimeType.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic))
      {
        if (typeof(DeviceMemberBase).IsAssignableFrom(finfo.FieldType))
        {
          DeviceMemberBase member = finfo.GetValue(devHost) as DeviceMemberBase;
          
          if (member != null)
          {
            member.Executed += OnCommandExecuted;
          }
        }
      }
    }
    public void DetatchDeviceInterface()
    {
      base.DetatchDeviceInterface();
    }
    public void SendCommand(string cmd)
    {
      _adHocCommand.Execute(cmd);
    }

    public string SendQuery(string query, int timeout)
    {
      string value;
      // The int timeout is cast to WaitTimeOut. On a timeout, value is whatever ExecuteAndWait
      // leaves in it.
      _adHocQuery.ExecuteAndWait((WaitTimeOut)timeout, out value, query);
      return value;
    }

    #region IENIDeviceHost Members

    /// <summary>
    /// Both a failed read and a null reply are stored as ErrorInfo.Unknown, so callers cannot tell
    /// a timeout from an empty answer.
    /// </summary>
    public ErrorInfo GetLastError(int timeout = 5000)
    {
      ErrorInfo value;
      if (_lastError.GetValue(timeout, out value))
      {
        _lastErrorCached = value ?? ErrorInfo.Unknown;
      }
      else
      {
        _lastErrorCached = ErrorInfo.Unknown;
      }
      return _lastErrorCached;
    }

    public bool IsConnected
    {
      get { return _deviceInterface.IsConnected; }
    }

    public object ConnectionPathID
    {
      get { return _deviceInterface.ConnectionPathID; }
    }

    // All simple properties

    public string Model
    {
      // The device is queried only until a value has been initialized; after that the cached Value
      // is returned. On a timeout the default Value is returned, and the query is tried again on
      // the next call.
      get 
      { 
        // If we haven't retrieved the value yet, do it now with default timeout.
        if (!_instName.ValueInitialized)
        {
          string val;
          _instName.GetValue(DEFAULT_TIME_OUT, out val);
        }
        return _instName.Value;
      }
    }

    public string SerialNumber
    {
      get     {     
        // If we haven't retrieved the value yet, do it now with default timeout.
        if (!_serialNumber.ValueInitialized)
        {
          string val;
          _serialNumber.GetValue(DEFAULT_TIME_OUT, out val);
        }
        return _serialNumber.Value;
      }
    }

    public string FirmwareVersion
    {
      get
      {
        // If we haven't retrieved the value yet, do it now with default timeout.
        if (!_firmwareVersion.ValueInitialized)
        {
          string val;
          _firmwareVersion.GetValue(DEFAULT_TIME_OUT, out val);
        }
        return _firmwareVersion.Value;
      }
    }

    public string HardwareAssembly
    {
      get
      {
        // If we haven't retrieved the value yet, do it now with default timeout.
        if (!_hardwareAssembly.ValueInitialized)
        {
          string val;
          _hardwareAssembly.GetValue(DEFAULT_TIME_OUT, out val);
        }
        return _hardwareAssembly.Value;
      }
    }


    public string HardwareVersion
    {
      get
      {
        // If we haven't retrieved the value yet, do it now with default timeout.
        if (!_hardwareVersion.ValueInitialized)
        {
          string val;
          _hardwareVersion.GetValue(DEFAULT_TIME_OUT, out val);
        }
        return _hardwareVersion.Value;
      }
    }

    public string MacAddress
    {
      get
      {
        // If we haven't retrieved the value yet, do it now with default timeout.
        if (!_macAddress.ValueInitialized)
        {
          string val;
          _macAddress.GetValue(DEFAULT_TIME_OUT, out val);
        }
        return _macAddress.Value;
      }
    }

    public DateTime ManufactureDate
    {
      get
      {
        // If we haven't retrieved the value yet, do it now with default timeout.
        if (!_mfgDate.ValueInitialized)
        {
          DateTime val;
          _mfgDate.GetValue(DEFAULT_TIME_OUT, out val);
        }
        return _mfgDate.Value;
      }
    }

    public DateTime CalibrationDate
    {
      get
      {
        // If we haven't retrieved the value yet, do it now with default timeout.
        if (!_calDate.ValueInitialized)
        {
          DateTime val;
          _calDate.GetValue(DEFAULT_TIME_OUT, out val);
        }
        return _calDate.Value;
      }
    }

    // DeviceApp related members
    #region DeviceApp related methods

    // Contains the names of all the "known" app names at the time this
    // object was created... so the collection is suitable to make decisions
    // about what one should expect.  If the device app names are updated
    // against the instrument, this collection is not updated.
    private ReadOnlyCollection<string> _deviceAppNames;
    public ReadOnlyCollection<string> DeviceAppNames
    {
      get
      {
        if (_deviceAppNames == null)
        {
          // Make sure we've already retrieved the device app names
          if (!_deviceAppNamesProp.ValueInitialized)
          {
            IEnumerable<string> names;
            _deviceAppNamesProp.GetValue(DEFAULT_TIME_OUT, out names);
          }

          // A copy is taken so later refreshes of the property do not change this collection.
          if (_deviceAppNamesProp.Value == null)
          {
            return new ReadOnlyCollection<string>(new List<string>());
          }
          _deviceAppNames = new ReadOnlyCollection<string>(
            new List<string>(_deviceAppNamesProp.Value)
            );
        }
        return _deviceAppNames;
      }
    }

    // Returns the AppName for the Selected App via proper call to device
    public string GetSelectedAppName()
    {
      string value;
      if (_selectedAppName.GetValue(DEFAULT_TIME_OUT, out value))
      {
        return value;
      }
      // "Unknown" is returned when the read fails or times out, so it cannot be told apart from an
      // app that is really named "Unknown".
      return "Unknown";
    }

    // Set the Device's Selected App
    public bool SetSelectedAppName(string appName)
    {
      return _selectedAppName.SetValue(DEFAULT_TIME_OUT, appName);
    }

    // Returns the AppName for the Visible App via proper call to device
    public string GetVisibleAppName()
    {
      string value;
      if (_visibleAppName.GetValue(DEFAULT_TIME_OUT, out value))
      {
        return value;
      }
      return "Unknown";
    }

    // Set the Device's Visible App
    public bool SetVisibleAppName(string appName)
    {
      return _visibleAppName.SetValue(DEFAULT_TIME_OUT, appName);
    }

    // Get the App by name
    public DeviceAppBase GetApp(string appName)
    {
      // Make sure we've already go the list of device apps
      if (DeviceAppNames.FirstOrDefault(n => MiscUtils.EqualsIgnoreCase(n, appName)) == null)
      {
        return null;
      }

      // Get the already constructed device app
      DeviceAppBase app;
      if(_deviceAppMap.ContainsKey(appName))
      {
        app = _deviceAppMap[appName];
      }
      else
      {
        app = GetNewDeviceApp(appName);
        _deviceAppMap[appName] = app;
      }
      return app;
    }

    IDeviceApp IENIDeviceHost.GetApp(string appName)
    {
      return GetApp(appName);
    }

    protected virtual DeviceAppBase GetNewDeviceApp(string appName)
    {
      bool isKnown = KnownDeviceApps.All.FirstOrDefault(n => MiscUtils.EqualsIgnoreCase(n, appName)) != null;

      // Each group of names shares one app class. Any other name falls back to the generic
      // DeviceAppBase, and TIER1 and TIER1MFR take their names from their own classes.
      switch(appName.ToUpper())
      {
        case "PON":
        case "XGPON":
          return new PONApp(this, (ENIDeviceInterface)_deviceInterface, appName, isKnown);
        case "BBPOW":
        case "BBPOWFULL":
          return new BBPowApp(this, (ENIDeviceInterface)_deviceInterface, appName, isKnown);
        case "MSCOPE":
        case "PCM":
          return new MScopeApp(this, (ENIDeviceInterface)_deviceInterface, appName, isKnown);
        case "LOSS":
        case "RETURNLOSS":
          return new LossApp(this, (ENIDeviceInterface)_deviceInterface, appName, isKnown);
        case "TIER1":
          return new Tier1App(this, (ENIDeviceInterface)_deviceInterface, isKnown);
        case "TIER1MFR":
          return new Tier1MFRApp(this, (ENIDeviceInterface)_deviceInterface, isKnown);
        default:
          return new DeviceAppBase(this, (ENIDeviceInterface)_deviceInterface, appName, isKnown);
      }
    }
    
    private readonly IDictionary<string, DeviceAppBase> _deviceAppMap;
    #endregion

    private ReadOnlyCollection<IStorageApp> _storageApps;
    public ReadOnlyCollection<IStorageApp> StorageApps
    {
      get
      {
        if (_storageApps == null)
        {
          List<IStorageApp> apps = new List<IStorageApp>();
          // Intersect compares names with their case intact, so an app counts only when its name
          // matches KnownDeviceApps.StorageApps exactly.
          foreach (var an in DeviceAppNames.Intersect(KnownDeviceApps.StorageApps))
          {
            var app = GetApp(an) as IStorageApp;
            if (app != null)
              apps.Add(app);
          }
          _storageApps = new ReadOnlyCollection<IStorageApp>(apps);
        }
        return _storageApps;
      }
    }

    public bool DoScreenShot()
    {
      // Send the screen shot command to the device app...
      _doScreenShotCmd.Execute();

      // Check communication event for a possible error...
      ErrorInfo err = GetLastError(5000);
      // A screenshot counts as successful only if the device's last error is the non-modal info
      // level; no error at all counts as failure.
      return err != null && err.Level == ErrorInfo.Levels.NON_MODAL_INFO;
    }

    public Image GetLastScreenShot()
    {
      // Request the image
      Image screenShot;
      // Uses five times the default timeout, 2500 ms, because image transfers take longer than
      // other replies.
      if (_lastScreenShot.GetValue(DEFAULT_TIME_OUT*5, out screenShot))
      {
        return screenShot;
      }
      return null;
    }

    public IDictionary<CaseInsensitiveString, bool> GetLinkedAppTable()
    {
      IDictionary<CaseInsensitiveString, bool> appTable;
      if (_linkedAppTable.GetValue(DEFAULT_TIME_OUT, out appTable))
      {
        return appTable;
      }
      return null;
    }

    public bool PCMConnect()
    {
      // Case-sensitive check. The command is only sent; the return value says it was sent, not
      // that the device accepted it.
      if (DeviceAppNames.Contains("PCM"))
      {
        _pcmConnect.Execute();
        return true;
      }
      return false;
    }

    #region IDisposable Members

    public void Dispose()
    {
      // Implement IDisposable by simply disposing the device interface...
      _deviceInterface.Dispose();
    }

    #endregion
    #endregion
    #endregion

    #region Command Error Handling
    // Command members
    private readonly ENIDeviceProperty<string> _selectedAppName;
    private readonly ENIDeviceProperty<string> _visibleAppName;
    private readonly DeviceCommand _doScreenShotCmd;
    private readonly ReadOnlyDeviceProperty<Image> _lastScreenShot;
    private readonly ReadOnlyDeviceProperty<IDictionary<CaseInsensitiveString, bool>> _linkedAppTable;
    private readonly ReadOnlyDeviceProperty<IEnumerable<string>> _deviceAppNamesProp;
    private readonly DeviceCommand _pcmConnect;

    private void OnCommandExecuted(object sender, ExecutedEventArgs e)
    {
      // PCMConnect is excluded from error logging, and so is _lastError itself further down,
      // because fetching the last error after reading _lastError would loop back into this
      // handler.
      if (sender == _pcmConnect)
      {
        // No error codes on PCMConnect when we get PCM LINK events
        return;
      }
      if (e.TimedOut)
      {
        // Log if the command timed-out...
        var member = sender as DeviceMemberBase;
        // memberName is needed only when member is not null, so the TryToString branch never
        // reaches the log.
        string memberName = member != null ? member.MessageType.ToString() : MiscUtils.TryToString(sender);

        if (member != null)
        {
          Logger.Warn("Query on member \"{0}\" timed out after \"{1}\" ms", memberName, e.WaitTimeOut);
        }
      }
      else if (sender != _lastError)
      {
        // Otherwise, try to retrieve the specific error
        // condition and log it if required.
        LogLastError(sender);
      }
    }

    protected internal void LogLastError(object cause = null)
    {
      try
      {
        ErrorInfo error = GetLastError();
        // Errors at the NoError and Unknown levels are not logged, and neither are failed reads,
        // which arrive as Unknown. The catch keeps a logging failure from reaching the event
        // raiser.
        if (error != ErrorInfo.NoError && error != ErrorInfo.Unknown)
        {
          var member = cause as DeviceMemberBase;
          if (member != null)
          {
            Logger.Warn("Call to member \"{0}\" resulted in error code \"{1}\"",
              member.MessageType, error);
          }
          else
          {
            Logger.Warn(error.ToString());
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Caught exception trying to log last error!", ex);
      }
    }

    public ErrorInfo LastErrorCached
    {
      get { return _lastErrorCached; }
    }

    #endregion

    #region IAppSupport interface wrappers

    private ENIDeviceInfo _deviceInfo = null;
    public IENIDeviceInfo GetDeviceInfo()
    {
      if(_deviceInfo == null)
      {
        _deviceInfo = new ENIDeviceInfo();
        _deviceInfo.Model = this.Model;
        _deviceInfo.SerialNumber = this.SerialNumber;
        
        // The version is read once and cached. A leading 'V', 'v' or space is removed, and "0.0"
        // is used when no value is read. Text that is not in numeric dotted form, for example
        // "1.2b" or "5", leaves the version null, which the reports show as "NA".
        string fwString = "0.0";
        if(this.FirmwareVersion != null)
        {
          fwString = this.FirmwareVersion.TrimStart('V', 'v', ' ');
        }
        _deviceInfo.FirmwareVersion = fwString.TryParseVersion();

        _deviceInfo.CalibrationDate = this.CalibrationDate;
        _deviceInfo.HardwareAssembly = this.HardwareAssembly;
        _deviceInfo.HardwareVersion = this.HardwareVersion;
        _deviceInfo.MacAddress = this.MacAddress;
        _deviceInfo.ManufactureDate = this.ManufactureDate;
      }

      return _deviceInfo;
    }

    private AppSupport _appSupport = null;
    public IAppSupport GetAppSupport()
    {
      if(_appSupport == null)
      {
        _appSupport = new AppSupport();
        // Matching is case-sensitive, unlike GetApp, and names not listed leave every flag false.
        // Like DeviceAppNames, the result is never refreshed.
        foreach(string appSupported in this.DeviceAppNames)
        {
          switch(appSupported)
          {
            case "PCM":
              _appSupport.PCM = true;
              break;
            case "BBPOW":
            case "BBPOWFULL":
              _appSupport.BBPow = true;
              break;
            case "PON":
            case "XGPON":
              _appSupport.PON = true;
              break;
            case "LOSS":
              _appSupport.Loss = true;
              break;
            case "RETURNLOSS":
              _appSupport.ReturnLoss = true;
              break;
            case "TIER1":
              _appSupport.Tier1 = true;
              break;
            case "TIER1MFR":
              _appSupport.Tier1MFR = true;
              break;
          }
        }
      }
      return _appSupport;
    }

    #endregion
  }
}
