/*
 * An overall pass flag for an endface evaluation, with per-zone results in a list that starts
 * empty and is filled in place.
 */
using EVTARA.FIT.Zalronex.Cdm;
using System.Collections.Generic;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmEvaluationResult : JsonObject
    {
        public FitCdmEvaluationResult()
        {
            Zones = new List<FitCdmEvaluationResultZone>();
        }

        public bool PassesAll { get; set; }

        public IList<FitCdmEvaluationResultZone> Zones { get; private set; }
    }
}
