/*
 * Holds a focus reading and its high-water value for a FocusRegion.
 */
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;
namespace EVTARA.FIT.FiberChek.Microscopes
{
    public class FocusValue
    {
        public double Focus;
        public double FocusHW;
        public FocusRegion Region;
    }
}
