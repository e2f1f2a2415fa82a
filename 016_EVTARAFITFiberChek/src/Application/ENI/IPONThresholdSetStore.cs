/*
 * Base store for PONThresholdSet items: enumerate the sets and save one, while the PC and device
 * variants each define deletion.
 */
using EVTARA.FIT.ENI;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONThresholdSetStore
    {
        IEnumerable<PONThresholdSet> GetThresholdSets();

        void SaveThresholdSet(PONThresholdSet set);
    }
}
