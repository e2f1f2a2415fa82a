using System.IO;
using EVTARA.FIT.FiberChek.Archive;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Reporting;
using EVTARA.FIT.SmartClassFiber;
using OfficeOpenXml;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// The complete archive export of a folder holding an HTML report of the DocIO engine (its data island is in the report's script).
    /// </summary>
    public class SavedReportArchiveTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        [Fact]
        public void SavedReportIsExportedWithItsZoneStatisticsOnEveryExport()
        {
            var engine = new SingleFiberReportEngine { Result = new FiberInspection(InspectionTests.Inspect(dir)), UserInfo = new UserInfo() };
            engine.DeviceInfo = new SCFDeviceInfo { Model = "P5000i", SerialNumber = "A123", FirmwareVersion = new System.Version(1, 2) };
            engine.Options.Language = engine.Options.Culture = new System.Globalization.CultureInfo("en-US");
            engine.GenerateReport(Path.Combine(dir, "fiber 1.html"));
            string xlsx = Path.Combine(dir, "archive.xlsx");

            for (int export = 0; export < 2; export++)
            {
                ArchiveExtractor.ExtractArchives(ExtractArchiveType.EA_CompleteData, dir, xlsx);

                using (var package = new ExcelPackage(new FileInfo(xlsx)))
                {
                    ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                    Assert.Equal("1", sheet.Cells[2, 1].Text); // Samples
                    Assert.Equal("fiber 1", sheet.Cells[4, 1].Text);
                    Assert.Equal("PASS", sheet.Cells[4, 4].Text);
                    Assert.EndsWith("Particle Count (Mean)", sheet.Cells[1, 12].Text);
                    Assert.Equal("0", sheet.Cells[2, 12].Text);
                }
            }
        }
    }
}
