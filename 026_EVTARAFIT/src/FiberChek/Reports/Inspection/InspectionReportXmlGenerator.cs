/*
 * Builds the XML document behind an inspection report: a root InspectionReport element holding
 * stored JSON data, the shared header fields and the inspection details. GenerateXml writes into a
 * MemoryStream and calls the header writer, then WriteInspectionInfo. That method emits focus
 * info, image sizes, fiber ID and type, overall and per-zone pass/fail through WriteZones and
 * WriteAnalysisDetails, images and serialized result data through WriteBase64Images, and
 * power-meter readings through WriteOPMReadings. Per-zone failure texts collect in one
 * StringBuilder that is written once as AnalysisDetails after the Zones element. For PDF output
 * the result object is briefly stripped of its images to serialize it, then restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reporting;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.USBPowerMeter;
using System.Text;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Microscopes;
using System.Threading;
using Newtonsoft.Json;
using InspectionReportFormat = EVTARA.FIT.FiberChek.ReportFormat;

namespace EVTARA.FIT.FiberChek.Reports.Inspection
{
    /// <summary>
    /// Extends ReportXmlGenerator, overriding its header writer to add joined comments and
    /// tray-slot data for inspection results.
    /// </summary>
    public class InspectionReportXmlGenerator : ReportXmlGenerator
    {
        #region Members and Constants
        /// <summary>
        /// in Java and .NET microns encoding is Cp1252, but in SSRS it's by default unicode what produces strange micron sign. 
        /// Setting of Core->Globalization.Cultures->Encoding doesn't work with SSRS and doesn't make sense with Java
        /// </summary>
        public const string UNICODE_MICRON = "\u00B5m";
        /// <summary>
        /// Replacement texts written in place of the Unicode micron units inside the analysis
        /// details; the squared form also turns the superscript two into an entity.
        /// </summary>
        public const string HTML_MICRON = "&#181;" + "m";
        public const string UNICODE_MICRON2 = "\u00B5m\u00B2";
        public const string HTML_MICRON2 = "&#181;" + "m&#178;";
        #endregion

        /// <summary>
        /// Generates XML containing information for a report.
        /// </summary>
        /// <param name="info">Database record for a PDF report.</param>
        /// <returns>Constructed XML (represented as byte array encoded in UTF-8).</returns>
        public System.IO.MemoryStream GenerateXml(IInspectionReportInfo info)
        {
            // The stream is returned without rewinding, so its position is left at the end of the
            // written XML.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // UTF8Encoding(false) writes no byte order mark at the start of the stream.
            XmlTextWriter xmlWriter = new XmlTextWriter(ms, new UTF8Encoding(false));

            xmlWriter.WriteStartElement("InspectionReport");

            String JSONData = info.JSONData;

            // A JSONData entry stored on the result takes precedence over the report info's own
            // JSONData.
            if (info.Result.AuxInfoPersistent.HasProperty("JSONData"))
            {
                JSONData = info.Result.AuxInfoPersistent.GetString("JSONData");
            }

            xmlWriter.WriteElementString("JSONData", JSONData);

            // Header fields come before inspection fields inside the root element.
            WriteHeaderInfo(xmlWriter, info);
            WriteInspectionInfo(xmlWriter, info);

            xmlWriter.WriteEndElement();

            // Flushing the writer pushes its buffered output into the stream before it is
            // returned.
            xmlWriter.Flush();
            ms.Flush();

            return ms;
        }

        protected override void WriteHeaderInfo(XmlTextWriter xmlWriter, IReportInfo info)
        {
            List<string> comments = new List<string>();
            // Job comments come first and result comments second; null or whitespace-only entries
            // are skipped.
            if (!MiscUtils.IsNullOrWhiteSpace(info.UserInfo.JobComments)) comments.Add(info.UserInfo.JobComments);
            if (!MiscUtils.IsNullOrWhiteSpace(info.Cast<IInspectionReportInfo>().Result.Comments)) comments.Add(info.Cast<IInspectionReportInfo>().Result.Comments);
            // For example, job comment "A" and result comment "B" give "A<br/>B"; a single comment
            // is used alone, and none gives an empty string. The value is assigned before the base
            // call runs.
            ReportComments = String.Join("<br/>", comments);

            base.WriteHeaderInfo(xmlWriter, info);

            // TraySlot is only emitted for the ATT edition. The UserInfo field wins when it is
            // non-empty; otherwise a TraySlot value stored on the result is used, and if neither
            // exists no element is written.
            if (info.IsATTEdition)
            {
                if (info.UserInfo is UserInfo && !String.IsNullOrEmpty(((UserInfo)info.UserInfo).TraySlotField.Value))
                {
                    xmlWriter.WriteElementString("TraySlot", ((UserInfo)info.UserInfo).TraySlotField.Value);

                }
                else if (info.Cast<IInspectionReportInfo>().Result.AuxInfoPersistent.HasProperty("TraySlot"))
                {
                    xmlWriter.WriteElementString("TraySlot", info.Cast<IInspectionReportInfo>().Result.AuxInfoPersistent.GetString("TraySlot"));
                }
            }
        }

        private void WriteInspectionInfo(XmlTextWriter xmlWriter, IInspectionReportInfo info)
        {
            // The focus elements come from the low-mag image metadata and are only written when
            // a low-mag image exists.
            if (info.Result.LowMagResult != null && info.Result.LowMagResult.Image != null)
            {
                // The focus region is written as its integer enum value.
                xmlWriter.WriteElementString("FocusRegion", ((int)info.Result.LowMagResult.Image.Metadata.FocusRegion).ToString());
                // FocusQuality is scaled to a percentage and rounded half away from zero, e.g.
                // 0.875 becomes 87.5 and then 88.
                xmlWriter.WriteElementString("FocusValue", Math.Round(info.Result.LowMagResult.Image.Metadata.FocusQuality * 100.0, MidpointRounding.AwayFromZero).ToString());
                xmlWriter.WriteElementString("FocusBarColor", GetFocusBarColorBase64(info.Result.LowMagResult.Image.Metadata.FocusRegion));
            }
            // The bar background is written whether or not a low-mag image exists.
            xmlWriter.WriteElementString("FocusBarBackground", "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY3j27BlWfO/ePUx87x4AAd0fyejUhQkAAAAASUVORK5CYII=");

            bool hasLowMag = info.Result.LowMagResult != null && info.Result.LowMagResult.Image != null;
            // Presence flags are written as "1" or "0".
            xmlWriter.WriteElementString("HasLowMagImage", hasLowMag ? "1" : "0");
            bool hasHighMag = info.Result.HighMagResult != null && info.Result.HighMagResult.Image != null;
            xmlWriter.WriteElementString("HasHighMagImage", hasHighMag ? "1" : "0");

            // An image exactly 480 wide by 640 high counts as rotated. The low-mag image decides
            // when present, otherwise the high-mag one, and both size blocks then use that same
            // answer.
            bool isRotated = false;
            if (hasLowMag)
            {
                isRotated = info.Result.LowMagResult.Image.Width == 480 && info.Result.LowMagResult.Image.Height == 640;
            }
            else if (hasHighMag)
            {
                isRotated = info.Result.HighMagResult.Image.Width == 480 && info.Result.HighMagResult.Image.Height == 640;
            }

            if (hasLowMag)
            {
                // Display size is a fixed 320x240, swapped to 240x320 when rotated; e.g. a 640x480
                // image is not rotated and gets 320x240.
                int width = isRotated ? 240 : 320;
                int height = isRotated ? 320 : 240;

                xmlWriter.WriteElementString("LowMagImgWidth", width.ToInvariantString());
                xmlWriter.WriteElementString("LowMagImgHeight", height.ToInvariantString());
            }

            if (hasHighMag)
            {
                int width = isRotated ? 240 : 320;
                int height = isRotated ? 320 : 240;

                xmlWriter.WriteElementString("HighMagImgWidth", width.ToInvariantString());
                xmlWriter.WriteElementString("HighMagImgHeight", height.ToInvariantString());
            }

            string fiberSeparator = "";
            // A non-empty fiber name is used both as FiberId and as the header text.
            if (info.Result.FiberName != null && info.Result.FiberName.Length > 0)
            {
                xmlWriter.WriteElementString("FiberId", info.Result.FiberName);
                xmlWriter.WriteElementString("ShowFiberHeader", info.Result.FiberName);
            }
            else {
                if (!MiscUtils.IsNullOrEmpty(info.Result.FiberName) && info.UserInfo is UserInfo)
                {
                    fiberSeparator = ((UserInfo)info.UserInfo).FieldSeparatorField.Value + info.Result.FiberName;
                }
                // Without a fiber name, FiberId falls back to the user info's fiber ID, and the
                // header uses FiberIDNameField when the user info is a UserInfo.
                xmlWriter.WriteElementString("FiberId", info.UserInfo.FiberID.ToString() + fiberSeparator);

                if (info.UserInfo is UserInfo)
                {
                    xmlWriter.WriteElementString("ShowFiberHeader", ((UserInfo)info.UserInfo).FiberIDNameField.Value);
                }
            }

            // The profile is taken from the low-mag result when it exists, otherwise from the
            // high-mag result.
            InspectionProfile profile = null;
            if (info.Result.LowMagResult != null)
            {
                profile = info.Result.LowMagResult.Profile;
            }
            else if (info.Result.HighMagResult != null)
            {
                profile = info.Result.HighMagResult.Profile;
            }

            xmlWriter.WriteElementString("FiberType", FiberTypeUtils.GetName(profile.FiberType));

            EvaluationResult evalResult = ReportUtils.GetEvaluationResult(info.Result);
            StringBuilder analysisDetails = new StringBuilder();
            // All pass/fail, profile, optical-setting and zone output depends on an evaluation
            // result; without one these elements are omitted.
            if (evalResult != null)
            {

                // The large overall indicator uses green for pass, while zone and reading colors
                // use blue for pass; red marks failure in all of them.
                xmlWriter.WriteElementString("LargePassFailColor", evalResult.PassesAll ? "#33A544" : "#FF0000");
                xmlWriter.WriteElementString("PassFail", evalResult.PassesAll ? "PASS".Localize() : "FAIL".Localize());
                // Result is the lowercase boolean text, "true" or "false".
                xmlWriter.WriteElementString("Result", evalResult.PassesAll.ToString().ToLower());
                xmlWriter.WriteElementString("ProfileName", profile.Name);
                String calibrationName = info.CalibrationName;
                // A non-blank OpticalSetting stored on the result replaces the calibration name
                // after surrounding spaces, double quotes and single quotes are trimmed, e.g. 'X1'
                // becomes X1.
                if (info.Result.AuxInfoPersistent.HasProperty("OpticalSetting"))
                {
                    string optSetting = info.Result.AuxInfoPersistent.GetString("OpticalSetting");
                    if (!string.IsNullOrWhiteSpace(optSetting))
                    {
                        calibrationName = optSetting.Trim(new char[] { ' ', '"', '\'' });
                    }
                }
                // The title defaults to the localized text unless the report info supplies its own
                // calibration label; a colon is appended either way.
                string trimmedLabel = "Report/OpticalSettingTitle".Localize();
                if (!string.IsNullOrEmpty(info.CalibrationLabel))
                {
                    trimmedLabel = info.CalibrationLabel;
                }
                xmlWriter.WriteElementString("OpticalSettingTitle", trimmedLabel + ":");
                xmlWriter.WriteElementString("OpticalSetting", calibrationName);
                xmlWriter.WriteElementString("PageNumber", "1");

                bool isAdvancedProfile = ReportUtils.IsProfileAdvanced(profile);
                // Written as "TRUE" or "FALSE"; the same flag is repeated inside each Zone
                // element.
                xmlWriter.WriteElementString("IsAdvancedProfile", isAdvancedProfile.ToString().ToUpper());

                analysisDetails = new StringBuilder();
                // WriteZones fills analysisDetails while it writes the zones, so AnalysisDetails
                // can only be written after it returns.
                WriteZones(info.Result, profile, xmlWriter, evalResult, isAdvancedProfile, analysisDetails);

                xmlWriter.WriteElementString("AnalysisDetails", analysisDetails.ToString());
            }

            // Images are written whether or not an evaluation result exists.
            WriteBase64Images(xmlWriter, info);
            // With no linked power-meter readings the OPM table is marked hidden instead; the PON
            // table is marked hidden in every case.
            if (info.Result.LinkedOPMReadings.Count > 0)
            {
                WriteOPMReadings(xmlWriter, info.Result);
            }
            else
            {
                xmlWriter.WriteElementString("HideOPMTable", HIDE_ELEMENT);
            }
            xmlWriter.WriteElementString("HidePONTable", HIDE_ELEMENT);
        }

        protected void WriteZones(CombinedInspectionResult result, InspectionProfile inspectionProfile, XmlTextWriter xmlWriter, EvaluationResult evalResult, bool isAdvancedProfile, StringBuilder analysisDetails)
        {
            // Zone i of the evaluation result is paired with zone i of the profile criteria, so
            // both lists need at least NumberOfZones entries.
            xmlWriter.WriteStartElement("Zones");
            {
                for (int i = 0; i < inspectionProfile.Criteria.NumberOfZones; i++)
                {
                    xmlWriter.WriteStartElement("Zone");
                    {
                        ZoneEvaluationResult zoneResult = evalResult.Zones[i];
                        InspectionZone zoneInfo = inspectionProfile.Criteria.Zones[i];

                        xmlWriter.WriteElementString("ZoneName", zoneResult.Name);

                        xmlWriter.WriteElementString("ZoneInner", zoneInfo.InnerDiameter.ToString());
                        xmlWriter.WriteElementString("ZoneOuter", zoneInfo.OuterDiameter.ToString());

                        xmlWriter.WriteElementString("DefectsPassFailColor", zoneResult.PassesDefects ? "#0000FF" : "#FF0000");
                        xmlWriter.WriteElementString("DefectsResult", zoneResult.PassesDefects ? "PASS".Localize() : "FAIL".Localize());

                        // Contamination and pit/chip results are written only for advanced
                        // profiles; defects and scratches are written for every zone.
                        if (isAdvancedProfile)
                        {
                            xmlWriter.WriteElementString("ContaminationPassFailColor", zoneResult.PassesDirt ? "#0000FF" : "#FF0000");
                            xmlWriter.WriteElementString("ContaminationResult", zoneResult.PassesDirt ? "PASS".Localize() : "FAIL".Localize());
                            xmlWriter.WriteElementString("PitChipPassFailColor", zoneResult.PassesChips ? "#0000FF" : "#FF0000");
                            xmlWriter.WriteElementString("PitChipResult", zoneResult.PassesChips ? "PASS".Localize() : "FAIL".Localize());
                        }
                        xmlWriter.WriteElementString("IsAdvancedProfile", isAdvancedProfile.ToString().ToUpper());

                        xmlWriter.WriteElementString("ScratchPassFailColor", zoneResult.PassesScratches ? "#0000FF" : "#FF0000");
                        xmlWriter.WriteElementString("ScratchResult", zoneResult.PassesScratches ? "PASS".Localize() : "FAIL".Localize());

                        // Each zone's failure text is appended to the shared builder in zone
                        // order.
                        WriteAnalysisDetails(result, inspectionProfile, analysisDetails, isAdvancedProfile, zoneResult, zoneInfo);

                    }
                    xmlWriter.WriteEndElement();
                }

                // Core saturation and epoxy ring gap failures are appended once, after all zone
                // texts. The saturation text ends with a line break, the epoxy text only with a
                // period.
                string saturationFailure = FailureTextProvider.GetCoreSaturationFailure(result.CombinedEvaluation, inspectionProfile.Criteria);
                if (saturationFailure.Length > 0)
                {
                    analysisDetails.Append(saturationFailure + @".<br/>");
                }

                string epoxyFailure = FailureTextProvider.GetEpoxyRingGapFailure(result.CombinedEvaluation, inspectionProfile.Criteria);
                if (epoxyFailure.Length > 0)
                {
                    analysisDetails.Append(epoxyFailure + ".");
                }
            }
            xmlWriter.WriteEndElement();
        }

        private void WriteAnalysisDetails(CombinedInspectionResult result, InspectionProfile inspectionProfile, StringBuilder analysisDetails, bool isAdvancedProfile, ZoneEvaluationResult zoneResult, InspectionZone zoneInfo)
        {
            StringBuilder zoneDetails = new StringBuilder();
            // The zone name prefix is only added when the zone fails some check; e.g. a failing
            // zone "A" starts as "A: ".
            if (!zoneResult.PassesAll)
            {
                zoneDetails.AppendFormat("{0}: ", zoneInfo.Name);
            }

            if (!zoneResult.PassesDefects)
            {
                // Zone minimums are corrected before failure texts are built from the zone; the
                // same call also comes before the scratch text.
                zoneInfo.CorrectMinimums();
                IList<string> defects = FailureTextProvider.GetDefects(zoneInfo, zoneResult);
                // A bold, uppercase category tag is added only when the category has at least one
                // entry, and each entry is followed by ", ".
                if (defects.Count > 0)
                {
                    zoneDetails.AppendFormat("<strong>[{0}]</strong> ", "Report/Defects".Localize().ToUpper());
                }
                foreach (var defect in defects)
                {
                    zoneDetails.Append(defect);
                    zoneDetails.Append(@", ");
                }

                // Pit/chip and contamination text is gathered only for advanced profiles, and only
                // inside the defects-failed branch.
                if (isAdvancedProfile)
                {
                    IList<string> pitsAndChips = FailureTextProvider.GetPitsAndChips(zoneInfo, zoneResult);
                    if (pitsAndChips.Count > 0)
                    {
                        zoneDetails.AppendFormat("<strong>[{0}]</strong> ", "Report/Pit/Chips".Localize().ToUpper());
                    }
                    foreach (var pitOrChip in pitsAndChips)
                    {
                        zoneDetails.Append(pitOrChip);
                        zoneDetails.Append(@", ");
                    }

                    IList<string> dirts = FailureTextProvider.GetContamination(zoneInfo, zoneResult);
                    if (dirts.Count > 0)
                    {
                        zoneDetails.AppendFormat("<strong>[{0}]</strong> ", "Report/Contamination".Localize().ToUpper());
                    }
                    foreach (var dirt in dirts)
                    {
                        zoneDetails.Append(dirt);
                        zoneDetails.Append(@", ");
                    }
                }

            }

            if (!zoneResult.PassesScratches)
            {
                zoneInfo.CorrectMinimums();
                IList<string> scratches = FailureTextProvider.GetScratches(zoneInfo, zoneResult);
                if (scratches.Count > 0)
                {
                    zoneDetails.AppendFormat("<strong>[{0}]</strong> ", "Report/Scratches".Localize().ToUpper());
                }
                foreach (var scratch in scratches)
                {
                    zoneDetails.Append(scratch);
                    zoneDetails.Append(@", ");
                }
            }

            // Text is kept only when it is longer than the "Name: " prefix. Trace: zone A fails
            // scratches with one text s1, building "A: <strong>[tag]</strong> s1, "; the trailing
            // ", " is cut and ".<br/>" appended.
            if (zoneDetails.ToString().Length > string.Format("{0}: ", zoneInfo.Name).Length)
            {
                if (zoneDetails.ToString().EndsWith(@", "))
                    zoneDetails.Length -= 2;
                if (zoneDetails.Length > 0)
                {
                    zoneDetails.Append(@".<br/>");
                }
                analysisDetails.Append(zoneDetails.ToString());
                // The squared unit must be replaced first. The plain micron text is a prefix of
                // it, so replacing the plain form first would leave the superscript two behind and
                // the squared pattern would no longer match. Both replacements run over the whole
                // accumulated text on each call.
                analysisDetails.Replace(UNICODE_MICRON2, HTML_MICRON2);
                analysisDetails.Replace(UNICODE_MICRON, HTML_MICRON);
            }
        }

        private void WriteBase64Images(XmlTextWriter xmlWriter, IInspectionReportInfo info)
        {
            CombinedInspectionResult result = info.Result;

            //serialize the fc2 file first which will generate the serialized images
            string fc2XML = result.SerializeAsFC2XML(info.UserInfo, info.FCProAppVersion.ToString());

            //if this is the pdf and serialization is still generating the image overlay we need to wait for it to finish
            bool success = true;
            // When the result carries a wait handle, this waits up to 10000 ms (10 s) for it. A
            // timeout sets success to false, which makes the overlay images below be rebuilt
            // instead of taken from stored data.
            if (result.AuxInfo.HasProperty("SerializeImagesWaitHandle"))
            {
                success = ((EventWaitHandle)result.AuxInfo.Get("SerializeImagesWaitHandle")).WaitOne(10000);               
            }
            
            if (result.LowMagResult != null)
            {
                // The raw image is written for PDF output or for the BT edition.
                if (info.Format == InspectionReportFormat.PDF || info.IsBTEdition)
                {
                    xmlWriter.WriteElementString("LowMagImageBase64", ReportUtils.GetBitmapBase64(result.LowMagResult.Image.Image));
                }

                // A stored overlay image is used once and then removed from the result. Otherwise
                // the flattened image is built at half size, e.g. 640x480 gives 320x240.
                if (result.AuxInfoPersistent.HasProperty("LowMagImageWithOverlayBase64") & success == true)
                {
                    xmlWriter.WriteElementString("LowMagImageWithOverlayBase64", result.AuxInfoPersistent.GetString("LowMagImageWithOverlayBase64"));
                    result.AuxInfoPersistent.Remove("LowMagImageWithOverlayBase64");
                }
                else
                {
                    xmlWriter.WriteElementString("LowMagImageWithOverlayBase64", ReportUtils.GetFlattenedImageBase64(result.LowMagResult.Image, result.LowMagResult.Image.Width / 2, result.LowMagResult.Image.Height / 2));
                }

                if (info.Format == InspectionReportFormat.PDF)
                {
                    xmlWriter.WriteElementString("LowMagOverlayBase64", ReportUtils.GetOverlayBase64(result.LowMagResult.Image.Overlay));
                }
            }

            if (result.HighMagResult != null)
            {
                if (info.Format == InspectionReportFormat.PDF || info.IsBTEdition)
                {
                    xmlWriter.WriteElementString("HighMagImageBase64", ReportUtils.GetBitmapBase64(result.HighMagResult.Image.Image));
                }

                if (result.AuxInfoPersistent.HasProperty("HighMagImageWithOverlayBase64") & success == true)
                {
                    xmlWriter.WriteElementString("HighMagImageWithOverlayBase64", result.AuxInfoPersistent.GetString("HighMagImageWithOverlayBase64"));
                    result.AuxInfoPersistent.Remove("HighMagImageWithOverlayBase64");

                }
                else
                {
                    xmlWriter.WriteElementString("HighMagImageWithOverlayBase64", ReportUtils.GetFlattenedImageBase64(result.HighMagResult.Image, result.HighMagResult.Image.Width / 2, result.HighMagResult.Image.Height / 2));
                }
                if (info.Format == InspectionReportFormat.PDF)
                {
                    xmlWriter.WriteElementString("HighMagOverlayBase64", ReportUtils.GetOverlayBase64(result.HighMagResult.Image.Overlay));
                }
            }

            if (result.HighMagScratchView != null && info.Format == InspectionReportFormat.PDF)
            {
                xmlWriter.WriteElementString("HighMagScratchBase64", ReportUtils.GetBitmapBase64(result.HighMagScratchView.Image));
            }
            
            if (info.Format == InspectionReportFormat.PDF)
            {
                // The FC2 XML is embedded on a single line, with its double quotes
                // backslash-escaped.
                xmlWriter.WriteElementString("XML_DATA_ISLAND", fc2XML.Replace(Environment.NewLine, string.Empty).Replace("\"", "\\\""));
            }
            
            // For PDF, the image objects are detached from the result, so the serialized result
            // carries their metadata and the user info in AuxInfoPersistent instead of the images.
            if (info.Format == InspectionReportFormat.PDF)
            {
                FCProImage lowMag = null;
                FCProImage highMag = null;
                FCProImage highMagScratch = null;

                if (result.LowMagResult != null)
                {
                    lowMag = result.LowMagResult.Image;
                    result.LowMagResult.Image = null;
                    if (lowMag != null)
                    {
                        result.AuxInfoPersistent.Set("LowMagImage.Metadata", lowMag.Metadata);
                    }
                }

                if (result.HighMagResult != null)
                {
                    highMag = result.HighMagResult.Image;
                    result.HighMagResult.Image = null;
                    if (highMag != null)
                    {
                        result.AuxInfoPersistent.Set("HighMagImage.Metadata", highMag.Metadata);
                    }
                }

                highMagScratch = result.HighMagScratchView;
                result.HighMagScratchView = null;
                if (highMagScratch != null)
                {
                    result.AuxInfoPersistent.Set("HighMagScratchView.Metadata", highMagScratch.Metadata);
                }

                result.AuxInfoPersistent.Set("UserInfo", info.UserInfo);

                // The serialized result bytes are written as one base64 element.
                using (MemoryStream ms = new MemoryStream())
                {
                    CombinedInspectionResult.Serialize(result, ms, true);
                    xmlWriter.WriteElementString("CombinedInspectionResult", ms.StreamToBase64());
                }

                // The detached images are put back after serialization, so the caller's result
                // keeps its images.
                if (result.LowMagResult != null)
                    result.LowMagResult.Image = lowMag;
                if (result.HighMagResult != null)
                    result.HighMagResult.Image = highMag;
                result.HighMagScratchView = highMagScratch;
            }
        }

        private void WriteOPMReadings(XmlTextWriter xmlWriter, CombinedInspectionResult result)
        {
            xmlWriter.WriteStartElement("PowerReadings");
            {
                bool pass = true;
                bool hasReadings = false;

                if (result.LinkedOPMReadings.Count > 0)
                {
                    foreach (OPMRecord record in result.LinkedOPMReadings)
                    {
                        // Null records are skipped and produce no PowerReading element.
                        if (record != null)
                        {
                            xmlWriter.WriteStartElement("PowerReading");
                            {
                                xmlWriter.WriteElementString("Units", record.Units);
                                // Reference shows three decimals only in reference mode and "--"
                                // otherwise; the level always has three decimals and the limit
                                // two.
                                xmlWriter.WriteElementString("Reference", record.IsRefMode ? record.Reference.ToString("F3") : "--");
                                xmlWriter.WriteElementString("Level", record.Reading.ToString("F3"));
                                xmlWriter.WriteElementString("Wave", record.Wavelength.ToString());
                                xmlWriter.WriteElementString("Freq", ReportUtils.FormatFrequency(record.Frequency));

                                // Limit, color and result are written only for records that carry
                                // a pass value, and any failing record turns the overall result to
                                // FAIL.
                                if (record.Pass.HasValue)
                                {
                                    xmlWriter.WriteElementString("Limit", record.Limit.ToString("F2"));
                                    xmlWriter.WriteElementString("PassFailColor", record.Pass.Value ? "#0000FF" : "#FF0000");
                                    xmlWriter.WriteElementString("Result", record.Pass.Value ? "PASS".Localize() : "FAIL".Localize());
                                    if (!record.Pass.Value)
                                    {
                                        pass = false;
                                    }
                                    hasReadings = true;
                                }
                                xmlWriter.WriteElementString("Notes", record.Notes);
                            }
                            xmlWriter.WriteEndElement();
                        }
                    }
                }

                // The overall Result follows the readings and is written only when at least one
                // record had a pass value.
                if (hasReadings)
                {
                    xmlWriter.WriteElementString("Result", pass ? "PASS".Localize() : "FAIL".Localize());
                }
            }
            xmlWriter.WriteEndElement();
        }
        
        private static string GetFocusBarColorBase64(FocusRegion region)
        {
            // Returns a fixed base64 string for each of the red, yellow and green regions, and a
            // fourth for any other value.
            switch (region)
            {
            case FocusRegion.RED:
                return "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY/gxcSJW/NlAFRMbqAIAKbwUTQt+HmAAAAAASUVORK5CYII=";
                
            case FocusRegion.YELLOW:
                return "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAYAAACji9dXAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsIAAA7CARUoSoAAAAAbSURBVBhXY/j/fsJ/JgYgwEYw/H+kikuWgQEAHs4Gl/qjrDIAAAAASUVORK5CYII=";
                
            case FocusRegion.GREEN:
                return "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY5jwdgJWbHVfFxPf1wUAF0QT85j9k+EAAAAASUVORK5CYII=";

            default:
                return "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY5g4/wlWbOB1EBN7HQQAFG4T2ysqMKUAAAAASUVORK5CYII=";
            }
        }
    }
}
