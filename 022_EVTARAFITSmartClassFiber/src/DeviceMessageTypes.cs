namespace EVTARA.FIT.SmartClassFiber
{
   /// <summary>
   /// Message types that the device can send back asynchronously [message header or first letter of the message]
   /// </summary>
   public class DeviceMessageTypes
   {
      public const byte VideoFrame = 0x56;        // V
      public const byte StillImage = 0x53;        // S
      public const byte Notification = 0x4E;      // N
      public const byte InspectionReport = 0x49;  // I
      public const byte FeatureMap = 0x46;        // F
      public const byte TextMessage = 0x54;       // T
      public const byte FileMessage = 0x4C;       // L
      public const byte PowerMeterData = 0x50;    // P
      public const byte LCDFrame = 0x44;          // D, a frame of the handset's display ("LCD SENDFRAMES")
      public const byte ProgressMask = 0x50;      // P, the high byte of a progress type

      /// <summary>
      /// Progress types are two ASCII letters: 'P' in the high byte, then the type's own letter, so
      /// 0x5053 is 'P','S'.
      /// </summary>
      public const ushort StillImage_Progress = 0x5053;        // PS
      public const ushort InspectionReport_Progress = 0x5049;  // PI
      public const ushort FeatureMap_Progress = 0x5046;        // PF
      public const ushort FileMessage_Progress = 0x504C;       // PL
   }
}
