/*
 * Maps each common message type to the text command sent to a FIT instrument, and maps the
 * instrument's text replies back into .NET payloads. ProcessOutputMessage chooses the command and
 * whether it is a query; ProcessInputMessage decodes the reply for that same type into a string,
 * DateTime, ErrorInfo, list, image or table. The two switches share the CommonMessageTypes
 * constants, so each query type should have an output case and an input case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    ///     Parses or generates strings for messages common to FIT-based APPs
    /// </summary>
    public class CommonMessageProcessor : MessageProcessorBase
    {
        public CommonMessageProcessor() : base(null)
        {
            // The base receives null and the app prefix is switched off, so the strings below are
            // used as they stand.
            AutoPrependAppPrefix = false;
        }

        protected override void ProcessOutputMessage(string msgType, object payload, out string msgString,
            out bool isQuery)
        {
            // Both outputs start cleared, so an unrecognised type returns a null command and
            // isQuery false.
            msgString = null;
            isQuery = false;

            switch (msgType) {
                case CommonMessageTypes.InstrumentName:
                    isQuery = true;
                    msgString = ":SYSTEM:DEV:DATA:INST:NAME?";
                    break;
                case CommonMessageTypes.SerialNumber:
                    isQuery = true;
                    msgString = ":SYSTEM:DEV:DATA:SER:NUMB?";
                    break;
                case CommonMessageTypes.FirmwareVersion:
                    isQuery = true;
                    msgString = ":SYSTEM:SW:VER:NUMB?";
                    break;
                case CommonMessageTypes.HardwareAssembly:
                    isQuery = true;
                    msgString = ":SYSTEM:DEV:DATA:HW:VER:NUMB?";
                    break;
                case CommonMessageTypes.HardwareVersion:
                    isQuery = true;
                    msgString = ":SYSTEM:DEV:DATA:INST:REV?";
                    break;
                case CommonMessageTypes.MacAddress:
                    isQuery = true;
                    msgString = ":SYSTEM:ETH:MAC:ADDR?";
                    break;
                case CommonMessageTypes.ManufactureDate:
                    isQuery = true;
                    msgString = ":SYSTEM:DEV:DATA:MANU:DATE?";
                    break;
                case CommonMessageTypes.CalibrationDate:
                    isQuery = true;
                    msgString = ":SYSTEM:DEV:DATA:CAL:DATE?";
                    break;
                case CommonMessageTypes.LastError:
                    isQuery = true;
                    msgString = ":SYST:ERR?";
                    break;
                case CommonMessageTypes.AdHocCommand:
                    // Ad hoc text is passed straight through. A non-string payload gives a null
                    // command through the as cast.
                    msgString = payload as string;
                    break;
                case CommonMessageTypes.AdHocQuery:
                    isQuery = true;
                    msgString = payload as string;
                    break;
                case CommonMessageTypes.DeviceAppNames:
                    isQuery = true;
                    msgString = ":APPM:LIST?";
                    break;
                case CommonMessageTypes.SelectedAppName:
                    // The payload chooses the direction: null queries the selected app, while a
                    // name such as "PON" becomes the command ":APPM:SEL PON" with no reply
                    // expected.
                    var newName = payload as string;
                    if (newName == null) {
                        isQuery = true;
                        msgString = ":APPM:SEL?";
                    }
                    else {
                        msgString = ":APPM:SEL " + newName;
                    }
                    break;
                case CommonMessageTypes.VisibleAppName:
                    var newVisibleName = payload as string;
                    if (newVisibleName == null) {
                        isQuery = true;
                        msgString = ":SYSTEM:APP:ID:VSBL?";
                    }
                    else {
                        msgString = ":SYSTEM:APP:ID:VSBL " + newVisibleName;
                    }
                    break;
                case CommonMessageTypes.DoScreenShot:
                    // This triggers a capture and expects no reply. LastScreenShot is the separate
                    // query that reads the result back.
                    msgString = ":SYSTEM:SCR:SHOT";
                    break;
                case CommonMessageTypes.LastScreenShot:
                    isQuery = true;
                    msgString = ":SYSTEM:SCR:SHOT:RD?";
                    break;
                case CommonMessageTypes.LinkedAppTable:
                    isQuery = true;
                    msgString = ":SYSTEM:STOR:LNK:TBL?";
                    break;
                case CommonMessageTypes.PCMConnect:
                    msgString = ":SYSTEM:USB:MODE Hub";
                    break;
            }
        }

        protected override void ProcessInputMessage(string msgType, string msgString, out object payload)
        {
            // The payload is null for any type not handled below, and for dates that fail to
            // parse.
            payload = null;

            switch (msgType) {
                case CommonMessageTypes.InstrumentName:
                case CommonMessageTypes.SerialNumber:
                case CommonMessageTypes.FirmwareVersion:
                case CommonMessageTypes.HardwareAssembly:
                case CommonMessageTypes.HardwareVersion:
                case CommonMessageTypes.MacAddress:
                case CommonMessageTypes.AdHocQuery:
                case CommonMessageTypes.SelectedAppName:
                case CommonMessageTypes.VisibleAppName:
                    // These replies are returned as the raw reply text, with no trimming or
                    // parsing.
                    payload = msgString;
                    break;
                case CommonMessageTypes.ManufactureDate:
                case CommonMessageTypes.CalibrationDate:
                    DateTime parsedDate;
                    // Invariant culture keeps parsing the same on any host locale. A failed parse
                    // logs a warning and leaves payload null instead of throwing.
                    if (DateTime.TryParse(msgString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                        payload = parsedDate;
                    else
                        Logger.WarnFormat("Failed to parse {0} date string \"{1}\"", msgType, msgString);
                    break;
                case CommonMessageTypes.LastError:
                    // ErrorInfo.Parse alone decides how the error reply is read.
                    payload = ErrorInfo.Parse(msgString);
                    break;
                case CommonMessageTypes.DeviceAppNames:
                    // Splits on commas and trims each name, e.g. "PON, LOSS ,BBPOW" gives
                    // ["PON","LOSS","BBPOW"]. An empty reply yields a one-item list holding "".
                    payload = msgString.Split(new[] {','}).Select(s => s.Trim()).ToList();
                    break;
                case CommonMessageTypes.LastScreenShot:
                    // FileSerializer turns the reply text into a stream, and
                    // GraphicsEngine.Current.FromStream builds the payload from it.
                    var stream = FileSerializer.Deserialize(msgString);
                    payload = GraphicsEngine.Current.FromStream(stream);
                    break;
                case CommonMessageTypes.LinkedAppTable:
                    // CaseInsensitiveString keys make later lookups ignore case, so "pon" and
                    // "PON" are one entry.
                    var table = new Dictionary<CaseInsensitiveString, bool>();

                    var pairs = msgString.Split(new[] {','});
                    // The reply alternates name and flag, e.g. "PON,true,LOSS,false" gives
                    // PON→true and LOSS→false. The bound Length-1 drops an unpaired last item, so
                    // "PON,true,LOSS" keeps only PON.
                    for (var i = 0; i < pairs.Length - 1; i += 2) {
                        CaseInsensitiveString app = pairs[i].Trim();
                        var visibility = false;
                        if (pairs[i + 1] != null)
                            Boolean.TryParse(pairs[i + 1].Trim(), out visibility);
                        // The indexer overwrites, so a repeated name, even in another case, keeps
                        // the last flag.
                        table[app] = visibility;
                    }

                    payload = table;
                    break;
            }
        }
    }
}
