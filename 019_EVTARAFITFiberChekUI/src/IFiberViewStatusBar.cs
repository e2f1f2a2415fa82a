/*
 * Status bar contract with separate settable busy, error and status message texts.
 */
namespace EVTARA.FIT.FiberChek.UI
{
    public interface IFiberViewStatusBar
    {
        string BusyMessage { get; set; }
        string ErrorMessage { get; set; }
        string StatusMessage { get; set; }
    }
}
