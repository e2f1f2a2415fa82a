using EVTARA.FIT.FiberChek.Profiles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// ZoneEditor class
    /// </summary>
    public class ZoneEditor : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// m_zone
        /// </summary>
        private InspectionZone m_zone;

        /// <summary>
        /// m_selectedTabIndex
        /// </summary>
        private int m_selectedTabIndex;

        /// <summary>
        /// Default zone ring colors
        /// </summary>
        public static readonly IEnumerable<Color> DefaultZoneRingColors = new[]
                                                        {
                                                            Color.Magenta,
                                                            Color.Cyan,
                                                            Color.Blue,
                                                            Color.Green,
                                                            Color.Yellow,
                                                            Color.Black
                                                        };

        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notification of the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// m_isScratchesEnabled
        /// </summary>
        private bool m_isScratchesEnabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoneEditor"/> class.
        /// </summary>
        public ZoneEditor()
        {
            InitCriteriaLineItems();
        }

        /// <summary>
        /// Initializes the criteria line items.
        /// </summary>
        private void InitCriteriaLineItems()
        {
            // "Zone Criteria/MaximumNumScratches"
            MaximumNumScratches = new CriteriaLineItem(TranslationTables.Lookup("Zone Criteria/MaximumNumScratches"), this);
            MaximumNumScratches.NumberType = NumberType.Integer;
            // int.MaxValue serves as the "no limit" value for count criteria.
            // UpdateHasAdvancedCriteria compares counts against it.
            MaximumNumScratches.MaxValue = int.MaxValue;

            //"MaximumScratchWidth"
            MaximumScratchWidth = new CriteriaLineItem(TranslationTables.Lookup("MaximumScratchWidth"), this);

            // "MinimumScratchWidth"
            MinimumScratchWidth = new CriteriaLineItem(TranslationTables.Lookup("MinimumScratchWidth"), this);
            MinimumScratchWidth.DefaultValueType = DefaultValueType.Zero;

            // The scratch handler only re-raises ScratchCriteria. Scratch limits never affect
            // HasAdvancedCriteria.
            m_scratchCriteria = new List<CriteriaLineItem>(new[]
                                                               {
                                                                   MaximumNumScratches, MaximumScratchWidth,
                                                                   MinimumScratchWidth
                                                               });
            foreach (CriteriaLineItem sc in m_scratchCriteria)
                sc.PropertyChanged += new PropertyChangedEventHandler(scratchCriteria_ValueChanged);

            // "MaximumDefectDiameter"
            MaximumDefectDiameter = new CriteriaLineItem(TranslationTables.Lookup("MaximumDefectDiameter"), this);

            // "MaximumNumDefectParticles"
            MaximumNumDefectParticles = new CriteriaLineItem(TranslationTables.Lookup("MaximumNumDefectParticles"), this);
            MaximumNumDefectParticles.NumberType = NumberType.Integer;
            MaximumNumDefectParticles.MaxValue = int.MaxValue;

            // "MinimumDefectDiameter"
            MinimumDefectDiameter = new CriteriaLineItem(TranslationTables.Lookup("MinimumDefectDiameter"), this);
            MinimumDefectDiameter.DefaultValueType = DefaultValueType.Zero;

            // "MaximumDefectAreaSumA"
            // "MaximumDefectAreaSumB"
            MaximumDefectAreaSum = new CriteriaLineItemEx(TranslationTables.Lookup("MaximumDefectAreaSumA"), TranslationTables.Lookup("MaximumDefectAreaSumB"), this);
            MaximumDefectAreaSum.ParentZone = this;
            // The area-sum items get a ParentZone link, likely so they can use ZoneArea when shown
            // as percentages.
            MaximumDefectAreaSum.NumSignificantFigures = 4;

            // Every defect criterion change re-evaluates HasAdvancedCriteria. Only
            // MaximumDefectAreaSum actually contributes to that flag.
            m_defectCriteria = new List<CriteriaLineItem>(new[]
                                                              {
                                                                  MaximumDefectDiameter, MaximumNumDefectParticles,
                                                                  MinimumDefectDiameter, MaximumDefectAreaSum
                                                              });
            foreach (CriteriaLineItem dc in m_defectCriteria)
                dc.PropertyChanged += new PropertyChangedEventHandler(defectCriteria_ValueChanged);

            // "MaximumDirtDiameter"
            MaximumDirtDiameter = new CriteriaLineItem(TranslationTables.Lookup("MaximumDirtDiameter"), this);

            // "MaximumDirtArea"
            MaximumDirtArea = new CriteriaLineItem(TranslationTables.Lookup("MaximumDirtArea"), this);

            // "MaximumDirtDiameterSum"
            MaximumDirtDiameterSum = new CriteriaLineItem(TranslationTables.Lookup("MaximumDirtDiameterSum"), this);

            // "MaximumDirtAreaSumA"
            // "MaximumDirtAreaSumB"
            MaximumDirtAreaSum = new CriteriaLineItemEx(TranslationTables.Lookup("MaximumDirtAreaSumA"),
                                                        TranslationTables.Lookup("MaximumDirtAreaSumB"),
                                                        this);
            MaximumDirtAreaSum.ParentZone = this;
            MaximumDirtAreaSum.NumSignificantFigures = 4;

            //"MaximumNumDirtParticles"
            MaximumNumDirtParticles = new CriteriaLineItem(TranslationTables.Lookup("MaximumNumDirtParticles"), this);
            MaximumNumDirtParticles.NumberType = NumberType.Integer;
            MaximumNumDirtParticles.MaxValue = int.MaxValue;

            //"MinimumDirtDiameter"
            MinimumDirtDiameter = new CriteriaLineItem(TranslationTables.Lookup("MinimumDirtDiameter"), this);
            MinimumDirtDiameter.DefaultValueType = DefaultValueType.Zero;

            // "MinimumDirtArea"
            MinimumDirtArea = new CriteriaLineItem(TranslationTables.Lookup("MinimumDirtArea"), this);
            MinimumDirtArea.DefaultValueType = DefaultValueType.Zero;

            m_dirtCriteria = new List<CriteriaLineItem>(new[]
                                                            {
                                                                MaximumDirtDiameter, MaximumDirtArea,
                                                                MaximumDirtDiameterSum, MaximumDirtAreaSum,
                                                                MaximumNumDirtParticles, MinimumDirtDiameter,
                                                                MinimumDirtArea
                                                            });
            foreach (CriteriaLineItem dc in m_dirtCriteria)
                dc.PropertyChanged += new PropertyChangedEventHandler(dirtCriteria_ValueChanged);

            // "MaximumChipRadialExtent"
            MaximumChipRadialExtent = new CriteriaLineItem(TranslationTables.Lookup("MaximumChipRadialExtent"), this);

            // "MaximumChipDiameter"
            MaximumChipDiameter = new CriteriaLineItem(TranslationTables.Lookup("MaximumChipDiameter"), this);

            // "MaximumChipArea"
            MaximumChipArea = new CriteriaLineItem(TranslationTables.Lookup("MaximumChipArea"), this);

            // "MaximumChipRadialExtentSum"
            MaximumChipRadialExtentSum = new CriteriaLineItem(TranslationTables.Lookup("MaximumChipRadialExtentSum"),
                                                              this);

            // "MaximumChipDiameterSum"
            MaximumChipDiameterSum = new CriteriaLineItem(TranslationTables.Lookup("MaximumChipDiameterSum"), this);

            // "MaximumChipAreaSumA"
            // "MaximumChipAreaSumB"
            MaximumChipAreaSum = new CriteriaLineItemEx(TranslationTables.Lookup("MaximumChipAreaSumA"),
                                                        TranslationTables.Lookup("MaximumChipAreaSumB"),
                                                        this);
            MaximumChipAreaSum.ParentZone = this;
            MaximumChipAreaSum.NumSignificantFigures = 4;

            // "MaximumNumChipParticles"
            MaximumNumChipParticles = new CriteriaLineItem(TranslationTables.Lookup("MaximumNumChipParticles"), this);
            // Unlike the other count items, no MaxValue is set here. Even so,
            // UpdateHasAdvancedCriteria still treats int.MaxValue as unset for this count.
            MaximumNumChipParticles.NumberType = NumberType.Integer;

            // "MinimumChipRadialExtent"
            MinimumChipRadialExtent = new CriteriaLineItem(TranslationTables.Lookup("MinimumChipRadialExtent"), this);
            MinimumChipRadialExtent.DefaultValueType = DefaultValueType.Zero;

            // "MinimumChipDiameter"
            MinimumChipDiameter = new CriteriaLineItem(TranslationTables.Lookup("MinimumChipDiameter"), this);
            MinimumChipDiameter.DefaultValueType = DefaultValueType.Zero;

            // "MinimumChipArea"
            MinimumChipArea = new CriteriaLineItem(TranslationTables.Lookup("MinimumChipArea"), this);
            MinimumChipArea.DefaultValueType = DefaultValueType.Zero;

            m_pitChipCriteria = new List<CriteriaLineItem>(new[]
                                                               {
                                                                   MaximumChipRadialExtent, MaximumChipDiameter,
                                                                   MaximumChipArea,
                                                                   MaximumChipRadialExtentSum, MaximumChipDiameterSum,
                                                                   MaximumChipAreaSum,
                                                                   MaximumNumChipParticles, MinimumChipRadialExtent,
                                                                   MinimumChipDiameter,
                                                                   MinimumChipArea
                                                               });
            foreach (CriteriaLineItem pc in m_pitChipCriteria)
                pc.PropertyChanged += new PropertyChangedEventHandler(pitChipCriteria_ValueChanged);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoneEditor"/> class.
        /// </summary>
        /// <param name="profileZone">The profile zone.</param>
        public ZoneEditor(InspectionZone profileZone)
            : this()
        {
            m_zone = profileZone;

            AvailableColors = new ObservableCollection<Color>(DefaultZoneRingColors);
            // The colour is round-tripped through ARGB so that the comparison with the
            // System.Drawing defaults matches by value. An outer colour that is not among the
            // defaults is put at the front of the list so the dropdown can show it.
            Color outerColor = Color.FromArgb(m_zone.OuterDiameterColor.ToArgb());
            if (!AvailableColors.Contains(outerColor))
            {
                AvailableColors.Insert(0, outerColor);
            }

            // With the outer/inner diameter we can calculate the Zone Area.
            UpdateZoneArea();

            // The criteria objects must already exist before this runs, which is why this
            // constructor chains to the parameterless one.
            InitFromSource();
        }

        /// <summary>
        /// Initializes from source.
        /// </summary>
        private void InitFromSource()
        {
            // Map from InspectionZone to ZoneEditor.

            //imscratch_max_num
            MaximumNumScratches.Value = m_zone.MaximumNumScratches;

            //imscratch_max_wid
            MaximumScratchWidth.Value = m_zone.MaximumScratchWidth;

            //imscratch_min_wid
            MinimumScratchWidth.Value = m_zone.MinimumScratchWidth;

            //imdef_max_diam
            MaximumDefectDiameter.Value = m_zone.MaximumDefectDiameter;

            //imdef_num_parts
            MaximumNumDefectParticles.Value = m_zone.MaximumNumDefectParticles;

            //imdef_min_diam
            MinimumDefectDiameter.Value = m_zone.MinimumDefectDiameter;

            //imdef_max_area
            MaximumDefectAreaSum.Value = m_zone.MaximumDefectAreaSum;

            //imdirt_min_diam
            MinimumDirtDiameter.Value = m_zone.MinimumDirtDiameter;

            //imdirt_max_diam
            MaximumDirtDiameter.Value = m_zone.MaximumDirtDiameter;

            //imdirt_max_diam_sum
            MaximumDirtDiameterSum.Value = m_zone.MaximumDirtDiameterSum;

            //imdirt_min_area
            MinimumDirtArea.Value = m_zone.MinimumDirtArea;

            //imdirt_max_area
            MaximumDirtArea.Value = m_zone.MaximumDirtArea;

            //imdirt_max_area_sum
            MaximumDirtAreaSum.Value = m_zone.MaximumDirtAreaSum;

            //imdirt_num_particles
            MaximumNumDirtParticles.Value = m_zone.MaximumNumDirtParticles;

            //imchip_min_diam
            MinimumChipDiameter.Value = m_zone.MinimumChipDiameter;

            //imchip_max_diam
            MaximumChipDiameter.Value = m_zone.MaximumChipDiameter;

            //imchip_max_diam_sum
            MaximumChipDiameterSum.Value = m_zone.MaximumChipDiameterSum;

            //imchip_min_rad_ext
            MinimumChipRadialExtent.Value = m_zone.MinimumChipRadialExtent;

            //imchip_max_rad_ext
            MaximumChipRadialExtent.Value = m_zone.MaximumChipRadialExtent;

            //imchip_max_rad_ext_sum
            MaximumChipRadialExtentSum.Value = m_zone.MaximumChipRadialExtentSum;

            //imchip_min_area
            MinimumChipArea.Value = m_zone.MinimumChipArea;

            //imchip_max_area
            MaximumChipArea.Value = m_zone.MaximumChipArea;

            //imchip_max_area_sum
            MaximumChipAreaSum.Value = m_zone.MaximumChipAreaSum;

            //imchip_num_parts
            MaximumNumChipParticles.Value = m_zone.MaximumNumChipParticles;

            // Set parent-level view settings.
            MaximumDefectAreaSum.IsPercentage = m_zone.MaxDefectAreaSumUnitType == UnitType.Percentage;
            // Only the IsPercentage flag is restored here. The Value loaded above is whatever the
            // zone holds, and no division by ZoneArea is done on load.
            MaximumDirtAreaSum.IsPercentage = m_zone.MaxDirtAreaSumUnitType == UnitType.Percentage;
            MaximumChipAreaSum.IsPercentage = m_zone.MaxChipAreaSumUnitType == UnitType.Percentage;

            // This is called explicitly because the Has flags start false. A loaded zone whose
            // limits happen to stay at their sentinels would otherwise never trigger a recompute.
            UpdateHasAdvancedCriteria();

            // Init exclusion zone
            EnableExclusionZone = m_zone.HasExclusionZone;
            ExclusionZoneInnerDiameter = m_zone.ExclusionZoneInnerDiameter;
            ExclusionZoneOuterDiameter = m_zone.ExclusionZoneOuterDiameter;
        }

        /// <summary>
        /// Updates the source.
        /// </summary>
        internal void UpdateSource()
        {
            // Map from ZoneEditor to InspectionZone.

            //imscratch_max_num=0*** MUST BE INTEGER ***
            m_zone.MaximumNumScratches = (int)MaximumNumScratches.Value;

            //imscratch_max_wid
            m_zone.MaximumScratchWidth = MaximumScratchWidth.Value;

            //imscratch_min_wid
            m_zone.MinimumScratchWidth = MinimumScratchWidth.Value;

            //imdef_max_diam
            m_zone.MaximumDefectDiameter = MaximumDefectDiameter.Value;

            //imdef_num_parts=0***  MUST BE INTEGER ***
            m_zone.MaximumNumDefectParticles = (int)MaximumNumDefectParticles.Value;

            //imdef_min_diam
            m_zone.MinimumDefectDiameter = MinimumDefectDiameter.Value;

            //imdef_max_area=20000.0000000 # sum of defect areas 
            m_zone.MaximumDefectAreaSum = MaximumDefectAreaSum.Value; // Value is percentage if MaximumDefectAreaSum.IsPercentage.
            // The editor shows the defect area-sum limit as a percentage of the zone area when
            // IsPercentage is set, but the zone always stores an absolute area. So the raw value
            // written just above is overwritten with percent × ZoneArea / 100. For example, 5% of
            // a 10819 area stores about 541.
            if (MaximumDefectAreaSum.IsPercentage)
                m_zone.MaximumDefectAreaSum = (MaximumDefectAreaSum.Value * ZoneArea) / 100.0;

            //imdirt_min_diam=65.0000000
            m_zone.MinimumDirtDiameter = MinimumDirtDiameter.Value;

            //imdirt_max_diam
            m_zone.MaximumDirtDiameter = MaximumDirtDiameter.Value;

            //imdirt_max_diam_sum
            m_zone.MaximumDirtDiameterSum = MaximumDirtDiameterSum.Value;

            //imdirt_min_area=3316.1249390
            m_zone.MinimumDirtArea = MinimumDirtArea.Value;

            //imdirt_max_area
            m_zone.MaximumDirtArea = MaximumDirtArea.Value;

            //imdirt_max_area_sum
            m_zone.MaximumDirtAreaSum = MaximumDirtAreaSum.Value; // Value is percentage if MaximumDirtAreaSum.IsPercentage.
            // Same percentage-to-area conversion as the defect sum. ZoneArea must already reflect
            // the current diameters, or the stored limit is scaled against a stale ring size.
            if (MaximumDirtAreaSum.IsPercentage)
                m_zone.MaximumDirtAreaSum = (MaximumDirtAreaSum.Value * ZoneArea) / 100.0;

            //imdirt_num_particles=0*** MUST BE INTEGER ***
            m_zone.MaximumNumDirtParticles = (int)MaximumNumDirtParticles.Value;

            //imchip_min_diam
            m_zone.MinimumChipDiameter = MinimumChipDiameter.Value;

            //imchip_max_diam
            m_zone.MaximumChipDiameter = MaximumChipDiameter.Value;

            //imchip_max_diam_sum
            m_zone.MaximumChipDiameterSum = MaximumChipDiameterSum.Value;

            //imchip_min_rad_ext
            m_zone.MinimumChipRadialExtent = MinimumChipRadialExtent.Value;

            //imchip_max_rad_ext
            m_zone.MaximumChipRadialExtent = MaximumChipRadialExtent.Value;

            //imchip_max_rad_ext_sum
            m_zone.MaximumChipRadialExtentSum = MaximumChipRadialExtentSum.Value;

            //imchip_min_area
            m_zone.MinimumChipArea = MinimumChipArea.Value;

            //imchip_max_area
            m_zone.MaximumChipArea = MaximumChipArea.Value;

            //imchip_max_area_sum
            m_zone.MaximumChipAreaSum = MaximumChipAreaSum.Value; // Value is percentage if MaximumChipAreaSum.IsPercentage.
            // Same percentage-to-area conversion as the defect and dirt sums, using the current
            // ZoneArea.
            if (MaximumChipAreaSum.IsPercentage)
                m_zone.MaximumChipAreaSum = (MaximumChipAreaSum.Value * ZoneArea) / 100.0;

            //imchip_num_parts=0***  MUST BE INTEGER ***
            m_zone.MaximumNumChipParticles = (int)MaximumNumChipParticles.Value;

            // Store parent-level view settings.
            m_zone.MaxDefectAreaSumUnitType = (MaximumDefectAreaSum.IsPercentage) ? UnitType.Percentage : UnitType.Micron;
            // The unit type is stored alongside the converted value so that InitFromSource can
            // restore the IsPercentage flag on the next load.
            m_zone.MaxDirtAreaSumUnitType = (MaximumDirtAreaSum.IsPercentage) ? UnitType.Percentage : UnitType.Micron;
            m_zone.MaxChipAreaSumUnitType = (MaximumChipAreaSum.IsPercentage) ? UnitType.Percentage : UnitType.Micron;

            // Update exclusion zone
            m_zone.HasExclusionZone = EnableExclusionZone;
            m_zone.ExclusionZoneInnerDiameter = ExclusionZoneInnerDiameter;
            // The exclusion diameters are written back even when the exclusion zone is disabled,
            // so the values entered are kept in the zone.
            m_zone.ExclusionZoneOuterDiameter = ExclusionZoneOuterDiameter;
        }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return m_zone.Name; }
            set
            {
                if (m_zone.Name != value)
                {
                    m_zone.Name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets the zone size display.
        /// </summary>
        /// <value>The size string.</value>
        public string SizeString
        {
            // Both diameters are shown rounded to whole numbers, for example "25-120 µm".
            get { return string.Format("{0:f0}-{1:f0} µm", InnerDiameter, OuterDiameter); }
        }

        /// <summary>
        /// Gets the read only state.
        /// </summary>
        public bool IsReadOnly { get; internal set; }

        /// <summary>
        /// Gets or sets the inner diameter.
        /// </summary>
        /// <value>The inner diameter.</value>
        public double InnerDiameter
        {
            get { return m_zone.InnerDiameter; }
            set
            {
                if(m_zone.InnerDiameter != value)
                {
                    m_zone.InnerDiameter = value;
                    NotifyPropertyChanged("InnerDiameter");
                    
                    // This must be recorded before ValidateDiameters runs, because validation uses
                    // it to decide which of the two fields gets the error message.
                    _lastEditedDiameter = "InnerDiameter";
                    ValidateDiameters();

                    // [HQA-9935]: Don't update the area if it's calculated as a negative number
                    if (OuterDiameter >= InnerDiameter)
                    {
                        UpdateZoneArea();   
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the outer diameter.
        /// </summary>
        /// <value>The outer diameter.</value>
        public double OuterDiameter
        {
            get { return m_zone.OuterDiameter; }
            set
            {
                if (m_zone.OuterDiameter != value)
                {
                    m_zone.OuterDiameter = value;
                    NotifyPropertyChanged("OuterDiameter");

                    // Recorded before validation so that an inverted pair is reported on the outer
                    // field.
                    _lastEditedDiameter = "OuterDiameter";
                    ValidateDiameters();

                    // [HQA-9935]: Don't update the outer area a negative number gets calculated
                    if (OuterDiameter >= InnerDiameter)
                    {
                        UpdateZoneArea();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of the outer diameter
        /// </summary>
        public Color OuterDiameterColor
        {
            get
            {
                // The zone stores its own colour type, so it is converted through ARGB both when
                // read and when written.
                return Color.FromArgb(m_zone.OuterDiameterColor.ToArgb());
            }
            set
            {
                var fcColor = EVTARA.FIT.FiberChek.Graphix.Color.FromArgb(value.ToArgb());
                // PropertyChanged is raised only when the converted colour differs, so setting the
                // same colour again does not notify.
                if( m_zone.OuterDiameterColor != fcColor)
                {
                    m_zone.OuterDiameterColor = fcColor;
                    NotifyPropertyChanged("OuterDiameterColor");
                }
            }
        }

        /// <summary>
        /// Gets the available colors for the color dropdown.  Move the current custom color (if any) to the front of the list.
        /// </summary>
        public ObservableCollection<Color> AvailableColors
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the is scratches enabled.
        /// </summary>
        /// <value>
        /// The is scratches enabled.
        /// </value>
        public bool IsScratchesEnabled
        {
            get { return m_isScratchesEnabled; }
            set
            {
                if (m_isScratchesEnabled != value)
                {
                    m_isScratchesEnabled = value;
                    NotifyPropertyChanged("IsScratchesEnabled");
                    // ScratchCriteria returns an empty list while scratches are disabled, so its
                    // binding is refreshed together with the flag.
                    NotifyPropertyChanged("ScratchCriteria");

                    if (!m_isScratchesEnabled)
                    {
                        // When scratches are turned off, the selection moves to tab index 1.
                        // Otherwise the selected tab would show an empty scratch list.
                        SelectedTabIndex = 1; // Select the defect tab.   
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected tab.
        /// </summary>
        /// <value>
        /// The index of the selected tab.
        /// </value>
        public int SelectedTabIndex
        {
            get { return m_selectedTabIndex; }
            set
            {
                if (m_selectedTabIndex != value)
                {
                    m_selectedTabIndex = value;
                    NotifyPropertyChanged("SelectedTabIndex");
                }
            }
        }

        /// <summary>
        /// m_defectCriteria
        /// </summary>
        private IList<CriteriaLineItem> m_defectCriteria;

        /// <summary>
        /// Gets the defect criteria.
        /// </summary>
        /// <value>
        /// The defect criteria.
        /// </value>
        public IEnumerable<CriteriaLineItem> DefectCriteria
        {
            get
            {
                // Only criteria with non-default values are listed. ToList makes each read a
                // snapshot, so the group handlers must re-raise this property whenever a Value
                // changes.
                return
                    m_defectCriteria.Where(
                        c => !c.IsDefaultValue).ToList();
            }
        }

        /// <summary>
        /// m_scratchCriteria
        /// </summary>
        private IList<CriteriaLineItem> m_scratchCriteria;

        /// <summary>
        /// Gets the scratch criteria.
        /// </summary>
        /// <value>
        /// The scratch criteria.
        /// </value>
        public IEnumerable<CriteriaLineItem> ScratchCriteria
        {
            get
            {
                if (IsScratchesEnabled)
                {
                    return
                        m_scratchCriteria.Where(
                            c => !c.IsDefaultValue).ToList();
                }

                return Enumerable.Empty<CriteriaLineItem>();
            }
        }

        /// <summary>
        /// m_dirtCriteria
        /// </summary>
        private IList<CriteriaLineItem> m_dirtCriteria;

        /// <summary>
        /// Gets the dirt criteria.
        /// </summary>
        /// <value>
        /// The dirt criteria.
        /// </value>
        public IEnumerable<CriteriaLineItem> DirtCriteria
        {
            get
            {
                return
                    m_dirtCriteria.Where(
                        c => !c.IsDefaultValue).ToList();
            }
        }

        /// <summary>
        /// m_pitChipCriteria
        /// </summary>
        private IList<CriteriaLineItem> m_pitChipCriteria;

        /// <summary>
        /// Gets the pit and chip criteria.
        /// </summary>
        /// <value>
        /// The pit chip criteria.
        /// </value>
        public IEnumerable<CriteriaLineItem> PitChipCriteria
        {
            get
            {
                return
                    m_pitChipCriteria.Where(
                        c => !c.IsDefaultValue).ToList();
            }
        }

        /// <summary>
        /// _enabled exclusion zone
        /// </summary>
        private bool _enabledExclusionZone;

        /// <summary>
        /// Gets or sets the enable exclusion zone.
        /// </summary>
        /// <value>
        /// The enable exclusion zone.
        /// </value>
        public bool EnableExclusionZone
        {
            get { return _enabledExclusionZone; }
            set
            {
                if (_enabledExclusionZone != value)
                {
                    _enabledExclusionZone = value;
                    NotifyPropertyChanged("EnableExclusionZone");

                    // When an exclusion-field edit is forgotten here, the validation that follows
                    // falls to the default branch. That branch refreshes both exclusion fields
                    // instead of just one partner.
                    if (_lastEditedDiameter != null && _lastEditedDiameter.StartsWith("Exclusion"))
                    {
                        _lastEditedDiameter = null;
                    }
                    ValidateDiameters();
                }
            }
        }

        /// <summary>
        /// _exclusion zone inner diam
        /// </summary>
        private double _exclusionZoneInnerDiam;

        /// <summary>
        /// Gets or sets the exclusion zone inner diameter.
        /// </summary>
        /// <value>
        /// The exclusion zone inner diameter.
        /// </value>
        public double ExclusionZoneInnerDiameter
        {
            get { return _exclusionZoneInnerDiam; }
            set
            {
                if (_exclusionZoneInnerDiam != value)
                {
                    _exclusionZoneInnerDiam = value;
                    NotifyPropertyChanged("ExclusionZoneInnerDiameter");

                    _lastEditedDiameter = "ExclusionZoneInnerDiameter";
                    ValidateDiameters();
                }
            }
        }

        /// <summary>
        /// _exclusion zone outer diam
        /// </summary>
        private double _exclusionZoneOuterDiam;

        /// <summary>
        /// Gets or sets the exclusion zone outer diameter.
        /// </summary>
        /// <value>
        /// The exclusion zone outer diameter.
        /// </value>
        public double ExclusionZoneOuterDiameter
        {
            get { return _exclusionZoneOuterDiam; }
            set
            {
                if (_exclusionZoneOuterDiam != value)
                {
                    _exclusionZoneOuterDiam = value;
                    NotifyPropertyChanged("ExclusionZoneOuterDiameter");

                    _lastEditedDiameter = "ExclusionZoneOuterDiameter";
                    ValidateDiameters();
                }
            }
        }

        #region Diameter Validation

        /// <summary>
        /// _last edited diameter
        /// </summary>
        private string _lastEditedDiameter;

        /// <summary>
        /// Validates the diameters.
        /// </summary>
        private void ValidateDiameters()
        {
            // The whole error map is rebuilt on every call, so an error disappears as soon as the
            // conflicting values are fixed, no matter which field changed.
            _errorMap.Clear();

            // Ensure the outer diameter NEVER goes under the inner diameter.
            if (OuterDiameter < InnerDiameter)
            {
                // When outer < inner, only the field the user just edited is flagged. Any other
                // last-edited value, including null or an exclusion field, flags the inner
                // diameter.
                if (_lastEditedDiameter == "OuterDiameter")
                    _errorMap["OuterDiameter"] = "OuterDiameterError".Localize();
                else
                    _errorMap["InnerDiameter"] = "InnerDiameterError".Localize();
            }
            else if (EnableExclusionZone)
            {
                // Exclusion checks run only when the main ring is valid and the exclusion zone is
                // enabled. Each exclusion diameter must lie within [InnerDiameter, OuterDiameter],
                // with both bounds inclusive.
                if (ExclusionZoneOuterDiameter < InnerDiameter || ExclusionZoneOuterDiameter > OuterDiameter)
                {
                    _errorMap["ExclusionZoneOuterDiameter"] = "Enter a value between the zone's inner and outer diameters.";
                }

                if (ExclusionZoneInnerDiameter < InnerDiameter || ExclusionZoneInnerDiameter > OuterDiameter)
                {
                    _errorMap["ExclusionZoneInnerDiameter"] = "Enter a value between the zone's inner and outer diameters.";
                }

                // The ordering check between the two exclusion diameters runs only if both are
                // already inside the zone. This means at most one kind of message appears per
                // field.
                if (_errorMap.Count == 0)
                {
                    // Ensure the exclusion zone's outer diameter NEVER goes under the inner diameter.
                    if (ExclusionZoneOuterDiameter < ExclusionZoneInnerDiameter)
                    {
                        if (_lastEditedDiameter == "ExclusionZoneOuterDiameter")
                            _errorMap["ExclusionZoneOuterDiameter"] = "OuterDiameterError".Localize();
                        else
                            _errorMap["ExclusionZoneInnerDiameter"] = "InnerDiameterError".Localize();
                    }
                }
            }
            // Raising PropertyChanged for the partner fields makes the bound UI re-query
            // IDataErrorInfo. Without it, an error cleared or moved onto the other field would
            // keep its stale display.
            switch (_lastEditedDiameter)
            {
                case "InnerDiameter":
                    {
                        NotifyPropertyChanged("OuterDiameter");
                        if (EnableExclusionZone)
                        {
                            NotifyPropertyChanged("ExclusionZoneOuterDiameter");
                            NotifyPropertyChanged("ExclusionZoneInnerDiameter");
                        }
                    }
                    break;

                case "OuterDiameter":
                    {
                        NotifyPropertyChanged("InnerDiameter");
                        if (EnableExclusionZone)
                        {
                            NotifyPropertyChanged("ExclusionZoneOuterDiameter");
                            NotifyPropertyChanged("ExclusionZoneInnerDiameter");
                        }
                    }
                    break;

                case "ExclusionZoneInnerDiameter":
                    NotifyPropertyChanged("ExclusionZoneOuterDiameter");
                    break;

                case "ExclusionZoneOuterDiameter":
                    NotifyPropertyChanged("ExclusionZoneInnerDiameter");
                    break;

                // This covers a null last edit, for example after EnableExclusionZone reset it.
                // Both exclusion fields are refreshed only when the exclusion zone is on.
                default:
                    if (EnableExclusionZone)
                    {
                        NotifyPropertyChanged("ExclusionZoneOuterDiameter");
                        NotifyPropertyChanged("ExclusionZoneInnerDiameter");
                    }
                    break;
            }
        }
        #endregion Diameter Validation

        /// <summary>
        /// Handles the defectCriteria ValueChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void defectCriteria_ValueChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("DefectCriteria");
                UpdateHasAdvancedCriteria();
            }
        }


        
        /// <summary>
        /// Handles the scratchCriteria ValueChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void scratchCriteria_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("ScratchCriteria");
            }
        }

        /// <summary>
        /// Handles the dirtCriteria ValueChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void dirtCriteria_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("DirtCriteria");
                UpdateHasAdvancedCriteria();
            }
        }

        /// <summary>
        /// Handles the pitChipCriteria ValueChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void pitChipCriteria_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("PitChipCriteria");
                UpdateHasAdvancedCriteria();
            }
        }

        /// <summary>
        /// Gets or sets the minimum scratch width.
        /// </summary>
        public CriteriaLineItem MinimumScratchWidth { get; private set; }
        /// <summary>
        /// Gets or sets the maximum scratch width.
        /// </summary>
        public CriteriaLineItem MaximumScratchWidth { get; private set; }
        /// <summary>
        /// Gets or sets the maximum num scratches.
        /// </summary>
        public CriteriaLineItem MaximumNumScratches { get; private set; }
        /// <summary>
        /// Gets or sets the minimum defect diameter.
        /// </summary>
        public CriteriaLineItem MinimumDefectDiameter { get; private set; }
        /// <summary>
        /// Gets or sets the maximum defect diameter.
        /// </summary>
        public CriteriaLineItem MaximumDefectDiameter { get; private set; }
        /// <summary>
        /// Gets or sets the maximum num defect particles.
        /// </summary>
        public CriteriaLineItem MaximumNumDefectParticles { get; private set; }

        /// <summary>
        /// Gets or sets the parent profile.
        /// </summary>
        /// <value>
        /// The parent profile.
        /// </value>
        public ProfileEditor ParentProfile { get; internal set; }

        /// <summary>
        /// m_hasAdvancedCriteria
        /// </summary>
        private bool m_hasAdvancedCriteria = false;

        /// <summary>
        /// Gets a value indicating whether this instance has advanced criteria.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has advanced criteria; otherwise, <c>false</c>.
        /// </value>
        public bool HasAdvancedCriteria
        {
            get
            {
                return m_hasAdvancedCriteria;
            }
            private set
            {
                if (m_hasAdvancedCriteria != value)
                {
                    m_hasAdvancedCriteria = value;
                    NotifyPropertyChanged("HasAdvancedCriteria");

                    if (ParentProfile != null)
                    {
                        // The parent profile aggregates this flag across all of its zones, so it
                        // is told whenever this zone's value flips.
                        ParentProfile.UpdateHasAdvancedCriteria();
                    }
                }
            }
        }

        /// <summary>
        /// m_hasDirtCriteria
        /// </summary>
        private bool m_hasDirtCriteria = false;

        /// <summary>
        /// Gets a value indicating whether this instance has dirt criteria.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has dirt criteria; otherwise, <c>false</c>.
        /// </value>
        public bool HasDirtCriteria
        {
            get
            {
                return m_hasDirtCriteria;
            }
            private set
            {
                if (m_hasDirtCriteria != value)
                {
                    m_hasDirtCriteria = value;
                    NotifyPropertyChanged("HasDirtCriteria");

                    if (ParentProfile != null)
                    {
                        ParentProfile.UpdateHasDirtCriteria();
                    }
                }
            }
        }

        /// <summary>
        /// m_hasPitChipCriteria
        /// </summary>
        private bool m_hasPitChipCriteria = false;

        /// <summary>
        /// Gets a value indicating whether this instance has pit chip criteria.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has pit chip criteria; otherwise, <c>false</c>.
        /// </value>
        public bool HasPitChipCriteria
        {
            get
            {
                return m_hasPitChipCriteria;
            }
            private set
            {
                if (m_hasPitChipCriteria != value)
                {
                    m_hasPitChipCriteria = value;
                    NotifyPropertyChanged("HasPitChipCriteria");

                    if (ParentProfile != null)
                    {
                        ParentProfile.UpdateHasPitChipCriteria();
                    }
                }
            }
        }

        /// <summary>
        /// Updates the has advanced criteria.
        /// </summary>
        private void UpdateHasAdvancedCriteria()
        {
            var hasAdvCriteria = false;

            // A criterion counts as set when it differs from its unset sentinel. Maximums are
            // unset at double.MaxValue, counts at int.MaxValue, and minimums at 0. This must stay
            // in step with the sentinels written by ClearAdvancedCriteria.
            hasAdvCriteria |= (MaximumDefectAreaSum.Value < double.MaxValue);

            var hasDirtCriteria = false;
            hasDirtCriteria |= (MaximumDirtArea.Value < double.MaxValue);
            hasDirtCriteria |= (MaximumDirtAreaSum.Value < double.MaxValue);
            hasDirtCriteria |= (MaximumDirtDiameter.Value < double.MaxValue);
            hasDirtCriteria |= (MaximumDirtDiameterSum.Value < double.MaxValue);
            hasDirtCriteria |= (MaximumNumDirtParticles.Value < int.MaxValue);
            hasDirtCriteria |= (MinimumDirtArea.Value > 0.0);
            hasDirtCriteria |= (MinimumDirtDiameter.Value > 0.0);
       
            // The dirt and pit/chip flags are assigned before HasAdvancedCriteria. Each setter
            // notifies and pushes the change to ParentProfile only when the flag actually changes.
            HasDirtCriteria = hasDirtCriteria;

            var hasPitChipCriteria = false;
            hasPitChipCriteria |= (MaximumChipArea.Value < double.MaxValue);
            hasPitChipCriteria |= (MaximumChipAreaSum.Value < double.MaxValue);
            hasPitChipCriteria |= (MaximumChipDiameter.Value < double.MaxValue);
            hasPitChipCriteria |= (MaximumChipDiameterSum.Value < double.MaxValue);
            hasPitChipCriteria |= (MaximumChipRadialExtent.Value < double.MaxValue);
            hasPitChipCriteria |= (MaximumChipRadialExtentSum.Value < double.MaxValue);
            hasPitChipCriteria |= (MaximumNumChipParticles.Value < int.MaxValue);
            hasPitChipCriteria |= (MinimumChipArea.Value > 0.0);
            hasPitChipCriteria |= (MinimumChipDiameter.Value > 0.0);
            hasPitChipCriteria |= (MinimumChipRadialExtent.Value > 0.0);
            HasPitChipCriteria = hasPitChipCriteria;

            // Advanced criteria are true if the defect area sum is set, or if any dirt or pit/chip
            // criterion is set.
            hasAdvCriteria |= hasDirtCriteria || hasPitChipCriteria;

            HasAdvancedCriteria = hasAdvCriteria;
        }

        /// <summary>
        /// Updates the zone area.
        /// </summary>
        private void UpdateZoneArea()
        {
            double innerDiameter = m_zone.InnerDiameter;
            double outerDiameter = m_zone.OuterDiameter;
            // Area of the annulus between the two rings, π/4·(outer² − inner²). For example, inner
            // 25 and outer 120 give about 0.7854 × (14400 − 625) ≈ 10819 square units. The
            // Math.Abs keeps the stored area from going negative if the diameters are briefly
            // inverted, but the diameter setters skip this call in that case anyway.
            ZoneArea = Math.Abs(Math.PI / 4.0 * (outerDiameter * outerDiameter - innerDiameter * innerDiameter));
        }

        /// <summary>
        /// Clears the advanced criteria.
        /// </summary>
        internal void ClearAdvancedCriteria()
        {
            // These are the unset sentinels that UpdateHasAdvancedCriteria tests against. After
            // this runs, all three Has flags become false, because each Value change fires the
            // group handlers.
            MaximumDefectAreaSum.Value = double.MaxValue; 
            MaximumDirtArea.Value = double.MaxValue; 
            MaximumDirtAreaSum.Value = double.MaxValue; 
            MaximumDirtDiameter.Value = double.MaxValue; 
            MaximumDirtDiameterSum.Value = double.MaxValue; 
            MaximumNumDirtParticles.Value = int.MaxValue; 
            MinimumDirtArea.Value = 0.0; 
            MinimumDirtDiameter.Value = 0.0; 

            MaximumChipArea.Value = double.MaxValue;
            MaximumChipAreaSum.Value = double.MaxValue;
            MaximumChipDiameter.Value = double.MaxValue;
            MaximumChipDiameterSum.Value = double.MaxValue;
            MaximumChipRadialExtent.Value = double.MaxValue;
            MaximumChipRadialExtentSum.Value = double.MaxValue;
            MaximumNumChipParticles.Value = int.MaxValue;
            MinimumChipArea.Value = 0.0;
            MinimumChipDiameter.Value = 0.0;
            MinimumChipRadialExtent.Value = 0.0;
        }
        /// <summary>
        /// Zone Area is read-only.  Calculated with elements from source.
        /// </summary>
        public double ZoneArea
        {
            get { return m_zoneArea; }
            private set
            {
                if (m_zoneArea != value)
                {
                    m_zoneArea = value;
                    NotifyPropertyChanged("ZoneArea");
                }
            }
        }

        /// <summary>
        /// m_zoneArea
        /// </summary>
        private double m_zoneArea;
        /// <summary>
        /// Gets or sets the maximum defect area sum.
        /// </summary>
        /// <value>
        /// The maximum defect area sum.
        /// </value>
        public CriteriaLineItemEx MaximumDefectAreaSum { get; private set; }
        /// <summary>
        /// Gets or sets the minimum dirt diameter.
        /// </summary>
        /// <value>
        /// The minimum dirt diameter.
        /// </value>
        public CriteriaLineItem MinimumDirtDiameter { get; private set; }
        /// <summary>
        /// Gets or sets the maximum dirt diameter.
        /// </summary>
        /// <value>
        /// The maximum dirt diameter.
        /// </value>
        public CriteriaLineItem MaximumDirtDiameter { get; private set; }
        /// <summary>
        /// Gets or sets the maximum dirt diameter sum.
        /// </summary>
        /// <value>
        /// The maximum dirt diameter sum.
        /// </value>
        public CriteriaLineItem MaximumDirtDiameterSum { get; private set; }
        /// <summary>
        /// Gets or sets the minimum dirt area.
        /// </summary>
        /// <value>
        /// The minimum dirt area.
        /// </value>
        public CriteriaLineItem MinimumDirtArea { get; private set; }
        /// <summary>
        /// Gets or sets the maximum dirt area.
        /// </summary>
        /// <value>
        /// The maximum dirt area.
        /// </value>
        public CriteriaLineItem MaximumDirtArea { get; private set; }
        /// <summary>
        /// Gets or sets the maximum dirt area sum.
        /// </summary>
        /// <value>
        /// The maximum dirt area sum.
        /// </value>
        public CriteriaLineItemEx MaximumDirtAreaSum { get; private set; }
        /// <summary>
        /// Gets or sets the maximum num dirt particles.
        /// </summary>
        /// <value>
        /// The maximum num dirt particles.
        /// </value>
        public CriteriaLineItem MaximumNumDirtParticles { get; private set; }
        /// <summary>
        /// Gets or sets the minimum chip diameter.
        /// </summary>
        /// <value>
        /// The minimum chip diameter.
        /// </value>
        public CriteriaLineItem MinimumChipDiameter { get; private set; }
        /// <summary>
        /// Gets or sets the maximum chip diameter.
        /// </summary>
        /// <value>
        /// The maximum chip diameter.
        /// </value>
        public CriteriaLineItem MaximumChipDiameter { get; private set; }
        /// <summary>
        /// Gets or sets the maximum chip diameter sum.
        /// </summary>
        /// <value>
        /// The maximum chip diameter sum.
        /// </value>
        public CriteriaLineItem MaximumChipDiameterSum { get; private set; }
        /// <summary>
        /// Gets or sets the minimum chip radial extent.
        /// </summary>
        /// <value>
        /// The minimum chip radial extent.
        /// </value>
        public CriteriaLineItem MinimumChipRadialExtent { get; private set; }
        /// <summary>
        /// Gets or sets the maximum chip radial extent.
        /// </summary>
        /// <value>
        /// The maximum chip radial extent.
        /// </value>
        public CriteriaLineItem MaximumChipRadialExtent { get; private set; }
        /// <summary>
        /// Gets or sets the maximum chip radial extent sum.
        /// </summary>
        /// <value>
        /// The maximum chip radial extent sum.
        /// </value>
        public CriteriaLineItem MaximumChipRadialExtentSum { get; private set; }
        /// <summary>
        /// Gets or sets the minimum chip area.
        /// </summary>
        /// <value>
        /// The minimum chip area.
        /// </value>
        public CriteriaLineItem MinimumChipArea { get; private set; }
        /// <summary>
        /// Gets or sets the maximum chip area.
        /// </summary>
        /// <value>
        /// The maximum chip area.
        /// </value>
        public CriteriaLineItem MaximumChipArea { get; private set; }
        /// <summary>
        /// Gets or sets the maximum chip area sum.
        /// </summary>
        /// <value>
        /// The maximum chip area sum.
        /// </value>
        public CriteriaLineItemEx MaximumChipAreaSum { get; private set; }
        /// <summary>
        /// Gets or sets the maximum num chip particles.
        /// </summary>
        /// <value>
        /// The maximum num chip particles.
        /// </value>
        public CriteriaLineItem MaximumNumChipParticles { get; private set; }

        /// <summary>
        /// m_errorMap
        /// </summary>
        private Dictionary<string, string> _errorMap = new Dictionary<string, string>();

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        /// <value></value>
        /// <returns>An error message indicating what is wrong with this object.</returns>
        public string Error
        {
            // This reports only the first stored message, so with several errors the one returned
            // depends on the dictionary's order.
            get { return _errorMap.Values.FirstOrDefault(); }
        }

        /// <summary>
        /// Gets the <see cref="System.String"/> with the specified column name.
        /// </summary>
        /// <value></value>
        string IDataErrorInfo.this[string columnName]
        {
            // The lookup goes through the Get extension for the column name. Fields not present in
            // the map are expected to report no error.
            get { return _errorMap.Get(columnName); }
        }

        /// <summary>
        /// Gets the first error key (i.e. the property name with the invalid value).
        /// </summary>
        public string ErrorKey
        {
            get
            {
                // This pairs with Error to name the first invalid property. It is null when the
                // map is empty.
                return _errorMap.Keys.FirstOrDefault();
            }
        }
    }
}
