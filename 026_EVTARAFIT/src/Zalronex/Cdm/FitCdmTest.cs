/*
 * A fiber inspection test whose constructor fixes the type, the label and schema version 1.0.
 * Configuration and Results are typed views that cast the base values. FiberLabel reads and writes
 * the label of the first test location.
 */
using EVTARA.FIT.Zalronex.Cdm;
using System;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmTest : CdmTest
    {
        public FitCdmTest()
        {
            Type = "fiberInspection";
            Label = "Fiber Inspection";
            SchemaVersion = new Version(1, 0);
        }

        public new FitCdmTestConfig Configuration { get { return (FitCdmTestConfig)base.Configuration; } set { base.Configuration = value; } }
        [JsonIgnore]
        public string FiberLabel
        {
            // Returns null when there is no location. The setter first adds an empty location when
            // there is none, so the label always lands on entry 0.
            get { if (TestLocations.Count > 0) return TestLocations[0].Label; else return null; }
            set
            {
                if (TestLocations.Count == 0) TestLocations.Add(new CdmTestLocation());
                TestLocations[0].Label = value;
            }
        }

        public new FitCdmResults Results { get { return (FitCdmResults)base.Results; } set { base.Results = value; } }
    }
}
