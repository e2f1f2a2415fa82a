/*
 * Holds one magnification's inspection outcome: the profile used, the image, the raw measurements
 * and the evaluation. The same object is written in three formats. An FC2 XML element carries
 * measurements, profile settings, scratches and particles. .NET ISerialization writes named values
 * tagged with a format version. The FAST binary format uses a profile-presence flag followed by
 * three serializable objects, and its reader and writer must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Inspection
{
    [Serializable]
    public class SingleInspectionResult : ISerializable, IFASTSerializable
    {
        #region IMPLEMENTATION

        /// <summary>
        /// Version of the stored format. A new instance takes CurVersion; the deserializing
        /// constructor replaces it with the stored value, and GetObjectData writes it back.
        /// </summary>
        private Version version = CurVersion;
        public static readonly Version CurVersion = new Version("1.0");

        public InspectionProfile Profile { get; set; }
        public FCProImage Image { get; set; }
        public RawInspectionResult RawResult { get; set; }
        public EvaluationResult Evaluation { get; set; }

        #endregion

        #region SERIALIZATION

        public SingleInspectionResult()
            : base()
        {
        }

        /// <summary>
        /// Writes an element tagged as version 1.1, separate from the binary format's version.
        /// The Magnification attribute is written only when the image and its metadata exist.
        /// Detailed values are written only when the raw result, the image metadata and the profile
        /// all exist; otherwise the element is left empty.
        /// </summary>
        public void SerializeAsFC2XML(XmlTextWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("RawInspectionResult");
            xmlWriter.WriteAttributeString("Version", "1.1");
            if (Image != null && Image.Metadata != null)
            {
                xmlWriter.WriteAttributeString("Magnification", Image.Metadata.Magnification.ToString());
            }

            if (
                RawResult != null &&
                Image != null && Image.Metadata != null &&
                Profile != null)
            {
                // Numbers use the invariant culture, so the decimal separator is always '.'.
                // Measurements use two decimals, for example 62.5 becomes "62.50", and UMPerPixel
                // uses four, so 0.5 becomes "0.5000".
                xmlWriter.WriteElementString("XGlassPix", RawResult.XGlassCenterPix.ToString("F2", CultureInfo.InvariantCulture));
                xmlWriter.WriteElementString("YGlassPix", RawResult.YGlassCenterPix.ToString("F2", CultureInfo.InvariantCulture));
                xmlWriter.WriteElementString("XHoleUM", RawResult.XHoleCenter.ToString("F2", CultureInfo.InvariantCulture));
                xmlWriter.WriteElementString("YHoleUM", RawResult.YHoleCenter.ToString("F2", CultureInfo.InvariantCulture));
                xmlWriter.WriteElementString("HoleDiameterUM", RawResult.HoleDiameter.ToString("F2", CultureInfo.InvariantCulture));
                xmlWriter.WriteElementString("CoreSaturationPercent", RawResult.CoreSaturationPercent.ToString("F2", CultureInfo.InvariantCulture));

                xmlWriter.WriteElementString("UMPerPixel", Image.Metadata.MicronsPerPixel.ToString("F4", CultureInfo.InvariantCulture));
                
                xmlWriter.WriteElementString("CoreDiameterUM", Profile.CoreDiameter.ToString("F2", CultureInfo.InvariantCulture));
                xmlWriter.WriteElementString("CladdingDiameterUM", Profile.CladdingDiameter.ToString("F2", CultureInfo.InvariantCulture));
                xmlWriter.WriteElementString("FerruleDirtSensitivity", Profile.FerruleDirtSensitivity.ToString("F2", CultureInfo.InvariantCulture));
                
                // bool.ToString writes "True" or "False".
                xmlWriter.WriteElementString("FindScratches", Profile.FindScratches.ToString());
                xmlWriter.WriteElementString("FindDarkScratches", Profile.FindDarkScratches.ToString());
                xmlWriter.WriteElementString("MaximumScratches", Profile.MaximumNumScratches.ToString());

                // Scratches are written as they are found, and every other feature is held back.
                // This lets the Scratches element close before a separate Particles element is
                // opened.
                var particles = new List<Defect>();
                xmlWriter.WriteStartElement("Scratches");
                //ADD Scratches
                foreach (var f in RawResult.Features)
                {
                    if (f is Scratch)
                    {
                        (f as Scratch).SerializeAsFC2XML(xmlWriter, Profile);
                    }
                    else
                    {
                        particles.Add(f as Defect);
                    }
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Particles");
                //ADD PARTICLES
                foreach (var f in particles)
                {
                    f.SerializeAsFC2XML(xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }


        protected SingleInspectionResult(SerializationInfo info, StreamingContext context) : this()
        {
            // A stored version newer than CurVersion is rejected with
            // IncompatibleFormatVersionException before any other value is read. Older or equal
            // versions are read with the same names.
            version = info.GetValue("Version", typeof(Version)) as Version;

            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(SingleInspectionResult), CurVersion,
                                                             version);
            }

            Profile = info.GetValue("Profile", typeof(InspectionProfile)) as InspectionProfile;
            Image = info.GetValue("Image", typeof(FCProImage)) as FCProImage;
            RawResult = info.GetValue("RawResult", typeof(RawInspectionResult)) as RawInspectionResult;
            Evaluation = info.GetValue("Evaluation", typeof(EvaluationResult)) as EvaluationResult;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Profile", Profile);
            info.AddValue("Image", Image);
            info.AddValue("RawResult", RawResult);
            info.AddValue("Evaluation", Evaluation);
        }
        #endregion

        #region FAST SERIALIZATION

        public SingleInspectionResult(BinaryReaderEx reader)
        {
            // The flag written by FASTSerialize says whether profile data follows. Without it,
            // Profile stays null.
            bool hasProfile = reader.ReadBoolean();

            if (hasProfile)
            {
                Profile = new InspectionProfile(reader.BaseStream);
            }

            Image = reader.ReadSerializable<FCProImage>();
            RawResult = reader.ReadSerializable<RawInspectionResult>();
            Evaluation = reader.ReadSerializable<EvaluationResult>();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            // The profile is written as a presence flag plus its own stream data. Image, RawResult
            // and Evaluation follow in the order the reading constructor expects them.
            writer.Write(Profile != null);
            if (Profile != null)
            {
                Profile.WriteTo(writer.BaseStream);
            }

            writer.Write(Image);
            writer.Write(RawResult);
            writer.Write(Evaluation);
        }

        #endregion
    }
}
