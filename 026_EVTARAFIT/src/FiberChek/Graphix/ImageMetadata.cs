/*
 * Describes how a microscope image was taken, covering the microscope, magnification, scale, frame
 * size, time and focus results, and stores this in two formats. Standard .NET serialization writes
 * a version along with named values; the reading constructor uses that version to decide which
 * later fields exist and rejects data newer than CurVersion. FAST serialization writes the same
 * fields by position with no version, so its read and write orders must stay identical.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// This is the data associated with each microscope image snapshot to indicate what type
    /// of image it is as well as the microscope that it was acquired on.
    /// </summary>
    [Serializable]
    public class ImageMetadata : ISerializable, IFASTSerializable
    {
        /// <summary>
        /// Compared as System.Version, where 1.4 sorts below 1.4.0 and 1.4.1, which lets the checks
        /// below tell 1.4 apart from its point releases.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.4.4");

        /// <summary>
        /// A deserialized instance keeps the version it was read with. GetObjectData writes
        /// CurVersion, as it always writes the current field layout.
        /// </summary>
        private Version version = CurVersion;

        /// <summary>
        /// only used for serialization
        /// </summary>
        public ImageMetadata()
        {
            // Default to NULL for Focus Region.
            FocusRegion = FocusRegion.NULL;
        }

        #region Init Properties
        public double MicronsPerPixel { get; set; }
        public MicroscopeType MicroscopeType { get; set; }
        public string MicroscopeFullName { get; set; }
        public MagnificationType Magnification { get; set; }
        public string MicroscopeSensor { get; set; }
        public int NumImagesSummed { get; set; }
        public Size CaptureFrameSize { get; set; }
        public DateTime TimeStamp { get; set; }
        public double FocusQuality { get; set; }
        public double FocusHighWaterMark { get; set; }
        public FocusRegion FocusRegion { get; set; }
        public FiberCircle FiberCircle { get; set; }
        #endregion

        #region Serialization
        protected ImageMetadata(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Attempt to read in version information
            this.version = info.GetValue("Version", typeof(Version)) as Version;

            // Sanity check version against the current version in the code.
            if (this.version > ImageMetadata.CurVersion) throw new IncompatibleFormatVersionException(typeof(ImageMetadata), CurVersion, version);

            // Set to NULL again so that data older than 1.4.4, which has no FocusRegion entry,
            // keeps this default.
            FocusRegion = FocusRegion.NULL;
            MicronsPerPixel = info.GetDouble("MicronsPerPixel");
            MicroscopeType = (MicroscopeType)info.GetInt32("MicroscopeType");
            MicroscopeFullName = info.GetString("MicroscopeFullName");
            Magnification = (MagnificationType)info.GetInt32("Magnification");
            MicroscopeSensor = info.GetString("MicroscopeSensor");
            NumImagesSummed = info.GetInt32("NumImagesSummed");
            // The stored key is GrabFrameSize, not the property's name, and GetObjectData writes
            // the same key; the two must stay equal or the value cannot be read back.
            CaptureFrameSize = (Size)info.GetValue("GrabFrameSize", typeof(Size));
            TimeStamp = (DateTime)info.GetValue("TimeStamp", typeof(DateTime));
            FocusQuality = info.GetDouble("FocusQuality");

            // Only version 1.4 exactly stored the fiber centre as two doubles; if either is -1 no
            // FiberCircle is made and it stays null, otherwise a circle is built from that centre
            // with a third argument of -1.
            if (this.version == new Version("1.4"))
            {
                double x = info.GetDouble("FiberCenterX");
                double y = info.GetDouble("FiberCenterY");
                if (x!=-1 && y!=-1)
                {
                    this.FiberCircle = new FiberCircle(x,y,-1);
                }
            }

            // From 1.4.1 on, the whole FiberCircle is stored; versions below 1.4, such as 1.3,
            // load no fiber position at all.
            if (this.version >= new Version("1.4.1"))
            {
                this.FiberCircle = (FiberCircle)info.GetValue("FiberCircle", typeof(FiberCircle));
            }

            if (this.version >= new Version("1.4.3"))
            {
                // FocusHighWaterMark stays 0 for data older than 1.4.3.
                FocusHighWaterMark = info.GetDouble("FocusHighWaterMark");
            }

            if (this.version >= new Version("1.4.4"))
            {
                FocusRegion = (FocusRegion)info.GetValue("FocusRegion", typeof(FocusRegion));
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", CurVersion);

            info.AddValue("MicronsPerPixel", MicronsPerPixel);
            info.AddValue("MicroscopeType", (int)MicroscopeType);
            info.AddValue("MicroscopeFullName", MicroscopeFullName);
            info.AddValue("Magnification", (int)Magnification);
            info.AddValue("MicroscopeSensor", MicroscopeSensor);
            info.AddValue("NumImagesSummed", NumImagesSummed);
            info.AddValue("GrabFrameSize", CaptureFrameSize);
            info.AddValue("TimeStamp", TimeStamp);
            info.AddValue("FocusQuality", FocusQuality);
            info.AddValue("FiberCircle", FiberCircle);
            info.AddValue("FocusHighWaterMark", FocusHighWaterMark);
            info.AddValue("FocusRegion", FocusRegion);
        }
        #endregion Serialization

        #region FAST Serialization
        /// <summary>
        /// Reads the fields in the same order that FASTSerialize writes them; unlike the other
        /// reading constructor it checks no version, and FocusRegion is read back from an int.
        /// </summary>
        public ImageMetadata(BinaryReaderEx reader)
        {
            MicronsPerPixel = reader.ReadDouble();
            MicroscopeType = (MicroscopeType)reader.ReadInt32();
            MicroscopeFullName = reader.ReadString();
            Magnification = (MagnificationType)reader.ReadInt32();
            MicroscopeSensor = reader.ReadString();
            NumImagesSummed = reader.ReadInt32();
            CaptureFrameSize = reader.ReadSize();
            TimeStamp = reader.ReadDateTime();
            FocusQuality = reader.ReadDouble();
            FiberCircle = reader.ReadSerializable<FiberCircle>();
            FocusHighWaterMark = reader.ReadDouble();
            FocusRegion = (FocusRegion)reader.ReadInt32();
        }
        /// <summary>
        /// FiberCircle is written through the IFASTSerializable overload, which matches
        /// ReadSerializable&lt;FiberCircle&gt; on the reading side.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(MicronsPerPixel);
            writer.Write((int)MicroscopeType);
            writer.Write(MicroscopeFullName);
            writer.Write((int)Magnification);
            writer.Write(MicroscopeSensor);
            writer.Write(NumImagesSummed);
            writer.Write(CaptureFrameSize);
            writer.Write(TimeStamp);
            writer.Write(FocusQuality);
            writer.Write((IFASTSerializable)FiberCircle);
            writer.Write(FocusHighWaterMark);
            writer.Write((int)FocusRegion);
        }
        #endregion FAST Serialization
    }
}
