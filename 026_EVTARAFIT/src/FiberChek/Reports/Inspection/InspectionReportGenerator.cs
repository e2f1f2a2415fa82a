using System.IO;
using System.Xml.Serialization;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;

namespace EVTARA.FIT.FiberChek.Reports.Inspection {
    /// <summary>
    /// A utility class to help generated inspection reports in the form of HTML and PDF.
    /// HTML is the most-common usage - the XML element values are set by the report
    /// info object then transformed to HTML by applying an XSLT template file.
    /// This is better than outputting directly to the HTML file for two reasons:
    ///  * Lets us do more manipulation of the document prior to transforming (e.g. language localized XML).
    ///  * Allows for an absolute path to the XSLT template file, so we don't have
    ///    to worry about files of the specific name being located in the current
    ///    working directory of the active process.
    /// </summary>
    public class InspectionReportGenerator {
        public string XsltTemplatePath { get; set; }

        /// <summary>
        /// A UTF-8 BOM is written before the HTML so browsers detect the encoding. The output
        /// stream is left open.
        /// </summary>
        public void GenerateHtml(Stream output, IInspectionReportInfo info) {
            var xmlGenerator = new InspectionReportXmlGenerator();
            using (var xmlStream = xmlGenerator.GenerateXml(info)) {
                using (var resultStream = ReportUtils.TransformToHtml(xmlStream, XsltTemplatePath)) {
                    // UTF8 BOM
                    output.WriteByte((byte)0xEF);
                    output.WriteByte(0xBB);
                    output.WriteByte(0xBF);

                    // WriteTo copies the whole buffer no matter where the stream's position is.
                    resultStream.WriteTo(output);
                }
            }
        }

        /// <summary>
        /// Generates an HTML report file using the specified report information.
        /// </summary>
        /// <param name="outputFile">The file to write into - the contents will be overwritten.</param>
        /// <param name="info">The report data to write into the report.</param>
        public void GenerateHtml(string outputFile, IInspectionReportInfo info) {
            // File.Create truncates any existing file.
            using (var fileStream = File.Create(outputFile)) {
                GenerateHtml(fileStream, info);
            }
        }

        /// <summary>
        /// Generates a PDF report file using the specified report information.
        /// A temporary HTML file is created then deleted.
        /// </summary>
        /// <param name="outputFile">The output PDF file to write to.</param>
        /// <param name="info">The report information to use.</param>
        public void GeneratePDF(string outputFile, IInspectionReportInfo info) {
            // The output is normalized to a ".pdf" extension, and the temporary HTML file sits
            // beside it with the same base name.
            var htmlFile = Path.ChangeExtension(outputFile, "html");
            var pdfFile = Path.ChangeExtension(outputFile, "pdf");
            GenerateHtml(htmlFile, info);

            ReportUtils.SaveHtmlAsPDF(htmlFile, pdfFile, info.JSONData);
            //If PDF file convertion succeeds delete the temporary html file.
            if (File.Exists(pdfFile)) {
                File.Delete(htmlFile);
            }
            // The PDF is reloaded and saved again when JSONData is set, even without a password.
            if (!string.IsNullOrEmpty(info.PDFPassword) || !string.IsNullOrEmpty(info.JSONData)) {
                //Loading PDF document
                PdfLoadedDocument loadedDocument = new PdfLoadedDocument(pdfFile);

                //Adding owner password if specified.
                if (!string.IsNullOrEmpty(info.PDFPassword)) {
                    PdfSecurity security = loadedDocument.Security;
                    // Only an owner password is set, so the document opens without a prompt; the
                    // permissions limit what can be done without the owner password.
                    security.KeySize = PdfEncryptionKeySize.Key256Bit;
                    security.Algorithm = PdfEncryptionAlgorithm.AES;
                    security.OwnerPassword = info.PDFPassword;
                    security.Permissions = PdfPermissionsFlags.Print | PdfPermissionsFlags.CopyContent
                        | PdfPermissionsFlags.AccessibilityCopyContent | PdfPermissionsFlags.FullQualityPrint;
                }

                //Save and Close the loaded document.
                loadedDocument.Save(pdfFile);
                // Close(true) releases the document and its resources after saving.
                loadedDocument.Close(true);
            }
        }
    }
}
