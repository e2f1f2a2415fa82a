/*
 * Builds the XML data source for a single-fiber inspection report from a CombinedInspectionResult,
 * as UTF-8 without a byte-order mark in a memory stream. CreateXMLReportSource writes one
 * InspectionReport root with optional JSON data, the font, localized labels, header and profile
 * criteria from the base class, and format-dependent hide flags. It then adds image display sizes,
 * the pass/fail verdict and zone details, then images and power readings. BuildBase64Images embeds
 * the images as base64. For PDF it also detaches the images from the result to serialize the
 * result without pixel data, then puts them back, and it can write the FC2 XML and PNG files to
 * disk. The stream is returned positioned at its end, so a reader must seek to the start first, as
 * XSLTReportGenerator does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Evaluation;
using System.Threading;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    internal class SingleFiberXMLGenerator : BaseXMLGenerator
    {
        /// <summary>
        /// When non-empty, replaces the localized optical-setting title in the report.
        /// </summary>
        public string OpticalSettingLabel { get; set; }
        /// <summary>
        /// Fallback optical-setting name, used unless the result carries a non-blank
        /// "OpticalSetting" property.
        /// </summary>
        public string OpticalSettingName { get; set; }
        public SingleFiberXMLGenerator(Database.IUserInfo userInfo, ReportFormat format)
            : base(userInfo, format)
        {
        }

        public string FCProAppVersion { get; set; }

        /// <summary>
        /// At least one of LowMagResult or HighMagResult must be non-null: the profile is taken
        /// from low mag first, else high mag, and profile.Name is read unconditionally, so with
        /// both null a NullReferenceException is thrown.
        /// </summary>
        public override Stream CreateXMLReportSource(CombinedInspectionResult result, string reportName, bool saveSupportFiles, string reportPath)
        {
            MemoryStream ms = new MemoryStream();
            var temp = string.Empty;

            InspectionProfile profile = null;
            if (result.LowMagResult != null)
                profile = result.LowMagResult.Profile;
            else if (result.HighMagResult != null)
                profile = result.HighMagResult.Profile;

            temp = profile.Name;

            // The writer is only flushed at the end, never closed, so the memory stream stays open
            // for the caller to read.
            XmlTextWriter writer = new XmlTextWriter(ms, new UTF8Encoding(false));

            writer.WriteStartElement("InspectionReport");

            // Save the JSON data
            if (result.AuxInfoPersistent.HasProperty("JSONData"))
                writer.WriteElementString("JSONData", result.AuxInfoPersistent.GetString("JSONData"));
            // save the font
            writer.WriteElementString("Font", GetLocalizedFont());

            // Save the localized type names and messages
            GenerateLocalizedLabels(writer);
            GenerateHeaderInformation(result, profile, writer, reportName, true);         
            GenerateProfileCriteria(profile, writer);
            // The value is the base class's HIDE_ELEMENT marker for PDF and an empty string for
            // every other format.
            writer.WriteElementString("HideForPDF", (Format == ReportFormat.PDF) ? HIDE_ELEMENT : string.Empty);
            // For PDF, the heading is a standard length, not filling the full page, since most templates will fill the rest of the page,
            // but for HTML and XML, it will fill the available width
            writer.WriteElementString("HideHeading", (Format == ReportFormat.PDF) ? HIDE_ELEMENT : string.Empty);

            // An image counts only if both the result and its Image are present; the flags are
            // written as "1" or "0".
            bool hasLowMag = ((result.LowMagResult != null) && (result.LowMagResult.Image != null));
            writer.WriteElementString("HasLowMagImage", (hasLowMag) ? "1" : "0");
            bool hasHighMag = ((result.HighMagResult != null) && (result.HighMagResult.Image != null));
            writer.WriteElementString("HasHighMagImage", (hasHighMag) ? "1" : "0");

            // Portrait is detected only from an exact 480x640 image, checked on the low-mag image
            // when there is one, otherwise on the high-mag image; any other size, such as 640x480,
            // counts as landscape.
            bool isPortraitMode = false;

            if (hasLowMag)
            {
                isPortraitMode = (result.LowMagResult.Image.Width == 480 && result.LowMagResult.Image.Height == 640);
            }
            else if (hasHighMag)
            {
                isPortraitMode = (result.HighMagResult.Image.Width == 480 && result.HighMagResult.Image.Height == 640);
            }

            // Both images get the same orientation, taken from the image checked above: portrait
            // gives 240x320 and landscape 320x240, so a high-mag image is sized by the low-mag
            // image's orientation when both exist.
            if (hasLowMag)
            {
                int width = (isPortraitMode) ? 240 : 320;
                int height = (isPortraitMode) ? 320 : 240;
                writer.WriteElementString("LowMagImgWidth", width.ToInvariantString());
                writer.WriteElementString("LowMagImgHeight", height.ToInvariantString());
            }
            if (hasHighMag)
            {
                int width = (isPortraitMode) ? 240 : 320;
                int height = (isPortraitMode) ? 320 : 240;
                writer.WriteElementString("HighMagImgWidth", width.ToInvariantString());
                writer.WriteElementString("HighMagImgHeight", height.ToInvariantString());
            }

           
            // When no evaluation result is found, the whole verdict, optical setting and zone
            // block is skipped and only images and power readings follow.
            var evalResult = GetEvaluationResult(result);

            StringBuilder powerMetersUsed = new StringBuilder();

            if (evalResult != null)
            {
                writer.WriteElementString("LargePassFailColor", (evalResult.PassesAll) ? "#33A544" : "#FF0000");
                writer.WriteElementString("PassFail", (evalResult.PassesAll) ? "PASS".Localize() : "FAIL".Localize());
                // bool.ToString gives "True" or "False", so this writes "true" or "false";
                // IsAdvancedProfile below uses upper case instead.
                writer.WriteElementString("Result", evalResult.PassesAll.ToString().ToLower());
                writer.WriteElementString("ProfileName", profile.Name);

                // Precedence: a non-blank "OpticalSetting" property on the result beats this
                // property; Trim strips only the ends, so "\"lambda=850\" " becomes lambda=850
                // while inner quotes stay.
                string opticalSettingName = OpticalSettingName;
                if (result.AuxInfoPersistent.HasProperty("OpticalSetting"))
                {
                    var tempOpticalSetting = result.AuxInfoPersistent.GetString("OpticalSetting");

                    //JIRA FLXQE-40743
                    //C47 firmware passes "setting={lambda=850,core=50um}", and the report still incorrectly show it as "setting={lambda=850,core=50um}".
                    //So trim leading and trailing spaces, '"' and '\'' characters.
                    if (!string.IsNullOrWhiteSpace(tempOpticalSetting))
                        opticalSettingName = tempOpticalSetting.Trim(new[] { ' ', '\"', '\'' });
                }

                // A non-empty OpticalSettingLabel overrides the localized default title.
                string opticalSettingLocalizedLabel = "Report/OpticalSettingTitle".Localize();
                if (!string.IsNullOrEmpty(this.OpticalSettingLabel))
                {
                    opticalSettingLocalizedLabel = this.OpticalSettingLabel;
                }

                // The colon is always appended here, so a custom label should not end with one.
                writer.WriteElementString("OpticalSettingTitle", opticalSettingLocalizedLabel + ":");
                writer.WriteElementString("OpticalSetting", opticalSettingName);
                // The single-fiber report is written as one page, so the page number is fixed.
                writer.WriteElementString("PageNumber", "1");

                var isAdvancedProfile = IsProfileAdvanced(profile);
                writer.WriteElementString("IsAdvancedProfile", isAdvancedProfile.ToString().ToUpper());
                // GenerateZones appends its text to this builder, which is written as a single
                // AnalysisDetails element afterwards.
                var analysisDetails = new StringBuilder();

                GenerateZones(result, profile, writer, evalResult, isAdvancedProfile, analysisDetails);

                writer.WriteElementString("AnalysisDetails", analysisDetails.ToString());
            }
            
            // The report name without extension becomes the base name for any support files, e.g.
            // "fiber1.pdf" gives "fiber1.xml" and "fiber1[lowmag].png".
            BuildBase64Images(result, writer, saveSupportFiles, reportPath, Path.GetFileNameWithoutExtension(reportName));
            
            // LinkedOPMReadings must not be null; an empty list hides the OPM table instead of
            // writing readings.
            if (result.LinkedOPMReadings.Count > 0)
                GeneratePowerReadings(result, writer);
            else
                writer.WriteElementString("HideOPMTable", HIDE_ELEMENT);

            // The PON table is hidden in every single-fiber report.
            writer.WriteElementString("HidePONTable", HIDE_ELEMENT);

            writer.WriteEndElement();

            writer.Flush();
            ms.Flush();
            return ms;
        }

        /// <summary>
        /// Writes image and serialized-result elements into the open report writer and, when asked,
        /// saves the FC2 XML and PNG images under reportFolder.
        /// </summary>
        private void BuildBase64Images(CombinedInspectionResult result, XmlTextWriter xmlWriter, bool saveSupportFiles, string reportFolder, string reportName)
        {
            // The FC2 XML is taken before anything below detaches images or removes overlay
            // properties, so it reflects the full result; it feeds both the XML data island and
            // the .xml support file.
            string xmlString = WriteToXmlString(result);

            bool isResultImageRemapComplete = true;
            if (result.AuxInfo.HasProperty("SerializeImagesWaitHandle"))
            {
                var eventWaitHandle = (System.Threading.EventWaitHandle)result.AuxInfo.Get("SerializeImagesWaitHandle");
                // Note that we're using a hardcoded timeout of 10s here - if the serialization takes longer than that there's probably
                // something wrong anyways, if this timeout is reached the inspection result images are serialized in this thread and
                // may be slow (otherwise they'll just be faster because they're already done/handled in the other thread).
                isResultImageRemapComplete = eventWaitHandle.WaitOne(10000);
            }

            // Low Mag Image (PDF Only)
            if (result.LowMagResult != null)
            {
                // The full-size raw image is embedded only for PDF or in the BT edition.
                if (((Format == ReportFormat.PDF) || (FCProEnvironment.IsBTEdition)) && result.LowMagResult.Image != null)
                {
                    WriteImageToBase64Xml(result.LowMagResult.Image, xmlWriter, "LowMagImageBase64");
                }

                //If the low mag image is remapped, then remapped image will be used for the figure in full size report,
                //so we should not dispose it in appendSubMenu.cs->cmdFIT_BT_TEST_RESULT_FULL_REPORT_Click()
                if (result.AuxInfoPersistent.HasProperty("LowMagImageWithOverlayBase64") && isResultImageRemapComplete)
                {
                    // The precomputed overlay string is used once and then removed, so a later
                    // report from the same result falls back to encoding the image below.
                    xmlWriter.WriteElementString("LowMagImageWithOverlayBase64", result.AuxInfoPersistent.GetString("LowMagImageWithOverlayBase64"));
                    result.AuxInfoPersistent.Remove("LowMagImageWithOverlayBase64");
                }
                else if (result.LowMagResult.Image != null)
                {
                    // Fallback at half size, e.g. a 640x480 image is encoded as 320x240.
                    WriteImageToBase64Xml(result.LowMagResult.Image, result.LowMagResult.Image.Width / 2, result.LowMagResult.Image.Height / 2, xmlWriter, "LowMagImageWithOverlayBase64");
                }
                if (Format == ReportFormat.PDF && result.LowMagResult.Image != null)
                {
                    // The separate overlay layer is only embedded for PDF.
                    WriteOverlayToBase64Xml(result.LowMagResult.Image, xmlWriter, "LowMagOverlayBase64");
                }
            }

            // High Mag Image - 427076 - the report template only has support for 1 high-mag
            if (result.HighMagResult != null)
            {
                // Same rules as for the low-mag image: raw image for PDF or the BT edition, a
                // one-shot precomputed overlay or a half-size fallback, and the overlay layer for
                // PDF only.
                if (((Format == ReportFormat.PDF) || (FCProEnvironment.IsBTEdition)) && result.HighMagResult.Image != null)
                {
                    WriteImageToBase64Xml(result.HighMagResult.Image, xmlWriter, "HighMagImageBase64");
                }

                //If the high mag image is remapped, then remapped image will be used for the figure in full size report,
                //so we should not dispose it in appendSubMenu.cs->cmdFIT_BT_TEST_RESULT_FULL_REPORT_Click()
                if (result.AuxInfoPersistent.HasProperty("HighMagImageWithOverlayBase64") && isResultImageRemapComplete)
                {
                    xmlWriter.WriteElementString("HighMagImageWithOverlayBase64", result.AuxInfoPersistent.GetString("HighMagImageWithOverlayBase64"));
                    result.AuxInfoPersistent.Remove("HighMagImageWithOverlayBase64");
                }
                else if (result.HighMagResult.Image != null)
                {
                    WriteImageToBase64Xml(result.HighMagResult.Image, result.HighMagResult.Image.Width / 2, result.HighMagResult.Image.Height / 2, xmlWriter, "HighMagImageWithOverlayBase64");
                }
                
                if (Format == ReportFormat.PDF && result.HighMagResult.Image != null)
                {
                    WriteOverlayToBase64Xml(result.HighMagResult.Image, xmlWriter, "HighMagOverlayBase64");
                }
            }

            // High Mag Scratch View
            if ((result.HighMagScratchView != null) && (Format == ReportFormat.PDF))
                WriteImageToBase64Xml(result.HighMagScratchView, xmlWriter, "HighMagScratchBase64");

            // 427076 - Store XML Data so it can be exported as FC2
            if (Format == ReportFormat.PDF)
                xmlWriter.WriteElementString("XML_DATA_ISLAND", xmlString.Replace(Environment.NewLine, string.Empty).Replace("\"", "\\\""));

            // [221734]
            if (Format == ReportFormat.PDF)
            {
                // when saving the CombinedInspectionResult, do not include the image data
                FCProImage lowMag = null;
                FCProImage highMag = null;
                FCProImage highMagScratch = null;

                if (result.LowMagResult != null)
                {
                    // Clearing the Image keeps pixel data out of the serialized result; the
                    // metadata is kept in AuxInfoPersistent so it still travels with it.
                    lowMag = result.LowMagResult.Image;
                    result.LowMagResult.Image = null;

                    if (lowMag != null)
                        result.AuxInfoPersistent.Set("LowMagImage.Metadata", lowMag.Metadata);
                }
                if (result.HighMagResult != null)
                {
                    highMag = result.HighMagResult.Image;
                    result.HighMagResult.Image = null;

                    if (highMag != null)
                        result.AuxInfoPersistent.Set("HighMagImage.Metadata", highMag.Metadata);
                }
                // The scratch view is detached whether or not it is null, and is always put back
                // below.
                highMagScratch = result.HighMagScratchView;
                result.HighMagScratchView = null;
                if (highMagScratch != null)
                    result.AuxInfoPersistent.Set("HighMagScratchView.Metadata", highMagScratch.Metadata);

                // UserInfo is stored in the persistent properties so it is serialized with the
                // result; this entry and the metadata entries stay on the result after the method
                // returns.
                result.AuxInfoPersistent.Set("UserInfo", UserInfo);
                using (MemoryStream cirStream = new MemoryStream())
                {
                    // The serialized result is embedded as base64 so the PDF carries a copy of the
                    // inspection without its images.
                    CombinedInspectionResult.Serialize(result, cirStream, true);
                    xmlWriter.WriteElementString("CombinedInspectionResult", cirStream.StreamToBase64());
                }

                // restore the data that was removed
                if (result.LowMagResult != null) result.LowMagResult.Image = lowMag;
                // The images go back only after serialization has finished, so the caller's result
                // keeps its images for the PNG export below and any later use.
                if (result.HighMagResult != null) result.HighMagResult.Image = highMag;
                result.HighMagScratchView = highMagScratch;
            }

            // Save the XML and support files to the file system
            if (saveSupportFiles)
            {
                // [179653]             
                using (StreamWriter writer = File.CreateText(Path.Combine(reportFolder, (reportName + ".xml"))))
                {
                    // File.CreateText overwrites an existing file of the same name.
                    writer.Write(xmlString);
                }

                // Low Mag Image
                CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.LowMag,
                    Path.Combine(reportFolder, (reportName + "[lowmag].png")));

                // High Mag Image
                CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMag,
                    Path.Combine(reportFolder, (reportName + "[highmag].png")));

                // High Mag Scratch
                CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMagScratch,
                    Path.Combine(reportFolder, (reportName + "[highmag-scratchview].png")));
            }
        }

        /// <summary>
        /// Serializes the whole result, with the current user info, to FC2 XML text.
        /// </summary>
        private string WriteToXmlString(CombinedInspectionResult result)
        {
            return result.SerializeAsFC2XML(UserInfo);
        }
    }
}
