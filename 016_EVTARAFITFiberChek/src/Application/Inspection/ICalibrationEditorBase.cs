/*
 * Minimal editor contract handed to the calibration editor view; its only member is Close.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public interface ICalibrationEditorBase
    {
        void Close();
    }
}
