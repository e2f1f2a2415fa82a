/*
 * Holds reference settings as plain strings together with a nested list of reference rows.
 * References starts empty and can be filled, but not replaced, from outside the class.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.ENI
{
    public class WavelengthReferenceData
    {
        public string Date { get; set; }
        public string Delay { get; set; }
        public string Polarity { get; set; }
        public string ReferenceMethod { get; set; }
        public string Serial { get; set; }
        public string Time { get; set; }
        public List<List<string>> References { get; private set; }

        public WavelengthReferenceData()
        {
            References = new List<List<string>>();
        }
    }
}
