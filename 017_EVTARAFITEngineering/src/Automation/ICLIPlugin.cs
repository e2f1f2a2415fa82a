/*
 * Plugin contract that adds a command-line entry point and a name.
 */
using CommandLineParser;

namespace EVTARA.FIT.Engineering.Automation
{
    public interface ICLIPlugin : IFITCommTestPlugin
    {
        void RunCLI(CommandLineArgs cargs);

        string GetPluginName();
    }
}
