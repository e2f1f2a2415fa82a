/*
 * Wraps a Calibration for automation clients and tracks edits to its active flag and sort position
 * against the values it had when wrapped. SortIndex edits are written through to the source's
 * metadata, while IsActive is held only in this object. Either property raises PropertyChanged
 * only when its value actually changes, and HasChanges compares both against the constructor's
 * snapshot.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Automation.Remoting;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    internal class CalibrationImpl : MarshalByRefObject, ICalibration, IConfigurableCalibration, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The initial values are captured once here and never refreshed, so HasChanges always
        /// measures against the state at construction.
        /// </summary>
        public CalibrationImpl(Calibration source)
        {
            Source = source;
            _initialSortIndex = source.Metadata.SortIndex;
            _initialActive = source.Metadata.IsActive;
            _sortIndex = _initialSortIndex;
            _isActive = _initialActive;
        }

        #region ICalibration Members
        public Calibration Source
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return Name;
        }
        public string Name
        {
            get { return Source.Name; }
        }

        private int _initialSortIndex;
        private bool _initialActive;

        private bool _isActive;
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

        private int _sortIndex;
        public int SortIndex
        {
            get { return _sortIndex; }
            set 
            {
                if (_sortIndex != value)
                {
                    _sortIndex = value;
                    NotifyPropertyChanged("SortIndex");
                    // The metadata is written after listeners are notified, so a PropertyChanged
                    // handler that reads Source.Metadata.SortIndex still sees the old value.
                    Source.Metadata.SortIndex = value;
                }
            }
        }

        /// <summary>
        /// Setting a value back clears the change: with an initial index of 3, setting it to 5 and
        /// then to 3 again gives false.
        /// </summary>
        public bool HasChanges
        {
            get { return _initialActive != IsActive || _initialSortIndex != SortIndex; }
        }
        #endregion

    }
}
