/*
 * Builds a fiber map from a map definition by giving each non-empty cell a sequential fiber index,
 * and keeps that map in step with a multi-fiber workflow. When a workflow is attached through
 * Workflow, the map installs itself as that workflow's configuration and adds a strategy to its
 * NextFiber command. Setting CurrentIndex moves the workflow to that fiber. Workflow property
 * changes flow back into CurrentIndex and into per-cell test results, and each new result rewrites
 * TestResults.json. Column and row are derived from the index through FromIndex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.SST;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public class FiberMap : IFiberMap, IMultiFiberTestConfiguration, INotifyPropertyChanged
	{
		private IMultiFiberWorkflow _workflow;
		/// <summary>
		/// Configuration the attached workflow had before this map replaced it; it is restored when
		/// that workflow is detached.
		/// </summary>
		private IMultiFiberTestConfiguration _prevWorkflowConfig;
		private IThreadMarshaller _threadMarshaller;

		/// <summary>
		/// Added to the attached workflow's NextFiber can-execute strategies for as long as the
		/// workflow stays attached; the constructor sets its base value to true.
		/// </summary>
		private StrategyChain<bool> _nextFiberStgy;

		private int _currentColumn;
		private int _currentRow;
		private int _currentIndex;
		private FiberMapCell[,] _cells;
		/// <summary>
		/// Number of non-empty cells, which is also the count of valid fiber indices.
		/// </summary>
		private int _fixedSize;
		/// <summary>
		/// Fiber index of each [column, row], or -1 for an empty cell.
		/// </summary>
		private int[,] _indexGrid;
		/// <summary>
		/// Inverse of _indexGrid: entry i holds the (column, row) of fiber index i.
		/// </summary>
		private IList<Pair<int, int>> _indexMap;

		#region INotifyPropertyChanged members

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

			// A CurrentIndex change re-derives column and row, each raising its own notification
			// if it differs, and then moves the workflow to the new fiber.
			if (propertyName == "CurrentIndex")
			{
				int col, row;
				FromIndex(_currentIndex, out col, out row);
				CurrentColumn = col;
				CurrentRow = row;
				OnCurrentIndexChanged();
			}
		}

		#endregion

		public FiberMap(IFiberMapDefinition definition)
		{
			Definition = definition;
			_threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
			_nextFiberStgy = new StrategyChain<bool>();
			_nextFiberStgy.BaseValue = true;

			//work out some stuff so we don't need to compute it later
			int cols = Definition.ColumnCount;
			int rows = Definition.RowCount;

			_cells = new FiberMapCell[cols, rows];
			_indexGrid = new int[cols, rows];
			_indexMap = new List<Pair<int, int>>();

			int idx = 0;

			// ColumnsFirst numbers across a row before going to the next row: for a full 2x2 map
			// that gives (0,0)=0, (1,0)=1, (0,1)=2, (1,1)=3. The other order walks down each
			// column: (0,0)=0, (0,1)=1, (1,0)=2, (1,1)=3. Empty cells still get a FiberMapCell but
			// take no index.
			if (Definition.TestOrder == FiberMapTestOrder.ColumnsFirst)
			{
				for (int r = 0; r < rows; r++)
				{
					for (int c = 0; c < cols; c++)
					{
						IFiberMapDefinitionCell cell = Definition.Cells[c, r];
						_cells[c, r] = new FiberMapCell(c, r, cell.TestName);

						if (!cell.IsEmpty)
						{
							_indexGrid[c, r] = idx;
							_indexMap.Add(new Pair<int, int>(c, r));
							idx++;
						}
						else
						{
							_indexGrid[c, r] = -1;
						}
					}
				}
			}
			else
			{
				for (int c = 0; c < cols; c++)
				{
					for (int r = 0; r < rows; r++)
					{
						string testName = Definition.Cells[c, r].TestName;
						_cells[c, r] = new FiberMapCell(c, r, testName);

						if (!testName.IsNullOrWhiteSpace())
						{
							_indexGrid[c, r] = idx;
							_indexMap.Add(new Pair<int, int>(c, r));
							idx++;
						}
						else
						{
							_indexGrid[c, r] = -1;
						}
					}
				}
			}

			//set the list index for the current cell
			FromIndex(_currentIndex, out _currentColumn, out _currentRow);

			//set the number of fibers in the map
			_fixedSize = idx;
		}

		public IMultiFiberWorkflow Workflow
		{
			get { return _workflow; }
			// Detaching undoes attaching step by step: unsubscribe, restore the saved
			// configuration and remove the strategy. The previous configuration must be read
			// before SetConfiguration(this) replaces it.
			set
			{
				if (_workflow != value)
				{
					if (_workflow != null)
					{
						_workflow.PropertyChanged -= workflow_PropertyChanged;
						_workflow.SetConfiguration(_prevWorkflowConfig);
						_workflow.NextFiber.RemoveCanExecuteStrategy(_nextFiberStgy);
					}

					_workflow = value;

					if (_workflow != null)
					{
						_workflow.PropertyChanged += workflow_PropertyChanged;
						_prevWorkflowConfig = _workflow.Configuration;
						_workflow.SetConfiguration(this);
						_workflow.NextFiber.AddCanExecuteStrategy(_nextFiberStgy);
					}
				}
			}
		}

		/// <summary>
		/// Positions past the grid size and empty cells both return -1.
		/// </summary>
		internal int ToIndex(int column, int row)
		{
			if (column < _indexGrid.GetLength(0) && row < _indexGrid.GetLength(1))
				return _indexGrid[column, row];
			else
				return -1;
		}

		/// <summary>
		/// Indices outside 0.._indexMap.Count-1 leave both outputs at -1, which GetTestName and
		/// TryResumeJob check for.
		/// </summary>
		internal void FromIndex(int index, out int column, out int row)
		{
			column = row = -1;

			if (0 <= index && index < this._indexMap.Count)
			{
				column = this._indexMap[index].Item1;
				row = this._indexMap[index].Item2;
			}
		}

		/// <summary>
		/// Sends the workflow to the new fiber, then chooses a mode: an untested fiber while not
		/// live starts a live test, and a tested fiber while live shows its stored inspection.
		/// Other combinations are left unchanged.
		/// </summary>
		private void OnCurrentIndexChanged()
		{
			if (_workflow != null)
			{
				_workflow.GoToFiberIndex.ExecuteNow(_currentIndex);

				if (!_workflow.CurrentTestResult.HasValue && !_workflow.IsLive)
				{
					_workflow.GoLive.ExecuteNow(); // go live to start the next test
				}
				else if (_workflow.CurrentTestResult.HasValue && _workflow.IsLive)
				{
					_workflow.ViewCurrentInspection.ExecuteNow(); // we're landing on a completed test so load the capture
				}

			}
		}

		private void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_workflow != null)
			{
				switch (e.PropertyName)
				{
					// CurrentIndex raises nothing when the value is unchanged, so echoing an index
					// the map already holds has no further effect.
					case "CurrentFiberIndex":
						this.CurrentIndex = _workflow.CurrentFiberIndex;
						break;
						
					// Going live on a fiber that already has a result clears that result, so the
					// new test replaces it.
					case "IsLive":
						if (_workflow.IsLive && _workflow.CurrentTestResult.HasValue)
						{
							_workflow.ClearInspectionResult.Execute(_workflow.CurrentFiberIndex);
						}
						break;

					case "CurrentTestResult":
						// The cell update and save run later through the thread marshaller, so
						// _workflow is checked again inside the action because it may have been
						// detached in between.
						_threadMarshaller.InvokeAsync(new Action(() =>
						{
							if (_workflow != null)
							{
								int col, row;
								FromIndex(_workflow.CurrentFiberIndex, out col, out row);
								_cells[col, row].TestResult = _workflow.CurrentTestResult;
								SaveTestResults();
							}
						}));
						break;
				}

			}
		}

		/// <summary>
		/// Writes every recorded result keyed by its fiber index as an invariant string, e.g. {"0":
		/// true, "2": false}, and omits untested cells. TryResumeJob reads this file back into the
		/// cells. Nothing is written if the data directory does not exist.
		/// </summary>
		private void SaveTestResults()
		{
			PropertyMap results = new PropertyMap();

			for (int c = 0; c < Definition.ColumnCount; c++)
			{
				for (int r = 0; r < Definition.RowCount; r++)
				{
					bool? testResult = _cells[c, r].TestResult;

					if (testResult.HasValue)
					{
						int index = ToIndex(c, r);

						if (index >= 0)
						{
							results.SetBool(index.ToInvariantString(), testResult.Value);
						}
					}
				}
			}

			if (Directory.Exists(_workflow.DataDirectory))
			{
				SSTUtils.WriteJSON(results, Path.Combine(_workflow.DataDirectory, "TestResults.json"));
			}
		}

		#region IFiberMap Members

		public IFiberMapDefinition Definition
		{
			get; private set;
		}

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

		public int CurrentIndex
		{
			get { return _currentIndex; }
			set
			{
				// Negative values and values above _fixedSize throw ArgumentOutOfRangeException.
				// An unchanged value raises no notification and does not touch the workflow.
				if (value < 0 || value > _fixedSize)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				if (_currentIndex != value)
				{
					_currentIndex = value;
					NotifyPropertyChanged("CurrentIndex");
				}
			}
		}

		/// <summary>
		/// Empty positions and positions past the grid are ignored without error.
		/// </summary>
		public void SetCurrentPosition(int column, int row)
		{
			int idx = ToIndex(column, row);

			if (idx >= 0)
			{
				this.CurrentIndex = idx;
			}
		}

		public IFiberMapCell[,] Cells
		{
			get { return _cells; }
		}

		public int? FixedSize
		{
			get { return _fixedSize; }
		}

		public string GetTestName(int fiberIndex)
		{
			// An index at or past _fixedSize throws; a negative index maps to no cell and yields
			// an empty string.
			if (fiberIndex >= _fixedSize)
				throw new ArgumentOutOfRangeException("fiberIndex");

			int col, row;
			FromIndex(fiberIndex, out col, out row);

			if (0 <= col && col < Definition.ColumnCount && 0 <= row && row < Definition.RowCount)
				return _cells[col, row].TestName;

			return string.Empty;
		}

		/// <summary>
		/// The label is the cell's test name; isLive has no effect on it.
		/// </summary>
		public LocalizedString GetUILabel(int fiberIndex, bool isLive)
		{
			return new LocalizedString(GetTestName(fiberIndex), true);
		}

		/// <summary>
		/// Name of the job that's actually using the fiber map.
		/// This is redundant information of the IJobDefinition.Name.
		/// </summary>
		internal string JobDefinitionName
		{
			get;
			set;
		}

		#endregion
	}
}
