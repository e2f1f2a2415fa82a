/*
 * Models a ribbon connector as a grid of fiber cells and tracks which fiber is selected. Assigning
 * the test as Source reaches OnSourceChanged, which sets ConnectorTest; that setter rebuilds the
 * grid from the connector definition and fiber states, then clears the selection. The selection is
 * held as a linear index plus a column and row, set either by index or by position. Each change
 * loads that fiber's image into CurrentFiberImage and toggles IsLoading around the load. Cells are
 * numbered row by row, so index = row × columnCount + column.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
   {
   #region Using Directives

   using System;
   using EVTARA.FIT.DotNetCommons;
   using EVTARA.FIT.FiberChek.Graphix;
   using EVTARA.FIT.FiberChek.Measurement;

   #endregion // Using Directives

   public class ConnectorDocumentModel : EndfaceDocumentModel, IConnectorDocumentModel
      {
      private IConnectorTest _connectorTest;
      private Int32 _columnCount;
      private Int32 _rowCount;
      private Int32 _cellCount;
      /// <summary>
      /// Indexed [column, row]; element [x, y] holds the cell whose Index is y × _columnCount + x.
      /// </summary>
      private RibbonConnectorCell[,] _cells;
      private Int32 _currentColumn = -1;
      private Int32 _currentRow = -1;
      /// <summary>
      /// -1 means no selection; any other value lies in 0.._cellCount-1.
      /// </summary>
      private Int32 _currentIndex = -1;
      private Boolean _isLoading;

      public ConnectorDocumentModel(IConnectorTest connectorTest)
         {
         // Be lazy and use the Source-property
         Source = connectorTest;

         // Get initial current set
         if (_cellCount > 0 && _connectorTest != null)
            {
            // First fiber still missing
            Int32 cur = 0;
            // First pass finds the earliest fiber that is Processing or Missing. For example,
            // Processing at 2 and Missing at 5 leave cur = 2 here.
            for (Int32 index = 0; index < _connectorTest.FiberStates.Count; index++)
               {
               if (_connectorTest.FiberStates[index] == RibbonConnectorCellState.Processing ||
                   _connectorTest.FiberStates[index] == RibbonConnectorCellState.Missing)
                  {
                  cur = index;
                  break;
                  }
               }

            // First fiber on device but unprocessed
            for (Int32 index = cur; index < _connectorTest.FiberStates.Count; index++)
               {
               // The second pass starts at that fiber and moves on to the first Missing one, so
               // the example ends at 5. With no Missing at or after it, cur stays 2, and with
               // neither state present it stays 0.
               if (_connectorTest.FiberStates[index] == RibbonConnectorCellState.Missing)
                  {
                  cur = index;
                  break;
                  }
               }

            CurrentIndex = cur;
            }
        }

      /// <summary>
      /// Called by EndfaceDocumentModel when Source is changed.
      /// </summary>
      protected override void OnSourceChanged()
      {
         ConnectorTest = Source as IConnectorTest;
      }

      /// <summary>
      /// Requires FiberStates to hold at least ColumnCount × RowCount entries, read in the same
      /// row-major order as the loops. For example, with 4 columns and 2 rows the cell at [1, 1]
      /// gets index 5 and name "6". A null test gives an empty grid.
      /// </summary>
      private void OnConnectorTestChanged()
      {
         if (_connectorTest != null)
            {
            _columnCount = _connectorTest.ConnectorDefinition.ColumnCount;
            _rowCount = _connectorTest.ConnectorDefinition.RowCount;
            _cellCount = _columnCount * _rowCount; 
            _cells = new RibbonConnectorCell[_columnCount, _rowCount];

            Int32 index = 0;
            for (Int32 y = 0; y < _rowCount; y++)
               {
               for (Int32 x = 0; x < _columnCount; x++)
                  {
                  RibbonConnectorCell cell = new RibbonConnectorCell();
                  cell.Index = index;
                  cell.Name = MiscUtils.ToInvariantString(index + 1);
                  cell.State = _connectorTest.FiberStates[index];
                  _cells[x, y] = cell;
                  index++;
                  }
               }

            }
         else
            {
            _columnCount = _rowCount = _cellCount = 0;
            _cells = new RibbonConnectorCell[0,0];
            }

         // Clears the selection after a rebuild; this is a no-op when nothing was selected, as
         // during construction.
         CurrentIndex = -1;
      }

      public IConnectorTest ConnectorTest
      {
         get
         {
            return _connectorTest;
         }
         private set
         {
            if (_connectorTest != value)
            {
               _connectorTest = value;
               NotifyPropertyChanged("ConnectorTest");

               OnConnectorTestChanged();
            }
         }
      }

      public IRibbonConnectorCell[,] Cells
      {
         get
         {
             return _cells;
         }
      }

      public Int32 CurrentColumn
      {
         get
         {
            return _currentColumn;
         }
         private set
         {
            if (_currentColumn != value)
            {
               _currentColumn = value;
               NotifyPropertyChanged("CurrentColumn");
            }
         }
      }

      public Int32 CurrentRow
      {
         get
         {
            return _currentRow;
         }
         private set
         {
            if (_currentRow != value)
            {
               _currentRow = value;
               NotifyPropertyChanged("CurrentRow");
            }
         }
      }

      public void SetCurrentPosition(Int32 column, Int32 row)
      {
         // Only upper bounds are checked. A negative column or row makes ToIndex return -1, which
         // clears the selection instead of throwing.
         if (column >= _columnCount)
            throw new ArgumentOutOfRangeException("column");
         if (row >= _rowCount)
            throw new ArgumentOutOfRangeException("row");

         Int32 index = ToIndex(column, row);
         if (_currentIndex != index)
            {
            _currentIndex = index;
            NotifyPropertyChanged("CurrentIndex");

            if (index < 0)
               CurrentRow = CurrentColumn = -1;
            else
               {
               CurrentColumn = column;
               CurrentRow = row;
               }
            // _currentIndex is already updated
            OnCurrentIndexChanged();
            }
      }

      public Int32 CurrentIndex
      {
         get
         {
            return _currentIndex;
         }
         set
         {
            // Values below -1 pass this check and are clamped to -1 below, clearing the selection.
            // For example, with 4 columns the value 6 becomes column 2, row 1.
            if (value >= _cellCount)
               throw new ArgumentOutOfRangeException("value");

            if (_currentIndex != value)
            {
               _currentIndex = Math.Max(-1, value);
               NotifyPropertyChanged("CurrentIndex");
               Int32 column, row;
               FromIndex(_currentIndex, out column, out row);
               CurrentColumn = column;
               CurrentRow = row;
               // _currentIndex is already updated
               OnCurrentIndexChanged();
            }
         }
      }

      public Boolean IsLoading
      {
         get
         {
            return _isLoading;
         }
         private set
         {
            if (_isLoading != value)
            {
               _isLoading = value;
               NotifyPropertyChanged("IsLoading");
            }
         }
      }

      /// <summary>
      /// The image is fetched only for an index that is also below the test's FiberCount; otherwise
      /// it becomes null. IsLoading is raised only when the fiber is not loaded yet, and it is
      /// cleared once GetFiber returns.
      /// </summary>
      private void OnCurrentIndexChanged()
         {
         if (0 <= _currentIndex && _currentIndex < _cellCount &&
             _connectorTest != null && (_currentIndex < _connectorTest.FiberCount))
            {
            IsLoading = !_connectorTest.IsFiberLoaded(_currentIndex);
            CurrentFiberImage = _connectorTest.GetFiber(_currentIndex);
            IsLoading = false;
            }
         else
            CurrentFiberImage = null;
         }


      /// <summary>
      /// A negative column or row maps to -1, the no-selection index.
      /// </summary>
      private Int32 ToIndex(Int32 column, Int32 row)
      {
         if (column < 0 || row < 0)
            return -1;

         return _columnCount * row + column;
      }

      /// <summary>
      /// Only ever called with -1 or an index below _cellCount, so _columnCount is nonzero whenever
      /// it divides.
      /// </summary>
      private void FromIndex(Int32 index, out Int32 column, out Int32 row)
      {
         if (index < 0)
            {
            column = row = -1;
            return;
            }
         else
            {
            column = index % _columnCount;
            row = index / _columnCount;
            }
         }
      }

   /// <summary>
   /// Holds one grid cell: its zero-based Index, a one-based display Name, and the fiber state
   /// copied when the grid is built.
   /// </summary>
   public class RibbonConnectorCell : IRibbonConnectorCell
      {
      public Int32 Index
         {
         get; 
         set;
         }

      public String Name
         {
         get; 
         set;
         }

      public RibbonConnectorCellState State
         {
         get; 
         set;
         }
      }
   }
