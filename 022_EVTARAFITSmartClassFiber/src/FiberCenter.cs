/*
 * Holds an X/Y coordinate pair and renders it as two space-separated numbers.
 */
using System.Globalization;

namespace EVTARA.FIT.SmartClassFiber
{
    public class FiberCenter
    {
        public double XCenter { get; set; }
        public double YCenter { get; set; }
        public FiberCenter() { }
        public FiberCenter(double x, double y)
        {
            XCenter = x;
            YCenter = y;
        }

        public override string ToString()
        {
            // Invariant culture keeps a period as the decimal mark, and f2 rounds to two places,
            // so (3.456, 1) gives "3.46 1.00 " with a trailing space.
            return string.Format(CultureInfo.InvariantCulture, "{0:f2} {1:f2} ", XCenter, YCenter);
        }
    }
}
