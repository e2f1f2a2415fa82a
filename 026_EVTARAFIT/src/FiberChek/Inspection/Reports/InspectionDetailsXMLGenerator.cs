/*
 * Builds a compact XML source for one inspection's detail view. It writes a localized font name
 * and labels, then, when an evaluation result is available, the advanced-profile flag, the zone
 * elements and the accumulated analysis text. The profile comes from the low-magnification result
 * first, otherwise from the high-magnification one.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.USBPowerMeter;

using System.Drawing;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    class InspectionDetailsXMLGenerator : BaseXMLGenerator
    {
        public InspectionDetailsXMLGenerator(IUserInfo userInfo, ReportFormat format) : base(userInfo, format)
        { }

        public override Stream CreateXMLReportSource(CombinedInspectionResult result, String reportName,
                                                     bool saveSupportFiles, String reportFolder)
        {
            MemoryStream retVal = new MemoryStream();
             
            // Get profile from high or low mag
            InspectionProfile profile = null;
            if (result.LowMagResult != null)
            {
                profile = result.LowMagResult.Profile;
            }
            else if (result.HighMagResult != null)
            {
                profile = result.HighMagResult.Profile;
            }
            // At least one of the low- or high-magnification results must be present; otherwise
            // profile is null and this line throws.
            String profileName = (String) profile.Name;

            // UTF8Encoding(false) writes no byte-order mark, and no XML declaration is written, so
            // the stream starts directly with the root element.
            XmlTextWriter writer = new XmlTextWriter(retVal, new UTF8Encoding(false));

            writer.WriteStartElement("InspectionReport");
            writer.WriteElementString("Font", GetLocalizedFont());
            GenerateLocalizedLabels(writer);
            var evaluationResult = GetEvaluationResult(result);
            if (evaluationResult != null)
            {
                bool isAdvancedProfile = IsProfileAdvanced(profile);
                // Written upper-case, as "TRUE" or "FALSE".
                writer.WriteElementString("IsAdvancedProfile", isAdvancedProfile.ToString().ToUpper());

                StringBuilder analysisDetails = new StringBuilder();
                // GenerateZones writes zone elements to the writer and appends text to
                // analysisDetails, which is written as one element after it returns.
                GenerateZones(result, profile, writer, evaluationResult, isAdvancedProfile, analysisDetails);
                writer.WriteElementString("AnalysisDetails", analysisDetails.ToString());
            }
            writer.WriteEndElement();//</InspectionReport>
            writer.Flush();
            retVal.Flush();
            // The stream position is left at its end, so readers must seek back first.
            return retVal;
        }
        
    }
}
