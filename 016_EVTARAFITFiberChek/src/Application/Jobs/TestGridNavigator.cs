/*
 * Turns a job's fiber map into a grid of test cells and numbers its non-empty cells in the map's
 * test order, keeping maps both ways between test index and column/row. CurrentIndex is the
 * navigation state. Changing it updates CurrentColumn and CurrentRow and, when a workflow is
 * attached, moves the workflow to that fiber and switches between live and review mode. In turn,
 * the navigator follows the workflow's CurrentFiberIndex, and on a new test result it records the
 * result in the cell and writes all results to TestResults.json. Attaching a workflow adds a
 * NextFiber can-execute strategy and event handlers; starting over detaches it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Practices.Prism;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.SST;

using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
    /// <summary>
    /// Navigates cell positions in the fiber map definition's coordinate system
    /// </summary>
    public class TestGridNavigator : ITestGridNavigator, ITestLabelProvider
    {
        /// <summary>
        /// Null until Workflow is set, and null again after the workflow starts over; each use
        /// checks for null.
        /// </summary>
        EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow _workflow;
        IThreadMarshaller _threadMarshaller;
        /// <summary>
        /// A chain whose base value is true. It is registered on the attached workflow's NextFiber
        /// command as a can-execute strategy and removed on detach.
        /// </summary>
        StrategyChain<bool> _nextFiberStgy;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            // After listeners see CurrentIndex, the index is turned into a column and row, which
            // raise their own notifications; only then is the workflow moved.
            if (propertyName == "CurrentIndex")
            {
                int column, row;
                FromIndex(_currentIndex, out column, out row);
                CurrentColumn = column;
                CurrentRow = row;
                OnCurrentIndexChanged();
            }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public TestGridNavigator(IJobDefinition definition)
        {
            Definition = definition.FiberMapDefinition;
            JobDefinitionName = definition.Name;
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            _nextFiberStgy = new StrategyChain<bool>();
            _nextFiberStgy.BaseValue = true;

            // initialize a grid of test cells
            int columnCount = Definition.ColumnCount;
            int rowCount = Definition.RowCount;
            // Cells are indexed [column, row].
            _cells = new TestGridCell[columnCount, rowCount];

            // Holds each cell's test index, or -1 for an empty cell. _indexMap is its inverse,
            // listing column/row by test index.
            _indexGrid = new int[columnCount, rowCount];
            _indexMap = new List<Pair<int, int>>();

            int testIndex = 0; ;
            // For a fully filled 2 by 2 map, rows first numbers (0,0)=0, (1,0)=1, (0,1)=2,
            // (1,1)=3, and column order numbers (0,0)=0, (0,1)=1, (1,0)=2, (1,1)=3. Empty cells
            // get no number, so the cells after them move down.
            if (Definition.TestOrder == FiberMapTestOrder.RowsFirst)
            {
                for (int row = 0; row < rowCount; row++)
                {
                    for (int column = 0; column < columnCount; column++)
                    {
                        IFiberMapDefinitionCell photoCell = Definition.Cells[column, row];
                        _cells[column, row] = new TestGridCell(column, row, photoCell.TestName);
                        // Here emptiness comes from the definition cell's IsEmpty; the
                        // column-order branch tests the name for null or whitespace instead.
                        if (photoCell.IsEmpty == false)
                        {
                            _indexGrid[column, row] = testIndex;
                            _indexMap.Add(new Pair<int, int>(column, row));
                            testIndex++;
                        }
                        else
                        {
                            _indexGrid[column, row] = -1;
                        }
                    } // next column
                } // next row
            } // by rows test order
            else
            {
                for (int column = 0; column < columnCount; column++)
                {
                    for (int row = 0; row < rowCount; row++)
                    {
                        string testName = Definition.Cells[column, row].TestName;
                        _cells[column, row] = new TestGridCell(column, row, testName);
                        if (!EVTARA.FIT.DotNetCommons.MiscUtils.IsNullOrWhiteSpace(testName))
                        {
                            _indexGrid[column, row] = testIndex;
                            _indexMap.Add(new Pair<int, int>(column, row));
                            testIndex++;
                        }
                        else
                        {
                            _indexGrid[column, row] = -1;
                        }
                    } // next row
                } // next column
            } // by columns test order
            // _currentIndex is still 0 here, so this selects the first test's cell, or -1, -1 when
            // the map has no tests. The fields are set directly, so no notification is raised.
            FromIndex(_currentIndex, out _currentColumn, out _currentRow);

            // The number of non-empty cells, used as Count and as the index limit.
            _fixedSize = testIndex;
        }
        /// <summary>
        /// Gets or sets the inspection workflow whose UI is controlled by this view model
        /// </summary>
        public EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow Workflow
        {
            get { return _workflow; }
            set
            {
                // Reassigning the same instance does nothing. The old workflow's handlers and
                // strategy are removed before the new one is hooked up.
                if (!Object.ReferenceEquals(_workflow, value))
                {
                    if (_workflow != null)
                    {
                        _workflow.PropertyChanged -= new PropertyChangedEventHandler(workflow_PropertyChanged);
                        _workflow.NextFiber.RemoveCanExecuteStrategy(_nextFiberStgy);
                        _workflow.StartedOver -= new EventHandler(workflow_StartedOver);
                    }
                    _workflow = value;
                    if (_workflow != null)
                    {
                        _workflow.PropertyChanged += new PropertyChangedEventHandler(workflow_PropertyChanged);
                        _workflow.NextFiber.AddCanExecuteStrategy(_nextFiberStgy);
                        _workflow.StartedOver += new EventHandler(workflow_StartedOver);
                    }
                }
            }
        }
        /// <summary>
        /// Calculates a test index from given column and row, or -1 if there is no test at that cell
        /// </summary>
        internal int ToIndex(int column, int row)
        {
            // Coordinates past the grid's width or height return -1 instead of throwing.
            if ((column < _indexGrid.GetLength(0)) && (row < _indexGrid.GetLength(1)))
            {
                return _indexGrid[column, row];
            }

            return -1;
        }
        /// <summary>
        /// Calculates column and row from given test index
        /// </summary>
        internal void FromIndex(int index, out int column, out int row)
        {
            column = row = -1;
            // An index outside the map gives -1, -1.
            if ((0 <= index) && (index < _indexMap.Count))
            {
                column = _indexMap[index].Item1;
                row = _indexMap[index].Item2;
            }
        }

        /// <summary>
        /// Fibers with no result yet are shown live, and fibers already tested are shown as their
        /// inspection. If the workflow is already in the matching mode, nothing more runs.
        /// </summary>
        void OnCurrentIndexChanged()
        {
            if (_workflow != null)
            {
                _workflow.GoToFiberIndex.ExecuteNow(_currentIndex);
                if ((_workflow.CurrentTestResult.HasValue == false) && (_workflow.IsLive == false))
                {
                    _workflow.GoLive.ExecuteNow();
                }
                else if ((_workflow.CurrentTestResult.HasValue == true) && (_workflow.IsLive == true))
                {
                    _workflow.ViewCurrentInspection.ExecuteNow();
                }
            }
        }
        void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes raised while the workflow is starting over are ignored.
            if ((_workflow != null) && (_workflow.IsStartingOver == false))
            {
                switch (e.PropertyName)
                {
                    case "CurrentFiberIndex":
                        // This throws if the workflow's index is outside 0 to the test count. If
                        // the index differs from the current one, the setter sends the same index
                        // back through GoToFiberIndex.
                        CurrentIndex = _workflow.CurrentFiberIndex;
                        break;
                    // Per the note below, this arrives on the workflow thread. The cell update and
                    // the save are handed to the thread marshaller asynchronously.
                    case "CurrentTestResult":
                        //workflow thread
                        _threadMarshaller.InvokeAsync(new Action(delegate()
                        {
                            // Checked again inside the marshalled delegate, because the workflow
                            // may be detached or start over before it runs.
                            if ((_workflow != null) && (_workflow.IsStartingOver == false))
                            {
                                int column, row;
                                FromIndex(_workflow.CurrentFiberIndex, out column, out row);
                                // Skips an index that has no cell in the map.
                                if ((column >= 0) && (row >= 0))
                                {
                                    _cells[column, row].TestResult = _workflow.CurrentTestResult;
                                    // The whole result set is rewritten after each result.
                                    SaveTestResults();
                                }
                            }
                        }));
                        break;
                }
            }
        }

        /// <summary>
        /// Stores each cell that has a result under its test index, written as an invariant-culture
        /// string; a pass at test 0 and a fail at test 2 give "0" true and "2" false. Cells without
        /// a result are left out. Nothing is written when no workflow is attached or its data
        /// directory does not exist.
        /// </summary>
        void SaveTestResults()
        {
            PropertyMap map = new PropertyMap();
            for (int column = 0; column < Definition.ColumnCount; column++)
            {
                for (int row = 0; row < Definition.RowCount; row++)
                {
                    bool? testResult = _cells[column, row].TestResult;
                    if (testResult.HasValue)
                    {
                        int index = ToIndex(column, row);
                        if (index >= 0)
                        {
                            map.SetBool(MiscUtils.ToInvariantString(index), testResult.Value);
                        }
                    } // test result not blank
                } // next row
            } // next column
            if ((_workflow != null) && Directory.Exists(_workflow.DataDirectory))
            {
                SSTUtils.WriteJSON(map, Path.Combine(_workflow.DataDirectory, "TestResults.json"));
            }
        }

        void workflow_StartedOver(object sender, EventArgs e)
        {
            // Detaching through the property also removes the handlers and the NextFiber strategy.
            this.Workflow = null;
        }

        /// <summary>
        /// Gets the test grid definition used by this navigator
        /// </summary>
        public IFiberMapDefinition Definition { get; private set; }
        int _currentColumn;
        /// <summary>
        /// Gets the index of the current column
        /// </summary>
        public int CurrentColumn
        {
            get { return _currentColumn; }
            private set
            {
                if (_currentColumn != value)
                {
                    _currentColumn = value;
                    NotifyPropertyChanged("CurrentColumn");
                }
            }
        }
        int _currentRow;
        /// <summary>
        /// Gets the index of the current row
        /// </summary>
        public int CurrentRow
        {
            get { return _currentRow; }
            private set
            {
                if (_currentRow != value)
                {
                    _currentRow = value;
                    NotifyPropertyChanged("CurrentRow");
                }
            }
        }
        int _currentIndex;
        /// <summary>
        /// Gets or sets the index of the current test
        /// </summary>
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set
            {
                // Accepts 0 through _fixedSize; anything else throws before any state changes.
                if ((value < 0) || (value > _fixedSize))
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // Setting the current value again raises nothing and does not move the workflow.
                if (_currentIndex != value)
                {
                    _currentIndex = value;
                    NotifyPropertyChanged("CurrentIndex");
                }
            }
        }
        /// <summary>
        /// Given a column index from 0, and a row index form 0, sets CurrentIndex to the corresponding test index
        /// Row 0 is the bottom row and column 0 is the left most column
        /// </summary>
        public void SetCurrentPosition(int column, int row)
        {
            // A cell with no test is ignored, and the current position stays as it was.
            int index = ToIndex(column, row);
            if (index >= 0)
            {
                CurrentIndex = index;
            }
        }
        TestGridCell[,] _cells;
        /// <summary>
        /// Grid define for photo coordinates
        /// </summary>
        public ITestGridCell[,] Cells { get { return _cells; } }
        /// <summary>
        /// Name of the JobDefinition through which this navigator was created
        /// </summary>
        public string JobDefinitionName { get; private set; }

        int[,] _indexGrid;
        int _fixedSize;
        IList<Pair<int, int>> _indexMap;
        /// <summary>
        /// Always has a value: the count of non-empty cells.
        /// </summary>
        public int? FixedSize
        {
            get
            {
                return _fixedSize;
            }
        }
        public string GetTestName(int fiberIndex)
        {
            // Indexes at or past the count throw. A negative index maps to -1, -1 and yields an
            // empty string.
            if (fiberIndex >= _fixedSize)
            {
                throw new ArgumentOutOfRangeException("fiberIndex");
            }
            int col, row;
            FromIndex(fiberIndex, out col, out row);
            return (0 <= col
                   && col < Definition.ColumnCount
                   && 0 <= row
                   && row < Definition.RowCount) ?
                _cells[col, row].TestName : String.Empty;
        }
        public LocalizedString GetUILabel(int fiberIndex, bool isLive)
        {
            // The label is the test name in both live and review; isLive is not used.
            return new LocalizedString(GetTestName(fiberIndex), true);
        }
        /// <summary>
        /// The count is set once in the constructor and never changes.
        /// </summary>
        public bool IsFixedCount { get { return true; } }
        public int Count { get { return _fixedSize; } }
        public string GetTestLabel(int index)
        {
            return GetTestName(index);
        }
    }
}
