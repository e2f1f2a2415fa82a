/*
 * Adds a nullable pass/fail result, so a measurement can report neither pass nor fail.
 */
namespace EVTARA.FIT.FiberChek.Measurement
{
    public interface IEndfaceMeasurement : IFiberMeasurement
    {
        bool? PassFailResult
        {
            get;
        }
    }
}
