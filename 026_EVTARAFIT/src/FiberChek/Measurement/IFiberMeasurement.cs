/*
 * Base measurement contract: only a settable label.
 */
namespace EVTARA.FIT.FiberChek.Measurement
{
    public interface IFiberMeasurement
    {
        string Label { get; set; }
    }
}
