/*
 * Plugin callbacks: one gets the FITCommTest model, one the window.
 */
namespace EVTARA.FIT.Engineering.Automation
{
    public interface IFITCommTestPlugin
    {
        void OnInitialize(FITCommTest model);

        void OnWindowShown(object window);
    }
}
