/*
 * Builds a single-fiber report from a real inspection result and checks the files it writes. The
 * KeepDocFile option leaves the DOCX beside the PDF under the same base name. The DOCX text must
 * show the job ID with no placeholder left, and the PDF is checked only by its header. A second
 * test passes an inspection that carries an error code and checks that a PDF is still written.
 */
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Reporting;
using EVTARA.FIT.SmartClassFiber;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// The DocIO template report of one fiber (ReportTemplates/SingleFiber.docx) as DOCX and as PDF.
    /// </summary>
    public class DocReportTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        [Fact]
        public void SingleFiberReportIsWrittenAsDocxAndPdf()
        {
            var userInfo = new UserInfo();
            // This job ID is the value that the DOCX text check looks for later.
            userInfo.JobIDField.Value = "JOB-9";
            var engine = new SingleFiberReportEngine { Result = new FiberInspection(InspectionTests.Inspect(dir)), UserInfo = userInfo };
            engine.DeviceInfo = new SCFDeviceInfo { Model = "P5000i", SerialNumber = "A123", FirmwareVersion = new System.Version(1, 2) };
            engine.Options.Format = ReportFormat.PDF;
            // Keeps the DOCX as "fiber 1.docx" so its text can be read back below.
            engine.Options.AuxInfo.Set("KeepDocFile", true);

            engine.GenerateReport(Path.Combine(dir, "fiber 1.pdf"));

            using (WordprocessingDocument docx = WordprocessingDocument.Open(Path.Combine(dir, "fiber 1.docx"), false))
            {
                string text = docx.MainDocumentPart.Document.Body.InnerText;
                Assert.Contains("JOB-9", text);
                // No unreplaced template placeholder may remain in the text.
                Assert.DoesNotContain("<job_id_value>", text);
            }
            byte[] pdf = File.ReadAllBytes(Path.Combine(dir, "fiber 1.pdf"));
            // A PDF file begins with the ASCII bytes %PDF.
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        }

        [Fact]
        public void SingleFiberReportOfAnUnevaluatedInspectionIsWritten()
        {
            CombinedInspectionResult result = InspectionTests.Inspect(dir);
            result.InspectionCode = ErrorCode.Inspection_FindHole; // no pass/fail verdict
            // An empty UserInfo checks that blank fields do not stop the report from being
            // written.
            var engine = new SingleFiberReportEngine { Result = new FiberInspection(result), UserInfo = new UserInfo() };
            engine.DeviceInfo = new SCFDeviceInfo { Model = "P5000i", SerialNumber = "A123", FirmwareVersion = new System.Version(1, 2) };
            engine.Options.Format = ReportFormat.PDF;

            engine.GenerateReport(Path.Combine(dir, "fiber 2.pdf"));

            Assert.True(File.Exists(Path.Combine(dir, "fiber 2.pdf")));
        }
    }
}
