/*
 * Builds a synthetic gray image of a fiber end face, saves it as an .fcpi file and runs it through
 * FCProCore.App.TestFiber with a default profile. The tests check the center and diameter it finds
 * and a round trip of the result through FASTSerialize and the BinaryReaderEx constructor. A third
 * test runs a high-mag-only inspection with the app's ThreadMarshaller swapped out for the call.
 * Inspect is internal so that other test classes can get a finished result from it.
 */
using System.IO;
using System.Threading;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SST.FFOS;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// The inspection pipeline on a test image through the native engine stand-ins.
    /// </summary>
    public class InspectionTests
    {
        /// <summary>A saved image (.fcpi) of a bright fiber end face, a disk of radius 60 at (150, 130), on a dark ferrule.</summary>
        private static string FiberImage(string dir)
        {
            // The buffer holds one byte per pixel, so a row is Width bytes long and the image is
            // 320 * 240 = 76,800 bytes.
            var frame = new MicroscopeFrameData { Width = 320, Height = 240, Stride = 320, PixelFormat = PixelFormat.Gray };
            frame.ImageBytes = new byte[320 * 240];
            for (int i = 0; i < frame.ImageBytes.Length; i++)
            {
                // Pixel i lies in column i % 320 and row i / 320. For example, i = 41,750 is
                // column 150 and row 130, the disk center, so it gets 220.
                int dx = i % 320 - 150, dy = i / 320 - 130;
                // The test is strict, so a pixel exactly 60 away, such as (210, 130) with 3600 not
                // < 3600, stays dark at 40.
                frame.ImageBytes[i] = (byte)(dx * dx + dy * dy < 60 * 60 ? 220 : 40);
            }
            // At this scale the drawn disk is 60 um across, which is the HoleDiameter the first
            // test expects.
            frame.Metadata.MicronsPerPixel = 0.5;
            // The stored circle matches the drawn disk, so the metadata and the pixels agree.
            frame.Metadata.FiberCircle = new FiberCircle(150, 130, 60);
            string file = Path.Combine(dir, "fiber.fcpi");
            FCProImage.SerializeToFile(new FCProImage(frame), file);
            return file;
        }

        internal static CombinedInspectionResult Inspect(string dir)
        {
            string image = FiberImage(dir);
            // The same file fills both image arguments, while the high-mag-only test passes null
            // for the first of them.
            return FCProCore.App.TestFiber(new InspectionInputs(InspectionProfile.NewDefaultProfile(4), image, image));
        }

        [Fact]
        public void PipelineFindsTheFiberOnATestImage()
        {
            CombinedInspectionResult result = Inspect(CoreDatabaseTests.NewDataFolder());

            Assert.Equal(ErrorCode.None, result.InspectionCode);
            // A precision of 0 compares the two values rounded to whole units.
            Assert.Equal(150, result.HighMagResult.RawResult.XGlassCenterPix, 0);
            Assert.Equal(60, result.HighMagResult.RawResult.HoleDiameter, 0); // 120 pixels of 0.5 um
            Assert.True(result.CombinedEvaluation.PassesAll);
        }

        [Fact]
        public void InspectionResultGraphReadsBackFromFastSerialisation()
        {
            CombinedInspectionResult result = Inspect(CoreDatabaseTests.NewDataFolder());
            // Set after the inspection, so the round trip also covers a user-entered string.
            result.Comments = "scratch at 3 o'clock";
            var stream = new MemoryStream();
            result.FASTSerialize(new BinaryWriterEx(stream));
            // Rewinds the stream, because reading starts where the writer left off.
            stream.Position = 0;

            var copy = new CombinedInspectionResult(new BinaryReaderEx(stream));

            // The reader must consume exactly the bytes that were written, so a leftover or an
            // overrun fails here.
            Assert.Equal(stream.Length, stream.Position);
            Assert.Equal(result.InspectionCode, copy.InspectionCode);
            Assert.Equal(result.Comments, copy.Comments);
            Assert.Equal(result.HighMagResult.RawResult.HoleDiameter, copy.HighMagResult.RawResult.HoleDiameter);
            Assert.Equal(result.CombinedEvaluation.PassesAll, copy.CombinedEvaluation.PassesAll);
        }

        [Fact]
        public void HighMagOnlyInspectionPassesWithItsOwnFocusAndBuildsTheScratchView()
        {
            string image = FiberImage(CoreDatabaseTests.NewDataFolder());
            FCProImage stored = FCProImage.TryGetFromFile(image);
            // Written back into the file before inspecting, so the assertion can check that the
            // result carries this stored value.
            stored.Metadata.FocusQuality = 0.8;
            FCProImage.SerializeToFile(stored, image);
            var marshaller = FCProCore.App.ThreadMarshaller;
            // Restored in finally, so later tests on the shared app instance see the original
            // marshaller even if TestFiber throws.
            FCProCore.App.ThreadMarshaller = new SynchronizationContextThreadMarshaller(new SynchronizationContext());
            CombinedInspectionResult result;
            try
            {
                // GenerateScratchView is what the HighMagScratchView assertion depends on.
                result = FCProCore.App.TestFiber(new InspectionInputs(InspectionProfile.NewDefaultProfile(4), null, image) { GenerateScratchView = true });
            }
            finally
            {
                FCProCore.App.ThreadMarshaller = marshaller;
            }

            Assert.Equal(ErrorCode.None, result.InspectionCode);
            Assert.Equal(0.8, result.HighMagResult.Image.Metadata.FocusQuality);
            Assert.NotNull(result.HighMagScratchView);
        }
    }
}
