/*
 * Holds one detected fiber scratch: its dark or light type, end points, length and width in
 * micrometers, a sort quality, whether it crosses the core, and the zone indices it touches.
 * Instances are filled either from a native evaluation Feature or from a scratch XML node, and
 * each path can negate the Y coordinates. They are written out three ways: as FC2 XML, through
 * .NET ISerializable with a version check, and through a FAST binary format whose constructor must
 * read fields in exactly the order FASTSerialize writes them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Text;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport;
using System.Runtime.Serialization;
using EVTARA.FIT.SST.FFOS;


namespace EVTARA.FIT.FiberChek.Inspection
{
    //Class that gathers pertinent infomation for a single scratch.
    [Serializable]
    public class Scratch : Feature, ISerializable, IFASTSerializable
    {
        /// <summary>
        /// Starts at the current format version and is replaced by the stored version when
        /// deserialized.
        /// </summary>
        private Version version = CurVersion;

        public Scratch()
        {
            // Starting with an empty list lets the native CopyFrom call Clear and Add without a
            // null check.
            Zones = new List<int>();
        }

        //Scratch type - dark or light.
        public ScratchType ScratchType { get; set; }

        //PosX1 micrometers.
        public double X1 { get; set; }

        //PosY1 micrometers.
        public double Y1 { get; set; }

        //PosX2 micrometers.
        public double X2 { get; set; }

        //PosY2 micrometers.
        public double Y2 { get; set; }
 
        //Length micrometers.
        public double Length { get; set; }

        //Width micrometers.
        public double Width { get; set; }

        //A quality measure used to sort this scratch vs. other scratches
        //on the fiber.
        public double Quality { get; set; }

        //Indicates of the scratch intersects the fiber core,
        //if known.
        public bool IntersectsCore { get; set; }

        /// <summary>
        /// Holds zone indices, not names; SerializeAsFC2XML maps each index to a name through the
        /// profile's criteria zones.
        /// </summary>
        public IList<int> Zones { get; private set; }
        
        internal Scratch(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature scratch) : this()
        {
            CopyFrom(scratch, false);
        }

        internal Scratch(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature scratch, bool invertYAxis)
            : this()
        {
            CopyFrom(scratch, invertYAxis);
        }

        internal Scratch(XmlNode scratchNode, bool invertYAxis)
            : this()
        {
            CopyFrom(scratchNode, invertYAxis);
        }

        /// <summary>
        /// Reads a scratch element: the Polarity attribute decides the type, then each known child
        /// element sets one value and unknown elements are skipped, so element order does not
        /// matter.
        /// </summary>
        internal void CopyFrom(XmlNode scratchNode, bool invertYAxis)
        {
            // Any Polarity other than "Dark", compared ignoring case, becomes LIGHT. A
            // missing Polarity attribute throws before any child element is read.
            ScratchType = string.Equals(scratchNode.Attributes["Polarity"].Value, "Dark", StringComparison.OrdinalIgnoreCase) ?
                ScratchType.Dark : ScratchType.Light;

            foreach (XmlNode node in scratchNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Label":
                        // Numeric fields go through MiscUtils with 0 as the second argument;
                        // IntersectsCore and Passes use Boolean.Parse, which throws on text other
                        // than true or false.
                        Label = MiscUtils.TryParseInt(node.InnerText, 0);
                        break;
                    case "X1UM":
                        X1 = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "X2UM":
                        X2 = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "Y1UM":
                        double y1 = MiscUtils.TryParseDouble(node.InnerText, 0);
                        // Only Y is negated when inverting, so 12.5 becomes -12.5; X values are
                        // kept as read.
                        Y1 = invertYAxis ? y1 * -1 : y1;
                        break;
                    case "Y2UM":
                        double y2 = MiscUtils.TryParseDouble(node.InnerText, 0);
                        Y2 = invertYAxis ? y2 * -1 : y2;
                        break;
                    case "MinRadiusUM":
                        MinRadialExtent = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "MaxRadiusUM":
                        MaxRadialExtent = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "LengthUM":
                        Length = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "WidthUM":
                        Width = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "Quality":
                        Quality = MiscUtils.TryParseDouble(node.InnerText, 0);
                        break;
                    case "IntersectsCore":
                        IntersectsCore = Boolean.Parse(node.InnerText);
                        break;
                    case "Passes":
                        Passes = Boolean.Parse(node.InnerText);
                        break;
                    // The Zones element is matched but not read, so a scratch built from XML keeps
                    // the empty list from the constructor.
                    case "Zones":
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Copies from the native result; Polarity DARK maps to Dark and anything else maps to
        /// Light.
        /// </summary>
        internal void CopyFrom(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature scratch, bool invertYAxis)
        {
            ScratchType = scratch.scratchData.Polarity == EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.ScratchType.DARK ? 
                ScratchType.Dark : ScratchType.Light;
            X1 = scratch.scratchData.X1UM;
            Y1 = invertYAxis ? scratch.scratchData.Y1UM * -1 : scratch.scratchData.Y1UM; 
            X2 = scratch.scratchData.X2UM; 
            Y2 = invertYAxis ? scratch.scratchData.Y2UM * -1 : scratch.scratchData.Y2UM; 
            Length = scratch.scratchData.LengthUM; 
            Width = scratch.scratchData.WidthUM; 
            Quality = scratch.scratchData.Quality;
            // Native flags are compared with 1, so any other value, including other non-zero
            // values, reads as false; Passes below follows the same rule.
            IntersectsCore = scratch.scratchData.IntersectsCore == 1;
            // Clearing first lets the same instance be refilled without keeping zones from an
            // earlier copy.
            Zones.Clear();
            // Zones is a bit mask where bit n marks zone n, and only bits 0 to 7 are checked; a
            // mask of 5 (binary 101) gives zones 0 and 2.
            for (int zone = 0; zone < 8; zone++)
            {
                if ((scratch.scratchData.Zones & (1 << zone)) > 0)
                {
                    Zones.Add(zone);
                }
            }
            
            MinRadialExtent = scratch.MinRadiusUM;
            MaxRadialExtent = scratch.MaxRadiusUM;
            
            Passes = scratch.Passes == 1;
        }

        /// <summary>
        /// Newest format version; the ISerializable path refuses anything higher.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.1");

        /// <summary>
        /// Write a Scratch object as FC2 XML.
        /// </summary>
        public void SerializeAsFC2XML(XmlTextWriter xmlWriter, InspectionProfile profile)
        {
            // Writes one Scratch element whose Polarity attribute is the enum name, which
            // CopyFrom(XmlNode) reads back because it compares with Dark ignoring case.
            xmlWriter.WriteStartElement("Scratch");

            // File Version attribute
            xmlWriter.WriteAttributeString("Version", "1.1");

            xmlWriter.WriteAttributeString("Polarity", this.ScratchType.ToString());

            // The single-argument overload writes its elements before the scratch-specific ones
            // below.
            SerializeAsFC2XML(xmlWriter);

            // Remember whether to invert Y, as we'll be referencing it several times.
            double Y1Convert = DigFilesGenerator.IsEnabled ? -1 * Y1 : Y1;
            double Y2Convert = DigFilesGenerator.IsEnabled ? -1 * Y2 : Y2;

            // All numbers use four decimals and the invariant culture, so the decimal separator is
            // a period regardless of the machine's locale.
            xmlWriter.WriteElementString("X1UM", this.X1.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Y1UM", Y1Convert.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("X2UM", X2.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Y2UM", Y2Convert.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Quality", Quality.ToString("F4", CultureInfo.InvariantCulture));

            // CopyFrom(XmlNode) reads LengthUM and WidthUM rather than Length and Width, so these
            // two values come back from this XML only when DigFilesGenerator is enabled.
            xmlWriter.WriteElementString("Width", Width.ToString("F4", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Length", Length.ToString("F4", CultureInfo.InvariantCulture));
            if (DigFilesGenerator.IsEnabled)
            {
                xmlWriter.WriteElementString("WidthUM", Width.ToString("F4", CultureInfo.InvariantCulture));
                xmlWriter.WriteElementString("LengthUM", Length.ToString("F4", CultureInfo.InvariantCulture));
            }

            //Flag indicating whether this is a CORE or a CLAD scratch.
            xmlWriter.WriteElementString("IntersectsCore", IntersectsCore.ToString());
            //Zones is just a comma delimited list of Zone names
            StringBuilder zoneNames = new StringBuilder();
            // Indices at or beyond the profile's zone count are skipped. Each name gets a trailing
            // comma, and the last comma is cut off by shortening the builder: with zones 0 and 2
            // and profile zones A, B, C the text is A,C. No Zones element is written when no name
            // was added.
            if (Zones != null)
            {
                foreach (var zone in Zones)
                {
                    if (zone < profile.Criteria.Zones.Count)
                        zoneNames.AppendFormat("{0},", profile.Criteria.Zones[zone].Name);
                }
                if (zoneNames.Length > 0)
                {
                    zoneNames.Length--;
                    xmlWriter.WriteElementString("Zones", zoneNames.ToString());
                }
            }
            // Closes the Scratch element opened above, so every element written in between belongs
            // to it.
            xmlWriter.WriteEndElement();
        }
        #region Serialization

        protected Scratch(SerializationInfo info, StreamingContext context) : this()
        {
            // Version is read first so that a stream from a newer format is refused before any
            // field is read.
            version = info.GetValue("Version", typeof(Version)) as Version;

            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(Scratch), CurVersion, version);
            }

            Passes = info.GetBoolean("Passes");
            MinRadialExtent = info.GetDouble("MinRadialExtent");
            MaxRadialExtent = info.GetDouble("MaxRadialExtent");
            ScratchType = (ScratchType)info.GetInt32("ScratchType");
            X1 = info.GetDouble("X1");
            Y1 = info.GetDouble("Y1");
            X2 = info.GetDouble("X2");
            Y2 = info.GetDouble("Y2");
            Length = info.GetDouble("Length");
            Width = info.GetDouble("Width");
            Quality = info.GetDouble("Quality");
            IntersectsCore = info.GetBoolean("IntersectsCore");
            Zones = info.GetValue("Zones", typeof(List<int>)) as List<int>;
            // Label was added in version 1.1; a 1.0 stream leaves it at its default.
            if (version >= new Version(1, 1))
            {
                Label = info.GetInt32("Label");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes CurVersion, because every field of the current format, Label included, is
            // always written.
            info.AddValue("Version", CurVersion);

            info.AddValue("Passes", Passes);
            info.AddValue("MinRadialExtent", MinRadialExtent);
            info.AddValue("MaxRadialExtent", MaxRadialExtent);
            info.AddValue("ScratchType", (int)ScratchType);
            info.AddValue("X1", X1);
            info.AddValue("Y1", Y1);
            info.AddValue("X2", X2);
            info.AddValue("Y2", Y2);
            info.AddValue("Length", Length);
            info.AddValue("Width", Width);
            info.AddValue("Quality", Quality);
            info.AddValue("IntersectsCore", IntersectsCore);
            // Every assignment of Zones in this class stores a List<int> or null, and the cast
            // matches the type the deserialization constructor reads back.
            info.AddValue("Zones", (List<int>)Zones);
            info.AddValue("Label", Label);
        } 
        #endregion

        #region FAST Serialization

        /// <summary>
        /// Reads fields in exactly the order FASTSerialize writes them, and the format carries no
        /// version marker, so both methods must change together. This constructor does not chain to
        /// the parameterless one, so Zones stays null when ReadList returns false.
        /// </summary>
        public Scratch(BinaryReaderEx reader)
        {
            Passes = reader.ReadBoolean();
            MinRadialExtent = reader.ReadDouble();
            MaxRadialExtent = reader.ReadDouble();
            ScratchType = (ScratchType)reader.ReadInt32();
            X1 = reader.ReadDouble();
            Y1 = reader.ReadDouble();
            X2 = reader.ReadDouble();
            Y2 = reader.ReadDouble();
            Length = reader.ReadDouble();
            Width = reader.ReadDouble();
            Quality = reader.ReadDouble();
            IntersectsCore = reader.ReadBoolean();
            List<int> zones = new List<int>();
            if (reader.ReadList(zones))
            {
                Zones = zones;
            }
            Label = reader.ReadInt32();
        }

        /// <summary>
        /// The field order here defines the FAST layout; Zones is written second to last, just
        /// before Label.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(Passes);
            writer.Write(MinRadialExtent);
            writer.Write(MaxRadialExtent);
            writer.Write((int)ScratchType);
            writer.Write(X1);
            writer.Write(Y1);
            writer.Write(X2);
            writer.Write(Y2);
            writer.Write(Length);
            writer.Write(Width);
            writer.Write(Quality);
            writer.Write(IntersectsCore);
            writer.Write(Zones);
            writer.Write(Label);
        } 
        #endregion
    }
}
