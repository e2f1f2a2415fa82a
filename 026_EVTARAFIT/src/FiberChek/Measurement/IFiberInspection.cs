/*
 * Adds the high-magnification scratch image and the combined inspection result to a fiber image.
 */
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Measurement
{
    public interface IFiberInspection : IFiberImage
    {
        FCProImage HighMagScratchImage { get; }

        CombinedInspectionResult Inspection { get; }
    }
}
