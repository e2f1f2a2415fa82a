/*
 * Names the device's command message types as string constants, each equal to its own name, and
 * builds lookup tables from them once per process. The static constructor reflects over
 * SmartFiberMessageTypes to pair each MessageType value with its field name in both directions. It
 * then runs every string constant declared here, and every entry of
 * OPMMessageTypes.AllMessageTypes, through GetDeviceCommand to fill DeviceCommandMap with the text
 * written to the device. GetDeviceCommand is a single switch from type name to that text. A null
 * result keeps a type out of the map, while String.Empty still gives it an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.SmartClassFiber
{
   /// <summary>
   /// Message types (i.e. commands) for the Smart Class Fiber
   /// </summary>

   /*
    * This class has some advantages over generic enumerations:
    * 
    * - Allows us to utilize efficient dictionaries for our message types, allowing for O(1) lookup
    * - Makes it easier to add new commands on the fly for testing
    * - Because it's a class based on strings, it's easier to serialize
    * - Allows us to do fun reflection tricks like create the reverse backward dictionary below
    */
   public class SCFMessageTypes : OPMMessageTypes
   {
      /// <summary>
      /// Each Echo…Complete type resolves to the same ECH command as Echo, so the command text
      /// alone does not show which one was sent.
      /// </summary>
      public const string EchoLoadProfileMapComplete = "EchoLoadProfileMapComplete";
      public const string EchoLoadCalibrationsComplete = "EchoLoadCalibrationsComplete";
      public const string EchoSaveCalibrationComplete = "EchoSaveCalibrationComplete";
      public const string EchoLoadWavelengthsComplete= "EchoLoadWavelengthsComplete";
      public const string EchoLoadImportFileComplete = "EchoLoadImportFileComplete";
      public const string EchoRunInspectionComplete = "EchoRunInspectionComplete";
      public const string EchoSyncDateTimeComplete = "EchoSyncDateTimeComplete";

      /// <summary>
      /// EchoCommand hands this type to its base class; its DeviceCommandMap key is "Echo" with the
      /// value "ECH".
      /// </summary>
      public const string Echo = "Echo";
      /// <summary>
      /// Both OPM data types resolve to the one OPMSTORE command.
      /// </summary>
      public const string LoadOPMData = "LoadOPMData";
      public const string DeleteOPMData = "DeleteOPMData";

      // Captures
      public const string ImportCount = "ImportCount";
      /// <summary>
      /// Every Import… type resolves to an IMGSTORE subcommand; ImportGet adds GET ALL and
      /// ImportGroupDirectory uses GROUPDIR.
      /// </summary>
      public const string ImportDirectory = "ImportDirectory";
      public const string ImportGet = "ImportGet";
      public const string ImportDelete = "ImportDelete";
      public const string ImportLock = "ImportLock";
      public const string ImportUnlock = "ImportUnlock";
      public const string ImportGroupDirectory = "ImportGroupDirectory";

      // Profiles
      public const string ProfilesMap = "ProfilesMap";
      /// <summary>
      /// Profile types resolve to PROFILE subcommands: ProfilesMap uses PROFILE DIR, ProfilePut
      /// uses PROFILE SAVEUPL and AppliedProfile uses PROFILE APPLY.
      /// </summary>
      public const string ProfileGet = "ProfileGet";
      public const string ProfileDelete = "ProfileDelete";
      public const string ProfilePut = "ProfilePut";
      public const string ProfileCount = "ProfileCount";
      public const string AppliedProfile = "AppliedProfile";

      /// <summary>
      /// Resolves to SNO.
      /// </summary>
      public const string SerialNumber = "SerialNumber";

      /// <summary>
      /// Unlock and UnlockState share ULK, while the challenge and response types use CHG and RSP.
      /// </summary>
      public const string Unlock = "Unlock";
      public const string UnlockChallenge = "UnlockChallenge";
      public const string UnlockResponse = "UnlockResponse";
      public const string UnlockState= "UnlockState";

      /// <summary>
      /// Calibrations, MarkCalibrationInactive and UpdateCalibrationParameter all resolve to CAL,
      /// and SelectCalibration and SelectedCalibrationIndex both resolve to SEL.
      /// </summary>
      public const string Calibrations = "Calibrations";
      public const string SelectCalibration = "SelectCalibration";
      public const string MarkCalibrationInactive = "MarkCalibrationInactive";
      public const string UpdateCalibrationParameter = "UpdateCalibrationParameter";
      public const string SelectedCalibrationIndex = "SelectedCalibrationIndex";

      /// <summary>
      /// The NTSC types have commands of their own (NTSCFIBERKIND, NTSCUMPERPIXEL,
      /// NTSCCLADDINGDIAM), separate from FiberKind, UMPerPixel and CladdingDiameter.
      /// </summary>
      public const string NTSCFiberKind = "NTSCFiberKind";
      public const string NTSCMicronsPerPixel = "NTSCMicronsPerPixel";
      public const string NTSCCladdingDiameter = "NTSCCladdingDiameter";

      /// <summary>
      /// UploadRequest resolves to UPL. UploadPayload resolves to String.Empty, which still gives
      /// it an empty entry in DeviceCommandMap.
      /// </summary>
      public const string UploadRequest = "UploadRequest";
      public const string UploadPayload = "UploadPayload";

      /// <summary>
      /// No case in GetDeviceCommand matches FileGet or FileGetProgress, so neither has a
      /// DeviceCommandMap entry.
      /// </summary>
      public const string FileGet = "FileGet";
      public const string FileGetProgress = "FileGetProgress";

      /// <summary>
      /// These resolve to HW_ASM, HW_VER and VER, in that order.
      /// </summary>
      public const string HardwareAssembly = "HardwareAssembly";
      public const string HardwareVersion = "HardwareVersion";
      public const string FirmwareVersion = "FirmwareVersion";

      /// <summary>
      /// Reset resolves to RST and ResetUSB to RSU.
      /// </summary>
      public const string Reset = "Reset";
      public const string ResetUSB = "ResetUSB";

      /// <summary>
      /// Resolves to String.Empty, so it enters DeviceCommandMap with an empty value.
      /// </summary>
      public const string AdHocCommand = "AdHocCommand";

      /// <summary>
      /// FlashFirmware resolves to FBI and TinyCommand to TINY.
      /// </summary>
      public const string FlashFirmware = "FlashFirmware";
      public const string TinyCommand = "TinyCommand";

      /// <summary>
      /// Resolves to USBAPP, separate from AppState, which uses APP.
      /// </summary>
      public const string USBAppState = "USBAppState";

      /// <summary>
      /// Resolves to RTC EPOCH, while DeviceTime below uses TIM.
      /// </summary>
      public const string DateTime = "DateTime";

      // Save bitmaps
      public const string SaveBitmaps = "SaveBitmaps";
      /// <summary>
      /// SaveUpload and SaveBitmaps carry a {0} format item for a name. SaveFonts and SaveStrings
      /// place theirs inside a LANGUAGE/{0}/ path, and SaveBootBin has no item.
      /// </summary>
      public const string SaveUpload = "SaveUpload";
      public const string SaveFonts = "SaveFonts";
      public const string SaveStrings = "SaveStrings";
      public const string SaveBootBin = "SaveBootBin";

      /// <summary>
      /// Resolves to OPMTYPE.
      /// </summary>
      public const string OPMType = "OPMType";

      public const string Label = "Label";
      /// <summary>
      /// DirectoryListing resolves to SDC DIR {0}, which holds a {0} format item like the Save…
      /// types.
      /// </summary>
      public const string DirectoryListing = "DirectoryListing";

      public const string DeviceTime = "DeviceTime";

      /// <summary>
      /// Resolves to MFG.
      /// </summary>
      public const string LEDNormalize = "LEDNormalize";

      // device memory usage
      public const string Memory = "Memory";

      // shutter speed
      public const string Exp0Shutter = "Exp0Shutter";
      /// <summary>
      /// Exp0Shutter and Exp1000Shutter resolve to EXP0SHUTTER and EXP1000SHUTTER; Memory just
      /// above uses MEM.
      /// </summary>
      public const string Exp1000Shutter = "Exp1000Shutter";

      /// <summary>
      /// Resolves to STA.
      /// </summary>
      public const string Status = "Status";

      /// <summary>
      /// Neither NeedsUpdate nor NeedsWifiUpdate matches a case in GetDeviceCommand, so both stay
      /// out of DeviceCommandMap.
      /// </summary>
      public const string NeedsUpdate = "NeedsUpdate";
      public const string NeedsWifiUpdate = "NeedsWifiUpdate";

      // USER
      public const string Language = "Language";
      /// <summary>
      /// CreateDirectory and DeleteFileDir use SDC MKDIR and SDC DEL; UpdateWifi uses WIFI UPDATE
      /// and Language uses LANGUAGE.
      /// </summary>
      public const string CreateDirectory = "CreateDirectory";
      public const string DeleteFileDir = "DeleteFileDir";
      public const string UpdateWifi = "UpdateWifi";

      /// <summary>
      /// Each …Enabled type shares its command with the matching Enable… type below: PASSFAIL,
      /// USBVIDEO and FCMOBILE.
      /// </summary>
      public const string PassFailEnabled = "PassFailEnabled";
      public const string USBVideoEnabled = "USBVideoEnabled";
      public const string FCMobileEnabled = "FCMobileEnabled";

      public const string EnablePassFail = "EnablePassFail";
      public const string EnableFCMobile = "EnableFCMobile";
      public const string EnableUSBVideo = "EnableUSBVideo";

      /// <summary>
      /// Resolves to CAMBUF GET.
      /// </summary>
      public const string SaveCameraBuffer = "SaveCameraBuffer";

      /// <summary>
      /// Resolves to OPMCAL EXP_DATE.
      /// </summary>
      public const string OPMCalExpDate = "OPMCalExpDate";

      /// <summary>
      /// No case matches Power, so it has no DeviceCommandMap entry.
      /// </summary>
      public const string Power = "Power";

      /// <summary>
      /// Battery types resolve to BATTERY subcommands: LEVEL and VOLTS here, and CHARGESTATE and
      /// HEALTH below.
      /// </summary>
      public const string BatteryLevel = "BatteryLevel";
      public const string BatteryLevelVolts = "BatteryLevelVolts";

      /// <summary>
      /// The numeral after TIMEOUT is 0 for the OnBattery types and 1 for the OnPower types;
      /// Screensaver_OnPower gives TIMEOUT 1 SCREENSAVER.
      /// </summary>
      public const string AutoOff_OnBattery = "AutoOff_OnBattery";
      public const string AutoOff_OnPower = "AutoOff_OnPower";
      public const string Screensaver_OnBattery = "Screensaver_OnBattery";
      public const string Screensaver_OnPower = "Screensaver_OnPower";

      /// <summary>
      /// Resolves to USERINFO.
      /// </summary>
      public const string UserInfoFieldValue = "UserInfoFieldValue";

      public const string AppState = "AppState";

      /// <summary>
      /// Resolves to OPMCXNSTATUS.
      /// </summary>
      public const string IsOPMConnected = "IsOPMConnected";

      public const string BatteryChargeState = "BatteryChargeState";
      public const string BatteryHealth = "BatteryHealth";

      /// <summary>
      /// HSFailure and ResetCount share the USBENUM prefix, followed by HSFAILURE and COUNT.
      /// </summary>
      public const string HSFailure = "HSFailure";
      public const string ResetCount = "ResetCount";

      /// <summary>
      /// FiberCenter resolves to CENTER and Capture to CAP.
      /// </summary>
      public const string FiberCenter = "FiberCenter";
      public const string Capture = "Capture";
      /// <summary>
      /// Exposure resolves to LOWMAGEXPLIVE and LowExposureStill to LOWMAGEXPSTILL; the High… pair
      /// below uses the HIGHMAG… forms.
      /// </summary>
      public const string Exposure = "Exposure";
      public const string LowExposureStill = "LowExposureStill";

      public const string HighExposure = "HighExposure";
      public const string HighExposureStill = "HighExposureStill";
      public const string Magnification = "Magnification";
      /// <summary>
      /// Resolves to MOD, the same text as the quoted DeviceType case in GetDeviceCommand.
      /// </summary>
      public const string Model = "Model";
      public const string Video = "Video";
      public const string UpdateInProgress = "UpdateInProgress";

      // Advanced focus
      public const string AdvancedFocus = "AdvancedFocus";

      public const string FiberTracking = "FiberTracking";
      public const string CenterTracking = "CenterTracking";
      /// <summary>
      /// Resolves to USBVIDEOSIZE.
      /// </summary>
      public const string LiveFrameSize = "LiveFrameSize";
      public const string ForceUSBFS = "ForceUSBFS";
      /// <summary>
      /// No case matches VideoFrame, so it has no DeviceCommandMap entry.
      /// </summary>
      public const string VideoFrame = "VideoFrame";

      public const string EnhanceUSBContrast = "EnhanceUSBContrast";

      /// <summary>
      /// Resolves to USP.
      /// </summary>
      public const string Speed = "Speed";
      public const string FindCenterOnCapture = "FindCenterOnCapture";
      public const string SendFocus = "SendFocus";
      /// <summary>
      /// GreenThreshold and YellowThreshold match no case and stay out of DeviceCommandMap.
      /// </summary>
      public const string GreenThreshold = "GreenThreshold";
      public const string YellowThreshold = "YellowThreshold";


      /// <summary>
      /// Resolves to STILLIMAGEMAG.
      /// </summary>
      public const string StillImageCaptureType = "StillImageCaptureType";

      public const string CaptureButtonMode = "CaptureButtonMode";

      /// <summary>
      /// CaptureButtonPress and MagButtonPress share BTN, which differs from the BUTTON command of
      /// TestAutoFocusButton.
      /// </summary>
      public const string CaptureButtonPress = "CaptureButtonPress";
      public const string MagButtonPress = "MagButtonPress";
      /// <summary>
      /// StillImageCapture and its Progress type match no case and stay out of DeviceCommandMap.
      /// </summary>
      public const string StillImageCapture = "StillImageCapture";
      public const string StillImageCaptureProgress = "StillImageCaptureProgress";


      /// <summary>
      /// PanX resolves to PNX and PanY to PNY.
      /// </summary>
      public const string PanX = "PanX";
      public const string PanY = "PanY";
      public const string UMPerPixel = "UMPerPixel";

      public const string FiberKind = "FiberKind";

      /// <summary>
      /// CladdingDiameter and CoreDiameter resolve to CLADDINGDIAM and COREDIAM.
      /// </summary>
      public const string CladdingDiameter = "CladdingDiameter";
      public const string CoreDiameter = "CoreDiameter";
      public const string SupportsRepeatedCapture = "SupportsRepeatedCapture";
      public const string USBConnectMode = "USBConnectMode";
      public const string InspectOutsideZones = "InspectOutsideZones";

      /// <summary>
      /// Resolves to TST.
      /// </summary>
      public const string TestFiber = "TestFiber";
      /// <summary>
      /// Resolves to String.Empty, the same empty result as AdHocCommand.
      /// </summary>
      public const string ProfileSet = "ProfileSet";

      /// <summary>
      /// FeatureMap, FeatureMapProgress and both InspectionResult types match no case and stay out
      /// of DeviceCommandMap.
      /// </summary>
      public const string FeatureMap = "FeatureMap";
      public const string FeatureMapProgress = "FeatureMapProgress";

      // Defects 
      public const string InspectionResult = "InspectionResult";
      public const string InspectionResultProgress = "InspectionResultProgress";

      public const string MinCentrationUM = "MinCentrationUM";

      /// <summary>
      /// TestStarted, TestFinished, SaveStarted, SaveFinished and SaveButtonPressed match no case
      /// and stay out of DeviceCommandMap.
      /// </summary>
      public const string TestStarted = "TestStarted";
      public const string TestFinished = "TestFinished";

      /// <summary>
      /// Resolves to OVERLAYMODE.
      /// </summary>
      public const string TestedImageOverlays = "TestedImageOverlays";

      public const string SaveStarted = "SaveStarted";
      public const string SaveFinished = "SaveFinished";

      public const string ShowCenteringLimit = "ShowCenteringLimit";
      public const string SaveButtonPressed = "SaveButtonPressed";
      public const string TestAutoFocusButton = "TestAutoFocusButton";

      // Focussing commands
      public const string AutoFocus = "AutoFocus";

      /// <summary>
      /// FocusMotorMoveRel, FocusMotorEnable and FocusMotorDisable use FOCUSMOTOR subcommands,
      /// while FocusMotorCalibrate and AutoFocus use AUTOFOCUS ones.
      /// </summary>
      public const string FocusMotorMoveRel = "FocusMotorMoveRel";
      /// <summary>
      /// FocusMotorMoveComplete and AutoFocusOnInsertComplete match no case and stay out of
      /// DeviceCommandMap.
      /// </summary>
      public const string FocusMotorMoveComplete = "FocusMotorMoveComplete";

      public const string AutoFocusOnInsertComplete = "AutoFocusOnInsertComplete";

      public const string FocusMotorEnable = "FocusMotorEnable";
      public const string FocusMotorDisable = "FocusMotorDisable";
      public const string FocusMotorCalibrate = "FocusMotorCalibrate";

      public const string AutoFocusOnInsert = "AutoFocusOnInsert";
      public const string TestOnAutoFocus = "TestOnAutoFocus";


      public const string NotifyAFOnInsert = "NotifyAFOnInsert";

      /// <summary>
      /// Resolves to USBSTATUS.
      /// </summary>
      public const string USBStatus = "USBStatus";

      /// <summary>
      /// Maps each message type declared in SmartFiberMessageTypes to the name of its field.
      /// </summary>
      private static Dictionary<MessageType, string> _LegacyNamesMap = new Dictionary<MessageType, string>();
      /// <summary>
      /// Maps each field name of SmartFiberMessageTypes back to its message type.
      /// </summary>
      private static Dictionary<string, MessageType> _ReverseLegacyNamesMap = new Dictionary<string, MessageType>();

      /// <summary>
      /// Keyed by message type text and valued by the device text from GetDeviceCommand, and filled
      /// only by the static constructor. For example, "Echo" maps to "ECH" and "SaveUpload" maps to
      /// "SDC SAVEUPL {0}".
      /// </summary>
      private static Dictionary<string, string> _DeviceCommandMap = new Dictionary<string, string>();

      /// <summary>
      /// Runs once, before the first access to one of the static properties. Reading a constant
      /// such as Echo does not trigger it, because C# compiles constant values into the caller.
      /// </summary>
      static SCFMessageTypes()
      {
         // Initialize the map that maps from MessageTypes to the legacy name used by the devices.

         // Obtain the constant fields of the class
         FieldInfo[] fields = typeof(SmartFiberMessageTypes).GetFields(BindingFlags.Public | BindingFlags.Static);
         // Iterate over the fields and insert the fields into the legacy name map
         foreach (FieldInfo field in fields.Where(f => f.FieldType == typeof(MessageType)))
         {
            // GetValue(null) reads a static field, so no instance is needed.
            MessageType msgType = (MessageType)field.GetValue(null);

            // Indexer assignment makes a repeated value overwrite the earlier entry instead of
            // throwing. GetFields returns fields in no set order, so the name that survives for a
            // shared value is not fixed.
            _LegacyNamesMap[msgType] = field.Name;
            _ReverseLegacyNamesMap[field.Name] = msgType;
         }

         // Initialize our dictionary of string to message strings
         fields = typeof(SCFMessageTypes).GetFields(BindingFlags.Public | BindingFlags.Static);
         // Iterate over the fields and insert the fields into the device command map
         foreach (FieldInfo field in fields.Where(f => f.FieldType == typeof(String)))
         {
            // GetFields without FlattenHierarchy returns only the static fields declared on this
            // class, so inherited OPMMessageTypes members need the second loop below.
            string msgType = (string)field.GetValue(null);

            string cmd = SCFMessageTypes.GetDeviceCommand(msgType);
            // Null means no case matched. String.Empty is not null, so UploadPayload, AdHocCommand
            // and ProfileSet get empty entries.
            if (cmd != null)
            {
               _DeviceCommandMap[msgType] = cmd;
            }
         }

         // Runs the inherited types through the same switch, and a type already added gets the
         // same text again. The quoted string cases in the switch can reach the map only through
         // this loop.
         foreach (string msgType in OPMMessageTypes.AllMessageTypes)
         {
            string cmd = SCFMessageTypes.GetDeviceCommand(msgType);
            if (cmd != null)
            {
               _DeviceCommandMap[msgType] = cmd;
            }
         }
      }
   
      /// <summary>
      /// Maps each message type declared in SmartFiberMessageTypes to the name of its field.
      /// </summary>
      public static IDictionary<MessageType, string> LegacyNamesMap { get { return _LegacyNamesMap; } }

      /// <summary>
      /// Maps each field name of SmartFiberMessageTypes back to its message type.
      /// </summary>
      public static IDictionary<string, MessageType> ReverseLegacyNamesMap { get { return _ReverseLegacyNamesMap; } }

      /// <summary>
      /// Returns the live dictionary, so a change made through it is seen by every later lookup.
      /// </summary>
      public static IDictionary<String, String> DeviceCommandMap { get { return _DeviceCommandMap; } }

      /// <summary>
      /// Returns a fixed command such as STA, a format string with a {0} item, String.Empty, or
      /// null when nothing matches. Several types share one result (CAL, ECH, SEL, BTN, MOD,
      /// OPMSTORE), so the mapping cannot be inverted to a unique type.
      /// </summary>
      private static string GetDeviceCommand(string messageType)
      {
         switch (messageType)
         {
            case NotifyAFOnInsert:
               return "NOTIFYAFONINSERT";
            case AutoFocusOnInsert:
               return "AUTOFOCUSONINSERT";
            case TestOnAutoFocus:
               return "TESTONAUTOFOCUS";

            case MinCentrationUM:
               return "MINCENTRATIONUM";

            case InspectOutsideZones:
               return "INSPECTOUTSIDEZONES";
            case HSFailure:
               return "USBENUM HSFAILURE";
            case ResetCount:
               return "USBENUM COUNT";

            case AdvancedFocus:
               return "ADVANCEDFOCUS";

            case UpdateInProgress:
               return "UPDATEINPROGRESS";

            case SCFMessageTypes.SaveCameraBuffer:
               return "CAMBUF GET";

            case EnableFCMobile:
            // Fall through
            case FCMobileEnabled:
               return "FCMOBILE";

            case EnablePassFail:
            // Fall through
            case PassFailEnabled:
               return "PASSFAIL";

            case EnableUSBVideo:
            // Fall through
            case SCFMessageTypes.USBVideoEnabled:
               return "USBVIDEO";

            case UpdateWifi:
               return "WIFI UPDATE";

            case DeleteFileDir:
               return "SDC DEL";

            case CreateDirectory:
               return "SDC MKDIR";

            case Language:
               return "LANGUAGE";

            case LEDNormalize:
               return "MFG";

            case Memory:
               return "MEM";

            case SCFMessageTypes.Exp0Shutter:
               return "EXP0SHUTTER";

            case SCFMessageTypes.Exp1000Shutter:
               return "EXP1000SHUTTER";

            case SCFMessageTypes.OPMType:
               return "OPMTYPE";

            case SCFMessageTypes.DateTime:
               return "RTC EPOCH";

            // Returned with its {0} item unfilled; no code in this class formats it, and the same
            // holds for the other {0} strings below.
            case SCFMessageTypes.SaveBitmaps:
               return "BMP PARSE {0}";

            case SCFMessageTypes.SaveFonts:
               return "SDC SAVEUPL LANGUAGE/{0}/FONTS.DAT";

            case SCFMessageTypes.SaveStrings:
               return "SDC SAVEUPL LANGUAGE/{0}/STRINGS.TXT";

            case SCFMessageTypes.SaveUpload:
               return "SDC SAVEUPL {0}";

            case SCFMessageTypes.SaveBootBin:
               return "SDC SAVEUPL BOOT.BIN";

            case CladdingDiameter:
               return "CLADDINGDIAM";

            case CoreDiameter:
               return "COREDIAM";

            case FiberKind:
               return "FIBERKIND";

            case FiberCenter:
               return "CENTER";

               // Editor messages
            case SCFMessageTypes.UnlockState:
            case Unlock:
               return "ULK";

            case UnlockChallenge:
               return "CHG";

            case UnlockResponse:
               return "RSP";

            case DirectoryListing:
               return "SDC DIR {0}";

            case Label:
               return "LABEL";

            case SerialNumber:
               return "SNO";

            case HardwareAssembly:
               return "HW_ASM";

            case HardwareVersion:
               return "HW_VER";

            case FirmwareVersion:
               return "VER";

            case Exposure:
               return "LOWMAGEXPLIVE";

            case HighExposure:
               return "HIGHMAGEXPLIVE";

            case HighExposureStill:
               return "HIGHMAGEXPSTILL";

            case LowExposureStill:
               return "LOWMAGEXPSTILL";

            case Magnification:
               return "MAG";

            case Status:
               return "STA";

            case Model:
               return "MOD";

            case Video:
               return "VID";

            case CenterTracking:
               return "CENTERTRACKING";

            case SCFMessageTypes.FiberTracking:
               return "FIBERTRACKING";

            case LiveFrameSize:
               return "USBVIDEOSIZE";

            case ForceUSBFS:
               return "FORCEUSBFS";

            case NTSCCladdingDiameter:
               return "NTSCCLADDINGDIAM";

            case NTSCFiberKind:
               return "NTSCFIBERKIND";

            case SCFMessageTypes.NTSCMicronsPerPixel:
               return "NTSCUMPERPIXEL";

            case EnhanceUSBContrast:
               return "ENHANCEUSBCONTRAST";

            case SupportsRepeatedCapture:
               return "SUPPORTSREPEATEDCAPTURE";

            case SCFMessageTypes.Speed:
               return "USP";

            case SCFMessageTypes.FindCenterOnCapture:
               return "FINDCENTERONCAPTURE";

            case SCFMessageTypes.SendFocus:
               return "SENDFOCUS";

            case SCFMessageTypes.StillImageCaptureType:
               return "STILLIMAGEMAG";

            case SCFMessageTypes.CaptureButtonMode:
               return "CAPTUREBUTTONMODE";

            case SCFMessageTypes.USBConnectMode:
               return "USBCONNECTMODE";

            case DeviceTime:
               return "TIM";

            case ResetUSB:
               return "RSU";

            case Reset:
               return "RST";

            case CaptureButtonPress:
            // Fall through
            case MagButtonPress:
               return "BTN";

            case Capture:
               return "CAP";

            case PanX:
               return "PNX";

            case PanY:
               return "PNY";

            case UMPerPixel:
               return "UMPERPIXEL";

            case MarkCalibrationInactive:
            case UpdateCalibrationParameter:
            case Calibrations:
               return "CAL";

            case Echo:
            case EchoLoadWavelengthsComplete:
            case EchoLoadProfileMapComplete:
            case EchoLoadImportFileComplete:
            case EchoRunInspectionComplete:
            case EchoSyncDateTimeComplete:
            case EchoLoadCalibrationsComplete:
            case EchoSaveCalibrationComplete:
               return "ECH";

            case SelectedCalibrationIndex:
            case SelectCalibration:
               return "SEL";

            case SCFMessageTypes.UploadRequest:
               return "UPL";

            case SCFMessageTypes.UploadPayload:
            // Payloads have no message type, so their type is not observed on the wire.
            // It is just what follows the 'UPL' command.
               return String.Empty;

            case FlashFirmware:
               return "FBI";

            case TinyCommand:
               return "TINY";

            case DeleteOPMData:
            case LoadOPMData:
               return "OPMSTORE";

            case SCFMessageTypes.AdHocCommand:
            // Ad hoc commands get their header and payload from the wire, since they
            // may be used to write some unknown command to the device.
            case SCFMessageTypes.ProfileSet:
               return String.Empty;

            case SCFMessageTypes.USBAppState:
               return "USBAPP";

            case AppState:
               return "APP";

            case ProfilesMap:
               return "PROFILE DIR";

            case ProfileGet:
               return "PROFILE GET";

            case ProfilePut:
               return "PROFILE SAVEUPL";

            case ProfileDelete:
               return "PROFILE DEL";

            case ProfileCount:
               return "PROFILE COUNT";

            case AppliedProfile:
               return "PROFILE APPLY";

            case ImportCount:
               return "IMGSTORE COUNT";

            case ImportDirectory:
               return "IMGSTORE DIR";

            case ImportGroupDirectory:
               return "IMGSTORE GROUPDIR";

            case ImportGet:
               return "IMGSTORE GET ALL";

            case ImportDelete:
               return "IMGSTORE DEL";

            case ImportLock:
               return "IMGSTORE LOCK";

            case ImportUnlock:
               return "IMGSTORE UNLOCK";

            case TestFiber:
               return "TST";

            case OPMCalExpDate:
               return "OPMCAL EXP_DATE";



            case AutoFocus:
               return "AUTOFOCUS TST";

            case FocusMotorMoveRel:
               return "FOCUSMOTOR MOVEREL";

            case FocusMotorDisable:
               return "FOCUSMOTOR DISABLE";

            case FocusMotorEnable:
               return "FOCUSMOTOR ENABLE";

            case FocusMotorCalibrate:
               return "AUTOFOCUS CALIBRATE";

            case ShowCenteringLimit:
               return "SHOWCENTERINGLIMIT";
            case TestAutoFocusButton:
               return "BUTTON";

            // These quoted labels are not constants of this class, so only texts supplied from
            // elsewhere, such as OPMMessageTypes.AllMessageTypes, hit them.
            case "SendWaveCalComplete":
               return "OPMCAL WAVELENGTH FINISH";

            case "SendWaveCalCommand":
               return "OPMCAL WAVELENGTH";

            case "SendCalCommand":
               return "OPMCAL RESISTOR";

            case "SendUpperCalCommand":
               return "OPMCAL UPPER";

            case "SendUpperCalComplete":
               return "OPMCAL UPPER FINISH";

            // ReadingValues resolves to OPMREAD, and each OPMFUNC case below adds one subcommand
            // word.
            case "ReadingValues":
               return "OPMREAD";

            case "SetAutoWaveMode":
            case "AutoWavelengthMode":
               return "OPMFUNC AUTOWAVE";

            case "Threshold":
               return "OPMFUNC THRESHOLD";

            case "Wavelength":
               return "OPMFUNC WAVESEL";

            case "SetReference":
               return "OPMFUNC SETREF";

            case "AddStoredWavelength":
               return "OPMFUNC ADDWAVE";

            case "DelStoredWavelength":
               return "OPMFUNC DELWAVE";

            case "StoredWavelengths":
               // The embedded carriage return splits this into two commands. Sent through
               // SCFStringMsgStream.Send, it becomes '\rOPMWAV\rECH WAVLENGTH_LOAD_COMPLETE\r'.
               return "OPMWAV\rECH WAVLENGTH_LOAD_COMPLETE";

            case "DeviceType":
               return "MOD";

            case "UpdateWavelengthParameter":
               return "OPMWAV";

            // Resolves to ECH, like Echo and the Echo…Complete types.
            case "EchoUpdateWavelengthComplete":
               return "ECH";

            case SCFMessageTypes.TestedImageOverlays:
               return "OVERLAYMODE";

            case SCFMessageTypes.USBStatus:
               return "USBSTATUS";

            case BatteryLevel:
               return "BATTERY LEVEL";

            case BatteryLevelVolts:
               return "BATTERY VOLTS";

            case BatteryChargeState:
               return "BATTERY CHARGESTATE";

            case BatteryHealth:
               return "BATTERY HEALTH";

            case AutoOff_OnBattery:
               return "TIMEOUT 0 AUTOOFF";

            case AutoOff_OnPower:
               return "TIMEOUT 1 AUTOOFF";

            case Screensaver_OnBattery:
               return "TIMEOUT 0 SCREENSAVER";

            case Screensaver_OnPower:
               return "TIMEOUT 1 SCREENSAVER";

            case UserInfoFieldValue:
               return "USERINFO";

            case IsOPMConnected:
               return "OPMCXNSTATUS";

            default:
               return null;
         }
      }

   }
}
