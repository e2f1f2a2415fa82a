using System;
using System.ComponentModel;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.Jobs {
    /// <summary>
    /// FiberMapDefinitionEditModel defines an edit model used to edit a fiber map definition.
    /// </summary>
    public class FiberMapDefinitionEditModel : IFiberMapDefinitionEditModel, INotifyPropertyChanged {

        /// <summary>
        /// Declared limit on the number of cells; nothing in this class enforces it, so callers
        /// must check it themselves.
        /// </summary>
        public const int CellsMaxCount = 5000;

        #region Public Events
		/// <summary>
		/// Raised when a property on the model changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName) {

			// raise property changed event
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion


        #region Private Fields
        private int _columnCount;
        private int _rowCount;
        private LabelEditModel[] _columnLabels = new LabelEditModel[0];
        private LabelEditModel[] _rowLabels = new LabelEditModel[0];
        private FiberMapDefinitionCellEditModel[,] _cells = new FiberMapDefinitionCellEditModel[0, 0];
        private FiberMapTestOrder _testOrder;
        #endregion


        #region Constructor
        /// <summary>
        /// Creates a new fiber map definition edit model.
        /// </summary>
        public FiberMapDefinitionEditModel() {
            this.SetSize(1, 1);
        }

        /// <summary>
        /// Creates a new fiber map definition object with the specified size.
        /// </summary>
        /// <param name="columnCount"></param>
        /// <param name="rowCount"></param>
        public FiberMapDefinitionEditModel(int columnCount, int rowCount) {
            this.SetSize(columnCount, rowCount);
        }

        /// <summary>
        /// Creates a new fiber map definition edit model with values copied from an existing fiber map definition.
        /// </summary>
        /// <param name="source">The source fiber map definition to copy from.</param>
        public FiberMapDefinitionEditModel(IFiberMapDefinition source) {
            this.CopyFrom(source);
        }
        #endregion


        #region Public Properties
        /// <summary>
		/// Gets or sets the column count.
		/// </summary>
		public int ColumnCount {
            get { return _columnCount; }
            set {
                if (_columnCount != value) {
                    if (value < 0) {
                        throw new ArgumentOutOfRangeException("value", "ColumnCount cannot be less than zero.");
                    }
                    else {
                        // PrivateSetSize may adjust the requested value, so setting 0 on a 1x3
                        // grid leaves ColumnCount at 1.
                        PrivateSetSize(value, _rowCount);
                    }
                }
            }
		}

		/// <summary>
		/// Gets or sets the row count.
		/// </summary>
		public int RowCount {
            get { return _rowCount; }
            set {
                if (_rowCount != value) {
                    if (value < 0) {
                        throw new ArgumentOutOfRangeException("value", "RowCount cannot be less than zero.");
                    }
                    else {
                        // PrivateSetSize may adjust the requested value, so setting 0 on a 3x2
                        // grid leaves RowCount at 1.
						PrivateSetSize(_columnCount, value);
                    }
                }
            }
		}

		/// <summary>
		/// Gets the column labels for the fiber map.
		/// </summary>
		public ILabelEditModel[] ColumnLabels {
			get { return _columnLabels; }
		}

        /// <summary>
        /// Gets the row labels for the fiber map.
        /// </summary>
		public ILabelEditModel[] RowLabels {
			get { return _rowLabels; }
		}

        /// <summary>
        /// Gets the cell definitions for the fiber map.
        /// </summary>
		public IFiberMapDefinitionCellEditModel[,] Cells {
			// Returns the live internal array; writing elements through it replaces cells in the
			// model itself.
			get { IFiberMapDefinitionCellEditModel[,] ret = _cells; return ret; }
		}

		public FiberMapTestOrder TestOrder {
			get { return _testOrder; }
			set {
				if (_testOrder != value) {
					_testOrder = value;
					NotifyPropertyChanged("TestOrder");
				}
			}
		}
        #endregion


        #region Public Methods
        /// <summary>
        /// Copies the definition of an existing fiber map.
        /// </summary>
        /// <param name="source">The source definition to copy from.</param>
        public void CopyFrom(IFiberMapDefinition source) {
            if (ReferenceEquals(source, this))
                return;

            if (source == null)
                throw new ArgumentNullException("source");

            // Resizing first guarantees the cell and label arrays are at least as large as the
            // source's, so the loops below index within range. The source arrays must use the same
            // [column, row] layout and counts.
            this.SetSize(source.ColumnCount, source.RowCount);

            for (int y = 0; y < _rowCount; y++) {
                for (int x = 0; x < _columnCount; x++) {
                    // Cells are copied in place into existing objects, so bindings held on the
                    // cells stay attached.
                    _cells[x, y].CopyFrom(source.Cells[x, y]);
                }
            }

            for (int x = 0; x < _columnCount; x++) {
                _columnLabels[x].Text = source.ColumnLabels[x];
            }

            for (int y = 0; y < _rowCount; y++) {
                _rowLabels[y].Text = source.RowLabels[y];
            }
			
			// The backing field is written directly, so no TestOrder change notification is raised
			// during a copy.
			this._testOrder = source.TestOrder;
        }

        /// <summary>
        /// Exports the fiber map edit model to a read-only fiber map definition.
        /// </summary>
        /// <returns>A read-only fiber map definition.</returns>
        public IFiberMapDefinition ToDefinition() {

            string[] columnLabels = _columnLabels.Select(lb => lb.Text).ToArray();
            string[] rowLabels = _rowLabels.Select(lb => lb.Text).ToArray();
            // Produces a snapshot of test names in [column, row] order. For example, a 2x3 grid
            // gives string[2,3], and later edits do not affect the result.
            string[,] cells = new string[_columnCount, _rowCount];

            for (int y = 0; y < _rowCount; y++) {
                for (int x = 0; x < _columnCount; x++) {
                    cells[x, y] = _cells[x, y].TestName;
                }
            }

            return new FiberMapDefinition(columnLabels, rowLabels, cells, _testOrder);
        }

		/// <summary>
		/// Sets the size of the fiber map.
		/// </summary>
		/// <param name="columnCount">The count of the columns.</param>
		/// <param name="rowCount">The count of the rows.</param>
		public void SetSize(int columnCount, int rowCount) {
            if (columnCount < 0) {
                throw new ArgumentOutOfRangeException("columnCount", "ColumnCount cannot be less than zero.");
            }

            if (rowCount < 0) {
                // Unlike the column check, this throws ArgumentException with the message passed
                // as the parameter name.
                throw new ArgumentException("rowCount", "RowCount cannot be less than zero.");
            }

            PrivateSetSize(columnCount, rowCount);
        }
		#endregion


		#region Private Methods	
        /// <summary>
        /// Keeps the grid either fully empty (0x0) or at least 1x1: a zero count is raised to 1
        /// when the other count is positive. For example, 0x3 becomes 1x3. Existing cells and
        /// labels inside the overlap are kept as the same objects, and new ones are created only
        /// for added positions.
        /// </summary>
        private void PrivateSetSize(int newColCount, int newRowCount) {
            if (newColCount == 0 && newRowCount > 0) {
                newColCount = 1;
            }

            if (newRowCount == 0 && newColCount > 0) {
                newRowCount = 1;
            }

            // The cells array is indexed [column, row] throughout, so GetLength(0) gives the old
            // column count and GetLength(1) the old row count.
            FiberMapDefinitionCellEditModel[,] newArray = new FiberMapDefinitionCellEditModel[newColCount, newRowCount];
            int oldColCount = _cells.GetLength(0);
            int oldRowCount = _cells.GetLength(1);

			// create 2d array of cells
            for(int i = 0; i < newRowCount; i++) {
                for(int j = 0; j < newColCount; j++) {
                    if (j < oldColCount && i < oldRowCount) {
                        newArray[j, i] = _cells[j, i];
                    }
                    else {
                        // A new cell records its own column and row. Kept cells keep the
                        // coordinates they were created with, which stay valid because shrinking
                        // or growing never shifts existing indices.
                        newArray[j, i] = new FiberMapDefinitionCellEditModel(j, i);
                    }
                }
            }
            _cells = newArray;

			// create column labels
			LabelEditModel[] newColLabels = new LabelEditModel[newColCount];
			for(int i = 0; i < newColCount; i++) {
				if (i < oldColCount) {
					newColLabels[i] = _columnLabels[i];
				}
				else {
					newColLabels[i] = new LabelEditModel();
				}
			}
			_columnLabels = newColLabels;

			// create row labels
            LabelEditModel[] newRowLabels = new LabelEditModel[newRowCount];
            for (int i = 0; i < newRowCount; i++) {
				if (i < oldRowCount) {
					newRowLabels[i] = _rowLabels[i];
				}
				else {
					newRowLabels[i] = new LabelEditModel();	
				}
            }
            _rowLabels = newRowLabels;

            // The counts are updated only after the cells and labels are replaced, so a
            // ColumnCount or RowCount listener already sees arrays of the new size.
            PrivateSetColumnCount(newColCount);
            PrivateSetRowCount(newRowCount);

			// notify changed properties
            NotifyPropertyChanged("ColumnLabels");
			NotifyPropertyChanged("RowLabels");
			NotifyPropertyChanged("Cells");
        }

        private void PrivateSetColumnCount(int value) {
            if (_columnCount != value) {
                _columnCount = value;
                NotifyPropertyChanged("ColumnCount");
            }
        }

        private void PrivateSetRowCount(int value) {
            if (_rowCount != value) {
                _rowCount = value;
                NotifyPropertyChanged("RowCount");
            }
        }
		#endregion
	}
}
