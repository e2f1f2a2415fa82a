/*
 * Turns HTML report files into PDF by running the external wkhtmltopdf program, and edits existing
 * PDFs through Syncfusion to add a file attachment or owner-password encryption. Both HTML paths
 * build one argument line and hand it to CreatePDF. CreatePDF starts the program in a chosen
 * working folder, writes that line to its standard input and waits up to about 100 seconds.
 * Callers then check that the PDF file exists and throw if it does not. Instance members are
 * reached through the single Current instance, since the constructor is private; the conversion
 * methods themselves are static.
 */
using System;
using System.Diagnostics;
using System.IO;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using System.Text;
using System.Collections.Generic;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek
{
    public class PDFEngine : IPDFEngine
    {
        private static ILogger Logger = LoggingService.GetLogger("PDFEngine");

        /// <summary>
        /// The only instance of the class; the private constructor below stops any other from being
        /// made.
        /// </summary>
        public static readonly IPDFEngine Current = new PDFEngine();

        private PDFEngine()
        { }

        /// <summary>
        /// The wkhtmltopdf program that turns HTML into PDF: the environment setting WkHtmlToPdfPath where it is
        /// given (e.g. /usr/bin/wkhtmltopdf), else wkhtmltopdf.exe, found as the system finds programs.
        /// </summary>
        internal static string WkHtmlToPdfPath
        {
            get { return FCProEnvironment.GetString("WkHtmlToPdfPath") ?? "wkhtmltopdf.exe"; }
        }

        public void HtmlToPdf(string htmlFilePath, string pdfFilePath)
        {
            // Delegates to the static single-file overload, so the PDF is first written next to
            // the HTML file and then moved to pdfFilePath.
            SaveHtmlAsPDF(htmlFilePath, pdfFilePath);
        }

        public void AddPdfAttachment(string pdfFilePath, string key, byte[] attachment)
        {
            using (var loadedDocument = new PdfLoadedDocument(pdfFilePath))
            {
                //Creates an attachment
                loadedDocument.CreateAttachment();
                //Adds an attachment to the document.
                loadedDocument.Attachments.Add(new Syncfusion.Pdf.Interactive.PdfAttachment(key, attachment));
                // Saves over the same file it was loaded from, so the attachment is added in place
                // and no second copy is written.
                loadedDocument.Save(pdfFilePath);
            }

            // Reopens the saved file and traces the first attachment as read back from disk.
            LoadPDFAttachement(pdfFilePath);
        }

        public void LoadPDFAttachement(string filePath)
        {
            using (var loadedDocument = new PdfLoadedDocument(filePath))
            {
                // Decodes the bytes of attachment 0 as UTF-8 text for the trace log; only that one
                // attachment is looked at, whatever the count.
                Logger.Trace("Attachement {0}", UTF8Encoding.UTF8.GetString(loadedDocument.Attachments[0].Data));
            }
        }

        public void AddPdfPassword(string pdfFilePath, string password)
        {
            //Loads an existing PDF file
            PdfLoadedDocument doc = new PdfLoadedDocument(pdfFilePath);

            //Sets the owner password for the document.
            PdfSecurity security = doc.Security;
            // Encrypts with AES at a 256-bit key. Only an owner password is set here, no user
            // password, so the owner password guards whatever the permission flags below do not
            // grant.
            security.KeySize = Syncfusion.Pdf.Security.PdfEncryptionKeySize.Key256Bit;
            security.Algorithm = Syncfusion.Pdf.Security.PdfEncryptionAlgorithm.AES;
            security.OwnerPassword = password;
            // Grants printing at normal and full quality and copying of content, also for
            // accessibility tools; operations not listed are withheld from readers without the
            // owner password.
            security.Permissions = Syncfusion.Pdf.Security.PdfPermissionsFlags.Print | Syncfusion.Pdf.Security.PdfPermissionsFlags.AccessibilityCopyContent
                                    | Syncfusion.Pdf.Security.PdfPermissionsFlags.CopyContent | Syncfusion.Pdf.Security.PdfPermissionsFlags.FullQualityPrint;
            //Saves the document.
            doc.Save(pdfFilePath);
            doc.Close(true);
        }
        /// <summary>
        /// Method to generate a PDF containig all HTML specified in the list
        /// Use only one single html per PDF to allow page breaks. 
        /// </summary>
        /// <param name="reports"></param>
        /// <param name="pdfFilePath"></param>
        public static void SaveHtmlAsPDF(List<string> reports, string pdfFilePath)
        {
            // Temporary ASCII-named copies made below, deleted after the PDF run.
            List<string> tempList = new List<string>();
            // Collects the quoted file names as one space-separated list for the command line.
            StringBuilder sb = new StringBuilder();

            foreach (var report in reports)
            {
                //checking for NonEnglish FilePath
                string htmlFilePath = Path.GetFileName(report);
                string folderPath = Path.GetDirectoryName(report);
                // Round-trips the name through ASCII, where each character outside ASCII turns
                // into '?', so a name such as "Bericht_ä.html" comes back as "Bericht_?.html" and
                // no longer matches.
                string encodedString = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(htmlFilePath));
                if (htmlFilePath != encodedString)
                {
                    // Such a file is copied under a new GUID name with an .html extension in the
                    // same folder, and only that bare name goes on the command line.
                    string uniqueName = Guid.NewGuid().ToString() + ".html";
                    string destinationPath = Path.Combine(folderPath, uniqueName);
                    File.Copy(report, destinationPath);
                    tempList.Add(destinationPath);
                    htmlFilePath = uniqueName;
                }

                // Only the file name is passed, so each HTML file is resolved relative to the
                // working folder, which is the PDF's folder rather than the report's folder.
                sb.AppendFormat("\"{0}\" ", htmlFilePath);
            }

            // Puts -t in front only when more than one report is given. The centre of the footer
            // shows the page and the page total, as in "3/10", and the output name is resolved in
            // the PDF's folder, which is the working folder passed on.
            CreatePDF(String.Format("{0} --footer-center \"[page]/[toPage]\" --disable-smart-shrinking --ignore-load-errors {1} \"{2}\"",
                                     reports.Count > 1 ? "-t" : string.Empty, sb, Path.GetFileName(pdfFilePath)), Path.GetDirectoryName(pdfFilePath));

            // Temporary copies are removed after the run, whether or not a PDF came out.
            foreach (var tempReport in tempList)
            {
                File.Delete(tempReport);
            }

            // Failure is detected only by the output file being absent after the run.
            if (!File.Exists(pdfFilePath))
                throw new Exception(String.Format("Unable to generate PDF file {0}", pdfFilePath));
        }

        /// <summary>
        /// Method to save the specified HTML file as a PDF
        /// </summary>
        /// <param name="htmlFilePath">The path to the HTML file</param>
        /// <param name="pdfFilePath">The path where the PDF file should be saved</param>
        public static void SaveHtmlAsPDF(string htmlFilePath, string pdfFilePath)
        {
            // Gives the path where wkhtmltopdf writes its output. The program runs in the HTML
            // file's folder and gets only the PDF's file name, so C:\r\a.html with D:\out\a.pdf
            // first produces C:\r\a.pdf.
            String defaultPdfPath = Path.Combine(Path.GetDirectoryName(htmlFilePath), Path.GetFileName(pdfFilePath));
            CreatePDF(String.Format("--disable-smart-shrinking --ignore-load-errors \"{0}\" \"{1}\"",
                                     Path.GetFileName(htmlFilePath), Path.GetFileName(pdfFilePath)), Path.GetDirectoryName(htmlFilePath));

            // Moves the result only when the requested path differs, comparing without regard to
            // case. If both paths name the same file, the output is already in place and must not
            // be deleted. The copy overwrites any PDF already at the target.
            if (File.Exists(defaultPdfPath) && String.Compare(defaultPdfPath, pdfFilePath, true) != 0)
            {
                File.Copy(defaultPdfPath, pdfFilePath, true);
                File.Delete(defaultPdfPath);
            }

            if (!File.Exists(pdfFilePath))
                throw new Exception(String.Format("Unable to generate PDF file {0}", pdfFilePath));
        }

        private static void CreatePDF(String argumentList, String workingFolder)
        {
            // wkhtmltopdf gets only the flag that makes it read its real arguments from standard
            // input, so the argument line is written there instead of on the command line.
            var psi = new ProcessStartInfo(WkHtmlToPdfPath, "--read-args-from-stdin");
            psi.WorkingDirectory = workingFolder;
            psi.CreateNoWindow = true;
            // UseShellExecute must be false for the stream redirections below to be allowed.
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;

            // Logs the program and its single command-line flag; the argument list goes to
            // standard input and is not part of psi.Arguments.
            Logger.Debug("Saving HTML as PDF File [{0} {1}]", psi.FileName, psi.Arguments);

            var proc = Process.Start(psi);

            // Disposing the writer closes standard input, which ends the argument list for the
            // program.
            using (StreamWriter sw = proc.StandardInput)
            {
                sw.WriteLine(argumentList);
                sw.Flush();
            }

            // Reads standard error in the background while waiting, so the program cannot stall on
            // a full error pipe.
            var errorTask = proc.StandardError.ReadToEndAsync();
            // Waits in 100 ms steps up to 1000 times, about 100 seconds in all, and leaves as soon
            // as the process exits.
            for (int _sec = 0; _sec < 1000; _sec++)
            {
                if (proc.WaitForExit(100))
                    break;
            }

            // read everything (in case there are some output while waiting) 
            try
            {
                // Reads the error text only once the process has ended, since Result would block
                // until the stream closes.
                if (proc.HasExited)
                    Logger.Debug("Result HTML as PDF File [{0}]", errorTask.Result);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to read standard error", e);
            }

            // A process still running after the wait is killed, which ends the run without waiting
            // any longer.
            if (!proc.HasExited)
                proc.Kill();
        }
    }
}
