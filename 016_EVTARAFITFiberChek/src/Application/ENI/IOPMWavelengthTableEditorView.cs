/*
 * Abstracts a view that shows an OPM wavelength-table edit model and returns a bool result.
 */
namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IOPMWavelengthTableEditorView
    {
        bool Show(IOPMWavelengthTableEditModel editModel);
    }
}
