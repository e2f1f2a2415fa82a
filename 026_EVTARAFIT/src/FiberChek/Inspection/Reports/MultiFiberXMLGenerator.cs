/*
 * Builds one consolidated XML report over every cached result in ReportManager.InspectionResults,
 * with a shared header and one Fiber element per result. While walking the results it raises
 * progress updates and gives each fiber a report file name made unique by FixFile. It also tracks
 * how much of a printed sheet is used, to place footers and page breaks. When GenerateDetails is
 * set, it records a SingleFiberInfo in DetailInfo for each fiber so detail reports can be produced
 * later. Each cached result is cleared after it is written. The stream returned is a MemoryStream,
 * or a temporary file for more than 250 results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.USBPowerMeter;
using System.Threading;
using System.Windows.Forms;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    class MultiFiberXMLGenerator : BaseXMLGenerator
    {
        public String ReportFolder { get; set; }
        /// <summary>
        /// Filled by GenerateDetailInfo and set only inside the assembly; while it is null, detail
        /// entries are built but dropped.
        /// </summary>
        public List<InspectionReport.SingleFiberInfo> DetailInfo { get; internal set; }
        /// <summary>
        /// When true with PDF output, per-fiber DETAIL_FILE links are not written and each result
        /// counts two progress parts instead of three.
        /// </summary>
        public Boolean MergePDFs { get; set; }
        public Boolean GenerateDetails { get; set; }
        /// <summary>
        /// Written verbatim as the first child of the report root, with the XML writer escaping its
        /// text.
        /// </summary>
        public String JSONData { get; set; }
        
        public MultiFiberXMLGenerator(IUserInfo userInfo, ReportFormat format)
            : base(userInfo, format)
        { }

        /// <summary>
        /// Fixes the file path if it is a duplicate.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="currentReportNames">The current report names.</param>
        /// <returns></returns>
        private static String FixFile(String filePath, Int32 startIndex, List<String> currentReportNames)
        {
            // Loops until the path is absent from currentReportNames. A name without a trailing
            // "(n)" gets " (startIndex)" appended, and one that already has it gets its number
            // raised by one. With startIndex 1, a taken "R - A.pdf" becomes "R - A (1).pdf", and
            // if that is taken too, "R - A (2).pdf". The comparison is exact string equality, and
            // the number is looked for before the extension.
            var numberEx = new Regex(@"\([0-9]+\)$");
            String ext = Path.GetExtension(filePath);
            while (currentReportNames.Contains(filePath))
            {
                var filename = Path.GetFileNameWithoutExtension(filePath);
                var matches = numberEx.Matches(filename);

                if (matches.Count == 0)
                {
                    filename += string.Format(" ({0})", startIndex);
                }
                else
                {
                    var builder = new StringBuilder(filename);
                    // The match spans the parentheses, so Index + 1 and Length - 2 select just the
                    // digits; for "A (9)" this reads 9 and writes 10.
                    Int32 num = Int32.Parse(filename.Substring(matches[0].Index + 1, matches[0].Length - 2)) + 1;
                    builder.Remove(matches[0].Index + 1, matches[0].Length - 2);
                    builder.Insert(matches[0].Index + 1, num);
                    filename = builder.ToString();
                }
                // Only the file name changes; the directory and extension are kept.
                filePath = Path.Combine(Path.GetDirectoryName(filePath), filename + ext);
            }
            return filePath;
        }

        /// <summary>
        /// The loop in CreateXMLReportSource skips any index for which this returns null.
        /// </summary>
        private CombinedInspectionResult TryGetCachedResult(int index)
        {
            CombinedInspectionResult combinedInspectionResult = null;
            ReportManager.InspectionResults.TryGet(index, out combinedInspectionResult);
            return combinedInspectionResult;
        }

        public override Stream CreateXMLReportSource(CombinedInspectionResult firstResult, String reportName,
            bool saveSupportFiles, String reportFolder)
        {
            Stream retVal;
            // More than 250 results send the XML to a temporary file instead of memory. Truncate
            // works because GetTempFileName has already created the empty file, and DeleteOnClose
            // removes it when the returned stream is closed.
            if (ReportManager.InspectionResults.Count > 250)
            {
                retVal = new MemoryStream();
                retVal.Dispose();
                retVal = new FileStream(Path.GetTempFileName(), FileMode.Truncate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
            }
            else
            {
                retVal = new MemoryStream();
            }

            // Get profile from high or low mag
            InspectionProfile profile = null;
            // The header profile comes from the first result; inside the loop the variable is
            // replaced by each fiber's own profile. If the first result has neither magnification
            // result, profile.Name throws.
            if (firstResult.LowMagResult != null)
            {
                profile = firstResult.LowMagResult.Profile;
            }
            else if (firstResult.HighMagResult != null)
            {
                profile = firstResult.HighMagResult.Profile;
            }
            String profileName = (String)profile.Name;

            XmlTextWriter rawXMLwriter = new XmlTextWriter(retVal, new UTF8Encoding(false));

            rawXMLwriter.WriteStartElement("InspectionReport");
            rawXMLwriter.WriteElementString("JSONData", JSONData);
            rawXMLwriter.WriteElementString("Font", GetLocalizedFont());
            GenerateLocalizedLabels(rawXMLwriter);
            GenerateHeaderInformation(firstResult, profile, rawXMLwriter, reportName, true);
            // Each flag carries HIDE_ELEMENT for the format that hides that section and an empty
            // string otherwise.
            rawXMLwriter.WriteElementString("HideForPDF", Format == ReportFormat.PDF ? HIDE_ELEMENT : string.Empty);
            rawXMLwriter.WriteElementString("HideHeading", Format == ReportFormat.HTML ? HIDE_ELEMENT : string.Empty);
            rawXMLwriter.WriteElementString("ReportFormat", Format.ToString());

            Int32 currentSheetNumber = 1;
            // Sheet usage is counted in fiber-sized sections: the header counts 2, each connector
            // block 1, each fiber 1, and power readings a half or more. With no connectors or
            // readings, the first sheet closes after the fourth fiber (3, 4, 5, 6 ≥ 5.5). Later
            // sheets close after every sixth fiber, since the count restarts at 0.
            Double countsAgainstSheet = 2; // header takes up 2 sections
            Int32 countOverallInspections = 1;
            List<String> currentReportNames = new List<String>();

            rawXMLwriter.WriteStartElement("Fibers");
            EvaluationResult evaluationResult;

            String fullReportFilePath = string.Empty;
            String FiberNameUsedForDetailsFileName = string.Empty;

            // use this to keep track of the total prints we will need to use for the progress bar
            int printPartsPerConnector = MergePDFs ? 2 : 3; // 2 for thumbnail and spec (or 3 if merging pdfs to write out each PDF temporarily)
            // HTML counts 2 progress parts per result; other formats count printPartsPerConnector
            // per result plus 1. For 10 results that is 20 for HTML, 21 for merged PDF and 31 for
            // unmerged PDF.
            int totalPrintParts = Format == ReportFormat.HTML ? (ReportManager.InspectionResults.Count * 2) : (ReportManager.InspectionResults.Count * printPartsPerConnector) + 1;
            foreach (Int32 currentIndex in ReportManager.InspectionResults.Indices)
            {
                // The completed count passed is countOverallInspections - 1, so the first update
                // reports 0 done.
                ReportManager.RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.PrimaryReportGenerating, countOverallInspections - 1, totalPrintParts, string.Empty, Format);
                var result = TryGetCachedResult(currentIndex);
                if (result != null) {
                    rawXMLwriter.WriteStartElement("Fiber");

                    // write connector info
                    if (result.AuxInfoPersistent.HasProperty("ConnectorName") && result.AuxInfoPersistent.HasProperty("ConnectorResult"))
                    {
                        rawXMLwriter.WriteStartElement("ConnectorInfo");
                        rawXMLwriter.WriteElementString("Name", result.AuxInfoPersistent.GetString("ConnectorName"));
                        rawXMLwriter.WriteElementString("OverallPassNonLocalized", result.AuxInfoPersistent.GetString("ConnectorResult"));
                        // Both the raw and the localized connector result are written.
                        rawXMLwriter.WriteElementString("OverallPass", result.AuxInfoPersistent.GetString("ConnectorResult").Localize());
                        rawXMLwriter.WriteEndElement();
                        
                        countsAgainstSheet++; // add some height for connector section
                    }
                        evaluationResult = GetEvaluationResult(result);
                    
                    if (evaluationResult != null)
                    {
                        if (result.LowMagResult != null)
                        {
                            profile = result.LowMagResult.Profile;
                        }
                        else if (result.HighMagResult != null)
                        {
                            profile = result.HighMagResult.Profile;
                        }
                        // Applies to a live MPO connector inspected in 12-fiber 12-second mode
                        // with a fiber ID name set. The fiber name is rebuilt from that name, the
                        // ID index and the 1-based position padded to four digits, so name "T",
                        // index 3 and currentIndex 0 give "T-3-0001".
                        if (result.AuxInfoPersistent.HasProperty("INSPECTIONSOURCE"))
                        {
                            if (result.AuxInfoPersistent.HasProperty("LiveMPOConnector"))
                            {
                                var InspectionSource = (SCFMicroscope.INSPECTION_SOURCE)result.AuxInfoPersistent.Get("INSPECTIONSOURCE");
                                if (InspectionSource == SCFMicroscope.INSPECTION_SOURCE.MPO_12Fiber_12SecMode &&
                                    !MiscUtils.IsNullOrEmpty(UserInfo.FiberID.Name))
                                {
                                    result.FiberName = String.Format(CultureInfo.InvariantCulture,
                                             "{0}-{1}-{2:d4}", UserInfo.FiberID.Name, UserInfo.FiberID.Index, currentIndex + 1);
                                }
                            }
                        }
                        
                        if(result.FiberName != null && result.FiberName.Length > 0)
                        {
                            // Fibers carrying OLP82IMPORT-ATT get the report name prefixed to
                            // their details name, so report "R.pdf" and fiber "A" give "R-A".
                            FiberNameUsedForDetailsFileName = result.AuxInfoPersistent.HasProperty("OLP82IMPORT-ATT") ?
                                                              Path.GetFileNameWithoutExtension(reportName) + "-" + result.FiberName : result.FiberName;
                            // File names take the form "<report> - <fiber>.<format>" with the
                            // format in lower case, such as "R - A.pdf". They are then escaped and
                            // made unique against earlier fibers.
                            String fileName = Path.GetFileNameWithoutExtension(reportName) 
                                            + " - " + result.FiberName + "." + Format.ToString().ToLower();


                            fullReportFilePath = FixFile(Path.Combine(reportFolder, fileName.EscapeFileName()), 1, currentReportNames);
                        }
                        else
                        {
                            // Unnamed fibers use the localized word for fiber in upper case plus
                            // the 1-based index padded to four digits, so currentIndex 4 gives a
                            // name ending in "-0005".
                            FiberNameUsedForDetailsFileName = string.Format(CultureInfo.InvariantCulture, "{0}-{1:d4}",
                             "Fiber".Localize().ToUpperInvariant(), currentIndex + 1);
                            String fileName = Path.GetFileNameWithoutExtension(reportName)
                                + string.Format(" - {0}-{1:d4}.", "Fiber".Localize().ToUpperInvariant(), currentIndex + 1)
                                + Format.ToString().ToLower();


                            fullReportFilePath = FixFile(Path.Combine(reportFolder, fileName.EscapeFileName()), 1, currentReportNames);
                        }
                        // Recording the final path lets FixFile rename later fibers that would
                        // produce the same name.
                        currentReportNames.Add(fullReportFilePath);
                        rawXMLwriter.WriteElementString("InspectionDate", FormatDate(result.InspectionTimeStamp));
                        rawXMLwriter.WriteElementString("FIBER_NAME", FiberNameUsedForDetailsFileName);
                        if (GenerateDetails)
                        {
                            if (Format == ReportFormat.HTML || (Format == ReportFormat.PDF && !MergePDFs))
                            {
                                // Links are written only for HTML, or for PDF when detail files
                                // are not merged. URI escaping turns spaces into %20, so "R -
                                // A.pdf" becomes "R%20-%20A.pdf".
                                rawXMLwriter.WriteElementString("DETAIL_FILE", Uri.EscapeDataString(Path.GetFileName(fullReportFilePath)));
                            }
                        }
                        // This is the raw cache index, so it starts at 0, unlike the 1-based
                        // numbers used in the names.
                        rawXMLwriter.WriteElementString("FIBER_NUMBER", currentIndex.ToString());
                        rawXMLwriter.WriteElementString("FIBER_COMMENTS", result.Comments);
                        rawXMLwriter.WriteElementString("LargePassFailColor", evaluationResult.PassesAll ? "#33A544" : "#FF0000");
                        rawXMLwriter.WriteElementString("PassFail", evaluationResult.PassesAll ? "PASS".Localize() : "FAIL".Localize());

                        // Taken from the low-magnification result first; at least one must exist,
                        // because its image metadata is read next.
                        SingleInspectionResult lowMagAndHighMag = null;
                        if (result.LowMagResult != null)
                        {
                            lowMagAndHighMag = result.LowMagResult;
                        }
                        else if (result.HighMagResult != null)
                        {
                            lowMagAndHighMag = result.HighMagResult;
                        }
                        // FocusQuality is scaled to a percentage and rounded half away from zero,
                        // so 0.876 gives 88.
                        rawXMLwriter.WriteElementString("FocusValue", Math.Round(lowMagAndHighMag.Image.Metadata.FocusQuality * 100, MidpointRounding.AwayFromZero).ToString());
                        rawXMLwriter.WriteElementString("FocusRegion", ((int)lowMagAndHighMag.Image.Metadata.FocusRegion).ToString());
                        rawXMLwriter.WriteElementString("FocusBarColor", GetXMLReportFocusColor(lowMagAndHighMag.Image.Metadata.FocusRegion));
                        rawXMLwriter.WriteElementString("Result", evaluationResult.PassesAll.ToString().ToLower());
                        rawXMLwriter.WriteElementString("ProfileName", profile.Name);
                        rawXMLwriter.WriteElementString("PageNumber", currentSheetNumber.ToString());
                        Boolean isAdvancedProfile = IsProfileAdvanced(profile);
                        rawXMLwriter.WriteElementString("IsAdvancedProfile", isAdvancedProfile.ToString().ToUpper());
                        StringBuilder analysisDetails = new StringBuilder();
                        GenerateZones(result, profile, rawXMLwriter, evaluationResult, isAdvancedProfile, analysisDetails);
                        rawXMLwriter.WriteElementString("AnalysisDetails", analysisDetails.ToString());

                        if (result.LinkedOPMReadings.Count > 0)
                        {
                            GeneratePowerReadings(result, rawXMLwriter);
                        }
                        else
                        {
                            rawXMLwriter.WriteElementString("HideOPMTable", HIDE_ELEMENT);
                        }

                        // Waits at most 10 seconds on the handle stored with the result. On
                        // timeout waitedForImages is false, so any pre-encoded image is ignored
                        // and the thumbnail is encoded here instead.
                        bool waitedForImages = true;
                        if (result.AuxInfo.HasProperty("SerializeImagesWaitHandle"))
                        {
                            waitedForImages = ((EventWaitHandle)result.AuxInfo.Get("SerializeImagesWaitHandle")).WaitOne(10000);
                        }

                        if (result.HighMagResult != null && result.HighMagResult.Image != null)
                        {
                            // Thumbnails are a quarter of the image size with integer division, so
                            // 1024 by 768 gives 256 by 192; high magnification is preferred.
                            rawXMLwriter.WriteElementString("ThumbHeight", (result.HighMagResult.Image.Height / 4).ToInvariantString());
                            rawXMLwriter.WriteElementString("ThumbWidth", (result.HighMagResult.Image.Width / 4).ToInvariantString());
                        }
                        else if(result.LowMagResult != null && result.LowMagResult.Image != null)
                        {
                            rawXMLwriter.WriteElementString("ThumbHeight", (result.LowMagResult.Image.Height / 4).ToInvariantString());
                            rawXMLwriter.WriteElementString("ThumbWidth", (result.LowMagResult.Image.Width / 4).ToInvariantString());
                        }

                        if (result.AuxInfoPersistent.HasProperty("HighMagBase64") && waitedForImages)
                        {
                            rawXMLwriter.WriteElementString("HighMagBase64", result.AuxInfoPersistent.GetString("HighMagBase64"));
                            // The stored base64 text is removed once written, so it no longer
                            // stays attached to the result.
                            result.AuxInfoPersistent.Remove("HighMagBase64");
                        }
                        // highmag thumbnail
                        else if (result.HighMagResult != null && result.HighMagResult.Image != null)
                        {
                            WriteImageToBase64Xml(result.HighMagResult.Image, result.HighMagResult.Image.Width / 4,
                                                  result.HighMagResult.Image.Height / 4, rawXMLwriter,
                                                  "HighMagBase64");
                        }
                        else if (result.LowMagResult != null && result.LowMagResult.Image != null)
                        {
                                // The low-magnification thumbnail is written under the same
                                // HighMagBase64 element name.
                                WriteImageToBase64Xml(result.LowMagResult.Image, result.LowMagResult.Image.Width / 4,
                                                  result.LowMagResult.Image.Height / 4, rawXMLwriter,
                                                  "HighMagBase64");
                        }

                        if (result.LinkedOPMReadings.Count > 0)
                        {
                            // Integer division: up to five readings add 0.5, six to eight add 1.0,
                            // and nine add 1.5.
                            countsAgainstSheet += result.LinkedOPMReadings.Count <= 3 ? 0.5 : ((result.LinkedOPMReadings.Count / 3) * 0.5);
                        }
                        countsAgainstSheet++; // add some height for each full fiber report section
                        // A sheet ends when usage reaches 5.5 or at the last inspection. Every
                        // sheet end gets a footer, and all but the last also get a page break.
                        if (countsAgainstSheet >= 5.5 || countOverallInspections == ReportManager.InspectionResults.Count)
                        {
                            rawXMLwriter.WriteElementString("SHOWFOOTER", "true");
                            if (countOverallInspections != ReportManager.InspectionResults.Count)
                            {
                                rawXMLwriter.WriteElementString("PAGEBREAK", "true");
                            }
                            currentSheetNumber++;
                            countsAgainstSheet = 0;
                        }
                        countOverallInspections++;

                        // if a details pdf is necessary, we want to handle it here as
                        // we iterate over the fibers, instead of iterating over the fibers
                        // twice which is quite an expense.
                        if (GenerateDetails)
                        {
                            // Receives the deduplicated report path, which GenerateDetailInfo
                            // turns into an .html path.
                            GenerateDetailInfo(result, currentIndex, reportFolder, reportName,
                                                Format, saveSupportFiles, fullReportFilePath, FiberNameUsedForDetailsFileName);
                        } 
                    }
                    rawXMLwriter.WriteEndElement();//</Fiber>

                    // Not clearing the current result causes a massive memory usage.
                    // InspectionResults (47MB), SmartClassInspection (118MB), OPMHelper-0 (25MB), SmartClassView (2MB).
                    if (ReportManager.InspectionResults.Count > 1)
                    {
                        ReportManager.InspectionResults.ClearCurrentItemResult();
                    }
                }
                // Both run after every index, including those skipped for a null result; DoEvents
                // processes pending window messages, so UI events can run in the middle of this
                // loop.
                GC.Collect();
                Application.DoEvents();
            }
            rawXMLwriter.WriteEndElement();//</Fibers>
            rawXMLwriter.WriteEndElement();//</InspectionReport>
            rawXMLwriter.Flush();
            retVal.Flush();
            // The position is left at the end of the stream, so callers must seek back before
            // reading.
            return retVal;
        }
        
        /// <summary>
        /// The detail file path always gets an .html extension whatever the report format, so "R -
        /// A.pdf" becomes "R - A.html".
        /// </summary>
        private void GenerateDetailInfo(CombinedInspectionResult result, int index, String reportFolder, String reportName,
                            ReportFormat format, bool saveSupportFiles, String detailFile, String fiberName)
        {
            InspectionReport.SingleFiberInfo info = new InspectionReport.SingleFiberInfo();
            info.FiberName = fiberName;
            info.File = Path.ChangeExtension(detailFile, ReportFormat.HTML.ToString().ToLower());
            info.Folder = reportFolder;
            info.Format = format;
            info.CacheIndex = index;
            info.SaveSupportFiles = saveSupportFiles;
            if (DetailInfo != null)
            {
                DetailInfo.Add(info);
            }
        }
    }
}
