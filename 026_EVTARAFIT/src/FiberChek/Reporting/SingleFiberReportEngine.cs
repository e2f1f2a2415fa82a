/*
 * Produces a single-fiber report file from Result, UserInfo, DeviceInfo and Options.
 * GenerateReport builds ReportData and writes a .docx beside the target path. It then either
 * converts that file to HTML and post-processes it, or converts it to PDF, removes the blank last
 * page, and adds attachments and a password. Result must be set before GenerateReport is called.
 * SetDefaultOptions runs first, so the PDF defaults already exist when the data generator reads
 * JPGQuality.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using Syncfusion.Pdf;

namespace EVTARA.FIT.FiberChek.Reporting
{
    public class SingleFiberReportEngine : ReportEngineBase
    {
        public SingleFiberReportEngine()
        {
            _docGenerator = new SingleFiberDocReportGenerator();
            _dataGenerator = new SingleFiberReportDataGenerator();
        }

        /// <summary>
        /// Each engine owns one doc generator and one data generator, created in the constructor.
        /// </summary>
        private SingleFiberDocReportGenerator _docGenerator;
        private SingleFiberReportDataGenerator _dataGenerator;


        public Measurement.IFiberInspection Result
        {
            get; set;
        }


        public override void GenerateReport(string filePath)
        {
            SetDefaultOptions();

            // The path is sanitized before the doc path is derived from it, so the intermediate
            // file and the final file share a name, e.g. report.pdf gives report.docx.
            filePath = SanitizeFilePath(filePath);

            string docPath = Path.ChangeExtension(filePath, "docx");

            PerfTimer.Start("Gen report data");
            ReportData reportData = _dataGenerator.Generate(Result, UserInfo, DeviceInfo, Options);
            PerfTimer.Stop("Gen report data");

            string fileName = Path.GetFileName(filePath);
            if (Options.AuxInfo.GetBool("FixVariableFields"))
            {
                fileName = "ReportName" + Path.GetExtension(filePath);
            }

            // Replaces the empty value set by the data generator; fixed-field mode uses
            // "ReportName" plus the real extension.
            reportData.Strings["report_name_value"] = fileName;

            PerfTimer.Start("Gen report doc");

            _docGenerator.GenerateReportDoc(reportData, docPath, Options);

            PerfTimer.Stop("Gen report doc");

            if (Options.Format == ReportFormat.HTML)
            {
                PerfTimer.Start("Convert doc to html");
                DocIOUtils.ConvertDocToHtml(docPath);
                PerfTimer.Stop("Convert doc to html");

                PerfTimer.Start("Transform html");
                // Source and destination are the same path, so the HTML is transformed in place.
                HtmlPostProcessor.TransformHtml(reportData, filePath, filePath, Options);
                PerfTimer.Stop("Transform html");
            }
            else
            {
                // PDFJPGQuality is separate from JPGQuality: it applies to the PDF conversion, and
                // 0 is kept when it is not set.
                int jpgQuality = 0;
                PdfCompressionLevel compressionLevel = PdfCompressionLevel.Normal;

                if (Options.AuxInfo.HasProperty("PDFJPGQuality"))
                {
                    jpgQuality = Options.AuxInfo.GetInt32("PDFJPGQuality");
                }

                if (Options.AuxInfo.HasProperty("PDFCompressionLevel"))
                {
                    compressionLevel = (PdfCompressionLevel)Options.AuxInfo.Get("PDFCompressionLevel");
                }

                // Read without a HasProperty check, so the key must already be present in AuxInfo.
                PdfFontEmbedding fontEmbedding = (PdfFontEmbedding)Options.AuxInfo.Get("PdfFontEmbedding");

                string pdfPath = Path.ChangeExtension(docPath, "pdf");
                // IsolatePdfConversion selects the separate converter; only the in-process
                // conversion is timed.
                if (Options.AuxInfo.GetBool("IsolatePdfConversion"))
                {
                    DocIOUtilsIsolator.ConvertDocToPDF(docPath, pdfPath, jpgQuality, compressionLevel, fontEmbedding);
                }
                else
                {
                    PerfTimer.Start("Convert doc to pdf");
                    DocIOUtils.ConvertDocToPDF(docPath, pdfPath, jpgQuality, compressionLevel, fontEmbedding);
                    PerfTimer.Stop("Convert doc to pdf");
                }

                // Only non-blank JSON and debug text are attached, under the names JSONData and
                // DebugInfo.txt.
                var attachments = new Dictionary<string, byte[]>();

                string jsonData;
                if (reportData.Strings.TryGetValue("JSONData", out jsonData) && !MiscUtils.IsNullOrWhiteSpace(jsonData))
                {
                    attachments.Add("JSONData", System.Text.Encoding.UTF8.GetBytes(jsonData));
                }

                string debugInfo;
                if (reportData.Strings.TryGetValue("DebugInfo", out debugInfo) && !MiscUtils.IsNullOrWhiteSpace(debugInfo))
                {
                    attachments.Add("DebugInfo.txt", System.Text.Encoding.UTF8.GetBytes(debugInfo));
                }

                // Blank-page removal runs before the attachment and password step, so it never
                // reopens a password-protected file.
                if (!Options.AuxInfo.GetBool("DontRemoveBlankPage"))
                {
                    //Remove the blank page at the end of the report
                    PerfTimer.Start("Remove pdf blank page");
                    DocIOUtils.RemovePdfBlankLastPage(pdfPath);
                    PerfTimer.Stop("Remove pdf blank page");
                }

                PerfTimer.Start("Add pdf attachment");
                // The password is applied last, after the page removal and together with the
                // attachments.
                AddPdfAttachmentAndPassword(pdfPath, attachments, Options.PDFPassword);
                PerfTimer.Stop("Add pdf attachment");
            }

            //Cleanup residual files
            if (!Options.AuxInfo.GetBool("KeepDocFile"))
            {
                // The intermediate .docx is deleted for both formats unless KeepDocFile is set.
                File.Delete(docPath);
            }

            if (Options.SaveSupportFiles)
            {
                SaveSupportFiles(Result.Inspection, filePath);
            }
        }

        /// <summary>
        /// For PDF only, JPGQuality is set to 0 and compression to BelowNormal, each only when the
        /// caller left it unset. The base defaults are applied afterwards.
        /// </summary>
        protected override void SetDefaultOptions()
        {
            if (Options.Format == ReportFormat.PDF)
            {
                if (!Options.AuxInfo.HasProperty("JPGQuality"))
                {
                    Options.AuxInfo.Set("JPGQuality", 0);
                }

                if (!Options.AuxInfo.HasProperty("PDFCompressionLevel"))
                {
                    Options.AuxInfo.Set("PDFCompressionLevel", PdfCompressionLevel.BelowNormal);
                }
            }

            base.SetDefaultOptions();
        }
    }
}
