/*
 * Holds the inspection zone list and the saturation and epoxy-gap limits for one profile, and
 * moves them through four formats: the binary profile stream, .NET serialization, XML, and the
 * dictionaries and evaluation results used inside the assembly. Zones live in two stacks. The
 * active stack is what Zones exposes and NumberOfZones counts. The inactive stack keeps zones that
 * were switched off so that raising the count brings them back. Every format writes the active
 * zones first and then the inactive ones, and the readers rebuild both stacks by splitting at the
 * stored active count. A second, double-valued version, a name, a 16-byte overlay blob and an
 * active-zone index are only carried through the stream and XML formats.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Globalization;
using System.Text;
using System.IO;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.DotNetCommons;
using System.Xml;

namespace EVTARA.FIT.FiberChek.Profiles
{
    [Serializable]
    public class InspectionCriteria : ISerializable, IDisposable
    {
        #region ListStack (internal)
        /// <summary>
        /// List with stack operations. Pop takes the last element, so on an empty list the indexer
        /// throws; the callers check Count before popping.
        /// </summary>
        [Serializable]
        private class ListStack<T> : List<T>
        {
            public void Push(T item) { Add(item); }
            public T Pop()
            {
                T topObject = this[Count - 1];
                RemoveAt(Count - 1);
                return topObject;
            }
        }
        #endregion

        #region private data members

        /// <summary>
        /// Zones in use, in order; Zones wraps this same list, so every change here shows through
        /// it.
        /// </summary>
        private ListStack<InspectionZone> m_activeZones = new ListStack<InspectionZone>();
        /// <summary>
        /// Zones switched off by lowering NumberOfZones; the last one pushed is the first restored
        /// when the count rises again.
        /// </summary>
        private ListStack<InspectionZone> m_inactiveZones = new ListStack<InspectionZone>();
        
        /// <summary>
        /// Tag at the start of the binary stream; ReadFrom rejects a stream that does not start
        /// with it.
        /// </summary>
        private static readonly int _InspectionCriteriaMagicNumber = BitConverter.ToInt32(Encoding.ASCII.GetBytes("icri"), 0);
		/// <summary>
		/// Oldest stream format ReadFrom accepts, and also the version number WriteTo stamps on
		/// every stream it writes.
		/// </summary>
		private const double _MinInspectionCriteriaVersion = 1.3;

        /// <summary>
        /// Version of the XML and .NET serialization formats; readers reject any newer version. It
        /// is separate from the double-valued _version used by the stream format.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.0");
        private Version version = CurVersion;
        #endregion

        #region Construction
        public InspectionCriteria() 
        {
            // Zones must be created here because every other constructor chains to this one before
            // filling m_activeZones.
            Zones = new ReadOnlyCollection<InspectionZone>(m_activeZones);
        }

        internal InspectionCriteria(EvaluationResult evalResult, XmlDocument importXml)
            : this()
        {
            CopyFrom(evalResult, importXml);
        }

        internal InspectionCriteria(Dictionary<int, Dictionary<string, object>> zonesDict)
            : this()
        {
            CopyFrom(zonesDict);
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// Rebuilds the active list with one zone per zone evaluation result, in the result's
        /// order, and discards all inactive zones.
        /// </summary>
        internal void CopyFrom(EvaluationResult evalResult, XmlDocument importXml)
        {
            m_activeZones.Clear();
            m_inactiveZones.Clear();

            foreach (ZoneEvaluationResult zoneEval in evalResult.Zones)
            {
                m_activeZones.Add(new InspectionZone(zoneEval, importXml));
            }
        }

        /// <summary>
        /// Keeps only the entries whose "active" value reads "on" in any letter case. Other entries
        /// are dropped rather than becoming inactive zones, so an input with three entries, one of
        /// them "off", yields two active zones.
        /// </summary>
        internal void CopyFrom(Dictionary<int, Dictionary<string, object>> zonesDict)
        {
            m_activeZones.Clear();
            m_inactiveZones.Clear();

            foreach (int index in zonesDict.Keys)
            {
                var zoneDict = zonesDict[index];

                if (zoneDict.ContainsKey("active") && zoneDict["active"].TryToString().EqualsIgnoreCase("on"))
                {
                    m_activeZones.Add(new InspectionZone(zoneDict));
                }
            }
        }

        /// <summary>
        /// Writes only the active zones, to keys 0 to NumberOfZones-1, replacing any existing
        /// dictionary at those keys; other keys are left untouched.
        /// </summary>
        internal void CopyTo(Dictionary<int, Dictionary<string, object>> criteriaDict)
        {
            for (int index = 0; index < NumberOfZones; ++index)
            {
                criteriaDict[index] = new Dictionary<string, object>();
                m_activeZones[index].CopyTo(criteriaDict[index]);
            }
        }

        #endregion

        #region Stream read/write
        public InspectionCriteria(ProfileStreamReader reader) : this() 
        { 
            ReadFrom(reader);
        }

        /// <summary>
        /// Fields must be read in exactly the order WriteTo writes them, because the stream carries
        /// no field markers.
        /// </summary>
        public void ReadFrom(ProfileStreamReader reader)
        {
            if (reader.ReadInt32() != _InspectionCriteriaMagicNumber)
                throw new IOException("Invalid InspectionCriteria stream. Magic number does not match.");

            _version = reader.ReadDouble();

            // A version of 0 skips the minimum check; any other value below 1.3 is rejected as
            // outdated.
            if (_version != 0 && _version < _MinInspectionCriteriaVersion)
                throw new OutdatedProfileFormatException("Outdated InspectionCriteria format version: " + _version.ToInvariantString());

            _name = reader.ReadString();

            // numZones is the active count and totalZones counts active plus inactive zones. For
            // example, 3 and 5 give zones 0-2 active and zones 3-4 inactive. If totalZones is not
            // larger than numZones, the second loop reads nothing.
            int numZones = reader.ReadInt32();
            int totalZones = reader.ReadInt32();

            m_activeZones.Clear();
            m_inactiveZones.Clear();

            int zindex = 0;
            for (; zindex < numZones; ++zindex)
                m_activeZones.Add(new InspectionZone(reader));

            for (; zindex < totalZones; ++zindex)
                m_inactiveZones.Add(new InspectionZone(reader));

            MaxEpoxyRingGap = reader.ReadDouble();
            MaxCoreSaturationPercent = reader.ReadDouble();

            // Reads the same 16-byte slot that WriteTo fills with zeros when no overlay exists.
            _circleOverlayData = reader.ReadCircleOverlay();

            _activeZone = reader.ReadInt32();
        }

        /// <summary>
        /// The layout is: tag, version, name, active count, total count, active zones, inactive
        /// zones, the two limits, the overlay slot and the active-zone index.
        /// </summary>
        public void WriteTo(ProfileStreamWriter writer)
        {
            writer.Write(_InspectionCriteriaMagicNumber);
            writer.Write(_MinInspectionCriteriaVersion);
            writer.Write(_name);
            writer.Write(m_activeZones.Count);
            writer.Write(m_activeZones.Count + m_inactiveZones.Count);

            for (int i = 0; i < m_activeZones.Count; ++i)
                m_activeZones[i].WriteTo(writer);

            for (int i = 0; i < m_inactiveZones.Count; ++i)
                m_inactiveZones[i].WriteTo(writer);

            writer.Write(MaxEpoxyRingGap);
            writer.Write(MaxCoreSaturationPercent);

            if (_circleOverlayData != null)
            {
                writer.Write(_circleOverlayData);
            }
            else
            {
                // Without circle overlay data, write zeroes in its place (16 bytes) so that the following data is read at the right offset.
                writer.WriteZeros(16);
            }

            writer.Write(_activeZone);
        }

        /// <summary>
        /// Setting NumberOfZones first makes the active list the same length as other's, so the
        /// index copy below stays in range. other must have 1 to 6 active zones, or the setter
        /// throws.
        /// </summary>
        public void CopyFrom(InspectionCriteria other)
        {
            MaxCoreSaturationPercent = other.MaxCoreSaturationPercent;
            MaxEpoxyRingGap = other.MaxEpoxyRingGap;
            NumberOfZones = other.NumberOfZones;

            for (int i = 0; i < m_activeZones.Count; ++i)
                m_activeZones[i].CopyFrom(other.m_activeZones[i]);

            // The inactive list grows with blank zones until it matches other's, and then each
            // zone is copied in place. Extra inactive zones already here are kept.
            for (int i = 0; i < other.m_inactiveZones.Count; ++i)
            {
                if (m_inactiveZones.Count == i)
                    m_inactiveZones.Add(new InspectionZone());

                m_inactiveZones[i].CopyFrom(other.m_inactiveZones[i]);
            }

            _version = other._version;
            _name = other._name;
        }
        #endregion

        #region IInspectionCriteria Members
        private double _maxCoreSaturationPercent;
        /// <summary>
        /// The fiber max core saturation value, beyond which the fiber core is considered to be too saturated.
        /// </summary>
        public double MaxCoreSaturationPercent
        {
            get { return _maxCoreSaturationPercent; }
            set
            {
                // Normalize values bigger than the int.MaxValue to be double.Max as that is what the legacy app did.
                // App will crash when it tries to open properties if it sees a number greater than int.MaxValue in 
                // the core saturation or the epoxy ring gap columns on the InspectionCriteria table.
                if (value >= int.MaxValue)
                    value = double.MaxValue;

                _maxCoreSaturationPercent = value;
            }
        }

        /// <summary>
        /// The maximum epoxy ring size before the end surface is considered epoxy encroached.
        /// </summary>
        public double MaxEpoxyRingGap { get; set; }

        public ReadOnlyCollection<InspectionZone> Zones { get; private set; }

        /// <summary>
        /// The number of zones that are applicable when inspecting a fiber end surface.
        /// </summary>
        public int NumberOfZones
        {
            get { return m_activeZones.Count; }
            // Shrinking moves zones from the end of the active list onto the inactive stack, and
            // growing pops them back, so zone order survives a round trip. Example: going from 4
            // zones to 2 pushes zone 3 and then zone 2. Going back to 4 pops zone 2 and then zone
            // 3. A new blank zone is made only when the inactive stack is empty.
            set
            {
                if (value < 1 || value > 6)
                    throw new ArgumentOutOfRangeException("The number of zones must be between 1 and 6, inclusive");

                int currentZones = m_activeZones.Count;
                int delta = value - currentZones;
                if (delta > 0)
                {
                    for (int i = 0; i < delta; ++i)
                    {
                        if (m_inactiveZones.Count > 0)
                        {
                            m_activeZones.Push(m_inactiveZones.Pop());
                        }
                        else
                        {
                            InspectionZone newZone = null;
                            
                            // Create a brand new zone
                            newZone = new InspectionZone();

                            m_activeZones.Push(newZone);
                        }
                    }
                }
                else if (delta < 0)
                {
                    for (int i = 0; i < -delta; ++i)
                    {
                        if (m_activeZones.Count > 0)
                        {
                            m_inactiveZones.Push(m_activeZones.Pop());
                        }
                    }
                }
            }
        }
        #endregion

        #region ISerializable Members

        protected InspectionCriteria(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Throws before reading anything else if the data comes from a newer format than
            // CurVersion.
            version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > CurVersion)
                throw new IncompatibleFormatVersionException(typeof(InspectionCriteria), CurVersion, version);

            MaxCoreSaturationPercent = info.GetDouble("MaxCoreSaturationPercent");
            MaxEpoxyRingGap = info.GetDouble("MaxEpoxyRingGap");

            int numberOfZones = info.GetInt32("NumberOfZones");
            // Reads the six slots "0" to "5" that GetObjectData always writes. Slots below the
            // stored count become active zones, and non-null later slots become inactive zones in
            // slot order.
            for (int i = 0; i < 6; ++i)
            {
                InspectionZone zone = info.GetValue(i.ToString(System.Globalization.CultureInfo.InvariantCulture), typeof(InspectionZone)) as InspectionZone;
                if (i < numberOfZones)
                {
                    m_activeZones.Add(zone);
                }
                else if (zone != null)
                {
                    m_inactiveZones.Add(zone);
                }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("MaxCoreSaturationPercent", MaxCoreSaturationPercent);
            info.AddValue("MaxEpoxyRingGap", MaxEpoxyRingGap);
            info.AddValue("NumberOfZones", NumberOfZones);
            // Always writes six slots: active zones first, then inactive zones, then nulls.
            // Example: 2 active and 1 inactive zone gives slots 0-1 active, slot 2 inactive[0] and
            // slots 3-5 null.
            for (int i = 0; i < 6; ++i)
            {
                InspectionZone zone = null;
                if (i < NumberOfZones)
                {
                    // There's an active zone in the criteria
                    zone = m_activeZones[i];
                }
                else if (m_inactiveZones.Count > (i - NumberOfZones))
                {
                    // There's an inactive zone in the criteria - it may just be empty - which is set through a closure to an inactive zone but the object not removed...
                    zone = m_inactiveZones[i - NumberOfZones];
                }

                info.AddValue(i.ToString(System.Globalization.CultureInfo.InvariantCulture), zone);
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes both the active and the inactive zones, since both lists hold live zone
            // objects.
            foreach (InspectionZone zone in m_activeZones.Concat(m_inactiveZones))
            {
                zone.Dispose();
            }
        }
        #endregion

        #region Xml

        public void FromXElement(XElement criteria)
        {
            // A missing or unreadable Version attribute yields null, which skips the compatibility
            // check.
            version = criteria.GetAttributeValue("Version").TryParseVersion();
            if (version != null && version > CurVersion)
                throw new IncompatibleFormatVersionException(typeof(InspectionCriteria), CurVersion, version);

            // A missing element parses to double.MaxValue, the same "no limit" value that
            // ToXElement leaves out, so an unlimited value survives a round trip.
            MaxCoreSaturationPercent = criteria.GetElementValue("MaxCoreSaturationPercent").TryParseDouble(double.MaxValue);
            MaxEpoxyRingGap = criteria.GetElementValue("MaxEpoxyRingGap").TryParseDouble(double.MaxValue);

            int numberOfZones = criteria.GetElementValue("NumberOfZones").TryParseInt();
            int i = 0;
            // The first numberOfZones InspectionZone elements become active and the rest become
            // inactive, in document order. Zones are appended to whatever the lists already hold.
            foreach (var zoneElem in criteria.Elements("InspectionZone"))
            {
                InspectionZone zone = new InspectionZone();
                zone.FromXElement(zoneElem);
                if (i < numberOfZones)
                {
                    // There's an active zone in the criteria
                    m_activeZones.Add(zone);
                }
                else if (zone != null)
                {
                    // There's an inactive zone in the criteria - it may just be empty - which is set through a closure to an inactive zone but the object not removed...
                    m_inactiveZones.Add(zone);
                }
                ++i;
            }

            // LegacyInfo exists only when ToXElement had a non-default legacy field to write.
            // Without it, the legacy fields keep their current values.
            var legacyInfo = criteria.Element("LegacyInfo");
            if (legacyInfo != null)
            {
                _version = legacyInfo.GetElementValue("version").TryParseDouble();
                _name = legacyInfo.GetElementValue("name");
                string circleOverlayDataString = legacyInfo.GetElementValue("circleOverlayData");
                if (circleOverlayDataString != null)
                    _circleOverlayData = Convert.FromBase64String(circleOverlayDataString);

                _activeZone = legacyInfo.GetElementValue("activeZone").TryParseInt();
            }
        }

        public XElement ToXElement()
        {
            XElement criteria = new XElement("InspectionCriteria");
            criteria.Add(new XAttribute("Version", version ?? CurVersion));
            // Values normalized to double.MaxValue are left out so that FromXElement's default
            // restores them.
            if (MaxCoreSaturationPercent < double.MaxValue)
                criteria.Add(new XElement("MaxCoreSaturationPercent", MaxCoreSaturationPercent.ToInvariantString()));

            if (MaxEpoxyRingGap < double.MaxValue)
                criteria.Add(new XElement("MaxEpoxyRingGap", MaxEpoxyRingGap.ToInvariantString()));

            criteria.Add(new XElement("NumberOfZones", NumberOfZones.ToInvariantString()));

            // Uses the same slot mapping as GetObjectData, but null slots are skipped, so only
            // real zones appear as elements.
            for (int i = 0; i < 6; ++i)
            {
                InspectionZone zone = null;
                if (i < NumberOfZones)
                {
                    // There's an active zone in the criteria
                    zone = m_activeZones[i];
                }
                else if (m_inactiveZones.Count > (i - NumberOfZones))
                {
                    // There's an inactive zone in the criteria - it may just be empty - which is set through a closure to an inactive zone but the object not removed...
                    zone = m_inactiveZones[i - NumberOfZones];
                }
                if (zone != null)
                    criteria.Add(zone.ToXElement());
            }

            var legacyInfo = new XElement("LegacyInfo");
            // Each legacy field is written only when it differs from its default, and the
            // LegacyInfo element itself is added only if at least one was written.
            if (_version != 0)
            {
                legacyInfo.Add(new XElement("version", _version.ToInvariantString()));
            }
            if (!MiscUtils.IsNullOrEmpty(_name))
            {
                legacyInfo.Add(new XElement("name", _name));
            }
            if (_circleOverlayData != null && _circleOverlayData.Length > 0)
            {
                legacyInfo.Add(new XElement("circleOverlayData", Convert.ToBase64String(_circleOverlayData)));
            }
            if (_activeZone != 0)
            {
                legacyInfo.Add(new XElement("activeZone", _activeZone.ToInvariantString()));
            }

            if (legacyInfo.Elements().Any())
                criteria.Add(legacyInfo);

            return criteria;
        }
        #endregion




        /// <summary>
        /// Stream-format version as read by ReadFrom or FromXElement; WriteTo does not write it
        /// back.
        /// </summary>
        private double _version;

        private string _name;

        /// <summary>
        /// Opaque overlay bytes; in the stream they always take 16 bytes, either this data or
        /// zeros.
        /// </summary>
        private byte[] _circleOverlayData;

        private int _activeZone;
    }
}
