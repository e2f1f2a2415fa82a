/*
 * Wraps an InspectionProfile for automation and tracks edits to its sort order and active flag
 * against the values present at construction, so HasChanges can report them. SortIndex changes are
 * written through to the underlying profile, which also marks IsModified in its metadata. IsActive
 * is held only in this wrapper. Both setters raise PropertyChanged only when the value actually
 * changes.
 */
using System;
using EVTARA.FIT.FiberChek.Profiles;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Application;
using File=System.IO.File;
using Path=System.IO.Path;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    /// <summary>
    /// Wrapper that exposes an inspection profile to automation clients.
    /// </summary>
    public class ProfileImpl : MarshalByRefObject, IProfile, IConfigurableProfile
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            var temp = PropertyChanged;
            if (temp != null)
                temp.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        int _initialSortIndex;
        bool _initialActive;

        /// <summary>
        /// Defaults the microscope type to FiberView when none is given.
        /// </summary>
        public ProfileImpl(InspectionProfile source) : this(source,MicroscopeType.FiberView) { }
        public ProfileImpl(InspectionProfile source, MicroscopeType micType)
        {
            Source = source;
            MicroscopeType = micType;

            // Every wrapper starts active, and the initial values are captured after that so
            // HasChanges starts false.
            _isActive = true;
            _sortIndex = Source.SortIndex;
            _initialSortIndex = _sortIndex;
            _initialActive = _isActive;
        }


        public string Name
        {
            get { return Source.Name; }
        }

        public InspectionProfile Source
        {
            get;
            private set;
        }

        public MicroscopeType MicroscopeType
        {
            get;
            private set;
        }

        bool _isActive;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        int _sortIndex;

        public int SortIndex
        {
            get { return _sortIndex; }
            set
            {
                if (_sortIndex != value)
                {
                    _sortIndex = value;
                    NotifyPropertyChanged("SortIndex");
                    // Writes the new order into the source and marks it modified, which a later
                    // commit can pick up.
                    Source.SortIndex = _sortIndex;
                    Source.Metadata.AuxInfo.Set("IsModified", true);
                }
            }
        }

        /// <summary>
        /// Compares against the construction values, so setting SortIndex from 3 to 5 and back to 3
        /// reports no changes.
        /// </summary>
        public bool HasChanges
        {
            get { return (_initialSortIndex != _sortIndex || _initialActive != _isActive); }
        }
    }
}
