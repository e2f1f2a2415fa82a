using EVTARA.FIT.Devices;

namespace EVTARA.FIT.SmartClassFiber
{
   /// <summary>
   /// The frame type letters of the SCF wire protocol, and the message types that the legacy code
   /// names by field (SCFMessageTypes maps each field name to its message type).
   /// </summary>
   public static class SmartFiberMessageTypes
   {
      public const char Response = 'T';
      public const char Log = 'N';
      public const char StillImage = 'S';
      public const char FeatureMap = 'F';
      public const char InspectionReport = 'I';
      public const char Files = 'L';
      public const char PowerMeterData = 'P';

      public static readonly MessageType UploadPayload = new MessageType("UploadPayload");
   }
}
