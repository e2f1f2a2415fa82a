using System.IO;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Reports.Inspection;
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
            var userInfo = new UserInfo();
            userInfo.JobIDField.Value = "JOB-7";
            var report = new InspectionReport { CombinedInspectionResult = InspectionTests.Inspect(dir), UserInfo = userInfo };

            var info = new InspectionReportInfo { Result = report.CombinedInspectionResult, UserInfo = userInfo, IncludeFCProUserInfo = true, FCProAppVersion = FCProEnvironment.AppVersion };
            using (MemoryStream xml = new InspectionReportXmlGenerator().GenerateXml(info))
            {
                XElement root = XElement.Parse(System.Text.Encoding.UTF8.GetString(xml.ToArray()));
                Assert.Equal("JOB-7", (string)root.Element("JobNo"));
                Assert.Equal("PASS", (string)root.Element("PassFail"));
            }

            FCProCore.App.SaveInspectionReport(report, Path.Combine(dir, "fiber 1.html"), ReportFormat.HTML, false);
            string html = File.ReadAllText(Path.Combine(dir, "fiber 1.html"));
            Assert.Contains("JOB-7", html);
            Assert.Contains("PASS", html);
        }
    }
}
