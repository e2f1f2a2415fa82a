using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// One ring of the inspection criteria: its inner and outer diameter in micrometers and the
    /// pass/fail limits for defects, scratches, dirt and chips inside it. A maximum of
    /// double.MaxValue (int.MaxValue for counts) means no limit; a minimum of 0 means none.
    /// The limits are kept in one table so the binary, XML and device dictionary forms stay in step.
    /// </summary>
    [Serializable]
    public class InspectionZone : IDisposable
    {
        #region Limit table

        /// <summary>
        /// Name of a limit in XML, its key in a device profile dictionary, and its default.
        /// </summary>
        private struct Limit
        {
            public string Name;
            public string DictKey;
            public bool IsCount;
            public bool IsMinimum;
        }

        private static readonly Limit[] _limits = 
        {
            new Limit { Name = "MinimumDefectDiameter", DictKey = "mindefectdiam", IsMinimum = true },
            new Limit { Name = "MaximumDefectDiameter", DictKey = "maxdefectdiam" },
            new Limit { Name = "MaximumDefectAreaSum", DictKey = "maxsumdefectarea" },
            new Limit { Name = "MaximumNumDefectParticles", DictKey = "maxnumdefect", IsCount = true },
            new Limit { Name = "MinimumScratchWidth", DictKey = "minscratchwidth", IsMinimum = true },
            new Limit { Name = "MaximumScratchWidth", DictKey = "maxscratchwidth" },
            new Limit { Name = "MaximumNumScratches", DictKey = "maxnumscratch", IsCount = true },
            new Limit { Name = "MinimumDirtDiameter", DictKey = "mindirtdiam", IsMinimum = true },
            new Limit { Name = "MaximumDirtDiameter", DictKey = "maxdirtdiam" },
            new Limit { Name = "MaximumDirtDiameterSum", DictKey = "maxsumdirtdiam" },
            new Limit { Name = "MinimumDirtArea", DictKey = "mindirtarea", IsMinimum = true },
            new Limit { Name = "MaximumDirtArea", DictKey = "maxdirtarea" },
            new Limit { Name = "MaximumDirtAreaSum", DictKey = "maxsumdirtarea" },
            new Limit { Name = "MaximumNumDirtParticles", DictKey = "maxnumdirt", IsCount = true },
            new Limit { Name = "MinimumChipDiameter", DictKey = "minchipdiam", IsMinimum = true },
            new Limit { Name = "MaximumChipDiameter", DictKey = "maxchipdiam" },
            new Limit { Name = "MaximumChipDiameterSum", DictKey = "maxsumchipdiam" },
            new Limit { Name = "MinimumChipRadialExtent", DictKey = "minchipextent", IsMinimum = true },
            new Limit { Name = "MaximumChipRadialExtent", DictKey = "maxchipextent" },
            new Limit { Name = "MaximumChipRadialExtentSum", DictKey = "maxsumchipextent" },
            new Limit { Name = "MinimumChipArea", DictKey = "minchiparea", IsMinimum = true },
            new Limit { Name = "MaximumChipArea", DictKey = "maxchiparea" },
            new Limit { Name = "MaximumChipAreaSum", DictKey = "maxsumchiparea" },
            new Limit { Name = "MaximumNumChipParticles", DictKey = "maxnumchip", IsCount = true },
        };

        private static readonly Dictionary<string, int> _limitIndex = BuildLimitIndex();

        private static Dictionary<string, int> BuildLimitIndex()
        {
            var index = new Dictionary<string, int>();
            for (int i = 0; i < _limits.Length; i++)
            {
                index[_limits[i].Name] = i;
            }
            return index;
        }

        private static double DefaultOf(Limit limit)
        {
            return limit.IsMinimum ? 0.0 : (limit.IsCount ? int.MaxValue : double.MaxValue);
        }

        /// <summary>
        /// Counts are held as doubles here and read out as ints.
        /// </summary>
        private double[] _values = new double[_limits.Length];

        private double Get(string name) { return _values[_limitIndex[name]]; }

        private void Set(string name, double value) { _values[_limitIndex[name]] = value; }

        #endregion

        /// <summary>
        /// Four ASCII bytes "izon" read as an Int32, marking the start of a zone block in a
        /// profile stream.
        /// </summary>
        private static readonly int _InspectionZoneMagicNumber = BitConverter.ToInt32(Encoding.ASCII.GetBytes("izon"), 0);
        private const double _InspectionZoneVersion = 1.0;

        #region Construction

        /// <summary>
        /// A new zone has no limits, 0 to 125 micrometers and a red outer ring.
        /// </summary>
        public InspectionZone()
        {
            for (int i = 0; i < _limits.Length; i++)
            {
                _values[i] = DefaultOf(_limits[i]);
            }
            Name = string.Empty;
            OuterDiameter = 125.0;
            OuterDiameterColor = Color.Red;
        }

        public InspectionZone(ProfileStreamReader reader)
            : this()
        {
            ReadFrom(reader);
        }

        /// <summary>
        /// Takes the zone name and diameters of an imported result. The import holds no limits, so
        /// they stay unlimited.
        /// </summary>
        internal InspectionZone(ZoneEvaluationResult zoneEval, XmlDocument importXml)
            : this()
        {
            Name = zoneEval.Name;
            InnerDiameter = zoneEval.InnerDiameter;
            OuterDiameter = zoneEval.OuterDiameter;

            if (importXml != null && zoneEval.Name != null)
            {
                foreach (XmlNode zoneNode in importXml.GetElementsByTagName("InspectionZone"))
                {
                    XmlAttribute nameAttr = zoneNode.Attributes == null ? null : zoneNode.Attributes["ZoneName"];
                    XmlNode zoneName = nameAttr ?? zoneNode.SelectSingleNode("ZoneName");
                    if (zoneName == null || zoneName.InnerText != zoneEval.Name)
                        continue;

                    XmlNode inner = zoneNode.SelectSingleNode("InnerDiameterUM");
                    if (inner != null)
                        InnerDiameter = inner.InnerText.TryParseDouble(InnerDiameter);
                    XmlNode outer = zoneNode.SelectSingleNode("OuterDiameterUM");
                    if (outer != null)
                        OuterDiameter = outer.InnerText.TryParseDouble(OuterDiameter);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads a zone of a device (SmartClassFiber) profile dictionary. Numbers may be held as
        /// text or as numbers; keys are matched without regard to case.
        /// </summary>
        internal InspectionZone(Dictionary<string, object> zoneDict)
            : this()
        {
            foreach (KeyValuePair<string, object> entry in zoneDict)
            {
                string key = entry.Key.ToLowerInvariant();
                switch (key)
                {
                    case "name": Name = entry.Value.TryToString(); break;
                    case "id": InnerDiameter = ToDouble(entry.Value, InnerDiameter); break;
                    case "od": OuterDiameter = ToDouble(entry.Value, OuterDiameter); break;
                    case "color": OuterDiameterColor = ToColor(entry.Value, OuterDiameterColor); break;
                    case "hasexclusionzone":
                        HasExclusionZone = entry.Value is bool ? (bool)entry.Value : entry.Value.TryToString().EqualsIgnoreCase("on");
                        break;
                    case "exclusionid": ExclusionZoneInnerDiameter = ToDouble(entry.Value, ExclusionZoneInnerDiameter); break;
                    case "exclusionod": ExclusionZoneOuterDiameter = ToDouble(entry.Value, ExclusionZoneOuterDiameter); break;
                    default:
                        for (int i = 0; i < _limits.Length; i++)
                        {
                            if (_limits[i].DictKey == key)
                                _values[i] = ToDouble(entry.Value, _values[i]);
                        }
                        break;
                }
            }
        }

        private static double ToDouble(object value, double defaultValue)
        {
            if (value == null)
                return defaultValue;
            if (value is string)
                return ((string)value).TryParseDouble(defaultValue);
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static Color ToColor(object value, Color defaultValue)
        {
            if (value is Color)
                return (Color)value;
            if (value is System.Drawing.Color)
                return Color.FromArgb(((System.Drawing.Color)value).ToArgb());
            if (value is int)
                return Color.FromArgb((int)value);
            return value == null ? defaultValue : Color.FromArgb(value.TryToString().TryParseHexInt(defaultValue.ToArgb()) | unchecked((int)0xff000000));
        }

        #endregion

        #region Properties

        public string Name { get; set; }
        public double InnerDiameter { get; set; }
        public double OuterDiameter { get; set; }
        public Color OuterDiameterColor { get; set; }

        public bool HasExclusionZone { get; set; }
        public double ExclusionZoneInnerDiameter { get; set; }
        public double ExclusionZoneOuterDiameter { get; set; }

        /// <summary>
        /// Whether each area-sum limit is an area in square micrometers or a percentage of the
        /// zone area (see GetZoneArea).
        /// </summary>
        public UnitType MaxDefectAreaSumUnitType { get; set; }
        public UnitType MaxDirtAreaSumUnitType { get; set; }
        public UnitType MaxChipAreaSumUnitType { get; set; }

        public double MinimumDefectDiameter { get { return Get("MinimumDefectDiameter"); } set { Set("MinimumDefectDiameter", value); } }
        public double MaximumDefectDiameter { get { return Get("MaximumDefectDiameter"); } set { Set("MaximumDefectDiameter", value); } }
        public double MaximumDefectAreaSum { get { return Get("MaximumDefectAreaSum"); } set { Set("MaximumDefectAreaSum", value); } }
        public int MaximumNumDefectParticles { get { return (int)Get("MaximumNumDefectParticles"); } set { Set("MaximumNumDefectParticles", value); } }

        public double MinimumScratchWidth { get { return Get("MinimumScratchWidth"); } set { Set("MinimumScratchWidth", value); } }
        public double MaximumScratchWidth { get { return Get("MaximumScratchWidth"); } set { Set("MaximumScratchWidth", value); } }
        public int MaximumNumScratches { get { return (int)Get("MaximumNumScratches"); } set { Set("MaximumNumScratches", value); } }

        public double MinimumDirtDiameter { get { return Get("MinimumDirtDiameter"); } set { Set("MinimumDirtDiameter", value); } }
        public double MaximumDirtDiameter { get { return Get("MaximumDirtDiameter"); } set { Set("MaximumDirtDiameter", value); } }
        public double MaximumDirtDiameterSum { get { return Get("MaximumDirtDiameterSum"); } set { Set("MaximumDirtDiameterSum", value); } }
        public double MinimumDirtArea { get { return Get("MinimumDirtArea"); } set { Set("MinimumDirtArea", value); } }
        public double MaximumDirtArea { get { return Get("MaximumDirtArea"); } set { Set("MaximumDirtArea", value); } }
        public double MaximumDirtAreaSum { get { return Get("MaximumDirtAreaSum"); } set { Set("MaximumDirtAreaSum", value); } }
        public int MaximumNumDirtParticles { get { return (int)Get("MaximumNumDirtParticles"); } set { Set("MaximumNumDirtParticles", value); } }

        public double MinimumChipDiameter { get { return Get("MinimumChipDiameter"); } set { Set("MinimumChipDiameter", value); } }
        public double MaximumChipDiameter { get { return Get("MaximumChipDiameter"); } set { Set("MaximumChipDiameter", value); } }
        public double MaximumChipDiameterSum { get { return Get("MaximumChipDiameterSum"); } set { Set("MaximumChipDiameterSum", value); } }
        public double MinimumChipRadialExtent { get { return Get("MinimumChipRadialExtent"); } set { Set("MinimumChipRadialExtent", value); } }
        public double MaximumChipRadialExtent { get { return Get("MaximumChipRadialExtent"); } set { Set("MaximumChipRadialExtent", value); } }
        public double MaximumChipRadialExtentSum { get { return Get("MaximumChipRadialExtentSum"); } set { Set("MaximumChipRadialExtentSum", value); } }
        public double MinimumChipArea { get { return Get("MinimumChipArea"); } set { Set("MinimumChipArea", value); } }
        public double MaximumChipArea { get { return Get("MaximumChipArea"); } set { Set("MaximumChipArea", value); } }
        public double MaximumChipAreaSum { get { return Get("MaximumChipAreaSum"); } set { Set("MaximumChipAreaSum", value); } }
        public int MaximumNumChipParticles { get { return (int)Get("MaximumNumChipParticles"); } set { Set("MaximumNumChipParticles", value); } }

        #endregion

        #region Methods

        /// <summary>
        /// Area of the ring in square micrometers, the whole that percentage area-sum limits refer to.
        /// </summary>
        public double GetZoneArea()
        {
            return Math.PI / 4.0 * (OuterDiameter * OuterDiameter - InnerDiameter * InnerDiameter);
        }

        /// <summary>
        /// Brings every minimum into range before it is reported: a negative minimum becomes 0 and a
        /// minimum above its maximum becomes that maximum.
        /// </summary>
        public void CorrectMinimums()
        {
            for (int i = 0; i < _limits.Length; i++)
            {
                if (!_limits[i].IsMinimum)
                    continue;

                if (_values[i] < 0 || double.IsNaN(_values[i]))
                    _values[i] = 0;

                int max;
                if (_limitIndex.TryGetValue(_limits[i].Name.Replace("Minimum", "Maximum"), out max) && _values[i] > _values[max])
                    _values[i] = _values[max];
            }
        }

        public void CopyFrom(InspectionZone other)
        {
            Array.Copy(other._values, _values, _values.Length);
            Name = other.Name;
            InnerDiameter = other.InnerDiameter;
            OuterDiameter = other.OuterDiameter;
            OuterDiameterColor = other.OuterDiameterColor;
            HasExclusionZone = other.HasExclusionZone;
            ExclusionZoneInnerDiameter = other.ExclusionZoneInnerDiameter;
            ExclusionZoneOuterDiameter = other.ExclusionZoneOuterDiameter;
            MaxDefectAreaSumUnitType = other.MaxDefectAreaSumUnitType;
            MaxDirtAreaSumUnitType = other.MaxDirtAreaSumUnitType;
            MaxChipAreaSumUnitType = other.MaxChipAreaSumUnitType;
        }

        /// <summary>
        /// Writes the zone as a device profile dictionary, with the keys the constructor reads.
        /// </summary>
        internal void CopyTo(Dictionary<string, object> zoneDict)
        {
            zoneDict["name"] = Name;
            zoneDict["active"] = "on";
            zoneDict["id"] = InnerDiameter;
            zoneDict["od"] = OuterDiameter;
            zoneDict["color"] = System.Drawing.Color.FromArgb(OuterDiameterColor.ToArgb());
            zoneDict["hasexclusionzone"] = HasExclusionZone;
            zoneDict["exclusionid"] = ExclusionZoneInnerDiameter;
            zoneDict["exclusionod"] = ExclusionZoneOuterDiameter;
            for (int i = 0; i < _limits.Length; i++)
            {
                if (_limits[i].IsCount)
                    zoneDict[_limits[i].DictKey] = (int)_values[i];
                else
                    zoneDict[_limits[i].DictKey] = _values[i];
            }
        }

        #endregion

        #region Stream read/write

        public void ReadFrom(ProfileStreamReader reader)
        {
            if (reader.ReadInt32() != _InspectionZoneMagicNumber)
                throw new IOException("Invalid InspectionZone stream. Magic number does not match.");

            double version = reader.ReadDouble();
            if (version > _InspectionZoneVersion)
                throw new IOException("Unsupported InspectionZone format version: " + version.ToInvariantString());

            Name = reader.ReadString();
            InnerDiameter = reader.ReadDouble();
            OuterDiameter = reader.ReadDouble();
            OuterDiameterColor = Color.FromArgb(reader.ReadInt32());
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                double value = reader.ReadDouble();
                if (i < _values.Length)
                    _values[i] = value;
            }
        }

        /// <summary>
        /// The exclusion zone and the area-sum unit types are not part of the block: the profile
        /// keeps them in its property bag.
        /// </summary>
        public void WriteTo(ProfileStreamWriter writer)
        {
            writer.Write(_InspectionZoneMagicNumber);
            writer.Write(_InspectionZoneVersion);
            writer.Write(Name);
            writer.Write(InnerDiameter);
            writer.Write(OuterDiameter);
            writer.Write(OuterDiameterColor.ToArgb());
            writer.Write(_values.Length);
            for (int i = 0; i < _values.Length; i++)
            {
                writer.Write(_values[i]);
            }
        }

        #endregion

        #region Xml

        /// <summary>
        /// Limits left at "no limit" are not written; FromXElement restores them as such.
        /// </summary>
        public XElement ToXElement()
        {
            XElement zone = new XElement("InspectionZone",
                new XElement("Name", Name),
                new XElement("InnerDiameter", InnerDiameter.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("OuterDiameter", OuterDiameter.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("OuterDiameterColor", OuterDiameterColor.ToArgb().ToString("X8", CultureInfo.InvariantCulture)),
                new XElement("MaxDefectAreaSumUnitType", MaxDefectAreaSumUnitType.ToString()),
                new XElement("MaxDirtAreaSumUnitType", MaxDirtAreaSumUnitType.ToString()),
                new XElement("MaxChipAreaSumUnitType", MaxChipAreaSumUnitType.ToString()));

            if (HasExclusionZone)
            {
                zone.Add(new XElement("ExclusionZone",
                    new XAttribute("InnerDiameter", ExclusionZoneInnerDiameter.ToString("R", CultureInfo.InvariantCulture)),
                    new XAttribute("OuterDiameter", ExclusionZoneOuterDiameter.ToString("R", CultureInfo.InvariantCulture))));
            }

            for (int i = 0; i < _limits.Length; i++)
            {
                if (_values[i] != DefaultOf(_limits[i]))
                    zone.Add(new XElement(_limits[i].Name, _values[i].ToString("R", CultureInfo.InvariantCulture)));
            }
            return zone;
        }

        public void FromXElement(XElement zone)
        {
            Name = zone.GetElementValue("Name") ?? string.Empty;
            InnerDiameter = zone.GetElementValue("InnerDiameter").TryParseDouble(0.0);
            OuterDiameter = zone.GetElementValue("OuterDiameter").TryParseDouble(0.0);
            OuterDiameterColor = Color.FromArgb(zone.GetElementValue("OuterDiameterColor").TryParseHexInt(OuterDiameterColor.ToArgb()));
            MaxDefectAreaSumUnitType = ParseUnitType(zone.GetElementValue("MaxDefectAreaSumUnitType"));
            MaxDirtAreaSumUnitType = ParseUnitType(zone.GetElementValue("MaxDirtAreaSumUnitType"));
            MaxChipAreaSumUnitType = ParseUnitType(zone.GetElementValue("MaxChipAreaSumUnitType"));

            XElement exclusion = zone.Element("ExclusionZone");
            HasExclusionZone = exclusion != null;
            if (exclusion != null)
            {
                ExclusionZoneInnerDiameter = exclusion.GetAttributeValue("InnerDiameter").TryParseDouble(0.0);
                ExclusionZoneOuterDiameter = exclusion.GetAttributeValue("OuterDiameter").TryParseDouble(0.0);
            }

            for (int i = 0; i < _limits.Length; i++)
            {
                _values[i] = zone.GetElementValue(_limits[i].Name).TryParseDouble(DefaultOf(_limits[i]));
            }
        }

        private static UnitType ParseUnitType(string value)
        {
            UnitType unitType;
            return Enum.TryParse(value, out unitType) ? unitType : UnitType.Absolute;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The zone holds no unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
