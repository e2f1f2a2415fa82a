/*
 * PC-side threshold-set setup that exposes the available sets as a bindable read-only collection.
 */
using System.Collections.ObjectModel;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONThresholdSetsPCSetup : IPONThresholdSetsSetup
    {
        ReadOnlyObservableCollection<PONThresholdSet> AvailableItems { get; }
    }
}
