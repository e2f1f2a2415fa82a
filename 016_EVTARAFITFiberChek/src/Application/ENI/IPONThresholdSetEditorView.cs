/*
 * Abstracts a view that shows a threshold-set edit model and returns a bool result.
 */
namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONThresholdSetEditorView
    {
        bool Show(IPONThresholdSetEditModel editModel);
    }
}
