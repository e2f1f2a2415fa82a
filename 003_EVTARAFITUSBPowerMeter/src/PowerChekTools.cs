/*
 * Declares a class holding only a static logger and a constructor that does nothing.
 */
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.USBPowerMeter
{
    public class PowerChekTools
    {
        private static ILogger Logger = LoggingService.GetLogger("PowerChekConnectedPCBAManager");

        public PowerChekTools()
        {
        }
    }
}
