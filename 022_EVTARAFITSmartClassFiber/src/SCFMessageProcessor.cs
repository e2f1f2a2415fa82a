/*
 * Translates between the InterfaceMessage objects used by the rest of the program and the smart
 * class fiber's wire protocol, in both directions. Outgoing messages are looked up in
 * SCFMessageTypes.DeviceCommandMap, given an argument built from the payload, and sent as
 * carriage-return-framed UTF-8 text through the binary stream. Incoming binary messages are routed
 * by header to decoders for video frames, still images, feature maps, power meter data, files,
 * text lines, inspection reports and progress. Text replies arrive through a string stream layered
 * on the same binary stream and are mapped by their first command word to typed InterfaceMessages.
 * Calibrations, wavelengths, the profile map, a directory listing, RTC fields and the current
 * import package build up across many replies until an echo or test result publishes them.
 * Uploading a profile sends a batch of commands and blocks until each one is echoed back,
 * resending whatever is still unconfirmed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.ObjectProxies;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// SCFMessageProcessor facilitates messaging with the smart class fiber.
    /// Incoming messages from the communication layer are translated to the interface message format.
    /// SCF messages coming from the channel are processed and sent to the  communication layer.
    /// </summary>
    public class SCFMessageProcessor :ISendMessage<InterfaceMessage>, IReceiveMessage<InterfaceMessage>, IDetachable
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(SCFMessageProcessor));

        private const string SPACE = " ";
        /// <summary>
        /// ProcessFileMessage compares the first payload byte of a file message with these type
        /// codes. A match on ProfileFile, SaveCameraBuffer, ImageStoreDirectory,
        /// ImageStoreGroupDirectory or ImageStoreMetaData selects how the file is reported.
        /// </summary>
        private const byte ProfileFile = 80;
        private const byte SaveCameraBuffer = 67;
        private const byte ImageStoreDirectory = 68;
        private const byte ImageStoreGroupDirectory = 71;
        private const byte ImageStoreLowMagImg = 97;
        private const byte ImageStoreHighMagImg = 98;
        private const byte ImageStoreTestResultsPass = 99;
        private const byte ImageStoreTestResultsFail = 100;
        private const byte ImageStoreMetaData = 101;
        private const byte ImageStoreLowFeatures = 102;
        private const byte ImageStoreHighFeatures = 103;

        private ISCFBinaryMsgStream _binaryMsgStream;
        private SCFStringMsgStream _stringMsgStream;
        private SCFStringMsgSynchronizer _stringMsgSynchronizer;
        /// <summary>
        /// Backing delegate for the MessageReceived event. The custom add and remove accessors
        /// replace it atomically, and RaiseInterfaceMessageReceived invokes its entries one by one.
        /// </summary>
        private EventHandler45<InterfaceMessage> cb;

        /// <summary>
        /// Keyed by calibration memory slot. ParseCalParams creates an entry the first time a slot
        /// appears in a CAL reply and then updates one field per reply. The whole dictionary is
        /// published on the CALIBRATIONS_LOAD_COMPLETE echo, and nothing in this class removes its
        /// entries.
        /// </summary>
        private Dictionary<int, StoredCalibration> _deviceCalibrations = new Dictionary<int, StoredCalibration>();
        /// <summary>
        /// Keyed by wavelength. It is cleared when a StoredWavelengths command is sent, filled by
        /// OPMWAV replies and by OPMFUNC ADDWAVE/DELWAVE, and published as a whole on the
        /// WAVLENGTH_LOAD_COMPLETE echo.
        /// </summary>
        private Dictionary<int, StoredWavelength> _deviceWavelengths = new Dictionary<int, StoredWavelength>();
        /// <summary>
        /// Profile name to value, cleared when a ProfilesMap command is sent, filled by PROFILE
        /// replies whose subcommand is not one of the known words, and published on the
        /// PROFILE_MAP_LOAD_COMPLETE echo.
        /// </summary>
        private Dictionary<string, string> _deviceProfileMap = new Dictionary<string, string>();
        
        /// <summary>
        /// The test or import result that is currently being assembled. InitImportPackage creates
        /// it together with the two image lists below. Still images, feature maps, metadata files,
        /// OPM data and the inspection report are attached as they arrive. The package is published
        /// and dropped on a TST result, an inspection report from some device types, or an
        /// IMPORT_FILE_COMPLETE echo.
        /// </summary>
        private ImportedImagePackage _curImportPackage;
        private List<VideoImage> _curImportImageArray;
        private List<VideoImage> _curImportFeatureArray;
        /// <summary>
        /// True between the SDC DIR START and END replies. While it is set, ProcessTextMessage
        /// collects text lines that begin with "0:".
        /// </summary>
        private bool gettingDir = false;

        /// <summary>
        /// One list instance is reused: it is cleared on START, and that same instance is the
        /// payload sent on END. A receiver that keeps the reference will therefore see it emptied
        /// by the next listing.
        /// </summary>
        private List<string> _currentDirListing = new List<string>();

        private static List<string> _ValidCommands =
            new List<string>(new string[]
                                 {"CAL", "OPMWAV", "OPMFUNC", "PROFILE", "IMGSTORE", 
                                  "TINY", "MFG", "MEM", "EXP0SHUTTER", "EXP1000SHUTTER", 
                                  "SDC", "CENTER", "USBENUM", "FOCUSMOTOR", "AUTOFOCUS"});

        /// <summary>
        /// One instance collects the AUTOFOCUS EXP, MINCONTRAST and OFFSET replies and is published
        /// on the CALIBRATE reply. Because it is reused, any field that no reply updates keeps the
        /// value from an earlier calibration.
        /// </summary>
        private FocusMotorCalResult _focusMotorCalResult = new FocusMotorCalResult();

        /// <summary>
        /// Exposed as ProcessVideoFrames. When false, live video frames are dropped before they are
        /// decoded, while still images and feature maps are still processed.
        /// </summary>
        private bool _processVideoFrames = true;

        public SCFMessageProcessor(ISCFBinaryMsgStream binaryMsgStream)
        {
            _binaryMsgStream = binaryMsgStream;
            _binaryMsgStream.MessageReceived += binaryMsgStream_MessageReceived;

            // Builds the layers: a string stream over the caller's binary stream, then a
            // synchronizer over the string stream. This class and the string stream both listen to
            // the binary stream, the first for binary payloads and the second for text replies.
            _stringMsgStream = new SCFStringMsgStream(_binaryMsgStream);
            _stringMsgStream.MessageReceived += stringMsgStream_MessageReceived;

            _stringMsgSynchronizer = new SCFStringMsgSynchronizer(_stringMsgStream);
        }

        /// <summary>
        /// Unsubscribes both handlers first so that no reply arrives half torn down, then detaches
        /// the two layers the constructor created. The binary stream was passed in by the caller,
        /// so it is detached only when recursive is true.
        /// </summary>
        public void Detach(bool recursive = true)
        {
            _binaryMsgStream.MessageReceived -= binaryMsgStream_MessageReceived;
            _stringMsgStream.MessageReceived -= stringMsgStream_MessageReceived;
            _stringMsgSynchronizer.Detach(recursive);
            _stringMsgStream.Detach(recursive);
            if (recursive)
            {
                _binaryMsgStream.Detach();
            }
        }

        //interface message
        public void Send(InterfaceMessage msg)
        {
            // A null result means the header has no device command, or it was a ProfileSet that
            // SendProfileSet2 already transmitted. Either way nothing more is sent.
            SCFBinaryMessage binaryMsg = ProcessSentMessage(msg);
            if (binaryMsg != null)
            {
                //serial send
                _binaryMsgStream.Send(binaryMsg);
            }
        }

        /// <summary>
        /// Builds the wire form of one interface message. The command text comes from
        /// DeviceCommandMap, and a payload-specific argument is appended or formatted in. The
        /// result is wrapped in carriage returns and UTF-8 encoded. Headers that are not in the map
        /// return null. A null payload skips the switch, so the bare mapped command is sent. For
        /// example, a "Video" message with payload true becomes "\r" + command + " ON\r".
        /// </summary>
        private SCFBinaryMessage ProcessSentMessage(InterfaceMessage msg)
        {
            //interface token
            string hdr = msg.Header;

            //SCF token
            string SCFMsg = null;
            if (SCFMessageTypes.DeviceCommandMap.ContainsKey(hdr))
            {
                SCFMsg = SCFMessageTypes.DeviceCommandMap[hdr];
            }
            if (SCFMsg == null)
            {
                return null;
            }

            // Clearing before the request goes out means the replies that follow rebuild the
            // collection from empty instead of merging with stale entries.
            if (hdr == SCFMessageTypes.StoredWavelengths)
                _deviceWavelengths.Clear();

            if (hdr == SCFMessageTypes.ProfilesMap)
                _deviceProfileMap.Clear();

            // Only messages that carry a payload reach the switch. A mapped header that is absent
            // from the switch throws at the default case, so every new header that carries a
            // payload must be listed.
            if (msg.Payload != null)
            {
                switch (hdr)
                {
                    // These headers accept a payload but send the mapped command unchanged.
                    case "SaveBootBin":
                    case "ProfileCount":
                    case "ImportCount":
                    case "SetReference":
                        break;
                    case "DeleteFileDir":
                    case "CreateDirectory":
                        //file string
                        SCFMsg += " " + msg.Payload.ToString();
                        break;

                    case "EnableUSBVideo":
                    case "EnablePassFail":
                    case "EnableFCMobile":
                        string enabled = msg.Payload.ToString().Trim();
                        // A "0x" prefix is added only when it is missing. For example, "1" is sent
                        // as "0x1" and "0x1" is sent as it is.
                        string prefix = (!enabled.StartsWith("0x")) ? "0x" : string.Empty;
                        SCFMsg += " " + prefix + enabled;
                        break;
 
                    case "Language":
                        if (msg.Payload is CultureInfo)
                        {
                            CultureInfo ci = msg.Payload as CultureInfo;
                            // CultureInfo.Name gives the culture tag, for example "en-US". A
                            // payload that is not a CultureInfo leaves the bare command.
                            SCFMsg += " " + ci.Name;
                        }
                        break;
                    case "DateTime":
                        // Here the mapped command is replaced entirely by six "RTC <field>
                        // <value>" lines, each ending in a carriage return, in the order seconds,
                        // minutes, hour, year, month, day. A second value of 5 gives the line "RTC
                        // SEC 5". If the payload is not a DateTime, the mapped command is sent
                        // unchanged.
                        if (msg.Payload is DateTime)
                        {
                            DateTime dt = (DateTime)msg.Payload;
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat("{0} SEC {1}\r", "RTC", dt.Second);
                            sb.AppendFormat("{0} MIN {1}\r", "RTC", dt.Minute);
                            sb.AppendFormat("{0} HOUR {1}\r", "RTC", dt.Hour);
                            sb.AppendFormat("{0} YEAR {1}\r", "RTC", dt.Year);
                            sb.AppendFormat("{0} MONTH {1}\r", "RTC", dt.Month);
                            sb.AppendFormat("{0} DAY {1}\r", "RTC", dt.Day);
                            SCFMsg = sb.ToString();
                        }
                        break;
                    case "SaveBitmaps":
                    case "SaveFonts":
                    case "SaveStrings":
                    case "SaveUpload":
                        // For these headers the mapped text is a format string, and the payload
                        // fills its {0} placeholder.
                        SCFMsg = string.Format(SCFMsg, msg.Payload);
                        break;

                    //Boolean on/off SCF messages
                    case "SendFocus":
                    case "ForceUSBFS":
                    case "InspectOutsideZones":
                    case "NotifyAFOnInsert":
                    case "AutoFocusOnInsert":
                    case "TestOnAutoFocus":
                    case "AdvancedFocus":
                    case "FindCenterOnCapture":
                    case "Video":
                    case "SetAutoWaveMode":
                    case "ShowCenteringLimit":
                        // The payload must be a boxed bool, otherwise the cast throws
                        // InvalidCastException. Concatenating the enum value appends its name, ON
                        // or OFF.
                        SCFMsg += " " + ((bool)msg.Payload ? BoolOnOff.ON : BoolOnOff.OFF);
                        break;

                    case "USBAppState":
                        SCFMsg += " " + ((USBAppState)msg.Payload).ToString();
                        break;

                    case "AppState":
                        SCFMsg += " " + ((AppState)msg.Payload).ToString();
                        break;

                    case "ImportGet":
                        // A fresh import package is started before the request so that the still
                        // images, feature maps and files that come back accumulate in it. Any
                        // package still open is discarded.
                        InitImportPackage();
                        SCFMsg += " " + msg.Payload.ToString();
                        break;

                    case "CenterTracking":
                        // This setting uses 1 and 0 rather than ON and OFF. The CENTERTRACKING
                        // reply is read back as true only when it is "1".
                        SCFMsg += " " + ((bool)msg.Payload ? "1" : "0");
                        break;

                    // Every header from here down to FocusMotorMoveRel appends the payload's
                    // ToString after a single space, with no further formatting.
                    case "TinyCommand":
                    //file string
                    case "OPMType":
                    case "ImportDelete":
                    case "ImportDirectory":
                    case "ImportGroupDirectory":
                    case "ProfilesMap":
                    case "ProfileGet":
                    case "ProfilePut":
                    case "ProfileDelete":
                    case "AppliedProfile":
                    case "Speed":
                    case "EnhanceUSBContrast":
                    case "FiberTracking":
                    case "LiveFrameSize":
                    case "Exposure":
                    case "HighExposure":
                    case "HighExposureStill":
                    case "LowExposureStill":
                    case "Magnification":
                    case "UnlockResponse":
                    case "NTSCMicronsPerPixel":
                    case "NTSCFiberKind":
                    case "NTSCCladdingDiameter":
                    case "StillImageCaptureType":
                    case "CaptureButtonMode":
                    case "USBConnectMode":
                    case "PanX":
                    case "PanY":
                    case "UMPerPixel":
                    case "SelectCalibration":
                    case "SelectedCalibrationIndex":
                    case "MarkCalibrationInactive":
                    case "UpdateCalibrationParameter":
                    case "EchoLoadCalibrationsComplete":
                    case "EchoSaveCalibrationComplete":
                    case "EchoLoadWavelengthsComplete":
                    case "EchoLoadProfileMapComplete":
                    case "EchoLoadImportFileComplete":
                    case "EchoRunInspectionComplete":
                    case "EchoSyncDateTimeComplete":
                    case "FiberKind":
                    case "CladdingDiameter":
                    case "CoreDiameter":
                    //file string
                    case "FlashFirmware":
                    case "LoadOPMData":
                    case "DeleteOPMData":
                    case "AdHocCommand":
                    case "ResetUSB":
                    case "FiberCenter":
					case "Memory":
					case "FocusMotorMoveRel":
                        //string only
                        SCFMsg += " " + msg.Payload.ToString();
                        break;

                    case "UpdateInProgress":
                        // The argument is upper-cased, so a bool payload whose text is "True" is
                        // sent as "TRUE".
                        SCFMsg += " " + msg.Payload.ToString().ToUpper();
                        break;

					case "DirectoryListing":
					    // The mapped text is a format string. The cast requires a string payload
					    // and throws for any other type.
					    SCFMsg = string.Format(SCFMsg, (string)msg.Payload);
                        break;

                    case "SendUpperCalCommand":
                        {
                            var calInfo = msg.Payload as UpperResistorCalibrationInfo;
                            if (calInfo != null)
                            {
                                // Formatted with four decimals in the invariant culture, so 1.5 is
                                // sent as "1.5000" whatever the local decimal separator is. A
                                // payload of another type leaves the bare command.
                                SCFMsg += " " + string.Format(CultureInfo.InvariantCulture, "{0:f4}", calInfo.Reading);
                            }
                        }
                        break;

                    case "SendCalCommand":
                        {
                            var calInfo = msg.Payload as ResistorCalibrationInfo;
                            if (calInfo != null)
                            {
                                // Appends the resistor, then the value with four decimals.
                                // Resistor 3 with value 0.25 appends " 3 0.2500".
                                SCFMsg += " " + string.Format(CultureInfo.InvariantCulture, "{0} {1:f4}", calInfo.Resistor, calInfo.Value);
                            }
                        }
                        break;

                    case "SendWaveCalCommand":
                        {
                            var calInfo = msg.Payload as WavelengthCalibrationInfo;
                            if (calInfo != null)
                            {
                                // Same layout as the resistor command, using the wavelength in
                                // place of the resistor.
                                SCFMsg += " " + string.Format(CultureInfo.InvariantCulture, "{0} {1:f4}", calInfo.Wavelength, calInfo.Value);
                            }
                        }
                        break;
                    // Numbers and enums appended by their default ToString. An enum contributes
                    // its member name.
                    case "SendUpperCalComplete":
                    case "SendWaveCalComplete":
                    case "ReadingValues":
                    case "Threshold":
                    case "Wavelength":
                    case "AddStoredWavelength":
                    case "DelStoredWavelength":
                    case "DeviceType":
                    case "StoredWavelengths":
                    case "AutoWavelengthMode":
                    case "EchoUpdateWavelengthComplete":
                    case "UpdateWavelengthParameter":
                    case "Echo":
                        //int or enum
                        SCFMsg += " " + msg.Payload.ToString();
                        break;

                    case "UploadRequest":
                        //unknown size from file string
                        {
                            var info = (msg.Payload as UploadRequestInfo);
                            if (info != null)
                            {
                                // Appends size, then offset. A size of 1024 at offset 0 appends "
                                // 1024 0". A payload of another type leaves the bare command.
                                SCFMsg += string.Format(" {0} {1}", info.Size, info.Offset);
                            }
                        }
                        break;

                    // Raw bytes go out as the binary message payload with no carriage-return
                    // framing. This return also skips the TestFiber check below.
                    case "UploadPayload":
                        //explicit byte formatting
                        return new SCFBinaryMessage(msg.Header, (byte[])msg.Payload);

                    case "ProfileSet":
                        // SendProfileSet2 sends every profile parameter itself and blocks until
                        // they are confirmed or its retries run out. Returning null stops Send
                        // from transmitting anything more.
                        SendProfileSet2(msg.Payload as SCFInspectionProfile);
                        return null;

                    case "FileGet":
                        // The mapped text is not used here. The command is always "FILE GET "
                        // followed by the payload.
                        SCFMsg = "FILE GET " + msg.Payload.ToString();
                        break;
                    case "MinCentrationUM":
                        {
                            string value = "N/A";
                            // The payload must be a boxed int. Negative values are sent as "N/A",
                            // so -1 becomes "N/A" and 5 becomes "5". The MINCENTRATIONUM reply
                            // maps unparsable text back to -1.
                            if ((int)msg.Payload >= 0)
                            {
                                value = msg.Payload.ToString();
                            }
                            SCFMsg += " " + value;
                            break;
                        }
                    case "TestedImageOverlays":
                        if (msg.Payload is OverlayMode)
                        {
                            string value = "NONE";
                            // Rings becomes RINGS, RingsAndTable becomes TABLE, and every other
                            // OverlayMode becomes NONE.
                            if ((OverlayMode)msg.Payload == OverlayMode.Rings)
                                value = "RINGS";
                            else if ((OverlayMode)msg.Payload == OverlayMode.RingsAndTable)
                                value = "TABLE";
                            SCFMsg += " " + value;
                        }
                        break;
                    case "AutoOff_OnBattery":
                    case "AutoOff_OnPower":
                    case "Screensaver_OnBattery":
                    case "Screensaver_OnPower":
                        if (msg.Payload is AutoOffTime)
                        {
                            // An AutoOffTime value that is not listed appends nothing, so the bare
                            // command is sent.
                            switch ((AutoOffTime)msg.Payload)
                            {
                                case AutoOffTime.Never:
                                    SCFMsg += " NEVER";
                                    break;
                                case AutoOffTime.OneMin:
                                    SCFMsg += " 1MIN";
                                    break;
                                case AutoOffTime.FiveMin:
                                    SCFMsg += " 5MIN";
                                    break;
                                case AutoOffTime.TenMin:
                                    SCFMsg += " 10MIN";
                                    break;
                                case AutoOffTime.ThirtyMin:
                                    SCFMsg += " 30MIN";
                                    break;
                            }
                        }
                        break;
					case "UserInfoFieldValue":
					    // Sends the numeric field id, the word VALUE, and then the value in double
					    // quotes. An empty value is sent as a single space so that the quotes are
					    // never empty, and a null value omits the quoted part. Field id 2 with
					    // value abc appends: 2 VALUE "abc".
					    var userInfo = msg.Payload as Tuple<UserInfoFieldID, string>;
                        if (userInfo != null)
                        {
                            SCFMsg += string.Format(" {0} VALUE", ((int)userInfo.Item1).ToInvariantString());
                            if (userInfo.Item2 != null)
                            {
                                string val = userInfo.Item2;
                                if (val.Length == 0)
                                    val = " ";
                                SCFMsg += string.Format(" \"{0}\"", val);
                            }
                        }
					    break;
                    default:
                        // Reached only for headers that are in DeviceCommandMap, are not handled
                        // above, and carry a payload.
                        throw new Exception(string.Format("SmartMessageParser::Convert Unknown message type {0}", hdr));
                }
            }

            // This check is outside the payload switch, so a TestFiber command opens a new import
            // package whether or not it carries a payload.
            if (hdr == SCFMessageTypes.TestFiber)
            {
                InitImportPackage();
            }
                
            //Terminate command with Carriage Return characters
            return new SCFBinaryMessage(msg.Header, Encoding.UTF8.GetBytes("\r" + SCFMsg + "\r"));
        }

        /// <summary>
        /// The binary stream boxes the header as either a byte or a ushort, and both are widened to
        /// ushort here. Any other type leaves it at 0. Headers that match no known type are checked
        /// for progress: if the high byte equals ProgressMask, the low byte names the transfer
        /// being reported. For example, (ProgressMask &lt;&lt; 8) | StillImage becomes a
        /// StillImageCaptureProgress message.
        /// </summary>
        private void binaryMsgStream_MessageReceived(object sender, SCFBinaryMessage msg)
        {
            ushort msgHeader = 0;
            if (msg.Header is byte)
                msgHeader = (byte)(msg.Header as Nullable<byte>);
            else if (msg.Header is ushort)
                msgHeader = (ushort)(msg.Header as Nullable<ushort>);

            switch (msgHeader)
            {
                case DeviceMessageTypes.VideoFrame:
                    ProcessVideoFrame(msg.Payload);
                    break;

                case DeviceMessageTypes.StillImage:
                    ProcessStillImage(msg.Payload);
                    break;

                case DeviceMessageTypes.PowerMeterData:
                    ProcessPowerMeterData(msg.Payload);
                    break;

                case DeviceMessageTypes.FileMessage:
                    ProcessFileMessage(msg.Payload);
                    break;

                case DeviceMessageTypes.TextMessage:
                    ProcessTextMessage(msg.Payload);
                    break;

                case DeviceMessageTypes.InspectionReport:
                    ProcessInspectionReport(msg.Payload);
                    break;

                case DeviceMessageTypes.FeatureMap:
                    ProcessFeatureMap(msg.Payload);
                    break;

                default:
                    if ((msgHeader >> 8) == DeviceMessageTypes.ProgressMask)
                    {
                        ProcessProgressMessage((byte)msgHeader, msg.Payload);
                    }
                    break;
            }
        }

        private void stringMsgStream_MessageReceived(object sender, SCFStringMessage msg)
        {
            // Replies that map to nothing return null and are not forwarded to subscribers.
            InterfaceMessage interfaceMsg = ProcessStringMessage(msg);
            if (interfaceMsg != null)
            {
                RaiseInterfaceMessageReceived(interfaceMsg);
            }
        }
        
        /// <summary>
        /// Maps one text reply to an InterfaceMessage using the first word of the command that was
        /// echoed. A reply may return a typed message, update shared state and return null, or
        /// both. Unrecognized words return null. Several branches parse with Enum.Parse or Convert
        /// and throw on unexpected text; such exceptions leave this method and reach the string
        /// stream's event.
        /// </summary>
        private InterfaceMessage ProcessStringMessage(SCFStringMessage msg)
        {
            if (msg.Cmd == null)
                return null;

            string rawCmd = msg.Header;
            string response = msg.Payload;

            string[] cmdParts = msg.CmdParts;
            string[] responseParts = msg.ResponseParts;

            int intResult;

            // Error replies are dropped, except for SHOWCENTERINGLIMIT, which is reported with a
            // null payload and the extra constructor flag set. Because they return here, error
            // replies never confirm a pending profile command, so that command is left for
            // SendCommands to resend.
            if (msg.CmdError)
            {
                switch (cmdParts[0])
                {
                    case "SHOWCENTERINGLIMIT":
                        return new InterfaceMessage(SCFMessageTypes.ShowCenteringLimit, null, true);
                    default:
                        return null;
                }
            }

            // Every reply that is not an error is matched against the profile commands still
            // waiting for confirmation. The keys are the upper-cased command names built by the
            // dictionary addCmd overloads, and the reply header must equal one of them exactly.
            // Removing the last key sets the event that SendCommands is waiting on.
            lock (_profileCmdsLock)
            {
                if (_profileCmds != null && _profileCmds.Count > 0)
                {
                    if (_profileCmds.Remove(rawCmd) && _profileCmds.Count == 0)
                    {
                        _profileCmdsEvent.Set();
                    }
                }
            }

            switch (cmdParts[0])
            {
                case "RTC":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "EPOCH":
                                if (int.TryParse(response, out intResult))
                                {
                                    // The response is a count of seconds after MiscUtils.EpochTime
                                    // taken in UTC. For example, a response of 60 gives one minute
                                    // after that epoch. Text that does not parse produces no
                                    // message.
                                    DateTime epoch = MiscUtils.EpochTime.UtcDateTime;
                                    DateTime dt = epoch.AddSeconds(intResult);
                                    return new InterfaceMessage(SCFMessageTypes.DateTime, dt);
                                }
                                break;
                        }
                    }
                    break;
                case "GREENTHRESHOLD":
                    // Unparsable threshold text becomes -1 rather than an exception.
                    return new InterfaceMessage(SCFMessageTypes.GreenThreshold, MiscUtils.TryParseInt(response, -1));

                case "YELLOWTHRESHOLD":
                    return new InterfaceMessage(SCFMessageTypes.YellowThreshold, MiscUtils.TryParseInt(response, -1));
                case "BUTTON":
                    // Bit 0: the test button, bit 1: the auto-focus button.
                    return new InterfaceMessage(SCFMessageTypes.TestAutoFocusButton, MiscUtils.TryParseInt(response, 0));
                case "USBENUM":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "COUNT":
                                // Unparsable count text becomes -1. HSFAILURE uses
                                // MiscUtils.TryParseBool and falls back to false.
                                return new InterfaceMessage(SCFMessageTypes.ResetCount, MiscUtils.TryParseInt(response, -1));
                            case "HSFAILURE":
                                return new InterfaceMessage(SCFMessageTypes.HSFailure, MiscUtils.TryParseBool(response, false));
                        }
                    }
                    break;
                case "FOCUSMOTOR":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "MOVEREL":
                                return new InterfaceMessage(SCFMessageTypes.FocusMotorMoveComplete, MiscUtils.TryParseInt(response, 0));
                        }
                    }
                    break;
                case "AFONINSERTOCCURED":
                    return new InterfaceMessage(SCFMessageTypes.AutoFocusOnInsertComplete, MiscUtils.TryParseInt(response, 0));
                case "NOTIFYAFONINSERT":
                    return new InterfaceMessage(SCFMessageTypes.NotifyAFOnInsert, ParseBoolOnOff(response));
                case "AUTOFOCUSONINSERT":
                    return new InterfaceMessage(SCFMessageTypes.AutoFocusOnInsert, ParseBoolOnOff(response));
                case "TESTONAUTOFOCUS":
                    return new InterfaceMessage(SCFMessageTypes.TestOnAutoFocus, ParseBoolOnOff(response));
                case "INSPECTOUTSIDEZONES":
                    return new InterfaceMessage(SCFMessageTypes.InspectOutsideZones, ParseBoolOnOff(response));
                case "AUTOFOCUS":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "TST":
                                // AUTOFOCUS TST carries a numeric AutoFocusResultCode, and
                                // unparsable text becomes code 0.
                                return new InterfaceMessage(SCFMessageTypes.AutoFocus, (AutoFocusResultCode)(MiscUtils.TryParseInt(response, 0)));
                            case "EXP":
                                // EXP, MINCONTRAST and OFFSET only store their value and fall
                                // through to return null. CALIBRATE then publishes the shared
                                // result, so those three replies have to arrive before it to be
                                // included.
                                _focusMotorCalResult.Exposure = MiscUtils.TryParseDouble(response, 0);
                                break;
                            case "MINCONTRAST":
                                _focusMotorCalResult.MinContrast = MiscUtils.TryParseDouble(response, 0);
                                break;
                            case "OFFSET":
                                _focusMotorCalResult.Offset = MiscUtils.TryParseDouble(response, 0);
                                break;
                            case "CALIBRATE":
                                _focusMotorCalResult.Result = MiscUtils.TryParseInt(response, 0);
                                return new InterfaceMessage(SCFMessageTypes.FocusMotorCalibrate, _focusMotorCalResult);
                        }
                    }
                    else
                    {
                        // A bare AUTOFOCUS reply is either STARTED, which gives a message with no
                        // payload, or a numeric result code. int.MinValue marks text that did not
                        // parse, and such replies are dropped.
                        if (response == "STARTED")
                        {
                            return new InterfaceMessage(SCFMessageTypes.AutoFocus);
                        }
                        int resultCode = MiscUtils.TryParseInt(response, int.MinValue);
                        if (resultCode != int.MinValue)
                        {
                            return new InterfaceMessage(SCFMessageTypes.AutoFocus, (AutoFocusResultCode)resultCode);
                        }
                    }
                    break;
                case "ADVANCEDFOCUS":
                    return new InterfaceMessage(SCFMessageTypes.AdvancedFocus, ParseBoolOnOff(response));

                case "TIM":
                    Console.WriteLine("time = {0}", response);
                    // Besides being published, the time is written to the console.
                    return new InterfaceMessage(SCFMessageTypes.DeviceTime, MiscUtils.TryParseInt(response, 0));

                case "UPDATEINPROGRESS":
                    return new InterfaceMessage(SCFMessageTypes.UpdateInProgress, MiscUtils.TryParseBool(response, false));

                case "FCMOBILE":
                    // Enum.Parse ignores case here and throws ArgumentException for text that
                    // names no EnabledFlags member. Only Enabled maps to true.
                    EnabledFlags flag = (EnabledFlags)Enum.Parse(typeof(EnabledFlags), response, true);
                    return new InterfaceMessage(SCFMessageTypes.FCMobileEnabled, flag == EnabledFlags.Enabled);

                case "PASSFAIL":
                    EnabledFlags f = (EnabledFlags)Enum.Parse(typeof(EnabledFlags), response, true);
                    return new InterfaceMessage(SCFMessageTypes.PassFailEnabled, f == EnabledFlags.Enabled);

                case "USBVIDEO":
                    EnabledFlags e = (EnabledFlags)Enum.Parse(typeof(EnabledFlags), response, true);
                    return new InterfaceMessage(SCFMessageTypes.USBVideoEnabled, e == EnabledFlags.Enabled);

                case "CENTER":
                    // Expects "x,y". Any other number of comma parts drops the reply, and a
                    // coordinate that does not parse becomes -1. For example, "320.5,240" gives X
                    // 320.5 and Y 240.
                    string[] xy = response.Split(new[] { ',' });
                    if (xy.Length != 2)
                    {
                        break;
                    }
                    FiberCenter center = new FiberCenter();
                    center.XCenter = MiscUtils.TryParseDouble(xy[0], -1.0);
                    center.YCenter = MiscUtils.TryParseDouble(xy[1], -1.0);
                    return new InterfaceMessage(SCFMessageTypes.FiberCenter, center);

                case "LANGUAGE":
                    CultureInfo ci = null;
                    try
                    {
                        // Culture names are matched without regard to case, so the upper-cased
                        // text still resolves. An unknown name raises CultureNotFoundException,
                        // which derives from ArgumentException. That exception is caught, and the
                        // message is still published with a null culture.
                        ci = new CultureInfo(response.ToUpper());
                    }
                    catch (FormatException)
                    {
                    }
                    catch (ArgumentException)
                    {
                    }
                    return new InterfaceMessage(SCFMessageTypes.Language, ci);

                case "RBG":
                    LEDNormalizeResult rbgResult = new LEDNormalizeResult();
                    // The RBG reply carries only a colour offset and is always reported as a pass.
                    rbgResult.ColorOffest = MiscUtils.TryParseDouble(response, 0);
                    rbgResult.Pass = true;
                    return new InterfaceMessage(SCFMessageTypes.LEDNormalize, rbgResult);

                case "MFG":
                    LEDNormalizeResult mfgResult = new LEDNormalizeResult();
                    // Three response parts mean low shutter, high shutter and colour offset, and
                    // the result is a pass. Any other shape is read as the low shutter alone and
                    // is reported as a failure.
                    if (responseParts.Length == 3)
                    {
                        mfgResult.LowShutter = MiscUtils.TryParseInt(responseParts[0], 0);
                        mfgResult.HighShutter = MiscUtils.TryParseInt(responseParts[1], 0);
                        mfgResult.ColorOffest = MiscUtils.TryParseDouble(responseParts[2], 0);
                        mfgResult.Pass = true;
                    }
                    else
                    {
                        mfgResult.LowShutter = MiscUtils.TryParseInt(response, 0);
                        mfgResult.Pass = false;
                    }
                    return new InterfaceMessage(SCFMessageTypes.LEDNormalize, mfgResult);

                case "MEM":
                    if (responseParts.Length > 0)
                    {
                        // Only the last response part is used. Convert.ToByte throws for text
                        // outside 0 to 255 or text that is not numeric.
                        return new InterfaceMessage(SCFMessageTypes.Memory, Convert.ToByte(responseParts[responseParts.Length - 1]));
                    }
                    break;
                case "EXP0SHUTTER":
                    // Convert.ToInt32 throws on text that is not numeric, and that exception
                    // leaves this method.
                    return new InterfaceMessage(SCFMessageTypes.Exp0Shutter, Convert.ToInt32(response));
                case "EXP1000SHUTTER":
                    return new InterfaceMessage(SCFMessageTypes.Exp1000Shutter, Convert.ToInt32(response));

                case "SDC":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "SAVEUPL":
                                // The third command part, with quotes removed, is checked for
                                // FONTS.DAT, then STRINGS.TXT, then BOOT.BIN. Any other file is
                                // reported as SaveUpload. In every case success means the response
                                // is SUCCESS, ignoring case. With fewer than three parts the reply
                                // is dropped.
                                if ((cmdParts.Length < 3))
                                    break;
                                else if (cmdParts[2].Replace("\"", string.Empty).Contains("FONTS.DAT"))
                                    return new InterfaceMessage(SCFMessageTypes.SaveFonts, (response.ToUpper() == "SUCCESS"));
                                else if (cmdParts[2].Replace("\"", string.Empty).Contains("STRINGS.TXT"))
                                    return new InterfaceMessage(SCFMessageTypes.SaveStrings, (response.ToUpper() == "SUCCESS"));
                                else if (cmdParts[2].Replace("\"", string.Empty).Contains("BOOT.BIN"))
                                    return new InterfaceMessage(SCFMessageTypes.SaveBootBin, (response.ToUpper() == "SUCCESS"));
                                return new InterfaceMessage(SCFMessageTypes.SaveUpload, response.ToUpper() == "SUCCESS");
                            case "MKDIR":
                                // Only a response that parses to 1 counts as success, so
                                // unparsable text counts as failure.
                                return new InterfaceMessage(SCFMessageTypes.CreateDirectory, (MiscUtils.TryParseInt(response, 0) == 1 ? true : false));

                            case "DEL":
                                return new InterfaceMessage(SCFMessageTypes.DeleteFileDir, (MiscUtils.TryParseInt(response, 0) == 1 ? true : false));

                            case "DIR":
                                // START and END bracket a listing. The entries themselves arrive
                                // as binary text messages, and ProcessTextMessage adds them to
                                // _currentDirListing while gettingDir is set. END publishes that
                                // shared list.
                                switch (response)
                                {
                                    case "START":
                                        gettingDir = true;
                                        _currentDirListing.Clear();
                                        break;
                                    case "END":
                                        gettingDir = false;
                                        return new InterfaceMessage(SCFMessageTypes.DirectoryListing, _currentDirListing);
                                    default:
                                        break;
                                }
                                break;

                            default:
                                break;
                        }
                    }
                    break;

                case "BMP":
                    // BMP, UPDATE and UPDATE_WIFI are true only for a response of 1, while WIFI
                    // UPDATE forwards the integer itself.
                    return new InterfaceMessage(SCFMessageTypes.SaveBitmaps, MiscUtils.TryParseInt(response, 0) == 1);

                case "UPDATE":
                    return new InterfaceMessage(SCFMessageTypes.NeedsUpdate, MiscUtils.TryParseInt(response, 0) == 1);

                case "WIFI":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "UPDATE":
                                return new InterfaceMessage(SCFMessageTypes.UpdateWifi, MiscUtils.TryParseInt(response, 0));
                            default:
                                break;
                        }
                    }
                    break;

                case "UPDATE_WIFI":
                    return new InterfaceMessage(SCFMessageTypes.NeedsWifiUpdate, MiscUtils.TryParseInt(response, 0) == 1);

                case "CHG":
                    // The response must have at least two characters or Substring throws. An
                    // optional 0x prefix is removed before the hexadecimal parse, so "0x1A2B" and
                    // "1A2B" both give 6699.
                    if (response.Substring(0, 2).Equals("0x"))
                    {
                        response = response.Substring(2);
                    }
                    string result = response;
                    int value = Int32.Parse(result, NumberStyles.HexNumber);
                    return new InterfaceMessage(SCFMessageTypes.UnlockChallenge, value);

                case "RSP":
                    // RSP is true only for 1, and ULK only for UNLOCKED in any case.
                    return new InterfaceMessage(SCFMessageTypes.UnlockResponse, MiscUtils.TryParseInt(response, 0) == 1);

                case "ULK":
                    return new InterfaceMessage(SCFMessageTypes.UnlockState, response.ToUpper() == "UNLOCKED");

                case "SNO":
                    return new InterfaceMessage(SCFMessageTypes.SerialNumber, response);

                case "LABEL":
                    return new InterfaceMessage(SCFMessageTypes.Label, response);

                case "HW_ASM":
                    return new InterfaceMessage(SCFMessageTypes.HardwareAssembly, response);

                case "HW_VER":
                    return new InterfaceMessage(SCFMessageTypes.HardwareVersion, response);

                case "VER":
                    Version fwVersion = new Version(response.Replace("!", string.Empty));
                    return new InterfaceMessage(SCFMessageTypes.FirmwareVersion, fwVersion);

                case "LOWMAGEXPLIVE":
                    // Exposures are rounded to one decimal, so 12.34 is reported as 12.3.
                    // Unparsable text becomes 0.
                    return new InterfaceMessage(SCFMessageTypes.Exposure, Math.Round(MiscUtils.TryParseDouble(response, 0), 1));

                case "HIGHMAGEXPLIVE":
                    return new InterfaceMessage(SCFMessageTypes.HighExposure, Math.Round(MiscUtils.TryParseDouble(response, 0), 1));

                case "LOWMAGEXPSTILL":
                    return new InterfaceMessage(SCFMessageTypes.LowExposureStill, Math.Round(MiscUtils.TryParseDouble(response, 0), 1));

                case "HIGHMAGEXPSTILL":
                    return new InterfaceMessage(SCFMessageTypes.HighExposureStill, Math.Round(MiscUtils.TryParseDouble(response, 0), 1));

                case "MAG":
                    // This and the following Enum.Parse branches ignore case but throw for unknown
                    // names.
                    return new InterfaceMessage(SCFMessageTypes.Magnification, (ZoomLevel)Enum.Parse(typeof(ZoomLevel), response, true));

                case "MOD":
                    return new InterfaceMessage(SCFMessageTypes.Model, response);

                case "VID":
                    return new InterfaceMessage(SCFMessageTypes.Video, ParseBoolOnOff(response));

                case "FORCEUSBFS":
                    return new InterfaceMessage(SCFMessageTypes.ForceUSBFS, ParseBoolOnOff(response));

                case "USBVIDEOSIZE":
                    return new InterfaceMessage(SCFMessageTypes.LiveFrameSize, (LiveVideoParameters)Enum.Parse(typeof(LiveVideoParameters), response, true));

                case "CENTERTRACKING":
                    // CENTERTRACKING is true only for the exact text "1", which matches what
                    // ProcessSentMessage sends for CenterTracking.
                    return new InterfaceMessage(SCFMessageTypes.CenterTracking, (response == "1"));

                case "FIBERTRACKING":
                    return new InterfaceMessage(SCFMessageTypes.FiberTracking, (FiberTracking)Enum.Parse(typeof(FiberTracking), response, true));

                case "ENHANCEUSBCONTRAST":
                    return new InterfaceMessage(SCFMessageTypes.EnhanceUSBContrast, (ImageContrast)Enum.Parse(typeof(ImageContrast), response, true));

                case "NTSCUMPERPIXEL":
                    return new InterfaceMessage(SCFMessageTypes.NTSCMicronsPerPixel, MiscUtils.TryParseDouble(response, 0));

                case "NTSCCLADDINGDIAM":
                    return new InterfaceMessage(SCFMessageTypes.NTSCCladdingDiameter, MiscUtils.TryParseDouble(response, 0));

                case "NTSCFIBERKIND":
                    return new InterfaceMessage(SCFMessageTypes.NTSCFiberKind, response);

                case "USP":
                    return new InterfaceMessage(SCFMessageTypes.Speed, (USBSpeed)Enum.Parse(typeof(USBSpeed), response, true));

                case "FINDCENTERONCAPTURE":
                    return new InterfaceMessage(SCFMessageTypes.FindCenterOnCapture, ParseBoolOnOff(response));

                case "SUPPORTSREPEATEDCAPTURE":
                    // This reply is reported as true whatever its response text is.
                    return new InterfaceMessage(SCFMessageTypes.SupportsRepeatedCapture, true);

                case "SENDFOCUS":
                    return new InterfaceMessage(SCFMessageTypes.SendFocus, ParseBoolOnOff(response));

                case "STILLIMAGEMAG":
                    return new InterfaceMessage(SCFMessageTypes.StillImageCaptureType, (StillImageCaptureType)Enum.Parse(typeof(StillImageCaptureType), response, true));

                case "CAPTUREBUTTONMODE":
                    return new InterfaceMessage(SCFMessageTypes.CaptureButtonMode, (CaptureButtonMode)Enum.Parse(typeof(CaptureButtonMode), response, true));

                case "USBCONNECTMODE":
                    return new InterfaceMessage(SCFMessageTypes.USBConnectMode, (USBConnectMode)Enum.Parse(typeof(USBConnectMode), response, true));

                case "BTN":
                    // The button mask is decoded by ParseButtonPress, which returns null for masks
                    // it does not recognize.
                    return ParseButtonPress(responseParts);

                case "PNX":
                    return new InterfaceMessage(SCFMessageTypes.PanX, MiscUtils.TryParseInt(response, 0));

                case "PNY":
                    return new InterfaceMessage(SCFMessageTypes.PanY, MiscUtils.TryParseInt(response, 0));

                case "UMPERPIXEL":
                    return new InterfaceMessage(SCFMessageTypes.UMPerPixel, MiscUtils.TryParseDouble(response, 0));

                case "ECH":
                    // ECH replies mark the end of bulk loads. ParseEchoCommand publishes the
                    // collections that built up before them.
                    return ParseEchoCommand(response);

                case "CLADDINGDIAM":
                    return new InterfaceMessage(SCFMessageTypes.CladdingDiameter, MiscUtils.TryParseDouble(response, 0));

                case "COREDIAM":
                    return new InterfaceMessage(SCFMessageTypes.CoreDiameter, MiscUtils.TryParseDouble(response, 0));

                case "FIBERKIND":
                    return new InterfaceMessage(SCFMessageTypes.FiberKind, response);

                case "CAL":
                    // ParseCalParams updates the shared calibration for the slot and returns it.
                    // It returns null only when the command has fewer than three parts.
                    StoredCalibration stored = ParseCalParams(cmdParts, response);
                    if (stored != null)
                        return new InterfaceMessage(SCFMessageTypes.UpdateCalibrationParameter, stored);
                    break;

                case "SEL":
                    return new InterfaceMessage(SCFMessageTypes.SelectedCalibrationIndex, MiscUtils.TryParseInt(response, -1));

                case "TINY":
                    //Ignore responses from processor that were generated by the device's cmd responder (e.g. OPMNDX...)
                    if (cmdParts.Length <= 1)
                        break;
                    // UPDATE passes unless the response is FAIL. VERSION passes and parses a
                    // System.Version, which throws on a malformed value. Any other subcommand
                    // publishes an empty TinyInfo.
                    TinyInfo tiny = new TinyInfo();
                    switch (cmdParts[1])
                    {
                        case "UPDATE":
                            tiny.Pass = (response != "FAIL");
                            break;
                        case "VERSION":
                            tiny.Pass = true;
                            tiny.Version = new Version(response);
                            break;
                        default:
                            break;
                    }
                    return new InterfaceMessage(SCFMessageTypes.TinyCommand, tiny);

                case "FBI":
                    UploadInfo fbiInfo = new UploadInfo();
                    // The flash status is the integer response, and unparsable text becomes 0.
                    fbiInfo.FlashStatus = MiscUtils.TryParseInt(response, 0);
                    return new InterfaceMessage(SCFMessageTypes.FlashFirmware, fbiInfo);

                case "UPL":
                    UploadInfo uploadInfo = new UploadInfo();
                    // The first response part is always the status. More than two parts mean a
                    // payload acknowledgement, where the third part is the size. When the second
                    // part is ":" and a fourth exists, that fourth part is a hexadecimal checksum,
                    // or -1 when it is the word bytes. "0 : 512 1F" gives status 0, size 512 and
                    // checksum 31. Shorter replies are reported as an UploadRequest.
                    uploadInfo.UploadStatus = MiscUtils.TryParseInt(responseParts[0], 0);
                    if (responseParts.Length > 2)
                    {
                        uploadInfo.UploadSize = MiscUtils.TryParseInt(responseParts[2], 0);
                        if (responseParts[1] == ":" && responseParts.Length >= 4)
                        {
                            if (string.Compare(responseParts[3], "bytes", true) == 0)
                            {
                                uploadInfo.UploadChecksum = -1;
                            }
                            else
                            {
                                uploadInfo.UploadChecksum = MiscUtils.TryParseHexInt(responseParts[3], 0);
                            }
                        }
                        return new InterfaceMessage(SCFMessageTypes.UploadPayload, uploadInfo);
                    }
                    return new InterfaceMessage(SCFMessageTypes.UploadRequest, uploadInfo);

                case "OPMSTORE":
                    return new InterfaceMessage(SCFMessageTypes.DeleteOPMData, ParseBoolOnOff(response));

                case "USBAPP":
                    USBAppState appState = (USBAppState)Enum.Parse(typeof(USBAppState), response);
                    return new InterfaceMessage(SCFMessageTypes.USBAppState, appState);

                case "APP":
                    AppState appMode = (AppState)Enum.Parse(typeof(AppState), response);
                    return new InterfaceMessage(SCFMessageTypes.AppState, appMode);
                case "OPMREAD":
                    return new InterfaceMessage(SCFMessageTypes.ReadingValues, ParseReading(response));

                case "OPMFUNC":
                    return ParseOPMFunc(cmdParts, response);

                case "OPMWAV":
                    // OPMWAV replies only update _deviceWavelengths. The set is published later on
                    // the WAVLENGTH_LOAD_COMPLETE echo.
                    ParseOPMWave(cmdParts, response);
                    break;

                case "OPMCAL":
                    //Ignore responses from processor that were generated by the device's cmd responder (e.g. OPMNDX...)
                    if (cmdParts.Length != 2 || cmdParts[1] != "EXP_DATE")
                        break;
                    DateTime expDate;
                    // Only OPMCAL EXP_DATE is reported. If the invariant-culture parse fails,
                    // expDate is left at DateTime.MinValue and is still published.
                    DateTime.TryParse(response, CultureInfo.InvariantCulture, DateTimeStyles.None, out expDate);
                    return new InterfaceMessage(SCFMessageTypes.OPMCalExpDate, expDate);

                case "PROFILE":
                    // ParseProfleCommands splits the full original reply again with a regex that
                    // keeps quoted text together, instead of using the parts that were already
                    // split.
                    return ParseProfleCommands(msg.OriginalString);

                case "IMGSTORE":
                    return ParseImageStoreCommands(cmdParts, response);

                case "OPMTYPE":
                    return new InterfaceMessage(SCFMessageTypes.OPMType, (OPMType)Enum.Parse(typeof(OPMType), response, true));

                case "TST":
                    // STARTED opens a fresh import package. Any other response is the final
                    // result: the collected images are attached, the text becomes a TestErrorCode
                    // (unparsable gives 0), and the package is published and then released. That
                    // step expects _curImportPackage to have been created earlier.
                    if (MiscUtils.EqualsIgnoreCase(response, "STARTED"))
                    {
                        InitImportPackage();
                        return new InterfaceMessage(SCFMessageTypes.TestStarted);
                    }
                    else
                    {
                        PopulateImportPackageWithImages();
                        _curImportPackage.TestErrorCode = (TestErrorCode)MiscUtils.TryParseInt(response, 0);
                        InterfaceMessage importFinishedMessage = new InterfaceMessage(SCFMessageTypes.TestFinished, _curImportPackage);
                        DisposeImportPackage();
                        return importFinishedMessage;
                    }

                case "MINCENTRATIONUM":
                    return new InterfaceMessage(SCFMessageTypes.MinCentrationUM, MiscUtils.TryParseInt(response, -1));

                case "OVERLAYMODE":
                    OverlayMode overlayMode = OverlayMode.None;
                    // RINGS and RINGS+TABLE map to their modes. Any other text, including NONE,
                    // becomes OverlayMode.None.
                    if (response == "RINGS")
                        overlayMode = OverlayMode.Rings;
                    else if (response == "RINGS+TABLE")
                        overlayMode = OverlayMode.RingsAndTable;
                    return new InterfaceMessage(SCFMessageTypes.TestedImageOverlays, overlayMode);

                case "SAVE":
                    // Both 0 and 1 report that the save finished, and other responses are dropped.
                    switch (response)
                    {
                        case "STARTED":
                            return new InterfaceMessage(SCFMessageTypes.SaveStarted);
                        case "0":
                        case "1":
                            return new InterfaceMessage(SCFMessageTypes.SaveFinished);
                        case "BUTTONPRESSED":
                            return new InterfaceMessage(SCFMessageTypes.SaveButtonPressed);
                        default:
                            break;
                    }
                    break;

				case "POWER":
					// Reported without a payload whatever the response is.
					return new InterfaceMessage(SCFMessageTypes.Power);

                case "SHOWCENTERINGLIMIT":
                    // ON, in any case, is true. Anything else is false.
                    return new InterfaceMessage(SCFMessageTypes.ShowCenteringLimit, MiscUtils.EqualsIgnoreCase(response, "ON"));
                    
                case "USBSTATUS":
                    // The array always has two slots. They are filled only when there are at least
                    // two response parts, and a slot whose part fails HardwareID.TryParse keeps
                    // the value the out parameter receives.
                    HardwareID[] instanceIDs = new HardwareID[2];
                    if (responseParts.Length >= 2)
                    {
                        HardwareID.TryParse(responseParts[0], out instanceIDs[0]);
                        HardwareID.TryParse(responseParts[1], out instanceIDs[1]);
                    }
                    return new InterfaceMessage(SCFMessageTypes.USBStatus, instanceIDs);
					
                case "BATTERY":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "LEVEL":
                                // LEVEL and VOLTS parse the first response part with the current
                                // culture, and replies that fail to parse are dropped.
                                if (int.TryParse(responseParts[0], out intResult))
                                {
                                    return new InterfaceMessage(SCFMessageTypes.BatteryLevel, intResult);
                                }
                                break;
                            case "VOLTS":
                                double doubleResult;
                                if (double.TryParse(responseParts[0], out doubleResult))
                                {
                                    return new InterfaceMessage(SCFMessageTypes.BatteryLevelVolts, doubleResult);
                                }
                                break;
                            case "CHARGESTATE":
                                BatteryChargeState chargeState;
                                // Slashes are removed before the case-insensitive enum match, and
                                // HEALTH also removes underscores, so "A/B" is matched as "AB".
                                // Text that names no member is dropped.
                                if ((response != null) && Enum.TryParse(response.Replace("/", ""), true, out chargeState))
                                {
                                    return new InterfaceMessage(SCFMessageTypes.BatteryChargeState, chargeState);
                                }
                                break;
                            case "HEALTH":
                                BatteryHealth health;
                                if ((response != null) && Enum.TryParse(response.Replace("/", "").Replace("_", ""), true, out health))
                                {
                                    return new InterfaceMessage(SCFMessageTypes.BatteryHealth, health);
                                }
                                break;
                        }
                    }
                    break;

                case "TIMEOUT":
                    // The second command part selects the power source (0 or 1) and the third
                    // selects AUTOOFF or SCREENSAVER. "1 SCREENSAVER" maps to Screensaver_OnPower.
                    // An unknown duration is published as a null AutoOffTime, and an unknown
                    // combination is dropped.
                    if (cmdParts.Length > 2)
                    {
                        AutoOffTime? autoOffTime = null;
                        switch (response)
                        {
                            case "NEVER":
                                autoOffTime = AutoOffTime.Never;
                                break;
                            case "1MIN":
                                autoOffTime = AutoOffTime.OneMin;
                                break;
                            case "5MIN":
                                autoOffTime = AutoOffTime.FiveMin;
                                break;
                            case "10MIN":
                                autoOffTime = AutoOffTime.TenMin;
                                break;
                            case "30MIN":
                                autoOffTime = AutoOffTime.ThirtyMin;
                                break;
                        }

                        string key;

                        switch (cmdParts[1] + " " + cmdParts[2])
                        {
                            case "0 AUTOOFF":
                                key = SCFMessageTypes.AutoOff_OnBattery;
                                break;
                            case "1 AUTOOFF":
                                key = SCFMessageTypes.AutoOff_OnPower;
                                break;
                            case "0 SCREENSAVER":
                                key = SCFMessageTypes.Screensaver_OnBattery;
                                break;
                            case "1 SCREENSAVER":
                                key = SCFMessageTypes.Screensaver_OnPower;
                                break;
                            default:
                                key = null;
                                break;
                        }

                        if (key != null)
                            return new InterfaceMessage(key, autoOffTime);
                    }
                    break;

				case "USERINFO":
					if (cmdParts.Length > 2)
					{
					    switch (cmdParts[2])
					    {
					        case "VALUE":
					            // Only USERINFO replies whose third command part is VALUE are
					            // reported, with the raw response as the payload.
					            return new InterfaceMessage(SCFMessageTypes.UserInfoFieldValue, response);
					    }
					}
					break;

                case "OPMCXNSTATUS":
                    return new InterfaceMessage(SCFMessageTypes.IsOPMConnected, MiscUtils.TryParseBool(response, false));
            }

            return null;
        }

        /// <summary>
        /// Payloads shorter than 16 bytes cannot hold the 14-byte header plus pixel data, so they
        /// are ignored. A frame is forwarded only if CreateVideoFrame returned it complete.
        /// </summary>
        private void ProcessVideoFrame(byte[] data)
        {
            if (data.Length < 16 || !_processVideoFrames)
                return;

            VideoImage vid = CreateVideoFrame(data);
            if (vid != null && vid.GoodPixels == (vid.Width * vid.Height))
            {
                InterfaceMessage imsg = new InterfaceMessage("VideoFrame", vid);
                RaiseInterfaceMessageReceived(imsg);
            }
        }

        private void ProcessStillImage(byte[] data)
        {
            //abort - very bad capture
            if (data.Length < 16)
                return;

            //process the image
            VideoImage vid = CreateVideoFrame(data);
            // Decoding is the same as for live frames, so a null here means a bad size, a bad
            // compression header or an exception.
            if (vid == null)
                return;

            //focus
            if ((14 + vid.Image.Length + 1) < data.Length)
            {
                // A 16-bit little-endian focus value may follow the image bytes, counted from the
                // end of the decoded buffer. If vid.Image has 100 bytes, bytes 114 and 115 are
                // read: 0x10 then 0x02 gives 528. The check above ensures both bytes exist.
                int focusIndex = 14 + vid.Image.Length;
                vid.StillImageRawFocus = (uint)data[focusIndex] + ((uint)data[focusIndex + 1] << 8);
            }

            // A complete still is added to the open import package's image list before it is
            // published, so PopulateImportPackageWithImages can place it later.
            if (vid != null && vid.GoodPixels == (vid.Width * vid.Height))
            {
                //save off for import package
                if (_curImportImageArray != null)  
					_curImportImageArray.Add(vid);

                //notify raw image received
                InterfaceMessage imsg = new InterfaceMessage("StillImageCapture", vid);
                RaiseInterfaceMessageReceived(imsg);
            }
        }

        /// <summary>
        /// The first six bytes are three 16-bit little-endian values: version, maximum record
        /// length and record count. The rest is read as text lines and parsed into records. The
        /// data is attached to any open import package and is always published. Payloads under 16
        /// bytes are ignored.
        /// </summary>
        private void ProcessPowerMeterData(byte[] data)
        {
            if (data.Length < 16)
            {
                return;
            }
            var stored = new StoredOPMData();
            stored.Version = (uint)(data[0] + (data[1] << 8));
            stored.MaxRecordLen = (uint)(data[2] + (data[3] << 8));
            stored.NumRecords = (uint)(data[4] + (data[5] << 8));
            List<String> rawLines = new List<string>();
            using (MemoryStream stream = new MemoryStream(data))
            {
                stream.Seek(6, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(stream);
                while (reader.Peek() >= 0)
                {
                    rawLines.Add(reader.ReadLine());
                }
            }
            stored.ParseRecords(rawLines);

            //attach to current inspection result and notify
            if (_curImportPackage != null)
            {
                // Linking the data here lets the package that TST, an inspection report or an
                // import echo publishes carry the OPM readings taken during the test.
                _curImportPackage.LinkedOPMData = stored;
            }
            var msg = new InterfaceMessage(SCFMessageTypes.LoadOPMData, stored);
            RaiseInterfaceMessageReceived(msg);
        }

        private void ProcessFileMessage(byte[] data)
        {
            if (data.Length < 16)
                return;

            SmartFiberFile file = new SmartFiberFile();
            file.Status = SmartFiberFileStatus.Success;

            //file type
            file.Type = data[0];

            //filename - strip extra 0x00
            string filename = Encoding.UTF8.GetString(data, 1, 13);
            // Bytes 1 to 13 hold the name, padded with NUL characters, and the text before the
            // first NUL is kept, so "A.TXT" followed by NULs gives "A.TXT". The field must contain
            // a NUL, otherwise IndexOf returns -1 and Substring throws.
            file.Name = filename.Substring(0, filename.IndexOf('\0'));

            //copy out the data
            file.Data = new byte[data.Length - 14];
            // The file contents are everything after the 14-byte header, copied into a new array.
            for (int i = 0, j = 14; i < file.Data.Length; i++, j++)
            {
                file.Data[i] = data[j];
            }

            //notify
            InterfaceMessage message = null;
            switch (data[0])
            {
                // Profile, directory, group directory, camera buffer and file-get types are
                // reported. Metadata only goes into the import package, and other types are
                // dropped without notice.
                case ProfileFile:
                    message = new InterfaceMessage(SCFMessageTypes.ProfileGet, file);
                    break;

                case ImageStoreDirectory:
                    message = new InterfaceMessage(SCFMessageTypes.ImportDirectory, file);
                    break;

                case ImageStoreGroupDirectory:
                    message = new InterfaceMessage(SCFMessageTypes.ImportGroupDirectory, file);
                    break;

                case ImageStoreMetaData:
                    // Metadata can arrive before any package has been opened, so one is created on
                    // demand to hold it.
                    if (_curImportPackage == null)
                        _curImportPackage = new ImportedImagePackage();
                    _curImportPackage.RawMetadata = file;
                    break;

                case SaveCameraBuffer:
                    message = new InterfaceMessage(SCFMessageTypes.SaveCameraBuffer, file);
                    break;
                case 76:
                    message = new InterfaceMessage(SCFMessageTypes.FileGet, file);
                    break;
                default:
                    break;
            }

            if (message != null)
            {
                RaiseInterfaceMessageReceived(message);
            }
        }

        private void ProcessTextMessage(byte[] data)
        {
            string s = Encoding.UTF8.GetString(data);
            // Only lines starting with "0:" that arrive during an SDC DIR listing are collected.
            // Other text passes on to the RTC handling below.
            if (gettingDir && s.StartsWith("0:"))
            {
                _currentDirListing.Add(s);
            }

            char[] cArr = new char[] { ' ' };
            // The line is split on spaces into at most seven non-empty tokens. The RTC branches
            // read the field name from token 1 and its value from token 3, so such lines need at
            // least four tokens.
            var dataAry = s.Split(cArr, 7, StringSplitOptions.RemoveEmptyEntries);
            // RTC read-back lines update one field of syncDateTime at a time. Each new DateTime is
            // built from the current values, so an out-of-range intermediate combination can
            // throw. MONTH keeps the stored day within the new month.
            if (s.StartsWith("RTC"))
            {
                switch (dataAry[1])
                {
                    case "READ":
                        // READ lines carry ERROR in token 2 when the clock cannot be read, and
                        // that only produces a log entry.
                        if (dataAry[2] == "ERROR")
                        {
                            Logger.Error("Unable to read Real time clock data, this unit might need to be serviced.");
                        }
                        break;

                    case "SEC":
                        syncDateTime = new DateTime(syncDateTime.Year, syncDateTime.Month, syncDateTime.Day, syncDateTime.Hour,
                                                    syncDateTime.Minute, MiscUtils.TryParseInt(dataAry[3], 0));
                        break;

                    case "MIN":
                        syncDateTime = new DateTime(syncDateTime.Year, syncDateTime.Month, syncDateTime.Day, syncDateTime.Hour,
                                                    MiscUtils.TryParseInt(dataAry[3], 0), syncDateTime.Second);
                        break;

                    case "HOUR":
                        syncDateTime = new DateTime(syncDateTime.Year, syncDateTime.Month, syncDateTime.Day, MiscUtils.TryParseInt(dataAry[3], 0),
                                                    syncDateTime.Minute, syncDateTime.Second);
                        break;

                    case "YEAR":
                        syncDateTime = new DateTime(MiscUtils.TryParseInt(dataAry[3], 0), syncDateTime.Month, syncDateTime.Day,
                                                    syncDateTime.Hour, syncDateTime.Minute, syncDateTime.Second);
                        break;

                    case "MONTH":
                        int month = MiscUtils.TryParseInt(dataAry[3], 0);
                        // For example, a stored day of 31 combined with month 4 is clamped to day
                        // 30. Other fields are not clamped, so a value out of range throws from
                        // the DateTime constructor.
                        syncDateTime = new DateTime(syncDateTime.Year, month, Math.Min(syncDateTime.Day, DateTime.DaysInMonth(syncDateTime.Year, month)),
                                                    syncDateTime.Hour, syncDateTime.Minute, syncDateTime.Second);
                        break;

                    case "DAY":
                        syncDateTime = new DateTime(syncDateTime.Year, syncDateTime.Month, MiscUtils.TryParseInt(dataAry[3], 0),
                                                    syncDateTime.Hour, syncDateTime.Minute, syncDateTime.Second);
                        break;

                    default:
                        break;
                }
            }
        }

        private void ProcessInspectionReport(byte[] data)
        {
            // The report text is stored on any open package and published as InspectionResult
            // whether or not a package is open.
            string testResult = Encoding.UTF8.GetString(data);
            if (_curImportPackage != null)
            {
                _curImportPackage.TestResultXML = testResult;
            }
            var msg = new InterfaceMessage(SCFMessageTypes.InspectionResult, testResult);
            RaiseInterfaceMessageReceived(msg);

            // For these device types the report itself completes the test, so the package is
            // finished here with Success instead of waiting for a TST result. This step expects a
            // package to be open.
            switch (_binaryMsgStream.DeviceType)
            {
                case SCFDeviceType.Dolphin:
                case SCFDeviceType.Bufeo:
                case SCFDeviceType.Boto:
                    //good time to get the test images
                    PopulateImportPackageWithImages();
                    _curImportPackage.TestErrorCode = TestErrorCode.Success;
                    InterfaceMessage importFinishedMessage = new InterfaceMessage(SCFMessageTypes.TestFinished, _curImportPackage);
                    DisposeImportPackage();
                    RaiseInterfaceMessageReceived(importFinishedMessage);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handled like stills, but through CreateFeatureMap. Complete maps are added to the open
        /// package's feature list, where PopulateImportPackageWithImages matches them to an image
        /// by NMPerPixel.
        /// </summary>
        private void ProcessFeatureMap(byte[] data)
        {
            if (data.Length < 16)
            {
                return;
            }
            VideoImage vid = CreateFeatureMap(data);
            if (vid != null && vid.GoodPixels == (vid.Width * vid.Height))
            {
				if (_curImportFeatureArray != null)
					_curImportFeatureArray.Add(vid);

                var imsg = new InterfaceMessage("FeatureMap", vid);
                RaiseInterfaceMessageReceived(imsg);
            }
        }

        /// <summary>
        /// Exact header-byte values for compressed data. After a match the byte is masked to its
        /// low nibble: 0xc1 and 0x81 give 1 and 0xa2 gives 2. That nibble becomes VideoImage's
        /// third constructor argument and the bytes-per-pixel factor in the row copies.
        /// </summary>
        enum CompressionType
        {
            None = 0, Fib_Lossy = 0xc1, Fib_Lossless = 0x81, RLE = 0xa2
        }

        /// <summary>
        /// Lossy decoder for one 8-bit image. Each row begins with a 7-bit seed. Every other pixel
        /// is a Fibonacci codeword, ending in two consecutive 1 bits, that selects an even change
        /// from the previous value. Pixels are written packed, width times height bytes with no row
        /// padding. Returns 0 on success, -1 for null buffers, -2 for non-positive sizes and -3 for
        /// a malformed or truncated stream.
        /// </summary>
        public static int Fibonacci_Decode(byte[] dst, byte[] src, int srcOffset, int srcLen, int width, int height) 
        {
            // Weights of the successive bit positions in a codeword. A 1 bit in position k adds
            // fibbonacciSeq[k-1], and codewords have at most 12 weighted positions.
            uint[] fibbonacciSeq = {1, 2, 3, 5, 8, 13, 21, 34, 55, 89, 144, 233 };

            if (dst == null || src == null) {
                return -1;
            }

            if (width <= 0 || height <= 0) {
                return -2;
            }

            // tempNum is a bit buffer aligned to its most significant bit, and bit_cnt counts the
            // valid bits in it. row counts the pixels still to decode in the current row, and 0
            // means the next pixel is a row seed.
            int image_size = width * height;
            int row = 0;
            int index = srcOffset;
            int index_dst = 0;
            int last_value = 0;
            uint tempNum = 0;
            int bit_cnt = 0;

            while (image_size != 0) {
                //refill the bit buffer
                while (bit_cnt <= 24 && index < srcLen) {
                    // Each byte is placed just below the bits already buffered. Refilling stops
                    // once more than 24 bits are held, so a whole byte always fits, or when the
                    // source runs out.
                    uint uReadTmp = src[index++];
                    tempNum |= uReadTmp << (24 - bit_cnt);
                    bit_cnt += 8;
                }

                if (row == 0) {
                    //first pixel of a row
                    last_value = 2 * (int)((tempNum >> 25) & 0x00ff);
                    // The top 7 bits are doubled into an even value from 0 to 254. For example,
                    // bits 0110010 (50) seed the row with 100.
                    dst[index_dst++] = (byte)last_value;
                    tempNum <<= 7;
                    bit_cnt -= 7;
                    image_size--;
                    row = width - 1;
                }
                else {
                    int tag_len = 0;
                    uint tag_num = 0;
                    int index_delta = 0;
                    bool rowDone = false;
                    // Scans buffered bits one at a time. A 1 that directly follows a 1 ends the
                    // codeword and is not weighted itself. Several pixels can be decoded from one
                    // buffer fill, and a codeword cut off at the end of the buffer is kept
                    // unconsumed to be rescanned after the next refill.
                    while (tag_len < bit_cnt) {
                        tag_len++;
                        uint bit = tempNum & (0x80000000u >> (tag_len - 1));
                        tag_num |= bit;

                        if (bit != 0) {
                            if (tag_len > 1 && ((tag_num >> (32 - tag_len)) & 0x03) == 0x03) {
                                // The codeword value n becomes an even step: odd n gives n-1 and
                                // even n gives -n, so n=1,2,3,4 gives 0,-2,+2,-4. The codeword
                                // "11" (n=1) repeats the previous value.
                                int signFlag = ((index_delta & 0x01) != 0) ? (index_delta - 1) : (-index_delta);
                                int curr_value = last_value + signFlag;
                                int calc_value = curr_value;
                                // A step of plus or minus 2 is written as the midpoint while the
                                // full step is kept as the new reference. From 100, "011" (n=2)
                                // gives step -2, writes 99, and continues from 98.
                                if (Math.Abs(signFlag) == 2) {
                                    calc_value = (last_value + curr_value) / 2;
                                }
                                last_value = curr_value;

                                dst[index_dst++] = (byte)calc_value;
                                tempNum <<= tag_len;
                                image_size--;
                                bit_cnt -= tag_len;
                                row = row - 1;

                                // When a row ends, the scan stops so that the outer loop reads the
                                // next row's 7-bit seed rather than a codeword.
                                if (row == 0) { // 'DINGDONG'
                                    rowDone = true;
                                    break;
                                }

                                tag_len = 0;
                                tag_num = 0;
                                index_delta = 0;
                            }
                            else {
                                // A weighted bit beyond position 12 has no entry in the table, so
                                // the stream is rejected before indexing past it.
                                if (tag_len > 0xC) {
                                    return -3;
                                }
                                index_delta += (int)fibbonacciSeq[tag_len - 1];
                            }
                        }
                    }

                    // A partial codeword with more than 24 bits buffered would need more room than
                    // a refill can add, so the stream is treated as corrupt.
                    if (bit_cnt > 24 && row > 0) {
                        return -3;
                    }

                    // The source is used up, pixels are still missing and no row just ended, so no
                    // more input can finish the image.
                    if (!rowDone && image_size > 0 && index >= srcLen) {
                        return -3;
                    }
                }
            }

            // check, to see if there is data compression error.
            if (tempNum != 0) {
                // After the last pixel every consumed bit has been shifted out, so any 1 bit still
                // buffered means extra or misaligned data.
                return -3;
            }

            return 0;
        }

        /// <summary>
        /// Lossless variant of Fibonacci_Decode. Row seeds use a full 8 bits, codewords may use 14
        /// weighted positions, and each codeword maps to a step of one in either direction through
        /// a zigzag order, with no midpoint smoothing. Return codes and packed output are the same
        /// as Fibonacci_Decode.
        /// </summary>
        public static int Fibonacci_Decode_Lossless(byte[] dst, byte[] src, int srcOffset, int srcLen, int width, int height) 
        {
            uint[] fibbonacciSeq = {1, 2, 3, 5, 8, 13, 21, 34, 55, 89, 144, 233, 377, 610 };

            if (dst == null || src == null) {
                return -1;
            }

            if (width <= 0 || height <= 0) {
                return -2;
            }

            int image_size = width * height;
            int row = 0;
            int index = srcOffset;
            int index_dst = 0;
            int last_value = 0;
            uint tempNum = 0;
            int bit_cnt = 0;

            while (image_size != 0) {
                //refill the bit buffer
                while (bit_cnt <= 24 && index < srcLen) {
                    uint uReadTmp = src[index++];
                    tempNum |= uReadTmp << (24 - bit_cnt);
                    bit_cnt += 8;
                }

                if (row == 0) {
                    //first pixel of a row
                    last_value = (int)((tempNum >> 24) & 0x00ff);
                    // The top 8 bits are taken as the seed directly, so any byte value can start a
                    // row.
                    dst[index_dst++] = (byte)last_value;
                    tempNum <<= 8;
                    bit_cnt -= 8;
                    image_size--;
                    row = width - 1;
                }
                else {
                    int tag_len = 0;
                    uint tag_num = 0;
                    int index_delta = 0;
                    bool rowDone = false;
                    while (tag_len < bit_cnt) {
                        tag_len++;
                        uint bit = tempNum & (0x80000000u >> (tag_len - 1));
                        tag_num |= bit;

                        if (bit != 0) {
                            if (tag_len > 1 && ((tag_num >> (32 - tag_len)) & 0x03) == 0x03) {
                                // Zigzag mapping of m = n-1: even m gives m/2 and odd m gives
                                // -(m+1)/2, so n=1,2,3,4,5 gives 0,-1,+1,-2,+2. From 100, "011"
                                // (n=2) writes 99.
                                index_delta--;

                                int signFlag;
                                if ((index_delta % 2) == 1) {
                                    signFlag = (index_delta + 1) / (-2);
                                }
                                else {
                                    signFlag = index_delta / 2;
                                }

                                // The sum is cast to byte, so it wraps modulo 256 and is never
                                // clamped.
                                last_value = last_value + signFlag;
                                dst[index_dst++] = (byte)last_value;
                                tempNum <<= tag_len;
                                image_size--;
                                bit_cnt -= tag_len;
                                row = row - 1;

                                if (row == 0) { // 'DINGDONG'
                                    rowDone = true;
                                    break;
                                }

                                tag_len = 0;
                                tag_num = 0;
                                index_delta = 0;
                            }
                            else {
                                // The table has 14 weights, so a weighted bit past position 14
                                // marks the stream as corrupt.
                                if (tag_len > 0xE) { // error case.
                                    return -3;
                                }
                                index_delta += (int)fibbonacciSeq[tag_len - 1];
                            }
                        }
                    }

                    if (bit_cnt > 24 && row > 0) { // error case
                        return -3;
                    }

                    if (!rowDone && image_size > 0 && index >= srcLen) {
                        return -3;
                    }
                }
            }

            // check, to see if there is data compression error.
            if (tempNum != 0) {
                return -3;
            }

            return 0;
        }

        /// <summary>
        /// When true, CreateVideoFrame overwrites the bytes at Width*4+4, Width*4+5, Width*5+4 and
        /// Width*5+5 of each complete frame with 0 for an even SequenceID and 255 for an odd one,
        /// so successive frames toggle that small patch.
        /// </summary>
        public static bool EnableFrameFlicker { get; set; }

        /// <summary>
        /// When set (by the dig files generator), each decoded frame keeps a copy of its message in
        /// VideoImage.OriginalBytes.
        /// </summary>
        public static bool IsDFGEnabled { get; set; }

        /// <summary>
        /// Interprets a SCF video image message.
        /// </summary>
        internal static VideoImage CreateVideoFrame(byte[] message)
        {
            // Every failure, including index errors on a truncated message, is caught below and
            // logged, and the method returns null.
            try
            {
                // Header layout, with multi-byte fields little-endian: byte 0 sequence, 1
                // compression, 2-3 width, 4-5 height, 6 focus quality, 7 focus high-water mark,
                // 8-9 nanometres per pixel, 10-11 and 12-13 fiber centre X and Y. Pixel data
                // starts at byte 14.
                byte[] bytes = message;
                byte SequenceID = bytes[0];
                int CompressionHeader = bytes[1];
                int Width = bytes[2] + (bytes[3] << 8);
                int Height = bytes[4] + (bytes[5] << 8);
                int PixelCount = Width * Height;
                CompressionType Compression = CompressionType.None;
                // Only the exact Fibonacci values count as compressed. Any other header byte means
                // uncompressed data, and the byte itself is used as the bytes-per-pixel factor.
                if (CompressionHeader == (int)CompressionType.Fib_Lossy)
                    Compression = CompressionType.Fib_Lossy;
                else if (CompressionHeader == (int)CompressionType.Fib_Lossless)
                    Compression = CompressionType.Fib_Lossless;
                if (Compression != CompressionType.None)
                    CompressionHeader &= 0x0F;

                // Frames larger than 640 by 480, or with a zero dimension, are logged as corrupt
                // and null is returned.
                if (PixelCount > 0 && Width <= 640 && Height <= 480)
                {
                    uint FocusQuality = bytes[6];
                    uint FocusHighWaterMark = bytes[7];
                    uint NMPerPixel = (uint)(bytes[8] + (bytes[9] << 8)); //10e-9 or nanometer
                    uint FiberCenterX = (uint)(bytes[10] + (bytes[11] << 8));
                    uint FiberCenterY = (uint)(bytes[12] + (bytes[13] << 8));

                    VideoImage vid = null;
                    vid = new VideoImage(Width, Height, CompressionHeader);

                    vid.SequenceID = SequenceID;
                    vid.FocusQuality = FocusQuality;
                    vid.FocusHighWaterMark = FocusHighWaterMark;
                    vid.NMPerPixel = NMPerPixel;
                    vid.FiberCenterX = FiberCenterX;
                    vid.FiberCenterY = FiberCenterY;
                    vid.OriginalMessageLength = bytes.Length;
                    if (IsDFGEnabled)
                        vid.OriginalBytes = (byte[])bytes.Clone();

                    // Width isn't exactly the real scan line stride.  We need to
                    // compute the actual value.
                    if (Compression == CompressionType.None)
                    {
                        // Rows in vid.Image are padded to a multiple of 4 pixels, so width 638 has
                        // stride 640 while 640 stays 640. Each packed source row at 14 +
                        // y*Width*bpp is copied to y*stride*bpp. A source that is too short makes
                        // Array.Copy throw, and the catch below handles that.
                        int computedStride = Width % 4 == 0 ? Width : Width + 4 - (Width % 4);

                        for (int y = 0; y < Height; y++)
                        {
                            Array.Copy(bytes, 14 + (y * Width * CompressionHeader), vid.Image, y * computedStride * CompressionHeader, Width * CompressionHeader);
                        }
                    }
                    else if (Compression == CompressionType.Fib_Lossless)
                    {
                        int offset = 14;
                        // Decoded pixels are written packed, row after row, with no stride
                        // padding.
                        Fibonacci_Decode_Lossless(vid.Image, bytes, offset, bytes.Length, Width, Height);
                    }
                    else if (Compression == CompressionType.Fib_Lossy)
                    {
                        int offset = 14;
                        Fibonacci_Decode(vid.Image, bytes, offset, bytes.Length, Width, Height);
                    }
					// Callers apply the same GoodPixels equals Width times Height test before
					// publishing a frame.
					vid.GoodPixels += PixelCount;

                    //for dolphin performance test, do not update if we have a bad frame
					if (vid.GoodPixels == ((vid.Width * vid.Height)))
					{
					    // The patch is written as single bytes at offsets computed from Width.
					    if (EnableFrameFlicker)
					    {
					        byte v = ((SequenceID % 2) == 0) ? (byte)(0) : (byte)(255);
					        vid.Image[(Width * 4) + 4] = v;
					        vid.Image[(Width * 4) + 5] = v;
					        vid.Image[(Width * 5) + 4] = v;
					        vid.Image[(Width * 5) + 5] = v;
					    }

						return vid;
					}
                }
                else
                    Logger.Debug("Corrupt video frame received, size {0}/{1} {2} ", Width, Height, CompressionHeader);
            }
            catch (Exception ex)
            {
                // The exception is logged and control falls through to return null, so a bad frame
                // never reaches subscribers.
                Logger.Error("", ex);
            }

            return null;
        }

        /// <summary>
        /// Uses the same 14-byte header as CreateVideoFrame, but only the sequence and NMPerPixel
        /// are copied to the result. Data is either run-length encoded (header 0xa2, two bytes per
        /// pixel after masking) or copied row by row uncompressed. Every failure is logged and
        /// returns null.
        /// </summary>
        internal static VideoImage CreateFeatureMap(byte[] msg)
        {
            try
            {
                VideoImage feature = null;
                byte sequenceID = msg[0];
                int compressionHeader = msg[1];
                int width = msg[2] + (msg[3] << 8);
                int height = msg[4] + (msg[5] << 8);
                int numPixels = width * height;
                uint focusQuality = msg[6];
                uint focusHighWaterMark = msg[7];
                uint NMPerPixel = (uint)(msg[8] + (msg[9] << 8));//10e-9 or nanometer
                uint fiberCenterX = (uint)(msg[10] + (msg[11] << 8));
                uint fiberCenterY = (uint)(msg[12] + (msg[13] << 8));
                CompressionType compressionType = CompressionType.None;
                if (compressionHeader == (int)CompressionType.RLE)
                    compressionType = CompressionType.RLE;

                // An uncompressed 640 by 480 map whose payload is exactly 614400 bytes, two per
                // pixel, gets a bytes-per-pixel factor of 2 whatever the header byte says.
                if (compressionType != CompressionType.None)
                    compressionHeader &= 0x0F;
                else if (width == 640 && height == 480 && ((width * height * 2) == msg.Length - 14))
                    compressionHeader = 2; //force this

                // Maps with a zero dimension or larger than 640 by 480 are rejected before any
                // buffer is allocated.
                if (numPixels <= 0 || width > 640 || height > 480)
                {
                    Logger.Debug("Corrupt feature map received, size {0}/{1} {2} ", width, height, compressionHeader);
                    return null;
                }

                feature = new VideoImage(width, height, compressionHeader);
                feature.SequenceID = sequenceID;
                feature.NMPerPixel = NMPerPixel;

                // Width isn't exactly the real scan line stride.  We need to
                // compute the actual value.
                if (compressionType == CompressionType.RLE)
                {
                    int offset = 14;
                    // RLE output is written packed from the start of the buffer, without the
                    // stride padding used for uncompressed maps.
                    Runlength_Decode(feature.Image, msg, offset);
                }
                else if (compressionType == CompressionType.None)
                {
                    // Uncompressed maps use the same 4-pixel stride rounding and row copy as
                    // uncompressed video frames.
                    int computedStride = width % 4 == 0 ? width : width + 4 - (width % 4);

                    for (int y = 0; y < height; y++)
                    {
                        Array.Copy(msg, 14 + (y * width * compressionHeader), feature.Image, y * computedStride * compressionHeader, width * compressionHeader);
                    }
                }

                feature.GoodPixels += numPixels;

                if (feature.GoodPixels == (feature.Width * feature.Height))
                {
                    return feature;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("", ex);
            }

            return null;
        }

        /// <summary>
        /// Expands 4-byte records starting at srcOffset. Each record holds a greyscale byte, a
        /// colour byte and a 16-bit little-endian run length, and produces that many greyscale and
        /// colour pairs in dst. Trailing source bytes that cannot form a whole record are ignored.
        /// Returns -1 for null buffers and 0 otherwise.
        /// </summary>
        public static int Runlength_Decode(byte[] dst, byte[] src, int srcOffset)
        {
            if (src == null || dst == null) {
                return -1;
            }

            byte color    = 0;
            byte greyscale= 0;
            uint run      = 0;
            int index   = srcOffset;
            int dest    = 0;

            // The loop runs while at least four source bytes remain. For example, the record 0x10,
            // 0x20, 0x03, 0x00 writes 10 20 10 20 10 20, and a run of zero writes nothing.
            while (index < (src.Length - 3)) {
                greyscale = src[index++];
                color     = src[index++];
                run       = src[index++] & 0x0FFu;
                run      += ((uint)src[index++] << 8) & 0xFF00;

                // Writing stops once fewer than two bytes of dst remain. The rest of that run is
                // skipped, but later records are still read.
                while ((run-- > 0) && (dest + 1 < dst.Length))
                {
                    dst[dest++] = greyscale;
                    dst[dest++] = color;
                }
            }

            return 0;
        }

        /// <summary>
        /// Setting this to false makes ProcessVideoFrame drop live frames before decoding them.
        /// </summary>
        public bool ProcessVideoFrames
        {
            get { return _processVideoFrames; }
            set { _processVideoFrames = value; }
        }

        //uint16 type; // Progress message type
        //uint32 done; // Completed amount
        //uint32 size; // Total amount to complete
        private void ProcessProgressMessage(byte msgType, byte[] progressMsg)
        {
            //get type mapped message
            string rawMsgType = null;
            // Only progress for still images, inspection reports, feature maps and files is
            // reported. Other transfer types are ignored.
            switch(msgType)
            {
                case DeviceMessageTypes.StillImage:
                    rawMsgType = SCFMessageTypes.StillImageCaptureProgress;
                    break;

                case DeviceMessageTypes.InspectionReport:
                    rawMsgType = SCFMessageTypes.InspectionResultProgress;
                    break;

                case DeviceMessageTypes.FeatureMap:
                    rawMsgType = SCFMessageTypes.FeatureMapProgress;
                    break;

                case DeviceMessageTypes.FileMessage:
                    rawMsgType = SCFMessageTypes.FileGetProgress;
                    break;

                default:
                    break;
            }

            if (rawMsgType != null)
            {
                // Done is read from bytes 0-3 and the total from bytes 4-7, in machine byte order.
                // For example, 512 of 2048 is published as Tuple(512, 2048). A payload shorter
                // than 8 bytes throws here.
                int done = BitConverter.ToInt32(progressMsg,0);
                int size = BitConverter.ToInt32(progressMsg, 4);
                RaiseInterfaceMessageReceived(new InterfaceMessage(rawMsgType, new Tuple<int, int>(done, size)));
            }            
        }

        /// <summary>
        /// The delegate is combined or removed without a lock. If another thread changed cb between
        /// the read and the CompareExchange, the loop retries with the newer value, so concurrent
        /// subscriptions are not lost.
        /// </summary>
        public event EventHandler45<InterfaceMessage> MessageReceived
        {
            add
            {
                EventHandler45<InterfaceMessage> previous;
                EventHandler45<InterfaceMessage> current = cb;
                do
                {
                    previous = current;
                    var combined = (EventHandler45<InterfaceMessage>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref cb, combined, previous);
                } while (current != previous);
            }
            remove
            {
                EventHandler45<InterfaceMessage> previous;
                EventHandler45<InterfaceMessage> current = cb;
                do
                {
                    previous = current;
                    var removed = (EventHandler45<InterfaceMessage>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref cb, removed, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Handlers run one after another on the thread that delivered the device message. An
        /// exception from one handler stops the rest and propagates into the stream's event.
        /// </summary>
        private void RaiseInterfaceMessageReceived(InterfaceMessage msg)
        {
            if (cb != null)
            {
                foreach (var item in cb.GetInvocationList())
                {
                    var subscriber = (EventHandler45<InterfaceMessage>)item;
                    subscriber(this, msg);
                }
            }
		}

        /// <summary>
        /// Starts at DateTime.MinValue. RTC text lines update it one field at a time, and it is
        /// reported on the SYNC_DATETIME_COMPLETE echo.
        /// </summary>
        private DateTime syncDateTime = DateTime.MinValue;

        /// <summary>
        /// Sends a profile as separate framed text commands, one after another, with no echo
        /// tracking or video pause. SendProfileSet2 sends the same parameters with confirmation.
        /// </summary>
        private void SendProfileSet(SCFInspectionProfile profile)
        {
            var commands = new List<string>();
            if (profile == null) return;
            addCmd(commands, "CladdingDiam {0:f2}", profile.CladdingDiameter);
            addCmd(commands, "CoreDiam {0:f3}", profile.CoreDiameter);
            addCmd(commands, "FiberKind {0}", profile.FiberType);
            addCmd(commands, "MaxEpoxyRingGap {0:f2}", profile.Criteria.MaxEpoxyRingGap);
            addCmd(commands, "MaxCoreSaturation {0:f2}", profile.Criteria.MaxCoreSaturationPercent);
            // Sensitivities are sent as tenths rounded half to even, so 0.25 becomes 2.5 and then
            // 2.
            addCmd(commands, "CladdingDirtSensitivity {0}", (int)Math.Round(profile.CladdingDirtSensitivity * 10));
            addCmd(commands, "CladdingChipSensitivity {0}", (int)Math.Round(profile.CladdingChipSensitivity * 10));
            addCmd(commands, "FerruleDirtSensitivity {0}", (int)Math.Round(profile.FerruleDirtSensitivity * 10));
            addCmd(commands, "ScratchSensitivity {0}", (int)Math.Round(profile.ScratchSensitivity * 10));
            addCmd(commands, "FindScratches {0}", (profile.FindScratches ? "ON" : "OFF"));
            addCmd(commands, "FindDarkScratches {0}", (profile.FindDarkScratches ? "ON" : "OFF"));
            addCmd(commands, "MaximumScratches {0}", profile.MaximumNumScratches);
            #region Zones
            // Each zone sends an ACTIVE ON and then all of its limits, addressed by zone index.
            for (int i = 0; i < profile.Criteria.Zones.Count; ++i)
            {
                SCFInspectionZone zone = profile.Criteria.Zones[i];
                addCmd(commands, "ZON {0} ACTIVE ON", i);
                addCmd(commands, "ZON {0} NAME \"{1}\"", i, zone.Name);
                addCmd(commands, "ZON {0} ID {1:f1}", i, zone.InnerDiameter);
                addCmd(commands, "ZON {0} OD {1:f1}", i, zone.OuterDiameter);
                // Only the low 24 bits are sent as six hex digits, so 0x12345678 is sent as
                // 0x345678.
                addCmd(commands, "ZON {0} COLOR 0x{1:X6}", i, zone.OuterDiameterColor & 0xFFFFFF);
                addCmd(commands, "ZON {0} MAXDIRTDIAM {1:f2}", i, zone.MaximumDirtDiameter);
                addCmd(commands, "ZON {0} MAXDIRTAREA {1:f2}", i, zone.MaximumDirtArea);
                addCmd(commands, "ZON {0} MINDIRTDIAM {1:f2}", i, zone.MinimumDirtDiameter);
                addCmd(commands, "ZON {0} MINDIRTAREA {1:f2}", i, zone.MinimumDirtArea);

                addCmd(commands, "ZON {0} MAXSUMDIRTDIAM {1:f2}", i, zone.MaximumDirtDiameterSum);
                addCmd(commands, "ZON {0} MAXSUMDIRTAREA {1:f2}", i, zone.MaximumDirtAreaSum);
                addCmd(commands, "ZON {0} MAXNUMDIRT {1}", i, zone.MaximumNumDirtParticles);

                addCmd(commands, "ZON {0} MAXCHIPEXTENT {1:f2}", i, zone.MaximumChipRadialExtent);
                addCmd(commands, "ZON {0} MAXCHIPDIAM {1:f2}", i, zone.MaximumChipDiameter);
                addCmd(commands, "ZON {0} MAXCHIPAREA {1:f2}", i, zone.MaximumChipArea);

                addCmd(commands, "ZON {0} MINCHIPAREA {1:f2}", i, zone.MinimumChipArea);
                addCmd(commands, "ZON {0} MINCHIPDIAM {1:f2}", i, zone.MinimumChipDiameter);
                addCmd(commands, "ZON {0} MINCHIPEXTENT {1:f2}", i, zone.MinimumChipRadialExtent);

                addCmd(commands, "ZON {0} MAXSUMCHIPEXTENT {1:f2}", i, zone.MaximumChipRadialExtentSum);
                addCmd(commands, "ZON {0} MAXSUMCHIPAREA {1:f2}", i, zone.MaximumChipAreaSum);
                addCmd(commands, "ZON {0} MAXSUMCHIPDIAM {1:f2}", i, zone.MaximumChipDiameterSum);
                addCmd(commands, "ZON {0} MAXNUMCHIP {1}", i, zone.MaximumNumChipParticles);

                addCmd(commands, "ZON {0} MAXDEFECTDIAM {1:f2}", i, zone.MaximumDefectDiameter);
                addCmd(commands, "ZON {0} MINDEFECTDIAM {1:f2}", i, zone.MinimumDefectDiameter);

                addCmd(commands, "ZON {0} MAXSUMDEFECTAREA {1:f2}", i, zone.MaximumDefectAreaSum);
                addCmd(commands, "ZON {0} MAXNUMDEFECT {1}", i, zone.MaximumNumDefectParticles);

                addCmd(commands, "ZON {0} MINSCRATCHWIDTH {1:f2}", i, zone.MinimumScratchWidth);
                addCmd(commands, "ZON {0} MAXNUMSCRATCH {1}", i, zone.MaximumNumScratches);
                addCmd(commands, "ZON {0} MAXSCRATCHWIDTH {1:f2}", i, zone.MaximumScratchWidth);

                addCmd(commands, "ZON {0} HASEXCLUSIONZONE {1}", i, (zone.HasExclusionZone ? "ON" : "OFF"));
                addCmd(commands, "ZON {0} EXCLUSIONID {1:f2}", i, zone.ExclusionZoneInnerDiameter);
                addCmd(commands, "ZON {0} EXCLUSIONOD {1:f2}", i, zone.ExclusionZoneOuterDiameter);
            }
            // Zone indexes from the profile's zone count up to 5 are switched off, so six slots
            // are always addressed.
            for (int i = profile.Criteria.Zones.Count; i < 6; ++i)
            {
                addCmd(commands, "ZON {0} ACTIVE OFF", i);
            }
            #endregion
            foreach (string cmd in commands)
            {
                SCFBinaryMessage msg = new SCFBinaryMessage(null, Encoding.UTF8.GetBytes("\r" + cmd + "\r"));
                _binaryMsgStream.Send(msg);
            }
        }

        /// <summary>
        /// All the list overloads format with the invariant culture, so decimal points do not
        /// depend on the machine's locale.
        /// </summary>
        private static void addCmd(List<string> commands, string format, int n)
        {
            commands.Add(string.Format(CultureInfo.InvariantCulture, format, n));
        }

        private static void addCmd(List<string> commands, string format, int i, int n)
        {
            commands.Add(string.Format(CultureInfo.InvariantCulture, format, i, n));
        }

        /// <summary>
        /// The double overloads cap the value at 999999, so 1e7 with {0:f2} is sent as "999999.00".
        /// </summary>
        private static void addCmd(List<string> commands, string format, double d)
        {
            commands.Add(string.Format(CultureInfo.InvariantCulture, format, Math.Min(d, 999999)));
        }

        private static void addCmd(List<string> commands, string format, int i, double d)
        {
            commands.Add(string.Format(CultureInfo.InvariantCulture, format, i, Math.Min(d, 999999)));
        }

        private static void addCmd(List<string> commands, string format, int i, string s, double d)
        {
            commands.Add(string.Format(CultureInfo.InvariantCulture, format, i, s, Math.Min(d, 999999)));
        }

        private static void addCmd(List<string> commands, string format, int i, string s, int d)
        {
            commands.Add(string.Format(CultureInfo.InvariantCulture, format, i, s, d));
        }

        /// <summary>
        /// Catches every other combination, such as a zone index with a string name, with no
        /// capping.
        /// </summary>
        private static void addCmd(List<string> commands, string format, params object[] args)
        {
            commands.Add(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Pauses video with VID OFF through the synchronizer, passing a timeout of 1000, then
        /// builds a dictionary of command name to value and lets SendCommands send it and wait for
        /// echoes. VID ON is sent last without waiting. Keys must be unique because Dictionary.Add
        /// throws on a duplicate. A null profile returns before anything is sent.
        /// </summary>
        private void SendProfileSet2(SCFInspectionProfile profile)
        {
            IDictionary<string, string> commands = new Dictionary<string, string>();

            if (profile == null) return;

            _stringMsgSynchronizer.SendAndReceive("VID", "OFF", 1000);

            addCmd(commands, "CladdingDiam", "{0:f2}", profile.CladdingDiameter);
            addCmd(commands, "CoreDiam", "{0:f3}", profile.CoreDiameter);
            addCmd(commands, "FiberKind", profile.FiberType.ToString());
            addCmd(commands, "MaxEpoxyRingGap", "{0:f2}", profile.Criteria.MaxEpoxyRingGap);
            addCmd(commands, "MaxCoreSaturation", "{0:f2}", profile.Criteria.MaxCoreSaturationPercent);
            // The value is rounded half to even, so a sensitivity of 0.25 is sent as 2.
            addCmd(commands, "CladdingDirtSensitivity", "{0}", (int)Math.Round(profile.CladdingDirtSensitivity * 10));
            addCmd(commands, "CladdingChipSensitivity", "{0}", (int)Math.Round(profile.CladdingChipSensitivity * 10));
            addCmd(commands, "FerruleDirtSensitivity", "{0}", (int)Math.Round(profile.FerruleDirtSensitivity * 10));
            addCmd(commands, "ScratchSensitivity", "{0}", (int)Math.Round(profile.ScratchSensitivity * 10));
            addCmd(commands, "FindScratches", profile.FindScratches ? "ON" : "OFF");
            addCmd(commands, "FindDarkScratches", profile.FindDarkScratches ? "ON" : "OFF");
            addCmd(commands, "MaximumScratches", "{0}", profile.MaximumNumScratches);

            for (int i = 0; i < profile.Criteria.Zones.Count; ++i)
            {
                SCFInspectionZone zone = profile.Criteria.Zones[i];
                // The zone index is part of the key, for example "ZON 2 ACTIVE", so each zone's
                // parameters have distinct dictionary entries and distinct echoes.
                addCmd(commands, string.Format("ZON {0} ACTIVE", i), "ON");
                addCmd(commands, "ZON {0} NAME", "\"{0}\"", i, zone.Name);
                addCmd(commands, "ZON {0} ID", "{0:f1}", i, zone.InnerDiameter);
                addCmd(commands, "ZON {0} OD", "{0:f1}", i, zone.OuterDiameter);
                // The colour parameter is sent only to firmware that SupportsZoneColorParam
                // accepts. Otherwise the zone is sent without it.
                if (SupportsZoneColorParam())
                {
                    addCmd(commands, "ZON {0} COLOR", "0x{0:X6}", i, zone.OuterDiameterColor & 0xFFFFFF);
                }
                addCmd(commands, "ZON {0} MAXDIRTDIAM", "{0:f2}", i, zone.MaximumDirtDiameter);
                addCmd(commands, "ZON {0} MAXDIRTAREA", "{0:f2}", i, zone.MaximumDirtArea);
                addCmd(commands, "ZON {0} MINDIRTDIAM", "{0:f2}", i, zone.MinimumDirtDiameter);
                addCmd(commands, "ZON {0} MINDIRTAREA", "{0:f2}", i, zone.MinimumDirtArea);

                addCmd(commands, "ZON {0} MAXSUMDIRTDIAM", "{0:f2}", i, zone.MaximumDirtDiameterSum);
                addCmd(commands, "ZON {0} MAXSUMDIRTAREA", "{0:f2}", i, zone.MaximumDirtAreaSum);
                addCmd(commands, "ZON {0} MAXNUMDIRT", "{0}", i, zone.MaximumNumDirtParticles);

                addCmd(commands, "ZON {0} MAXCHIPEXTENT", "{0:f2}", i, zone.MaximumChipRadialExtent);
                addCmd(commands, "ZON {0} MAXCHIPDIAM", "{0:f2}", i, zone.MaximumChipDiameter);
                addCmd(commands, "ZON {0} MAXCHIPAREA", "{0:f2}", i, zone.MaximumChipArea);

                addCmd(commands, "ZON {0} MINCHIPAREA", "{0:f2}", i, zone.MinimumChipArea);
                addCmd(commands, "ZON {0} MINCHIPDIAM", "{0:f2}", i, zone.MinimumChipDiameter);
                addCmd(commands, "ZON {0} MINCHIPEXTENT", "{0:f2}", i, zone.MinimumChipRadialExtent);

                addCmd(commands, "ZON {0} MAXSUMCHIPEXTENT", "{0:f2}", i, zone.MaximumChipRadialExtentSum);
                addCmd(commands, "ZON {0} MAXSUMCHIPAREA", "{0:f2}", i, zone.MaximumChipAreaSum);
                addCmd(commands, "ZON {0} MAXSUMCHIPDIAM", "{0:f2}", i, zone.MaximumChipDiameterSum);
                addCmd(commands, "ZON {0} MAXNUMCHIP", "{0}", i, zone.MaximumNumChipParticles);

                addCmd(commands, "ZON {0} MAXDEFECTDIAM", "{0:f2}", i, zone.MaximumDefectDiameter);
                addCmd(commands, "ZON {0} MINDEFECTDIAM", "{0:f2}", i, zone.MinimumDefectDiameter);

                addCmd(commands, "ZON {0} MAXSUMDEFECTAREA", "{0:f2}", i, zone.MaximumDefectAreaSum);
                addCmd(commands, "ZON {0} MAXNUMDEFECT", "{0}", i, zone.MaximumNumDefectParticles);

                addCmd(commands, "ZON {0} MINSCRATCHWIDTH", "{0:f2}", i, zone.MinimumScratchWidth);
                addCmd(commands, "ZON {0} MAXNUMSCRATCH", "{0}", i, zone.MaximumNumScratches);
                addCmd(commands, "ZON {0} MAXSCRATCHWIDTH", "{0:f2}", i, zone.MaximumScratchWidth);

                addCmd(commands, "ZON {0} HASEXCLUSIONZONE", "{0}", i, (zone.HasExclusionZone ? "ON" : "OFF"));
                addCmd(commands, "ZON {0} EXCLUSIONID", "{0:f2}", i, zone.ExclusionZoneInnerDiameter);
                addCmd(commands, "ZON {0} EXCLUSIONOD", "{0:f2}", i, zone.ExclusionZoneOuterDiameter);
            }
            // Zones from the profile's zone count up to 5 are deactivated, so all six slots end up
            // defined.
            for (int i = profile.Criteria.Zones.Count; i < 6; ++i)
            {
                addCmd(commands, string.Format(CultureInfo.InvariantCulture, "ZON {0} ACTIVE", i), "OFF");
            }

            SendCommands(commands);
            // Sent straight through the string stream after SendCommands has returned, whether or
            // not every parameter was confirmed.
            _stringMsgStream.Send("VID ON");
        }

        /// <summary>
        /// Keys are upper-cased with the invariant culture, for example "CladdingDiam" becomes
        /// "CLADDINGDIAM", so they equal the upper-case reply headers that ProcessStringMessage
        /// removes.
        /// </summary>
        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, int n)
        {
            commands.Add(cmd.ToUpperInvariant(), string.Format(CultureInfo.InvariantCulture, arg, n));
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, int i, int n)
        {
            // The key pattern is first filled with the zone index, so "ZON {0} MAXNUMDIRT" with i
            // = 2 becomes "ZON 2 MAXNUMDIRT".
            commands.Add(string.Format(CultureInfo.InvariantCulture, cmd, i).ToUpperInvariant(), string.Format(CultureInfo.InvariantCulture, arg, n));
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, double d)
        {
            // The double is first converted by FormatDouble, so NaN and values of 999999 or more
            // reach the device as inf.
            commands.Add(cmd.ToUpperInvariant(), string.Format(CultureInfo.InvariantCulture, arg, FormatDouble(d)));
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, int i, double d)
        {
            commands.Add(string.Format(CultureInfo.InvariantCulture, cmd, i).ToUpperInvariant(), string.Format(CultureInfo.InvariantCulture, arg, FormatDouble(d)));
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg)
        {
            // The value is stored exactly as given. Only the key is upper-cased.
            commands.Add(cmd.ToUpperInvariant(), arg);
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, int i, string s)
        {
            // Used for zone names, where the value pattern puts the name in double quotes.
            commands.Add(string.Format(CultureInfo.InvariantCulture, cmd, i).ToUpperInvariant(), string.Format(CultureInfo.InvariantCulture, arg, s));
        }

        /// <summary>
        /// NaN and values of 999999 or more give "inf". Anything else gives two invariant decimals,
        /// so 12.5 gives "12.50".
        /// </summary>
        private static string FormatDouble(double d)
        {
            if (double.IsNaN(d) || d >= 999999)
                return "inf";
            return d.ToString("f2", CultureInfo.InvariantCulture);
        }

        private bool SupportsZoneColorParam()
        {
            // With no known firmware version, or for device types not listed, the colour parameter
            // is treated as unsupported.
            if (_binaryMsgStream.FirmwareVersion == null)
                return false;
            switch (_binaryMsgStream.DeviceType)
            {
                case SCFDeviceType.Dolphin:
                    return _binaryMsgStream.FirmwareVersion >= new Version(1, 6, 1179, 2263);

                case SCFDeviceType.Bufeo:
                case SCFDeviceType.Boto:
                    return _binaryMsgStream.FirmwareVersion >= new Version(1, 6, 222, 2665);
            }
            return false;
        }

        /// <summary>
        /// Commands sent by SendCommands that have not yet been echoed. ProcessStringMessage
        /// removes each key as its echo arrives, and it is null when no profile upload is pending.
        /// </summary>
        private IDictionary<string, string> _profileCmds;
        /// <summary>
        /// Guards _profileCmds between the thread sending the profile and the thread receiving
        /// replies.
        /// </summary>
        private object _profileCmdsLock = new object();
        /// <summary>
        /// Set by ProcessStringMessage when the last pending key is removed, and reset at the start
        /// of each SendCommands attempt.
        /// </summary>
        private ManualResetEvent _profileCmdsEvent = new ManualResetEvent(false);
        /// <summary>
        /// Sends all commands, then waits until ProcessStringMessage has removed each echoed key
        /// from _profileCmds. Commands that are still unconfirmed after the timeout are resent
        /// through recursion, up to four sends in all; after the last one the unconfirmed
        /// commands stay logged as a warning.
        /// </summary>
        private void SendCommands(IDictionary<string, string> cmds, int attempt = 1)
        {
            const int MAX_ATTEMPTS = 4;
            lock (_profileCmdsLock)
            {
                // The dictionary that replies shrink is published first. The loop below iterates a
                // private copy, so removals on the receiving thread cannot disturb its
                // enumeration.
                _profileCmds = cmds;
                // Resetting before anything is sent keeps a signal from an earlier attempt from
                // ending this wait early.
                _profileCmdsEvent.Reset();
                cmds = new Dictionary<string, string>(cmds);
            }
            // When the stream is the concrete SCFBinaryMsgStream, message queuing is switched off
            // for the burst and switched back on afterwards.
            if (_binaryMsgStream is SCFBinaryMsgStream)
            {
                ((SCFBinaryMsgStream)_binaryMsgStream).QueueSentMessages = false;
            }
            // Each command goes out as the key, a space and the value.
            foreach (var kvp in cmds)
            {
                _stringMsgStream.Send(kvp.Key + " " + kvp.Value);
            }
            if (_binaryMsgStream is SCFBinaryMsgStream)
            {
                ((SCFBinaryMsgStream)_binaryMsgStream).QueueSentMessages = true;
            }
            // The count is read after sending, so it covers only commands not yet echoed. For
            // example, 300 remaining give 750 and 500 give 1000. If every echo has already
            // arrived, the event is already set and WaitOne returns at once.
            double timeout = Math.Max(750, _profileCmds.Count*2);
            bool sent = _profileCmdsEvent.WaitOne((int)timeout);
            lock (_profileCmdsLock)
            {
                if (sent)
                {
                    // Clearing the field on success stops later replies from being matched against
                    // a finished upload.
                    _profileCmds = null;
                }
                else
                {
                    // On a timeout the unconfirmed commands are logged as a warning but stay in
                    // _profileCmds, so the next attempt resends exactly those.
                    var errors = new StringBuilder();
                    errors.AppendFormat("Failed to send {0} profile parameters:", _profileCmds.Count);
                    foreach (var kvp in _profileCmds)
                    {
                        errors.Append("\r\n    " + kvp.Key + " " + kvp.Value);
                    }
                    Logger.Warn(errors.ToString());
                }
            }
            // The retry passes the shrunken shared dictionary, which the next call copies again.
            // Attempts stop after the fourth send.
            if (!sent && attempt < MAX_ATTEMPTS)
            {
                SendCommands(_profileCmds, attempt + 1);
            }
        }

        /// <summary>
        /// "-nan", in any case, becomes NaN. Anything that fails the invariant parse becomes 0.
        /// NumberStyles.Any also accepts thousands separators, signs and currency symbols. The
        /// value must not be null, because ToUpper is called on it.
        /// </summary>
        private static double ParseDouble(string value)
        {
            if (value.ToUpper() == "-NAN")
            {
                return Double.NaN;
            }
            double result;
            Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// ON and OFF are matched without regard to case. Any text that fails to parse, including
        /// null, gives false.
        /// </summary>
        private static bool ParseBoolOnOff(string value)
        {
            try
            {
                BoolOnOff enabled = (BoolOnOff)Enum.Parse(typeof(BoolOnOff), value, true);
                return (enabled == BoolOnOff.ON);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Expects a single hexadecimal mask. Capture bits (4, 8, 0x10000) are checked before
        /// magnification bits (1, 2, 0x20000), so "5" reports a capture press and "3" a
        /// magnification press. Masks with none of these bits, or replies with more parts, give
        /// null, and text that is not hexadecimal throws.
        /// </summary>
        private static InterfaceMessage ParseButtonPress(string[] responseParts)
        {
            if (responseParts.Length == 1)
            {
                int btn = Convert.ToInt32(responseParts[0], 16);
                if ((btn & 4) == 4 || (btn & 8) == 8  || (btn & 0x10000) == 0x10000)
                {
                    return new InterfaceMessage(SCFMessageTypes.CaptureButtonPress, Convert.ToByte(8));
                }
                if ((btn & 1) == 1 || (btn & 2) == 2  || (btn & 0x20000) == 0x20000)
                {
                    return new InterfaceMessage(SCFMessageTypes.MagButtonPress, Convert.ToByte(2));
                }
            }
            return null;
        }

        /// <summary>
        /// Turns ECH replies into messages. Completion echoes publish the collections built up from
        /// earlier replies, and any unknown echo text is forwarded as a plain Echo.
        /// </summary>
        private InterfaceMessage ParseEchoCommand(string response)
        {
            InterfaceMessage msg = null;
            switch (response)
            {
                case "CALIBRATIONS_LOAD_COMPLETE":
                    // Calibrations with an empty name or the placeholder "(No Name)" are marked
                    // inactive before the shared dictionary is published.
                    foreach (StoredCalibration cal in _deviceCalibrations.Values)
                    {
                        if (cal.Name == "(No Name)" || cal.Name.IsNullOrEmpty())
                            cal.Active = false;
                    }
                    msg = new InterfaceMessage(SCFMessageTypes.EchoLoadCalibrationsComplete, _deviceCalibrations);
                    break;

                case "CALIBRATION_SAVE_COMPLETE":
                    msg = new InterfaceMessage(SCFMessageTypes.EchoSaveCalibrationComplete, true);
                    break;

                case "WAVLENGTH_SAVE_COMPLETE":
                    msg = new InterfaceMessage(SCFMessageTypes.EchoUpdateWavelengthComplete, true);
                    break;

                case "WAVLENGTH_LOAD_COMPLETE":
                    msg = new InterfaceMessage(SCFMessageTypes.StoredWavelengths, _deviceWavelengths);
                    break;

                case "PROFILE_MAP_LOAD_COMPLETE":
                    msg = new InterfaceMessage(SCFMessageTypes.EchoLoadProfileMapComplete, _deviceProfileMap);
                    break;
                
                case "IMPORT_FILE_COMPLETE":
                    // The import is published only if a package is open. Without one this echo
                    // produces no message.
                    if (_curImportPackage != null)
                    {
                        PopulateImportPackageWithImages();
                        string msgName = (response == "RUN_INSPECTION_COMPLETE") ? SCFMessageTypes.EchoRunInspectionComplete : SCFMessageTypes.EchoLoadImportFileComplete;
                        msg = new InterfaceMessage(msgName, _curImportPackage);
                        DisposeImportPackage();
                    }
                    break;

                case "SYNC_DATETIME_COMPLETE":
                    // Publishes whatever syncDateTime the RTC text lines built up, which is
                    // DateTime.MinValue if none arrived.
                    msg = new InterfaceMessage(SCFMessageTypes.EchoSyncDateTimeComplete, syncDateTime);
                    break;

                default:
                    //just report and let client decide what to do
                    msg = new InterfaceMessage(SCFMessageTypes.Echo, response);
                    break;
            }
            return msg;
        }

        /// <summary>
        /// Replaces any open package and its lists, so data from an unfinished test or import is
        /// discarded.
        /// </summary>
        private void InitImportPackage()
        {
            _curImportPackage = new ImportedImagePackage();
            _curImportImageArray = new List<VideoImage>();
            _curImportFeatureArray = new List<VideoImage>();
        }

        /// <summary>
        /// Only the references held here are cleared. A package already handed to subscribers stays
        /// intact.
        /// </summary>
        private void DisposeImportPackage()
        {
            _curImportPackage = null;
            _curImportImageArray = null;
            _curImportFeatureArray = null;
        }

        /// <summary>
        /// One collected still becomes SingleImage. With exactly two, the image with the larger
        /// NMPerPixel becomes the low-magnification result, so 1200 against 400 puts the first
        /// image in LowMagResult. If both are equal, the second is treated as low magnification.
        /// Three or more stills attach nothing.
        /// </summary>
        private void PopulateImportPackageWithImages()
        {
            if (_curImportImageArray != null && _curImportImageArray.Count > 0)
            {
                if (_curImportImageArray.Count == 1)
                {
                    _curImportPackage.SingleImage = _curImportImageArray[0];
                }
                else if (_curImportImageArray.Count == 2)
                {
                    if (_curImportImageArray[0].NMPerPixel > _curImportImageArray[1].NMPerPixel)
                    {
                        _curImportPackage.LowMagResult.Image = _curImportImageArray[0];
                        _curImportPackage.HighMagResult.Image = _curImportImageArray[1];
                    }
                    else
                    {
                        _curImportPackage.LowMagResult.Image = _curImportImageArray[1];
                        _curImportPackage.HighMagResult.Image = _curImportImageArray[0];
                    }

                    if (_curImportFeatureArray != null)
                    {
                        // Feature maps are paired with an image by equal NMPerPixel. A side with
                        // no match gets null from FirstOrDefault.
                        _curImportPackage.LowMagResult.FeatureMap =
                            _curImportFeatureArray.Where(i => i.NMPerPixel == _curImportPackage.LowMagImage.NMPerPixel).FirstOrDefault();
                        _curImportPackage.HighMagResult.FeatureMap =
                            _curImportFeatureArray.Where(i => i.NMPerPixel == _curImportPackage.HighMagImage.NMPerPixel).FirstOrDefault();
                    }
                }
            }
        }

        /// <summary>
        /// The command parts are CAL, slot and field. A slot that does not parse becomes 0, and
        /// missing slots are created on demand. The shared StoredCalibration is returned even when
        /// the field name is unknown, so the caller publishes it unchanged. Fewer than three parts
        /// return null.
        /// </summary>
        private StoredCalibration ParseCalParams(string[] cmdParts, string response)
        {
            StoredCalibration retCalibration = null;
            if (cmdParts.Length >= 3)
            {
                int calMem = MiscUtils.TryParseInt(cmdParts[1], 0);
                if (!_deviceCalibrations.ContainsKey(calMem))
                {
                    _deviceCalibrations[calMem] = new StoredCalibration();
                }
                retCalibration = _deviceCalibrations[calMem];
                retCalibration.MemorySlot = calMem;
                switch (cmdParts[2])
                {
                    case "ACTIVE":
                        retCalibration.Active = (response == "ON");
                        break;
                    case "UMPERPIXEL":
                        retCalibration.UMPP = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "LOWMAGEXPLIVE":
                        retCalibration.LowMagExpLive = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "LOWMAGEXPSTILL":
                        retCalibration.LowMagExpStill = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "HIGHMAGEXPLIVE":
                        retCalibration.HighMagExpLive = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "HIGHMAGEXPSTILL":
                        retCalibration.HighMagExpStill = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "NAME":
                        string str = response;
                        // A name of the form "prefix|"name"" keeps only the part after the bar.
                        // Any other form is used whole. Quotes are stripped either way, so
                        // "3|"Lab"" becomes Lab.
                        string[] names = str.Split(new[] { '|' });
                        if (names.Length == 2)
                        {
                            retCalibration.Name = names[1].Replace("\"", string.Empty);
                        }
                        else
                        {
                            retCalibration.Name = str.Replace("\"", string.Empty);
                        }
                        break;
                    case "SORTINDEX":
                        retCalibration.SortIndex = MiscUtils.TryParseInt(response, 0);
                        break;
                    case "FIBERKIND":
                    case "FIBERKINDS":
                    case "SUPPORTEDFIBERS":
                        retCalibration.SupportedFibers = MiscUtils.TryParseInt(response, 0);
                        break;
                    case "MINFOCUS":
                        retCalibration.MinFocus = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "NOMINALFOCUS":
                        retCalibration.NominalFocus = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "GAIN":
                        retCalibration.Gain = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "DYNAMICMPP":
                        retCalibration.DynamicMPP = (response == "ON");
                        break;
                    case "AUTOFOCUSOFFSET":
                        retCalibration.AutoFocusOffset = MiscUtils.TryParseInt(response, 0);
                        break;
                }
            }
            return retCalibration;
        }

        /// <summary>
        /// Null or empty text produces a null payload rather than an empty reading.
        /// </summary>
        private static IReadingValues ParseReading(string data)
        {
            ParsedReadingValues parsedValues = null;
            if (data != null && data.Length > 0)
            {
                parsedValues = new ParsedReadingValues(data);
            }
            return parsedValues;
        }

        /// <summary>
        /// Parses a pipe-separated OPM reading. With six or more fields: reading, frequency,
        /// resistor value, wavelength, a fifth field that is skipped, and the auto-wavelength flag.
        /// A seventh field is stored as "Reference" in AuxInfo. For example,
        /// "1.5|270|3|850|x|ON|-2.1" gives Reading 1.5, Frequency 270, ResistorValue 3, Wavelength
        /// 850, auto true and Reference -2.1.
        /// </summary>
        private class ParsedReadingValues : IReadingValues
        {
            public ParsedReadingValues(string data)
            {
                string[] valueArray = data.Split('|');
                int i = 0;
                if (valueArray.Length >= 6)
                {
                    Reading = ParseDouble(valueArray[i++]);
                    Frequency = ParseInt(valueArray[i++]);
                    ResistorValue = ParseDouble(valueArray[i++]);
                    Wavelength = ParseInt(valueArray[i++]);
                    // Always false here, and IsRefMode, IsWattsMode and Temperature keep their
                    // default values.
                    IsThresholdExceeded = false;
                    i += 1;
                    IsAutoWavelength = (ParseBoolOnOff(valueArray[i++]));
                }

                ReadingType = default(ReadingValueType);

                AuxInfo = new PropertyBag();
                if (valueArray.Length >= 7)
                {
                    AuxInfo.Set("Reference", ParseDouble(valueArray[6]));
                }
            }

            /// <summary>
            /// Invariant parse allowing any number style. Text that fails to parse gives 0.
            /// </summary>
            private int ParseInt(string Value)
            {
                int result = 0;
                int.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
                return result;
            }

            public double ResistorValue { get; private set; }

            public int Frequency { get; private set; }

            public bool IsAutoWavelength { get; private set; }

            public bool IsRefMode { get; private set; }

            public bool IsWattsMode { get; private set; }

            public bool IsThresholdExceeded { get; private set; }

            public double Reading { get; private set; }

            public ReadingValueType ReadingType { get; private set; }

            public double Temperature { get; private set; }

            public int Wavelength { get; private set; }

            public IPropertyBag AuxInfo { get; private set; }
        }

        /// <summary>
        /// Handles OPMFUNC subcommands. ADDWAVE and DELWAVE also keep _deviceWavelengths in step,
        /// and report success unless the slot parsed to -1. Replies with fewer than two command
        /// parts, or with unknown subcommands, give null.
        /// </summary>
        private InterfaceMessage ParseOPMFunc(string[] cmdParts, string response)
        {
            if (cmdParts.Length >= 2)
            {
                int wavSlot;
                switch (cmdParts[1])
                {
                    case "AUTOWAVE":
                        return new InterfaceMessage(SCFMessageTypes.IsAutoWavelength, ParseBoolOnOff(response));
                    case "THRESHOLD":
                        return new InterfaceMessage(SCFMessageTypes.Threshold, MiscUtils.TryParseDouble(response, 0));
                    case "WAVESEL":
                        wavSlot = MiscUtils.TryParseInt(response, 0);
                        return new InterfaceMessage(SCFMessageTypes.Wavelength, wavSlot);
                    case "NUMWAVELENGTHS":
                        return new InterfaceMessage(SCFMessageTypes.NumWavelengths, MiscUtils.TryParseInt(response, 0));
                    case "SETREF":
                        return new InterfaceMessage(SCFMessageTypes.SetReference, MiscUtils.TryParseDouble(response, 0));
                    case "ADDWAVE":
                        wavSlot = MiscUtils.TryParseInt(response, 0);
                        if (!_deviceWavelengths.ContainsKey(wavSlot))
                            _deviceWavelengths.Add(wavSlot, new StoredWavelength(wavSlot));
                        return new InterfaceMessage(SCFMessageTypes.AddStoredWavelength, wavSlot != -1);
                    case "DELWAVE":
                        wavSlot = MiscUtils.TryParseInt(response, 0);
                        if (_deviceWavelengths.ContainsKey(wavSlot))
                            _deviceWavelengths.Remove(wavSlot);
                        return new InterfaceMessage(SCFMessageTypes.DelStoredWavelength, wavSlot != -1);
                }
            }
            return null;
        }

        /// <summary>
        /// The command parts are OPMWAV, wavelength and field. A missing entry is created and one
        /// field is updated from the response. Values go through ParseDouble, so "-nan" is stored
        /// as NaN. Nothing is published until the WAVLENGTH_LOAD_COMPLETE echo.
        /// </summary>
        private void ParseOPMWave(string[] cmdParts, string response)
        {
            if (cmdParts.Length >= 3)
            {
                int wav = MiscUtils.TryParseInt(cmdParts[1], 0);
                if (!_deviceWavelengths.ContainsKey(wav))
                {
                    _deviceWavelengths[wav] = new StoredWavelength();
                }
                StoredWavelength swl = _deviceWavelengths[wav];
                swl.Wavelength = wav;
                switch (cmdParts[2])
                {
                    case "ENABLE":
                        swl.IsEnabled = ParseBoolOnOff(response);
                        break;
                    case "REFERENCE":
                        swl.Reference = ParseDouble(response);
                        break;
                    case "LOW":
                        swl.LowLimit = ParseDouble(response);
                        break;
                    case "HIGH":
                        swl.HighLimit = ParseDouble(response);
                        break;
                    case "WARNING":
                        swl.WarningLimit = ParseDouble(response);
                        break;
                }
            }
        }

        /// <summary>
        /// Matches a quoted run including its quotes, a run of non-space characters, or a lone
        /// whitespace character, each with an optional trailing space. For PROFILE GET "my file" 0
        /// the matches are PROFILE, GET, "my file" and 0, and each match keeps its trailing space.
        /// </summary>
        private const string MATCH_SPACES_WITH_EMBEDDED_QUOTES = @"""([^""]+?)""\s?|([^\s]+)\s?|\s";

        /// <summary>
        /// Match 1 is the subcommand and match 3 the status or value, so a reply needs at least
        /// four matches or indexing throws. Known subcommands produce typed results. Any other
        /// subcommand is a profile-map line stored under its unquoted name, and null is returned
        /// for it.
        /// </summary>
        private InterfaceMessage ParseProfleCommands(string response)
        {
            MatchCollection responseParts;
            
                responseParts = Regex.Matches(response, MATCH_SPACES_WITH_EMBEDDED_QUOTES);
            
                switch (responseParts[1].Value.Trim())
                {
                    case "GET":
                        // A status of 0 publishes nothing here, because profile contents reach
                        // ProfileGet through ProcessFileMessage. Any other status is published as
                        // a file with no data.
                        if (responseParts[3].Value != "0")
                        {
                            var profile = new SmartFiberFile();
                            profile.Status = ParseProfileStatus(responseParts[3].Value, false);
                            return new InterfaceMessage(SCFMessageTypes.ProfileGet, profile);
                        }
                        break;
                    case "SAVEUPL":
                        StoreFileStatus storeStatus = new StoreFileStatus();
                        // Commas are removed before the status is mapped. A handle is taken from
                        // match 6 only on success when match 4 is HANDLE.
                        storeStatus.Status = ParseProfileStatus(responseParts[3].Value.Replace(",", String.Empty), true);
                        if (storeStatus.Status == SmartFiberFileStatus.Success && responseParts.Count >= 7 && responseParts[4].Value.Trim() == "HANDLE")
                        {
                            storeStatus.Handle = responseParts[6].Value.Trim();
                        }
                        return new InterfaceMessage(SCFMessageTypes.ProfilePut, storeStatus);

                    case "DEL":
                        SmartFiberFileStatus delStatus = ParseProfileStatus(responseParts[3].Value, false);
                        return new InterfaceMessage(SCFMessageTypes.ProfileDelete, delStatus);

                    case "COUNT":
                        // Int32.Parse throws on text that is not numeric.
                        return new InterfaceMessage(SCFMessageTypes.ProfileCount, Int32.Parse(responseParts[3].Value, CultureInfo.InvariantCulture));

                    case "APPLY":
                        return new InterfaceMessage(SCFMessageTypes.AppliedProfile, responseParts[3].Value.Trim());

                    default:
                        // Overwrites any earlier value for the same name. The value is stored
                        // untrimmed, so it may keep a trailing space.
                        _deviceProfileMap[responseParts[1].Value.Replace("\"", String.Empty).Trim()] = responseParts[3].Value;
                        break;
                }
            
            return null; //not an error case!
        }

        /// <summary>
        /// "-1" means an internal error. "-2" means file not found, or an invalid profile when
        /// storing. Every other string, including text that is not numeric, counts as success.
        /// </summary>
        private SmartFiberFileStatus ParseProfileStatus(string result, bool isStoreProfile)
        {
            switch (result)
            {
                case "-1":
                    return SmartFiberFileStatus.InternalError;
                case "-2":
                    if (!isStoreProfile)
                    {
                        return SmartFiberFileStatus.FileNotFound;
                    }
                    else
                    {
                        return SmartFiberFileStatus.InvalidProfile;
                    }
            }
            return SmartFiberFileStatus.Success;
        }

        private InterfaceMessage ParseImageStoreCommands(string[] cmdParts, string response)
        {
            if (cmdParts.Length >= 2)
            {
                switch (cmdParts[1])
                {
                    case "COUNT":
                        if (response != null)
                        {
                            string[] counts = response.Split(new char[] { ',' });
                            if (counts.Length == 2)
                            {
                                // COUNT replies are "groups,tests", so "3, 12" gives
                                // ImageStoreInfo(3, 12). Int32.Parse throws if either part is not
                                // numeric.
                                int groups = Int32.Parse(counts[0].Trim(), CultureInfo.InvariantCulture);
                                int tests = Int32.Parse(counts[1].Trim(), CultureInfo.InvariantCulture);
                                return new InterfaceMessage(SCFMessageTypes.ImportCount, new ImageStoreInfo(groups, tests));
                            }
                        }
                        break;

                    case "DIR":
                        // Only a failing DIR is reported here. A successful listing arrives as an
                        // ImageStoreDirectory file message.
                        if (response == "0")
                        {
                            var storeFile = new SmartFiberFile();
                            storeFile.Status = SmartFiberFileStatus.InternalError;
                            return new InterfaceMessage(SCFMessageTypes.ImportDirectory, storeFile);
                        }
                        break;

                    case "GET":
                        // A failed GET only marks the open package. Its status is seen when the
                        // package is later published.
                        if (response == "0" && _curImportPackage != null)
                        {
                            _curImportPackage.ImportStatus = SmartFiberFileStatus.InternalError;
                        }
                        break;
                    case "DEL":
                        if (response == "0")
                        {
                            return new InterfaceMessage(SCFMessageTypes.ImportDelete, SmartFiberFileStatus.InternalError);
                        }
                        // DEL reports failure only for "0". Any other response counts as success.
                        return new InterfaceMessage(SCFMessageTypes.ImportDelete, SmartFiberFileStatus.Success);

                    case "LOCK":
                        // LOCK and UNLOCK report true only for the exact response "1".
                        return new InterfaceMessage(SCFMessageTypes.ImportLock, (response == "1"));

                    case "UNLOCK":
                        return new InterfaceMessage(SCFMessageTypes.ImportUnlock, (response == "1"));
                }
            }
            return null;
        }
    }
}
