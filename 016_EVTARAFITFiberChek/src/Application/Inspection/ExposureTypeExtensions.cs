/*
 * Extension methods treat ExposureType as two independent flags, a Live bit and a HighMag bit, and
 * let callers read or replace one axis while keeping the other. Still and low magnification are
 * never tested directly: any value lacking the Live bit counts as still, and any value lacking
 * HighMag counts as low.
 */
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Automation;
using L = EVTARA.FIT.Logging.ILogger;
using System.Windows.Threading;
using EVTARA.FIT.Applications;
using EVTARAAnalytics = EVTARA.FIT.Analytics;
using ExposureType = EVTARA.FIT.FiberChek.Application.Inspection.CalibrationEditor.ExposureType;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public static class ExposureTypeExtensions
    {
        public static bool IsLive(this ExposureType e)
        {
            return (e & ExposureType.Live) > 0;
        }

        public static bool IsHighMag(this ExposureType e)
        {
            return (e & ExposureType.HighMag) > 0;
        }

        /// <summary>
        /// Keeps the live/still axis and forces high magnification. For example, a value with the
        /// Live bit set becomes HighMagLive, and one without it becomes HighMagStill.
        /// </summary>
        public static ExposureType MakeHigh(this ExposureType e)
        {
            return e.IsLive() ? ExposureType.HighMagLive : ExposureType.HighMagStill;
        }

        public static ExposureType MakeLow(this ExposureType e)
        {
            return e.IsLive() ? ExposureType.LowMagLive : ExposureType.LowMagStill;
        }

        public static ExposureType MakeLive(this ExposureType e)
        {
            return e.IsHighMag() ? ExposureType.HighMagLive : ExposureType.LowMagLive;
        }

        public static ExposureType MakeStill(this ExposureType e)
        {
            return e.IsHighMag() ? ExposureType.HighMagStill : ExposureType.LowMagStill;
        }

        public static ExposureType GetMag(this ExposureType e)
        {
            return e.IsHighMag() ? ExposureType.HighMag : ExposureType.LowMag;
        }

        public static ExposureType GetVideo(this ExposureType e)
        {
            return e.IsLive() ? ExposureType.Live : ExposureType.Still;
        }

        /// <summary>
        /// Only the HighMag bit of mag is read and its Live bit is ignored, so any value carrying
        /// HighMag moves e to high magnification.
        /// </summary>
        public static ExposureType SetMag(this ExposureType e, ExposureType mag)
        {
            return mag.IsHighMag() ? e.MakeHigh() : e.MakeLow();
        }

        public static ExposureType SetVideo(this ExposureType e, ExposureType video)
        {
            return video.IsLive() ? e.MakeLive() : e.MakeStill();
        }
    }
}
