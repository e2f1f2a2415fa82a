/*
 * Checks that objects read back from PNG text tags, .fcpi image files and report overlays are
 * refused when their BinaryFormatter streams hold types other than the ones the program writes
 * there. The first test first saves and loads a real inspection, so the file format itself is
 * shown to work. It then reuses that PNG and puts planted graphs into its "ObjectData" and
 * "METADATATAG" tags. Each test gets its own data folder from the field initializer.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Saved PNG images, image files and report overlays read back only the types that the program saves in them.
    /// </summary>
    public class EmbeddedObjectBinderTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        /// <summary>
        /// BinaryFormatter records each object's type name in the stream, so a loader sees exactly
        /// the types of graph. The stream is returned still positioned at its end.
        /// </summary>
        private static MemoryStream Serialized(object graph)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, graph);
            return stream;
        }

        [Fact]
        public void SavedPngLoadsButEmbeddedObjectsOfAnotherTypeAreRefused()
        {
            string saved = Path.Combine(dir, "fiber.png"), other = Path.Combine(dir, "other.png"), legacy = Path.Combine(dir, "legacy.png");
            // This is the control case: a genuine high-mag result must load with its image before
            // the refusals below mean anything. type is passed by ref and starts as Legacy.
            CombinedInspectionResult.SaveToPngFile(InspectionTests.Inspect(dir), CombinedInspectionResult.SerializationType.HighMag, saved);
            var type = CombinedInspectionResult.SerializationType.Legacy;
            Assert.NotNull(CombinedInspectionResult.LoadFromPngFile(saved, ref type).HighMagResult.Image.Image);

            var png = new PngImageBase();
            png.Load(saved);
            // The dictionary has the "FCProImage" key, but its value is an ArrayList rather than
            // an image. METADATATAG gets a bare ArrayList, so both readers meet an unexpected
            // type.
            png.SetTextTag("ObjectData", Serialized(new Dictionary<string, object> { { "FCProImage", new ArrayList() } }).StreamToBase64());
            png.SetTextTag("METADATATAG", Serialized(new ArrayList()).StreamToBase64());
            png.Save(other);
            var loaded = new PngImage(other);
            Assert.Throws<SerializationException>(() => loaded.EmbeddedObjects);
            Assert.Throws<SerializationException>(() => loaded.GetLegacyEmbeddedObject("METADATATAG"));

            // In the legacy form, CombinedResult is a real serialized empty
            // CombinedInspectionResult, but Metadata is an ArrayList. The load therefore fails
            // only on the metadata type, and it gives null rather than throwing.
            var item = new CombinedInspectionResult.RawMetadataItem { Metadata = Serialized(new ArrayList()).StreamToBase64() };
            var cir = new MemoryStream();
            CombinedInspectionResult.Serialize(new CombinedInspectionResult(), cir, false);
            item.CombinedResult = cir.StreamToBase64();
            // ObjectData is cleared so that only METADATATAG carries data in legacy.png.
            png.SetTextTag("ObjectData", null);
            png.SetTextTag("METADATATAG", Serialized(item).StreamToBase64());
            png.Save(legacy);
            Assert.Null(CombinedInspectionResult.LoadFromPngFile(legacy, ref type));
        }

        [Fact]
        public void ImageFileAndReportOverlayOfAnotherTypeAreRefused()
        {
            string image = Path.Combine(dir, "image.fcpi"), report = Path.Combine(dir, "report.html");
            // The .fcpi file is nothing but a serialized ArrayList. The report holds the same
            // graph compressed and base64-encoded in a sLowMagOverlay script assignment.
            File.WriteAllBytes(image, Serialized(new ArrayList()).ToArray());
            var overlay = new MemoryStream();
            MiscUtils.Compress(Serialized(new ArrayList()), overlay);
            File.WriteAllText(report, "var sLowMagOverlay = \"" + overlay.StreamToBase64() + "\";\n");

            Assert.Throws<SerializationException>(() => FCProImage.DeserializeFromFile(image));
            Assert.Throws<SerializationException>(() => InspectionReport.ExtractCIRFromFile(report));
        }
    }
}
