
/*
 * Combines LowMag or HighMag with Live or Still, giving four manual exposure cases.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public enum ManualExposureType
    {
        LowMagLive,
        LowMagStill,
        HighMagLive,
        HighMagStill,
    }

	
}
