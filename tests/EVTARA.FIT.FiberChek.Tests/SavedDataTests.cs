/*
 * Checks three kinds of saved data read back again. A Calibration patched through UpdateXSource
 * and reloaded from XSource, and EvaluationResult flags written with SerializeAsFC2XML and read by
 * the XmlDocument constructor. An FCProImage is also built from hand-filled SerializationInfo
 * values, saved in the current format and reopened. The Load helper calls the non-public
 * (SerializationInfo, StreamingContext) constructor, as binary deserialization would.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using Xunit;

namespace EVTARA.FIT.FiberChek.Tests
{
    /// <summary>
    /// Values saved and read back again: a calibration patched in the database, an XML report result,
    /// and an image file of an older version that is saved again.
    /// </summary>
    public class SavedDataTests
    {
        [Fact]
        public void CalibrationGainChangedAfterLoadIsSaved()
        {
            var stored = new Calibration { Name = "SM", MicroscopeName = "Scope" };
            // Loading from its own XElement makes stored an object read from XML, with an XSource
            // that the later steps patch.
            stored.FromXElement(stored.ToXElement());

            stored.Gain = 8.0;
            // The reload reads only XSource, so the gain reaches it only if UpdateXSource runs
            // after the change.
            stored.UpdateXSource();
            var reloaded = new Calibration();
            reloaded.FromXElement(stored.XSource);
            Assert.Equal(8.0, reloaded.Gain);

            // Zero is checked as well, so a zero gain must be written and read back, not dropped
            // or left at 8.0.
            stored.Gain = 0.0;
            stored.UpdateXSource();
            reloaded = new Calibration();
            reloaded.FromXElement(stored.XSource);
            Assert.Equal(0.0, reloaded.Gain);
        }

        [Fact]
        public void XmlResultKeepsFailedEpoxyRingAndCoreSaturation()
        {
            var result = new EvaluationResult { PassesAll = false, PassesEpoxyRingGap = false, PassesCoreSaturation = false };
            var text = new StringWriter();
            using (var writer = new XmlTextWriter(text))
            {
                // The wrapper element gives the document a single root for the
                // EvaluationResult(XmlDocument) constructor to read.
                writer.WriteStartElement("InspectionSummary");
                result.SerializeAsFC2XML(writer, null);
                writer.WriteEndElement();
            }
            var document = new XmlDocument();
            document.LoadXml(text.ToString());

            // Only the two failed flags are checked, since those are the values this round trip
            // must keep.
            var reloaded = new EvaluationResult(document);
            Assert.False(reloaded.PassesEpoxyRingGap);
            Assert.False(reloaded.PassesCoreSaturation);
        }

        [Fact]
        public void OldImageFileSavedAgainReopens()
        {
            // What version 1.0 of FCProImage (a Bitmap) and version 1.4 of ImageMetadata (the centre as
            // two doubles) stored.
            var metadataInfo = new SerializationInfo(typeof(ImageMetadata), new FormatterConverter());
            // Each object's Version value tells its constructor which stored layout to read. Here
            // that is 1.4 for the metadata and 1.0 for the image.
            metadataInfo.AddValue("Version", new Version("1.4"));
            metadataInfo.AddValue("MicronsPerPixel", 0.5);
            metadataInfo.AddValue("MicroscopeType", 0);
            metadataInfo.AddValue("MicroscopeFullName", "Scope");
            metadataInfo.AddValue("Magnification", 0);
            metadataInfo.AddValue("MicroscopeSensor", "");
            metadataInfo.AddValue("NumImagesSummed", 1);
            // The frame size matches the 32 x 24 bitmap stored below.
            metadataInfo.AddValue("GrabFrameSize", new Size(32, 24));
            metadataInfo.AddValue("TimeStamp", new DateTime(2010, 1, 1));
            metadataInfo.AddValue("FocusQuality", 0.8);
            // The old layout keeps the center as two doubles. The test expects FiberCenterX = 15.0
            // to end up as FiberCircle.XCenter.
            metadataInfo.AddValue("FiberCenterX", 15.0);
            metadataInfo.AddValue("FiberCenterY", 12.0);

            var imageInfo = new SerializationInfo(typeof(FCProImage), new FormatterConverter());
            imageInfo.AddValue("Version", new Version("1.0"));
            imageInfo.AddValue("Image", new Bitmap(32, 24));
            imageInfo.AddValue("Overlay", null);
            // The metadata is built first, because the image's stored values hold it as a finished
            // object.
            imageInfo.AddValue("Metadata", Load<ImageMetadata>(metadataInfo));
            FCProImage old = Load<FCProImage>(imageInfo);

            string file = Path.Combine(CoreDatabaseTests.NewDataFolder(), "old.fcpi");
            // Saving writes the object in the current format, so reopening checks the converted
            // data, not the old layout.
            FCProImage.SerializeToFile(old, file);
            FCProImage reopened = FCProImage.DeserializeFromFile(file);

            Assert.Equal(32, reopened.Image.Width);
            Assert.Equal(15.0, reopened.Metadata.FiberCircle.XCenter);
        }

        /// <summary>Reads an object from stored values, as the binary formatter does.</summary>
        private static T Load<T>(SerializationInfo info)
        {
            // NonPublic | Instance finds the serialization constructor even when it is not public.
            // Activator throws if no constructor takes these two arguments.
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { info, new StreamingContext() }, null);
        }
    }
}
