/*
 * Holds the settings of a fiber end-face inspection profile: fiber geometry, detection
 * sensitivities, per-zone pass/fail criteria, notes, identity and per-microscope metadata. It
 * converts them to and from a binary stream, XML, .NET serialization and a string-keyed
 * dictionary, and one way into an SCFInspectionProfile and from a legacy XML inspection summary.
 * The binary reader and writer must keep the same field order. Values the fixed layout lacks
 * travel in a trailing PropertyBag, which the reader keeps whole so that keys this class never
 * interprets are written back out. A private ProfileMetadataImpl mirrors per-microscope
 * association, activity and sort order to and from that same bag, and identity is a 64-bit UID
 * that AreEqual compares together with Name.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.SmartClassFiber;
using FiberLib;
using EVTARA.FIT.FiberChek.Properties;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// This class is used to store information about the type and size of the fiber being inspected.
    /// It allows the user to specify defect, scratch, and dirt sensitivities, and specify the number of zones
    /// to discretize the fiber to perform pass/fail criteria on defects in each zone.
    /// </summary>
    [Serializable]
    public class InspectionProfile :
        ISerializable,
        IEquatable<InspectionProfile>,
        ICopyableWithMetadata<InspectionProfile>,
        ICopyable<InspectionProfile>,
        IDisposable
    {
        #region Static Fields and Methods

        /// <summary>
        /// Value every binary profile stream must start with. The static constructor sets it to the
        /// four ASCII bytes of "inpr" read as an Int32 in the platform's byte order, so ReadFrom
        /// rejects any stream whose first four bytes differ.
        /// </summary>
        private static readonly int _ProfileMagicNumber;
        /// <summary>
        /// Lowest header format version ReadFrom accepts, set to 2.1 in the static constructor.
        /// WriteTo writes this value as the header version, so files this class writes always pass
        /// that check.
        /// </summary>
        private static readonly double _MinProfileVersion;

        /// <summary>
        /// Version of the .NET-serialization and XML forms; a stored version higher than this makes
        /// the serialization constructor and FromXElement throw IncompatibleFormatVersionException.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.0");

        public static InspectionProfile NewDefaultProfile()
        {
            return NewDefaultProfile(3);
        }

        public static InspectionProfile NewDefaultProfile(int numZones)
        {
            // Starts from the binary profile embedded as a resource, so every field not
            // overwritten below comes from it. The resource's UID is dropped from the bag and
            // replaced by a fresh random one, flagged "NewUID" the same way ReadFrom flags a file
            // that has no UID.
            InspectionProfile prof = new InspectionProfile(new MemoryStream(Resources.DefaultProfile));
            prof.Name = "";
            prof.OriginalName = "";
            prof._dotNetPropBag.Remove("UID");
            prof.UID = NewUID();
            prof._dotNetPropBag.Set("NewUID", true);
            // The zone count is set before the loop, which then gives each of the first numZones
            // zones an outer diameter of 125.
            prof.Criteria.NumberOfZones = numZones;
            for (int i = 0; i < numZones; i++)
                prof.Criteria.Zones[i].OuterDiameter = 125;

            // Metadata was already built from the resource's bag during loading; these writes
            // override it for every MicroscopeType value. A new profile therefore starts
            // unassociated and inactive everywhere, with the sort index 32767 that
            // GetActualSortIndex also returns when no index is stored.
            prof.Metadata.IsNewProfile = true;
            foreach (MicroscopeType mt in System.Enum.GetValues(typeof(MicroscopeType)))
            {
                prof.Metadata.IsAssociated[mt] = false;
                prof.Metadata.IsActive[mt] = false;
                prof.Metadata.SortIndex[mt] = 32767;

            }
            return prof;
        }

        public static InspectionProfile FromSCFProfileDict(Dictionary<string, object> orcaProfileDictionary)
        {
            InspectionProfile profile = null;
            // A dictionary carrying "fcprometadata" holds a whole binary profile as a Base64
            // string, read exactly like a .pro stream, so every field, the UID and the bag keys
            // come from it and only "schema" is added. Without that key the profile is the default
            // resource with the dictionary's individual keys laid over it.
            if (orcaProfileDictionary.ContainsKey("fcprometadata"))
            {
                profile = new InspectionProfile(new MemoryStream(Convert.FromBase64String(orcaProfileDictionary["fcprometadata"] as string)));
                string schema = orcaProfileDictionary.Get("schema") as string;
                if (!MiscUtils.IsNullOrWhiteSpace(schema))
                    profile.PutInPropertyBag("schema", schema);
            }
            else
            {

                profile = NewDefaultProfile(3);
                // CopyFrom(Dictionary) ends by assigning another random UID, replacing the one
                // NewDefaultProfile made; the "NewUID" flag from the default profile stays in the
                // bag.
                profile.CopyFrom(orcaProfileDictionary);
                profile.Metadata.IsNewProfile = true;
                if (orcaProfileDictionary.ContainsKey("profilesort"))
                {
                    Dictionary<int,int> dict = orcaProfileDictionary["profilesort"] as Dictionary<int,int>;
                    if(dict != null)
                    {
                        // Every supported microscope type gets the same sort index: the first
                        // non-zero value in enumeration order, or 0 when the map is empty or all
                        // zero. For example, values {0, 5, 5} give SortIndex 5; CopyTo(Dictionary)
                        // writes one shared value for every type, so that pair round-trips.
                        int nonZero = dict.Values.FirstOrDefault(i => i != 0);
                        profile.SortIndex = nonZero;
                    }
                }
            }
            return profile;
        }

        public static void ActivateProfileForDevice(InspectionProfile profile, MicroscopeType mt)
        {
            // Marks the profile as associated with one microscope type only, leaving IsActive and
            // the sort index unchanged. The association reaches the property bag only when WriteTo
            // syncs the metadata.
            ProfileMetadataImpl metadata = (ProfileMetadataImpl)profile.Metadata;
            if (metadata != null)
                metadata.IsAssociated[mt] = true;
        }

        private static long NewUID()
        {
            // The GUID's 16 bytes are folded to 8 by XOR-ing byte i + 8 into byte i, then read as
            // an Int64 in platform byte order. DoLoadFromFile and UIDFromName apply the same fold
            // to an MD5 hash.
            byte[] bytes = Guid.NewGuid().ToByteArray();
            for (int i = 0; i < 8; i++) bytes[i] ^= bytes[i + 8];
            return BitConverter.ToInt64(bytes, 0);
        }

        #endregion

        #region Initialization

        static InspectionProfile()
        {
            _ProfileMagicNumber = BitConverter.ToInt32(Encoding.ASCII.GetBytes("inpr"), 0);
            _MinProfileVersion = 2.1;
        }

        /// <summary>
        /// Loads a binary profile file; a file without a stored UID gets a random one.
        /// </summary>
        public InspectionProfile(string filePath) : this(filePath, false)
        { }

        /// <summary>
        /// With genUIDFromMD5 set, a file without a stored UID gets one derived from the MD5 of its
        /// bytes instead, so loading the same unchanged file twice yields the same UID.
        /// </summary>
        internal InspectionProfile(string filePath, bool genUIDFromMD5)
            : this()
        {
            DoLoadFromFile(filePath, genUIDFromMD5);
        }

        public InspectionProfile(Stream input)
            : this()
        {
            // this() runs first so the bag, Criteria and Metadata exist; ReadFrom then replaces
            // all three with what the stream holds.
            ReadFrom(new ProfileStreamReader(input));
        }


        public InspectionProfile(ProfileStreamReader reader)
            : this()
        {
            ReadFrom(reader);
        }

        private void DoLoadFromFile(string filePath, bool genUIDFromMD5)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                if (genUIDFromMD5)
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        // The result is kept in _uidIfMissing and is used only if the file's bag
                        // turns out to have no "UID" key.
                        byte[] fullHash = md5.ComputeHash(fs);
                        for (int i = 0; i < 8; i++) fullHash[i] ^= fullHash[i + 8];
                        _uidIfMissing = BitConverter.ToInt64(fullHash, 0);
                    }
                    // ComputeHash reads to the end of the file, so the stream must be rewound for
                    // ReadFrom to find the magic number at offset 0.
                    fs.Seek(0L, SeekOrigin.Begin);
                }

                ReadFrom(new ProfileStreamReader(fs));
            }
        }

        private bool TryLoadFromFile(string filePath, bool genUIDFromMD5)
        {
            // Returns false and logs a warning only for a header version below the minimum. A
            // wrong magic number, I/O errors and any other exception still propagate to the
            // caller.
            try
            {
                DoLoadFromFile(filePath, genUIDFromMD5);
                return true;
            }
            catch (OutdatedProfileFormatException ex)
            {
                FCProCore.Logger.Warn(ex.Message);
                return false;
            }
        }

        public void ReadFrom(ProfileStreamReader reader)
        {
            // Fields are read in the exact order and with the exact types WriteTo writes them. A
            // change to either method must be mirrored in the other, or every later field is
            // misread.
            if (reader.ReadInt32() != _ProfileMagicNumber)
                throw new IOException("Invalid InspectionProfile stream. Magic number does not match.");

            _profileVersion = reader.ReadDouble();
            // Version 0 passes, as does any value of at least 2.1. For example, 2.0 throws
            // OutdatedProfileFormatException, which TryLoadFromFile turns into false.
            if (_profileVersion != 0 && _profileVersion < _MinProfileVersion)
                throw new OutdatedProfileFormatException("Outdated InspectionProfile format version: " + _profileVersion.ToInvariantString());

            Name = reader.ReadString();
            // OriginalName records the name as loaded, so the metadata's NameChanged reports a
            // later rename.
            OriginalName = Name;
            // The integer scratch sensitivity in the fixed layout is held back until the bag is
            // read, because the bag may carry a double value that takes precedence.
            int scratchSens = reader.ReadInt32();
            CladdingDirtSensitivity = reader.ReadDouble();
            CladdingChipSensitivity = reader.ReadDouble();
            FerruleDirtSensitivity = reader.ReadDouble();

            _acquisitionDevice = reader.ReadString();
            _microscope = reader.ReadString();
            _magnification = reader.ReadString();
            _sensor = reader.ReadString();
            FindScratches = reader.ReadBoolean();
            FindDarkScratches = reader.ReadBoolean();
            MaximumNumScratches = reader.ReadInt32();
            CoreDiameter = reader.ReadDouble();
            CladdingDiameter = reader.ReadDouble();
            int val = reader.ReadInt32();
            // Stored as a FiberKindType number and translated to FiberType; WriteTo reverses this
            // with ToWSI.
            FiberType = FiberTypeUtils.FromWSI((FiberKindType)val);
            _mpp = reader.ReadDouble();
            _dualMag = reader.ReadBoolean();
            _mppHigh = reader.ReadDouble();
            _radiusHigh = reader.ReadDouble();
            _mppLow = reader.ReadDouble();
            _radiusLow = reader.ReadDouble();
            // Criteria reads its own block from the same reader, so its layout sits between the
            // fixed fields before and after it.
            Criteria = new InspectionCriteria(reader);
            _status = reader.ReadInt32();
            _index = reader.ReadInt32();
            _password = reader.ReadString();
            _circleOverlayData = reader.ReadCircleOverlay();
            _readOnly = reader.ReadBoolean();
            // Everything after the fixed layout is one property bag. The values below are taken
            // from it, and the bag itself is kept as _dotNetPropBag at the end.
            PropertyBag pb = reader.ReadPropertyBag();

            int? prevScratchSens = null;
            if (pb.HasProperty("PreviousScratchSensitivity"))
                prevScratchSens = pb.GetInt32("PreviousScratchSensitivity");

            double? scratchSensitivity = null;
            if (pb.HasProperty("ScratchSensitivity"))
                scratchSensitivity = pb.GetDouble("ScratchSensitivity");

            // The bag's double is used only when it exists and either no
            // PreviousScratchSensitivity was recorded or that record still equals the integer
            // field; otherwise the integer is converted. Integer 4 maps to 0.5 and any other n to
            // n / 9, so 3 gives 0.333 and 9 gives 1.0. A file whose integer changed without the
            // bag being updated therefore takes the integer.
            if ((prevScratchSens.HasValue && prevScratchSens.Value != scratchSens) || !scratchSensitivity.HasValue)
            {
                if (scratchSens == 4)
                    ScratchSensitivity = 0.5;
                else
                    ScratchSensitivity = scratchSens / 9.0;
            }
            else
                ScratchSensitivity = scratchSensitivity.Value;

            // Extract built-in serializable data from the ProfilePropertyBag.
            IsReadOnly = pb.GetBool("IsReadOnly");
            Notes = pb.GetString("Notes");
            // A file with no UID gets the hash-derived one when it was computed, else a random
            // one, and is marked "NewUID", so callers can tell that its identity was not stored
            // in the file.
            if (pb.HasProperty("UID"))
                UID = (long)pb.Get("UID");
            else
            {
                // _uidIfMissing is set only by DoLoadFromFile with genUIDFromMD5, so the stream
                // constructors always fall back to NewUID here.
                UID = _uidIfMissing.HasValue ? _uidIfMissing.Value : NewUID();
                pb.Set("NewUID", true);
            }

            // Per-zone values the fixed layout has no room for are looked up under keys such as
            // "Zone 0 - MaxDirtAreaSumUnitType". A missing key leaves the zone's value as
            // InspectionCriteria read it, and only zones Criteria already has are visited.
            for (int i = 0; i < Criteria.Zones.Count; i++)
            {
                object value = pb.Get(String.Format("Zone {0} - MaxDefectAreaSumUnitType", i));
                if (value != null) Criteria.Zones[i].MaxDefectAreaSumUnitType = (UnitType)value;

                value = pb.Get(String.Format("Zone {0} - MaxDirtAreaSumUnitType", i));
                if (value != null) Criteria.Zones[i].MaxDirtAreaSumUnitType = (UnitType)value;

                value = pb.Get(String.Format("Zone {0} - MaxChipAreaSumUnitType", i));
                if (value != null) Criteria.Zones[i].MaxChipAreaSumUnitType = (UnitType)value;

                value = pb.Get(String.Format("Zone {0} - HasExclusionZone", i));
                // The exclusion diameters are read whenever a HasExclusionZone key exists, true or
                // false. WriteTo writes the diameters only together with a true flag, and later
                // sets that flag to false without removing them.
                if (value != null)
                {
                    Criteria.Zones[i].HasExclusionZone = (bool)value;
                    value = pb.Get(String.Format("Zone {0} - ExclusionZoneInnerDiameter", i));
                    if (value != null) Criteria.Zones[i].ExclusionZoneInnerDiameter = (double)value;

                    value = pb.Get(String.Format("Zone {0} - ExclusionZoneOuterDiameter", i));
                    if (value != null) Criteria.Zones[i].ExclusionZoneOuterDiameter = (double)value;
                }
            }
            PasswordMD5HashBase64 = pb.GetString("PasswordHash");

            // The bag key "ProfileVersion" holds the edit Revision, not the header format version
            // kept in _profileVersion.
            object o = pb.Get("ProfileVersion");
            if (o != null) Revision = (int) o;

            // Without a "FerruleDiameter" key the property keeps its value, which is 0 on a
            // freshly constructed object; WriteTo drops the key for diameters of 0 or less.
            if (pb.HasProperty("FerruleDiameter"))
                FerruleDiameter = pb.GetDouble("FerruleDiameter");

            if (pb.HasProperty("EnableEndfaceDetection"))
                EnableEndfaceDetection = pb.GetBool("EnableEndfaceDetection");

            // Metadata is rebuilt from this bag before the bag is stored, so association, activity
            // and sort index come from the keys ProfileMetadataImpl reads. The bag keeps every
            // other key, including ones this class never reads, for WriteTo to carry forward.
            Metadata = new ProfileMetadataImpl(this, pb);
            _dotNetPropBag = pb;
        }

        /// <summary>
        /// These fixed-layout values are only stored and passed on by ReadFrom, WriteTo, CopyFrom
        /// and the XML LegacyInfo element; no other code here uses them. _profileVersion is the
        /// header version as read, and WriteTo writes the minimum version in its place.
        /// </summary>
        private double _profileVersion;
        private string _acquisitionDevice;
        private string _microscope;
        private string _magnification;
        private string _sensor;
        private double _mpp;
        private bool _dualMag;
        private double _mppHigh;
        private double _radiusHigh;
        private double _mppLow;
        private double _radiusLow;
        private int _status;
        private int _index;
        private string _password;
        private byte[] _circleOverlayData;
        private bool _readOnly;

        /// <summary>
        /// Fallback UID derived from the file's MD5, set only by DoLoadFromFile with genUIDFromMD5
        /// and null otherwise.
        /// </summary>
        private long? _uidIfMissing;

        /// <summary>
        /// Trailing key-value data from the last binary load, or an empty bag. It includes keys
        /// this class does not interpret, is copied by CopyFrom, and seeds every write.
        /// </summary>
        private PropertyBag _dotNetPropBag;

        public void WriteTo(ProfileStreamWriter writer)
        {
            // Writes go to a copy, so removing the "NewUID" marker and setting the keys below
            // leave the live bag unchanged; the marker therefore never reaches a written stream.
            PropertyBag propBag = new PropertyBag();
            propBag.CopyFrom(_dotNetPropBag);
            propBag.Remove("NewUID");

            writer.Write(_ProfileMagicNumber);
            writer.Write(_MinProfileVersion);

            writer.Write(Name);

            // The double goes into the bag and a rounded integer into the fixed layout, with that
            // integer also recorded as PreviousScratchSensitivity so ReadFrom can later tell
            // whether the integer was changed on its own. 0.5 maps to 4; otherwise the value is
            // round(s × 9) capped at 9. For example, 0.7 gives round(6.3) = 6, and 1.2 gives 11,
            // which is capped to 9.
            propBag.Set("ScratchSensitivity", ScratchSensitivity);
            int scratchSens;
            if (ScratchSensitivity == 0.5)
                scratchSens = 4;
            else
                scratchSens = Math.Min((int)Math.Round(ScratchSensitivity * 9.0), 9);

            writer.Write(scratchSens);
            propBag.Set("PreviousScratchSensitivity", scratchSens);

            writer.Write(CladdingDirtSensitivity);
            writer.Write(CladdingChipSensitivity);
            writer.Write(FerruleDirtSensitivity);

            writer.Write(_acquisitionDevice);
            writer.Write(_microscope);
            writer.Write(_magnification);
            writer.Write(_sensor);
            writer.Write(FindScratches);
            writer.Write(FindDarkScratches);
            writer.Write(MaximumNumScratches);
            writer.Write(CoreDiameter);
            writer.Write(CladdingDiameter);

            int val = (int)FiberTypeUtils.ToWSI(FiberType);
            writer.Write(val);
            writer.Write(_mpp);
            writer.Write(_dualMag);
            writer.Write(_mppHigh);
            writer.Write(_radiusHigh);
            writer.Write(_mppLow);
            writer.Write(_radiusLow);
            Criteria.WriteTo(writer);
            writer.Write(_status);
            writer.Write(_index);
            writer.Write(_password);

            // The overlay is written as stored, or as 16 zero bytes when none is held.
            if (_circleOverlayData != null)
                writer.Write(_circleOverlayData);
            else
                writer.WriteZeros(16);

            writer.Write(_readOnly);
            propBag.Set("IsReadOnly", IsReadOnly);

            propBag.Set("Notes", Notes);
            propBag.Set("UID", UID);

            // Unit types are stored as ints, and exclusion-zone keys are written only for zones
            // that have one. A zone whose bag already had the flag but no longer has an exclusion
            // zone gets the flag set to false, and its old diameter keys remain.
            for (int i = 0; i < Criteria.Zones.Count; i++)
            {
                propBag.Set(String.Format("Zone {0} - MaxDefectAreaSumUnitType", i),
                    (int)Criteria.Zones[i].MaxDefectAreaSumUnitType);
                propBag.Set(String.Format("Zone {0} - MaxDirtAreaSumUnitType", i),
                    (int)Criteria.Zones[i].MaxDirtAreaSumUnitType);
                propBag.Set(String.Format("Zone {0} - MaxChipAreaSumUnitType", i),
                    (int)Criteria.Zones[i].MaxChipAreaSumUnitType);
                if (Criteria.Zones[i].HasExclusionZone)
                {
                    propBag.Set(String.Format("Zone {0} - HasExclusionZone", i), true);
                    propBag.Set(String.Format("Zone {0} - ExclusionZoneInnerDiameter", i), Criteria.Zones[i].ExclusionZoneInnerDiameter);
                    propBag.Set(String.Format("Zone {0} - ExclusionZoneOuterDiameter", i), Criteria.Zones[i].ExclusionZoneOuterDiameter);
                }
                else if (propBag.HasProperty(String.Format("Zone {0} - HasExclusionZone", i)))
                    propBag.Set(String.Format("Zone {0} - HasExclusionZone", i), false);
            }

            propBag.Set("PasswordHash", PasswordMD5HashBase64);
            propBag.Set("ProfileVersion", Revision);

            ((ProfileMetadataImpl)Metadata).SyncToPropertyBag(propBag);

            // A ferrule diameter of 0 or less is left out of the bag altogether.
            if (FerruleDiameter > 0)
                propBag.Set("FerruleDiameter", FerruleDiameter);
            else
                propBag.Remove("FerruleDiameter");
            propBag.Set("EnableEndfaceDetection", EnableEndfaceDetection);
            // The bag goes last, after every fixed field, which is where ReadFrom expects it.
            writer.Write(propBag);
        }

        public void WriteTo(Stream output)
        {
            WriteTo(new ProfileStreamWriter(output));
        }

        public void WriteToFile(string filePath)
        {
            // FileMode.Create replaces any existing file with the same path.
            using (FileStream fs = File.Open(filePath, FileMode.Create))
            {
                WriteTo(new ProfileStreamWriter(fs));
            }
        }

        public string ComputeChecksum()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The checksum is the MD5 of the full binary serialization, written as 32
                // uppercase hex digits, so any field WriteTo writes, including Name and UID,
                // changes it.
                WriteTo(ms);
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(ms.ToArray());
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                        sb.Append(hash[i].ToString("X2"));

                    return sb.ToString();
                }
            }
        }

        #region Duplicate, CopyFrom, Clone Methods

        public InspectionProfile Clone()
        {
            return Clone(true);
        }

        public InspectionProfile Clone(bool includeMetadata)
        {
            InspectionProfile prof = new InspectionProfile();
            prof.CopyFrom(this, includeMetadata);
            // CopyFrom never sets OriginalName, so it is copied here. The UID is copied too, and
            // with includeMetadata false the clone keeps the metadata its constructor built.
            prof.OriginalName = OriginalName;
            return prof;
        }

        public InspectionProfile Duplicate()
        {
            InspectionProfile prof = new InspectionProfile();
            prof.CopyFrom(this, true);
            // A duplicate is a distinct profile: it gets a fresh UID, revision 0, is writable, and
            // has no original name, so NameChanged is true unless Name is empty. Association and
            // activity are kept, but every sort index is reset to 32767.
            prof.OriginalName = "";
            prof.IsReadOnly = false;
            prof.UID = NewUID();
            prof.Revision = 0;
            foreach (MicroscopeType mt in System.Enum.GetValues(typeof(MicroscopeType)))
                prof.Metadata.SortIndex[mt] = 32767;

            return prof;
        }

        public void CopyFrom(InspectionProfile other)
        {
            CopyFrom(other, true, true);
        }

        public void CopyFrom(InspectionProfile other, bool includeMetadata)
        {
            CopyFrom(other, includeMetadata, true);
        }

        public void CopyFrom(InspectionProfile other, bool includeMetadata, bool includeUID)
        {
            // Copying a profile onto itself does nothing.
            if (ReferenceEquals(this, other))
                return;

            CladdingChipSensitivity = other.CladdingChipSensitivity;
            CladdingDiameter = other.CladdingDiameter;
            CladdingDirtSensitivity = other.CladdingDirtSensitivity;
            CoreDiameter = other.CoreDiameter;
            FerruleDiameter = other.FerruleDiameter;
            FerruleDirtSensitivity = other.FerruleDirtSensitivity;
            FiberType = other.FiberType;
            FindDarkScratches = other.FindDarkScratches;
            FindScratches = other.FindScratches;
            EnableEndfaceDetection = other.EnableEndfaceDetection;
            IsReadOnly = other.IsReadOnly;
            MaximumNumScratches = other.MaximumNumScratches;
            Name = other.Name;
            Notes = other.Notes;
            PasswordMD5HashBase64 = other.PasswordMD5HashBase64;
            Revision = other.Revision;
            ScratchSensitivity = other.ScratchSensitivity;

            // With includeUID false the target keeps its own UID, so AreEqual still tells it apart
            // from the source even though Name was copied.
            if (includeUID)
                UID = other.UID;

            Criteria.CopyFrom(other.Criteria);
            // The source's bag is copied in whether or not metadata is included. The in-memory
            // metadata changes only when includeMetadata is set, and WriteTo later writes that
            // metadata over the bag's association keys.
            _dotNetPropBag.CopyFrom(other._dotNetPropBag);
            if (includeMetadata)
                Metadata.CopyFrom(other.Metadata);

            _profileVersion = other._profileVersion;
            _acquisitionDevice = other._acquisitionDevice;
            _microscope = other._microscope;
            _magnification = other._magnification;
            _sensor = other._sensor;
            _mpp = other._mpp;
            _dualMag = other._dualMag;
            _mppHigh = other._mppHigh;
            _radiusHigh = other._radiusHigh;
            _mppLow = other._mppLow;
            _radiusLow = other._radiusLow;
            _status = other._status;
            _index = other._index;
            _password = other._password;
            // Array assignment copies the reference, so both profiles share the same overlay
            // bytes.
            _circleOverlayData = other._circleOverlayData;
            _readOnly = other._readOnly;
        }
        #endregion

        #endregion //Initialization

        #region Public Properties

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Name of the profile.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Name as recorded at load, clone or ResetOriginalName; the metadata's NameChanged
        /// compares Name against it.
        /// </summary>
        public string OriginalName { get; private set; }

        public void ResetOriginalName()
        {
            // After this call, NameChanged reports false until Name changes again.
            OriginalName = Name;
        }

        /// <summary>
        /// Fiber Type of profile.
        /// </summary>
        public FiberType FiberType { get; set; }

        /// <summary>
        /// Cladding diameter of profile.
        /// </summary>
        public double CladdingDiameter { get; set; }

        /// <summary>
        /// Core diameter of profile.
        /// </summary>
        public double CoreDiameter { get; set; }

        /// <summary>
        /// Ferrule diameter of profile.
        /// </summary>
        public double FerruleDiameter { get; set; }

        /// <summary>
        /// Used to specify how strict the algorithm should be about blemishes in the cladding.
        /// </summary>
        public double CladdingChipSensitivity { get; set; }

        /// <summary>
        /// Used to specify how strict the algorithm should be about dirt in the cladding.
        /// </summary>
        public double CladdingDirtSensitivity { get; set; }

        /// <summary>
        /// Used to specify how strict the algorithm should be about dirt in the ferrule.
        /// </summary>
        public double FerruleDirtSensitivity { get; set; }

        /// <summary>
        /// Used to specify how strict the algorithm should be about scratches.
        /// </summary>
        public double ScratchSensitivity { get; set; }

        /// <summary>
        /// Used to specify whether the algorithm should look for scratches
        /// </summary>
        public bool FindScratches { get; set; }

        /// <summary>
        /// Used to specify whether the algorithm should specifically look for dark scratches
        /// </summary>
        public bool FindDarkScratches { get; set; }

        /// <summary>
        /// Maximum number of scratches.
        /// </summary>
        public int MaximumNumScratches { get; set; }

        /// <summary>
        /// Notes associated with this profile.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Kept in the bag under "PasswordHash" and in XML as PasswordMD5HashBase64; this class
        /// only stores and copies it.
        /// </summary>
        public string PasswordMD5HashBase64 { get; set; }

        /// <summary>
        /// The InspectionCriteria of the profile. The Criteria is the final pass/fail criteria.
        /// </summary>
        public InspectionCriteria Criteria { get; private set; }

        public bool EnableEndfaceDetection { get; set; }

        /// <summary>
        /// Identity that AreEqual compares along with Name. It is set by loading, NewUID, MatchUID
        /// or CopyFrom, and becomes 0 after an XML load with no parsable UID element.
        /// </summary>
        public long UID { get; private set; }

        /// <summary>
        /// Edit counter stored under the bag key "ProfileVersion". Duplicate resets it to 0,
        /// loading and CopyFrom set it, and IncrementRevision raises it by one.
        /// </summary>
        public int Revision { get; private set; }

        public void IncrementRevision()
        {
            Revision++;
        }
        #endregion Public Properties

        public FiberInfo GetFiberInfo()
        {
            return new FiberInfo(FiberType, CladdingDiameter, CoreDiameter);
        }

        public void MatchUID(InspectionProfile other)
        {
            // After this, AreEqual between the two profiles depends only on their names.
            UID = other.UID;
        }

        public void PutInPropertyBag(string key, object value)
        {
            // Keys set here reach every later binary write, except keys WriteTo overwrites with
            // its own values, such as "UID" or "Notes".
            if (_dotNetPropBag == null)
                _dotNetPropBag = new PropertyBag();

            _dotNetPropBag.Set(key, value);
        }

        public object GetFromPropertyBag(string key)
        {
            if (_dotNetPropBag != null)
                return _dotNetPropBag.Get(key);

            return null;
        }

        #region ToString(), Debug Info

        public override string ToString()
        {
            return Name;
        }

        public string DebugInfo
        {
            get
            {
                return String.Empty;
            }
        }

        #endregion ToString(), Debug Info

        #region Obsolete support for sort index.
        /// <summary>
        /// Single-value view over the per-microscope sort indexes: reading returns the FBPi entry
        /// only, while writing sets every supported type. A MicroscopeType outside
        /// SupportedMicroscopeTypes keeps its old index.
        /// </summary>
        public int SortIndex
        {
            get { return Metadata.SortIndex[MicroscopeType.FBPi]; }
            set
            {
                foreach (MicroscopeType mt in MicroscopeUtils.SupportedMicroscopeTypes)
                    Metadata.SortIndex[mt] = value;
            }
        }

        private void NormalizeActiveAndAssociated()
        {
            // Changes only the in-memory metadata; the bag is updated on the next WriteTo.
            foreach (MicroscopeType mt in MicroscopeUtils.SupportedMicroscopeTypes)
            {
                Metadata.IsAssociated[mt] = true;
                Metadata.IsActive[mt] = true;
            }
        }
        #endregion // Obsolete support for sort index.

        #region ISerializable members

        /// <summary>
        /// Format version read by the serialization constructor or FromXElement and written by
        /// GetObjectData and ToXElement. FromXElement can leave it null, in which case ToXElement
        /// writes CurVersion.
        /// </summary>
        Version version = CurVersion;
        /// <summary>
        /// This is the version information. It is used to determine whether old profiles or unexpected profiles are being handled.
        /// </summary>
        protected InspectionProfile(SerializationInfo info, StreamingContext context) : this()
        {
            // Only the fields GetObjectData writes are restored here. UID, Notes, Revision, the
            // password hash, ferrule diameter, metadata and the bag keep the values set by this().
            version = info.GetValue("Version", typeof(Version)) as Version;
            // A newer stored version throws; an equal or older one is read with the same keys.
            if (version > CurVersion)
                throw new IncompatibleFormatVersionException(typeof(InspectionProfile), CurVersion, version);

            IsReadOnly = info.GetBoolean("IsReadOnly");
            Name = info.GetString("Name");
            OriginalName = Name;
            FiberType = (FiberType)info.GetInt32("FiberType");
            CladdingDiameter = info.GetDouble("CladdingDiameter");
            CoreDiameter = info.GetDouble("CoreDiameter");
            CladdingChipSensitivity = info.GetDouble("CladdingChipSensitivity");
            CladdingDirtSensitivity = info.GetDouble("CladdingDirtSensitivity");
            FerruleDirtSensitivity = info.GetDouble("FerruleDirtSensitivity");
            ScratchSensitivity = info.GetDouble("ScratchSensitivity");
            FindScratches = info.GetBoolean("FindScratches");
            FindDarkScratches = info.GetBoolean("FindDarkScratches");
            MaximumNumScratches = info.GetInt32("MaximumNumScratches");
            Criteria = info.GetValue("Criteria", typeof(InspectionCriteria)) as InspectionCriteria;
        }

        /// <summary>
        /// This is the method used by the .NET Serializer to serialize this object when necessary
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes exactly the keys the serialization constructor reads, so a key added here
            // must also be read there.
            info.AddValue("Version", version);
            info.AddValue("IsReadOnly", IsReadOnly);
            info.AddValue("Name", Name);
            info.AddValue("FiberType", (int)FiberType);
            info.AddValue("CladdingDiameter", CladdingDiameter);
            info.AddValue("CoreDiameter", CoreDiameter);
            info.AddValue("CladdingChipSensitivity", CladdingChipSensitivity);
            info.AddValue("CladdingDirtSensitivity", CladdingDirtSensitivity);
            info.AddValue("FerruleDirtSensitivity", FerruleDirtSensitivity);
            info.AddValue("ScratchSensitivity", ScratchSensitivity);
            info.AddValue("FindScratches", FindScratches);
            info.AddValue("FindDarkScratches", FindDarkScratches);
            info.AddValue("MaximumNumScratches", MaximumNumScratches);
            info.AddValue("Criteria", Criteria);
        }
        #endregion

        #region Metadata Implementation
        /// <summary>
        /// Always a ProfileMetadataImpl, because the private setter is only ever given one; several
        /// methods rely on that when they cast it.
        /// </summary>
        public ProfileMetadata Metadata { get; private set; }
        #endregion // Metadata Implementation

        #region IEquatable<InspectionProfile> members

        public bool Equals(InspectionProfile other)
        {
            return AreEqual(this, other);
        }

        public static bool AreEqual(InspectionProfile p1, InspectionProfile p2)
        {
            // Two nulls are equal and one null is not. Otherwise profiles with the same Name,
            // compared ordinally, and the same UID are equal, whatever their other settings.
            if (ReferenceEquals(p1, null) && ReferenceEquals(p2, null))
                return true;

            if (ReferenceEquals(p1, null) != ReferenceEquals(p2, null))
                return false;

            return p1.Name == p2.Name && p1.UID == p2.UID;
        }
        #endregion // IEquatable<InspectionProfile> members

        #region IDisposable Members

        public void Dispose()
        {
            Metadata.Cast<IDisposable>().Dispose();
            Criteria.Dispose();
        }

        #endregion IDisposable Members

        #region constructors

        public InspectionProfile()
        {
            // Order matters: the bag must exist before the metadata, which reads its initial
            // association, activity and sort index from it.
            _dotNetPropBag = new PropertyBag();
            Criteria = new InspectionCriteria();
            Metadata = new ProfileMetadataImpl(this, _dotNetPropBag);
        }

        #endregion constructors

        #region Legacy XML import

        /// <summary>
        /// UID stays at 0, because CopyFrom(EvaluationResult, XmlDocument) never sets it.
        /// </summary>
        public InspectionProfile(EvaluationResult evalResult, XmlDocument importXml)
            : this()
        {
            CopyFrom(evalResult, importXml);
        }

        /// <summary>
        /// Applies dictionary keys over an otherwise empty profile, unlike FromSCFProfileDict,
        /// which starts from the default resource.
        /// </summary>
        internal InspectionProfile(Dictionary<string, object> orcaProfileDictionary)
            : this()
        {
            CopyFrom(orcaProfileDictionary);
        }

        public void CopyFrom(EvaluationResult evalResult, XmlDocument importXml)
        {
            // Map the actual values from the inspection criteria
            Criteria = new InspectionCriteria(evalResult, importXml);

            // Get Core and Cladding Diameters
            if (importXml != null)
            {
                // Each value changes only when its node exists; a node whose text does not parse
                // sets 0 or false rather than keeping the old value.
                XmlNode coreNode = importXml.SelectSingleNode("/InspectionSummary/RawInspectionResult/CoreDiameterUM");
                if (coreNode != null)
                    CoreDiameter = MiscUtils.TryParseDouble(coreNode.InnerText, 0);
                XmlNode claddingNode = importXml.SelectSingleNode("/InspectionSummary/RawInspectionResult/CladdingDiameterUM");
                if (claddingNode != null)
                    CladdingDiameter = MiscUtils.TryParseDouble(claddingNode.InnerText, 0);
                XmlNode scratchSearchNode = importXml.SelectSingleNode("/InspectionSummary/RawInspectionResult/FindScratches");
                if (scratchSearchNode != null)
                    FindScratches = MiscUtils.TryParseBool(scratchSearchNode.InnerText, false);
                XmlNode darkScratchSearchNode = importXml.SelectSingleNode("/InspectionSummary/RawInspectionResult/FindDarkScratches");
                if (darkScratchSearchNode != null)
                    FindDarkScratches = MiscUtils.TryParseBool(darkScratchSearchNode.InnerText, false);
            }
        }

        public void CopyFrom(Dictionary<string, object> orcaProfileDictionary)
        {
            foreach (string key in orcaProfileDictionary.Keys)
            {
                // Keys are matched in lower case and unknown keys are ignored. Values are unboxed
                // with direct casts, so each must already have the exact type cast to; for
                // example, a "corediam" holding an int throws InvalidCastException.
                switch (key.ToLower())
                {
                    case "profilename":
                        Name = orcaProfileDictionary[key] as string;
                        break;
                    case "finddarkscratches":
                        FindDarkScratches = (bool)orcaProfileDictionary[key];
                        break;
                    case "findscratches":
                        FindScratches = (bool)orcaProfileDictionary[key];
                        break;
                    case "fiberkind":
                        // Parsed case-insensitively from the value's string form, so a FiberType
                        // value (as CopyTo(Dictionary) writes it), its name or its number all
                        // work.
                        FiberType = (FiberType)Enum.Parse(FiberType.GetType(), orcaProfileDictionary[key].ToString(),true);
                        break;
                    case "corediam":
                        CoreDiameter = (double)orcaProfileDictionary[key];
                        break;
                    case "claddingdirtsensitivity":
                        CladdingDirtSensitivity = (double)orcaProfileDictionary[key];
                        break;
                    case "claddingchipsensitivity":
                        CladdingChipSensitivity = (double)orcaProfileDictionary[key];
                        break;
                    case "ferruledirtsensitivity":
                        FerruleDirtSensitivity = (double)orcaProfileDictionary[key];
                        break;
                    case "scratchsensitivity":
                        ScratchSensitivity = (double)orcaProfileDictionary[key];
                        break;
                    case "maximumscratches":
                        MaximumNumScratches = (int)orcaProfileDictionary[key];
                        break;
                    case "claddingdiam":
                        CladdingDiameter = (double)orcaProfileDictionary[key];
                        break;
                    case "ferrulediam":
                        FerruleDiameter = (double)orcaProfileDictionary[key];
                        break;
                    case "endfacedetection":
                        EnableEndfaceDetection = (bool)orcaProfileDictionary[key];
                        break;
                    case "maxcoresaturation":
                        Criteria.MaxCoreSaturationPercent = (double)orcaProfileDictionary[key];
                        break;
                    case "zones":
                        // Expects a map from zone index to that zone's own key-value map; the
                        // as-cast yields null for any other type.
                        Dictionary<int, Dictionary<string,object>> zoneDict = orcaProfileDictionary[key] as Dictionary<int,Dictionary<string,object>>;
                        Criteria.CopyFrom(zoneDict);
                        break; 
                }
            }
            string schema = orcaProfileDictionary.Get("schema") as string;
            if (!MiscUtils.IsNullOrWhiteSpace(schema))
                PutInPropertyBag("schema", schema);

            // The dictionary carries no UID, so every import gets a new random identity.
            UID = NewUID();

        }

        public void CopyTo(out SCFInspectionProfile profile)
        {
            // Creates a new target object. The fiber type is passed by name and each zone's color
            // as an ARGB int, and only the first NumberOfZones zones are added.
            profile = new SCFInspectionProfile();
            profile.Name = Name;
            profile.FiberType = FiberType.ToString();
            profile.CladdingDiameter = CladdingDiameter;
            profile.CoreDiameter = CoreDiameter;
            profile.FerruleDiameter = FerruleDiameter;
            profile.CladdingChipSensitivity = CladdingChipSensitivity;
            profile.CladdingDirtSensitivity = CladdingDirtSensitivity;
            profile.FerruleDirtSensitivity = FerruleDirtSensitivity;
            profile.ScratchSensitivity = ScratchSensitivity;
            profile.FindScratches = FindScratches;
            profile.FindDarkScratches = FindDarkScratches;
            profile.MaximumNumScratches = MaximumNumScratches;
            profile.EnableEndfaceDetection = EnableEndfaceDetection;

            profile.Criteria.MaxCoreSaturationPercent = Criteria.MaxCoreSaturationPercent;
            profile.Criteria.MaxEpoxyRingGap = Criteria.MaxEpoxyRingGap;

            for (int i = 0; i < Criteria.NumberOfZones; i++)
            {
                SCFInspectionZone zone = new SCFInspectionZone();
                zone.Name = Criteria.Zones[i].Name;
                zone.InnerDiameter = Criteria.Zones[i].InnerDiameter;
                zone.OuterDiameter = Criteria.Zones[i].OuterDiameter;
                zone.OuterDiameterColor = Criteria.Zones[i].OuterDiameterColor.ToArgb();

                // Defect
                zone.MinimumDefectDiameter = Criteria.Zones[i].MinimumDefectDiameter;
                zone.MaximumDefectDiameter = Criteria.Zones[i].MaximumDefectDiameter;
                zone.MaximumDefectAreaSum = Criteria.Zones[i].MaximumDefectAreaSum;
                zone.MaximumNumDefectParticles = Criteria.Zones[i].MaximumNumDefectParticles;

                // Scratch
                zone.MinimumScratchWidth = Criteria.Zones[i].MinimumScratchWidth;
                zone.MaximumScratchWidth = Criteria.Zones[i].MaximumScratchWidth;
                zone.MaximumNumScratches = Criteria.Zones[i].MaximumNumScratches;

                // Dirt
                zone.MinimumDirtDiameter = Criteria.Zones[i].MinimumDirtDiameter;
                zone.MaximumDirtDiameter = Criteria.Zones[i].MaximumDirtDiameter;
                zone.MaximumDirtDiameterSum = Criteria.Zones[i].MaximumDirtDiameterSum;
                zone.MinimumDirtArea = Criteria.Zones[i].MinimumDirtArea;
                zone.MaximumDirtArea = Criteria.Zones[i].MaximumDirtArea;
                zone.MaximumDirtAreaSum = Criteria.Zones[i].MaximumDirtAreaSum;
                zone.MaximumNumDirtParticles = Criteria.Zones[i].MaximumNumDirtParticles;

                // Chip
                zone.MinimumChipDiameter = Criteria.Zones[i].MinimumChipDiameter;
                zone.MaximumChipDiameter = Criteria.Zones[i].MaximumChipDiameter;
                zone.MaximumChipDiameterSum = Criteria.Zones[i].MaximumChipDiameterSum;
                zone.MinimumChipRadialExtent = Criteria.Zones[i].MinimumChipRadialExtent;
                zone.MaximumChipRadialExtent = Criteria.Zones[i].MaximumChipRadialExtent;
                zone.MaximumChipRadialExtentSum = Criteria.Zones[i].MaximumChipRadialExtentSum;
                zone.MinimumChipArea = Criteria.Zones[i].MinimumChipArea;
                zone.MaximumChipArea = Criteria.Zones[i].MaximumChipArea;
                zone.MaximumChipAreaSum = Criteria.Zones[i].MaximumChipAreaSum;
                zone.MaximumNumChipParticles = Criteria.Zones[i].MaximumNumChipParticles;

                zone.HasExclusionZone = Criteria.Zones[i].HasExclusionZone;
                zone.ExclusionZoneInnerDiameter = Criteria.Zones[i].ExclusionZoneInnerDiameter;
                zone.ExclusionZoneOuterDiameter = Criteria.Zones[i].ExclusionZoneOuterDiameter;

                profile.Criteria.Zones.Add(zone);
            }
        }

        public void CopyTo(Dictionary<string,object> orcaProfileDict)
        {
            if (orcaProfileDict == null)
                throw new Exception("Cannot copy to Null Dictionary");
            // The target is cleared first, so afterwards it holds only these keys. "ferrulediam"
            // appears only for a positive diameter, and "schema" only when the bag holds a
            // non-blank one.
            orcaProfileDict.Clear();
            orcaProfileDict["profilename"] = Name;
            orcaProfileDict["profilekind"] = (int)ORCAProfileKind.Fiber;
            string schema = GetFromPropertyBag("schema") as string;
            if (!MiscUtils.IsNullOrWhiteSpace(schema))
                orcaProfileDict["schema"] = schema;
            orcaProfileDict["finddarkscratches"] = FindDarkScratches;
            orcaProfileDict["findscratches"] = FindScratches;
            orcaProfileDict["fiberkind"] = FiberType;
            orcaProfileDict["corediam"] = CoreDiameter;
            orcaProfileDict["claddingdirtsensitivity"] = CladdingDirtSensitivity;
            orcaProfileDict["claddingchipsensitivity"] = CladdingChipSensitivity;
            orcaProfileDict["ferruledirtsensitivity"] = FerruleDirtSensitivity;
            orcaProfileDict["scratchsensitivity"] = ScratchSensitivity;
            orcaProfileDict["maximumscratches"] = MaximumNumScratches;
            orcaProfileDict["claddingdiam"] = CladdingDiameter;
            if (FerruleDiameter > 0)
                orcaProfileDict["ferrulediam"] = FerruleDiameter;
            orcaProfileDict["endfacedetection"] = EnableEndfaceDetection;
            orcaProfileDict["maxcoresaturation"] = Criteria.MaxCoreSaturationPercent;

            // Every supported type gets the same index, the FBPi value that SortIndex returns;
            // FromSCFProfileDict reads back the first non-zero one.
            Dictionary<int,int> microScopeDict = new Dictionary<int,int>(); 
            foreach (MicroscopeType mt in MicroscopeUtils.SupportedMicroscopeTypes)
            {
                microScopeDict[(int)mt] = SortIndex;
            }
            orcaProfileDict["profilesort"] =  microScopeDict;
            orcaProfileDict["zones"] = new Dictionary<int, Dictionary<string, object>>();
            Criteria.CopyTo(orcaProfileDict["zones"] as Dictionary<int, Dictionary<string, object>>);
        } 
        #endregion

        public static string UIDFromName(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Hashes the UTF-8 bytes of the name with MD5, folds them to 8 bytes as NewUID
                // does, and formats the result as 16 uppercase hex digits. The same name always
                // yields the same string, and a null name throws.
                byte[] fullHash = md5.ComputeHash(Encoding.UTF8.GetBytes(name));
                int i;
                for (i = 0; i < 8; i++) fullHash[i] ^= fullHash[i + 8];
                long tmp = BitConverter.ToInt64(fullHash, 0);
                return tmp.ToString("X16");
            }
        }

        #region Xml Support
        public XElement ToXElement()
        {
            XElement profile = new XElement("InspectionProfile");
            profile.Add(new XAttribute("Version", (version ?? CurVersion).ToString()));
            profile.Add(new XElement("Name", Name));
            // Written as 16 hex digits, which FromXElement parses back with HexNumber. Hex parsing
            // reads the digits as two's complement, so a negative UID keeps its value through the
            // round trip.
            profile.Add(new XElement("UID", UID != 0 ? UID.ToString("X16", CultureInfo.InvariantCulture) : "0"));
            profile.Add(new XElement("IsReadOnly", IsReadOnly ? "true" : "false"));
            profile.Add(new XElement("FiberType", FiberType.ToString()));
            profile.Add(new XElement("CoreDiameter", CoreDiameter.ToInvariantString()));
            profile.Add(new XElement("CladdingDiameter", CladdingDiameter.ToInvariantString()));
            // Elements holding a default value are left out, and FromXElement supplies the same
            // defaults: FerruleDiameter 0, MaximumNumScratches int.MaxValue,
            // EnableEndfaceDetection false.
            if (FerruleDiameter > 0)
                profile.Add(new XElement("FerruleDiameter", FerruleDiameter.ToInvariantString()));
            profile.Add(new XElement("CladdingChipSensitivity", CladdingChipSensitivity.ToInvariantString()));
            profile.Add(new XElement("CladdingDirtSensitivity", CladdingDirtSensitivity.ToInvariantString()));
            profile.Add(new XElement("FerruleDirtSensitivity", FerruleDirtSensitivity.ToInvariantString()));
            profile.Add(new XElement("ScratchSensitivity", ScratchSensitivity.ToInvariantString()));
            profile.Add(new XElement("FindScratches", FindScratches ? "true" : "false"));
            profile.Add(new XElement("FindDarkScratches", FindDarkScratches ? "true" : "false"));
            if (MaximumNumScratches < int.MaxValue)
                profile.Add(new XElement("MaximumNumScratches", MaximumNumScratches.ToInvariantString()));
            if(EnableEndfaceDetection)
                profile.Add(new XElement("EnableEndfaceDetection", "true"));
            if (!Notes.IsNullOrEmpty())
                profile.Add(new XElement("Notes", Notes));
            if (!PasswordMD5HashBase64.IsNullOrEmpty())
                profile.Add(new XElement("PasswordMD5HashBase64", PasswordMD5HashBase64));
            profile.Add(new XElement("Revision", Revision.ToInvariantString()));
            profile.Add(((ProfileMetadataImpl)Metadata).ToXElement());
            if (Criteria != null)
                profile.Add(Criteria.ToXElement());

            // Fixed-layout fields with no XML element of their own go into LegacyInfo, each only
            // when set. The element itself is added only when it has at least one child.
            XElement legacy = new XElement("LegacyInfo");
            if (_profileVersion > 0)
                legacy.Add(new XElement("profileVersion", _profileVersion.ToInvariantString()));
            if (!_acquisitionDevice.IsNullOrEmpty())
                legacy.Add(new XElement("acquisitionDevice", _acquisitionDevice));
            if (!_microscope.IsNullOrEmpty())
                legacy.Add(new XElement("microscope", _microscope));
            if (!_magnification.IsNullOrEmpty())
                legacy.Add(new XElement("magnification", _magnification));
            if (!_sensor.IsNullOrEmpty())
                legacy.Add(new XElement("sensor", _sensor));
            if (_mpp > 0)
                legacy.Add(new XElement("mpp", _mpp.ToInvariantString()));
            if (_dualMag)
                legacy.Add(new XElement("dualMag", _dualMag ? "true" : "false"));
            if (_mppHigh > 0)
                legacy.Add(new XElement("mppHigh", _mppHigh.ToInvariantString()));
            if (_mppLow > 0)
                legacy.Add(new XElement("mppLow", _mppLow.ToInvariantString()));
            if (_radiusHigh > 0)
                legacy.Add(new XElement("radiusHigh", _radiusHigh.ToInvariantString()));
            if (_radiusLow > 0)
                legacy.Add(new XElement("radiusLow", _radiusLow.ToInvariantString()));
            if (_status > 0)
                legacy.Add(new XElement("status", _status.ToInvariantString()));
            if (_index > 0)
                legacy.Add(new XElement("index", _index.ToInvariantString()));
            if (!_password.IsNullOrEmpty())
                legacy.Add(new XElement("password", _password));
            if (_circleOverlayData != null && _circleOverlayData.Length > 0)
                legacy.Add(new XElement("circleOverlayData", Convert.ToBase64String(_circleOverlayData)));
            if (_readOnly)
                legacy.Add(new XElement("readOnly", "true"));
            if (legacy.Elements().Any())
                profile.Add(legacy);

            return profile;
        }

        public void FromXElement(XElement profile)
        {
            // A missing or unparsable Version attribute leaves version null and is accepted; only
            // a newer version throws.
            version = profile.GetAttributeValue("Version").TryParseVersion();
            if (version != null && version > CurVersion)
                throw new IncompatibleFormatVersionException(typeof(InspectionProfile), CurVersion, version);

            // Name and OriginalName are set together, so NameChanged starts out false.
            OriginalName = Name = profile.GetElementValue("Name", null);
            long val;
            // A missing or unparsable UID element leaves val at 0, so the profile's UID becomes 0.
            long.TryParse(profile.GetElementValue("UID", null), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val);
            UID = val;

            IsReadOnly = profile.GetElementValue("IsReadOnly", null).TryParseBool(false);
            FiberType = profile.GetElementValue("FiberType", null).TryParseEnum<FiberType>(false);

            CoreDiameter = profile.GetElementValue("CoreDiameter", null).TryParseDouble(0.0);
            CladdingDiameter = profile.GetElementValue("CladdingDiameter", null).TryParseDouble(0.0);
            FerruleDiameter = profile.GetElementValue("FerruleDiameter", null).TryParseDouble(0.0);

            CladdingChipSensitivity = profile.GetElementValue("CladdingChipSensitivity", null).TryParseDouble(0.0);
            CladdingDirtSensitivity = profile.GetElementValue("CladdingDirtSensitivity", null).TryParseDouble(0.0);
            FerruleDirtSensitivity = profile.GetElementValue("FerruleDirtSensitivity", null).TryParseDouble(0.0);
            ScratchSensitivity = profile.GetElementValue("ScratchSensitivity", null).TryParseDouble(0.0);

            FindScratches = profile.GetElementValue("FindScratches", null).TryParseBool(false);
            FindDarkScratches = profile.GetElementValue("FindDarkScratches", null).TryParseBool(false);
            MaximumNumScratches = profile.GetElementValue("MaximumNumScratches", null).TryParseInt(int.MaxValue);
            PasswordMD5HashBase64 = profile.GetElementValue("PasswordMD5HashBase64", null);
            Revision = profile.GetElementValue("Revision", null).TryParseInt(0);
            EnableEndfaceDetection = profile.GetElementValue("EnableEndfaceDetection", null).TryParseBool(false);

            // Line breaks at either end are trimmed, the text is split at every CR or LF, each
            // piece is trimmed, and the pieces are joined with CRLF. Without a Notes element the
            // property keeps its previous value.
            string notes = profile.GetElementValue("Notes", null);
            if (notes != null)
            {
                notes = notes.Trim(new char[] { '\r', '\n' });
                var lines = notes.Split(new char[] { '\r', '\n' });
                Notes = String.Join("\r\n", lines.Select(s => s.Trim()));
            }
            // Metadata and criteria are updated in place, and only when their elements exist; a
            // missing LegacyInfo likewise leaves those fields as they were.
            XElement metadata = profile.Element("Metadata");
            if (metadata != null)
                ((ProfileMetadataImpl)Metadata).FromXElement(metadata);

            XElement criteria = profile.Element("InspectionCriteria");
            if(criteria != null)
                Criteria.FromXElement(criteria); 

            XElement legacy = profile.Element("LegacyInfo");
            if (legacy != null)
            {
                _profileVersion = legacy.GetElementValue("profileVersion", null).TryParseDouble(0.0);
                _acquisitionDevice = legacy.GetElementValue("acquisitionDevice", null);
                _microscope = legacy.GetElementValue("microscope", null);
                _magnification = legacy.GetElementValue("magnification", null);
                _sensor = legacy.GetElementValue("sensor", null);
                _mpp = legacy.GetElementValue("mpp", null).TryParseDouble(0.0);
                _dualMag = legacy.GetElementValue("dualMag", null).TryParseBool(false);
                _mppHigh = legacy.GetElementValue("mppHigh", null).TryParseDouble(0.0);
                _mppLow = legacy.GetElementValue("mppLow", null).TryParseDouble(0.0);
                _radiusHigh = legacy.GetElementValue("radiusHigh", null).TryParseDouble(0.0);
                _radiusLow = legacy.GetElementValue("radiusLow", null).TryParseDouble(0.0);
                _status = legacy.GetElementValue("status", null).TryParseInt(0);
                _index = legacy.GetElementValue("index", null).TryParseInt(0);
                _password = legacy.GetElementValue("password", null);

                // Decoded back into the bytes ToXElement Base64-encoded; an empty or missing
                // element leaves the previous overlay.
                string circleOverlayData = legacy.GetElementValue("circleOverlayData", null);
                if (!circleOverlayData.IsNullOrEmpty())
                    _circleOverlayData = Convert.FromBase64String(circleOverlayData);

                _readOnly = legacy.GetElementValue("readOnly", null).TryParseBool(false);
            }
        }

        public static InspectionProfile FromXml(string filePath)
        {
            XDocument xdoc = XDocument.Load(filePath);
            InspectionProfile profile = new InspectionProfile();
            // The root element is read as the profile whatever its name.
            profile.FromXElement(xdoc.Root);
            return profile;
        }

        public void WriteToXmlFile(string filePath)
        {
            XDocument xdoc = new XDocument();
            xdoc.Add(ToXElement());
            xdoc.Save(filePath);
        }

        public static void ConvertBinaryToXml(string binaryFile)
        {
            // Writes the XML next to the binary file with the extension changed to .xml;
            // XDocument.Save replaces any file already at that path.
            InspectionProfile profile = new InspectionProfile(binaryFile);
            profile.WriteToXmlFile(Path.ChangeExtension(binaryFile, "xml"));
        }

        public static void ConvertXmlToBinary(string xmlFile)
        {
            InspectionProfile profile = InspectionProfile.FromXml(xmlFile);
            // The binary copy gets the .pro extension, and WriteToFile replaces any existing file
            // with that name.
            profile.WriteToFile(Path.ChangeExtension(xmlFile, "pro"));
        }
        #endregion

        /// <summary>
        /// Per-microscope association, activity and sort index, held in memory and synced with the
        /// profile's property bag. In the bag, association is a bool under the microscope's short
        /// name, activity is stored inverted under "&lt;name&gt; - Available", and the sort index
        /// under "&lt;name&gt; - Index". Those last two are read and written only while the bag
        /// marks the type as associated.
        /// </summary>
        private class ProfileMetadataImpl : ProfileMetadata, IDisposable
        {
            #region Constructors and initialization.

            /// <summary>
            /// Owning profile, used only by NameChanged.
            /// </summary>
            private InspectionProfile m_parent;

            public ProfileMetadataImpl(InspectionProfile parent, EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propBag)
            {
                m_parent = parent;
                IsActive = new MTBoolIndexer();
                IsAssociated = new MTBoolIndexer();
                SortIndex = new MTInt32Indexer();
                // The indexers start empty and are filled here from the given bag for every
                // MicroscopeType value.
                SyncFromPropertyBag(propBag);
            }

            private class MTBoolIndexer : IIndexer<MicroscopeType, bool>
            {
                public bool this[MicroscopeType index]
                {
                    get { return m_dict.Get(index); }
                    set { m_dict[index] = value; }
                }

                private Dictionary<MicroscopeType, bool> m_dict = new Dictionary<MicroscopeType, bool>();
            }

            private class MTInt32Indexer : IIndexer<MicroscopeType, int>
            {
                public int this[MicroscopeType index]
                {
                    get { return m_dict.Get(index); }
                    set { m_dict[index] = value; }
                }

                private Dictionary<MicroscopeType, int> m_dict = new Dictionary<MicroscopeType, int>();
            }
            #endregion // Constructors and initialization.

            #region Clone(), CopyFrom()

            public override ProfileMetadata Clone()
            {
                // Not supported; metadata is copied with CopyFrom instead.
                throw new System.NotSupportedException();
            }

            public override void CopyFrom(ProfileMetadata other)
            {
                // Copies all three values for every MicroscopeType value, then copies the other
                // metadata's AuxInfo into the base class bag.
                foreach (MicroscopeType mt in Enum.GetValues(typeof(MicroscopeType)))
                {
                    IsAssociated[mt] = other.IsAssociated[mt];
                    IsActive[mt] = other.IsActive[mt];
                    SortIndex[mt] = other.SortIndex[mt];
                }
                _propertyBag.CopyFrom(other.AuxInfo);
            }
            #endregion // Clone(), CopyFrom();

            #region Abstract Properties

            public override EVTARA.FIT.DotNetCommons.Collections.IIndexer<EVTARA.FIT.FiberChek.Microscopes.MicroscopeType, bool> IsActive { get; protected set; }
            public override EVTARA.FIT.DotNetCommons.Collections.IIndexer<EVTARA.FIT.FiberChek.Microscopes.MicroscopeType, bool> IsAssociated { get; protected set; }
            public override EVTARA.FIT.DotNetCommons.Collections.IIndexer<EVTARA.FIT.FiberChek.Microscopes.MicroscopeType, int> SortIndex { get; protected set; }

            /// <summary>
            /// True once the parent's Name differs from the name recorded at load, clone or
            /// ResetOriginalName.
            /// </summary>
            public override bool NameChanged
            {
                get { return m_parent.OriginalName != m_parent.Name; }
            }
            public override void CommitChanges()
            {
                throw new NotSupportedException();
            }

            public override void RevertChanges()
            {
                throw new NotSupportedException();
            }
            #endregion // Abstract Properties

            #region Synchronization Operations

            /// <summary>
            /// Overload for IPropertyBagVB bags, which use Read and Write with object values; it
            /// uses the same key scheme as the IPropertyBag overloads below.
            /// </summary>
            public void SyncFromPropertyBag(IPropertyBagVB propBag)
            {
                foreach (MicroscopeType mt in Enum.GetValues(typeof(MicroscopeType)))
                {
                    IsAssociated[mt] = GetActualAssociation(propBag, mt);
                    IsActive[mt] = GetActualActivity(propBag, mt);
                    SortIndex[mt] = GetActualSortIndex(propBag, mt);
                }
            }

            public void SyncToPropertyBag(IPropertyBagVB propBag)
            {
                foreach (MicroscopeType mt in Enum.GetValues(typeof(MicroscopeType)))
                {
                    // Association is written first for each type, because SetActualActivity and
                    // SetActualSortIndex check the bag's association. In the reverse order, a
                    // newly associated type would have its activity and index skipped, and a newly
                    // unassociated one would still have them written.
                    SetActualAssociation(propBag, mt, IsAssociated[mt]);
                    SetActualActivity(propBag, mt, IsActive[mt]);
                    SetActualSortIndex(propBag, mt, SortIndex[mt]);
                }
            }

            private bool GetActualAssociation(IPropertyBagVB propertyBag, MicroscopeType micType)
            {
                object tmp;
                // False when the key is absent; a value that is present must be a boxed bool.
                return propertyBag.Read(MicroscopeUtils.GetFC2ShortName(micType), out tmp) && (bool)tmp;
            }

            private void SetActualAssociation(IPropertyBagVB propertyBag, MicroscopeType micType, bool value)
            {
                object tmp = value;
                propertyBag.Write(MicroscopeUtils.GetFC2ShortName(micType), ref tmp);
            }

            private bool GetActualActivity(IPropertyBagVB propertyBag, MicroscopeType micType)
            {
                bool active = false;
                object tmp;
                // The stored value is "Available", the inverse of active. An unassociated type, or
                // an associated one without the key, reads as inactive.
                if (GetActualAssociation(propertyBag, micType) && propertyBag.Read(string.Format("{0} - Available",MicroscopeUtils.GetFC2ShortName(micType)), out tmp))
                    active = !(bool)tmp;

                return active;
            }

            private void SetActualActivity(IPropertyBagVB propertyBag, MicroscopeType micType, bool value)
            {
                if (GetActualAssociation(propertyBag, micType))
                {
                    object tmp = !value; // yes, this appears backwards; that's the way it is represented in the property bag because of legacy code :(
                    propertyBag.Write(string.Format("{0} - Available", MicroscopeUtils.GetFC2ShortName(micType)), ref tmp);
                }
            }

            private int GetActualSortIndex(IPropertyBagVB propertyBag, MicroscopeType micType)
            {
                // 32767 when the type is unassociated or has no index stored; for example, an
                // associated type whose "<name> - Index" is 2 returns 2.
                int idx = 32767;
                object tmp;
                if (GetActualAssociation(propertyBag, micType) && propertyBag.Read(string.Format("{0} - Index", MicroscopeUtils.GetFC2ShortName(micType)), out tmp))
                    idx = (int)tmp;

                return idx;
            }

            internal void SetActualSortIndex(IPropertyBagVB propertyBag, MicroscopeType micType, int value)
            {
                // An unassociated type gets no index written, and any index already in the bag for
                // it stays.
                if (GetActualAssociation(propertyBag, micType))
                {
                    object tmp = value;
                    propertyBag.Write(string.Format("{0} - Index", MicroscopeUtils.GetFC2ShortName(micType)), ref tmp);
                }
            }

            /// <summary>
            /// Same sync for IPropertyBag bags; the constructor uses this overload.
            /// </summary>
            public void SyncFromPropertyBag(EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propBag)
            {
                foreach (MicroscopeType mt in Enum.GetValues(typeof(MicroscopeType)))
                {
                    IsAssociated[mt] = GetActualAssociation(propBag, mt);
                    IsActive[mt] = GetActualActivity(propBag, mt);
                    SortIndex[mt] = GetActualSortIndex(propBag, mt);
                }
            }

            public void SyncToPropertyBag(EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propBag)
            {
                foreach (MicroscopeType mt in Enum.GetValues(typeof(MicroscopeType)))
                {
                    SetActualAssociation(propBag, mt, IsAssociated[mt]);
                    SetActualActivity(propBag, mt, IsActive[mt]);
                    SetActualSortIndex(propBag, mt, SortIndex[mt]);
                }
            }
            private bool GetActualAssociation(EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propertyBag, MicroscopeType micType)
            {
                return propertyBag.GetBool(MicroscopeUtils.GetFC2ShortName(micType));
            }

            private void SetActualAssociation(EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propertyBag, MicroscopeType micType, bool value)
            {
                propertyBag.Set(MicroscopeUtils.GetFC2ShortName(micType), value);
            }

            private bool GetActualActivity(EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propertyBag, MicroscopeType micType)
            {
                bool active = false;
                // Same inversion as the IPropertyBagVB version: active is the negation of "<name>
                // - Available", and false whenever the type is unassociated.
                if (GetActualAssociation(propertyBag, micType))
                    active = !propertyBag.GetBool(string.Format("{0} - Available", MicroscopeUtils.GetFC2ShortName(micType)));

                return active;
            }

            private void SetActualActivity(EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propertyBag, MicroscopeType micType, bool value)
            {
                if (GetActualAssociation(propertyBag, micType))
                    propertyBag.Set(string.Format("{0} - Available", MicroscopeUtils.GetFC2ShortName(micType)), !value);
            }

            private int GetActualSortIndex(EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propertyBag, MicroscopeType micType)
            {
                int idx = 32767;
                if (GetActualAssociation(propertyBag, micType))
                {
                    string prop = string.Format("{0} - Index", MicroscopeUtils.GetFC2ShortName(micType));
                    // HasProperty is checked first, so a missing index gives 32767 instead of
                    // whatever GetInt32 returns for an absent key.
                    if (propertyBag.HasProperty(prop))
                        idx = propertyBag.GetInt32(prop);
                }
                return idx;
            }

            internal void SetActualSortIndex(EVTARA.FIT.DotNetCommons.Collections.IPropertyBag propertyBag, MicroscopeType micType, int value)
            {
                if (GetActualAssociation(propertyBag, micType))
                    propertyBag.Set(string.Format("{0} - Index", MicroscopeUtils.GetFC2ShortName(micType)), value);
            }

            #endregion // Synchronization Operations

            #region IDisposable Members

            public void Dispose()
            {

            }

            #endregion // IDisposable Members

            #region Serialization

            public void FromXElement(XElement metadata)
            {
                foreach (var elem in metadata.Elements())
                {
                    MicroscopeType microType;
                    // Child elements whose local name parses as a MicroscopeType set that type's
                    // values, and all other children are ignored. Types without an element keep
                    // their values, and missing attributes give false and sort index 0, not 32767.
                    if (Enum.TryParse(elem.Name.LocalName, out microType))
                    {
                        IsAssociated[microType] = elem.GetAttributeValue("IsAssociated").TryParseBool(false);
                        IsActive[microType] = elem.GetAttributeValue("IsActive").TryParseBool(false);
                        SortIndex[microType] = elem.GetAttributeValue("SortIndex").TryParseInt(0);
                    }
                }
            }

            public XElement ToXElement()
            {
                XElement metadata = new XElement("Metadata");
                // One child element per MicroscopeType value, named by the enum name so
                // FromXElement can parse it back. XAttribute writes the bools in lowercase
                // "true"/"false" form.
                foreach (MicroscopeType micType in Enum.GetValues(typeof(MicroscopeType)))
                {
                    XElement microElem = new XElement(micType.ToString());
                    microElem.Add(new XAttribute("IsAssociated", IsAssociated[micType]));
                    microElem.Add(new XAttribute("IsActive", IsActive[micType]));
                    microElem.Add(new XAttribute("SortIndex", SortIndex[micType].ToInvariantString()));
                    metadata.Add(microElem);
                }
                return metadata;
            }
            #endregion // Serialization
        }
    }
}
