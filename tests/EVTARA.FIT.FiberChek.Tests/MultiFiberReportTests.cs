/*
 * Builds a connector result from three synthetic fiber images, each inspected through
 * FCProCore.App.TestFiber, and wraps them with a connector definition parsed from XML. It then
 * fills in the job, connector and device details the report prints. The tests generate PDF and
 * HTML reports. The KeepDocFile option leaves connector.docx next to the PDF, and the tests read
 * it with OpenXml to check the text, the picture titles and the merged table cells. One test
 * appends three missing fibers and clears each high-mag result to get low-magnification-only
 * results.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reporting;
using EVTARA.FIT.SmartClassFiber;
using Xunit;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// The DocIO report of a multi-fiber connector (ReportTemplates/MPOCoverPage.docx and MPOResultsPage.docx).
    /// </summary>
    public class MultiFiberReportTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        /// <summary>A 3-fiber connector inspected through the pipeline, each fiber a 480x640 end face; missing fibers follow them.</summary>
        private MPOReportEngine Engine(ReportFormat format, int missing = 0)
        {
            // Each image is 480 wide and 640 tall with a bright disk of radius 60 at its center,
            // (240, 320).
            var fibers = Enumerable.Range(0, 3).Select(i =>
            {
                var frame = new MicroscopeFrameData { Width = 480, Height = 640, Stride = 480, PixelFormat = PixelFormat.Gray };
                frame.ImageBytes = new byte[480 * 640];
                for (int p = 0; p < frame.ImageBytes.Length; p++)
                {
                    // Pixel p lies in column p % 480 and row p / 480, so p = 153,840 is (240,
                    // 320), the disk center.
                    int dx = p % 480 - 240, dy = p / 480 - 320;
                    frame.ImageBytes[p] = (byte)(dx * dx + dy * dy < 60 * 60 ? 220 : 40);
                }
                frame.Metadata.MicronsPerPixel = 0.5;
                frame.Metadata.FiberCircle = new FiberCircle(240, 320, 60);
                // One file per fiber, so the three saved images do not overwrite each other.
                string file = Path.Combine(dir, "fiber" + i + ".fcpi");
                FCProImage.SerializeToFile(new FCProImage(frame), file);
                var result = FCProCore.App.TestFiber(new InspectionInputs(InspectionProfile.NewDefaultProfile(4), file, file));
                return (IFiberImage)new FiberInspection(result);
            }).Concat(Enumerable.Repeat((IFiberImage)null, missing)).ToList();
            // ColumnCount counts the missing slots as well. With missing = 3, this gives
            // ColumnCount 6 and Fibers "1,1,1,1,1,1".
            var connector = ConnectorDefinition.LoadFromXElement(XElement.Parse(string.Format(
                "<ConnectorDefinition><Name>MPO</Name><FiberType>Ribbon</FiberType><ColumnCount>{0}</ColumnCount><RowCount>1</RowCount><Fibers>{1}</Fibers></ConnectorDefinition>",
                fibers.Count, string.Join(",", fibers.Select(f => "1")))));
            var userInfo = new UserInfo();
            userInfo.JobIDField.Value = "WO-5521";
            // The connector ID and the job ID set here are the strings the tests later look for in
            // the report text.
            var engine = new MPOReportEngine { Result = new ConnectorTest(fibers, connector) { ConnectorID = "CONN-1" }, UserInfo = userInfo };
            engine.DeviceInfo = new SCFDeviceInfo { Model = "P5000i", SerialNumber = "A123", FirmwareVersion = new System.Version(1, 2) };
            engine.Options.Format = format;
            // A fixed culture keeps the expected strings, such as "PASS" and "Focus:", in English.
            engine.Options.Language = engine.Options.Culture = new CultureInfo("en-US");
            engine.Options.AuxInfo.Set("KeepDocFile", true);
            return engine;
        }

        [Fact]
        public void ConnectorReportNamesEachFiberWithItsImageInDocxAndPdf()
        {
            Engine(ReportFormat.PDF).GenerateReport(Path.Combine(dir, "connector.pdf"));

            using (WordprocessingDocument docx = WordprocessingDocument.Open(Path.Combine(dir, "connector.docx"), false))
            {
                string text = docx.MainDocumentPart.Document.Body.InnerText;
                Assert.Contains("WO-5521", text);
                Assert.Contains("CONN-1", text);
                // Fibers are numbered from 1 in the report text, so the first and third placed
                // fibers show up as "1  PASS" and "3  PASS".
                Assert.Contains("1  PASS", text);
                Assert.Contains("3  PASS", text);
                // No template placeholder for a fiber's focus text may be left unreplaced.
                Assert.DoesNotContain("<focus_2>", text);
                var pictures = docx.MainDocumentPart.Document.Body.Descendants<DW.DocProperties>().Select(d => (string)d.Title).ToList();
                // Only titles with the Image_ prefix are compared, and they must appear once per
                // fiber, in fiber order.
                Assert.Equal(new[] { "Image_0", "Image_1", "Image_2" }, pictures.Where(t => t.StartsWith("Image_")));
            }
            byte[] pdf = File.ReadAllBytes(Path.Combine(dir, "connector.pdf"));
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        }

        [Fact]
        public void ConnectorReportWithMissingFibersAndLowMagOnlyResultsKeepsEachPlacedFiberAndItsFocusText()
        {
            // 6 fibers, 3 of them not found: the 3 found ones, inspected at low magnification only, fill 3 of the 4 slots.
            MPOReportEngine engine = Engine(ReportFormat.PDF, 3);
            // GetFiber(i) for i below 3 returns the inspected FiberInspection objects. Clearing
            // HighMagResult leaves each of them with only its low-magnification result.
            for (int i = 0; i < 3; i++)
                ((IFiberInspection)((IConnectorTest)engine.Result).GetFiber(i)).Inspection.HighMagResult = null;
            engine.GenerateReport(Path.Combine(dir, "connector.pdf"));

            using (WordprocessingDocument docx = WordprocessingDocument.Open(Path.Combine(dir, "connector.docx"), false))
            {
                Assert.Contains("3  PASS", docx.MainDocumentPart.Document.Body.InnerText);
                // Without checkboxes each overlay row merges its two cells; a continued cell's text is not shown.
                var shown = docx.MainDocumentPart.Document.Body.Descendants<W.TableCell>().Where(c => c.TableCellProperties == null
                    || c.TableCellProperties.HorizontalMerge == null || c.TableCellProperties.HorizontalMerge.Val != W.MergedCellValues.Continue);
                // One visible focus text is expected per placed fiber, even with the high-mag
                // results gone.
                Assert.Equal(3, shown.Count(c => c.InnerText.StartsWith("Focus:")));
            }
        }

        [Fact]
        public void ConnectorReportAsHtmlCarriesEachFiberImageForItsScript()
        {
            Engine(ReportFormat.HTML).GenerateReport(Path.Combine(dir, "connector.html"));

            // The report is expected to embed its images rather than point at an images path.
            string html = File.ReadAllText(Path.Combine(dir, "connector.html"));
            Assert.Contains("WO-5521", html);
            Assert.Contains("id=\"Image_2\"", html);
            Assert.Contains("OnClickOverlaysCheckbox(2, this.checked)", html);
            Assert.DoesNotContain("//images", html);
            // Splitting on the marker gives one more piece than there are occurrences, so 6
            // occurrences mean 7 pieces.
            Assert.Equal(3 * 2, html.Split(new[] { "\"/9j/" }, System.StringSplitOptions.None).Length - 1); // 3 images, 3 overlays
        }
    }
}
