/*
 * Shorthand checks for VideoState. Each method is a single equality test, so a value other than
 * On, Off or Standby makes all three return false.
 */
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;
using log4net;
using EVTARA.FIT.FiberChek;
namespace EVTARA.FIT.FiberChek.Microscopes
{
    public static class VideoStateExtensions
    {
        public static bool IsOn(this VideoState state)
        {
            return state == VideoState.On;
        }

        public static bool IsOff(this VideoState state)
        {
            return state == VideoState.Off;
        }

        public static bool IsStandby(this VideoState state)
        {
            return state == VideoState.Standby;
        }
    }

}
