/*
 * Enumerations for the connection role, the transport type and the outcome of a firmware update.
 * UpdateFirmwareResult also defines alias names.
 */
namespace EVTARA.FIT.Engineering
{
    public enum ConnectionPolarity
    {
        Server = 0,
        Client = 1,
    }

    public enum ConnectionType
    {
        USB = 0,
        BTh = 1,
        TCP = 2,
        UDP = 3,
    }

    public enum UpdateFirmwareResult
    {
        Success = 0,
        UploadHexFailed = 1,
        FlashTimedOut = 2,
        FlashFailed = 3,
        InvalidHexFile = 4,
        Unknown = 5,
        // The names ShellWindow uses.
        Succeeded = Success,
        /// <summary>
        /// Each alias shares the value of its original, so ToString on such a value may return
        /// either name.
        /// </summary>
        FailedUpload = UploadHexFailed,
        TimedOutFlashing = FlashTimedOut,
        BadHex = InvalidHexFile,
        UnknownError = Unknown,
    }
}
