/*
 * Adds to the threshold-set store the wavelength infos the device supports, and deletion by name,
 * whereas the PC store deletes by passing the set.
 */
using EVTARA.FIT.ENI;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IPONThresholdSetDeviceStore : IPONThresholdSetStore
    {
        ReadOnlyCollection<PONWavelengthInfo> SupportedWavelengthInfos { get; }

        void DeleteThresholdSet(string name);
    }
}
