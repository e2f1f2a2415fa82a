/*
 * The kind of fiber tested, written to JSON by its enum name as declared.
 */
using EVTARA.FIT.Zalronex.Cdm;
using EVTARA.FIT.FiberChek;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmFiberInfo : JsonObject
    {
        [JsonConverter(typeof(PascalCaseStringEnumConverter))]
        public FiberType FiberKind { get; set; }
    }
}
