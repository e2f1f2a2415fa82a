/*
 * Shows a calibration editor and returns a bool result.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public interface ICalibrationEditorView
    {
        bool Show(ICalibrationEditorBase editor);
    }
}
