using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.ENI
{
  public class BBPowApp : StorageApp, IBBPowApp
  {
    /// <summary>
    /// Timeout in milliseconds for every device round trip made by this class.
    /// </summary>
    const int TIMEOUT_DEFAULT = 2000;

    public BBPowApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface)
      : this(parentDevice, deviceInterface, "BBPOWFULL", true)
    {
    }

    /// <summary>
    /// When isSupported is false the command objects are still built, but the message processor is
    /// not attached and no members are registered, so replies never reach them.
    /// </summary>
    public BBPowApp(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, string appName, bool isSupported)
      : base(parentDevice, deviceInterface, appName, isSupported)
    {
      _bbPowAppMsgProc = new BBPowAppMessageProcessor(appName);

      // read-only device properties
      _wavelengthsProp = new ReadOnlyDeviceProperty<IList<int>>("Wavelengths", "GetWavelengths", _deviceInterface);
      _powerRangeProp = new ReadOnlyDeviceProperty<Range<double>>("PowerRange", "PowerRange", _deviceInterface);
      _wavelengthRangeProp = new ReadOnlyDeviceProperty<Range<int>>("WavelengthRange", "WavelengthRange", _deviceInterface);
      _addWavelengthCmd = new DeviceCommand<int>("AddWavelength", _deviceInterface);
      _removeWavelengthCmd = new DeviceCommand<int>("RemoveWavelength", _deviceInterface);
      _wavelengthRefsProp = new ReadOnlyDeviceProperty<IDictionary<int, double>>("WavelengthReferences", "GetWavelengthReferences", _deviceInterface);
      _wavelengthLimitsProp = new ReadOnlyDeviceProperty<IDictionary<int, double>>("WavelengthLimits", "GetWavelengthLimits", _deviceInterface);
      _wavelengthVisibilitiesProp = new ReadOnlyDeviceProperty<IDictionary<int,bool>>("WavelengthVisibilities", "GetWavelengthVisibilities", _deviceInterface);
      _setWavelengthRefCmd = new DeviceCommand<Tuple<int, double>>("SetWavelengthReference", _deviceInterface);
      _setWavelengthLimitCmd = new DeviceCommand<Tuple<int, double>>("SetWavelengthLimit", _deviceInterface);
      _setWavelengthVisibilityCmd = new DeviceCommand<Tuple<int, bool>>("SetWavelengthVisibility", _deviceInterface);

      _getReadingFunc = new DeviceFunction<BBPowReading, StorageName>("GetBBPowReading", _deviceInterface);

      if (isSupported)
      {
        deviceInterface.AddMessageProcessor(_bbPowAppMsgProc);
        RegisterAllMembers(typeof(BBPowApp));

        if (parentDevice != null)
          parentDevice.RegisterForErrorInfo(this, typeof(BBPowApp));
      }
    }

    /// <summary>
    /// The logger name follows the app name; any other name falls back to the base logger name.
    /// </summary>
    protected override string GetLoggerName()
    {
      if (Name == "BBPOW")
        return "BBPowApp";
      if (Name == "BBPOWFULL")
        return "BBPowFullApp";

      return base.GetLoggerName();
    }

    public Range<int> WavelengthRange
    {
      get
      {
        // The range is fetched from the device only until the property holds a value; later reads
        // use the cached value with no round trip. If the fetch fails, Value is returned as is,
        // and callers skip their range check when it is null.
        if (!_wavelengthRangeProp.ValueInitialized) // update the value of the _wavelengthRangeProp local variable
        {
          Range<int> wr;
          _wavelengthRangeProp.GetValue(TIMEOUT_DEFAULT, out wr);
        }

        return _wavelengthRangeProp.Value;
      }
    }

    public Range<double> PowerRange
    {
      get
      {
        if (!_powerRangeProp.ValueInitialized)  // update the value of the _powerRangeProp local variable
        {
          Range<double> pr;
          _powerRangeProp.GetValue(TIMEOUT_DEFAULT, out pr);
        }

        return _powerRangeProp.Value;
      }
    }

    public IList<int> GetWavelengths()
    {
      // The processor keeps only the even positions of the reply, so callers get wavelengths
      // without the power values.
      IList<int> value; // format "WLen1,Power1[,WLen2,Power2[,...[,WLenN,PowerN]]]"
      _wavelengthsProp.GetValue(TIMEOUT_DEFAULT, out value);

      return value;
    }

    /// <summary>
    /// A wavelength outside the device range throws before anything is sent. A false return means
    /// the device answered with an error, read from LastErrorCached.
    /// </summary>
    public bool AddWavelength(int value)
    {
      // verify that the wavelength is in the WavelengthRange
      if (WavelengthRange != null)
      {
        if (!WavelengthRange.ContainsValue(value))
          throw new ArgumentOutOfRangeException("value", string.Format("{0} is not in the valid wavelength range {1}", value, WavelengthRange));
      }

      _addWavelengthCmd.Execute(value);

      // check if error response has been received
      return (LastErrorCached == ErrorInfo.NoError);
    }

    public bool RemoveWavelength(int value)
    {
      _removeWavelengthCmd.Execute(value);

      // check if error response has been received
      return (LastErrorCached == ErrorInfo.NoError);
    }

    public IDictionary<int, double> GetWavelengthReferences()
    {
      IDictionary<int, double> value; // format "Wlen1,Ref1[,WLen2,Ref2[,...[,WLenN,RefN]]]" // Reference is an absolute value in dBm
      _wavelengthRefsProp.GetValue(TIMEOUT_DEFAULT, out value);

      return value;
    }

    /// <summary>
    /// Both the reference and the limit are checked against PowerRange before sending. An
    /// out-of-range value throws instead of returning false.
    /// </summary>
    public bool SetWavelengthReference(int wavelength, double reference)
    {
      // verify that the wavelength is in the WavelengthRange and that the reference is in the PowerRange
      if (WavelengthRange != null)
      {
        if (!WavelengthRange.ContainsValue(wavelength))
          throw new ArgumentOutOfRangeException("wavelength", string.Format("{0} is not in the valid wavelength range {1}", wavelength, WavelengthRange));
      }
      if (PowerRange != null)
      {
        if (!PowerRange.ContainsValue(reference))
          throw new ArgumentOutOfRangeException("reference", string.Format("{0} is not in the valid power range {1}", reference, PowerRange));
      }

      _setWavelengthRefCmd.Execute(new Tuple<int, double>(wavelength, reference));

      // check if error response has been received
      return LastErrorCached == ErrorInfo.NoError;
    }

    public IDictionary<int, double> GetWavelengthLimits()
    {
      IDictionary<int, double> value; // format "Wlen1,Lmt1[,WLen2,Lmt2[,...[,WLenN,LmtN]]]" // Limit in dB
      _wavelengthLimitsProp.GetValue(TIMEOUT_DEFAULT, out value);
      return value;
    }

    public bool SetWavelengthLimit(int wavelength, double limit)
    {
      // verify that the wavelength is in the WavelengthRange and that the limit is in the PowerRange
      if (WavelengthRange != null)
      {
        if (!WavelengthRange.ContainsValue(wavelength))
          throw new ArgumentOutOfRangeException("wavelength", string.Format("{0} is not in the valid wavelength range {1}", wavelength, WavelengthRange));
      }
      if (PowerRange != null)
      {
        if (!PowerRange.ContainsValue(limit))
          throw new ArgumentOutOfRangeException("limit", string.Format("{0} is not in the valid power range {1}", limit, PowerRange));
      }

      _setWavelengthLimitCmd.Execute(new Tuple<int, double>(wavelength, limit));

      // check if error response has been received
      return LastErrorCached == ErrorInfo.NoError;
    }

    public IDictionary<int, bool> GetWavelengthVisibilities()
    {
      IDictionary<int, bool> value; // format "Wlen1,Vis1[,WLen2,Vis2[,...[,WLenN,VisN]]]"
      _wavelengthVisibilitiesProp.GetValue(TIMEOUT_DEFAULT, out value);
      return value;
    }

    public bool SetWavelengthVisibility(int wavelength, bool isVisible)
    {
      // verify that the wavelength is in the WavelengthRange
      if (WavelengthRange != null && !WavelengthRange.ContainsValue(wavelength))
      {
        throw new ArgumentOutOfRangeException("wavelength", string.Format("{0} is not in the valid wavelength range {1}", wavelength, WavelengthRange));
      }

      _setWavelengthVisibilityCmd.Execute(new Tuple<int,bool>(wavelength, isVisible));

      // check if error response has been received
      return LastErrorCached == ErrorInfo.NoError;
    }

    /// <summary>
    /// Combines values from the "getters" of the individual properties into an OPMWavelengthTable object
    /// </summary>
    /// <returns></returns>
    public OPMWavelengthTable GetWavelengthTable()
    {
      // get the individual tables
      var wavelengths = GetWavelengths();
      var refs        = GetWavelengthReferences();
      var limits      = GetWavelengthLimits();
      var visibilities= GetWavelengthVisibilities();

      // The table is always sorted ascending, whatever order the device reports.
      OPMWavelengthTable table = new OPMWavelengthTable(wavelengths.OrderBy(i => i));

      // now fill in the references, limits and visibilities
      var wavelengthDict = table.Wavelengths.ToDictionary(w => w.Wavelength);
      // Indexing throws KeyNotFoundException if the device tables disagree, e.g. 1310 is in the
      // wavelength list but has no entry in the reference table.
      foreach (var wlen in wavelengths)
      {
        OPMWavelengthSettings settings = wavelengthDict[wlen];
        settings.Reference = refs[wlen];
        settings.Limit = limits[wlen];
        settings.IsVisible = visibilities[wlen];
      }

      return table;
    }

    /// <summary>
    /// Decomposes an OPMWavelengthTable object into individual calls to setters for the wavelengths, references, limits and visibilities
    /// </summary>
    /// <param name="table"></param>
    /// <returns></returns>
    public bool SetWavelengthTable(OPMWavelengthTable table)
    {
      if (table == null)
        throw new ArgumentNullException("table");

      // Read before anything is added, so wavelengths added below are never in the removal list.
      var existingWavelengths = GetWavelengths();

      // we have to call AddWavelength first before we can set references, limits, and visibility
      bool value = true;
      // For each wavelength the add comes first, then its settings. A false result does not stop
      // the loop: results are combined with &=, so one failure makes the whole call return false.
      // A range exception aborts midway and leaves the device partly updated.
      foreach (OPMWavelengthSettings settings in table.Wavelengths)
      {
        int wlen = settings.Wavelength;
        value &= AddWavelength(wlen);
        value &= SetWavelengthReference(wlen, settings.Reference);
        value &= SetWavelengthLimit(wlen, settings.Limit);
        value &= SetWavelengthVisibility(wlen, settings.IsVisible);
      }

      // remove the left over wavelengths
      var toRemove = existingWavelengths.Except(table.Wavelengths.Select(w => w.Wavelength)).ToList();
      foreach (int wlen in toRemove)
      {
        value &= RemoveWavelength(wlen);
      }

      return value;
    }

    /// <summary>
    /// Reads the stored result from the instrument. The SelectedProjectName is used for the Project argument.
    /// </summary>
    public BBPowReading GetReading(StorageName name)
    {
      // A null project is filled from SelectedProjectName before the query is built.
      if (name.Project == null)
        name.Project = SelectedProjectName;

      BBPowReading value;
      bool success = _getReadingFunc.ExecuteAndWait(TIMEOUT_DEFAULT, out value, name);

      // set the project name, fiber ID, and storage ID
      if (success && value != null)
      {
        // Project, fibre and internal ID are copied from the request, not parsed from the reply.
        value.ProjectName = name.Project;
        value.FiberID = name.FiberID;
        value.InternalID = name.InternalID;
        return value;
      }
      else
      {
        // Logged as a time-out even when the device answered but no reading was produced.
        string str = string.Format("Timed out getting reading for storage name \"{0}\"", name.ToString());
        Logger.Warn(str);
        return null;
      }
    }

    /// <summary>
    /// Reads the stored results given the specified Project. Returns an N x 1 list of BBPowReadings (one per fiber stored in the Project)
    /// </summary>
    public IList<BBPowReading> GetReadings(string projectName)
    {
      // Stops at the first failed reading and returns the readings gathered so far; later fibres
      // are not tried.
      var storageNames = GetStorageNames(projectName);
      var readings = new List<BBPowReading>();
      foreach (var name in storageNames)
      {
        var reading = GetReading(name);
        if (reading == null)
          break; // timed out

        readings.Add(reading);
      }

      return readings;
    }

    #region Dispose support

    /// <summary>
    /// The processor is removed before the interface is detached.
    /// </summary>
    public void Dispose()
    {
      _eniDevInt.RemoveMessageProcessor(_bbPowAppMsgProc);
      DetatchDeviceInterface();
    }

    #endregion

    #region Private fields

    private BBPowAppMessageProcessor _bbPowAppMsgProc;

    private ReadOnlyDeviceProperty<Range<double>> _powerRangeProp;
    private ReadOnlyDeviceProperty<Range<int>> _wavelengthRangeProp;
    private ReadOnlyDeviceProperty<IList<int>> _wavelengthsProp;
    private DeviceCommand<int> _addWavelengthCmd;
    private DeviceCommand<int> _removeWavelengthCmd;
    private ReadOnlyDeviceProperty<IDictionary<int, double>> _wavelengthRefsProp;
    private ReadOnlyDeviceProperty<IDictionary<int, double>> _wavelengthLimitsProp;
    private ReadOnlyDeviceProperty<IDictionary<int, bool>> _wavelengthVisibilitiesProp;
    private DeviceCommand<Tuple<int, double>> _setWavelengthRefCmd;
    private DeviceCommand<Tuple<int, double>> _setWavelengthLimitCmd;
    private DeviceCommand<Tuple<int, bool>> _setWavelengthVisibilityCmd;

    private DeviceFunction<BBPowReading, StorageName> _getReadingFunc;

    #endregion

  }
}
