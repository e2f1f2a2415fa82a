/*
 * Wraps a COM inspection profile so the settings it holds can be bound and edited as .NET
 * properties, raising PropertyChanged only when a value actually changes. Scalar settings read and
 * write the COM object directly. Per-microscope association, activity and sort order are stored in
 * the COM object's property bag and reached through three private indexer classes that call back
 * into the owning Profile to raise events. Inspection zones are mirrored in a ProfileZone list
 * that the NumberOfZones setter keeps the same length as the COM zone count. CopyFrom copies a
 * profile by setting the indexers first, then the properties named in SimplePublicPropertyNames
 * through reflection, then the zones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using FiberLib;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Microscopes;
using JalneTra;

namespace EVTARA.FIT.FiberChek.Profiles.FC2Interop
{
    public class Profile : INotifyPropertyChanged, IComparable<Profile>
    {
        /// <summary>
        /// The NumberOfZones setter names each added zone by the list count after it is added: the
        /// third zone gets "Zone C", and the seventh and later zones get their count as a string,
        /// such as "7".
        /// </summary>
        public static readonly string[] DefaultZoneNames = new[] { "Zone A", "Zone B", "Zone C", "Zone D", "Zone E", "Zone F" };

        /// <summary>
        /// CopyFrom looks up each name with reflection on Profile, so every entry must exactly
        /// match a public property that has a setter; a misspelt name makes GetProperty return null
        /// and the copy fails with a NullReferenceException.
        /// </summary>
        public static readonly string[] SimplePublicPropertyNames = new[]
        {
            "IsMarkedForDeletion", "AcquisitionDevice", "CladdingChipSensitivity", "CladdingDiameter",
            "CladdingDirtSensitivity", "CoreDiameter", "FerruleDirtSensitivity", "FiberType", "FindDarkScratches",
            "FindScratches",
            "Magnification", "MaximumNumScratches", "Name", "ScratchSensitivity", "Password", "HTMLReport", "MaximumCoreSaturation",
            "MaximumEpoxyRingGap", "NumberOfZones",
        };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// m_wsiProfile is assigned first because each indexer constructor reads
        /// profile.m_wsiProfile. ZoneIndexer receives the same list instance as m_zones, so zones
        /// added or removed later are visible through Zones.
        /// </summary>
        public Profile(IInspectionProfileAux profile)
        {
            m_wsiProfile = profile;
            m_scopeAssocIndexer = new ScopeAssociationIndexer(this);
            m_scopeActivityIndexer = new ScopeActivityIndexer(this);
            m_sortIndexIndexer = new SortIndexIndexer(this);
            m_zones = new List<ProfileZone>();
            initZoneWrappers();
            m_zoneIndexer = new ZoneIndexer(m_zones);
        }

        /// <summary>
        /// The chained constructor runs before the thread check, so the new COM profile already
        /// exists when the InvalidOperationException is thrown.
        /// </summary>
        public Profile()
            : this(new InspectionProfileClass() as IInspectionProfileAux)
        {
            if (FCProCore.App.ThreadMarshaller.IsInvokeRequired())
            {
                throw new InvalidOperationException("Cannot create a new Profile on a thread other than the one that owns the other Profiles.");
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the wrapped object is not an InspectionProfile.
        /// </summary>
        internal InspectionProfile WSIProfile
        {
            get { return (InspectionProfile)m_wsiProfile; }
        }

        // Creates a new clone of the profile, with a new name attached.
        // This method is used in cases where we want to reset all the criteria for a profile to factory settings.
        // Clone() in this class will keep the proile's name as it was.
        public Profile GetClone()
        {
            // Create a WSIProfile from a WSIProfile clone.
            InspectionProfile wsiCloneProfile = ProfileUtils.GetWSIProfileClone((InspectionProfile)m_wsiProfile);
            // Create a corresponding Profile object
            Profile cloneProfile = new Profile(wsiCloneProfile as IInspectionProfileAux);
            // Uses the one-argument constructor, so unlike Clone it skips the thread check; the
            // new wrapper builds its zone list from the cloned COM profile's zones.
            return cloneProfile;
        }

        // Creates a new Profile and overwrites all properties on that Profile to match this one.
        public Profile Clone()
        {
            // By creating a new Profile, we automatically get all global per-scope properties of the current one
            Profile clonedProfile = new Profile();
            // The parameterless constructor throws when called off the owning thread, so Clone has
            // the same requirement.
            clonedProfile.CopyFrom(this);
            return clonedProfile;
        }

        /// <summary>
        /// Overwrites this profile's settings with those of other; other is only read. Association
        /// is copied before activity because the ScopeActivity setter does nothing unless the scope
        /// is associated, and the ScopeAssociation setter resets activity to false. Setting
        /// activity afterwards keeps the copied value. A scope that has no stored index reads -1,
        /// and that -1 is then written into this profile's bag.
        /// </summary>
        public void CopyFrom(Profile other)
        {
            // We copy scope association/activity/order directly, because the property bag
            // has special logic behind what value to return that you only want inside of there
            // ("FC200_S Selected"... ugh, back off man, I'm a Search For Symbol!)
            IEnumerable<string> scopeNames = Enum.GetValues(typeof(MicroscopeType)).Cast<MicroscopeType>()
                .Select(e => MicroscopeUtils.GetFC2ShortName(e));
            foreach (string scopeName in scopeNames)
            {
                ScopeAssociation[scopeName] = other.ScopeAssociation[scopeName];
                ScopeActivity[scopeName] = other.ScopeActivity[scopeName];
                SortIndex[scopeName] = other.SortIndex[scopeName];
            }

            // All other properties just simply copy the public non-index properties on this object
            foreach (string propertyName in SimplePublicPropertyNames)
            {
                // Each setter raises PropertyChanged for its own property when the copied value
                // differs from the current one.
                PropertyInfo property = typeof(Profile).GetProperty(propertyName);
                property.SetValue(this, property.GetValue(other, null), null);
            }

            // Per-zone criteria is now global to the profile entity, not per-microscope (but there will
            // come a day in the future perhaps when it changes back!)
            NumberOfZones = 0;
            m_zones.Clear();
            foreach (ProfileZone thisZone in other.m_zones)
            {
                // Adds each source zone's Clone() result in order, so the zone indexes match the
                // source profile.
                AddZone(thisZone.Clone());
            }
        }

        /// <summary>
        /// Held only in this wrapper, not in the COM profile, so GetClone does not carry it over,
        /// while CopyFrom does because the name is in SimplePublicPropertyNames.
        /// </summary>
        public bool IsMarkedForDeletion
        {
            get { return m_isMarkedForDeletion; }
            set
            {
                if (value != m_isMarkedForDeletion)
                {
                    m_isMarkedForDeletion = value;
                    NotifyPropertyChanged("IsMarkedForDeletion");
                }
            }
        }

        /// <summary>
        /// Builds one ProfileZone for each COM zone index from 0 to NumberOfInspectionZones - 1.
        /// The Clear makes the method safe to call again.
        /// </summary>
        private void initZoneWrappers()
        {
            m_zones.Clear();
            for (int i = 0; i < m_wsiProfile.InspectionCriteria.NumberOfInspectionZones; i++)
            {
                m_zones.Add(new ProfileZone(m_wsiProfile.InspectionCriteria.get_InspectionZone(i)));
            }
        }

        /// <summary>
        /// Private, but the nested indexer classes can call it because they are nested inside
        /// Profile. The null check covers the case where there are no subscribers.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region public properties
        public string AcquisitionDevice
        {
            get { return m_wsiProfile.AcquisitionDevice; }
            set
            {
                // Like the other scalar setters, this one always writes the new value to the COM
                // profile and raises the event only when the value differs from the previous one.
                var oldVal = m_wsiProfile.AcquisitionDevice;
                m_wsiProfile.AcquisitionDevice = value;
                if (oldVal != value)
                    NotifyPropertyChanged("AcquisitionDevice");
            }
        }

        public double CladdingChipSensitivity
        {
            get { return m_wsiProfile.CladdingChipSensitivity; }
            set
            {
                var oldVal = m_wsiProfile.CladdingChipSensitivity;
                m_wsiProfile.CladdingChipSensitivity = value;
                if (oldVal != value)
                    NotifyPropertyChanged("CladdingChipSensitivity");
            }
        }

        public double CladdingDiameter
        {
            get { return m_wsiProfile.CladdingDiameterUM; }
            set
            {
                var oldVal = m_wsiProfile.CladdingDiameterUM;
                m_wsiProfile.CladdingDiameterUM = value;
                if (oldVal != value)
                    NotifyPropertyChanged("CladdingDiameter");
            }
        }

        public double CladdingDirtSensitivity
        {
            get { return m_wsiProfile.CladdingDirtSensitivity; }
            set
            {
                var oldVal = m_wsiProfile.CladdingDirtSensitivity;
                m_wsiProfile.CladdingDirtSensitivity = value;
                if (oldVal != value)
                    NotifyPropertyChanged("CladdingDirtSensitivity");
            }
        }

        public double CoreDiameter
        {
            get { return m_wsiProfile.CoreDiameterUM; }
            set
            {
                var oldVal = m_wsiProfile.CoreDiameterUM;
                m_wsiProfile.CoreDiameterUM = value;
                if (oldVal != value)
                    NotifyPropertyChanged("CoreDiameter");
            }
        }

        public double FerruleDirtSensitivity
        {
            get { return m_wsiProfile.FerruleDirtSensitivity; }
            set
            {
                var oldVal = m_wsiProfile.FerruleDirtSensitivity;
                m_wsiProfile.FerruleDirtSensitivity = value;
                if (oldVal != value)
                    NotifyPropertyChanged("FerruleDirtSensitivity");
            }
        }

        public FiberType FiberType
        {
            get { return FiberTypeUtils.FromWSI(m_wsiProfile.FiberKind); }
            set
            {
                // The old value is converted through FiberTypeUtils so that both sides of the
                // comparison are FiberType values.
                var oldVal = FiberTypeUtils.FromWSI(m_wsiProfile.FiberKind);
                m_wsiProfile.FiberKind = FiberTypeUtils.ToWSI(value);
                if (oldVal != value)
                    NotifyPropertyChanged("FiberType");
            }
        }

        public bool FindDarkScratches
        {
            // Stored as a number: only 1 reads as true, and any other stored value reads as false.
            get { return m_wsiProfile.FindDarkScratches == 1; }
            set
            {
                double oldVal = m_wsiProfile.FindDarkScratches;
                m_wsiProfile.FindDarkScratches = value ? 1 : 0;
                // Compares booleans, not numbers: if 2 was stored and false is set, 0 is written
                // but no event is raised, because the old value already read as false.
                if ((oldVal == 1) != value)
                    NotifyPropertyChanged("FindDarkScratches");
            }
        }

        public bool FindScratches
        {
            get { return m_wsiProfile.FindScratches == 1; }
            set
            {
                double oldVal = m_wsiProfile.FindScratches;
                m_wsiProfile.FindScratches = value ? 1 : 0;
                if ((oldVal == 1) != value)
                    NotifyPropertyChanged("FindScratches");
            }
        }

        public string Magnification
        {
            get { return m_wsiProfile.Magnification; }
            set
            {
                var oldVal = m_wsiProfile.Magnification;
                m_wsiProfile.Magnification = value;
                if (oldVal != value)
                    NotifyPropertyChanged("Magnification");
            }
        }

        public int MaximumNumScratches
        {
            get { return m_wsiProfile.MaximumScratches; }
            set
            {
                var oldVal = m_wsiProfile.MaximumScratches;
                m_wsiProfile.MaximumScratches = value;
                if (oldVal != value)
                    NotifyPropertyChanged("MaximumNumScratches");
            }
        }

        public string Name
        {
            get { return m_wsiProfile.Name; }
            set
            {
                var oldVal = m_wsiProfile.Name;
                m_wsiProfile.Name = value;
                if (oldVal != value)
                    NotifyPropertyChanged("Name");
            }
        }

        public IIndexer<string, bool> ScopeAssociation
        {
            get { return m_scopeAssocIndexer; }
        }

        public IIndexer<string, bool> ScopeActivity
        {
            get { return m_scopeActivityIndexer; }
        }

        public double ScratchSensitivity
        {
            get
            {
                // Maps the three enum levels to 0.0, 0.5 and 1.0, and any other stored value to
                // -1.0.
                switch (m_wsiProfile.ScratchSensitivity)
                {
                    case ScratchSensitivityType.Low:
                        return 0.0;
                    case ScratchSensitivityType.Average:
                        return 0.5;
                    case ScratchSensitivityType.High:
                        return 1.0;
                    default:
                        return -1.0;
                }
            }
            set
            {
                // The multiplication by 10 is truncated to an int, so 0.55 gives 5 (Average) and
                // 0.99 gives 9. A value that matches no case, such as 0.7, leaves the stored level
                // unchanged and raises no event.
                int intValue = (int)(10.0 * value);
                var oldVal = m_wsiProfile.ScratchSensitivity;
                switch (intValue)
                {
                    case 0:
                        m_wsiProfile.ScratchSensitivity = ScratchSensitivityType.Low;
                        break;
                    case 5:
                        m_wsiProfile.ScratchSensitivity = ScratchSensitivityType.Average;
                        break;
                    case 10:
                        m_wsiProfile.ScratchSensitivity = ScratchSensitivityType.High;
                        break;
                }
                // Compares the enum before and after the switch, so the event reflects what was
                // actually stored rather than the double that was passed in.
                if (oldVal != m_wsiProfile.ScratchSensitivity)
                    NotifyPropertyChanged("ScratchSensitivity");
            }
        }

        public IIndexer<string, int> SortIndex
        {
            get { return m_sortIndexIndexer; }
        }

        public string Password
        {
            get { return m_wsiProfile.Password; }
            set
            {
                var oldVal = m_wsiProfile.Password;
                m_wsiProfile.Password = value;
                if (oldVal != value)
                {
                    NotifyPropertyChanged("Password");
                }
            }
        }

        public string HTMLReport
        {
            get
            {
                // The report file name is stored under the "Html File" key in the property bag.
                // When Read returns false the getter returns "Default.html", and a stored value
                // that is not a string makes the cast throw.
                IPropertyBagVB propertybag = m_wsiProfile as IPropertyBagVB;
                object htmlFile;
                if (propertybag.Read("Html File", out htmlFile) == true)
                {
                    return (string) htmlFile;
                }

                return "Default.html";
            }
            set
            {
                IPropertyBagVB propertybag = m_wsiProfile as IPropertyBagVB;
                // The old value comes from the getter, so it includes the default: setting
                // "Default.html" when no key is stored writes the key but raises no event.
                var oldVal = HTMLReport;
                object temp = value;
                propertybag.Write("Html File", ref temp);
                if (oldVal != value)
                    NotifyPropertyChanged("HTMLReport");
            }
        }
        #endregion

        #region profile criteria
        public double MaximumCoreSaturation
        {
            // The criteria properties live on the COM InspectionCriteria sub-object rather than on
            // the profile itself.
            get { return m_wsiProfile.InspectionCriteria.MaximumCoreSaturationPercent; }
            set
            {
                var oldVal = m_wsiProfile.InspectionCriteria.MaximumCoreSaturationPercent;
                m_wsiProfile.InspectionCriteria.MaximumCoreSaturationPercent = value;
                if (oldVal != value)
                    NotifyPropertyChanged("MaximumCoreSaturation");
            }
        }

        public double MaximumEpoxyRingGap
        {
            get { return m_wsiProfile.InspectionCriteria.MaximumEpoxyRingGapUM; }
            set
            {
                var oldVal = m_wsiProfile.InspectionCriteria.MaximumEpoxyRingGapUM;
                m_wsiProfile.InspectionCriteria.MaximumEpoxyRingGapUM = value;
                if (oldVal != value)
                    NotifyPropertyChanged("MaximumEpoxyRingGap");
            }
        }
        #endregion

        public int NumberOfZones
        {
            get { return m_wsiProfile.InspectionCriteria.NumberOfInspectionZones; }
            set
            {
                // The COM count is written before the wrappers are made, so get_InspectionZone can
                // be asked for the new indexes. Growing from 2 to 5 gives diff = 3, so i runs from
                // 2 to 4 and appends three zones named "Zone C", "Zone D" and "Zone E". Shrinking
                // from 5 to 2 gives diff = -3, so RemoveRange(2, 3) drops the last three. Both
                // paths assume m_zones.Count equals the old COM count.
                if (m_wsiProfile.InspectionCriteria.NumberOfInspectionZones != value)
                {
                    int diff = value - m_wsiProfile.InspectionCriteria.NumberOfInspectionZones;
                    m_wsiProfile.InspectionCriteria.NumberOfInspectionZones = value;
                    if (diff > 0)
                    {
                        for (int i = value - diff; i < value; ++i)
                        {
                            var newzone = new ProfileZone(m_wsiProfile.InspectionCriteria.get_InspectionZone(i));
                            m_zones.Add(newzone);
                            // Set the default name for the zone, based on how many zones we have already that are the same.
                            if (m_zones.Count <= DefaultZoneNames.Length)
                            {
                                // If there's a default name remaining, use it.
                                newzone.Name = DefaultZoneNames[m_zones.Count - 1];
                            }
                            else
                            {
                                // If there are more zones than default names, just fall back to numbering
                                // in a way that's unlikely to repeat. (i.e. likely but not if the user creates
                                // more than double digits worth of zones!
                                newzone.Name = m_zones.Count.ToString();
                            }
                        }
                    }
                    else
                    {
                        m_zones.RemoveRange(m_zones.Count + diff, -diff);
                    }
                    NotifyPropertyChanged("NumberOfZones");
                }
            }
        }

        /// <summary>
        /// Read-only view of m_zones; assigning through it throws NotSupportedException, so zones
        /// are added through AddZone or NumberOfZones.
        /// </summary>
        public IIndexer<int, ProfileZone> Zones
        {
            get { return m_zoneIndexer; }
        }

        /// <summary>
        /// Raising the count first appends a default-named wrapper, which is then replaced in both
        /// the COM profile and m_zones by newZone. The NumberOfZones change event therefore fires
        /// before newZone is in place.
        /// </summary>
        public void AddZone(ProfileZone newZone)
        {
            NumberOfZones += 1;
            m_wsiProfile.InspectionCriteria.set_InspectionZone(NumberOfZones - 1, newZone.WSIInspectionZone);
            // m_zones gets updated by NumberOfZones call above.
            m_zones[NumberOfZones - 1] = newZone;
        }

        /// <summary>
        /// A bit of monkey business that we need to do what ICompare wants to keep things sorted nice-like :)
        /// </summary>
        public string CurrentMicroscope { get; set; }
        /// <summary>
        /// Both profiles must have equal CurrentMicroscope values, or ArgumentException is thrown.
        /// Sort indexes of 3 and 1 return 2, so the other profile sorts first; equal indexes fall
        /// back to comparing names. A scope with no stored index reads -1 and sorts ahead of any
        /// scope with an index.
        /// </summary>
        public int CompareTo(Profile other)
        {
            // Bit of a hack, but a way to use ProfileCollection.GetSortedBy to get the output we
            // really need for UI purposes!
            if(CurrentMicroscope != other.CurrentMicroscope)
            {
                throw new ArgumentException("The CurrentMicroscope property of the two thisProfiles do not match.");
            }
            int diff = SortIndex[CurrentMicroscope] - other.SortIndex[CurrentMicroscope];
            if(diff == 0)
            {
                return Name.CompareTo(other.Name);
            }
            return diff;
        }

        /// <summary>
        /// Same ordering, but the microscope is passed in and the CurrentMicroscope of both
        /// profiles is ignored.
        /// </summary>
        public int CompareTo(Profile other, string currentMicroscope)
        {
            int diff = SortIndex[currentMicroscope] - other.SortIndex[currentMicroscope];
            if (diff == 0)
            {
                return Name.CompareTo(other.Name);
            }
            return diff;
        }

        // Careful using this - it depends on knowing the current microscope to be relevant!
        public int CurrentSortIndex
        {
            // Reads and writes the sort index for CurrentMicroscope. SortIndexIndexer raises
            // "CurrentSortIndex" for a change to any scope's index, not only this one.
            get
            {
                return SortIndex[CurrentMicroscope];
            }
            set
            {
                SortIndex[CurrentMicroscope] = value;
            }
        }

        /// <summary>
        /// The association flag is stored in the property bag under the microscope name itself, and
        /// a missing key reads as false.
        /// </summary>
        private class ScopeAssociationIndexer : IIndexer<string, bool>
        {
            public ScopeAssociationIndexer(Profile profile)
            {
                this.profile = profile;
                propertyBag = profile.m_wsiProfile as IPropertyBagVB;
            }

            public bool this[string microscope]
            {
                get
                {
                    object tempValue;
                    var result = propertyBag.Read(microscope, out tempValue);
                    // The && short-circuits, so tempValue is cast only when Read succeeded.
                    return (result && (bool)tempValue);
                }
                set
                {
                    bool oldVal = this[microscope];
                    var boolObj = (object)value;
                    if (oldVal != value)
                    {
                        // Order matters. When associating, the flag is written first so the
                        // following activity write is accepted. When disassociating, activity is
                        // cleared while the scope is still associated, because the ScopeActivity
                        // setter ignores unassociated scopes; only then is false written.
                        if (oldVal == false)
                        {
                            propertyBag.Write(microscope, ref boolObj);
                            profile.NotifyPropertyChanged("ScopeAssociation");
                            // Also initially set the "available" state - all new profile+scope combos are created unavailable because they can
                            // have some really weird criteria otherwise
                            profile.ScopeActivity[microscope] = false;
                        }
                        else
                        {
                            profile.ScopeActivity[microscope] = false;
                            propertyBag.Write(microscope, ref boolObj);
                            profile.NotifyPropertyChanged("ScopeAssociation");
                        }
                    }
                }
            }

            private Profile profile;
            private IPropertyBagVB propertyBag;
        }

        /// <summary>
        /// Activity is stored inverted under the "{microscope} - Available" key: true stored there
        /// reads as inactive. An associated scope with no such key reads as active, and an
        /// unassociated scope always reads as false.
        /// </summary>
        private class ScopeActivityIndexer : IIndexer<string, bool>
        {
            public ScopeActivityIndexer(Profile profile)
            {
                this.profile = profile;
                propertyBag = profile.m_wsiProfile as IPropertyBagVB;
            }

            public bool this[string microscope]
            {
                get
                {
                    object associated, available;
                    bool tempresult = propertyBag.Read(microscope, out associated);
                    associated = tempresult && (bool)associated;

                    // Need to return false if this profile isn't associated with this microscope!
                    if ((bool)associated)
                    {
                        // tempresult is already true at this point, so the result depends only on
                        // the second Read.
                        tempresult &= propertyBag.Read(string.Format("{0} - Available", microscope), out available);
                        return !(tempresult && (bool)available);
                    }
                    else
                    {
                        return false;
                    }
                }
                set
                {
                    // Writes are silently dropped for a scope that is not associated. When a write
                    // is made, the negation of the value is stored.
                    if (profile.ScopeAssociation[microscope])
                    {
                        bool oldVal = this[microscope];
                        object boolObj = !value;
                        propertyBag.Write(string.Format("{0} - Available", microscope), ref boolObj);
                        if (oldVal != value)
                            profile.NotifyPropertyChanged("ScopeActivity");
                    }
                }
            }

            private Profile profile;
            private IPropertyBagVB propertyBag;
        }

        /// <summary>
        /// The sort index is stored under the "{microscope} - Index" key, and a missing key reads
        /// -1. The setter writes even when the value is unchanged, and raises the event only on a
        /// change.
        /// </summary>
        private class SortIndexIndexer : IIndexer<string, int>
        {
            public SortIndexIndexer(Profile profile)
            {
                this.profile = profile;
                propertyBag = profile.m_wsiProfile as IPropertyBagVB;
            }

            public int this[string microscope]
            {
                get
                {
                    object indexObj;
                    var result = propertyBag.Read(string.Format("{0} - Index", microscope), out indexObj);
                    if (!result)
                    {
                        return -1;
                    }
                    // Throws InvalidCastException if the stored value is not a boxed int.
                    return (int)indexObj;
                }
                set
                {
                    int oldVal = this[microscope];
                    var indexObj = (object)value;
                    propertyBag.Write(string.Format("{0} - Index", microscope), ref indexObj);
                    if (oldVal != value)
                        profile.NotifyPropertyChanged("CurrentSortIndex");
                }
            }

            private Profile profile;
            private IPropertyBagVB propertyBag;
        }

        private class ZoneIndexer : IIndexer<int, ProfileZone>
        {
            private List<ProfileZone> m_zones;

            public ZoneIndexer(List<ProfileZone> zones)
            {
                // Profile only mutates m_zones and never replaces it, so this shared reference
                // stays current.
                m_zones = zones;
            }

            public ProfileZone this[int index]
            {
                get
                {
                    return m_zones[index];
                }
                set
                {
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// All settings except the zone wrappers and the deletion mark are read from and written to
        /// this COM object, with no local copy.
        /// </summary>
        private IInspectionProfileAux m_wsiProfile;
        private ScopeAssociationIndexer m_scopeAssocIndexer;
        private ScopeActivityIndexer m_scopeActivityIndexer;
        private SortIndexIndexer m_sortIndexIndexer;
        private ZoneIndexer m_zoneIndexer;
        /// <summary>
        /// The NumberOfZones setter keeps this list's Count equal to
        /// InspectionCriteria.NumberOfInspectionZones, and each entry wraps the COM zone at the
        /// same index.
        /// </summary>
        private List<ProfileZone> m_zones;
        private bool m_isMarkedForDeletion;
    }
}
