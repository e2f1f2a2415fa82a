/*
 * A unit with a single Load entry point that takes no arguments and returns nothing.
 */
namespace EVTARA.FIT.Applications
{
    public interface IModule
    {
        void Load();
    }
}
