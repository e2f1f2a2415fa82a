/*
 * Native status codes: 0 means success and each failure has its own negative value. These differ
 * from FiberChek.ErrorCode, whose failure values are positive.
 */
namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    public enum ErrorCode
    {
        IMAGE_SUCCESS = 0,
        IMAGE_FAIL = -1,
        FIBER_NOT_FOUND = -2,
        PASS_FAIL_DISABLED = -3,
        USB_VIDEO_DISABLED = -4,
        CENTRATION_EXCEEDED = -5,
        FOCUS_TOO_LOW = -6,
        AUTOFOCUS_FAILED = -7
    }
}
