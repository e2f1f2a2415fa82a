/*
 * Turns common message types into instrument command strings plus a query flag, and turns the
 * instrument's replies back into payloads. Output and input are matched by the same
 * CommonMessageTypes constants. A query sent through ProcessOutputMessage is expected to come back
 * through the matching case of ProcessInputMessage.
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
		public CommonMessageProcessor () : base (null)
		{
			AutoPrependAppPrefix = false;
		}

		protected override void ProcessOutputMessage (string msgType, object payload, out string msgString, out bool isQuery)
		{
			// If msgType matches no case, these values stand: no command, and not a query.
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
				// The caller's string is sent verbatim. AdHocCommand expects no reply, while
				// AdHocQuery does.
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
				var newName = payload as string;
				if (newName == null) {
					isQuery = true;
					msgString = ":APPM:SEL?";	
				} else {
					msgString = ":APPM:SEL " + newName;
				}
				break;
			case CommonMessageTypes.VisibleAppName:
				// The same get/set split as the selected app: null reads ":SYSTEM:APP:ID:VSBL?",
				// while "LOSS" sends ":SYSTEM:APP:ID:VSBL LOSS".
				var newVisibleName = payload as string;
				if (newVisibleName == null) {
					isQuery = true;
					msgString = ":SYSTEM:APP:ID:VSBL?";	
				} else {
					msgString = ":SYSTEM:APP:ID:VSBL " + newVisibleName;
				}
				break;
			case CommonMessageTypes.DoScreenShot:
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

		protected override void ProcessInputMessage (string msgType, string msgString, out object payload)
		{
			// The payload stays null unless a case below assigns it.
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
				payload = msgString;
				break;
			case CommonMessageTypes.ManufactureDate:
			case CommonMessageTypes.CalibrationDate:
				DateTime parsedDate;
				// On failure only a warning is logged, so callers must accept a null payload for
				// the date types.
				if (DateTime.TryParse (msgString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
					payload = parsedDate;
				else
					Logger.WarnFormat ("Failed to parse {0} date string \"{1}\"", msgType, msgString);
				break;
			case CommonMessageTypes.LastError:
				payload = ErrorInfo.Parse (msgString);
				break;
            case CommonMessageTypes.DeviceAppNames:
                // Each comma-separated name is trimmed; ", " between items leaves no stray spaces.
                payload = msgString.Split (new[] { ',' }).Select (s => s.Trim ()).ToList ();
                break;
			case CommonMessageTypes.LastScreenShot:
				var stream = FileSerializer.Deserialize (msgString);
				payload = GraphicsEngine.Current.FromStream (stream);
				break;
			case CommonMessageTypes.LinkedAppTable:
				var table = new Dictionary<CaseInsensitiveString, bool> ();

				var pairs = msgString.Split (new[] { ',' });
				// Steps two items at a time, name then flag. "A,true,B" yields just A, because the
				// bound Length-1 skips an unpaired last item.
				for (int i = 0; i < pairs.Length - 1; i += 2) {
					CaseInsensitiveString app = pairs [i].Trim ();
					bool visibility = false;
					if (pairs [i + 1] != null)
						Boolean.TryParse (pairs [i + 1].Trim (), out visibility);
					table [app] = visibility;
				}
				payload = table;
				break;
			}
		}
	}
}
