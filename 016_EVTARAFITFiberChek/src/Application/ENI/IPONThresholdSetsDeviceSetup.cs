/*
 * Device-side threshold-set setup that adds a left/right chooser over the sets and the device's
 * WavelengthSet.
 */
using EVTARA.FIT.ENI;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONThresholdSetsDeviceSetup : IPONThresholdSetsSetup
    {
        ILeftRightChooser<PONThresholdSet> Chooser { get; }
        WavelengthSet WavelengthSet { get; }
    }
}
