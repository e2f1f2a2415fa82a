/*
 * One test in a document. Type, label and schema version are set only by this class or its
 * subclasses, while configuration, results and locations are filled by callers. The location list
 * starts empty.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class CdmTest : JsonObject
    {
        public CdmTest()
        {
            TestLocations = new List<CdmTestLocation>();
        }

        public String Type { get; protected set; }
        public String Label { get; protected set; }
        public Version SchemaVersion { get; protected set; }
        public JsonObject Configuration { get; set; }
        public CdmResults Results { get; set; }

        public IList<CdmTestLocation> TestLocations { get; private set; }
    }
}
