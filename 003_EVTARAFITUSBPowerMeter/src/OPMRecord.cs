/*
 * Holds one power meter reading with its units, reference, limit, wavelength and source device. It
 * writes and reads itself as a versioned binary record, derives reference mode, watts mode and
 * pass/fail from its units and limit, and writes itself as a PowerMeterReading XML element. NaN in
 * Reference or Limit means absent; the pass result, the property bag and the XML all leave such a
 * value out.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// One power meter reading as it is stored, reported and linked to an inspection result.
    /// </summary>
    [Serializable]
    public class OPMRecord : IReadingValues, IFASTSerializable
    {
        /// <summary>
        /// Written first in every binary record. The reading constructor refuses any record whose
        /// version is higher, so raise this when the field layout changes.
        /// </summary>
        private const int FormatVersion = 1;

        public OPMRecord(DateTime timeStamp, double reading, string units, double reference, double limit,
            int wavelength, int frequency, bool isAutoWavelength, string model, string deviceId, ReadingValueType readingType)
        {
            TimeStamp = timeStamp;
            Reading = reading;
            // Null text arguments become empty strings, so Units.EndsWith and the XML writers
            // always get a string.
            Units = units ?? string.Empty;
            Reference = reference;
            Limit = limit;
            Wavelength = wavelength;
            Frequency = frequency;
            IsAutoWavelength = isAutoWavelength;
            Model = model ?? string.Empty;
            DeviceId = deviceId ?? string.Empty;
            ReadingType = readingType;
            // IsThresholdExceeded, Temperature and ResistorValue keep their defaults (false, 0, 0)
            // here; only internal setters or the binary reader fill them.
            Notes = string.Empty;
        }

        /// <summary>
        /// Reads a record written by <see cref="FASTSerialize"/>.
        /// </summary>
        protected OPMRecord(BinaryReaderEx reader)
        {
            // A version up to FormatVersion is read with the current field layout; a newer one
            // throws InvalidDataException before any field is read.
            int version = reader.ReadInt32();
            if (version > FormatVersion)
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "OPMRecord format version {0} is newer than {1}.", version, FormatVersion));
            // Fields must be read in exactly the order FASTSerialize writes them; moving one
            // shifts every field after it.
            TimeStamp = reader.ReadDateTime();
            Reading = reader.ReadDouble();
            Units = reader.ReadString();
            Reference = reader.ReadDouble();
            Limit = reader.ReadDouble();
            Wavelength = reader.ReadInt32();
            Frequency = reader.ReadInt32();
            IsAutoWavelength = reader.ReadBoolean();
            Model = reader.ReadString();
            DeviceId = reader.ReadString();
            // The enum travels as its Int32 value, so renumbering ReadingValueType members changes
            // the meaning of stored records.
            ReadingType = (ReadingValueType)reader.ReadInt32();
            IsThresholdExceeded = reader.ReadBoolean();
            Temperature = reader.ReadDouble();
            ResistorValue = reader.ReadDouble();
            Notes = reader.ReadString();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            // The version comes first, and the field order below must match the reading
            // constructor one for one.
            writer.Write(FormatVersion);
            writer.Write(TimeStamp);
            writer.Write(Reading);
            writer.Write(Units);
            writer.Write(Reference);
            writer.Write(Limit);
            writer.Write(Wavelength);
            writer.Write(Frequency);
            writer.Write(IsAutoWavelength);
            writer.Write(Model);
            writer.Write(DeviceId);
            writer.Write((int)ReadingType);
            writer.Write(IsThresholdExceeded);
            writer.Write(Temperature);
            writer.Write(ResistorValue);
            writer.Write(Notes);
        }

        public DateTime TimeStamp { get; private set; }
        public double Reading { get; private set; }
        /// <summary>
        /// "dBm", "dB" (reference mode) or a watts unit such as "mW".
        /// </summary>
        public string Units { get; private set; }
        /// <summary>
        /// The reference level; NaN when the reading has none.
        /// </summary>
        public double Reference { get; private set; }
        /// <summary>
        /// The pass/fail limit; NaN when the reading has none.
        /// </summary>
        public double Limit { get; private set; }
        public int Wavelength { get; private set; }
        public int Frequency { get; private set; }
        public bool IsAutoWavelength { get; private set; }
        public string Model { get; private set; }
        public string DeviceId { get; private set; }
        public ReadingValueType ReadingType { get; private set; }
        /// <summary>
        /// Internal setters let code in this assembly fill the measurement details after
        /// construction, while outside code can only read them.
        /// </summary>
        public bool IsThresholdExceeded { get; internal set; }
        public double Temperature { get; internal set; }
        public double ResistorValue { get; internal set; }
        public string Notes { get; set; }

        public bool IsRefMode
        {
            // Only the exact string "dB" counts; "dBm" is an absolute reading, not reference mode.
            get { return Units == "dB"; }
        }

        public bool IsWattsMode
        {
            // Ordinal test of the last character: "mW" and "W" are watts mode, "dBm" and an empty
            // string are not.
            get { return Units.EndsWith("W", StringComparison.Ordinal); }
        }

        /// <summary>
        /// Null when the record has no limit; otherwise whether the reading reaches the limit.
        /// </summary>
        public bool? Pass
        {
            get
            {
                if (double.IsNaN(Limit))
                    return null;
                // Example: Reading -20 dBm against Limit -25 passes (-20 >= -25); a reading equal
                // to the limit also passes. A NaN reading compares false and so fails.
                return Reading >= Limit;
            }
        }

        /// <summary>
        /// The reference and limit by name, as other reading values carry them.
        /// </summary>
        public IPropertyBag AuxInfo
        {
            get
            {
                // A new bag is built on each call, so changes to it do not reach the record.
                var bag = new PropertyBag();
                if (!double.IsNaN(Reference))
                    bag.Set("Reference", Reference);
                if (!double.IsNaN(Limit))
                    bag.Set("LowLimit", Limit);
                return bag;
            }
        }

        /// <summary>
        /// Writes the record as one PowerMeterReading element of an FC2 inspection result.
        /// Numbers are written in the invariant culture; a missing reference or limit is left out.
        /// </summary>
        public void SerializeAsFC2XML(XmlWriter writer)
        {
            writer.WriteStartElement("PowerMeterReading");
            // The "o" round-trip format keeps the full date, time, fraction and DateTimeKind
            // information.
            writer.WriteElementString("TimeStamp", TimeStamp.ToString("o", CultureInfo.InvariantCulture));
            // "R" writes a double that parses back to the same value, e.g. -12.345 stays -12.345.
            writer.WriteElementString("Reading", Reading.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Units", Units);
            writer.WriteElementString("Wavelength", Wavelength.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Frequency", Frequency.ToString(CultureInfo.InvariantCulture));
            // bool.ToString gives "True" or "False", with capitals.
            writer.WriteElementString("IsAutoWavelength", IsAutoWavelength.ToString());
            writer.WriteElementString("ReadingType", ReadingType.ToString());
            if (!double.IsNaN(Reference))
                writer.WriteElementString("Reference", Reference.ToString("R", CultureInfo.InvariantCulture));
            if (!double.IsNaN(Limit))
            {
                writer.WriteElementString("Limit", Limit.ToString("R", CultureInfo.InvariantCulture));
                // Pass has a value here because Limit was just checked for NaN.
                writer.WriteElementString("Result", Pass.Value ? "PASS" : "FAIL");
            }
            writer.WriteElementString("Model", Model);
            writer.WriteElementString("DeviceId", DeviceId);
            writer.WriteElementString("Notes", Notes ?? string.Empty);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // Invariant culture keeps the decimal point, e.g. "-12.5 dBm @ 1310 nm".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} @ {2} nm", Reading, Units, Wavelength);
        }
    }
}
