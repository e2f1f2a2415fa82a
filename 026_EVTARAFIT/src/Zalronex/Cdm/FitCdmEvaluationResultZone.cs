/*
 * Result for one named zone, bounded by an inner and an outer diameter, with separate pass flags
 * for defects, scratches and overall.
 */
using EVTARA.FIT.Zalronex;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmEvaluationResultZone : JsonObject
    {
        public string Name { get; set; }
        /// <summary>
        /// Whole diameters are written without a trailing .0, e.g. 25 rather than 25.0.
        /// </summary>
        [JsonConverter(typeof(TrimTrailingZeroFloatConverter))]
        public double InnerDiameterUM { get; set; }
        [JsonConverter(typeof(TrimTrailingZeroFloatConverter))]
        public double OuterDiameterUM { get; set; }
        public bool PassesAll { get; set; }
        public bool PassesDefects { get; set; }
        public bool PassesScratches { get; set; }
    }
}
