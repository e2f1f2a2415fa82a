/*
 * Names the message types that CommonMessageProcessor switches on, both to build commands and to
 * decode replies. Being const strings, they can be used as case labels.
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
        /// The value, not the member name, is what gets matched, so a caller that sends the text
        /// "DeviceAppNames" finds no case.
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
