/*
 * Names the outcomes of a firmware package download. Unknown is declared first, so its value is 0
 * and it is what an unset result holds.
 */
namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    public enum DownloadResult
    {
        Unknown,

        Success,

        UserCancelled,

        Error_NoInternet,

        Error_LostConnection,

        Error_Other,
        DeviceNotVersionCompatible,
        InternetDownloadFailed,
        InternetNotAvailable
    }
}
