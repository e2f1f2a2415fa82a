/*
 * Holds the edit state of one PON threshold set: a name plus one row per wavelength with Over,
 * Pass and Warn levels. All three public constructors lead to the private one, which decides
 * whether the model edits an existing set (_source kept) or a new set or copy (_source null), and
 * builds the rows from the given thresholds and a power range per wavelength. The name is checked
 * by ValidateName whenever the name, the wavelengths or ShouldValidateHasName change, and the
 * result is cached in _nameError for HasError, Error and the "Name" indexer. Row errors are
 * computed on each read from the row's range. ToThresholdSet turns the current values into a new
 * set.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Edit state for one PON threshold set, like <see cref="OPMWavelengthTableEditModel"/>: the
    /// name is checked against the names of existing sets with the same wavelengths and every
    /// threshold against the power range of its wavelength.
    /// </summary>
    public class PONThresholdSetEditModel : IPONThresholdSetEditModel, INotifyPropertyChanged, IDataErrorInfo
    {
        #region Private Fields

        private string _name;
        private string _initName;
        /// <summary>
        /// Cached result of ValidateName; null means the name is accepted. It stays null after
        /// construction until the first change that runs ValidateName.
        /// </summary>
        private string _nameError;
        private bool _shouldValidateHasName;
        /// <summary>
        /// The set being edited; null for a new set or a copy. A null source makes HasChanges true
        /// and keeps every existing name in the duplicate check.
        /// </summary>
        private PONThresholdSet _source;
        private IDictionary<int, Range<double>> _powerRanges;
        /// <summary>
        /// Maps the current wavelengths to the names the edited name must not match; built once in
        /// the constructor.
        /// </summary>
        private Func<IEnumerable<int>, IEnumerable<string>> _existingNames;
        private List<PONWavelengthThresholdsEditModel> _thresholds = new List<PONWavelengthThresholdsEditModel>();

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Constructors

        /// <summary>
        /// A new set whose wavelengths can be changed; existingNames holds the names taken for
        /// each wavelength set.
        /// </summary>
        public PONThresholdSetEditModel(IEnumerable<int> wavelengths, IDictionary<int, Range<double>> powerRanges, ILookup<WavelengthSet, string> existingNames)
            : this(null, wavelengths, powerRanges, w => existingNames[new WavelengthSet(w)], false, true)
        {
        }

        /// <summary>
        /// A new set with fixed wavelengths, or one whose wavelengths may change.
        /// </summary>
        public PONThresholdSetEditModel(IEnumerable<int> wavelengths, IDictionary<int, Range<double>> powerRanges, IEnumerable<string> existingNames, bool canChangeWavelengths)
            : this(null, wavelengths, powerRanges, w => existingNames, false, canChangeWavelengths)
        {
        }

        /// <summary>
        /// Edits an existing set, or a copy of it when isDuplicate is set ("Copy of ...").
        /// </summary>
        public PONThresholdSetEditModel(PONThresholdSet source, IDictionary<int, Range<double>> powerRanges, IEnumerable<string> existingNames, bool isDuplicate)
            : this(source, source.Thresholds.Select(t => t.Wavelength), powerRanges, w => existingNames, isDuplicate, false)
        {
        }

        /// <summary>
        /// The public constructors differ only in how existingNames is built: the lookup form picks
        /// names by the current WavelengthSet, so they follow ChangeWavelengths, while the other
        /// two return the same names whatever wavelengths they get.
        /// </summary>
        private PONThresholdSetEditModel(PONThresholdSet source, IEnumerable<int> wavelengths, IDictionary<int, Range<double>> powerRanges,
                                         Func<IEnumerable<int>, IEnumerable<string>> existingNames, bool isDuplicate, bool canChangeWavelengths)
        {
            // A copy drops its source so it counts as new, but source is still used below for the
            // starting levels and name.
            _source = isDuplicate ? null : source;
            _powerRanges = powerRanges ?? new Dictionary<int, Range<double>>();
            // Nulls become an empty list, and the source's own name is removed so an unchanged set
            // does not clash with itself. Example: editing "A" with taken names {"A", "B"} checks
            // only against {"B"}.
            _existingNames = w => (existingNames(w) ?? Enumerable.Empty<string>()).Where(n => _source == null || n != _source.Name).ToList();
            CanChangeWavelengths = canChangeWavelengths;
            // The source's thresholds seed the rows, for a copy too; a new set starts every level
            // at 0.0.
            BuildThresholds(wavelengths, source == null ? null : source.Thresholds);
            if (source != null)
                _name = isDuplicate ? @"Copy of {N}".Localize(source.Name) : source.Name;
            // The initial name is kept only for an edit of an existing set; for a new set or copy
            // HasChanges is already true through the null source.
            _initName = _source == null ? null : _name;
        }

        #endregion

        #region IPONThresholdSetEditModel Members

        public string Name
        {
            get { return _name; }
            set
            {
                // ValidateName runs before the notification so a binding that reads the "Name"
                // indexer gets the new error.
                if (_name != value)
                {
                    _name = value;
                    ValidateName();
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public ReadOnlyCollection<IPONWavelengthThresholdsEditModel> Thresholds
        {
            // Builds a fresh list on every read, so a caller holding an older collection does not
            // see rows replaced by ChangeWavelengths.
            get { return new ReadOnlyCollection<IPONWavelengthThresholdsEditModel>(_thresholds.Cast<IPONWavelengthThresholdsEditModel>().ToList()); }
        }

        public bool CanChangeWavelengths { get; private set; }

        /// <summary>
        /// Rebuilds the thresholds for the given wavelengths, keeping the values of wavelengths
        /// that stay; the name is checked again against the sets with the new wavelengths.
        /// </summary>
        public void ChangeWavelengths(IEnumerable<int> wavelengths)
        {
            if (!CanChangeWavelengths)
                throw new InvalidOperationException("The wavelengths of this threshold set cannot be changed.");
            // The current row values become the new rows' baselines. With the shown constructors
            // only a model without a source can change wavelengths, and HasChanges is true for
            // those anyway.
            BuildThresholds(wavelengths, _thresholds.Select(t => t.ToThresholds()).ToList());
            // The taken names depend on the wavelengths, so the name is checked again and "Name"
            // is raised to refresh its error.
            ValidateName();
            NotifyPropertyChanged("Thresholds");
            NotifyPropertyChanged("Name");
        }

        public bool ShouldValidateHasName
        {
            get { return _shouldValidateHasName; }
            set
            {
                if (_shouldValidateHasName != value)
                {
                    // Turning this on makes an empty or null name an error; "Name" is raised so a
                    // bound name field asks for its error again.
                    _shouldValidateHasName = value;
                    ValidateName();
                    NotifyPropertyChanged("ShouldValidateHasName");
                    NotifyPropertyChanged("Name");
                }
            }
        }

        #endregion

        /// <summary>
        /// True for a new set or a copy, or when the name or a threshold differs from the source.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (_source == null || _name != _initName)
                    return true;
                return _thresholds.Any(t => t.HasChanges);
            }
        }

        public bool HasError
        {
            // Tests the empty name directly as well, so the rule holds even before ValidateName
            // has run.
            get { return _nameError != null || (ShouldValidateHasName && string.IsNullOrEmpty(_name)) || _thresholds.Any(t => t.Error != null); }
        }

        public PONThresholdSet ToThresholdSet()
        {
            return new PONThresholdSet(_name, _thresholds.Select(t => t.ToThresholds()));
        }

        #region IDataErrorInfo Members

        public string Error
        {
            // The name error comes first, then the first failing row in wavelength order.
            get { return _nameError ?? _thresholds.Select(t => t.Error).FirstOrDefault(e => e != null); }
        }

        public string this[string columnName]
        {
            // Only Name has a column error here; the levels report through each row's own indexer.
            get { return columnName == "Name" ? _nameError : null; }
        }

        #endregion

        private void ValidateName()
        {
            // The empty-name check wins over the duplicate check. The duplicate test is an exact,
            // case-sensitive match: with "Set1" taken, "set1" is accepted.
            if (ShouldValidateHasName && string.IsNullOrEmpty(_name))
                _nameError = "Please enter a name.".Localize();
            else if (_existingNames(_thresholds.Select(t => t.Wavelength)).Contains(_name))
                _nameError = "This name already exists. Enter a different name.".Localize();
            else
                _nameError = null;
        }

        private void BuildThresholds(IEnumerable<int> wavelengths, IEnumerable<PONWavelengthThresholds> values)
        {
            // Keeps the first entry per wavelength so repeated wavelengths in values do not make
            // ToDictionary throw.
            var byWavelength = (values ?? Enumerable.Empty<PONWavelengthThresholds>()).GroupBy(t => t.Wavelength).ToDictionary(g => g.Key, g => g.First());
            _thresholds.Clear();
            // Rows are ordered by ascending wavelength whatever the order given.
            foreach (int wavelength in wavelengths.OrderBy(w => w))
            {
                PONWavelengthThresholds initial;
                // A wavelength without a previous value leaves initial null, so the row starts at
                // 0.0 and counts as changed.
                byWavelength.TryGetValue(wavelength, out initial);
                Range<double> range;
                // A wavelength without a known range leaves range null, so its levels are not
                // range checked.
                _powerRanges.TryGetValue(wavelength, out range);
                _thresholds.Add(new PONWavelengthThresholdsEditModel(wavelength, initial, range));
            }
        }

        /// <summary>
        /// One row: the Over, Pass and Warn levels of one wavelength, each within the wavelength's
        /// power range when one is known.
        /// </summary>
        private class PONWavelengthThresholdsEditModel : IPONWavelengthThresholdsEditModel, INotifyPropertyChanged, IDataErrorInfo
        {
            private PONWavelengthThresholds _initial;
            private Range<double> _range;
            private double _over, _pass, _warn;

            public event PropertyChangedEventHandler PropertyChanged;

            public PONWavelengthThresholdsEditModel(int wavelength, PONWavelengthThresholds initial, Range<double> range)
            {
                Wavelength = wavelength;
                _initial = initial;
                // An invalid range is treated like none, so the row accepts any level.
                _range = range != null && range.IsValid() ? range : null;
                if (initial != null)
                {
                    _over = initial.Over;
                    _pass = initial.Pass;
                    _warn = initial.Warn;
                }
            }

            public int Wavelength { get; private set; }
            public double Over { get { return _over; } set { Set(ref _over, value, "Over"); } }
            public double Pass { get { return _pass; } set { Set(ref _pass, value, "Pass"); } }
            public double Warn { get { return _warn; } set { Set(ref _warn, value, "Warn"); } }

            public bool HasChanges
            {
                // A row without starting values always counts as changed.
                get { return _initial == null || _initial.Over != _over || _initial.Pass != _pass || _initial.Warn != _warn; }
            }

            public string Error
            {
                // Reports the first failing level in the order Over, Pass, Warn.
                get { return this["Over"] ?? this["Pass"] ?? this["Warn"]; }
            }

            public string this[string columnName]
            {
                get
                {
                    double value = columnName == "Over" ? _over : columnName == "Pass" ? _pass : columnName == "Warn" ? _warn : 0.0;
                    // Any other column name gets null without a range check; the 0.0 above is only
                    // a filler for that case.
                    if (_range == null || (columnName != "Over" && columnName != "Pass" && columnName != "Warn") || _range.ContainsValue(value))
                        return null;
                    // Example: with a range of -30 to 0 and Pass at 5, Pass reports "Enter a value
                    // from -30 to 0." in the current culture's number format.
                    return string.Format(CultureInfo.CurrentCulture, "Enter a value from {0} to {1}.".Localize(), _range.Min, _range.Max);
                }
            }

            public PONWavelengthThresholds ToThresholds()
            {
                return new PONWavelengthThresholds(Wavelength, _over, _pass, _warn);
            }

            private void Set(ref double field, double value, string propertyName)
            {
                // Raises PropertyChanged only on a real change, and only on this row; the set
                // model does not subscribe to its rows.
                if (field != value)
                {
                    field = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
