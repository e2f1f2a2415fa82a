/*
 * Translates named interface messages into text commands for the device, and parses the device's
 * text replies back into typed payloads. Every command starts with ":" plus the app name. The
 * wavelength range and the power range each need two replies. The minimum reply is kept in a field
 * until the matching maximum reply arrives, and only then is a single Range message sent on. Table
 * queries come back as comma-separated lists and become a list or a dictionary keyed by
 * wavelength.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.ENI
{
  public class BBPowAppMessageProcessor : MessageProcessorBase
  {
    /// <summary>
    /// Default constructor.  Assumes app name of "BBPOWFULL"
    /// </summary>
    public BBPowAppMessageProcessor()
      : this("BBPOWFULL")
    {
    }

    public BBPowAppMessageProcessor(string appName)
      : base(appName)
    {
      // With appName "BBPOW" the prefix is ":BBPOW". Automatic prepending is off; instead the
      // prefix is written by hand into every command string built below.
      _appPrefix = ":" + appName;
      AutoPrependAppPrefix = false;
    }

    /// <summary>
    /// Both constructors reach the one at 388, which always replaces this initial value.
    /// </summary>
    string _appPrefix = ":BBPOWFULL";
    /// <summary>
    /// These hold a range minimum between its reply and the maximum reply. They stay set after a
    /// range is sent, so a later maximum reply alone reuses the old minimum.
    /// </summary>
    int? _wavelengthMin;
    double? _powerRangeMin;

    #region Implementation of MessageProcessorBase

    /// <summary>
    /// Leaves deviceMsgString null for unknown message types and when the payload is not of the
    /// expected type, so nothing is sent in those cases.
    /// </summary>
    protected override void ProcessOutputMessage(string msgType, object payload, out string deviceMsgString, out bool isQuery)
    {
      deviceMsgString = null;
      isQuery = false;

      switch (msgType)
      {
        // output - wavelength range and power range each send a min and a max query;
        // the queries are passed back as message names so that the responses can be recognized
        case "WavelengthRange":
          // Both queries are sent directly, and deviceMsgString stays null. Each is named by its
          // query text without the "?", which is exactly the msgType that ProcessInputMessage
          // tests for the reply. The MIN query goes first so its reply can be stored before MAX is
          // handled.
          SendDeviceMessage(_appPrefix + ":DEV:DATA:WLEN:MIN", _appPrefix + ":DEV:DATA:WLEN:MIN?", true);
          SendDeviceMessage(_appPrefix + ":DEV:DATA:WLEN:MAX", _appPrefix + ":DEV:DATA:WLEN:MAX?", true);
          break;

        case "PowerRange":
          SendDeviceMessage(_appPrefix + ":DEV:DATA:POW:VAL:MIN", _appPrefix + ":DEV:DATA:POW:VAL:MIN?", true);
          SendDeviceMessage(_appPrefix + ":DEV:DATA:POW:VAL:MAX", _appPrefix + ":DEV:DATA:POW:VAL:MAX?", true);
          break;

        // output - Wavelengths
        case "GetWavelengths":
          isQuery = true;
          deviceMsgString = _appPrefix + ":SENS:WLEN:TBL?";
          break;

        // input-output
        case "AddWavelength":
          if (payload is int)
          {
            int value = (int)payload;
            // The wavelength is written twice. For example, 1310 gives
            // ":BBPOWFULL:SENS:WLEN:TBL:ADD 1310,1310".
            deviceMsgString = _appPrefix + string.Format(":SENS:WLEN:TBL:ADD {0},{0}", value);
          }
          break;

        // input-output
        case "RemoveWavelength":
          if (payload is int)
          {
            int value = (int)payload;
            deviceMsgString = _appPrefix + string.Format(":SENS:WLEN:TBL:DEL {0}", value);
          }
          break;

        // output
        case "GetWavelengthReferences":
          isQuery = true;
          deviceMsgString = _appPrefix + ":SENS:WLEN:TBL:REF?";
          break;

        // input-output  formatted as Tuple<int, double> where int is the wavelength, and double value is the reference
        case "SetWavelengthReference":   // format "wlen,ref"
          var wavelengthRef = payload as Tuple<int, double>;  // format "wlen,ref"
          if (wavelengthRef != null)
          {
            // InvariantCulture keeps "." as the decimal point whatever the machine locale is. For
            // example, (1550, -3.5) gives "...:REF:DATA 1550,-3.5".
            deviceMsgString = _appPrefix + string.Format(CultureInfo.InvariantCulture, ":SENS:WLEN:TBL:REF:DATA {0},{1}", wavelengthRef.Item1, wavelengthRef.Item2);
          }
          break;

        // output
        case "GetWavelengthLimits":
          isQuery = true;
          deviceMsgString = _appPrefix + ":SENS:WLEN:TBL:LMT?";
          break;

        // input-output formatted as Tuple<int, double> where int is the wavelength, and double value is the limit in dB
        case "SetWavelengthLimit":
          var wavelengthLimit = payload as Tuple<int, double>;  // format "wlen,lmt"
          if (wavelengthLimit != null)
          {
            deviceMsgString = _appPrefix + string.Format(CultureInfo.InvariantCulture, ":SENS:WLEN:TBL:LMT:DATA {0},{1}", wavelengthLimit.Item1, wavelengthLimit.Item2);
          }
          break;

        // output
        case "GetWavelengthVisibilities":
          isQuery = true;
          deviceMsgString = _appPrefix + ":SENS:WLEN:TBL:SHOW?";
          break;

        // input-output formatted as Tuple<int, bool> where int is the wavelength, and bool value is visibility of wavelength in GUI
        case "SetWavelengthVisibility":
          var wavelengthVis = payload as Tuple<int, bool>;  // format "wlen,show"
          if (wavelengthVis != null)
          {
            // The visibility is sent as 1 or 0, for example (1625, true) gives "...:SHOW:DATA
            // 1625,1".
            deviceMsgString = _appPrefix + string.Format(":SENS:WLEN:TBL:SHOW:DATA {0},{1}", wavelengthVis.Item1, wavelengthVis.Item2 ? "1" : "0");
          }
          break;

        // output-input
        case "GetBBPowReading":
          isQuery = true;
          // This is a direct cast, so a payload of another type throws InvalidCastException. The
          // three fields are each sent in double quotes.
          StorageName sn = (StorageName)payload;
          deviceMsgString = _appPrefix + string.Format(":STOR:RD? \"{0}\",\"{1}\",\"{2}\"", sn.Project, sn.FiberID, sn.InternalID);
          break;
      }
    }

    /// <summary>
    /// The range reply names are checked first, because they are built from _appPrefix and cannot
    /// be switch case labels. The remaining types fall through to the switch, and an unmatched type
    /// leaves payload null.
    /// </summary>
    protected override void ProcessInputMessage(string msgType, string deviceMsgString, out object payload)
    {
      payload = null;

      // input - formatted as single int
      if (msgType == _appPrefix + ":DEV:DATA:WLEN:MIN")
      {
        // Any value below zero, including the -1 fallback passed here, is ignored and leaves the
        // earlier minimum in place.
        int value = MiscUtils.TryParseInt(deviceMsgString, -1);
        if (value >= 0)
          _wavelengthMin = value;
        return;
      }

      // input - formatted as single int
      if (msgType == _appPrefix + ":DEV:DATA:WLEN:MAX")
      {
        int value = MiscUtils.TryParseInt(deviceMsgString, -1);
        // A range goes out only when a minimum is already stored. For example, MIN reply "1260"
        // followed by MAX reply "1650" gives Range(1260, 1650). A bad maximum, or one with no
        // minimum stored, clears the stored minimum instead.
        if (value >= 0 && _wavelengthMin.HasValue)
        {
          SendInterfaceMessage(new InterfaceMessage("WavelengthRange", new Range<int>(_wavelengthMin.Value, value)));
        }
        else
        {
          _wavelengthMin = null;
        }
        return;
      }

      // input - formatted as single double
      if (msgType == _appPrefix + ":DEV:DATA:POW:VAL:MIN")
      {
        // NaN is the failure marker here because any real double, including negatives, is a valid
        // power.
        double value = MiscUtils.TryParseDouble(deviceMsgString, double.NaN);
        if (!double.IsNaN(value))
          _powerRangeMin = value;
        return;
      }

      // input - formatted as single double
      if (msgType == _appPrefix + ":DEV:DATA:POW:VAL:MAX")
      {
        double value = MiscUtils.TryParseDouble(deviceMsgString, double.NaN);
        if (!double.IsNaN(value) && _powerRangeMin.HasValue)
          SendInterfaceMessage(new InterfaceMessage("PowerRange", new Range<double>(_powerRangeMin.Value, value)));
        else
        {
          _powerRangeMin = null;
        }
        return;
      }

      switch (msgType)
      {
        // input-output - formatted as comma-delimited list of int's
        case "GetWavelengths":
          {
            // The reply alternates wavelength and power, so only the even indices are read. For
            // example, "1310,-5.2,1550,-6.1" gives [1310, 1550]. Quotes and spaces are trimmed,
            // and entries that do not parse are skipped.
            string[] wavelengthStr = deviceMsgString.Split(",".ToCharArray());
            List<int> value = new List<int>();
            for (int i=0; i < wavelengthStr.Length; i += 2)
            {
              int result;
              if (int.TryParse(wavelengthStr[i].Trim(" \"".ToCharArray()), out result))
                value.Add(result);
            }
            payload = value;
          }
          break;

        // input-output - formatted as comma-delimited list of int,double pairs
        case "GetWavelengthReferences":
          {
            string[] wavelengthRefStr = deviceMsgString.Split(",".ToCharArray());
            var value = new Dictionary<int, double>();
            // The Length-1 bound keeps i+1 inside the array, so an unpaired trailing element is
            // dropped. A pair that fails to parse is skipped, and a repeated wavelength keeps the
            // last value.
            for (int i=0; i < wavelengthRefStr.Length-1; i += 2)
            {
              int theWavelength;
              double theReference;
              if (int.TryParse(wavelengthRefStr[i].Trim(" \"".ToCharArray()), out theWavelength) &&
                  double.TryParse(wavelengthRefStr[i + 1].Trim(" \"".ToCharArray()), NumberStyles.Any, CultureInfo.InvariantCulture, out theReference))
              {
                value[theWavelength] = theReference;
              }
            }
            payload = value;
          }
          break;

        // input-output - formatted as comma-delimited list of int,double pairs
        case "GetWavelengthLimits":
          {
            string[] wavelengthLmtsStr = deviceMsgString.Split(",".ToCharArray());
            var value = new Dictionary<int, double>();
            for (int i = 0; i < wavelengthLmtsStr.Length - 1; i += 2)
            {
              int theWavelength;
              double theLimit;
              // This is parsed the same way as the references, with NumberStyles.Any and
              // InvariantCulture so that "-3.5" is read regardless of locale.
              if (int.TryParse(wavelengthLmtsStr[i].Trim(" \"".ToCharArray()), out theWavelength) &&
                  double.TryParse(wavelengthLmtsStr[i + 1].Trim(" \"".ToCharArray()), NumberStyles.Any, CultureInfo.InvariantCulture, out theLimit))
              {
                value[theWavelength] = theLimit;
              }
            }
            payload = value;
          }
          break;

        // input-output - formatted as comma-delimited list of int,bool pairs
        case "GetWavelengthVisibilities":
          {
            string[] wavelengthVisStr = deviceMsgString.Split(",".ToCharArray());
            var value = new Dictionary<int, bool>();
            for (int i=0; i < wavelengthVisStr.Length-1; i += 2)
            {
              int theWavelength;
              bool theVisibility;
              // A pair is kept only when both halves parse; otherwise that wavelength is missing
              // from the dictionary.
              if (int.TryParse(wavelengthVisStr[i].Trim(" \"".ToCharArray()), out theWavelength) &&
                  bool.TryParse(wavelengthVisStr[i + 1].Trim(" \"".ToCharArray()), out theVisibility))
              {
                value[theWavelength] = theVisibility;
              }
            }
            payload = value;
          }
          break;

        // input - formatted as key-value pairs
        case "GetBBPowReading":
          {
            // The reply is split into key/value fields, and the BBPowReading then fills itself
            // from those fields.
            IDictionary<string, string> storageInfo = ENIUtils.ParseKeyValuePairs(deviceMsgString);

            // populate the BBPowReading
            var reading = new BBPowReading();
            reading.PopulateFrom(storageInfo);

            payload = reading;
          }
          break;
      }
    }
    #endregion  // Implementation of MessageProcessorBase
  }
}
