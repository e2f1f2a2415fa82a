/*
 * Runs the full inspection on a synthetic end face, checking its pass/fail result and the features
 * it measures. It then checks that the on-disk result cache keeps every fiber added to it. Inspect
 * draws the face and saves it as an FCProImage file. It then passes that file as both inspection
 * inputs to FCProCore.App.TestFiber, with the default profile built by NewDefaultProfile(4).
 */
using System.IO;
using System.Linq;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// A defect fails the fiber through the engine stand-ins; a multi-fiber result keeps every fiber.
    /// </summary>
    public class DefectAndMultiFiberTests
    {
        /// <summary>A saved end face, a bright disk of radius 60 at (150, 130); the defective one has a pit and a scratch.</summary>
        private static CombinedInspectionResult Inspect(string dir, bool defective)
        {
            var frame = new MicroscopeFrameData { Width = 320, Height = 240, Stride = 320, PixelFormat = PixelFormat.Gray };
            frame.ImageBytes = new byte[320 * 240];
            for (int i = 0; i < frame.ImageBytes.Length; i++)
            {
                // Pixels at radius 60 or more from (150,130) are dark (40), and those inside are
                // bright (220). When defective, mid-grey (90) marks a pit of radius under 4 pixels
                // centred at (170,115) and a one-row scratch on y=150 from x=111 to x=170.
                int x = i % 320, y = i / 320, dx = x - 150, dy = y - 130;
                bool pit = (dx - 20) * (dx - 20) + (dy + 15) * (dy + 15) < 16, scratch = y == 150 && x > 110 && x < 171;
                frame.ImageBytes[i] = (byte)(dx * dx + dy * dy >= 60 * 60 ? 40 : defective && (pit || scratch) ? 90 : 220);
            }
            // The fiber circle is set to match the drawn disk.
            frame.Metadata.MicronsPerPixel = 0.5;
            frame.Metadata.FiberCircle = new FiberCircle(150, 130, 60);
            string file = Path.Combine(dir, defective ? "defective.fcpi" : "clean.fcpi");
            FCProImage.SerializeToFile(new FCProImage(frame), file);
            return FCProCore.App.TestFiber(new InspectionInputs(InspectionProfile.NewDefaultProfile(4), file, file));
        }

        [Fact]
        public void PitAndScratchFailTheFiberAndACleanOnePasses()
        {
            string dir = CoreDatabaseTests.NewDataFolder();
            Assert.True(Inspect(dir, false).CombinedEvaluation.PassesAll);

            CombinedInspectionResult result = Inspect(dir, true);

            Assert.False(result.CombinedEvaluation.PassesAll);
            var features = result.HighMagResult.RawResult.Features;
            // The pit's diameter is just under 8 pixels, and at 0.5 um per pixel the measured
            // diameter is about 4 um.
            Assert.Equal(4, features.OfType<Defect>().Single().Diameter, 0); // a disk of radius 4 pixels of 0.5 um
            // The scratch spans 60 pixels, and at 0.5 um per pixel that gives a length of 30 um.
            Assert.Equal(30, features.OfType<Scratch>().Single().Length, 0);
            Assert.Equal(1, result.CombinedEvaluation.Zones[0].TotalDefectCount);
            Assert.Equal(1, result.CombinedEvaluation.Zones[0].TotalScratchCount);
            Assert.False(result.CombinedEvaluation.Zones[0].PassesDefects);
        }

        [Fact]
        public void FibersAddedOneAfterAnotherAreAllKeptInTheCache()
        {
            var results = new InspectionResultCollection(CoreDatabaseTests.NewDataFolder()) { SerializeOnThread = false };
            foreach (string name in new[] { "MPO-0001", "MPO-0002", "MPO-0003" })
            {
                results.Add(new CombinedInspectionResult { FiberName = name });
            }
            // Before the collection is reopened, ClearCurrentItemResult is called on the first
            // one.
            results.ClearCurrentItemResult();

            // A second collection on the same CacheDirectory must read back all three fibers, in
            // the order they were added.
            var reopened = new InspectionResultCollection(results.CacheDirectory);
            Assert.Equal(new[] { "MPO-0001", "MPO-0002", "MPO-0003" }, reopened.Indices.Select(i => reopened.Get(i).FiberName));
        }
    }
}
