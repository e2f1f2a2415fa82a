/*
 * Holds an editable copy of an OPM wavelength table (a name plus rows of wavelength, reference,
 * limit and visibility) and validates it for a data-bound editor. The outer model builds one
 * nested row model per source row. It hands each row the shared wavelength and power ranges, and
 * passes itself as the row's parent so a row can compare its wavelength with its siblings. Name
 * and row setters record messages that IDataErrorInfo reports, with the name message taking
 * precedence. HasChanges compares the edits with the source, and ToWavelengthTable builds a new
 * table from the current values, leaving the source untouched.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.ENI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class OPMWavelengthTableEditModel : IOPMWavelengthTableEditModel, INotifyPropertyChanged, IDataErrorInfo
    {
        #region Private Fields

        /// <summary>
        /// Name as it stood at construction, after any "Copy of" form was applied; stays null when
        /// there is no source.
        /// </summary>
        private string _initName;
        private string _name;
        private ObservableCollectionEx<IOPMWavelengthSettingsEditModel> _wavelengths;
        /// <summary>
        /// Names the edited name may not take, compared by exact string equality.
        /// </summary>
        private IEnumerable<string> _existingNames;
        /// <summary>
        /// Always a valid range after construction, because a null or invalid argument is replaced
        /// by the full int range.
        /// </summary>
        private Range<int> _wavelengthRange;
        private Range<double> _powerRange;
        /// <summary>
        /// Table being edited; null means a new table, which makes HasChanges always true.
        /// </summary>
        private OPMWavelengthTable _source;
        /// <summary>
        /// Current message for Name, or null when the name is acceptable; written by the Name and
        /// ShouldValidateHasName setters.
        /// </summary>
        private string _nameError;
        private bool _shouldValidateHasName;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Constructor

        /// <summary>
        /// Initializes new instance of EditModel
        /// </summary>
        /// <param name="source">Existing wavelength table to edit</param>
        /// <param name="existingNames">Names of wavelength tables that already exist</param>
        /// <param name="isDuplicate">Determines if new name should default to "Copy of ...")</param>
        /// <param name="wavelengthRange">Valid wavelength values, pass null to disable validation</param>
        /// <param name="powerRange">Valid power (ref and limit) values, pass null to disable validation</param>
        public OPMWavelengthTableEditModel(OPMWavelengthTable source, IEnumerable<string> existingNames = null, bool isDuplicate = false, 
                                            Range<int> wavelengthRange = null, Range<double> powerRange = null)
        {
            _wavelengthRange = wavelengthRange;
            _powerRange = powerRange;
            _source = source;
            // With the full type range as fallback, later range checks simply pass instead of
            // needing null checks, and AddWavelength can treat a Min of int.MinValue as "no range
            // supplied".
            if (_wavelengthRange == null || !_wavelengthRange.IsValid()) { _wavelengthRange = new Range<int>(int.MinValue, int.MaxValue); }
            if (_powerRange == null || !_powerRange.IsValid()) { _powerRange = new Range<double>(double.MinValue, double.MaxValue); }

            _wavelengths = new ObservableCollectionEx<IOPMWavelengthSettingsEditModel>();
            // The read-only wrapper reflects the inner list, so rows added or removed later show
            // up without reassigning the property.
            this.Wavelengths = new ReadOnlyObservableCollection<IOPMWavelengthSettingsEditModel>(_wavelengths);

           if (source != null)
            {
                // Each row is built before it is added, so its constructor's duplicate check sees
                // only earlier rows and needs two earlier matches before it flags anything.
                foreach (OPMWavelengthSettings setup in source.Wavelengths)
                {
                    _wavelengths.Add(new OPMWavelengthSettingsEditModel(setup, this, _wavelengthRange, _powerRange));
                }
            }

            _existingNames = existingNames ?? Enumerable.Empty<string>();
            // ToList reads the sequence once, so later changes to whatever it was built from do
            // not alter the duplicate-name check.
            _existingNames = _existingNames.ToList();
          
            if (source != null)
            {
                // Writes the field directly, so no name message is computed here, even if the name
                // is already among existingNames. A null source name leaves Name null.
                if (source.Name != null) { _name = isDuplicate ? @"Copy of {N}".Localize(source.Name) : source.Name; }

                _initName = _name;
            }
        }
        #endregion

         public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;

                    // The empty-name check runs before the duplicate check. With
                    // ShouldValidateHasName false, an empty name is rejected only if it appears
                    // among the existing names.
                    if (this.ShouldValidateHasName && string.IsNullOrEmpty(_name))
                    {
                        _nameError = "Please enter a name.".Localize();
                    }
                    else if (_existingNames.Contains(_name))
                    {
                        _nameError = "This name already exists. Enter a different name.".Localize();
                    }
                    else
                    {
                        _nameError = null;
                    }
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public ReadOnlyObservableCollection<IOPMWavelengthSettingsEditModel> Wavelengths
        {
            get;
            private set;
        }

        /// <summary>
        /// Adds a new wavelength/ref/limit to the table
        /// </summary>
        public void AddWavelength()
        {
            // find a unique wavelength value, try 800 nm first (??)
            List<int> waves = _wavelengths.Select(w => w.Wavelength).ToList();
            // Example: with range 800 to 1700 and rows already at 800 and 801, the search yields
            // 802. With no range supplied, the search starts at 800 instead.
            int wave = _wavelengthRange.Min != int.MinValue ? _wavelengthRange.Min : 800;
            while (waves.Contains(wave)) { wave++; }

            // This constructor sets the field directly, so the new row starts with no messages and
            // no source, which makes its HasChanges and the table's HasChanges true.
            _wavelengths.Add(new OPMWavelengthSettingsEditModel(wave, this, _wavelengthRange, _powerRange));
        }

        /// <summary>
        /// Removes a wavelength/ref/limit from the table, but only if the table will still have contents
        /// </summary>
        public void RemoveWavelength(IOPMWavelengthSettingsEditModel wavelength)
        {
            // Keeps at least one row: with a single row the call does nothing, and Remove ignores
            // a row that is not in the list.
            if (_wavelengths.Count > 1) { _wavelengths.Remove(wavelength); }
        }

        /// <summary>
        /// Copies the source OPMWavelengthTable to this model and updates itself
        /// </summary>
        /// <param name="source">The new selected table</param>
        public void CopyFrom(OPMWavelengthTable source)
        {
            // Going through the property runs name validation against the existing names.
            this.Name = source.Name;

            _wavelengths.Clear();
            List<IOPMWavelengthSettingsEditModel> setups = new List<IOPMWavelengthSettingsEditModel>();
            foreach (OPMWavelengthSettings setup in source.Wavelengths)
            {
                setups.Add(new OPMWavelengthSettingsEditModel(setup, this, _wavelengthRange, _powerRange));
            }
            // The rows are built while the list is empty after Clear, so none of them records a
            // duplicate-wavelength message during construction.
            _wavelengths.Reset(setups);
        }

        /// <summary>
        /// Creates an OPMWavelengthTable from the edited state of this instance
        /// </summary>
        /// <returns>A copy of the current instance</returns>
        public OPMWavelengthTable ToWavelengthTable()
        {
            List<OPMWavelengthSettings> setups = new List<OPMWavelengthSettings>();
            foreach (IOPMWavelengthSettingsEditModel setup in _wavelengths)
            {
                // Copies the values as they stand, whether or not any validation messages are
                // recorded.
                setups.Add(new OPMWavelengthSettings(setup.Wavelength, setup.Reference, setup.Limit, setup.IsVisible));
            }
            return new OPMWavelengthTable(_name, setups);
        }

        #region IOPMWavelengthTableEditModel implementation

        /// <summary>
        /// Determines is there were actually any changes
        /// </summary>
        public bool HasChanges
        {
            get
            {
                // if source isn't valid, always consider this as "new", and therefore is always true
                if (_source == null)
                {
                    return true;
                }
                // A rename alone counts as a change.
                if (_name != _source.Name)
                {
                    return true;
                }
                // The cast to the private row type holds because every row in the list is created
                // by this class.
                foreach (OPMWavelengthSettingsEditModel wl in _wavelengths)
                {
                    if (wl.HasChanges)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool ShouldValidateHasName
        {
          get
            {
                return _shouldValidateHasName;
            }
            set
            {
                _shouldValidateHasName = value;
                // Setting this to true while the name is empty records the message at once.
                // Setting it to false leaves any existing message as it is.
                if (this.ShouldValidateHasName && string.IsNullOrEmpty(_name))
            {
                _nameError = "Please enter a name.".Localize();
            }
            }
        }
        #endregion

        #region IDataErrorInfo implementation

        string IDataErrorInfo.Error
        {
            get 
            {
                // The name message wins. Otherwise the first row holding a message, in list order,
                // supplies it.
                if (_nameError != null)
                {
                    return _nameError;
                }

                foreach (IDataErrorInfo wl in _wavelengths)
                {
                    if (wl.Error != null)
                    {
                        return wl.Error;
                    }
                }

                return null;
            }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get 
            {
                // Only Name has a per-property message at this level; row messages are read
                // through the rows themselves.
                if (propertyName == "Name")
                {
                    return _nameError;
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// One editable row. _source is null for rows made by AddWavelength, and validation results
        /// live in _errorMap keyed by property name.
        /// </summary>
        private class OPMWavelengthSettingsEditModel : IOPMWavelengthSettingsEditModel, INotifyPropertyChanged, IDataErrorInfo
        {
            #region Private Fields

            private OPMWavelengthSettings _source;
            private int _wavelength;
            private double _reference;
            private double _limit;
            private bool _isVisible;
            private Range<int> _wavelengthRange;
            private Range<double> _powerRange;
            private OPMWavelengthTableEditModel _parent;
            /// <summary>
            /// Maps a property name to its current message; a key is present only while that
            /// property is invalid.
            /// </summary>
            private Dictionary<string, string> _errorMap;

            #endregion

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #region Constructors

            /// <summary>
            /// Initializes new instance of EditModel
            /// </summary>
            /// <param name="wavelength">Wavelength value</param>
            /// <param name="wavelengthRange">Valid wavelength values, pass null to disable validation</param>
            /// <param name="powerRange">Valid power (ref and limit) values, pass null to disable validation</param>
            public OPMWavelengthSettingsEditModel(int wavelength, OPMWavelengthTableEditModel parent, Range<int> wavelengthRange = null, Range<double> powerRange = null)
            {
                _wavelength = wavelength;
                _isVisible = true;
                _parent = parent;
                _errorMap = new Dictionary<string, string>();

                _wavelengthRange = wavelengthRange;
                _powerRange = powerRange;
                // An invalid range becomes null, which turns off the matching check in the
                // setters.
                if (_wavelengthRange != null && !_wavelengthRange.IsValid()) { _wavelengthRange = null; }
                if (_powerRange != null && !_powerRange.IsValid()) { _powerRange = null; }
            }

            /// <summary>
            /// Initializes new instance of EditModel
            /// </summary>
            /// <param name="source">Source wavelength settings</param>
            /// <param name="wavelengthRange">Valid wavelength values, pass null to disable validation</param>
            /// <param name="powerRange">Valid power (ref and limit) values, pass null to disable validation</param>
            public OPMWavelengthSettingsEditModel(OPMWavelengthSettings source, OPMWavelengthTableEditModel parent, Range<int> wavelengthRange = null, Range<double> powerRange = null)
            {
                _source = source;
                _parent = parent;
                _isVisible = source.IsVisible;
                _errorMap = new Dictionary<string, string>();

                _wavelengthRange = wavelengthRange;
                _powerRange = powerRange;
                if (_wavelengthRange != null && !_wavelengthRange.IsValid()) { _wavelengthRange = null; }
                if (_powerRange != null && !_powerRange.IsValid()) { _powerRange = null; }
                // Assigning through the properties runs validation. Because the fields start at
                // zero, a source value of zero fails the setter's inequality test and is not
                // checked.
                this.Wavelength = source.Wavelength;
                this.Reference = source.Reference;
                this.Limit = source.Limit;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Wavelength value
            /// </summary>
            public int Wavelength
            {
                get { return _wavelength; }
                set
                {
                    if (_wavelength != value)
                    {
                        _wavelength = value;
                        // The range is tested first, so an out-of-range duplicate reports only the
                        // range message. The duplicate test counts parent rows with this
                        // wavelength, including this row once it is in the list, hence more than
                        // one. Only the row being set gets the message.
                        if (_wavelengthRange != null && !_wavelengthRange.ContainsValue(_wavelength))
                        {
                            _errorMap["Wavelength"] = "Enter a value between {#1} and {#2}".Localize(_wavelengthRange.Min, _wavelengthRange.Max);
                        }
                        else if(_parent.Wavelengths.Count(w => w.Wavelength == _wavelength) > 1)
                        {
                            _errorMap["Wavelength"] = "Table already contains the wavelength {#}".Localize(_wavelength);
                        }
                        else
                        { 
                            _errorMap.Remove("Wavelength"); 
                        }
                        NotifyPropertyChanged("Wavelength");
                    }
                }
            }

            /// <summary>
            /// Reference value
            /// </summary>
            public double Reference
            {
                get { return _reference; }
                set
                {
                    if (_reference != value)
                    {
                        _reference = value;
                        if (_powerRange != null && !_powerRange.ContainsValue(_reference))
                        {
                            // The bounds are formatted invariantly with two decimals; for the -85
                            // to 27 power range used by the setup class, the message shows -85.00
                            // and 27.00.
                            _errorMap["Reference"] = "Enter a value between {#1} and {#2}".Localize(_powerRange.Min.ToInvariantString("f2"), _powerRange.Max.ToInvariantString("f2"));
                        }
                        else { _errorMap.Remove("Reference"); }
                        NotifyPropertyChanged("Reference");
                    }
                }
            }

            /// <summary>
            /// Limit value
            /// </summary>
            public double Limit
            {
                get { return _limit; }
                set
                {
                    if (_limit != value)
                    {
                        _limit = value;
                        if (_powerRange != null && !_powerRange.ContainsValue(_limit))
                        {
                            _errorMap["Limit"] = "Enter a value between {#1} and {#2}".Localize(_powerRange.Min.ToInvariantString("f2"), _powerRange.Max.ToInvariantString("f2"));
                        }
                        else { _errorMap.Remove("Limit"); }
                        NotifyPropertyChanged("Limit");
                    }
                }
            }

            /// <summary>
            /// Visibility
            /// </summary>
            public bool IsVisible
            {
                get { return _isVisible; }
                set
                {
                    if (_isVisible != value)
                    {
                        _isVisible = value;
                        NotifyPropertyChanged("IsVisible");
                    }
                }
            }
            /// <summary>
            /// Determines is there were actually any changes
            /// </summary>
            public bool HasChanges
            {
                get
                {
                    if (_source == null) { return true; }

                    // Uses exact comparison for the doubles as well as the wavelength and
                    // visibility.
                    return (_wavelength != _source.Wavelength || _reference != _source.Reference || _limit != _source.Limit || !(_isVisible == _source.IsVisible));
                }
            }

            #endregion

            #region IDataErrorInfo Implementation

            /// <summary>
            /// Gets an error message indicating what is wrong with this object...
            /// </summary>
            string IDataErrorInfo.Error
            {
                // Returns one recorded message, or null when none is recorded. Dictionary
                // enumeration order is unspecified, so with several messages which one appears is
                // not fixed.
                get { return _errorMap.Values.FirstOrDefault(); }
            }

            /// <summary>
            /// Gets the error message for the property with the given name...
            /// </summary>
            string IDataErrorInfo.this[string propertyName]
            {
                get { return _errorMap.Get(propertyName); }
            }

            #endregion
        }
    }
}
