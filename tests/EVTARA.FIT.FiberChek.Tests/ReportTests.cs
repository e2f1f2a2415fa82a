/*
 * Produces inspection reports and checks their output, mostly from results made by
 * InspectionTests.Inspect. Report XML is decoded as UTF-8, parsed with XElement and checked
 * element by element. HTML, PDF and CSV output is checked as text or by whether the file exists.
 * Other tests cover HTML post-processing of marked blocks, single-fiber reports at one
 * magnification, Tier 1 XML built from a raw ENI field dictionary, and a CSV round trip through
 * FCProRecords.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.FiberChek.Reports.Inspection;
using EVTARA.FIT.FiberChek.Reporting;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Reports of an inspection: the report XML (as the ENI import writes it) and the XSLT report as HTML.
    /// </summary>
    public class ReportTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        [Fact]
        public void InspectionReportIsWrittenAsXmlAndHtml()
        {
            // The job ID is set once here and must reach both the XML JobNo element and the saved
            // HTML.
            var userInfo = new UserInfo();
            userInfo.JobIDField.Value = "JOB-7";
            var report = new InspectionReport { CombinedInspectionResult = InspectionTests.Inspect(dir), UserInfo = userInfo };

            var info = new InspectionReportInfo { Result = report.CombinedInspectionResult, UserInfo = userInfo, IncludeFCProUserInfo = true, FCProAppVersion = FCProEnvironment.AppVersion };
            using (MemoryStream xml = new InspectionReportXmlGenerator().GenerateXml(info))
            {
                // ToArray copies the whole stream whatever its position, so the generator need not
                // rewind it.
                XElement root = XElement.Parse(System.Text.Encoding.UTF8.GetString(xml.ToArray()));
                Assert.Equal("JOB-7", (string)root.Element("JobNo"));
                // "PASS" depends on the inspection from InspectionTests.Inspect passing.
                Assert.Equal("PASS", (string)root.Element("PassFail"));
            }

            // The output name contains a space.
            FCProCore.App.SaveInspectionReport(report, Path.Combine(dir, "fiber 1.html"), ReportFormat.HTML, false);
            string html = File.ReadAllText(Path.Combine(dir, "fiber 1.html"));
            Assert.Contains("JOB-7", html);
            Assert.Contains("PASS", html);
        }

        [Fact]
        public void HtmlReportDropsEveryMarkedBlock()
        {
            string inPath = Path.Combine(dir, "doc.html"), outPath = Path.Combine(dir, "report.html");
            // Two paragraphs begin with an html_delete span. The word "note" appears only in those
            // two, so the DoesNotContain check below proves that both paragraphs went, the second
            // as well as the first, while the unmarked paragraph stays.
            File.WriteAllText(inPath, "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta charset=\"utf-8\" /></head><body>" +
                "<p><span>html_delete</span>first note</p><p>kept text</p><p><span>html_delete</span>second note</p></body></html>");

            HtmlPostProcessor.TransformHtml(new ReportData(), inPath, outPath);

            string html = File.ReadAllText(outPath);
            Assert.Contains("kept text", html);
            Assert.DoesNotContain("note", html);
        }

        [Fact]
        public void InspectionReportXmlOfAHighMagOnlyResultIsWritten()
        {
            CombinedInspectionResult result = InspectionTests.Inspect(dir);
            // With the low-mag result removed, the flags must read "0" for low and "1" for high.
            result.LowMagResult = null;
            var info = new InspectionReportInfo { Result = result, UserInfo = new UserInfo(), FCProAppVersion = FCProEnvironment.AppVersion };
            using (MemoryStream xml = new InspectionReportXmlGenerator().GenerateXml(info))
            {
                XElement root = XElement.Parse(System.Text.Encoding.UTF8.GetString(xml.ToArray()));
                Assert.Equal("0", (string)root.Element("HasLowMagImage"));
                Assert.Equal("1", (string)root.Element("HasHighMagImage"));
            }
        }

        [Fact]
        public void SingleFiberReportOfAnInspectionAtOneMagnificationIsWritten()
        {
            // These are two separate inspections, each stripped of one magnification. One is
            // written as PDF and the other as HTML with the en-US culture for both language and
            // formatting.
            CombinedInspectionResult highOnly = InspectionTests.Inspect(dir), lowOnly = InspectionTests.Inspect(dir);
            highOnly.LowMagResult = null;
            lowOnly.HighMagResult = null;
            var device = new SmartClassFiber.SCFDeviceInfo { Model = "P5000i", SerialNumber = "A123", FirmwareVersion = new System.Version(1, 2) };

            var engine = new SingleFiberReportEngine { Result = new FiberInspection(highOnly), UserInfo = new UserInfo(), DeviceInfo = device };
            engine.Options.Format = ReportFormat.PDF;
            engine.GenerateReport(Path.Combine(dir, "high.pdf"));
            engine = new SingleFiberReportEngine { Result = new FiberInspection(lowOnly), UserInfo = new UserInfo(), DeviceInfo = device };
            engine.Options.Format = ReportFormat.HTML;
            engine.Options.Language = engine.Options.Culture = new System.Globalization.CultureInfo("en-US");
            engine.GenerateReport(Path.Combine(dir, "low.html"));

            Assert.True(File.Exists(Path.Combine(dir, "high.pdf")));
            string html = File.ReadAllText(Path.Combine(dir, "low.html"));
            // The low-only HTML has exactly one image block: Image_0 is present and Image_1 is
            // absent.
            Assert.Contains("id=\"Image_0\"", html);
            Assert.DoesNotContain("id=\"Image_1\"", html);
        }

        [Fact]
        public void Tier1ReportXmlGivesTheReferenceOfEachDirectionAsAbsolutePowerPlusLoss()
        {
            // Each value is a number followed by ",1". Fiber 1 is measured left-to-right and fiber
            // 2 right-to-left. The expected reference is absolute power plus loss: -20.50 + 1.25 =
            // -19.25 for F1/LR and -20.00 + 0.75 = -19.25 for F2/RL. The margin fields (1.75,
            // 2.25) play no part in it.
            var fields = new System.Collections.Generic.Dictionary<string, string>
            {
                { "/TEST_STP_LIST", "{\"Direction\",\"Uni\"},{\"MeasType\",\"Standard\"}" },
                { "/POW_DB_LR_FIB1_WLEN", "1.25,1" }, { "/POW_DBM_LR_FIB1_WLEN", "-20.50,1" }, { "/POW_THRS_EVAL_MRGN_LR_FIB1_WLEN", "1.75,1" },
                { "/POW_DB_RL_FIB2_WLEN", "0.75,1" }, { "/POW_DBM_RL_FIB2_WLEN", "-20.00,1" }, { "/POW_THRS_EVAL_MRGN_RL_FIB2_WLEN", "2.25,1" },
            };
            var info = new Reports.ENI.Tier1ReportInfo { Measurement = new ENI.Tier1Measurement(new ENI.TIER1.WavelengthResult(fields, "Fiber1")), UserInfo = new UserInfo(), DeviceInfo = new Devices.DeviceInfo() };
            using (MemoryStream xml = new Reports.ENI.Tier1ReportXmlGenerator().GenerateXml(info))
            {
                XElement wave = XElement.Parse(System.Text.Encoding.UTF8.GetString(xml.ToArray())).Element("Tier1Wavelengths").Element("Wave1");
                Assert.Equal("-19.25", (string)wave.Element("F1").Element("LR").Element("Reference"));
                Assert.Equal("-19.25", (string)wave.Element("F2").Element("RL").Element("Reference"));
            }
        }

        [Fact]
        public void RecordsCsvReadsBackAValueHoldingTheFieldSeparator()
        {
            var table = new DataTable();
            // The separator comes from the table's extended properties. The Notes value contains
            // that comma, so it must come back as one field and the table must keep exactly two
            // columns.
            table.ExtendedProperties["FieldSeparator"] = ",";
            table.Columns.Add("Notes");
            table.Columns.Add("Reading");
            table.Rows.Add("patch panel 3, port 7", "-12.50");

            DataTable read = FCProRecords.CSVToDataTable(FCProRecords.DataTableToCSVFile(table, false).ToArray());

            Assert.Equal(2, read.Columns.Count);
            Assert.Equal("patch panel 3, port 7", read.Rows[0]["Notes"]);
            // The reading is compared as text, so "-12.50" keeps its trailing zero.
            Assert.Equal("-12.50", read.Rows[0]["Reading"]);
        }
    }
}
