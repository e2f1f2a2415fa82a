/*
 * Threshold-set store for the PC side, which deletes by passing the whole set.
 */
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONThresholdSetPCStore : IPONThresholdSetStore
    {
        void DeleteThresholdSet(PONThresholdSet set);
    }
}
