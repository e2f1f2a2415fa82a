/*
 * Top of the test document tree: workflow, asset, configuration, a list of tests and a checksum.
 * The constructor starts with an empty test list and stamps the version as LatestVersion, 2.1, so
 * new documents need no version set.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class CdmDocument : JsonObject
    {
        public CdmDocument()
        {
            Tests = new List<CdmTest>();
            CdmVersion = LatestVersion;
        }

        public static readonly Version LatestVersion = new Version("2.1");
        public Version CdmVersion { get; set; }
        public CdmWorkflow Workflow { get; set; }
        public AssetInfo AssetInfo { get; set; }
        public JsonObject Configuration { get; set; }

        public IList<CdmTest> Tests { get; private set; }

        public String CheckSum { get; set; }
    }
}
