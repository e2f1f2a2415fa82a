/*
 * Result data of an inspection: the endfaces checked, in a list that starts empty and is filled in
 * place.
 */
using EVTARA.FIT.Zalronex.Cdm;
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmResultsData : JsonObject
    {
        public FitCdmResultsData()
        {
            Endfaces = new List<FitCdmEndface>();
        }

        public IList<FitCdmEndface> Endfaces { get; private set; }
    }
}
