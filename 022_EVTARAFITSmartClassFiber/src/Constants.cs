
/*
 * Enumerations and string keys shared by the device code: on/off and enabled flags, autofocus
 * result codes, auto-off intervals, calibration-map keys, capture-button modes, application
 * states, battery status and hardware types. Several enums assign two names to one value.
 */
namespace EVTARA.FIT.SmartClassFiber
{
   #region constants


   /// <summary>
   /// ON is 0, so a default BoolOnOff is ON; likewise a default EnabledFlags is Enabled.
   /// </summary>
   public enum BoolOnOff { ON, OFF };
   public enum EnabledFlags { Enabled, Disabled };
   /// <summary>
   /// Zero means success and every failure is negative.
   /// </summary>
   public enum AutoFocusResultCode
   {
      Success=0,
      NoFocus=-1,
      NoPower=-2,
      NoContrast=-3,
      Error=-4,
      InProgress=-5,
      Not_Initialized=-6,
      Failed_Cam_Init=-7,
      Failed_Cam_Exit=-8,
      Failed_FineRange=-9,
      Out_Of_Bounds_Travel=-10,
      // Status codes of newer firmware's autofocus reply.
      SCF_CMDRSP_OK = Success,
      SCF_RSPSTAT_NO_POWER = NoPower,
      /// <summary>
      /// The newer codes continue from -11 so they never collide with the older ones.
      /// </summary>
      SCF_RSPSTAT_NO_FIBER = -11,
      SCF_RSPSTAT_SCRATCH_FAIL = -12,
      SCF_RSPSTAT_SCRATCH_DETECTION_FAILED = -13,
      SCF_RSPSTAT_JIGGLE_DETECTION_FAILED = -14,
      SCF_RSPSTAT_SCRATCH_NO_FIBER = -15,
      SCF_RSPSTAT_LIVE_VID_WITH_HIGH_MAG_OFF = -16,
      SCF_RSPSTAT_SIGNAL_LED_OFF = -17,
      SCF_RSPSTAT_BAD_IOTP = -18,
      SCF_RSPSTAT_NOT_SUPPORTED = -19
   }
   /// <summary>
   /// Values are positions 0 to 4, not minutes: FiveMin is 2 and ThirtyMin is 4, so map them before
   /// using them as a duration.
   /// </summary>
   public enum AutoOffTime
   {
      Never = 0,
      OneMin = 1,
      FiveMin = 2,
      TenMin = 3,
      ThirtyMin = 4
   }

   public static class CalParams 
   {
      // can't use enums because they must be numbers, and we have no public numbers.  In fact, we _can't_
      // publish the strings, since they are used as indcies to the calibration map, and we'd like to keep
      // the strings hidden.
      public const string CaptureButtonMode     = "CAPTUREBUTTONMODE";
      public const string UMPerPixel            = "UMPERPIXEL";
      public const string LowMagExpLive         = "LOWMAGEXPLIVE";
      public const string LowMagExpStill        = "LOWMAGEXPSTILL";
      public const string HighMagExpLive        = "HIGHMAGEXPLIVE";
      public const string HighMagExpStill       = "HIGHMAGEXPSTILL";
      public const string CladdingDiam          = "CLADDINGDIAM";
      public const string CoreDiam              = "COREDIAM";
      public const string FiberKinds            = "FIBERKINDS";
      public const string SupportedFibers       = "SUPPORTEDFIBERS";
      public const string CladdingDirtSensitivity = "CLADDINGDIRTSENSITIVITY";
      public const string CladdingChipSnesitivity = "CLADDINGCHIPSENSITIVITY";
      public const string FerruleDirtSensitivity  = "FERRULEDIRTSENSITIVITY";
      public const string Name                  = "NAME";
      public const string SortIndex             = "SORTINDEX";

      public const string ScratchSensitivity    = "SCRATCHSENSITIVITY";
      public const string FindScratches         = "FINDSCRATCHES";
      public const string FindDarkScratches     = "FINDDARKSCRATCHES";
      public const string MaximumScratches      = "MAXIMUMSCRATCHES";

      public const string MinFocus              = "MINFOCUS";
      public const string NominalFocus          = "NOMINALFOCUS";
   }

   /// <summary>
   /// Members take implicit values 0 to 8 in declaration order, and Capture equals CAPTURE (0), so
   /// reordering changes stored numbers.
   /// </summary>
   public enum CaptureButtonMode
   {
      CAPTURE,
      TEST,
      NOOP,
      VIDEO,
      Host,
      Always,
      Run,
      NotifySave,
      Focus,
      Capture = CAPTURE
   }


   /// <summary>
   /// NONE is 2, not 0, so an unset AppState reads as OPM.
   /// </summary>
   public enum AppState 
   {
      OPM,
      PCM,
      NONE,
   }

   /// <summary>
   /// Complete, CompleteCharge and ChargeComplete are distinct values (3, 4, 5), so comparing with
   /// one does not match the others.
   /// </summary>
   public enum BatteryChargeState
   {
      NA,
      Charging,
      Discharging,
      Complete,
      CompleteCharge,
      ChargeComplete
   }
   public enum BatteryHealth
   {
      NA,
      Good,
      NoBatteryDetected,
      UnderTemp,
      OverTemp,
      UnspecificFailure,
      NoData,
      NotDetected,
      Error,
      NoBattery,
      Fault,
      Fail
   }

   /// <summary>
   /// Numbers are explicit; only BTM and OrcaBTM share one (5), and BTM8xx resumes at 7.
   /// </summary>
   public enum DolphinHardwareType
   {
      Unknown = 0,
      Dolphin = 1,      // real and tentatively final name
      Bufeo = 2,
      Boto = 3,         // codename fake        
      OrcaPCM = 4,      // codename fake, aka PCM
      OrcaBTM = 5,      // codename fake, aka BTM
      FiberChek = 6,
      BTM = OrcaBTM,
      BTM8xx = 7,
      DMxI = 8,
      MicroInspector = 9,
      SCB1 = 10,
      PortWalker = 11,
      DolphinMicroHD = 12
   }



   #endregion

}
