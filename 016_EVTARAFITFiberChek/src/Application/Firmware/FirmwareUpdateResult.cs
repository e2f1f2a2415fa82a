namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    /// <summary>
    /// Represents the possible results for a
    /// firmware update triggered by FiberChek Pro.
    /// </summary>
    public enum FirmwareUpdateResult
    {
        /// <summary>
        /// Unknown is the default, before any result has been set.
        /// </summary>
        Unknown,

        Success,

        UserCancelled,

        /// <summary>
        /// Any failure that was not a user cancel.
        /// </summary>
        Error
    }
}
