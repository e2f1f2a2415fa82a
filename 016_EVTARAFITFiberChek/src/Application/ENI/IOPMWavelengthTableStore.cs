/*
 * Stores OPMWavelengthTable items: list them all, save one, and delete one identified by its name
 * alone.
 */
using EVTARA.FIT.ENI;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public interface IOPMWavelengthTableStore
    {
        IEnumerable<OPMWavelengthTable> GetItems();

        void SaveItem(OPMWavelengthTable item);

        void DeleteItem(string name);
    }
}
