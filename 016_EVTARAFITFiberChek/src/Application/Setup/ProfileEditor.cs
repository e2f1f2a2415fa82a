/*
 * Wraps an InspectionProfile as a bindable view model for a profile setup dialog. Most scalar
 * properties read and write straight through to the profile and raise PropertyChanged only when
 * the value changes. Zone settings are held as ZoneEditor objects split between an observable
 * stack of active zones, which the UI sees through Zones, and a hidden stack of inactive ones, so
 * that lowering and then raising NumberOfZones brings back the same editors. Three criteria line
 * items are copied into the profile only when UpdateSource is called. Summary flags such as
 * HasAdvancedCriteria are recomputed from the active zones through the internal Update methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Profiles;
using System.Collections.ObjectModel;
using System.Collections;





namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Every setter that changes a value raises PropertyChanged with the property's own name, and
    /// some also raise it for values derived from it, so bindings refresh without polling.
    /// </summary>
    public class ProfileEditor : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read twice, once for the null check and once for the call, so a handler
        /// removed on another thread between the two could leave a null delegate to invoke.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        InspectionProfile m_profile;
        /// <summary>
        /// Editors for zones removed by lowering NumberOfZones; they keep their settings so raising
        /// the count again restores them in the same order.
        /// </summary>
        Stack<ZoneEditor> m_inactiveZones = new Stack<ZoneEditor>();
        /// <summary>
        /// Backs the read-only Zones collection, so each Push, Pop or Add here raises a collection
        /// change for bound views.
        /// </summary>
        ObservableStack<ZoneEditor> m_activeZones = new ObservableStack<ZoneEditor>();
        bool m_showAdvSetupOptions = false;
        bool m_enableAdvCriteria = false;
        bool m_hasAdvancedCriteria = false;
        bool m_hasDirtCriteria = false;
        bool m_hasPitChipCriteria = false;
        /// <summary>
        /// Null means no override, and IsReadOnly then falls back to the profile's own flag.
        /// </summary>
        bool? m_overrideIsReadOnly = null;
        string m_windowTitle = null;

        /// <summary>
        /// Names of other profiles that CheckName tests against.
        /// </summary>
        IEnumerable<string> _existingNames;

        /// <summary>
        /// Raised only when advanced criteria are being turned off while some active zone still has
        /// them; a handler sets Handled to cancel the change.
        /// </summary>
        public event Action<HandleableEventArgs> PreviewDisableAvancedCriteria;
        public event Action Closed;

        /// <summary>
        /// Creates the three criteria line items with their number formats and limits; only the
        /// other constructors attach a profile.
        /// </summary>
        public ProfileEditor() {
            Zones = new ReadOnlyObservableCollection<ZoneEditor>(m_activeZones);

            MaximumNumScratches = new CriteriaLineItem(TranslationTables.Lookup("Profile Editor/MaximumNumScratches"));
            MaximumNumScratches.NumberType = NumberType.Integer;

            MaxCoreSaturationPercent = new CriteriaLineItem(TranslationTables.Lookup("MaxCoreSaturationPercent"));
            MaxCoreSaturationPercent.MaxValue = 100.0;
            MaxCoreSaturationPercent.NumSignificantFigures = 4;

            MaxEpoxyRingGap = new CriteriaLineItem(TranslationTables.Lookup("MaxEpoxyRingGap"));

            NameMaxByteCount = 200;
        }

        public ProfileEditor(InspectionProfile profile)
            : this(profile, Enumerable.Empty<String>()) { }

        /// <summary>
        /// The order matters: the line item values are loaded first because
        /// UpdateShowAdvSetupOptions reads them, and the zone editors are built before
        /// UpdateHasAdvancedCriteria scans them.
        /// </summary>
        public ProfileEditor(InspectionProfile profile, IEnumerable<string> existingNames)
            : this() {
            m_profile = profile;
            _existingNames = existingNames;

            MaxCoreSaturationPercent.Value = profile.Criteria.MaxCoreSaturationPercent;
            MaxEpoxyRingGap.Value = profile.Criteria.MaxEpoxyRingGap;
            MaximumNumScratches.Value = profile.MaximumNumScratches;

            // One editor per zone currently in use; each takes the profile's read-only state and
            // scratch setting and is given this editor as its parent.
            for (int index = 0; index < m_profile.Criteria.NumberOfZones; index++) {
                ZoneEditor ze = new ZoneEditor(m_profile.Criteria.Zones[index]);
                ze.IsReadOnly = profile.IsReadOnly;
                ze.IsScratchesEnabled = FindScratches;
                ze.ParentProfile = this;
                m_activeZones.Add(ze);
            }

            // The field is set directly, not through EnableAdvancedCriteria, so the preview event
            // does not fire and advanced-criteria state is not cleared while the dialog is
            // loading.
            UpdateShowAdvSetupOptions();
            UpdateHasAdvancedCriteria();
            m_enableAdvCriteria = HasAdvancedCriteria;

            if (m_profile.IsReadOnly)
                WindowTitle = "View Profile: {N}".Localize().FormatAux(m_profile.Name);
            else
                WindowTitle = "Edit Profile: {N}".Localize().FormatAux(m_profile.Name);
        }

        /// <summary>
        /// Write-only; once set, even to false, it takes the place of the profile's own read-only
        /// flag in IsReadOnly.
        /// </summary>
        public bool OverrideIsReadOnly {
            set {
                m_overrideIsReadOnly = value;
            }
        }

        /// <summary>
        /// Writes the values held in the line items back to the profile and then asks each active
        /// zone to write its values; editors in the inactive stack are not written. The scratch
        /// count is cast to int, so 3.7 becomes 3.
        /// </summary>
        public void UpdateSource() {
            // Copy over some values manually:
            m_profile.Criteria.MaxCoreSaturationPercent = MaxCoreSaturationPercent.Value;
            m_profile.Criteria.MaxEpoxyRingGap = MaxEpoxyRingGap.Value;
            m_profile.MaximumNumScratches = (int)MaximumNumScratches.Value;
            // Now update each active ZoneEditor:
            foreach (ZoneEditor zone in Zones)
                zone.UpdateSource();
        }

        /// <summary>
        /// Only raises Closed; no data is written back here.
        /// </summary>
        public void Close() {
            if (Closed != null)
                Closed();
        }

        /// <summary>
        /// Turns the advanced section on if any option differs from its unused value: an epoxy ring
        /// gap other than Double.MaxValue, core saturation below 100, a password, or sensitivities
        /// that do not match the plain preset.
        /// </summary>
        void UpdateShowAdvSetupOptions() {
            bool advSetupOptions = false;
            advSetupOptions |= MaxEpoxyRingGap.Value != Double.MaxValue;
            advSetupOptions |= MaxCoreSaturationPercent.Value < 100;
            // The preset means all four sensitivities are equal and are 0.5 or 1.0; for example
            // 0.5, 0.5, 0.5, 0.5 fits it, but 0.5, 0.5, 0.5, 0.7 does not and shows the advanced
            // options.
            bool minorScratchConsiderationFeatureUsed = m_profile.CladdingChipSensitivity == m_profile.CladdingDirtSensitivity &&
                    m_profile.CladdingDirtSensitivity == m_profile.FerruleDirtSensitivity &&
                    m_profile.FerruleDirtSensitivity == m_profile.ScratchSensitivity &&
                    (m_profile.ScratchSensitivity == 0.5 || m_profile.ScratchSensitivity == 1.0);
            advSetupOptions |= !minorScratchConsiderationFeatureUsed;
            advSetupOptions |= this.HasPassword;
            ShowAdvancedSetupOptions = advSetupOptions;
        }

        /// <summary>
        /// A name equal to the profile's OriginalName is always accepted; any other name must not
        /// be in the existing names. With existing names A and B and original name A, A passes, B
        /// fails and C passes.
        /// </summary>
        public bool CheckName(string name) {
            bool valid = true;

            if (name != m_profile.OriginalName)
                valid = !_existingNames.Contains(name);

            return valid;
        }

        public EVTARA.FIT.FiberChek.Profiles.InspectionProfile SourceProfile {
            get {
                return m_profile;
            }
        }

        public String Name {
            get { return m_profile.Name; }
            set {
                if (m_profile.Name != value) {
                    m_profile.Name = value;
                    NotifyPropertyChanged("Name");
                    // The title is rebuilt on each rename with the "Edit Profile" text, whatever
                    // the read-only state.
                    WindowTitle = "Edit Profile: {N}".Localize().Replace("{N}", "{0}").FormatAux(value);
                }
            }
        }

        /// <summary>
        /// Set to 200 by the parameterless constructor, which every constructor runs.
        /// </summary>
        public int NameMaxByteCount { get; internal set; }

        public String WindowTitle {
            get { return m_windowTitle; }
            private set {
                if (m_windowTitle != value) {
                    m_windowTitle = value;
                    NotifyPropertyChanged("WindowTitle");
                }
            }
        }

        /// <summary>
        /// An override set through OverrideIsReadOnly wins over the profile's flag.
        /// </summary>
        public bool IsReadOnly {
            get { 
                if (m_overrideIsReadOnly != null)
                    return (bool)m_overrideIsReadOnly;
                return m_profile.IsReadOnly; 
            }
        }

        public FiberType FiberType {
            get { return m_profile.FiberType; }
            set {
                if (m_profile.FiberType != value) {
                    m_profile.FiberType = value;
                    NotifyPropertyChanged("FiberType");
                }
            }
        }

        public double CladdingDiameter {
            get { return m_profile.CladdingDiameter; }
            set {
                if (m_profile.CladdingDiameter != value) {
                    m_profile.CladdingDiameter = value;
                    NotifyPropertyChanged("CladdingDiameter");
                }
            }
        }

        public double CoreDiameter {
            get { return m_profile.CoreDiameter; }
            set {
                if (m_profile.CoreDiameter != value) {
                    m_profile.CoreDiameter = value;
                    NotifyPropertyChanged("CoreDiameter");
                }
            }
        }

        /// <summary>
        /// The profile stores no ferrule diameter as 0.0, which this property shows as null;
        /// setting null writes 0.0 back.
        /// </summary>
        public double? FerruleDiameter {
            get {
                if (m_profile.FerruleDiameter == 0.0)
                    return null;
                return m_profile.FerruleDiameter;
            }
            set {
                if (m_profile.FerruleDiameter != value) {
                    m_profile.FerruleDiameter = ((double?)value).GetValueOrDefault();
                    NotifyPropertyChanged("FerruleDiameter");
                }
            }
        }

        public bool EnableEndfaceDetection {
            get { return m_profile.EnableEndfaceDetection; }
            set {
                if (m_profile.EnableEndfaceDetection != value) {
                    m_profile.EnableEndfaceDetection = value;
                    NotifyPropertyChanged("EnableEndfaceDetection");
                }
            }
        }

        public String PasswordHash {
            get { return m_profile.PasswordMD5HashBase64; }
            set {
                if (m_profile.PasswordMD5HashBase64 != value) {
                    m_profile.PasswordMD5HashBase64 = value;
                    NotifyPropertyChanged("PasswordHash");
                    // HasPassword is worked out from the hash, so its binding is told to refresh
                    // as well.
                    NotifyPropertyChanged("HasPassword");
                }
            }
        }

        /// <summary>
        /// True when the stored hash is neither null nor empty.
        /// </summary>
        public bool HasPassword {
            get {
                return !String.IsNullOrEmpty(m_profile.PasswordMD5HashBase64);
            }
        }

        public double CladdingChipSensitivity {
            get { return m_profile.CladdingChipSensitivity; }
            set {
                if (m_profile.CladdingChipSensitivity != value) {
                    m_profile.CladdingChipSensitivity = value;
                    NotifyPropertyChanged("CladdingChipSensitivity");
                }
            }
        }

        public double CladdingDirtSensitivity {
            get { return m_profile.CladdingDirtSensitivity; }
            set {
                if (m_profile.CladdingDirtSensitivity != value) {
                    m_profile.CladdingDirtSensitivity = value;
                    NotifyPropertyChanged("CladdingDirtSensitivity");
                }
            }
        }

        public double FerruleDirtSensitivity {
            get { return m_profile.FerruleDirtSensitivity; }
            set {
                if (m_profile.FerruleDirtSensitivity != value) {
                    m_profile.FerruleDirtSensitivity = value;
                    NotifyPropertyChanged("FerruleDirtSensitivity");
                }
            }
        }

        public double ScratchSensitivity {
            get { return m_profile.ScratchSensitivity; }
            set {
                if (m_profile.ScratchSensitivity != value) {
                    m_profile.ScratchSensitivity = value;
                    NotifyPropertyChanged("ScratchSensitivity");
                }
            }
        }

        /// <summary>
        /// The value is also pushed to the inactive zone editors so that a zone brought back by
        /// NumberOfZones already matches the current setting.
        /// </summary>
        public bool FindScratches {
            get { return m_profile.FindScratches; }
            set {
                if (m_profile.FindScratches != value) {
                    m_profile.FindScratches = value;
                    NotifyPropertyChanged("FindScratches");
                    // Must also update the zone editors
                    foreach (ZoneEditor zone in m_activeZones) {
                        zone.IsScratchesEnabled = value;
                    }
                    foreach (ZoneEditor zone in m_inactiveZones) {
                        zone.IsScratchesEnabled = value;
                    }
                }
            }
        }

        public bool FindDarkScratches {
            get { return m_profile.FindDarkScratches; }
            set {
                if (m_profile.FindDarkScratches != value) {
                    m_profile.FindDarkScratches = value;
                    NotifyPropertyChanged("FindDarkScratches");
                }
            }
        }




        /// <summary>
        /// Held apart from the profile until UpdateSource copies it across; the line item's maximum
        /// is 100.
        /// </summary>
        public CriteriaLineItem MaxCoreSaturationPercent { get; private set; }

        public CriteriaLineItem MaxEpoxyRingGap { get; private set; }

        public CriteriaLineItem MaximumNumScratches { get; private set; }

        public String Notes {
            get { return m_profile.Notes; }
            set {
                if (m_profile.Notes != value) {
                    m_profile.Notes = value;
                    NotifyPropertyChanged("Notes");
                }
            }
        }

        /// <summary>
        /// Changing the count moves editors between the two stacks, and the profile's zone count is
        /// updated before that. A value outside 1 to 6 throws, but only when it differs from the
        /// current count.
        /// </summary>
        public int NumberOfZones {
            get { return m_profile.Criteria.NumberOfZones; }
            set {
                if (m_profile.Criteria.NumberOfZones != value) {
                    if (value < 1 || value > 6)
                        throw new ArgumentOutOfRangeException("The number of zones must be between 1 and 6, inclusive");
                    // For example, going from 4 to 2 pushes zone 4 and then zone 3 onto the
                    // inactive stack, and going back to 4 pops zone 3 and then zone 4, so the
                    // order is kept.
                    int oldNumZones = m_profile.Criteria.NumberOfZones;
                    int difference = value - oldNumZones;
                    m_profile.Criteria.NumberOfZones = value;
                    if (difference > 0) {
                        for (int i = 0; i < difference; i++) {
                            // Editors are reused first; a new one is built only when the inactive
                            // stack is empty, and it uses zone index oldNumZones + i of the
                            // profile.
                            if (m_inactiveZones.Count != 0) {
                                // Items that have previously been created and then reused
                                m_activeZones.Push(m_inactiveZones.Pop());
                            } else {
                                // These create brand new items when a profile is created for the first time.
                                ZoneEditor ze = new ZoneEditor(m_profile.Criteria.Zones[oldNumZones + i]);
                                // A new zone starts with inner diameter 0 and outer diameter 125.
                                ze.InnerDiameter = 0;
                                ze.OuterDiameter = 125;
                                ze.IsScratchesEnabled = FindScratches;
                                ze.ParentProfile = this;
                                m_activeZones.Add(ze);
                                
                            }
                        }
                    } else {
                        for (int i = 0; i < -difference; i++) {
                            if (m_activeZones.Count != 0) {
                                // The count check keeps Pop away from an empty collection.
                                m_inactiveZones.Push(m_activeZones.Pop());
                            }
                        }
                    }
                    NotifyPropertyChanged("NumberOfZones");
                }
            }
        }

        /// <summary>
        /// A read-only view of the active zone editors, created once in the constructor.
        /// </summary>
        public ReadOnlyObservableCollection<ZoneEditor> Zones { get; private set; }

        public bool ShowAdvancedSetupOptions {
            get { return m_showAdvSetupOptions; }
            set {
                if (m_showAdvSetupOptions != value) {
                    m_showAdvSetupOptions = value;
                    NotifyPropertyChanged("ShowAdvancedSetupOptions");
                }
            }
        }

        /// <summary>
        /// Turning the option on always goes through. Turning it off may be cancelled by the
        /// preview event, and when it goes through, the advanced criteria are cleared on both
        /// active and inactive zones.
        /// </summary>
        public bool EnableAdvancedCriteria {
            get { return m_enableAdvCriteria; }
            set {
                if (m_enableAdvCriteria != value) {
                    HandleableEventArgs args = new HandleableEventArgs();
                    // The event is raised only while some active zone has advanced criteria;
                    // otherwise args.Handled stays false and the change goes through.
                    if (HasAdvancedCriteria && value == false && PreviewDisableAvancedCriteria != null)
                        PreviewDisableAvancedCriteria(args);

                    if (!args.Handled) { // press yes
                        m_enableAdvCriteria = value;
                        NotifyPropertyChanged("EnableAdvancedCriteria");
                        if (!m_enableAdvCriteria) {
                            foreach (ZoneEditor zone in m_activeZones)
                                zone.ClearAdvancedCriteria();
                            foreach (ZoneEditor zone in m_inactiveZones)
                                zone.ClearAdvancedCriteria();
                        }
                    } else { // press no
                        // When the change is cancelled the field keeps its old value, but a bound
                        // control may already show the new one; the PropertyChanged is posted to
                        // the dispatcher so the control reads the value back once the current
                        // binding update has finished.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            NotifyPropertyChanged("EnableAdvancedCriteria");
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Set only by UpdateHasAdvancedCriteria; the two flags below are set only by their own
        /// Update methods.
        /// </summary>
        public bool HasAdvancedCriteria {
            get { return m_hasAdvancedCriteria; }
            private set {
                if (m_hasAdvancedCriteria != value) {
                    m_hasAdvancedCriteria = value;
                    NotifyPropertyChanged("HasAdvancedCriteria");
                }
            }
        }

        public bool HasDirtCriteria {
            get { return m_hasDirtCriteria; }
            private set {
                if (m_hasDirtCriteria != value) {
                    m_hasDirtCriteria = value;
                    NotifyPropertyChanged("HasDirtCriteria");
                }
            }
        }

        public bool HasPitChipCriteria {
            get { return m_hasPitChipCriteria; }
            private set {
                if (m_hasPitChipCriteria != value) {
                    m_hasPitChipCriteria = value;
                    NotifyPropertyChanged("HasPitChipCriteria");
                }
            }
        }







        /// <summary>
        /// An OR across the active zones only, so criteria on inactive zones do not count; each of
        /// the three Update methods uses the same pattern.
        /// </summary>
        internal void UpdateHasAdvancedCriteria() {
            bool hasAdvCriteria = false;
            foreach (ZoneEditor zone in m_activeZones)
                hasAdvCriteria = hasAdvCriteria || zone.HasAdvancedCriteria;
            HasAdvancedCriteria = hasAdvCriteria;
        }

        internal void UpdateHasDirtCriteria() {
            bool hasDirtCriteria = false;
            foreach (ZoneEditor zone in m_activeZones)
                hasDirtCriteria = hasDirtCriteria || zone.HasDirtCriteria;
            HasDirtCriteria = hasDirtCriteria;
        }

        internal void UpdateHasPitChipCriteria() {
            bool hasPitChipCriteria = false;
            foreach (ZoneEditor zone in m_activeZones)
                hasPitChipCriteria = hasPitChipCriteria || zone.HasPitChipCriteria;
            HasPitChipCriteria = hasPitChipCriteria;
        }

        /// <summary>
        /// Sets both line items back to the values that UpdateShowAdvSetupOptions treats as unused.
        /// </summary>
        void ClearAdvancedSetupOptions() {
            MaxCoreSaturationPercent.Value = 100;
            MaxEpoxyRingGap.Value = Double.MaxValue; // <-- The "default"
        }


        #region ObservableStack (local definition)
        /// <summary>
        /// The last item in the collection is the top of the stack, so Push and Pop work at the
        /// end, and bindings see each one as a normal add or remove.
        /// </summary>
        private class ObservableStack<T> : ObservableCollection<T>
        {
            public void Push(T item) {
                this.Add(item);
            }

            /// <summary>
            /// Needs at least one item; indexing at Count - 1 on an empty collection throws.
            /// </summary>
            public T Pop() {
                T result = this[this.Count - 1];
                this.RemoveAt(this.Count - 1);
                return result;
            }
        } 
        #endregion
    }
}
