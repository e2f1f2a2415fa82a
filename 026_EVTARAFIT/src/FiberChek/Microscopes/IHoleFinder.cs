/*
 * Locates a fiber circle in a microscope frame using an inspection profile, and maps a given
 * circle against a frame.
 */
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    public interface IHoleFinder
    {
        FiberCircle Find(MicroscopeFrameData frame, InspectionProfile profile);

        FiberCircle GetRelativeLocation(FiberCircle fiberCircle, MicroscopeFrameData frame);
    }
}
