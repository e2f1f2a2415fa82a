/*
 * A document that holds fiber inspection tests, with Test giving a single-test view over the list.
 */
using EVTARA.FIT.Zalronex.Cdm;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmDocument : CdmDocument
    {
        public FitCdmDocument()
        {
            Tests = new List<FitCdmTest>();
        }

        /// <summary>
        /// Hides the base list: the CdmTest list made by the base constructor stays empty and
        /// separate, and code holding the object as CdmDocument sees that other list.
        /// </summary>
        public new IList<FitCdmTest> Tests { get; set; }

        [JsonIgnore]
        public FitCdmTest Test
        {
            get
            {
                // Returns the first test, or null on an empty list. The setter replaces test 0, or
                // adds it when the list is empty, and leaves any other tests alone.
                if (Tests.Count > 0) return Tests[0];
                else return null;
            }
            set
            {
                if (Tests.Count == 0) Tests.Add(value);
                else Tests[0] = value;
            }
        }
    }
}
