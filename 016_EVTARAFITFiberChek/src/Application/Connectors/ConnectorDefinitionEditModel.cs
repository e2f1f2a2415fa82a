/*
 * Holds an editable connector definition: a name, fiber type, column and row spacing, aux info,
 * metadata and a grid of fiber cells that can each be populated or empty. Constructors either fill
 * in defaults or copy an existing IConnectorDefinition, which is kept either as the same design or
 * as a new copy with a fresh UID. Cells sit in a [column, row] array but are numbered in row-major
 * order. SyncFibersToCells and SyncCellsToFibers move the populated flags between that array and
 * the flat Fibers list using the same order. Name and cell errors are kept in two fields and
 * reported through IDataErrorInfo, and each cell's PropertyChanged event triggers cell
 * revalidation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Connectors;

namespace EVTARA.FIT.FiberChek.Application.Connectors
{

    public class ConnectorDefinitionEditModel : IConnectorDefinitionEditModel, IDataErrorInfo, INotifyPropertyChanged, IConnectorDefinition
    {

        // Wrappers to hide writable properties from read-only views.

        protected class ConnectorDefinitionMetadata : IConnectorDefinitionMetadata
        {
            /// <summary>
            /// Creates a fresh UID; Version keeps its default of 0.
            /// </summary>
            public ConnectorDefinitionMetadata()
            {
                UID = Guid.NewGuid();
            }
            public ConnectorDefinitionMetadata(Guid uid, int version)
            {
                UID = uid;
                // An empty UID is replaced with a new one, so this constructor never stores
                // Guid.Empty.
                if (UID == Guid.Empty)
                    UID = Guid.NewGuid();
                Version = version;
            }
            public Guid UID { get; private set; }
            public int Version { get; private set; }
            public void IncrementVersion() { Version++; }
        }


        #region // INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber that detaches between the
            // null check and the call cannot cause a null invocation.
            var eventHandler = PropertyChanged;
            if (eventHandler != null) eventHandler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region // Constructors

        public ConnectorDefinitionEditModel()
            : this(source: null, isCopy: false, existingNames: null)
        { }

        public ConnectorDefinitionEditModel(IEnumerable<string> existingNames)
            : this(source: null, isCopy: false, existingNames: existingNames)
        { }

        public ConnectorDefinitionEditModel(IConnectorDefinition source)
            : this(source: source, isCopy: false, existingNames: null)
        { }

        public ConnectorDefinitionEditModel(IConnectorDefinition source, IEnumerable<string> existingNames)
            : this(source: source, isCopy: false, existingNames: existingNames)
        { }

        /// <summary>
        /// Main constructor; all other constructors pass their arguments on to it.
        /// </summary>
        public ConnectorDefinitionEditModel(IConnectorDefinition source, bool isCopy, IEnumerable<string> existingNames)
        {
            _auxInfoReadOnly = new EVTARA.FIT.DotNetCommons.Collections.ReadOnlyDictionary<string, string>(_auxInfo);

            if (source != null)
            {
                // CopyFrom runs without metadata here because the branches below choose the
                // metadata.
                CopyFrom(source, false);
                if (isCopy)
                {
                    // A copy becomes a new design with a new UID and version 0. Because _isNew is
                    // set, ValidateName checks the copy's name against the existing names.
                    Metadata = new ConnectorDefinitionMetadata();
                    _name = "Copy of " + _name;
                    _isNew = true;
                }
                else
                {
                    // Editing keeps the source's identity. Because _isNew is false, an unchanged
                    // name is not reported as a duplicate of itself.
                    Metadata = new ConnectorDefinitionMetadata(source.Metadata.UID, source.Metadata.Version);
                    _isNew = false;
                }
            }
            else
            {
                Metadata = new ConnectorDefinitionMetadata();

                _auxInfo.Add("schema", "1");

                _isNew = true;

                // Column and row counts keep their field defaults of 1, and _fibers stays null
                // until SyncCellsToFibers runs.
                FiberType = FiberType.SMF;
                ColumnSpacingUM = 250;
                RowSpacingUM = 500;
            }

            // This is set after CopyFrom. The Name assignment inside CopyFrom validates against
            // the default empty list, so the real duplicate check is the ValidateName call below.
            _existingNames = existingNames;
            // Captured after the "Copy of " prefix, so a copy that keeps its prefixed name still
            // counts as renamed only while _isNew is set.
            _initialName = _name;

            ValidateName();
            // Only the default path reaches here with no cells, and it gets a 1x1 grid.
            if (_cells == null)
                NewCellsArray();
        }

        /// <summary>
        /// Counts are written to the fields, which skips the setters' clamping and grid rebuilds,
        /// and then the grid is rebuilt once. SyncFibersToCells reads source.Fibers by row-major
        /// index, so it needs at least ColumnCount × RowCount entries.
        /// </summary>
        public void CopyFrom(IConnectorDefinition source, bool includeMetadata = false)
        {
            // Don't copy the UID by default since it should be a new design.

            Name = source.Name;
            FiberType = source.FiberType;
            _columnCount = source.ColumnCount;
            _rowCount = source.RowCount;
            ColumnSpacingUM = source.ColumnSpacingUM;
            RowSpacingUM = source.RowSpacingUM;
            _fibers = source.Fibers;
            NewCellsArray();
            SyncFibersToCells();

            // Aux info is replaced, not merged, and stays empty when the source has none.
            _auxInfo.Clear();
            if (source.AuxInfo != null)
                _auxInfo.AddRange(source.AuxInfo);

            if (includeMetadata)
                Metadata = new ConnectorDefinitionMetadata(source.Metadata.UID, source.Metadata.Version);
        }

        #endregion

        #region // Cells

        /// <summary>
        /// Discards the previous cells and their flags. Every new cell starts populated and is
        /// named by its 1-based index. Example with 3 columns and 2 rows: [2,0] gets index 2 and
        /// name "3", and [0,1] gets index 3 and name "4". _fibers is not updated here.
        /// </summary>
        private void NewCellsArray()
        {
            _cells = new ConnectorDefinitionCellEditModel[_columnCount, _rowCount];
            int index = 0;
            // row-major order
            for (int row = 0; row < _rowCount; row++)
            {
                for (int col = 0; col < _columnCount; col++)
                {
                    ConnectorDefinitionCellEditModel cell = new ConnectorDefinitionCellEditModel(index, (index + 1).ToInvariantString(), true);
                    cell.PropertyChanged += cell_PropertyChanged;
                    _cells[col, row] = cell;
                    index++;
                }
            }
            // Because every cell is populated, this clears any zero-populated error.
            ValidateCells();
            NotifyPropertyChanged("Cells");
        }

        private void cell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPopulated")
                ValidateCells();
        }

        /// <summary>
        /// Assigning IsPopulated raises the cell's event, so ValidateCells runs once for each cell
        /// whose flag actually changes.
        /// </summary>
        public void SyncFibersToCells()
        {
            // row-major order
            int index = 0;
            for (int row = 0; row < RowCount; row++)
            {
                for (int col = 0; col < ColumnCount; col++)
                {
                    _cells[col, row].IsPopulated = _fibers[index];
                    index++;
                }
            }
        }

        /// <summary>
        /// Builds a new collection and replaces _fibers, leaving the previous Fibers object
        /// untouched.
        /// </summary>
        public void SyncCellsToFibers()
        {
            // row-major order
            List<bool> fibers = new List<bool>();
            for (int row = 0; row < RowCount; row++)
            {
                for (int col = 0; col < ColumnCount; col++)
                {
                    fibers.Add(_cells[col, row].IsPopulated);
                }
            }
            _fibers = new ReadOnlyCollection<bool>(fibers);
        }

        #endregion

        #region // Properties

        private string _name;
        private string _initialName;
        public string Name
        {
            get { return _name; }
            set
            {
                // Validation runs after the Name notification and raises no notification of its
                // own.
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                    ValidateName();
                }
            }
        }

        public FiberType FiberType { get; set; }

        /// <summary>
        /// These are the limits the ColumnCount and RowCount setters clamp to.
        /// </summary>
        public static int MaxColumnCount { get { return 16; } }
        public static int MaxRowCount { get { return 2; } }

        private int _columnCount = 1;
        public int ColumnCount
        {
            get { return _columnCount; }
            set
            {
                // Clamps into 1..16, so 0 becomes 1 and 20 becomes 16. Only a real change rebuilds
                // the grid, and a rebuild resets every cell to populated.
                value = Math.Min(Math.Max(1, value), MaxColumnCount);
                if (_columnCount != value)
                {
                    _columnCount = value;
                    NotifyPropertyChanged("ColumnCount");
                    NewCellsArray();
                }
            }
        }

        private int _rowCount = 1;
        public int RowCount
        {
            get { return _rowCount; }
            set
            {
                // Clamps into 1..2, so 3 becomes 2.
                value = Math.Min(Math.Max(1, value), MaxRowCount);
                if (_rowCount != value)
                {
                    _rowCount = value;
                    NotifyPropertyChanged("RowCount");
                    NewCellsArray();
                }
            }
        }

        public double ColumnSpacingUM { get; set; }
        public double RowSpacingUM { get; set; }

        // Track which fibers are populated to make it easier to determine if already populated.
        private ReadOnlyCollection<bool> _fibers;
        public ReadOnlyCollection<bool> Fibers { get { return _fibers; } }

        private ConnectorDefinitionCellEditModel[,] _cells;
        /// <summary>
        /// Returns the internal array itself, indexed [column, row].
        /// </summary>
        public IConnectorDefinitionCellEditModel[,] Cells
        {
            get
            {
                return _cells;
            }
        }

        public IConnectorDefinitionMetadata Metadata { get; set; }

        /// <summary>
        /// The interface view returns the read-only wrapper, while the public AuxInfo returns the
        /// mutable dictionary.
        /// </summary>
        EVTARA.FIT.DotNetCommons.Collections.ReadOnlyDictionary<string, string> IConnectorDefinition.AuxInfo { get { return _auxInfoReadOnly; } }

        private Dictionary<string, string> _auxInfo = new Dictionary<string, string>();
        private EVTARA.FIT.DotNetCommons.Collections.ReadOnlyDictionary<string, string> _auxInfoReadOnly;
        public IDictionary<string, string> AuxInfo { get { return _auxInfo; } }


        private bool _shouldValidateHasName;
        public bool ShouldValidateHasName
        {
            get { return _shouldValidateHasName; }
            // Turning this on with an empty name sets the error right away. Turning it off leaves
            // the error until ValidateName runs again on the next Name change.
            set
            {
                _shouldValidateHasName = value;
                if (ShouldValidateHasName && string.IsNullOrEmpty(_name))
                {
                    _nameError = "Please enter a name.".Localize();
                }
            }
        }

        #endregion

        #region // Validation

        private string _nameError;
        private string _cellsError;
        private bool _isNew;
        private IEnumerable<string> _existingNames = Enumerable.Empty<string>();

        /// <summary>
        /// Checks run in this order: a required name, then duplicates, then length, and the first
        /// failure wins. A null name that isn't required leaves the previous error in place. The
        /// length limit is 44 UTF-8 bytes, so 22 two-byte characters pass and 45 ASCII characters
        /// fail. The duplicate test uses ordinal, case-sensitive string equality.
        /// </summary>
        private void ValidateName()
        {
            if (ShouldValidateHasName && string.IsNullOrEmpty(_name))
            {
                _nameError = "Please enter a name.".Localize();
            }
            else if (_name != null)
            {
                if (_existingNames != null)
                {
                    // An existing definition whose name is unchanged skips the duplicate check.
                    if (_isNew || _name != _initialName)
                    {
                        if (_existingNames.Contains(_name))
                        {
                            _nameError = "This name already exists. Enter a different name.".Localize();
                            return;
                        }
                    }
                }
                if (Encoding.UTF8.GetByteCount(_name) > 44)
                {
                    _nameError = "The name is too long.".Localize();
                    return;
                }
                _nameError = null;
            }
        }

        /// <summary>
        /// The error is set only when no cell is populated. "Error" is raised only when the message
        /// actually changes, so repeated toggles that keep at least one cell populated stay silent.
        /// The error text is a localization key.
        /// </summary>
        private void ValidateCells()
        {
            // Validation: Check the number of fiber populated.
            int populatedCount = 0;
            for (int row = 0; row < RowCount; row++)
            {
                for (int col = 0; col < ColumnCount; col++)
                {
                    if (_cells[col, row].IsPopulated)
                        populatedCount++;
                }
            }

            // Validation results:
            string cellsError = null;
            
            // No population case:
            if (populatedCount == 0)
                cellsError = "ZeroPopulatedFibersError".Localize();

            // Validation error callback:
            if (_cellsError != cellsError)
            {
                _cellsError = cellsError;
                NotifyPropertyChanged("Error");
            }
        }

        /// <summary>
        /// The name error takes precedence, and the cells error shows only when the name is valid.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get
            {
                if (_nameError != null)
                    return _nameError;
                return _cellsError;
            }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                if (propertyName == "Name")
                    return _nameError;
                // The cells error is exposed under "Error", the same name raised by ValidateCells.
                if (propertyName == "Error")
                    return _cellsError;
                return null;
            }
        }

        #endregion

        #region // Misc

        public override string ToString()
        {
            return Name ?? "(no name)";
        }

        #endregion

    }

    /// <summary>
    /// One grid position. Its index and name are fixed at creation, and only the populated flag can
    /// change.
    /// </summary>
    public class ConnectorDefinitionCellEditModel: IConnectorDefinitionCellEditModel, INotifyPropertyChanged
    {

        #region // INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            var eventHandler = PropertyChanged;
            if (eventHandler != null) eventHandler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region // Constructors

        public ConnectorDefinitionCellEditModel(int index, string name, bool isPopulated)
        {
            Index = index;
            Name = name;
            // Sets the field directly so no event is raised before the parent has subscribed.
            _isPopulated = isPopulated;
        }

        #endregion

        #region // Properties

        public int Index { get; private set; }
        public string Name { get; private set; }
        private bool _isPopulated;
        /// <summary>
        /// The event fires only on a real change, which the parent relies on to revalidate.
        /// </summary>
        public bool IsPopulated { get { return _isPopulated; } set { if (_isPopulated != value) { _isPopulated = value; NotifyPropertyChanged("IsPopulated"); } } }

        #endregion
    }
}
