/*
 * Turns OPM report data into HTML by generating XML with OpmReportXmlGenerator and applying the
 * XSLT at XsltTemplatePath. PDF output writes that HTML next to the target and converts it, then
 * can reopen the PDF to add password protection.
 */
using System;
using System.IO;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Reports
{
    public class OpmReportGenerator
    {
     
        public String XsltTemplatePath { get; set; }

        public void GenerateHtml(Stream output, IOpmReportInfo info)
        {
            var generator = new OpmReportXmlGenerator();
         

            using (var stream = generator.GenerateXml(info))
            {
                using (var transformed = ReportUtils.TransformToHtml(stream, XsltTemplatePath))
                {
                    // UTF-8 byte order mark ahead of the HTML.
                    output.WriteByte(0xef);
                    output.WriteByte(0xbb);
                    output.WriteByte(0xbf);
                    transformed.WriteTo(output);
                }
            }
        }

        public void GenerateHtml(string outputFile, IOpmReportInfo info)
        {
            using (FileStream s = File.Open(outputFile, FileMode.Create))
            {
                GenerateHtml(s, info);
            }
        }

        public void GeneratePDF(String outputFile, IOpmReportInfo info)
        {
            // Both paths share the output's base name, so report.pdf gets a report.html beside it,
            // and the HTML is deleted only when the PDF was produced.
            String tempHtmlFile = Path.ChangeExtension(outputFile, "html");
            String tempPdfFile = Path.ChangeExtension(outputFile, "pdf");
            GenerateHtml(tempHtmlFile, info);
            ReportUtils.SaveHtmlAsPDF(tempHtmlFile, tempPdfFile, info.JSONData);
            if (File.Exists(tempPdfFile))
            {
                File.Delete(tempHtmlFile);
            }

            // The PDF is reopened and saved again when a password or JSON data is present; only a
            // password adds security settings.
            if (!String.IsNullOrEmpty(info.PDFPassword) || !String.IsNullOrEmpty(info.JSONData))
            {
                var pdfForEncryption = new Syncfusion.Pdf.Parsing.PdfLoadedDocument(tempPdfFile);
                if (!String.IsNullOrEmpty(info.PDFPassword))
                {
                    // Only an owner password is set, with 256-bit AES, so the file opens without a
                    // password while readers are granted printing, full-quality printing and
                    // content copying.
                    Syncfusion.Pdf.Security.PdfSecurity securityObject = pdfForEncryption.Security;
                    securityObject.KeySize = Syncfusion.Pdf.Security.PdfEncryptionKeySize.Key256Bit;
                    securityObject.Algorithm = Syncfusion.Pdf.Security.PdfEncryptionAlgorithm.AES;
                    securityObject.OwnerPassword = info.PDFPassword;
                    securityObject.Permissions = Syncfusion.Pdf.Security.PdfPermissionsFlags.Print
                                                 | Syncfusion.Pdf.Security.PdfPermissionsFlags.CopyContent
                                                 | Syncfusion.Pdf.Security.PdfPermissionsFlags.AccessibilityCopyContent
                                                 | Syncfusion.Pdf.Security.PdfPermissionsFlags.FullQualityPrint;
                }
                pdfForEncryption.Save(tempPdfFile);
                pdfForEncryption.Close(true);
            }
        }
    }
}
