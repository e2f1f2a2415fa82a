/*
 * Holds the pass/fail outcome and the dirt, chip, defect and scratch statistics for one inspection
 * zone. An instance is built either from a native ZoneResult together with its Zone limits, or
 * from an FC2 XML element. It can be written as FC2 XML, through ISerializable, or through the
 * FAST binary writer. The native fail word and the XML ResultMask use one bit layout, and both are
 * decoded the same way into the per-limit PassesMax flags. The ISerializable pair depends on
 * matching entry names, and the FAST reader and writer pair depends on matching field order.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using System.Globalization;
using System.Xml.Serialization;
using EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Evaluation
{
    /// <summary>
    /// Because the class is marked Serializable and implements ISerializable, the formatter calls
    /// GetObjectData and the protected (SerializationInfo, StreamingContext) constructor instead of
    /// copying fields on its own.
    /// </summary>
    [Serializable]
    public class ZoneEvaluationResult : ISerializable, IFASTSerializable
    {
        /// <summary>
        /// Stamped into ISerializable data. On read, a stored version newer than this is rejected,
        /// and an equal or older one is accepted.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.0");
        /// <summary>
        /// Written by GetObjectData and replaced by the stored value when the object is
        /// deserialized.
        /// </summary>
        Version version = CurVersion;

        /// <summary>
        /// A default instance starts with all five summary flags passing, while every PassesMax
        /// flag stays false and every count and sum stays 0. The ISerializable constructor runs
        /// this first and then overwrites each value.
        /// </summary>
        public ZoneEvaluationResult()
        {
            PassesAll = true;
            PassesDefects = true;
            PassesScratches = true;
            PassesDirt = true;
            PassesChips = true;
        }

        public string Name { get; set; }
        /// <summary>
        /// Only the XML constructor fills the diameters. The native, ISerializable and FAST paths
        /// leave them at 0.
        /// </summary>
        public double InnerDiameter { get; set; }
        public double OuterDiameter { get; set; }
        /// <summary>
        /// When built from native data, PassesAll is true only when the whole fail word is zero.
        /// </summary>
        public bool PassesAll { get; set; }
        public bool PassesDefects { get; set; }
        public bool PassesScratches { get; set; }
        public bool PassesDirt { get; set; }
        public bool PassesChips { get; set; }

        public int TotalDefectCount { get; set; }
        public int IgnoredDefectCount { get; set; }
        public int FailedDefectCount { get; set; }
        public double DefectAreaSum { get; set; }
    
        public int TotalScratchCount { get; set; }
        public int IgnoredScratchCount { get; set; }
        public int FailedScratchCount { get; set; }

        public int TotalDirtCount { get; set; }
        public int IgnoredDirtCount { get; set; }
        public int FailedDirtCount { get; set; }
        public double DirtAreaSum { get; set; }
        public double DirtDiameterSum { get; set; }

        public int TotalChipCount { get; set; }
        public int IgnoredChipCount { get; set; }
        public int FailedChipCount { get; set; }
        public double ChipAreaSum { get; set; }
        public double ChipDiameterSum { get; set; }
        public double ChipRadialExtentSum { get; set; }

        public bool PassesMaxDefectDiam { get; set; }
        public bool PassesMaxDefectAreaSum { get; set; }
        public bool PassesMaxNumDefects { get; set; }

        public bool PassesMaxScratchWidth { get; set; }
        public bool PassesMaxNumScratches { get; set; }

        public bool PassesMaxDirtDiam { get; set; }
        public bool PassesMaxDirtDiamSum { get; set; }
        public bool PassesMaxDirtArea { get; set; }
        public bool PassesMaxDirtAreaSum { get; set; }
        public bool PassesMaxNumDirtParticles { get; set; }

        public bool PassesMaxChipDiam { get; set; }
        public bool PassesMaxChipDiamSum { get; set; }
        public bool PassesMaxChipRadExt { get; set; }
        public bool PassesMaxChipRadExtSum { get; set; }
        public bool PassesMaxChipArea { get; set; }
        public bool PassesMaxChipAreaSum { get; set; }
        public bool PassesMaxNumChipParticles { get; set; }

        /// <summary>
        /// Decodes the native fail word into summary and per-limit flags, then copies counts and
        /// sums across. Failed counts are derived by comparing each total with the zone's maximum.
        /// </summary>
        internal ZoneEvaluationResult(Zone zoneInfo, ZoneResult zoneResult)
        {
            this.Name = zoneInfo.Name;
            this.PassesAll = zoneResult.IsFail == 0;
            // The group masks combine the single-limit bits decoded below: 0x7000 is
            // 0x1000|0x2000|0x4000 for defects, 0x18000 is 0x8000|0x10000 for scratches, 0x1F
            // covers bits 0x1 through 0x10 for dirt, and 0xEC0 is 0x40|0x80|0x200|0x400|0x800 for
            // chips.
            this.PassesDefects = (zoneResult.IsFail & 0x7000) == 0;
            this.PassesScratches = (zoneResult.IsFail & 0x18000) == 0;
            this.PassesDirt = (zoneResult.IsFail & 0x1F) == 0;
            this.PassesChips = (zoneResult.IsFail & 0xEC0) == 0;

            this.TotalDefectCount = zoneResult.NumDefect;
            this.IgnoredDefectCount = zoneResult.NumIgnoredDefect;

            // Once the total reaches the zone maximum, every item counts as failed; below it, the
            // NumOverMax value is used. Example: 5 defects with MaxNumDefect 3 gives 5, and 2
            // defects with max 3 and NumOverMaxDefect 1 gives 1. The same rule is applied to
            // scratches, dirt and chips.
            this.FailedDefectCount = zoneResult.NumDefect >= zoneInfo.MaxNumDefect ? zoneResult.NumDefect : zoneResult.NumOverMaxDefect;
            this.DefectAreaSum = zoneResult.SumDefectArea;
            this.TotalScratchCount = zoneResult.NumScratch;
            this.IgnoredScratchCount = zoneResult.NumIgnoredScratch;
            this.FailedScratchCount = zoneResult.NumScratch >= zoneInfo.MaxNumScratch ? zoneResult.NumScratch : zoneResult.NumOverMaxScratch;
            this.TotalDirtCount = zoneResult.NumDirt;
            this.IgnoredDirtCount = zoneResult.NumIgnoredDirt;
            this.DirtAreaSum = zoneResult.SumDirtArea;
            this.DirtDiameterSum = zoneResult.SumDirtDiam;
            this.FailedDirtCount = zoneResult.NumDirt >= zoneInfo.MaxNumDirt ? zoneResult.NumDirt : zoneResult.NumOverMaxDirt;
            this.TotalChipCount = zoneResult.NumChip;
            this.IgnoredChipCount = zoneResult.NumIgnoredChip;
            this.ChipAreaSum = zoneResult.SumChipArea;
            this.ChipDiameterSum = zoneResult.SumChipDiam;
            this.ChipRadialExtentSum = zoneResult.SumChipExtent;
            this.FailedChipCount = zoneResult.NumChip >= zoneInfo.MaxNumChip ? zoneResult.NumChip : zoneResult.NumOverMaxChip;

            // Each PassesMax flag is true when its one bit is clear. For example, IsFail 0x1040
            // fails the defect-diameter and chip-diameter checks, clears PassesAll, PassesDefects
            // and PassesChips, and passes everything else.
            this.PassesMaxDefectDiam = (zoneResult.IsFail & 0x1000) == 0;
            this.PassesMaxDefectAreaSum = (zoneResult.IsFail & 0x2000) == 0;
            this.PassesMaxNumDefects = (zoneResult.IsFail & 0x4000) == 0;

            this.PassesMaxScratchWidth = (zoneResult.IsFail & 0x10000) == 0;
            this.PassesMaxNumScratches = (zoneResult.IsFail & 0x8000) == 0;

            this.PassesMaxDirtDiam = (zoneResult.IsFail & 0x1) == 0;
            this.PassesMaxDirtDiamSum = (zoneResult.IsFail & 0x4) == 0;
            this.PassesMaxDirtArea = (zoneResult.IsFail & 0x2) == 0;
            this.PassesMaxDirtAreaSum = (zoneResult.IsFail & 0x8) == 0;
            this.PassesMaxNumDirtParticles = (zoneResult.IsFail & 0x10) == 0;

            this.PassesMaxChipDiam = (zoneResult.IsFail & 0x40) == 0;
            this.PassesMaxChipDiamSum = (zoneResult.IsFail & 0x200) == 0;
            this.PassesMaxChipRadExt = (zoneResult.IsFail & 0x20) == 0;
            this.PassesMaxChipRadExtSum = (zoneResult.IsFail & 0x100) == 0;
            this.PassesMaxChipArea = (zoneResult.IsFail & 0x80) == 0;
            this.PassesMaxChipAreaSum = (zoneResult.IsFail & 0x400) == 0;
            this.PassesMaxNumChipParticles = (zoneResult.IsFail & 0x800) == 0;
        }

        /// <summary>
        /// Rebuilds a result from an InspectionZone element of the shape SerializeAsFC2XML writes.
        /// A ZoneName attribute is required: if it is missing, the indexer yields null and reading
        /// Value throws. This constructor does not chain to the default one, so a summary flag
        /// whose element is absent stays false. Child elements with no matching case are skipped.
        /// </summary>
        internal ZoneEvaluationResult(XmlNode zoneInfo)
        {
            Name = zoneInfo.Attributes["ZoneName"].Value;
            foreach (XmlNode child in zoneInfo.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Passes":
                        // bool.Parse accepts the True or False text that bool.ToString writes,
                        // ignoring case and surrounding white space. Any other text throws
                        // FormatException and stops construction.
                        PassesAll = bool.Parse(child.InnerText);
                        break;
                    case "PassesDirt":
                        this.PassesDirt = bool.Parse(child.InnerText);
                        break;
                    case "PassesChips":
                        this.PassesChips = bool.Parse(child.InnerText);
                        break;
                    case "PassesDefects":
                        this.PassesDefects = bool.Parse(child.InnerText);
                        break;
                    case "PassesScratches":
                        this.PassesScratches = bool.Parse(child.InnerText);
                        break;
                    case "InnerDiameterUM":
                        // The diameters here come from the element text, which the writer takes
                        // from its InspectionZone argument rather than from this object.
                        this.InnerDiameter = MiscUtils.TryParseDouble(child.InnerText, 0.0);
                        break;
                    case "OuterDiameterUM":
                        this.OuterDiameter = MiscUtils.TryParseDouble(child.InnerText, 0.0);
                        break;
                    case "DirtParticleCount":
                        this.TotalDirtCount = MiscUtils.TryParseInt(child.InnerText, 0);
                        break;
                    case "IgnoredDirtParticleCount":
                        this.IgnoredDirtCount = MiscUtils.TryParseInt(child.InnerText, 0);
                        break;
                    case "DirtParticleAreaUM2":
                        this.DirtAreaSum = MiscUtils.TryParseDouble(child.InnerText, 0.0);
                        break;
                    case "ChipParticleCount":
                        this.TotalChipCount = MiscUtils.TryParseInt(child.InnerText, 0);
                        break;
                    case "IgnoredChipParticleCount":                        
                        this.IgnoredChipCount = MiscUtils.TryParseInt(child.InnerText, 0);
                        break;
                    case "DefectParticleCount":
                        this.TotalDefectCount = MiscUtils.TryParseInt(child.InnerText, 0);
                        break;
                    case "IgnoredDefectParticleCount":
                        this.IgnoredDefectCount = MiscUtils.TryParseInt(child.InnerText, 0);
                        break;
                    case "ScratchCount":
                        this.TotalScratchCount = MiscUtils.TryParseInt(child.InnerText, 0);
                        break;
                    case "IgnoredScratchCount":
                        this.IgnoredScratchCount = MiscUtils.TryParseInt(child.InnerText, 0);
                        break;
                    // These four elements are recognised and skipped, so their values are not
                    // stored.
                    case "ChipOverMaxDiameterCount":
                        break;
                    case "DefectOverMaxDiameterCount":
                        break;
                    case "DirtOverMaxDiameterCount":
                        break;
                    case "ScratchOverMaxWidth":
                        break;
                }
            }

            // ResultMask is read as hex text and uses the same bit layout as the native fail word.
            // An absent attribute gives 0, which makes every PassesMax flag true. The summary
            // flags are not taken from this mask; they come from the elements above.
            int resultMask = zoneInfo.Attributes["ResultMask"] != null ? MiscUtils.TryParseHexInt(zoneInfo.Attributes["ResultMask"].InnerText, 0) : 0;
            PassesMaxDefectDiam = ((resultMask & 0x1000) == 0);
            PassesMaxDefectAreaSum = ((resultMask & 0x2000) == 0);
            PassesMaxNumDefects = ((resultMask & 0x4000) == 0);

            PassesMaxScratchWidth = ((resultMask & 0x10000) == 0);
            PassesMaxNumScratches = ((resultMask & 0x8000) == 0);

            PassesMaxDirtDiam = ((resultMask & 0x1) == 0);
            PassesMaxDirtDiamSum = ((resultMask & 0x4) == 0);
            PassesMaxDirtArea = ((resultMask & 0x2) == 0);
            PassesMaxDirtAreaSum = ((resultMask & 0x8) == 0);
            PassesMaxNumDirtParticles = ((resultMask & 0x10) == 0);

            PassesMaxChipDiam = ((resultMask & 0x40) == 0);
            PassesMaxChipDiamSum = ((resultMask & 0x200) == 0);
            PassesMaxChipRadExt = ((resultMask & 0x20) == 0);
            PassesMaxChipRadExtSum = ((resultMask & 0x100) == 0);
            PassesMaxChipArea = ((resultMask & 0x80) == 0);
            PassesMaxChipAreaSum = ((resultMask & 0x400) == 0);
            PassesMaxNumChipParticles = ((resultMask & 0x800) == 0);
        }

        /// <summary>
        /// Writes one InspectionZone element. The diameters come from the inspectionZone argument
        /// and are formatted with two decimals in invariant culture, so 125 becomes 125.00. The
        /// area sums are also written in invariant culture, which keeps a period as the decimal
        /// separator.
        /// </summary>
        public void SerializeAsFC2XML(XmlTextWriter xmlWriter, InspectionZone inspectionZone)
        {
            xmlWriter.WriteStartElement("InspectionZone");
            // ZoneName is the only attribute written. With no ResultMask, reading this element
            // back through the XML constructor sets every PassesMax flag true.
            xmlWriter.WriteAttributeString("ZoneName", this.Name);

            // For a write-then-read round trip, these element names must match the cases in the
            // XML constructor. Booleans are written as True or False.
            xmlWriter.WriteElementString("Passes", this.PassesAll.ToString());
            xmlWriter.WriteElementString("PassesDirt", this.PassesDirt.ToString());
            xmlWriter.WriteElementString("PassesChips", this.PassesChips.ToString());
            xmlWriter.WriteElementString("PassesDefects", this.PassesDefects.ToString());
            xmlWriter.WriteElementString("PassesScratches", this.PassesScratches.ToString());

            xmlWriter.WriteElementString("InnerDiameterUM", inspectionZone.InnerDiameter.ToString("F2", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("OuterDiameterUM", inspectionZone.OuterDiameter.ToString("F2", CultureInfo.InvariantCulture));

            xmlWriter.WriteElementString("DirtParticleCount", this.TotalDirtCount.ToString());
            xmlWriter.WriteElementString("DirtParticleAreaUM2", this.DirtAreaSum.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("ChipParticleCount", this.TotalChipCount.ToString());
            xmlWriter.WriteElementString("ChipParticleAreaUM2", this.ChipAreaSum.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("ScratchCount", this.TotalScratchCount.ToString());
            xmlWriter.WriteElementString("DefectParticleCount", this.TotalDefectCount.ToString());
            xmlWriter.WriteElementString("DefectParticleAreaUM2", this.DefectAreaSum.ToString(CultureInfo.InvariantCulture));

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Chains to the default constructor, then checks the stored version before reading
        /// anything else. A stored version above 1.0 throws IncompatibleFormatVersionException, and
        /// 1.0 or lower goes on. Each GetBoolean, GetInt32, GetDouble or GetString call throws
        /// SerializationException if its name is missing, so every entry GetObjectData writes must
        /// be present.
        /// </summary>
        protected ZoneEvaluationResult(SerializationInfo info, StreamingContext context)
            : this()
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > CurVersion)
                throw new IncompatibleFormatVersionException(typeof(ZoneEvaluationResult), CurVersion, version);

            // These names must match those in GetObjectData exactly. Their order does not matter,
            // because SerializationInfo looks entries up by name.
            PassesAll = info.GetBoolean("PassesAll");
            PassesDefects = info.GetBoolean("PassesDefects");
            PassesScratches = info.GetBoolean("PassesScratches");
            PassesDirt = info.GetBoolean("PassesDirt");
            PassesChips = info.GetBoolean("PassesChips");

            TotalDefectCount = info.GetInt32("TotalDefectCount");
            IgnoredDefectCount = info.GetInt32("IgnoredDefectCount");
            FailedDefectCount = info.GetInt32("FailedDefectCount");
            DefectAreaSum = info.GetDouble("DefectAreaSum");

            TotalScratchCount = info.GetInt32("TotalScratchCount");
            IgnoredScratchCount = info.GetInt32("IgnoredScratchCount");
            FailedScratchCount = info.GetInt32("FailedScratchCount");

            TotalDirtCount = info.GetInt32("TotalDirtCount");
            IgnoredDirtCount = info.GetInt32("IgnoredDirtCount");
            FailedDirtCount = info.GetInt32("FailedDirtCount");
            DirtAreaSum = info.GetDouble("DirtAreaSum");
            DirtDiameterSum = info.GetDouble("DirtDiameterSum");

            TotalChipCount = info.GetInt32("TotalChipCount");
            IgnoredChipCount = info.GetInt32("IgnoredChipCount");
            FailedChipCount = info.GetInt32("FailedChipCount");
            ChipAreaSum = info.GetDouble("ChipAreaSum");
            ChipDiameterSum = info.GetDouble("ChipDiameterSum");
            ChipRadialExtentSum = info.GetDouble("ChipRadialExtentSum");

            PassesMaxDefectDiam = info.GetBoolean("PassesMaxDefectDiam");
            PassesMaxDefectAreaSum = info.GetBoolean("PassesMaxDefectAreaSum");
            PassesMaxNumDefects = info.GetBoolean("PassesMaxNumDefects");

            PassesMaxScratchWidth = info.GetBoolean("PassesMaxScratchWidth");
            PassesMaxNumScratches = info.GetBoolean("PassesMaxNumScratches");

            PassesMaxDirtDiam = info.GetBoolean("PassesMaxDirtDiam");
            PassesMaxDirtDiamSum = info.GetBoolean("PassesMaxDirtDiamSum");
            PassesMaxDirtArea = info.GetBoolean("PassesMaxDirtArea");
            PassesMaxDirtAreaSum = info.GetBoolean("PassesMaxDirtAreaSum");
            PassesMaxNumDirtParticles = info.GetBoolean("PassesMaxNumDirtParticles");

            PassesMaxChipDiam = info.GetBoolean("PassesMaxChipDiam");
            PassesMaxChipDiamSum = info.GetBoolean("PassesMaxChipDiamSum");
            PassesMaxChipRadExt = info.GetBoolean("PassesMaxChipRadExt");
            PassesMaxChipRadExtSum = info.GetBoolean("PassesMaxChipRadExtSum");
            PassesMaxChipArea = info.GetBoolean("PassesMaxChipArea");
            PassesMaxChipAreaSum = info.GetBoolean("PassesMaxChipAreaSum");
            PassesMaxNumChipParticles = info.GetBoolean("PassesMaxNumChipParticles");

            Name = info.GetString("Name");
        }

        /// <summary>
        /// Stores the version and every count, sum, flag and Name under fixed names. InnerDiameter
        /// and OuterDiameter are not included, so they read back as 0.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("PassesAll", this.PassesAll);
            info.AddValue("PassesDefects", this.PassesDefects);
            info.AddValue("PassesScratches", this.PassesScratches);
            info.AddValue("PassesDirt", this.PassesDirt);
            info.AddValue("PassesChips", this.PassesChips);

            info.AddValue("TotalDefectCount", this.TotalDefectCount);
            info.AddValue("IgnoredDefectCount", this.IgnoredDefectCount);
            info.AddValue("FailedDefectCount", this.FailedDefectCount);
            info.AddValue("DefectAreaSum", this.DefectAreaSum);

            info.AddValue("TotalScratchCount", this.TotalScratchCount);
            info.AddValue("IgnoredScratchCount", this.IgnoredScratchCount);
            info.AddValue("FailedScratchCount", this.FailedScratchCount);

            info.AddValue("TotalDirtCount", this.TotalDirtCount);
            info.AddValue("IgnoredDirtCount", this.IgnoredDirtCount);
            info.AddValue("FailedDirtCount", this.FailedDirtCount);
            info.AddValue("DirtAreaSum", this.DirtAreaSum);
            info.AddValue("DirtDiameterSum", this.DirtDiameterSum);

            info.AddValue("TotalChipCount", this.TotalChipCount);
            info.AddValue("IgnoredChipCount", this.IgnoredChipCount);
            info.AddValue("FailedChipCount", this.FailedChipCount);
            info.AddValue("ChipAreaSum", this.ChipAreaSum);
            info.AddValue("ChipDiameterSum", this.ChipDiameterSum);
            info.AddValue("ChipRadialExtentSum", this.ChipRadialExtentSum);

            info.AddValue("PassesMaxDefectDiam", this.PassesMaxDefectDiam);
            info.AddValue("PassesMaxDefectAreaSum", this.PassesMaxDefectAreaSum);
            info.AddValue("PassesMaxNumDefects", this.PassesMaxNumDefects);

            info.AddValue("PassesMaxScratchWidth", this.PassesMaxScratchWidth);
            info.AddValue("PassesMaxNumScratches", this.PassesMaxNumScratches);

            info.AddValue("PassesMaxDirtDiam", this.PassesMaxDirtDiam);
            info.AddValue("PassesMaxDirtDiamSum", this.PassesMaxDirtDiamSum);
            info.AddValue("PassesMaxDirtArea", this.PassesMaxDirtArea);
            info.AddValue("PassesMaxDirtAreaSum", this.PassesMaxDirtAreaSum);
            info.AddValue("PassesMaxNumDirtParticles", this.PassesMaxNumDirtParticles);

            info.AddValue("PassesMaxChipDiam", this.PassesMaxChipDiam);
            info.AddValue("PassesMaxChipDiamSum", this.PassesMaxChipDiamSum);
            info.AddValue("PassesMaxChipRadExt", this.PassesMaxChipRadExt);
            info.AddValue("PassesMaxChipRadExtSum", this.PassesMaxChipRadExtSum);
            info.AddValue("PassesMaxChipArea", this.PassesMaxChipArea);
            info.AddValue("PassesMaxChipAreaSum", this.PassesMaxChipAreaSum);
            info.AddValue("PassesMaxNumChipParticles", this.PassesMaxNumChipParticles);

            info.AddValue("Name", this.Name);
        }

        /// <summary>
        /// Reads the FAST binary layout in this order: five summary flags, then for each group its
        /// counts followed by its double sums, then the seventeen PassesMax flags, and Name last.
        /// The stream carries no version, so a change to this sequence must be made in
        /// FASTSerialize too. Otherwise every later field is read from shifted bytes.
        /// </summary>
        public ZoneEvaluationResult(BinaryReaderEx reader)
        {
            PassesAll = reader.ReadBoolean();
            PassesDefects = reader.ReadBoolean();
            PassesScratches = reader.ReadBoolean();
            PassesDirt = reader.ReadBoolean();
            PassesChips = reader.ReadBoolean();

            // The defect group is four values: total, ignored and failed counts as Int32, then the
            // area sum as a double.
            TotalDefectCount = reader.ReadInt32();
            IgnoredDefectCount = reader.ReadInt32();
            FailedDefectCount = reader.ReadInt32();
            DefectAreaSum = reader.ReadDouble();

            TotalScratchCount = reader.ReadInt32();
            IgnoredScratchCount = reader.ReadInt32();
            FailedScratchCount = reader.ReadInt32();

            // The dirt group adds a diameter sum after the area sum, and the chip group below adds
            // a radial-extent sum after that, so the group sizes differ.
            TotalDirtCount = reader.ReadInt32();
            IgnoredDirtCount = reader.ReadInt32();
            FailedDirtCount = reader.ReadInt32();
            DirtAreaSum = reader.ReadDouble();
            DirtDiameterSum = reader.ReadDouble();

            TotalChipCount = reader.ReadInt32();
            IgnoredChipCount = reader.ReadInt32();
            FailedChipCount = reader.ReadInt32();
            ChipAreaSum = reader.ReadDouble();
            ChipDiameterSum = reader.ReadDouble();
            ChipRadialExtentSum = reader.ReadDouble();

            PassesMaxDefectDiam = reader.ReadBoolean();
            PassesMaxDefectAreaSum = reader.ReadBoolean();
            PassesMaxNumDefects = reader.ReadBoolean();

            PassesMaxScratchWidth = reader.ReadBoolean();
            PassesMaxNumScratches = reader.ReadBoolean();

            PassesMaxDirtDiam = reader.ReadBoolean();
            PassesMaxDirtDiamSum = reader.ReadBoolean();
            PassesMaxDirtArea = reader.ReadBoolean();
            PassesMaxDirtAreaSum = reader.ReadBoolean();
            PassesMaxNumDirtParticles = reader.ReadBoolean();

            PassesMaxChipDiam = reader.ReadBoolean();
            PassesMaxChipDiamSum = reader.ReadBoolean();
            PassesMaxChipRadExt = reader.ReadBoolean();
            PassesMaxChipRadExtSum = reader.ReadBoolean();
            PassesMaxChipArea = reader.ReadBoolean();
            PassesMaxChipAreaSum = reader.ReadBoolean();
            PassesMaxNumChipParticles = reader.ReadBoolean();

            Name = reader.ReadString();
        }

        /// <summary>
        /// Writes fields in exactly the order the BinaryReaderEx constructor reads them. No version
        /// is written, so the two methods must be changed together.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(PassesAll);
            writer.Write(PassesDefects);
            writer.Write(PassesScratches);
            writer.Write(PassesDirt);
            writer.Write(PassesChips);

            writer.Write(TotalDefectCount);
            writer.Write(IgnoredDefectCount);
            writer.Write(FailedDefectCount);
            writer.Write(DefectAreaSum);

            writer.Write(TotalScratchCount);
            writer.Write(IgnoredScratchCount);
            writer.Write(FailedScratchCount);

            writer.Write(TotalDirtCount);
            writer.Write(IgnoredDirtCount);
            writer.Write(FailedDirtCount);
            writer.Write(DirtAreaSum);
            writer.Write(DirtDiameterSum);

            writer.Write(TotalChipCount);
            writer.Write(IgnoredChipCount);
            writer.Write(FailedChipCount);
            writer.Write(ChipAreaSum);
            writer.Write(ChipDiameterSum);
            writer.Write(ChipRadialExtentSum);

            writer.Write(PassesMaxDefectDiam);
            writer.Write(PassesMaxDefectAreaSum);
            writer.Write(PassesMaxNumDefects);

            writer.Write(PassesMaxScratchWidth);
            writer.Write(PassesMaxNumScratches);

            writer.Write(PassesMaxDirtDiam);
            writer.Write(PassesMaxDirtDiamSum);
            writer.Write(PassesMaxDirtArea);
            writer.Write(PassesMaxDirtAreaSum);
            writer.Write(PassesMaxNumDirtParticles);

            writer.Write(PassesMaxChipDiam);
            writer.Write(PassesMaxChipDiamSum);
            writer.Write(PassesMaxChipRadExt);
            writer.Write(PassesMaxChipRadExtSum);
            writer.Write(PassesMaxChipArea);
            writer.Write(PassesMaxChipAreaSum);
            writer.Write(PassesMaxNumChipParticles);

            // Name comes after every fixed-size field, matching the reader's final ReadString.
            writer.Write(Name);
        }
    }
}
