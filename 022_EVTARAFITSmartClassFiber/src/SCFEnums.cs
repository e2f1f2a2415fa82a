namespace EVTARA.FIT.SmartClassFiber
{
   #region enums

   /// <summary>
   /// Every instrument type that the SCF family, and the programs built on it, tell apart.
   /// SCFUtils.GetDeviceType maps a device's MOD reply to one of these.
   /// </summary>
   public enum SCFDeviceType
   {
      Unknown = 0,
      UNKNOWN = Unknown,
      Dolphin, DolphinOCT, DolphinXLEZ, DolphinXLPro, Bufeo, Boto, P5000iZS,
      HD4i, HD4iP, OLP_82, OLP_82P,
      FVAi_2080, FVAi_2200, FVAi_2400, FVAi_2400_L, FVDi_2080, FVDi_2200, FVDi_2400, FVDi_2400_L,
      FiberChek, Pacu, Orca_5b00,
      SCFDeviceP5000C, SCFDeviceP1000i, SCFDeviceTribird, SCFDeviceBlackBird, SCFDeviceGrison,
      SCFDeviceSurrey, SCFDeviceSandPiper, SCFDeviceSandPiperP, SCFDeviceSandPiperN, SCFDeviceSandPiperCP,
      SCFDeviceFVA, SCFDeviceVAF, SCFDeviceEUSBSenior, SCFDeviceGrayling, SCFDeviceSXV, SCFDeviceMantaRay,
      SCFDeviceExceed, SCFDeviceExceedLL,
      SCF3, SCF_CUTTLEFISH_1, CHF_SCF1_EL_CHAMFER, CHF_SCF2, FVA,
      SIDEWINDER_PROBE, MicroProbe, VFL, DTFX, DermCamera, USB, Ciq, NewMX, Talon, VFL480, LPM8, LsaSystem, DragonflyENI,
      SmartClassMPO, SmartInspector, Viper, ViperFI, ViperID,
      MPP100, MPP100_Integration, MPP200, MPP200_Integration, MPP7000, MPP8000, MPP8000_Integration,
      OPM, OPMKIT, OPMPRO, USBPowerMeter8,
      OTDR_DorleRex_MAX, OTDR_DorleRex_Viper, OTDR_DorleRex_Viper_AA,
      SMART_CLASS_SCOPE, SMART_CLASS_SCOPE_100X, SMART_CLASS_SCOPE_400X, DIGITAL_SMART_CLASS_SCOPE,
      SMART_CLASS_FIELD_VIEW_PRO, SMART_CLASS_FIELD_VIEW_PRO_100X, SMART_CLASS_FIELD_VIEW_PRO_400X,
      DIGITAL_SMART_CLASS_FIELD_VIEW_PRO, SMART_CLASS_FLAGSHIP_M220,
      // The same devices under the names the microscope code uses.
      SCFDeviceP5000i = Dolphin, SCFDeviceBufeo = Bufeo
   }

   /// <summary>
   /// The configuration (branding) a handheld's config and parameter files are written for.
   /// </summary>
   public enum OrcaConfiguration { EVTARA, ATT }

   /// <summary>The kind of a profile stored on a handheld.</summary>
   public enum ORCAProfileKind { Fiber }

   /// <summary>The result of reading or writing a file on the device.</summary>
   public enum SmartFiberFileStatus { Success, OK = Success, FileNotFound, InvalidProfile, InternalError }

   /// <summary>What application a USB device runs (the device's APP reply).</summary>
   public enum USBAppState { None, NONE = None, Application, OPM, PCM }

   /// <summary>USB bus speed (the device's SPEED reply).</summary>
   public enum USBSpeed { FS, HS, USB2 = HS }

   /// <summary>The USB speed a device is told to connect with.</summary>
   public enum USBConnectMode { AUTO, FULL, HIGH }

   /// <summary>Magnification of a microscope.</summary>
   public enum ZoomLevel { Low, High, P1000 }

   /// <summary>Whether the device tracks the fiber in live video.</summary>
   public enum FiberTracking { Disabled, OFF = Disabled, Continuous }

   /// <summary>Contrast enhancement of the live image.</summary>
   public enum ImageContrast { contrastOff, OFF = contrastOff, NoEnhancement, contrastAuto, ContrastInCamera }

   /// <summary>Size of the live video frames.</summary>
   public enum LiveVideoParameters { Small, Large, LARGE = Large, videoDELTA }

   /// <summary>What a still image capture takes.</summary>
   public enum StillImageCaptureType
   {
      Low, P1000, Onboard, Both, BOTH = Both, Wide, InspectionImages, IsoFullResolution, DataSlicesEachModuleDataSet,
      RAW_MEASUREMENT, RAW_TEST_PLUS_MEASUREMENT, RAW_IFOV400_MEASUREMENT
   }

   /// <summary>What a handheld draws over a stored image.</summary>
   public enum OverlayMode { None, NoOverlay = None, Rings, RingsAndTable, AllOverlays, ReportNoImage }

   /// <summary>The kind of OPM inside a handheld.</summary>
   public enum OPMType { NONE }

   /// <summary>The user information fields of a handheld, by their numbers on the device.</summary>
   public enum UserInfoFieldID
   {
      UserInfo_Company, UserInfo_Customer, UserInfo_JobID, UserInfo_Operator, UserInfo_Location, UserInfo_Address,
      UserInfo_CableID, UserInfo_Connector, UserInfo_FiberIDBase, UserInfo_JobComments
   }

   /// <summary>The error code a device test finishes with (the device's number).</summary>
   public enum TestErrorCode
   {
      NoError = 0, Success = NoError, TestSucceeded = NoError,
      TestFailed, TestAborted, UserCanceled, UnknownError, ImageFail, FindHole, NoHoleFoundInLowMagImage,
      LowMagCentration, LowMagCentrationFailure, YAxisAlignment, YAxisAlignmentFailure, HighMagFocusTooLow,
      HighmagFocusScoreTooLowToPerformTest, HardwareAbnormal, DeviceLocked, AccessDenied, AccessToken
   }

   /// <summary>The kind of a stored image on a handheld.</summary>
   public enum StoredImageType { ImageStore, Report, ReportPlus, ConnectorReport }

   /// <summary>The format of a handheld's stored inspections (storage metadata).</summary>
   public enum StoredInspectionFormat { Unknown }

   /// <summary>
   /// The state of one fiber of a connector test, as the unit reports it (values as the cell states
   /// of a multi-fiber connector).
   /// </summary>
   public enum ConnTestFiberState { Unknown, Pass, Fail, Error, Captured, NotFound, Ignored, Missing, Processing }

   #endregion
}
