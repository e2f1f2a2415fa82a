/*
 * Covers three ways inspection results are stored: binary saving after a load from an older
 * format, reading summary XML under a culture with decimal commas, and saving to PNG. LoadedAs
 * fakes an older-format load by writing the private version field through reflection. The culture
 * test restores the thread culture in a finally block, so later code on the thread is unaffected.
 * The PNG test checks that a failed save leaves the in-memory image in place.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml;
using EVTARA.FIT.ENI;
using EVTARA.FIT.FiberChek.Inspection;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Inspection results saved again after loading, read from XML, and saved as PNG.
    /// </summary>
    public class InspectionResultFormatTests
    {
        // Made when the test object is, so that the install directory is set before FCProCore.App is first used.
        private readonly string dir = CoreDatabaseTests.NewDataFolder();

        /// <summary>Tags an object with the format version it would carry when loaded from an older file.</summary>
        private static T LoadedAs<T>(T obj, string version)
        {
            // T must declare a non-public instance field named version of type Version. Otherwise
            // GetField returns null and this line throws.
            typeof(T).GetField("version", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(obj, new Version(version));
            return obj;
        }

        [Fact]
        public void FieldsSetAfterLoadingAnOlderFormatSurviveTheNextSave()
        {
            // Fields set after the faked older load must still be written by the next save.
            var result = LoadedAs(new CombinedInspectionResult(), "1.1");
            result.FiberName = "MPO-0001";
            var scratch = LoadedAs(new Scratch(), "1.0");
            scratch.Label = 3;

            var stream = new MemoryStream();
            // The result goes through its own Serialize/Deserialize pair, while the scratch goes
            // through BinaryFormatter below.
            Assert.True(CombinedInspectionResult.Serialize(result, stream, false));
            stream.Position = 0;
            CombinedInspectionResult copy;
            Assert.True(CombinedInspectionResult.Deserialize(stream, out copy, false));
            stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, scratch);
            stream.Position = 0;

            Assert.Equal("MPO-0001", copy.FiberName);
            Assert.Equal(3, ((Scratch)new BinaryFormatter().Deserialize(stream)).Label);
        }

        [Fact]
        public void EndfaceValuesReadTheSameUnderACommaDecimalCulture()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<InspectionSummary><Endface><XUM>12.5</XUM><YUM>-3.25</YUM><DiamUM>250.5</DiamUM></Endface></InspectionSummary>");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so a culture-bound parse of "12.5"
            // would give a wrong number. The values must still come out as 12.5, -3.25 and 250.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            RawInspectionResult raw;
            try
            {
                // Casting null to PGMFile selects the constructor overload that takes a PGMFile.
                raw = new RawInspectionResult(doc, MagnificationType.Low, (PGMFile)null);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(12.5, raw.EndfaceCenterX);
            Assert.Equal(-3.25, raw.EndfaceCenterY);
            Assert.Equal(250.5, raw.EndfaceDiameter);
        }

        [Fact]
        public void AFailedPngSaveLeavesTheResultItsImage()
        {
            CombinedInspectionResult result = InspectionTests.Inspect(CoreDatabaseTests.NewDataFolder());
            // The "missing" folder is never created, so saving to this path must fail.
            string missingFolder = Path.Combine(CoreDatabaseTests.NewDataFolder(), "missing", "fiber.png");

            Assert.ThrowsAny<Exception>(() => CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMag, missingFolder));
            // The image must still be set on the result after the exception.
            Assert.NotNull(result.HighMagResult.Image.Image);
        }
    }
}
