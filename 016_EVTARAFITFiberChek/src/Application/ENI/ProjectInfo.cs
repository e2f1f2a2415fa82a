using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Represents information/configuration about a discovered project.
    /// </summary>
    public class ProjectInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler field is read twice. Same pattern as ProjectImportOperation.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Counts per test type for inspections
        /// </summary>
        public Counts InspectionCounts { get; private set; }
        /// <summary>
        /// Counts per test type for captured images
        /// </summary>
        public Counts CapturedImageCounts { get; private set; }
        /// <summary>
        /// Counts per test type for OPM reports
        /// </summary>
        public Counts OPMRecordCounts { get; private set; }
        /// <summary>
        /// Counts per test type for PON reports
        /// </summary>
        public Counts PONRecordCounts { get; private set; }
        /// <summary>
        /// Counts per test type for loss reports
        /// </summary>
        public Counts LossRecordCounts { get; private set; }
        /// <summary>
        /// Counts per test type for return loss reports
        /// </summary>
        public Counts ReturnLossRecordCounts { get; private set; }
        /// <summary>
        /// Counts per test type for Tier1 reports
        /// </summary>
        public Counts Tier1RecordCounts { get; private set; }
        /// <summary>
        /// Counts per test type for Tier1 MFR reports
        /// </summary>
        public Counts Tier1MFRRecordCounts { get; private set; }

        /// <summary>
        /// Counts per test type for all reports
        /// </summary>
        public Counts AllRecordCounts { get; private set; }

        /// <summary>
        /// Gets the device info.
        /// </summary>
        public IAppSupport AppSupport
        {
            get;
            internal set;
        }

        private string _name;

        /// <summary>
        /// Gets the name of the discovered project.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            // Notifies only on a real change. The constructor assignment runs before anyone can
            // subscribe.
            internal set
            {
                if(_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Updates all the counts to agree with the existing records.
        /// </summary>
        internal void UpdateCounts()
        {
            // Must be called after the record lists change. The counts are plain snapshots and do
            // not follow the lists.
            InspectionCounts.All = AllTestedImageInfos.Count;
            InspectionCounts.New = NewTestedImageInfos.Count;
            CapturedImageCounts.All = AllCapturedImageInfos.Count;
            CapturedImageCounts.New = NewCapturedImageInfos.Count;
            // PON counts individual readings, not tuples. Two tuples holding three readings each
            // count as 6.
            PONRecordCounts.All = PONRecordCounts.New = PONReadings.SelectMany(r => r.Readings).Count();
            // These record types have no separate not-imported list, so New is always set equal to
            // All.
            OPMRecordCounts.All = OPMRecordCounts.New = BBPowReadings.Count;
            LossRecordCounts.All = LossRecordCounts.New = LossReadings.Count;
            ReturnLossRecordCounts.All = ReturnLossRecordCounts.New = ReturnLossReadings.Count;
            Tier1RecordCounts.All = Tier1RecordCounts.New = Tier1Measurements.Count;
            Tier1MFRRecordCounts.All = Tier1MFRRecordCounts.New = Tier1MFRMeasurements.Count;
            // The totals sum only All and New. Imported, Skipped and Target are not touched by
            // this method.
            AllRecordCounts.All = InspectionCounts.All + CapturedImageCounts.All + OPMRecordCounts.All + PONRecordCounts.All + LossRecordCounts.All + ReturnLossRecordCounts.All + Tier1RecordCounts.All + Tier1MFRRecordCounts.All;
            AllRecordCounts.New = InspectionCounts.New + CapturedImageCounts.New + OPMRecordCounts.New + PONRecordCounts.New + LossRecordCounts.New + ReturnLossRecordCounts.New + Tier1RecordCounts.New + Tier1MFRRecordCounts.New;
            // The Counts objects are updated in place and their references never change. Raising
            // the property names is the only signal bound views get.
            NotifyPropertyChanged("InspectionCounts");
            NotifyPropertyChanged("CapturedImageCounts");
            NotifyPropertyChanged("OPMRecordCounts");
            NotifyPropertyChanged("PONRecordCounts");
            NotifyPropertyChanged("LossRecordCounts");
            NotifyPropertyChanged("ReturnLossRecordCounts");
            NotifyPropertyChanged("Tier1RecordCounts");
            NotifyPropertyChanged("Tier1MFRRecordCounts");
            NotifyPropertyChanged("AllRecordCounts");
        }

        /// <summary>
        /// Gets all tested image infos in the project.
        /// </summary>
        internal IList<MScopeTestedImageInfo> AllTestedImageInfos { get; private set; }
        /// <summary>
        /// Gets all non-imported tested image infos in the project.
        /// </summary>
        internal IList<MScopeTestedImageInfo> NewTestedImageInfos { get; private set; }
        /// <summary>
        /// Gets all captured image infos in the project.
        /// </summary>
        internal IList<MScopeCapturedImageInfo> AllCapturedImageInfos { get; private set; }
        /// <summary>
        /// Gets all non-imported captured image infos in the project.
        /// </summary>
        internal IList<MScopeCapturedImageInfo> NewCapturedImageInfos { get; private set; }

        /// <summary>
        /// Gets the PON readings stored in the project.
        /// </summary>
        internal IList<PONReadingTuple> PONReadings { get; private set; }
        /// <summary>
        /// Gets the bbpow readings stored in the project.
        /// </summary>
        internal IList<BBPowReading> BBPowReadings { get; private set; }
        /// <summary>
        /// Gets the loss readings stored in the project.
        /// </summary>
        internal IList<LossReading> LossReadings { get; private set; }
        /// <summary>
        /// Gets the return loss readings stored in the project.
        /// </summary>
        internal IList<LossReading> ReturnLossReadings { get; private set; }
        /// <summary>
        /// Gets the Tier1 measurements stored in the project.
        /// </summary>
        internal IList<Tier1Measurement> Tier1Measurements { get; private set; }
        /// <summary>
        /// Gets the Tier1 MFR measurements stored in the project.
        /// </summary>
        internal IList<Tier1MFRMeasurement> Tier1MFRMeasurements { get; private set; }
        /// <summary>
        /// Gets the linked inspection result file ids for Tier 1 results.
        /// </summary>
        internal ISet<string> Tier1LinkedInspFiberIDs { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectInfo"/> class.
        /// </summary>
        /// <param name="name">The project name.</param>
        public ProjectInfo(string name)
        {
            // Name is set before the counts exist, which is fine because the setter touches
            // nothing else.
            Name = name;
            InspectionCounts = new Counts();
            CapturedImageCounts = new Counts();
            OPMRecordCounts = new Counts();
            PONRecordCounts = new Counts();
            LossRecordCounts = new Counts();
            ReturnLossRecordCounts = new Counts();
            Tier1RecordCounts = new Counts();
            Tier1MFRRecordCounts = new Counts();
            AllRecordCounts = new Counts();

            AllTestedImageInfos = new List<MScopeTestedImageInfo>();
            NewTestedImageInfos = new List<MScopeTestedImageInfo>();
            AllCapturedImageInfos = new List<MScopeCapturedImageInfo>();
            NewCapturedImageInfos = new List<MScopeCapturedImageInfo>();
            PONReadings = new List<PONReadingTuple>();
            BBPowReadings = new List<BBPowReading>();
            LossReadings = new List<LossReading>();
            ReturnLossReadings = new List<LossReading>();
            Tier1Measurements = new List<Tier1Measurement>();
            Tier1MFRMeasurements = new List<Tier1MFRMeasurement>();
            // A set, so a fiber ID linked by several Tier 1 results is stored once.
            Tier1LinkedInspFiberIDs = new HashSet<string>();
        }

        /// <summary>
        /// Represents information about counts per test type for items not in a "Completed" state.
        /// </summary>
        public class Counts
        {
            /// <summary>
            /// Gets the total count, in any state.
            /// </summary>
            public int All { get; internal set; }
            /// <summary>
            /// Gets the number of items not in the "Completed" state.
            /// </summary>
            public int New { get; internal set; }
            /// <summary>
            /// Gets or sets the imported count.
            /// </summary>
            internal int Imported { get; set; }
            /// <summary>
            /// Gets or sets the skipped count.
            /// </summary>
            internal int Skipped { get; set; }
            /// <summary>
            /// Gets or sets the target count.
            /// </summary>
            internal int Target { get; set; }
        }
    }
}
