/*
 * String keys shared by callers and CommonMessageProcessor pick which instrument command to send
 * and how to decode its reply. They are constants, so switch statements can use them directly.
 */
namespace EVTARA.FIT.ENI
{
	/// <summary>
	///     Message type strings for commands common to all FIT application
	/// </summary>
	public class CommonMessageTypes
	{
		public const string InstrumentName = "InstrumentName";
		public const string SerialNumber = "SerialNumber";
		public const string FirmwareVersion = "FirmwareVersion";
		public const string HardwareAssembly = "HardwareAssembly";
		public const string HardwareVersion = "HardwareVersion";
		public const string MacAddress = "MacAddress";
		public const string ManufactureDate = "ManufactureDate";
		public const string CalibrationDate = "CalibrationDate";
		public const string LastError = "LastError";
		public const string AdHocCommand = "AdHocCommand";
		public const string AdHocQuery = "AdHocQuery";
        /// <summary>
        /// Matching uses "SupportedAppTypes", which differs from the member name DeviceAppNames.
        /// </summary>
        public const string DeviceAppNames = "SupportedAppTypes";
		public const string SelectedAppName = "SelectedAppName";
		public const string VisibleAppName = "VisibleAppName";

		public const string DoScreenShot = "DoScreenShot";
		public const string LastScreenShot = "LastScreenShot";
		public const string LinkedAppTable = "LinkedAppTable";
		public const string PCMConnect = "PCMConnect";
	}
}
