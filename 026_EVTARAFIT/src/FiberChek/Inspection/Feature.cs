/*
 * Holds the per-feature results of a fiber-end inspection: an abstract base with label, pass flag
 * and radial extents, a bare undefined feature, and a defect that adds kind, size and centroid in
 * microns. A defect can be filled from a native evaluation feature or from a Particle XML node,
 * and written back as that XML through SerializeAsFC2XML. Both concrete types carry a format
 * version for .NET ISerializable, and a stream that is newer than the type's CurVersion is
 * rejected. Defect also has a compact binary form whose read order must match its write order.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.FiberChek.Evaluation;
using System.Runtime.Serialization;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// A Feature is really intended to be a pure virtual base class
    ///  in terms of inheritance
    /// The class simply functions an an interface to the things that
    ///  we need to know once we've moved past the undefined state:
    /// - is it a defect, or is it a scratch?
    /// </summary>
    [Serializable()]
    public abstract class Feature
    {
        public int Label { get; set; }
        public bool Passes { get; set; }
        public double MinRadialExtent { get; set; }
        public double MaxRadialExtent { get; set; }

        protected void SerializeAsFC2XML(XmlTextWriter xmlWriter)
        {
            // With the dig-file generator enabled, the written label is shifted up by one: a Label
            // of 3 is written as 4.
            int labelOut = DigFilesGenerator.IsEnabled ? (Label + 1) : Label;
            xmlWriter.WriteElementString("Label", labelOut.ToInvariantString());
            // F4 with the invariant culture always gives four decimals and a dot separator, so
            // 12.5 becomes "12.5000" on any machine locale.
            xmlWriter.WriteElementString("MinRadiusUM", MinRadialExtent.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("MaxRadiusUM", MaxRadialExtent.ToString("F4", CultureInfo.InvariantCulture));
            // bool.ToString gives "True" or "False", and bool.Parse in Defect.CopyFrom accepts
            // these back regardless of case.
            xmlWriter.WriteElementString("Passes", Passes.ToString());
        }
    }

    [Serializable()]
    public class UndefinedFeature : Feature, ISerializable
    {
        public static readonly Version CurVersion = new Version("1.0");
        /// <summary>
        /// Starts at CurVersion and is replaced by the stored version on deserialization, so
        /// GetObjectData writes back whichever version was read.
        /// </summary>
        Version version = CurVersion;
        
        public UndefinedFeature() {}

        public void SerializeAsFC2XML(XmlTextWriter xmlWriter)
        {
            base.SerializeAsFC2XML(xmlWriter);
        }

        protected UndefinedFeature(SerializationInfo info, StreamingContext context)
            : this()
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            // A stream written by a newer format throws IncompatibleFormatVersionException;
            // versions up to 1.0 are accepted.
            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(UndefinedFeature), CurVersion, version);
            }

            Passes = info.GetBoolean("Passes");
            this.MinRadialExtent = info.GetDouble("MinRadialExtent");
            this.MaxRadialExtent = info.GetDouble("MaxRadialExtent");
        }

        /// <summary>
        /// Label is not stored, so a deserialized UndefinedFeature always has Label 0.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Passes", this.Passes);
            info.AddValue("MinRadialExtent", this.MinRadialExtent);
            info.AddValue("MaxRadialExtent", this.MaxRadialExtent);
        }
    }

    [Serializable()]
    public class Defect : Feature, ISerializable, IFASTSerializable
    {
        /// <summary>
        /// Version 1.1 is the first to store Label; the deserialization constructor reads it only
        /// from streams of 1.1 or later.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.1");
        Version version = CurVersion;

        public Defect(){}

        public DefectType DefectType { get; set; }
        public double Diameter { get; set; }    // um

        public double Area { get; set; }     // um^2

        public double XCentroid { get; set; }   // um
        public double YCentroid { get; set; }   // um

        [Obsolete]
        public short FeatureIndex { get; set; }

        // special custom constructors
        internal Defect(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature particle)
        {
            // Maps Feature to "Particle" class...
            CopyFrom(particle);
        }

        internal Defect(XmlNode defectNode)
            : this()
        {
            // Maps an XML node to the "Particle" class...
            CopyFrom(defectNode);
        }

        internal void CopyFrom(XmlNode defectNode)
        {
            // The node must carry a Kind attribute; DIRT in any letter case maps to Dirt and every
            // other value maps to Chip.
            this.DefectType = (defectNode.Attributes["Kind"].Value.ToUpper() == "DIRT") ? DefectType.Dirt : DefectType.Chip;
            // Child elements are matched by the names SerializeAsFC2XML writes, so a written
            // Particle reads back into the same fields, and any other element is ignored.
            foreach (XmlNode node in defectNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Label":
                        this.Label = MiscUtils.TryParseInt(node.InnerText, 0);
                        break;
                    case "XCentroidUM":
                        this.XCentroid = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "YCentroidUM":
                        this.YCentroid = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "MinRadiusUM":
                        this.MinRadialExtent = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "MaxRadiusUM":
                        this.MaxRadialExtent = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "DiameterUM":
                        this.Diameter = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "AreaUM2":
                        this.Area = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "Passes":
                        // Unlike the numeric fields, Passes goes through bool.Parse, so text other
                        // than true or false throws.
                        this.Passes = bool.Parse(node.InnerText);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Label is left untouched here; DefaultFiberInspection numbers the features 1, 2, 3 and so
        /// on after evaluation.
        /// </summary>
        internal void CopyFrom(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature defect)
        {
            // Only CHIP maps to Chip; every other native kind becomes Dirt, which is the reverse
            // default of the XML path.
            this.DefectType = (defect.particleData.Kind == EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.ParticleType.CHIP) ? DefectType.Chip : DefectType.Dirt;
            this.Diameter = defect.particleData.DiameterUM;
            this.Area = defect.particleData.AreaUM2;
            this.XCentroid = defect.particleData.XCentroidUM;
            this.YCentroid = defect.particleData.YCentroidUM;
            this.MinRadialExtent = defect.MinRadiusUM;
            this.MaxRadialExtent = defect.MaxRadiusUM;
            // The native flag is an integer, so any nonzero value counts as passing.
            this.Passes = defect.Passes != 0;
        }

        public void SerializeAsFC2XML(XmlTextWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("Particle");
            // The attribute is the fixed text 1.1, not read from CurVersion, so the XML form keeps
            // its own version.
            xmlWriter.WriteAttributeString("Version", "1.1");
            xmlWriter.WriteAttributeString("Kind", DefectType.ToString());

            // The base elements (Label, radii, Passes) are written inside the Particle element
            // before the size and centroid elements.
            base.SerializeAsFC2XML( xmlWriter );
            
            xmlWriter.WriteElementString("DiameterUM", Diameter.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("AreaUM2", Area.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("XCentroidUM", XCentroid.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("YCentroidUM", YCentroid.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }

        protected Defect(SerializationInfo info, StreamingContext context)
            : this()
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(Defect), CurVersion, version);
            }

            Passes = info.GetBoolean("Passes");
            this.MinRadialExtent = info.GetDouble("MinRadialExtent");
            this.MaxRadialExtent = info.GetDouble("MaxRadialExtent");

            // DefectType is stored as its integer value, matching the cast in GetObjectData.
            this.DefectType = (DefectType)info.GetInt32("DefectType");
            this.Diameter = info.GetDouble("Diameter");
            this.Area = info.GetDouble("Area");
            this.XCentroid = info.GetDouble("XCentroid");
            this.YCentroid = info.GetDouble("YCentroid");

            // A 1.0 stream has no Label entry, so reading it unconditionally would throw; such
            // defects keep Label 0.
            if (version >= new Version(1, 1))
            {
                Label = info.GetInt32("Label");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Always stamps CurVersion, so re-serializing an older defect upgrades it to 1.1
            // together with its Label.
            info.AddValue("Version", CurVersion);
            info.AddValue("Passes", this.Passes);
            info.AddValue("MinRadialExtent", this.MinRadialExtent);
            info.AddValue("MaxRadialExtent", this.MaxRadialExtent);

            info.AddValue("DefectType", (int)DefectType);
            info.AddValue("Diameter", this.Diameter);
            info.AddValue("Area", this.Area);
            info.AddValue("XCentroid", this.XCentroid);
            info.AddValue("YCentroid", this.YCentroid);
            info.AddValue("Label", this.Label);
        }

        #region IFASTSerializable Members

        /// <summary>
        /// Reads fields in exactly the order FASTSerialize writes them; the stream has no names or
        /// version, so changing the order or adding a field on one side only makes every later
        /// value wrong.
        /// </summary>
        public Defect(BinaryReaderEx reader)
        {
            this.Passes = reader.ReadBoolean();
            this.MinRadialExtent = reader.ReadDouble();
            this.MaxRadialExtent = reader.ReadDouble();
            this.DefectType = (DefectType)reader.ReadInt32();
            this.Diameter = reader.ReadDouble();
            this.Area = reader.ReadDouble();
            this.XCentroid = reader.ReadDouble();
            this.YCentroid = reader.ReadDouble();
            this.Label = reader.ReadInt32();
        }

        /// <summary>
        /// Each field is written without any tag or length, so the layout is fixed by position and
        /// must stay matched with the BinaryReaderEx constructor.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(this.Passes);
            writer.Write(this.MinRadialExtent);
            writer.Write(this.MaxRadialExtent);
            writer.Write((int)this.DefectType);
            writer.Write(this.Diameter);
            writer.Write(this.Area);
            writer.Write(this.XCentroid);
            writer.Write(this.YCentroid);
            writer.Write(this.Label);
        }

        #endregion
    }
}
