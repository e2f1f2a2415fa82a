/*
 * Names firmware update stages with explicit values 0 to 3, so NotStarted is the default.
 */
namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    public enum FirmwareUpdateState
    {
        NotStarted = 0,
        Started = 1,
        Running = 2,
        Finished = 3
    }
}
