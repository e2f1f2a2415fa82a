/*
 * Builds microscope image metadata from a dictionary of device fields. FromFields chooses the
 * captured or tested subclass from the operation-mode field, then lets PopulateFrom fill it, with
 * each override calling the base first. Tested infos get more fields later from the inspection XML
 * through PopulateFromXml, which MScopeApp.GetImageData calls after fetching that XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.ENI
{
    public abstract class MScopeImageInfo : StoredMeasurement
    {
        public static MScopeImageInfo FromFields(IDictionary<string, string> fields)
        {
            MScopeImageInfo info = null;


            // Mode values are matched case-sensitively: "Test" makes a tested info, while "test"
            // is logged and yields null. When the lookup returns null, the log shows <null>.
            string mode = fields.Get("/MICR_OPER_MODE") ?? "<null>";
            switch (mode)
            {
                case "Test":
                    info = new MScopeTestedImageInfo();
                    break;

                case "Snapshot":
                    info = new MScopeCapturedImageInfo();
                    break;

                default:
                    ENIUtils.Logger.WarnFormat("Unexpected MicroscopeOperationMode: {0}", mode);
                    return null;
            }

            info.PopulateFrom(fields);

            return info;
        }

        public string ProfileName { get; internal set; }
        public string TipName { get; internal set; }

        internal override void PopulateFrom(IDictionary<string, string> fields)
        {
            base.PopulateFrom(fields);

            ProfileName = fields.Get("/INSP_PRF_NAME");
            TipName = fields.Get("/INSP_TIP_NAME");
        }
    }

    public class MScopeCapturedImageInfo : MScopeImageInfo
    {
        public MScopeCapturedImageInfo()
            : base()
        {
            // Nothing to do here.
        }
    }

    public class MScopeTestedImageInfo : MScopeImageInfo
    {
        public string CameraType { get; internal set; }
        public string CameraSerialNumber { get; internal set; }
        public string CameraFirmware { get; internal set; }
        public bool Passes { get; internal set; }
        public DateTime TestTimestamp { get; internal set; }

        internal override void PopulateFrom(IDictionary<string, string> fields)
        {
            base.PopulateFrom(fields);
            // Passes is true only for "True" in any letter case; any other value means false.
            Passes = fields.Get("/INSP_PASS").EqualsIgnoreCase("True");
        }

        /// <summary>
        /// Reads only the direct children of /PassFail_Result/Measurement_Info. Unknown element
        /// names are ignored, and a missing element leaves all fields as they were. XDocument.Parse
        /// throws on malformed XML.
        /// </summary>
        internal void PopulateFromXml(string inspectionXml)
        {
            if (String.IsNullOrWhiteSpace(inspectionXml))
                return;

            var doc = XDocument.Parse(inspectionXml);
            var root = doc.XPathSelectElement("/PassFail_Result/Measurement_Info");

            if (root != null)
            {
                foreach (var elem in root.Elements())
                {
                    switch (elem.Name.LocalName)
                    {
                        case "Camera_Type":
                            CameraType = elem.Value;
                            break;

                        case "Camera_SerialNumber":
                            CameraSerialNumber = elem.Value;
                            break;

                        case "Camera_Firmware":
                            CameraFirmware = elem.Value;
                            break;

                        case "Test_Date_S":
                            TestTimestamp = MiscUtils.TryParseDateTime(elem.Value);
                            break;
                    }
                }
            }
        }

        public MScopeTestedImageInfo()
            : base()
        {
            // Nothing to do here.
        }
    }
}
