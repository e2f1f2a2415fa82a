/*
 * Adds a fiber ID and the fiber's images at unknown, low and high magnification. MagType reports
 * which magnification flags apply.
 */
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Measurement
{
    public interface IFiberImage : IEndfaceMeasurement
    {
        string FiberID { get; set; }

        FCProImage UnknownImage { get; }

        FCProImage LowMagImage { get; }

        FCProImage HighMagImage { get; }

        FiberImageMag MagType { get; }
    }
}
