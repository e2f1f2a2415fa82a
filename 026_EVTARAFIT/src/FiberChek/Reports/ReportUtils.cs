/*
 * Turns inspection data into report output: ReportUtils runs an external HTML-to-PDF engine, can
 * embed JSON data as a PDF attachment, secures PDFs with an owner password, encodes images, logos
 * and overlays as base64 strings, formats dates and frequencies, writes supporting XML and PNG
 * files, and applies XSLT stylesheets to produce HTML. ReportXmlGenerator writes the header
 * section of an XML report, including localized labels, the font, CSS hide flags for PDF output,
 * dates, the logo, device details and optional user details. Its output fits with the other
 * methods as a chain: XML is transformed to an HTML file, the HTML becomes a PDF, and the PDF can
 * then be encrypted. Shared state is limited to the static logger and the static label map. The
 * current thread's UI culture drives date formatting and font choice.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using System.Linq;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST.MCOSST;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Database;
using System.Xml.XPath;
using System.Xml.Xsl;
using EVTARA.FIT.FiberChek.Inspection;
using System.Xml;
using Syncfusion.Pdf.Parsing;
using PdfAttachment = Syncfusion.Pdf.Interactive.PdfAttachment;
using Syncfusion.Pdf.Security;
using System.Text;
using System.Diagnostics;

namespace EVTARA.FIT.FiberChek.Reports
{
    /// <summary>
    /// Summary description for ReportUtils.
    /// </summary>
    public static class ReportUtils
    {
        /// <summary>
        /// Shared by every static helper here. Failures in flattening, logo loading and reading the
        /// PDF engine's error stream are logged rather than thrown.
        /// </summary>
        internal static ILogger Logger = LoggingService.GetLogger(typeof(ReportUtils));

        // use HTML to PDF generator
        public static void SaveHtmlAsPDF(string htmlFilePath, string pdfFilePath, string jsonData)
        {
            // Normalize file name
            var finalPDFFilePath = Path.Combine(Path.GetDirectoryName(htmlFilePath), Path.GetFileName(pdfFilePath));

            // Generate the PDF (can't generate it directly to a file that is read by the process)
            CreatePDF(String.Format("--disable-smart-shrinking --ignore-load-errors \"{0}\" \"{1}\"", Path.GetFileName(htmlFilePath), Path.GetFileName(pdfFilePath)), Path.GetDirectoryName(htmlFilePath));
            
            // Save json data as an attachment
            if (!String.IsNullOrWhiteSpace(jsonData))
            {
                // The engine writes the PDF into the HTML file's folder, not to the requested
                // path, so the attachment is added to that copy before it is moved. The JSON text
                // is stored as UTF-8 bytes under the attachment name "JSONData".
                PdfLoadedDocument pdfDoc = new PdfLoadedDocument(finalPDFFilePath);
                pdfDoc.CreateAttachment();
                pdfDoc.Attachments.Add(new PdfAttachment("JSONData", Encoding.UTF8.GetBytes(jsonData)));
                // Saves back over the same file, so the attachment becomes part of the PDF that is
                // copied below.
                pdfDoc.Save(finalPDFFilePath);
                // Releases the loaded document before the file is copied and deleted further down.
                pdfDoc.Close(true);
            }

            // Copy to the requested location
            if (File.Exists(finalPDFFilePath) && string.Compare(finalPDFFilePath, pdfFilePath, true) != 0)
            {
                // The move is done only when the two paths differ, compared case-insensitively.
                // For example, "C:\r\a.pdf" and "c:\R\A.pdf" count as equal, so the only copy is
                // not deleted. Otherwise the requested file is overwritten and the working copy is
                // removed, leaving a single PDF.
                File.Copy(finalPDFFilePath, pdfFilePath, true);
                File.Delete(finalPDFFilePath);
            }

            // verify it was working
            if (!File.Exists(pdfFilePath))
                throw new Exception(String.Format("Unable to generate PDF file {0}", pdfFilePath));
        }

        /// <summary>
        /// Runs the HTML-to-PDF engine, passing the real argument list through standard input and
        /// setting the working directory to the HTML folder so that the bare file names resolve. It
        /// waits in rounds of up to 100 ms, for 1000 rounds (about 100 seconds), and traces each
        /// stderr line as it arrives. A process still running after that is killed. It never
        /// reports failure to the caller; SaveHtmlAsPDF detects failure by checking whether the
        /// output file exists.
        /// </summary>
        private static void CreatePDF(string argumentList, string workingFolder)
        {
            // convert Html to pdf
            var start = new ProcessStartInfo(PDFEngine.WkHtmlToPdfPath, "--read-args-from-stdin")
            {
                WorkingDirectory = workingFolder,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            // The Arguments property holds only the stdin switch, so this trace does not show the
            // file names. Those are sent on standard input.
            Logger.Trace("Saving HTML as PDF File [{0} {1}]", start.FileName, start.Arguments);
            var process = Process.Start(start);
            // Disposing the writer closes the child's standard input, which marks the end of the
            // argument list the engine is reading.
            using (var sw = process.StandardInput)
            {
                sw.WriteLine(argumentList);
                sw.Flush();
            }
            // Only one read on stderr is kept outstanding at a time. A new read is started only
            // after the previous line has been consumed.
            var pendingError = process.StandardError.ReadLineAsync();
            // With WaitForExit(100) at the end of each round, 1000 rounds cap the wait at roughly
            // 100 seconds of engine run time.
            for (int i = 0; i < 1000; ++i)
            {
                try
                {
                    string message;
                    // Only lines that have already arrived are logged, so a round never waits on
                    // wkhtmltopdf to write or close the stream.
                    while (pendingError.Wait(0) && (message = pendingError.Result) != null)
                    {
                        Logger.Trace("Result HTML as PDF File [{0}]", message);
                        // Starting the next read only after the previous one has completed matters
                        // because a StreamReader rejects a second asynchronous read while one is
                        // still in progress.
                        pendingError = process.StandardError.ReadLineAsync();
                    }
                }
                catch (Exception e)
                {
                    // A faulted read surfaces here when Result is accessed. The error is logged
                    // and the loop goes on waiting for the process to exit.
                    Logger.Error("Unable to read standard error", e);
                }

                // Serves as both the exit test and the pause between rounds. A finished process
                // ends the loop early.
                if (process.WaitForExit(100))
                    break;
            }
            // verify this process exited
            if (!process.HasExited)
                process.Kill();

            // By this point the process has exited or been killed. Result therefore blocks until
            // the pending read finishes. A null result means stderr reached its end; otherwise the
            // last line and any remaining output are traced together.
            try
            {
                if (pendingError.Result != null)
                    Logger.Trace("Result HTML as PDF File [{0}]", pendingError.Result + Environment.NewLine + process.StandardError.ReadToEnd());
            }
            catch (Exception e)
            {
                // Logged only, so a broken error stream never stops PDF generation.
                Logger.Error("Unable to read standard error", e);
            }

        }

        /// <summary>
        /// Sets the PDF owner password and permissions
        /// </summary>
        /// <param name="pdfFilePath"></param>
        /// <param name="password"></param>
        public static void SetPDFPassword(string pdfFilePath, string password)
        {
            // The document is loaded from the same path it is later saved to, so the original file
            // is replaced in place.
            PdfLoadedDocument loadedDocument = new PdfLoadedDocument(pdfFilePath);
            PdfSecurity sec = loadedDocument.Security;

            //Encryption algorithm and key size
            sec.KeySize = PdfEncryptionKeySize.Key256Bit;
            // Together with the key size above, this selects 256-bit AES encryption. Only the
            // owner password is assigned here.
            sec.Algorithm = PdfEncryptionAlgorithm.AES;

            //Set owner password to enable all features
            sec.OwnerPassword = password;

            //Allow printing and copying content
            sec.Permissions = PdfPermissionsFlags.Print | PdfPermissionsFlags.CopyContent | PdfPermissionsFlags.AccessibilityCopyContent | PdfPermissionsFlags.FullQualityPrint;

            // Save over the original file
            loadedDocument.Save(pdfFilePath);
        }
        /// <summary>
        /// Returns the first evaluation found in this order: combined, then high magnification,
        /// then low magnification. It returns null when no result object exists. If HighMagResult
        /// exists but its Evaluation is null, null is returned and the low-magnification result is
        /// not consulted.
        /// </summary>
        public static EvaluationResult GetEvaluationResult(this CombinedInspectionResult result)
        {
            EvaluationResult evaluationResult = null;
            if (result.CombinedEvaluation != null)
            {
                evaluationResult = result.CombinedEvaluation;
            }
            else if (result.HighMagResult != null)
            {
                evaluationResult = result.HighMagResult.Evaluation;
            }
            else if (result.LowMagResult != null)
            {
                evaluationResult = result.LowMagResult.Evaluation;
            }
            return evaluationResult;
        }

        /// <summary>
        /// Prefers the low-magnification profile, which is the reverse of the order used by
        /// GetEvaluationResult. It returns null when neither result exists.
        /// </summary>
        public static InspectionProfile GetProfile(this CombinedInspectionResult result)
        {
            if (result.LowMagResult != null)
                return result.LowMagResult.Profile;
            return result.HighMagResult != null ? result.HighMagResult.Profile : null;
        }

        /// <summary>
        /// Renders the image with its overlays as a PNG of the requested size into a new stream. On
        /// any error it logs and still returns the stream, which may be empty or partly written.
        /// The stream position is left wherever Save ended, which does not matter to callers that
        /// read it with ToArray.
        /// </summary>
        public static MemoryStream GetFlattenedImage(FCProImage image, int width, int height, string format)
        {
            var stream = new MemoryStream();
            try
            {
                image.Save(stream, ImageFormat.PNG, width, height, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Error flattening overlays into image.", ex);
            }
            return stream;
        }

        /// <summary>
        /// Because flattening errors are swallowed, this returns the base64 of whatever was written
        /// instead of throwing. Disposing the stream after ToArray has no effect on the returned
        /// string.
        /// </summary>
        public static string GetFlattenedImageBase64(FCProImage image, int width, int height)
        {
            using (var stream = GetFlattenedImage(image, width, height, "PNG"))
                return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Unlike the logo and flattened-image helpers, this method has no error handling, so any
        /// failure from the graphics engine reaches the caller.
        /// </summary>
        public static string GetBitmapBase64(Graphix.Image image)
        {
            using (var stream = new MemoryStream())
            {
                GraphicsEngine.Current.Save(image, stream, ImageFormat.PNG);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Serializes the overlay with the framework's type mappers and returns it as compressed
        /// JSON in base64, a form that can be embedded directly in report text.
        /// </summary>
        public static string GetOverlayBase64(GraphicOverlay overlay)
        {
            var serializer = new MCOSSTSerializer();

            // Serialize the overlays
            serializer.Serialize(overlay, FrameworkTypeMappers.Mappers);

            // Return the base64 encoded JSON
            return serializer.GetCompressedBase64JSON();
        }

        /// <summary>
        /// Returns null when the file is missing or when loading or saving fails, which lets
        /// callers leave the logo out. The image is only ever shrunk: an image within both limits
        /// is saved at its own size.
        /// </summary>
        public static string GetLogoBase64(string logoFile, int maxLogoWidth, int maxLogoHeight)
        {
            try
            {
                if (File.Exists(logoFile))
                {
                    Graphix.Image image = GraphicsEngine.Current.FromFile(logoFile);

                    int logoImageWidth = image.Width;
                    int logoImageHeight = image.Height;

                    // Scaling happens only when either side exceeds its limit. For example, a
                    // 100x80 image with limits 120x90 is kept at 100x80.
                    if ((image.Width > maxLogoWidth) || (image.Height > maxLogoHeight))
                    {
                        if (image.Height > image.Width)
                        {
                            logoImageHeight = maxLogoHeight;
                            // Integer division truncates. For a 100x400 image with limits 120x90
                            // this gives height 90 and width 100*90/400 = 22.
                            logoImageWidth = (image.Width * maxLogoHeight) / image.Height;
                        }
                        else if (image.Width > image.Height)
                        {
                            logoImageWidth = maxLogoWidth;
                            logoImageHeight = (image.Height * maxLogoHeight) / image.Width;
                        }
                        else
                        {
                            // A square image that is too large takes the height limit on both
                            // sides. For example, 200x200 with limits 120x90 becomes 90x90.
                            logoImageHeight = logoImageWidth = maxLogoHeight;
                        }
                    }

                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The PNG is written at the computed size, so the embedded logo already
                        // fits the report layout.
                        GraphicsEngine.Current.Save(image, stream, ImageFormat.PNG, logoImageWidth, logoImageHeight);
                        return Convert.ToBase64String(stream.ToArray());
                    }

                }
            }
            catch (Exception e)
            {
                Logger.Error("Unable to create logo for report", e);
            }
            return null;
        }

        /// <summary>
        /// A neutral UI culture such as "fr" falls back to invariant formatting. A specific culture
        /// such as "fr-FR" formats the timestamp with its own default pattern.
        /// </summary>
        public static string FormatDate(DateTime timeStamp)
        {
            if (Thread.CurrentThread.CurrentUICulture.IsNeutralCulture)
                return timeStamp.ToString(CultureInfo.InvariantCulture);
            return timeStamp.ToString(Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// The values 270 and 330 are shown in Hz. Any other positive value is divided by 1000 and
        /// shown in kHz using the current culture's number format: 2000 gives "2 kHz" and 1500
        /// gives "1.5 kHz". Zero or a negative value gives an empty string.
        /// </summary>
        public static string FormatFrequency(int frequency)
        {
            if (frequency > 0)
            {
                switch (frequency)
                {
                    case 270:
                    case 330:
                        return frequency.ToString() + " Hz";
                    default:
                        return (((double)frequency) / 1000.0).ToString() + " kHz";
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// A profile counts as advanced when any zone has a dirt or chip limit that differs from
        /// its unlimited default. For maximums that default is MaxValue; for minimums it is zero.
        /// Any exception, including a null profile or criteria, is swallowed, and the method
        /// returns what was found before the failure, which is false if nothing was found.
        /// </summary>
        public static bool IsProfileAdvanced(this InspectionProfile profile)
        {
            // assume not
            var advanced = false;

            try
            {
                // Iterate through the zones....
                for (var i = 0; i < profile.Criteria.NumberOfZones; i++)
                {
                    // Get the zone
                    var zone = profile.Criteria.Zones[i];

                    // any of these we're done
                    advanced |= zone.MaximumDefectAreaSum < double.MaxValue;
                    advanced |= zone.MaximumDirtArea < double.MaxValue;
                    advanced |= zone.MaximumDirtAreaSum < double.MaxValue;
                    advanced |= zone.MaximumDirtDiameter < double.MaxValue;
                    advanced |= zone.MaximumDirtDiameterSum < double.MaxValue;
                    // Particle-count limits are integers, so they are compared against
                    // int.MaxValue rather than double.MaxValue.
                    advanced |= zone.MaximumNumDirtParticles < int.MaxValue;
                    // Minimums are the reverse case: any value above zero counts as a set limit.
                    advanced |= zone.MinimumDirtArea > 0;
                    advanced |= zone.MinimumDirtDiameter > 0;
                    advanced |= zone.MaximumChipArea < double.MaxValue;
                    advanced |= zone.MaximumChipAreaSum < double.MaxValue;
                    advanced |= zone.MaximumChipDiameter < double.MaxValue;
                    advanced |= zone.MaximumChipDiameterSum < double.MaxValue;
                    advanced |= zone.MaximumChipRadialExtent < double.MaxValue;
                    advanced |= zone.MaximumChipRadialExtentSum < double.MaxValue;
                    advanced |= zone.MaximumNumChipParticles < int.MaxValue;
                    advanced |= zone.MinimumChipArea > 0;
                    advanced |= zone.MinimumChipDiameter > 0;
                    advanced |= zone.MinimumChipRadialExtent > 0;

                    // when we find an advanced criteria we don't need to search further
                    if (advanced)
                        break;
                }
            }
            catch
            {
                // just swallow the thing
            }

            // return if it was advanced or not
            return advanced;
        }

        /// <summary>
        /// This function is used to save images and files when a user has decided to save the "supporting data."  This should only be called
        /// when the user has affirmatively requested the supporting information.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="userInfo"></param>
        /// <param name="folder"></param>
        /// <param name="fileNameWithoutExtension"></param>
        public static void SaveSupportFiles(CombinedInspectionResult result, IUserInfo userInfo, string folder, string fileNameWithoutExtension)
        {
            // and we need an XML file
            var xmlData = result.SerializeAsFC2XML(userInfo);
            // Generates the XML from the result and the user details, then writes the same set of
            // files as the overload below.
            SaveSupportFiles(result, xmlData, folder, fileNameWithoutExtension);
        }

        /// <summary>
        /// Writes the XML and three PNG views into the folder. For the name "f1", these are f1.xml,
        /// f1[lowmag].png, f1[highmag].png and f1[highmag-scratchview].png. Existing files are
        /// overwritten. The folder must already exist, because nothing here creates it.
        /// </summary>
        public static void SaveSupportFiles(CombinedInspectionResult result, string fc2Xml, string folder, string fileNameWithoutExtension)
        {
            var xmlData = fc2Xml;

            // save it
            File.WriteAllText(Path.Combine(folder, String.Concat(fileNameWithoutExtension, ".xml")), xmlData);

            // and we need PNG files
            CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.LowMag, Path.Combine(folder, String.Concat(fileNameWithoutExtension, "[lowmag].png")));
            CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMag, Path.Combine(folder, String.Concat(fileNameWithoutExtension, "[highmag].png")));
            CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMagScratch, Path.Combine(folder, String.Concat(fileNameWithoutExtension, "[highmag-scratchview].png")));
        }

        /// <summary>
        /// Compiles the stylesheet from its path on every call, runs it over the XML report, and
        /// returns the result in a new memory stream. No stylesheet arguments are passed.
        /// </summary>
        public static MemoryStream TransformToHtml(MemoryStream xmlReport, string xsltTemplate)
        {
            var xslt = new XslCompiledTransform();
            xslt.Load(xsltTemplate);

            // Rewinds the input so that a stream which has just been written is read from its
            // beginning rather than its end.
            xmlReport.Seek(0, SeekOrigin.Begin);
            XPathDocument sourceDoc = new XPathDocument(xmlReport);
            XmlWriterSettings xwSettings = new XmlWriterSettings();
            xwSettings.OmitXmlDeclaration = false;
            xwSettings.Indent = true;
            xwSettings.Encoding = Encoding.UTF8;
            xwSettings.ConformanceLevel = ConformanceLevel.Fragment;

            MemoryStream outputStream = new MemoryStream();
            xslt.Transform(sourceDoc, null, outputStream);
            // A closed MemoryStream can no longer be read but can still be copied with ToArray, so
            // its contents are moved into a fresh readable stream.
            if (!outputStream.CanRead)
                outputStream = new MemoryStream(outputStream.ToArray());
            return outputStream;
        }

        /// <summary>
        /// This is used by users that design their own templates to run an XSL transformation on a generated XML report
        /// </summary>
        /// <param name="xmlReport"></param>
        /// <param name="xsltTemplate"></param>
        /// <param name="htmlFilePath"></param>
        public static void TransformToHtml(MemoryStream xmlReport, string xsltTemplate, string htmlFilePath)
        {
            // Creates the output folder if it is missing; this does nothing when the folder
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(htmlFilePath));
            // FileMode.Create truncates any existing HTML file, so old content never remains after
            // the new output.
            using (FileStream output = File.Open(htmlFilePath, FileMode.Create))
            using (MemoryStream outputStream = TransformToHtml(xmlReport, xsltTemplate))
            {
                // Write BOM
                output.WriteByte(0xEF);
                output.WriteByte(0xBB);
                output.WriteByte(0xBF);
                // WriteTo copies the whole buffer regardless of the stream position, so the
                // transformed output does not need rewinding after the byte order mark.
                outputStream.WriteTo(output);
            }
        }
    }


    /// <summary>
    /// This is a generic "report generator" that will consume an instance of IReportInfo and write the results in a given format.  The format is
    /// determined by the IReportInfo argument.
    /// 
    /// This class may be used by "composition" rather than by inheritance.
    /// </summary>
    public class ReportXmlGenerator
    {
        /// <summary>
        /// A CSS declaration written as the value of hide-flag elements for PDF output. For other
        /// formats those elements are left empty.
        /// </summary>
        public const string HIDE_ELEMENT = "display:none;";
        /// <summary>
        /// Maps each element name written under Labels to the localization key used to fetch its
        /// text. The texts are localized each time the labels are written, so they follow the
        /// current culture. The value "AboutCopyright" is treated as a format string that receives
        /// the current year.
        /// </summary>
        private static ReadOnlyDictionary<string, string> LocalizedLabelMap = new ReadOnlyDictionary<string, string>(
            new Dictionary<string, string>
			{
				{ "LBL_FIBER_INSPECTION", "Report/Fiber Inspection" },
                { "LBL_REPORT_DATE", "Report/Report Date" },
                { "LBL_INSPECTION_DATE", "Report/Inspection Date" },
                { "LBL_CUSTOMER_NAME", "Report/Customer" },
                { "LBL_COMPANY_NAME", "Report/Company Name" },
                { "LBL_COMPANY_LOCATION", "Report/Company Location" },
                { "LBL_OPERATOR", "Report/Operator" },
                { "LBL_OPERATOR_ID", "Report/Operator ID" },
                { "LBL_COMPANY_ADDRESS", "Address" },
                { "LBL_FIBER_INFORMATION", "Report/Fiber Information" },
                { "LBL_PROJECT_INFORMATION", "Report/Project Information" },
                { "LBL_FILE_NAME", "Report/File Name" },
                { "LBL_FIBER_TYPE", "Report/Fiber Type" },
                { "LBL_JOB_NO", "Report/Job ID" },
                { "LBL_CABLE_NO", "Report/Cable ID" },
                { "LBL_CONNECTOR_NO", "Report/Connector ID" },
                { "LBL_FIBER_ID", "Report/Fiber ID" },
                { "LBL_COMMENTS", "Report/Comments" },
                { "LBL_INSPECTION_SUMMARY", "Report/Inspection Summary" },
                { "LBL_TEST_SUMMARY", "Report/Test Summary" },
                { "LBL_SUMMARY", "Report/Summary" },
                { "LBL_PROFILE_NAME", "Report/ProfileName" },
                { "LBL_ZONE", "Report/Zone" },
                {"LBL_DEFECTS", "Report/Defects" },
                { "LBL_CONTAMINATION", "Report/Contamination" },
                { "LBL_PIT_CHIPS", "Report/Pit/Chips" },
                { "LBL_SCRATCHES", "Report/Scratches" },
                { "LBL_POWER_MEASUREMENT", "Report/Power Measurement" },
                { "LBL_LEVEL", "Report/Level" },
                { "LBL_UNIT", "Report/Unit" },
                { "LBL_WAVELENGTH", "Report/Wavelength" },
                { "LBL_FREQUENCY", "Report/Frequency" },
                { "LBL_NOTES", "Report/Notes" },
                { "LBL_LOW_MAG", "Report/Low Magnification" },
                { "LBL_HIGH_MAG", "Report/High Magnification" },
                { "LBL_SHOW_OVERLAYS1", "Report/Show Overlays" },
                { "LBL_SHOW_OVERLAYS2", "Report/Show Overlays" },
                { "LBL_SCRATCH_VIEW", "Report/Scratch View" },
                { "LBL_ANALYSIS_DETAILS", "Report/Analysis Details" },
                { "LBL_PAGE_NO", "Report/Page #" },
                { "LBL_COPYRIGHT", "AboutCopyright" }, //format string with current year
                { "LBL_PASS", "PASS" },
                { "LBL_FAIL", "FAIL" },
                { "LBL_TITLE", "Report/Title" },
                { "LBL_FIBER", "Report/Fiber" },
                { "LBL_VIEW_DETAILS", "Report/ViewDetails" },
                { "LBL_RESULT", "Result" },
                { "LBL_LIMIT", "Limit" },
                { "LBL_OPTICALRPT_ABSOLUTEPOWER", "Report/OpticalRptAbsolute" },
                { "LBL_OPTICALRPT_RELATIVEPOWER", "Report/OpticalRptRelative" },
                { "LBL_OPTICALRPT_CRITERIA", "Report/OpticalRptCriteria" },
                { "LBL_OPTICALRPT_FIBERID", "Report/Fiber ID" },
                { "LBL_OPTICALRPT_MEASUREMENTMODE", "Report/MeasurementMode" },
                { "LBL_OPTICALRPT_REF", "Reference" },
                { "LBL_OPTICALRPT_AUTO", "Report/OpticalRptAuto" },
                { "LBL_OPTICALRPT_TONE", "Report/OpticalRptTone" },
                { "LBL_OPTICALRPT_RESULT", "Result" },
                { "LBL_THRESHOLDSET", "Report/OpticalRptThresholdSet" },
                { "LBL_THRESHOLDOVER", "Report/OpticalRptThresholdOver" },
                { "LBL_THRESHOLDPASS", "Report/OpticalRptThresholdPass" },
                { "LBL_THRESHOLDWARN", "Report/OpticalRptThresholdWarn" },
                { "LBL_OPTICALRPT_TIMESTAMP", "Report/OpticalRptTimestamp" },
                { "LBL_OPTICALRPT_PROJECTNAME", "Report/OpticalRptProjectName" },
                { "LBL_DEVICE_TYPE", "Report/DeviceType" },
                { "LBL_SERIAL_NUMBER", "Serial Number" },
                { "LBL_CALIBRATION_DATE", "Report/OpticalRptCalibrationDate" },
                { "LBL_REMOTE_CALIBRATION_DATE", "Report/OpticalRptRemoteCalibrationDate" },
                { "LBL_GPS_DATA", "Report/GPSData" },
                { "LBL_FOCUS", "Focus:"},
                { "LBL_OLTS85RPT_RPTNAME", "Report/OLTS85/ReportName" },
                { "LBL_OLTS85RPT_SITE", "Report/OLTS85/Site" },
                { "LBL_OLTS85RPT_CABLE_LABEL", "Report/OLTS85/CableLabel" },
                { "LBL_OLTS85RPT_CABLE_NAME", "Report/OLTS85/CableName" },
                { "LBL_OLTS85RPT_TIMESTAMP", "Report/OLTS85/TimeStamp" },
                { "LBL_OLTS85RPT_LOCALSERNO", "Report/OLTS85/LocalSerNo" },
                { "LBL_OLTS85RPT_LIMIT", "Report/OLTS85/Limit" },
                { "LBL_OLTS85RPT_REMOTESERNO", "Report/OLTS85/RemoteSerNo" },
                { "LBL_OLTS85RPT_CABLETYPE", "Report/OLTS85/CableType" },
                { "LBL_OLTS85RPT_LOCALADAPTER", "Report/OLTS85/LocalAdapter" },
                { "LBL_OLTS85RPT_OPERNAME", "Report/OLTS85/OperName" },
                { "LBL_OLTS85RPT_REMOTEADAPTER", "Report/OLTS85/RemoteAdapter" },
                { "LBL_OLTS85RPT_CONNECTORNAME", "Report/OLTS85/ConnectorName" },
                { "LBL_OLTS85RPT_LENGTH", "Report/OLTS85/Length" },
                { "LBL_OLTS85RPT_CONNECTORS", "Report/OLTS85/Connectors" },
                { "LBL_OLTS85RPT_LENGTHLIMIT", "Report/OLTS85/LengthLimit" },
                { "LBL_OLTS85RPT_SPLICES", "Report/OLTS85/Splices" },
                { "LBL_OLTS85RPT_PROPAGATIONDELAY", "Report/OLTS85/PropagationDelay" },
                { "LBL_OLTS85RPT_LOCALCALDATE", "Report/OLTS85/LocalCalDate" },
                { "LBL_OLTS85RPT_REFRACTIONINDEX", "Report/OLTS85/RefractionIndex" },
                { "LBL_OLTS85RPT_REMOTECALDATE", "Report/OLTS85/RemoteCalDate" },
                { "LBL_OLTS85RPT_REFSCHEME", "Report/OLTS85/RefScheme" },
                { "LBL_OLTS85RPT_MEASUREMENT", "Report/OLTS85/Measurement" },
                { "LBL_OLTS85RPT_WAVELENGTH", "Report/OLTS85/Wavelength" },
                { "LBL_OLTS85RPT_FIBER1", "Report/OLTS85/Fiber1" },
                { "LBL_OLTS85RPT_FIBER2", "Report/OLTS85/Fiber2" },
                { "LBL_OLTS85RPT_LR", "Report/OLTS85/LR" },
                { "LBL_OLTS85RPT_RL", "Report/OLTS85/RL" },
                { "LBL_OLTS85RPT_RESULT", "Report/OLTS85/Result" },
                { "LBL_OLTS85RPT_LOSSDB", "Report/OLTS85/LossdB" },
                { "LBL_OLTS85RPT_LIMITDB", "Report/OLTS85/LimitdB" },
                { "LBL_OLTS85RPT_MARGINDB", "Report/OLTS85/MargindB" },
                { "LBL_OLTS85RPT_ABSDBM", "Report/OLTS85/AbsdBm" },
                { "LBL_OLTS85RPT_REFDBM", "Report/OLTS85/RefdBm" },
                { "LBL_OLTS85RPT_NETWORKLIMITS", "Report/OLTS85/NetworkLimits" },
                { "LBL_OLTS85RPT_RESULTS", "Report/OLTS85/Results" },
                { "LBL_OLTS85RPT_COMPNETWORKS", "Report/OLTS85/CompNetworks" },
                { "LBL_OLTS85RPT_PRINTED", "Report/OLTS85/Printed" },
                { "LBL_OLTS85RPT_SIGNATURE", "Report/OLTS85/Signature" },
                { "LBL_OLTS85RPT_DEVICENAME", "Report/OLTS85/DeviceName" },
                { "LBL_OLTS85RPT_DEVICESOFTWARE", "Report/OLTS85/DeviceSoftware" },
                { "LBL_OLTS85RPT_REPORTINGSOFTWARE", "Report/OLTS85/ReportingSoftware" },
                { "LBL_OLTS85RPT_FIBERENDFACES", "Report/OLTS85/FiberEndFaces" },
                { "LBL_OLTS85RPT_TIER1INSPECTION", "Report/OLTS85/Tier1Inspection" },
                { "LBL_OLTS85RPT_FIBERNUM", "Report/OLTS85/FiberNum" },
                { "LBL_OLTS85RPT_CONSIDERPF", "Report/OLTS85/ConsiderPF" },
                { "LBL_OLTS85RPT_MPOLPSERNO", "Report/OLTS85/MPOLPSerNo" },
                { "LBL_OLTS85RPT_MPOLSSERNO", "Report/OLTS85/MPOLSSerNo" },
                { "LBL_OLTS85RPT_POLARITY", "Report/OLTS85/Polarity" },
                { "LBL_OLTS85RPT_EXPECTEDPOLARITY", "Report/OLTS85/ExpectedPolarity" },
                { "LBL_OLTS85RPT_POLARITYRESULT", "Report/OLTS85/PolarityResult" },
                { "LBL_JOB_REPORT", "Report/Job/JobReport" },
                { "LBL_JOB_INFORMATION", "Report/Job/JobInfo" },
                { "LBL_JOB_WORKORDERID", "Report/Job/WorkOrderId" },
                { "LBL_JOB_STARTDATE", "Report/Job/StartDate" },
                { "LBL_JOB_COMPLETEDATE", "Report/Job/CompleteDate" },
                { "LBL_JOB_TECH", "Report/Job/TechName" },
                { "LBL_JOB_TECHID", "Tech ID" },
                { "LBL_JOB_STATUS", "Report/Job/Status" },
                { "LBL_JOB_TOTALFIBERS", "Report/Job/TotalFibers" },
                { "LBL_JOB_TESTEDFIBERS", "Report/Job/TestedFibers" },
                { "LBL_JOB_PERCENTCOMPLETE", "Report/Job/PctComplete" },
                { "LBL_JOB_PASSES", "Report/Job/Passes" },
                { "LBL_JOB_FAILURES", "Report/Job/Failures" },
                { "LBL_FIBER_LABEL", "Report/Job/FiberID" },
                { "LBL_FIBER_RESULT", "Report/Job/FiberResult" },
                { "LBL_FIBER_TIMESTAMP", "Report/Job/FiberResult" },
                { "LBL_INSPECTION_CONNECTORNAME", "Report/ConnectorName" },
                { "LBL_INSPECTION_CRITERIA", "Report/Analysis Profile Criteria" },
                { "LBL_NUMBER_OF_ZONES", "Number of Zones:" },
                { "LBL_FIND_SCRATCHES", "Find scratches" },
                { "LBL_FIND_DARKSCRATCHES", "Find dark scratches" },
			});

        protected string ReportComments { get; set; }

        /// <summary>
        /// Writes the header fields as child elements of whatever element the caller has open.
        /// Labels and the font come first, followed by the PDF flags, dates, the logo, device
        /// details, GPS data, user details and the project name. info.UserInfo is dereferenced for
        /// the logo, so it must not be null.
        /// </summary>
        protected virtual void WriteHeaderInfo(XmlTextWriter xmlWriter, IReportInfo info)
        {
            // Write localized labels
            WriteLocalizedLabels(xmlWriter, info.IsATTEdition);

            // Write localized fonts
            WriteLocalizedFont(xmlWriter);
            
            // Displays alternate info for PDF reports
            xmlWriter.WriteElementString("HideForPDF", (info.Format == ReportFormat.PDF ? HIDE_ELEMENT : string.Empty));

            // Hides the default heading in pdf - otherwise it'll show up twice.
            xmlWriter.WriteElementString("HideHeading", (info.Format == ReportFormat.PDF ? HIDE_ELEMENT : string.Empty));
          
            // Report Date
            xmlWriter.WriteElementString("ReportDate", ReportUtils.FormatDate(DateTime.Now));
            // The inspection Date element appears only when a timestamp exists. ReportDate always
            // reflects the time of generation.
            if (info.Timestamp.HasValue)
                xmlWriter.WriteElementString("Date", ReportUtils.FormatDate(info.Timestamp.Value));

            // The EIN is written only in the BT edition, and only when the user details are the
            // concrete UserInfo type that holds that field.
            if (FCProEnvironment.IsBTEdition && info.UserInfo is UserInfo)
                xmlWriter.WriteElementString("CompanyEIN", ((UserInfo)info.UserInfo).EINField.Value);

            // Graphics
            string logoImage = ReportUtils.GetLogoBase64(info.UserInfo.CompanyLogo, 120, 90);
            // The logo element is omitted when the file is missing or cannot be read. It is scaled
            // to fit within 120x90.
            if (logoImage != null)
                xmlWriter.WriteElementString("CompanyLogo", logoImage);

            // File information
            xmlWriter.WriteElementString("FileName", info.FileName);

            // Device Info
            if (info.DeviceInfo != null)
            {
                // Written as a short date in the current culture, not the UI culture that
                // FormatDate uses, so the two can differ.
                if (info.DeviceInfo.CalibrationDate.HasValue)
                    xmlWriter.WriteElementString("CalibrationDate", info.DeviceInfo.CalibrationDate.Value.ToString("d", CultureInfo.CurrentCulture));

                if (info.DeviceInfo.SerialNumber != null)
                    xmlWriter.WriteElementString("SerialNumber", info.DeviceInfo.SerialNumber);

                if (info.DeviceInfo.Model != null)
                    xmlWriter.WriteElementString("DeviceType", info.DeviceInfo.Model);

                // Written only when both parts exist. For example, model "X" with serial "42"
                // gives "X_42".
                if (info.DeviceInfo.Model != null && info.DeviceInfo.SerialNumber != null)
                    xmlWriter.WriteElementString("UniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);
            }

            // Empty text and the value "NA,NA,NA" are both treated as having no GPS data.
            if (!string.IsNullOrWhiteSpace(info.GPSData) && !info.GPSData.Equals("NA,NA,NA"))
                xmlWriter.WriteElementString("GPSData", info.GPSData);

            // Write the UserInfo fields, if specified
            var userFieldIndex = 0;
            // The user section requires both the concrete UserInfo type and the include flag.
            // HasUserInfo tells the template that these fields are present.
            if (info.UserInfo is UserInfo && info.IncludeFCProUserInfo)
            {
                xmlWriter.WriteElementString("HasUserInfo", "TRUE");
                xmlWriter.WriteElementString("CompanyName", info.UserInfo.Company);
                xmlWriter.WriteElementString("Customer", info.UserInfo.Customer);
                xmlWriter.WriteElementString("CompanyLocation", info.UserInfo.Location);
                xmlWriter.WriteElementString("CompanyOperator", info.UserInfo.Operator);
                xmlWriter.WriteElementString("CompanyOperatorID", info.UserInfo.OperatorID);
                xmlWriter.WriteElementString("ConnectorNo", info.UserInfo.ConnectorID);
                xmlWriter.WriteElementString("CompanyAdrress", info.UserInfo.Address);
                xmlWriter.WriteElementString("JobNo", info.UserInfo.JobID);
                xmlWriter.WriteElementString("CableId", info.UserInfo.CableID);
                xmlWriter.WriteElementString("Comments", info.UserInfo.JobComments);

                BaseXMLGenerator.WriteLogoToXml(info.UserInfo, xmlWriter);

                // At most two custom fields are written, as UserField1Name/UserField1Value and
                // UserField2Name/UserField2Value, taken in collection order. The break fires once
                // the index reaches 2.
                foreach (var field in ((UserInfo)info.UserInfo).CustomFields)
                {
                    xmlWriter.WriteElementString(String.Format("UserField{0}Name", userFieldIndex + 1), field.Name);
                    xmlWriter.WriteElementString(String.Format("UserField{0}Value", userFieldIndex + 1), field.Value);
                    userFieldIndex += 1;

                    // only want 2
                    if (userFieldIndex > 1) break;
                }
            }

            // Written whether or not a project name is set, so the template can always find the
            // element.
            xmlWriter.WriteElementString("ProjectName", info.ProjectName);

        }

        /// <summary>
        /// Chooses the font by UI culture name, compared without regard to case. Only "ja-JP" gets
        /// its own font; every other culture gets the quoted default family.
        /// </summary>
        private static void WriteLocalizedFont(XmlTextWriter xmlWriter)
        {
            // Keep consistent with BlazeTestApp, as they are putting reports into reports
            if (Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "ja-jp")
            {
                xmlWriter.WriteElementString("Font", "Meiryo");
            }
            else
            {
                xmlWriter.WriteElementString("Font", "\"Segoe UI\"");
            }
        }

        /// <summary>
        /// Writes one element per map entry, each with its localized text, inside a single Labels
        /// element. The tray/slot label is added after them only when isATTEdition is set.
        /// </summary>
        private static void WriteLocalizedLabels(XmlTextWriter xmlWriter, bool isATTEdition)
        {
            xmlWriter.WriteStartElement("Labels");

            // Get rest of labels
            foreach (var localizedLabel in LocalizedLabelMap)
            {
                // Crappy handling of copywrite label
                if (localizedLabel.Value == "AboutCopyright")
                    xmlWriter.WriteElementString(localizedLabel.Key, String.Format(localizedLabel.Value.Localize(), DateTime.Now.Year.ToString()));
                else
                    xmlWriter.WriteElementString(localizedLabel.Key, localizedLabel.Value.Localize());
            }

            // Get ATT specific labels
            if (isATTEdition)
                xmlWriter.WriteElementString("LBL_TRAY_SLOT", "Tray/Slot".Localize());

            // Closes Labels so that the header elements written after this call become its
            // siblings rather than its children.
            xmlWriter.WriteEndElement();
        }
    }
}
