/*
 * Settings of an inspection: test type and analysis type by their declared enum names, profile and
 * optical setting names, and fiber info. FiberInfo is created in the constructor, and only this
 * class or a subclass can replace it, so callers edit the existing object.
 */
using EVTARA.FIT.Zalronex.Cdm;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmTestConfig : JsonObject
    {
        public FitCdmTestConfig()
        {
            FiberInfo = new FitCdmFiberInfo();
        }

        [JsonConverter(typeof(PascalCaseStringEnumConverter))]
        public FitCdmTestType TestType { get; set; }

        [JsonConverter(typeof(PascalCaseStringEnumConverter))]
        public FitCdmAnalysisType AnalysisType { get; set; }
        public string ProfileName { get; set; }
        public string OpticalSettingName { get; set; }

        public FitCdmFiberInfo FiberInfo { get; protected set; }
    }
}
