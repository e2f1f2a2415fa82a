using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Images in the single-fiber report: the company logo's size and a result without its image.
    /// </summary>
    public class ReportImageTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        /// <summary>Width and height of the logo that WriteLogoToXml writes for a logo file of the given size.</summary>
        private Size LogoSize(int width, int height)
        {
            string file = Path.Combine(dir, width + "x" + height + ".png");
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            var text = new StringWriter();
            using (var writer = new XmlTextWriter(text))
            {
                writer.WriteStartElement("Report");
                BaseXMLGenerator.WriteLogoToXml(new UserInfo { CompanyLogo = file }, writer);
                writer.WriteEndElement();
            }
            byte[] png = Convert.FromBase64String((string)XElement.Parse(text.ToString()).Element("CompanyLogo"));
            using (var logo = new Bitmap(new MemoryStream(png)))
            {
                return logo.Size;
            }
        }

        [Fact]
        public void LargeLogoKeepsItsShapeWithin120By90()
        {
            Assert.Equal(new Size(120, 60), LogoSize(200, 100));
            Assert.Equal(new Size(45, 90), LogoSize(100, 200));
            Assert.Equal(new Size(94, 89), LogoSize(100, 95));
        }

        [Fact]
        public void HtmlReportIsWrittenForAResultWithoutItsHighMagImage()
        {
            var report = new InspectionReport { CombinedInspectionResult = InspectionTests.Inspect(dir), UserInfo = new UserInfo() };
            // As a result read back without its high mag image: no image and no stored overlay image.
            ((EventWaitHandle)report.CombinedInspectionResult.AuxInfo.Get("SerializeImagesWaitHandle")).WaitOne();
            report.CombinedInspectionResult.HighMagResult.Image = null;
            report.CombinedInspectionResult.AuxInfoPersistent.Remove("HighMagImageWithOverlayBase64");

            FCProCore.App.SaveInspectionReport(report, Path.Combine(dir, "fiber 1.html"), ReportFormat.HTML, false);

            Assert.Contains("PASS", File.ReadAllText(Path.Combine(dir, "fiber 1.html")));
        }
    }
}
