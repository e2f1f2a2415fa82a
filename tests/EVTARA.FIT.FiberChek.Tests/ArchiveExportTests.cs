/*
 * Tests the archive export. Each test writes HTML report pages, whose sXmlDataIsland script
 * variable holds inspection XML, into a fresh data folder. It then runs
 * ArchiveExtractor.ExtractArchives in one export mode and opens the workbook with EPPlus to check
 * cells. The modes covered are pass/fail data, complete data with particle and scratch statistics,
 * and per-report data; one test expects an export to a folder that does not exist to throw.
 */
using System.IO;
using System.Linq;
using EVTARA.FIT.FiberChek.Archive;
using OfficeOpenXml;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Export of a folder of archived HTML reports (their XML data island) to an .xlsx workbook.
    /// </summary>
    public class ArchiveExportTests
    {
        [Fact]
        public void ExportsPassFailOfEachReportToXlsx()
        {
            string dir = CoreDatabaseTests.NewDataFolder();
            // The island is a double-quoted script string, so its attribute quotes are escaped
            // with backslashes inside the C# literal.
            File.WriteAllLines(Path.Combine(dir, "fiber 1.html"), new[]
            {
                "<html><script>",
                "var sXmlDataIsland = \"<InspectionSummary Version=\\\"1.0\\\"><InspectionResult>PASS</InspectionResult></InspectionSummary>\";",
                "</script></html>"
            });
            // A page with no data island; row 3 staying empty shows it adds no row.
            File.WriteAllText(Path.Combine(dir, "notes.html"), "<html>no data</html>");
            string xlsx = Path.Combine(dir, "export.xlsx");

            ArchiveExtractor.ExtractArchives(ExtractArchiveType.EA_PassFailData, dir, xlsx);

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                Assert.Equal("File Name", sheet.Cells[1, 1].Text);
                // Row 1 holds headers, so the only report lands on row 2, named without its .html
                // extension.
                Assert.Equal("fiber 1", sheet.Cells[2, 1].Text);
                Assert.Equal("PASS", sheet.Cells[2, 2].Text);
                Assert.Equal("", sheet.Cells[3, 1].Text);
            }
        }

        [Fact]
        public void CompleteExportGivesMeanAndSdOfParticleDiametersAndScratchWidths()
        {
            string dir = CoreDatabaseTests.NewDataFolder();
            // Particle diameters 2 and 4 give mean 3 and SD 1, and scratch widths 1 and 3 give
            // mean 2 and SD 1. A sample SD would be about 1.414 for both, so the expected 1.0
            // matches the population form.
            WriteReport(dir, "fiber 1", "<RawInspectionResult>"
                + "<Scratches><Scratch><WidthUM>1</WidthUM></Scratch><Scratch><WidthUM>3</WidthUM></Scratch></Scratches>"
                + "<Particles><Particle><DiameterUM>2</DiameterUM></Particle><Particle><DiameterUM>4</DiameterUM></Particle></Particles>"
                + "</RawInspectionResult>");
            string xlsx = Path.Combine(dir, "export.xlsx");

            ArchiveExtractor.ExtractArchives(ExtractArchiveType.EA_CompleteData, dir, xlsx);

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                Assert.Equal(3.0, sheet.Cells[2, 6].Value); // Particle Diameter (Mean)
                Assert.Equal(1.0, sheet.Cells[2, 7].Value); // Particle Diameter (SD)
                Assert.Equal(2.0, sheet.Cells[2, 10].Value); // Scratch Width (Mean)
                Assert.Equal(1.0, sheet.Cells[2, 11].Value); // Scratch Width (SD)
            }
        }

        [Fact]
        public void CompleteExportThatCannotBeSavedFails()
        {
            string dir = CoreDatabaseTests.NewDataFolder();
            WriteReport(dir, "fiber 1", "<RawInspectionResult><Scratches /><Particles /></RawInspectionResult>");

            // The folder named missing is never created, so saving the workbook fails; ThrowsAny
            // accepts any exception type.
            Assert.ThrowsAny<System.Exception>(() => ArchiveExtractor.ExtractArchives(ExtractArchiveType.EA_CompleteData, dir, Path.Combine(dir, "missing", "export.xlsx")));
        }

        [Fact]
        public void ReportExportGivesEachReportWithoutZonesItsOwnRow()
        {
            string dir = CoreDatabaseTests.NewDataFolder();
            // Both reports carry identical data and no zones, yet each must get a row of its own.
            WriteReport(dir, "fiber 1", "<RawInspectionResult><CoreDiameterUM>9</CoreDiameterUM></RawInspectionResult>");
            WriteReport(dir, "fiber 2", "<RawInspectionResult><CoreDiameterUM>9</CoreDiameterUM></RawInspectionResult>");
            string xlsx = Path.Combine(dir, "export.xlsx");

            ArchiveExtractor.ExtractArchives(ExtractArchiveType.EA_ReportData, dir, xlsx);

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                // The order of the two rows is not fixed, so the names are sorted before
                // comparing.
                Assert.Equal(new[] { "fiber 1", "fiber 2" }, new[] { sheet.Cells[2, 1].Text, sheet.Cells[3, 1].Text }.OrderBy(name => name));
            }
        }

        /// <summary>
        /// A report page whose data island holds a passing inspection with no zones and the given raw result.
        /// </summary>
        private static void WriteReport(string dir, string name, string rawResult)
        {
            // Single quotes around the script string let the XML go in without escaping; rawResult
            // follows DetailedInspectionResult inside InspectionSummary.
            File.WriteAllLines(Path.Combine(dir, name + ".html"), new[]
            {
                "var sXmlDataIsland = '<InspectionSummary><InspectionResult>PASS</InspectionResult>"
                    + "<DetailedInspectionResult><InspectionZones /></DetailedInspectionResult>" + rawResult + "</InspectionSummary>';"
            });
        }
    }
}
