/*
 * Produces an MPO connector report file. MPOReportDataGenerator gathers the data, then the engine
 * sets the report name, JSON data and extra connector comments. MPODocReportGenerator writes a
 * .docx beside the target file. That document is converted either to HTML, post-processed in
 * place, or to PDF with a JSON attachment and an optional password. Result must be set before
 * GenerateReport is called.
 */
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.SmartClassFiber;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf;

namespace EVTARA.FIT.FiberChek.Reporting
{
    public class MPOReportEngine : ReportEngineBase
    {
        private MPODocReportGenerator _docGenerator;
        private MPOReportDataGenerator _dataGenerator;

        public MPOReportEngine() {
            _docGenerator = new MPODocReportGenerator();
            _dataGenerator = new MPOReportDataGenerator();
        }

        public IConnectorTest Result { get; set; }
        public string JSONData { get; set; }
        public string ConnectorComments { get; set; }

        #region ReportEngineBase
        public override void GenerateReport(string filePath) {
            SetDefaultOptions();
            filePath = SanitizeFilePath(filePath);
            // The temporary document uses the target path with a docx extension; for example,
            // report.html gives report.docx.
            string tempDocFile = Path.ChangeExtension(filePath, "docx");

            ReportData reportData = _dataGenerator.Generate(Result, UserInfo, DeviceInfo, Options);

            // This replaces the empty report name placeholder. FixVariableFields uses a constant
            // name but keeps the real extension.
            string reportName = Path.GetFileName(filePath);
            if (Options.AuxInfo.GetBool("FixVariableFields")) {
                reportName = ("ReportName" + Path.GetExtension(filePath));
            }
            reportData.Strings["report_name_value"] = reportName;
            reportData.Strings["JSONData"] = JSONData;
            // Connector comments are appended after the job and result comments on a new line.
            if (!ConnectorComments.IsNullOrWhiteSpace()) {
                var strings = reportData.Strings;
                strings["comments_value"] = strings["comments_value"] + "\r\n" + ConnectorComments;
            }
            _docGenerator.GenerateReportDoc(reportData, tempDocFile, Options);

            if (Options.Format == ReportFormat.HTML) {
                DocIOUtils.ConvertDocToHtml(tempDocFile);
                // Input and output are the same path, so the HTML file is read and then
                // overwritten.
                HtmlPostProcessor.TransformHtml(reportData, filePath, filePath, Options);
            } else {
                int pdfJpgQuality = 0;
                var compressionLevel = PdfCompressionLevel.Normal;
                if (Options.AuxInfo.HasProperty("PDFJPGQuality")) {
                    pdfJpgQuality = Options.AuxInfo.GetInt32("PDFJPGQuality");
                }
                if (Options.AuxInfo.HasProperty("PDFCompressionLevel")) {
                    compressionLevel = (PdfCompressionLevel) Options.AuxInfo.Get("PDFCompressionLevel");
                }
                PdfFontEmbedding fontEmbedding = (PdfFontEmbedding) Options.AuxInfo.Get("PdfFontEmbedding");
                // The PDF is written next to the docx with a pdf extension.
                string tempPdfFile = Path.ChangeExtension(tempDocFile, "pdf");
                if (Options.AuxInfo.GetBool("IsolatePdfConversion")) {
                    DocIOUtilsIsolator.ConvertDocToPDF(tempDocFile, tempPdfFile, pdfJpgQuality, compressionLevel, fontEmbedding);
                } else {
                    DocIOUtils.ConvertDocToPDF(tempDocFile, tempPdfFile, pdfJpgQuality, compressionLevel, fontEmbedding);
                }
                byte[] jsonBytes = null;
                // Blank JSON passes a null attachment payload.
                if (!JSONData.IsNullOrWhiteSpace()) {
                    jsonBytes = System.Text.Encoding.UTF8.GetBytes(JSONData);
                }
                AddPdfAttachmentAndPassword(tempPdfFile, "JSONData", jsonBytes, Options.PDFPassword);
            }
            // The intermediate docx is removed unless KeepDocFile is set.
            if (!Options.AuxInfo.GetBool("KeepDocFile")) {
                File.Delete(tempDocFile);
            }
        }
        #endregion
    }
}
