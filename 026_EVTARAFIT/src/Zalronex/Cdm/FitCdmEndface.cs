/*
 * Holds the state and images of one fiber endface: a status, an overall evaluation and images kept
 * in a dictionary by key. LowMagImage and HighMagImage are views over the "lowMag" and "highMag"
 * entries and are not written to JSON themselves, so the images appear only inside the dictionary.
 */
using EVTARA.FIT.Zalronex.Cdm;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Measurement;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmEndface : JsonObject
    {
        public FitCdmEndface()
        {
            Images = new Dictionary<string, FitCdmEndfaceImage>();
        }

        /// <summary>
        /// Status is written by its enum name as declared, not in the camelCase used by the default
        /// settings.
        /// </summary>
        [JsonConverter(typeof(PascalCaseStringEnumConverter))]
        public RibbonConnectorCellState Status { get; set; }
        public IDictionary<string, FitCdmEndfaceImage> Images { get; private set; }

        [JsonIgnore]
        public FitCdmEndfaceImage LowMagImage { get { return Images.Get("lowMag"); } set { Images["lowMag"] = value; } }
        [JsonIgnore]
        public FitCdmEndfaceImage HighMagImage { get { return Images.Get("highMag"); } set { Images["highMag"] = value; } }
        public FitCdmEvaluationResult OverallEvaluationResult { get; set; }
    }
}
