/*
 * Switches a fiber view between live microscope, captured microscope, and inspection of a given
 * endface document model.
 */
using EVTARA.FIT.FiberChek.Application.Inspection;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
    public interface IFiberView
    {
        void ShowLiveMicroscopeView();
        void ShowCapturedMicroscopeView();
        void ShowInspectionView(IEndfaceDocumentModel docModel);
    }
}
