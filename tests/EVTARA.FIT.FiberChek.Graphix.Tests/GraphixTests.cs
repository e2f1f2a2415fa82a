/*
 * Checks that inspection images and their overlays survive each storage path: PNG files with text
 * tags, the BinaryWriterEx/BinaryReaderEx pair, the report JSON serializer, and the graphics
 * engine's stream loader. GrayRamp and InspectionOverlay build fixed inputs. AssertSameOverlay
 * compares the fields that every round trip must keep. Each test builds, stores, reloads and
 * compares, and a separate test checks FiberCircle's point test at its rim.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.SST.MCOSST;
using Xunit;

namespace EVTARA.FIT.FiberChek.Graphix.Tests
{
    public class GraphixTests
    {
        private static Image8BitGrayscale GrayRamp(int width, int height)
        {
            var image = new Image8BitGrayscale(width, height);
            for (int i = 0; i < image.Data.Length; i++)
            {
                // The cast wraps past 255; for example, pixel 37 gives 259, which becomes 3. The
                // ramp therefore repeats within the 48 pixels, and neighbouring pixels still
                // differ.
                image.Data[i] = (byte)(i * 7);
            }
            return image;
        }

        private static GraphicOverlay InspectionOverlay()
        {
            // The red pixel at (2,3) and the map text at (2,3) and (3,3) give the hit test in
            // OverlayRoundTripsThroughFastAndReportJson something to find.
            var defects = new Image32BitColor(8, 6);
            defects.SetPixel(2, 3, Color.FromArgb(255, 0, 0));
            var overlay = new GraphicOverlay { FeatureInfoMap = new FeatureInfoMap { PrimaryMap = new string[8, 6] } };
            overlay.FeatureInfoMap.PrimaryMap[2, 3] = "Pit/Chip\n$-4";
            overlay.FeatureInfoMap.PrimaryMap[3, 3] = "Pit/Chip\n$-4";
            overlay.Bitmaps.Add(defects);
            // Setting the optional Description and StrokeDashArray makes every round trip carry
            // those fields too.
            overlay.Circles.Add(new CircleOverlay(0.5, 0.5, 0.25, 2, Color.Yellow) { Description = "Core", StrokeDashArray = new[] { 5, 10 } });
            overlay.Lines.Add(new LineOverlay(0.1, 0.2, 0.3, 0.4, 1, Color.Blue) { Description = "Scratch" });
            return overlay;
        }

        private static void AssertSameOverlay(GraphicOverlay expected, GraphicOverlay actual)
        {
            // Only the first bitmap, circle and line are compared, against the fixed values that
            // InspectionOverlay sets.
            Assert.Equal(expected.Bitmaps[0].Data, actual.Bitmaps[0].Data);
            Assert.Equal(expected.Bitmaps[0].PixelFormat, actual.Bitmaps[0].PixelFormat);
            Assert.Equal(Color.Yellow, actual.Circles[0].PenColor);
            Assert.Equal(new[] { 5, 10 }, actual.Circles[0].StrokeDashArray);
            Assert.Equal(0.25, actual.Circles[0].Radius);
            Assert.Equal("Scratch", actual.Lines[0].Description);
            Assert.Equal(0.4, actual.Lines[0].Y2);
            Assert.Equal(expected.FeatureInfoMap.PrimaryMap, actual.FeatureInfoMap.PrimaryMap);
        }

        [Fact]
        public void PngKeepsPixelsOverlaysAndTextTags()
        {
            // Overlays travel in a PNG as a Base64 BinaryFormatter text tag, as PngImage stores them.
            GraphicOverlay overlay = InspectionOverlay();
            // GetTempFileName creates an empty file. Save overwrites it, and the finally block
            // removes it even when an assertion fails.
            string path = Path.GetTempFileName();
            try
            {
                var png = new PngImageBase { Image = GrayRamp(8, 6) };
                using (var ms = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(ms, overlay);
                    png.SetTextTag("ObjectData", Convert.ToBase64String(ms.ToArray()));
                }
                // The non-ASCII character checks that text tags keep their encoding through save
                // and load.
                png.SetTextTag("JSONData", "{\"Operator\":\"Zoë\"}");
                png.Save(path);

                var loaded = new PngImageBase();
                loaded.Load(path);
                Assert.IsType<Image8BitGrayscale>(loaded.Image);
                Assert.Equal(GrayRamp(8, 6).Data, loaded.Image.Data);
                Assert.Equal("{\"Operator\":\"Zoë\"}", loaded.GetTextTag("JSONData"));
                // An absent tag reads back as null rather than throwing.
                Assert.Null(loaded.GetTextTag("Missing"));
                using (var ms = new MemoryStream(Convert.FromBase64String(loaded.GetTextTag("ObjectData"))))
                {
                    AssertSameOverlay(overlay, (GraphicOverlay)new BinaryFormatter().Deserialize(ms));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OverlayRoundTripsThroughFastAndReportJson()
        {
            GraphicOverlay overlay = InspectionOverlay();
            using (var ms = new MemoryStream())
            {
                new BinaryWriterEx(ms).Write(overlay);
                // Writer and reader share one stream, so it is rewound before reading.
                ms.Position = 0;
                AssertSameOverlay(overlay, new BinaryReaderEx(ms).ReadSerializable<GraphicOverlay>());
            }

            // Reports write the overlay as JSON; the image viewer control reads it back.
            var writer = new MCOSSTSerializer();
            writer.Serialize(overlay, FrameworkTypeMappers.Mappers);
            var reader = new MCOSSTSerializer();
            // The second serializer receives only the raw JSON text, so the result cannot depend
            // on the writer's own state.
            reader.SetRawJSON(writer.GetRawJSON());
            GraphicOverlay back = reader.Deserialize<GraphicOverlay>(FrameworkTypeMappers.Mappers);
            AssertSameOverlay(overlay, back);

            // Queried at (4,4), the hit lands on (3,3), about 1.4 pixels away, rather than (2,3),
            // about 2.2 away. From (7,0) no labelled pixel is near, so Text is null.
            ImageHitInfo hit = back.FeatureInfoMap.GetDescription(4, 4, 2);
            Assert.Equal("Pit/Chip\n$-4", hit.Text);
            Assert.Equal(new System.Drawing.Point(3, 3), hit.HitPoint);
            Assert.Null(back.FeatureInfoMap.GetDescription(7, 0, 2).Text);
        }

        [Fact]
        public void FiberCircleContainsPointsInsideAndOnTheRimOnly()
        {
            // The centre is (10,20) and the radius 5. Point (13,23) is 4.24 away and (15,20)
            // exactly 5, so both count as inside, rim included. Points (16,20) at 6 and (14,24) at
            // 5.66 fall outside.
            var circle = new FiberCircle(10, 20, 5);
            Assert.True(circle.ContainsPoint(new System.Drawing.Point(10, 20)));
            Assert.True(circle.ContainsPoint(new System.Drawing.Point(13, 23)));
            Assert.True(circle.ContainsPoint(new System.Drawing.Point(15, 20)));
            Assert.True(circle.ContainsPoint(new System.Drawing.Point(10, 15)));
            Assert.False(circle.ContainsPoint(new System.Drawing.Point(16, 20)));
            Assert.False(circle.ContainsPoint(new System.Drawing.Point(14, 24)));
        }

        [Fact]
        public void FromStreamReadsImagesAndRejectsOtherBytes()
        {
            var color = new Image32BitColor(3, 2);
            color.SetPixel(1, 1, Color.FromArgb(255, 10, 20, 30));
            using (var ms = new MemoryStream())
            {
                // Saving as PNG and loading back must keep the 32-bit colour type, the width and
                // every pixel.
                GraphicsEngine.Current.Save(color, ms, ImageFormat.Png);
                ms.Position = 0;
                var image = Assert.IsType<Image32BitColor>(GraphicsEngine.Current.FromStream(ms));
                Assert.Equal(3, image.Width);
                Assert.Equal(color.Data, image.Data);
            }
            // Bytes that are not an image must raise ArgumentException rather than return an
            // image.
            Assert.Throws<ArgumentException>(() => GraphicsEngine.Current.FromStream(new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 })));
        }
    }
}
