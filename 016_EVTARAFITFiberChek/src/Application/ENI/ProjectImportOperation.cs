using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST;
using EVTARA.FIT.ENI;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Encapsulates statistical info about/defines a project import operation.
    /// </summary>
    public class ProjectImportOperation : INotifyPropertyChanged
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
            // Copying the handler first would keep a handler that unsubscribes on another thread
            // from being invoked after the null check. This form reads the field twice.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectImportOperation"/> class.
        /// </summary>
        /// <param name="name">The name of the project import operation.</param>
        public ProjectImportOperation(string name)
        {
            // Every count group and the failure list is created here and never replaced, since the
            // setters are private. Callers can read them without null checks and update them in
            // place.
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
            FailedImports = new List<string>();
        }

        /// <summary>
        /// Gets the name of the import operation.
        /// </summary>
        /// <value>Name of the import operation.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the counts of the inspection metrics.
        /// </summary>
        /// <value>The inspection counts.</value>
        public Counts InspectionCounts { get; private set; }

        /// <summary>
        /// Gets the counts of the captured image metrics.
        /// </summary>
        /// <value>The captured image counts.</value>
        public Counts CapturedImageCounts { get; private set; }

        /// <summary>
        /// Gets the counts of the optical power meter metrics.
        /// </summary>
        /// <value>The OPM counts.</value>
        public Counts OPMRecordCounts { get; private set; }

        /// <summary>
        /// Gets the counts of the passive optical network metrics.
        /// </summary>
        /// <value>The PON counts.</value>
        public Counts PONRecordCounts { get; private set; }

        /// <summary>
        /// Gets the counts of the loss metrics.
        /// </summary>
        /// <value>The loss counts.</value>
        public Counts LossRecordCounts { get; private set; }

        /// <summary>
        /// Gets the counts of the return loss metrics.
        /// </summary>
        /// <value>The return loss counts.</value>
        public Counts ReturnLossRecordCounts { get; private set; }

        /// <summary>
        /// Gets the counts of the Tier 1 metrics.
        /// </summary>
        /// <value>The Tier1 counts.</value>
        public Counts Tier1RecordCounts { get; private set; }

        /// <summary>
        /// Gets the counts of the Tier 1 MFR metrics.
        /// </summary>
        /// <value>The Tier1MFR counts.</value>
        public Counts Tier1MFRRecordCounts { get; private set; }

        /// <summary>
        /// Gets the counts of all metrics.
        /// </summary>
        /// <value>The record counts.</value>
        public Counts AllRecordCounts { get; private set; }

        /// <summary>
        /// Gets the failed imports.
        /// </summary>
        /// <value>The failed imports.</value>
        public IList<string> FailedImports { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the operation will be cancelled.
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Gets the device info.
        /// </summary>
        public IAppSupport AppSupport { get; internal set; }

        /// <summary>
        /// Gets or sets the number of file conflicts encountered while importing.
        /// </summary>
        internal int FileNameConflictCount { get; set; }

        /// <summary>
        /// Gets or sets the resolution of the last name conflict encountered.
        /// </summary>
        internal NameConflictResolution? FileConflictResolution { get; set; }

        private bool _isDone;

        /// <summary>
        /// Gets a value indicating whether the operation is done.
        /// </summary>
        public bool IsDone
        {
            get
            {
                return _isDone;
            }
            // PropertyChanged is raised only when the value actually changes. Setting the same
            // value twice notifies once.
            internal set
            {
                if (_isDone != value)
                {
                    _isDone = value;
                    NotifyPropertyChanged("IsDone");
                }
            }
        }

        private ProjectImportStatus _status;

        /// <summary>
        /// Gets the status of the operation.
        /// </summary>
        public ProjectImportStatus Status
        {
            get
            {
                return _status;
            }
            // Same change-only rule as IsDone. Listeners see each distinct status once, on the
            // thread that sets it.
            internal set
            {
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Gets or sets the UID of the pending operation.
        /// </summary>
        internal string UID { get; set; }

        /// <summary>
        /// Gets a JSON string representation of the project import operation.
        /// </summary>
        /// <returns>A JSON string that represents the project import operation.</returns>
        public string ToJson()
        {
            // AppSupport starts null and is set only internally. It must be assigned before this
            // runs, or the first feature check throws.
            PropertyMap map = new PropertyMap();
            // Inspection and captured image groups are always written. The other groups are
            // written only when the device reports support for them.
            ToPropertyMap(InspectionCounts, map.SetNewPropertyMap("Insp"));
            ToPropertyMap(CapturedImageCounts, map.SetNewPropertyMap("Cap"));
            if (AppSupport.BBPow)
            {
                ToPropertyMap(OPMRecordCounts, map.SetNewPropertyMap("OPM"));
            }
            if (AppSupport.PON)
            {
                ToPropertyMap(PONRecordCounts, map.SetNewPropertyMap("PON"));
            }
            if (AppSupport.Loss)
            {
                ToPropertyMap(LossRecordCounts, map.SetNewPropertyMap("Loss"));
            }
            if (AppSupport.ReturnLoss)
            {
                ToPropertyMap(ReturnLossRecordCounts, map.SetNewPropertyMap("RLoss"));
            }
            if(AppSupport.Tier1)
            {
                ToPropertyMap(Tier1RecordCounts, map.SetNewPropertyMap("Tier1"));
            }
            if(AppSupport.Tier1MFR)
            {
                ToPropertyMap(Tier1MFRRecordCounts, map.SetNewPropertyMap("Tier1MFR"));
            }
            // AllRecordCounts, FailedImports and the per-group Status are not part of the JSON.
            map.SetString("ID", UID);
            map.SetInt("Status", (int)Status);
            return SSTUtils.ToJSONString(map, false);
        }

        /// <summary>
        /// Puts the counts into a property map, which is later saved as JSON.
        /// </summary>
        /// <param name="counts">The counts.</param>
        /// <param name="map">The map to populate.</param>
        private static void ToPropertyMap(Counts counts, IPropertyMap map)
        {
            // A group with a Target of zero adds nothing, leaving its sub-map empty. Skip and Err
            // are left out when they are zero. For example, Target 5, Imported 3, Skipped 0 and
            // Error 2 give Imp 3, Err 2, Target 5.
            if (counts.Target > 0)
            {
                map.SetInt("Imp", counts.Imported);
                if (counts.Skipped > 0)
                {
                    map.SetInt("Skip", counts.Skipped);
                }
                if (counts.Error > 0)
                {
                    map.SetInt("Err", counts.Error);
                }
                map.SetInt("Target", counts.Target);
            }
        }

        /// <summary>
        /// Represents a set of counts.
        /// </summary>
        public class Counts
        {
            /// <summary>
            /// Gets the number of items that have been imported.
            /// </summary>
            /// <value>The imported count.</value>
            public int Imported { get; internal set; }

            /// <summary>
            /// Gets the number of items that have been skipped during import.
            /// </summary>
            /// <value>The skipped count.</value>
            public int Skipped { get; internal set; }

            /// <summary>
            /// Gets the number of items where errors were encountered during import.
            /// </summary>
            /// <value>The error count.</value>
            public int Error { get; internal set; }

            /// <summary>
            /// Gets the target number of items to import.
            /// </summary>
            /// <value>The target count.</value>
            public int Target { get; internal set; }

            /// <summary>
            /// Gets the status of the record group.
            /// </summary>
            public ProjectImportStatus Status { get; internal set; }

        }
    }
}
