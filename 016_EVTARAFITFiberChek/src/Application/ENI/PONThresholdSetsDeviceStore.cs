/*
 * Adapts the PON application object to the device-side threshold-set store interface. The
 * supported wavelength list and the listing, saving and deleting calls all forward straight to
 * IPONApp with no caching, checks or conversion, so missing names or null sets behave however
 * IPONApp handles them.
 */
using System.Collections.Generic;
using EVTARA.FIT.ENI;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class PONThresholdSetsDeviceStore : IPONThresholdSetDeviceStore
    {
        private IPONApp _ponApp;

        public PONThresholdSetsDeviceStore(IPONApp ponApp)
        {
            this._ponApp = ponApp;
        }

        public ReadOnlyCollection<PONWavelengthInfo> SupportedWavelengthInfos
        { 
            get
            {
                return this._ponApp.SupportedWavelengthInfos;
            }
        }

        public IEnumerable<PONThresholdSet> GetThresholdSets()
        {
            return this._ponApp.GetAllThresholdSets();
        }

        public void SaveThresholdSet(PONThresholdSet set)
        {
            this._ponApp.SaveThresholdSet(set);
        }

        public void DeleteThresholdSet(string name)
        {
            this._ponApp.DeleteThresholdSet(name);
        }
    }
}
