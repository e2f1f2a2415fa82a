/*
 * Wraps one InspectionZone so its limits can be edited and bound by property name. Each property
 * reads a field of the wrapped zone and writes straight through to it. It raises PropertyChanged
 * with its own name only when the new value differs from the old one. Values pass through
 * unchanged, except the outer diameter color, which is converted between a Win32 color value and a
 * WPF Color. Clone and CopyFrom copy the settable properties by reflection while each wrapper
 * keeps its own zone, so a clone edits a new zone rather than the source's.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Media;
using JalneTra;
using Color = System.Windows.Media.Color;

namespace EVTARA.FIT.FiberChek.Profiles.FC2Interop
{
    public class ProfileZone : INotifyPropertyChanged
    {
        #region Construction
        /// <summary>
        /// The zone is held, not copied, so edits through this wrapper change that zone for
        /// everything else that holds it.
        /// </summary>
        public ProfileZone(InspectionZone inspectionZone)
        {
            m_wsiInspectionZone = inspectionZone;
        }

        public ProfileZone Clone()
        {
            // Starts from a fresh InspectionZoneClass and fills it through CopyFrom, so the clone
            // writes to its own zone.
            ProfileZone retval = new ProfileZone(new InspectionZoneClass());
            retval.CopyFrom(this);
            return retval;
        }

        public void CopyFrom(ProfileZone other)
        {
            // Copies every public property except WSIInspectionZone, which has no setter and would
            // make SetValue throw; any new read-only property needs the same skip. Each setter
            // raises PropertyChanged on this object for values that change.
            PropertyInfo[] myProperties = typeof(ProfileZone).GetProperties();
            foreach (PropertyInfo property in myProperties)
            {
                if (property.Name == ("WSIInspectionZone"))
                    continue;
                else
                    property.SetValue(this, property.GetValue(other, null), null);
            }
        }
        #endregion

        #region abstracted from ProfileConfiguration.cs
        #region INotifyPropertyChanged members
        /// <summary>
        /// Raised after the zone already holds the new value, so handlers that read the property
        /// see it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region private notifypropertychanged
        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Public Property Names
        /// <summary>
        /// Names the 28 settable properties, each matching the name its setter sends to
        /// PropertyChanged. Nothing here ties this list to the properties, so a new property must
        /// be added to it by hand.
        /// </summary>
        public static readonly string[] PublicPropertyNames =
        {
            "Name",
            "InnerDiameter",
            "OuterDiameter",
            "OuterDiameterColor",
            "MaximumChipAreaSum",
            "MaximumChipArea",
            "MaximumChipDiameterSum",
            "MaximumChipDiameter",
            "MaximumChipRadialExtentSum",
            "MaximumChipRadialExtent",
            "MaximumDefectAreaSum",
            "MaximumDefectDiameter",
            "MaximumDirtAreaSum",
            "MaximumDirtArea",
            "MaximumDirtDiameterSum",
            "MaximumDirtDiameter",
            "MaximumNumChipParticles",
            "MaximumNumDirtParticles",
            "MaximumNumDefectParticles",
            "MaximumNumScratches",
            "MaximumScratchWidth",
            "MinimumChipArea",
            "MinimumChipDiameter",
            "MinimumChipRadialExtent",
            "MinimumDefectDiameter",
            "MinimumDirtArea",
            "MinimumDirtDiameter",
            "MinimumScratchWidth"
        };
        #endregion

        #region Internal data
        /// <summary>
        /// Set once in the constructor and read by every property.
        /// </summary>
        InspectionZone m_wsiInspectionZone;
        #endregion
        #region properties used by the configuration

        #region WSIInspectionZone
        /// <summary>
        /// Read-only, so the wrapped object cannot be swapped after construction.
        /// </summary>
        public InspectionZone WSIInspectionZone
        {
            get { return m_wsiInspectionZone; }
        }
        #endregion

        #region Name
        /// <summary>
        /// String != compares by value, so assigning an equal string raises nothing.
        /// </summary>
        public string Name
        {
            get
            {
                return m_wsiInspectionZone.Name;
            }
            set
            {
                string oldValue = m_wsiInspectionZone.Name;
                // The write always happens, even for an equal value; only the notification depends
                // on the comparison, as in every setter below.
                m_wsiInspectionZone.Name = value;
                if (oldValue != value)
                    NotifyPropertyChanged("Name");
            }
        }
        #endregion
        #region InnerDiameter
        /// <summary>
        /// Maps to InnerDiameterUM with no conversion; nothing here checks it against
        /// OuterDiameter.
        /// </summary>
        public double InnerDiameter
        {
            get
            {
                return m_wsiInspectionZone.InnerDiameterUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.InnerDiameterUM;
                m_wsiInspectionZone.InnerDiameterUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("InnerDiameter");
            }
        }
        #endregion
        #region OuterDiameter
        /// <summary>
        /// Maps to OuterDiameterUM. The comparison is exact, so changing 125.0 to 125.0000001 still
        /// notifies.
        /// </summary>
        public double OuterDiameter
        {
            get
            {
                return m_wsiInspectionZone.OuterDiameterUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.OuterDiameterUM;
                m_wsiInspectionZone.OuterDiameterUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("OuterDiameter");
            }
        }
        #endregion
        #region OuterDiameterColor
        /// <summary>
        /// Converts between the zone's unsigned Win32 color value and a WPF Color through
        /// System.Drawing.Color.
        /// </summary>
        public Color OuterDiameterColor
        {
            get
            {
                // FromWin32 reads the value as 0x00BBGGRR and yields an opaque color; for example,
                // 255 gives R=255, G=0, B=0, A=255.
                System.Drawing.Color c = ColorTranslator.FromWin32((int)((IInspectionZoneAux)m_wsiInspectionZone).OuterDiameterColor);
                return Color.FromArgb(c.A, c.R, c.G, c.B);
            }
            set
            {
                // The old value comes through the getter, so it is always opaque.
                Color oldValue = this.OuterDiameterColor;
                System.Drawing.Color c = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
                ((IInspectionZoneAux)m_wsiInspectionZone).OuterDiameterColor = (uint)ColorTranslator.ToWin32(c);
                if (oldValue != value)
                    NotifyPropertyChanged("OuterDiameterColor");
            }
        }
        #endregion
        #region MaximumChipAreaSum
        /// <summary>
        /// Maps to MaximumChipAreaSumUM2; the public name drops the UM2 suffix, and the value
        /// passes through as is.
        /// </summary>
        public double MaximumChipAreaSum
        {
            get
            {
                return m_wsiInspectionZone.MaximumChipAreaSumUM2;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumChipAreaSumUM2;
                m_wsiInspectionZone.MaximumChipAreaSumUM2 = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumChipAreaSum");
            }
        }
        #endregion
        #region MaximumChipArea
        /// <summary>
        /// Maps to MaximumChipAreaUM2; no ordering against MinimumChipArea or MaximumChipAreaSum is
        /// enforced here.
        /// </summary>
        public double MaximumChipArea
        {
            get
            {
                return m_wsiInspectionZone.MaximumChipAreaUM2;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumChipAreaUM2;
                m_wsiInspectionZone.MaximumChipAreaUM2 = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumChipArea");
            }
        }
        #endregion
        #region MaximumChipDiameterSum
        /// <summary>
        /// Maps to MaximumChipDiameterSumUM and passes the value through unchanged.
        /// </summary>
        public double MaximumChipDiameterSum
        {
            get
            {
                return m_wsiInspectionZone.MaximumChipDiameterSumUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumChipDiameterSumUM;
                m_wsiInspectionZone.MaximumChipDiameterSumUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumChipDiameterSum");
            }
        }
        #endregion
        #region MaximumChipDiameter
        /// <summary>
        /// Maps to MaximumChipDiameterUM; nothing here keeps it at or above MinimumChipDiameter.
        /// </summary>
        public double MaximumChipDiameter
        {
            get
            {
                return m_wsiInspectionZone.MaximumChipDiameterUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumChipDiameterUM;
                m_wsiInspectionZone.MaximumChipDiameterUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumChipDiameter");
            }
        }
        #endregion
        #region MaximumChipRadialExtentSum
        /// <summary>
        /// Maps to MaximumChipRadialExtentSumUM with no conversion.
        /// </summary>
        public double MaximumChipRadialExtentSum
        {
            get
            {
                return m_wsiInspectionZone.MaximumChipRadialExtentSumUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumChipRadialExtentSumUM;
                m_wsiInspectionZone.MaximumChipRadialExtentSumUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumChipRadialExtentSum");
            }
        }
        #endregion
        #region MaximumChipRadialExtent
        /// <summary>
        /// Maps to MaximumChipRadialExtentUM; MinimumChipRadialExtent is its lower counterpart, and
        /// nothing here checks one against the other.
        /// </summary>
        public double MaximumChipRadialExtent
        {
            get
            {
                return m_wsiInspectionZone.MaximumChipRadialExtentUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumChipRadialExtentUM;
                m_wsiInspectionZone.MaximumChipRadialExtentUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumChipRadialExtent");
            }
        }
        #endregion
        #region MaximumDefectAreaSum
        /// <summary>
        /// Maps to MaximumDefectAreaSumUM2; among these properties, defects have no single-area
        /// limit, only this sum and the diameter pair.
        /// </summary>
        public double MaximumDefectAreaSum
        {
            get
            {
                return m_wsiInspectionZone.MaximumDefectAreaSumUM2;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumDefectAreaSumUM2;
                m_wsiInspectionZone.MaximumDefectAreaSumUM2 = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumDefectAreaSum");
            }
        }
        #endregion
        #region MaximumDefectDiameter
        /// <summary>
        /// Maps to MaximumDefectDiameterUM. Assigning NaN notifies every time, because NaN never
        /// equals itself.
        /// </summary>
        public double MaximumDefectDiameter
        {
            get
            {
                return m_wsiInspectionZone.MaximumDefectDiameterUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumDefectDiameterUM;
                m_wsiInspectionZone.MaximumDefectDiameterUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumDefectDiameter");
            }
        }
        #endregion
        #region MaximumDirtAreaSum
        /// <summary>
        /// Maps to MaximumDirtAreaSumUM2 and passes the value through unchanged.
        /// </summary>
        public double MaximumDirtAreaSum
        {
            get
            {
                return m_wsiInspectionZone.MaximumDirtAreaSumUM2;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumDirtAreaSumUM2;
                m_wsiInspectionZone.MaximumDirtAreaSumUM2 = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumDirtAreaSum");
            }
        }
        #endregion
        #region MaximumDirtArea
        /// <summary>
        /// Maps to MaximumDirtAreaUM2; MinimumDirtArea is not checked against it here.
        /// </summary>
        public double MaximumDirtArea
        {
            get
            {
                return m_wsiInspectionZone.MaximumDirtAreaUM2;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumDirtAreaUM2;
                m_wsiInspectionZone.MaximumDirtAreaUM2 = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumDirtArea");
            }
        }
        #endregion
        #region MaximumDirtDiameterSum
        /// <summary>
        /// Maps to MaximumDirtDiameterSumUM with no conversion.
        /// </summary>
        public double MaximumDirtDiameterSum
        {
            get
            {
                return m_wsiInspectionZone.MaximumDirtDiameterSumUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumDirtDiameterSumUM;
                m_wsiInspectionZone.MaximumDirtDiameterSumUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumDirtDiameterSum");
            }
        }
        #endregion
        #region MaximumDirtDiameter
        /// <summary>
        /// Maps to MaximumDirtDiameterUM; nothing here keeps MinimumDirtDiameter below it.
        /// </summary>
        public double MaximumDirtDiameter
        {
            get
            {
                return m_wsiInspectionZone.MaximumDirtDiameterUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumDirtDiameterUM;
                m_wsiInspectionZone.MaximumDirtDiameterUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumDirtDiameter");
            }
        }
        #endregion
        #region MaximumNumChipParticles
        /// <summary>
        /// Maps to MaximumNumberOfChipParticles; the public name shortens NumberOf to Num, and the
        /// notification uses the public name.
        /// </summary>
        public int MaximumNumChipParticles
        {
            get
            {
                return m_wsiInspectionZone.MaximumNumberOfChipParticles;
            }
            set
            {
                int oldValue = m_wsiInspectionZone.MaximumNumberOfChipParticles;
                m_wsiInspectionZone.MaximumNumberOfChipParticles = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumNumChipParticles");
            }
        }
        #endregion
        #region MaximumNumDirtParticles
        /// <summary>
        /// Maps to MaximumNumberOfDirtParticles; any int, including a negative one, is passed to
        /// the zone as given.
        /// </summary>
        public int MaximumNumDirtParticles
        {
            get
            {
                return m_wsiInspectionZone.MaximumNumberOfDirtParticles;
            }
            set
            {
                int oldValue = m_wsiInspectionZone.MaximumNumberOfDirtParticles;
                m_wsiInspectionZone.MaximumNumberOfDirtParticles = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumNumDirtParticles");
            }
        }
        #endregion
        #region MaximumNumDefectParticles
        /// <summary>
        /// Maps to MaximumNumberOfDefectParticles; int comparison is exact, so only a different
        /// count notifies.
        /// </summary>
        public int MaximumNumDefectParticles
        {
            get
            {
                return m_wsiInspectionZone.MaximumNumberOfDefectParticles;
            }
            set
            {
                int oldValue = m_wsiInspectionZone.MaximumNumberOfDefectParticles;
                m_wsiInspectionZone.MaximumNumberOfDefectParticles = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumNumDefectParticles");
            }
        }
        #endregion
        #region MaximumNumScratches
        /// <summary>
        /// Maps to MaximumNumberOfScratches, the only scratch count limit among these properties.
        /// </summary>
        public int MaximumNumScratches
        {
            get
            {
                return m_wsiInspectionZone.MaximumNumberOfScratches;
            }
            set
            {
                int oldValue = m_wsiInspectionZone.MaximumNumberOfScratches;
                m_wsiInspectionZone.MaximumNumberOfScratches = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumNumScratches");
            }
        }
        #endregion
        #region MaximumScratchWidth
        /// <summary>
        /// Maps to MaximumScratchWidthUM; it pairs with MinimumScratchWidth, and nothing here
        /// checks their order.
        /// </summary>
        public double MaximumScratchWidth
        {
            get
            {
                return m_wsiInspectionZone.MaximumScratchWidthUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MaximumScratchWidthUM;
                m_wsiInspectionZone.MaximumScratchWidthUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MaximumScratchWidth");
            }
        }
        #endregion
        #region MinimumChipArea
        /// <summary>
        /// Maps to MinimumChipAreaUM2 and passes the value through as is.
        /// </summary>
        public double MinimumChipArea
        {
            get
            {
                return m_wsiInspectionZone.MinimumChipAreaUM2;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MinimumChipAreaUM2;
                m_wsiInspectionZone.MinimumChipAreaUM2 = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MinimumChipArea");
            }
        }
        #endregion
        #region MinimumChipDiameter
        /// <summary>
        /// Maps to MinimumChipDiameterUM with no conversion.
        /// </summary>
        public double MinimumChipDiameter
        {
            get
            {
                return m_wsiInspectionZone.MinimumChipDiameterUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MinimumChipDiameterUM;
                m_wsiInspectionZone.MinimumChipDiameterUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MinimumChipDiameter");
            }
        }
        #endregion
        #region MinimumChipRadialExtent
        /// <summary>
        /// Maps to MinimumChipRadialExtentUM with no conversion.
        /// </summary>
        public double MinimumChipRadialExtent
        {
            get
            {
                return m_wsiInspectionZone.MinimumChipRadialExtentUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MinimumChipRadialExtentUM;
                m_wsiInspectionZone.MinimumChipRadialExtentUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MinimumChipRadialExtent");
            }
        }
        #endregion
        #region MinimumDefectDiameter
        /// <summary>
        /// Maps to MinimumDefectDiameterUM with no conversion.
        /// </summary>
        public double MinimumDefectDiameter
        {
            get
            {
                return m_wsiInspectionZone.MinimumDefectDiameterUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MinimumDefectDiameterUM;
                m_wsiInspectionZone.MinimumDefectDiameterUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MinimumDefectDiameter");
            }
        }
        #endregion
        #region MinimumDirtArea
        /// <summary>
        /// Maps to MinimumDirtAreaUM2 with no conversion.
        /// </summary>
        public double MinimumDirtArea
        {
            get
            {
                return m_wsiInspectionZone.MinimumDirtAreaUM2;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MinimumDirtAreaUM2;
                m_wsiInspectionZone.MinimumDirtAreaUM2 = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MinimumDirtArea");
            }
        }
        #endregion
        #region MinimumDirtDiameter
        /// <summary>
        /// Maps to MinimumDirtDiameterUM with no conversion.
        /// </summary>
        public double MinimumDirtDiameter
        {
            get
            {
                return m_wsiInspectionZone.MinimumDirtDiameterUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MinimumDirtDiameterUM;
                m_wsiInspectionZone.MinimumDirtDiameterUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MinimumDirtDiameter");
            }
        }
        #endregion
        #region MinimumScratchWidth
        /// <summary>
        /// Maps to MinimumScratchWidthUM; it is the last name in PublicPropertyNames.
        /// </summary>
        public double MinimumScratchWidth
        {
            get
            {
                return m_wsiInspectionZone.MinimumScratchWidthUM;
            }
            set
            {
                double oldValue = m_wsiInspectionZone.MinimumScratchWidthUM;
                m_wsiInspectionZone.MinimumScratchWidthUM = value;
                if (oldValue != value)
                    NotifyPropertyChanged("MinimumScratchWidth");
            }
        }
        #endregion
        #endregion
        #endregion
        #region ToString
        /// <summary>
        /// Returns Name, so any display that calls ToString shows the zone's name; it returns null
        /// if Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
