/*
 * Keeps a growing list of grid cells, one per fiber index, in step with a job workflow's current
 * fiber and test results, and saves labels and results as JSON in the job directory. The index
 * moves in both directions: setting CurrentIndex sends the workflow to that fiber, and a workflow
 * CurrentFiberIndex change sets CurrentIndex. Test results arrive as workflow property changes;
 * they are marshalled to the UI thread, stored on the cell and written to TestResults.json. Labels
 * come from Labels.json, which is loaded at construction, and otherwise from the label provider.
 * Each provider lookup updates the cache and queues a background save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public class LinearTestNavigator : ILinearTestNavigator
	{
		private static ILogger Logger = LoggingService.GetLogger(typeof(LinearTestNavigator));

		private ITestLabelProvider _labelProvider;
		private EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow _workflow;
		private IThreadMarshaller _threadMarshaller;
		private int _currentIndex;
		private StrategyChain<bool> _nextFiberStgy;
		private ObservableCollection<ITestGridCell> _cells;
		private IDictionary<int, string> _labelCache;
		private string _jobDir;

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

			// Raising "CurrentIndex" also runs OnCurrentIndexChanged, which grows the cells and
			// drives the workflow.
			if (propertyName == "CurrentIndex")
			{
				OnCurrentIndexChanged();
			}
		}

		#endregion


		/// <summary>
		/// int.MaxValue means there is no limit until the provider reports a fixed count.
		/// </summary>
		private int _fixedSize = int.MaxValue;
		/// <summary>
		/// Serializes writes to Labels.json from saves queued on the thread pool.
		/// </summary>
		private object _labelCacheFileLock = new object();

		#region Construction

		public LinearTestNavigator(
			ITestLabelProvider labelProvider, EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow jobWorkflow, string jobDir, int greatestIndex)
		{
			_labelProvider = labelProvider;

			_workflow = jobWorkflow;
			_workflow.PropertyChanged += new PropertyChangedEventHandler(workflow_PropertyChanged);
			_workflow.StartedOver += new EventHandler(workflow_StartedOver);

			_threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

			_labelCache = new Dictionary<int, string>();
			_jobDir = jobDir;

			// The cache is loaded before the cells are built, so the initial cells take cached
			// labels and do not call the provider.
			LoadLabelCache();

			_nextFiberStgy = new StrategyChain<bool>();
			_nextFiberStgy.BaseValue = true;
			_workflow.NextFiber.AddCanExecuteStrategy(_nextFiberStgy);

			_cells = new ObservableCollection<ITestGridCell>();
			Cells = new ReadOnlyObservableCollection<ITestGridCell>(_cells);

			_currentIndex = _workflow.CurrentFiberIndex;
			// Creates enough cells to cover both the current index and greatestIndex. For example,
			// current 2 and greatest 5 give six cells, indexes 0 to 5.
			while (_cells.Count < (_currentIndex + 1) || _cells.Count < (greatestIndex + 1))
			{
				_cells.Add(new TestGridCell(0, _cells.Count, GetLabelFromCache(_cells.Count)));
			}

			// The fixed size is applied only after the initial cells exist, so it does not limit
			// how many cells the constructor creates.
			if (labelProvider.IsFixedCount)
			{
				_fixedSize = labelProvider.Count;
			}
		}

		#endregion

		#region Methods

		private void OnCurrentIndexChanged()
		{
            // New cells here get their labels from GetTestLabel, which always asks the provider
            // and queues a cache save.
            while (_cells.Count < (_currentIndex + 1))
            {
                _cells.Add(new TestGridCell(0, _cells.Count, GetTestLabel(_cells.Count)));
            }

			if (_workflow != null)
			{
				_workflow.GoToFiberIndex.ExecuteNow(_currentIndex);
				// With no result and not live, the workflow goes live. With a result while live,
				// it shows the stored inspection. The other two combinations leave the mode
				// unchanged.
				if (!_workflow.CurrentTestResult.HasValue && !_workflow.IsLive)
				{
					_workflow.GoLive.ExecuteNow();
				}
				else if (_workflow.CurrentTestResult.HasValue && _workflow.IsLive)
				{
					_workflow.ViewCurrentInspection.ExecuteNow();
				}
			}
		}

		private void workflow_StartedOver(object sender, EventArgs e)
		{
			if (_workflow != null)
			{
				// Removing a newly created delegate works because delegates compare equal by
				// target and method. After this, the navigator stops tracking the workflow.
				_workflow.StartedOver -= new EventHandler(workflow_StartedOver);
				_workflow.PropertyChanged -= new PropertyChangedEventHandler(workflow_PropertyChanged);
			}
		}

		private void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes raised while the workflow is starting over are ignored.
			if (_workflow != null && !_workflow.IsStartingOver)
			{
				switch (e.PropertyName)
				{
					case "CurrentFiberIndex":
						// This goes through the setter, so an out-of-range index throws, and an
						// unchanged index does nothing.
						CurrentIndex = _workflow.CurrentFiberIndex;
						return;

					case "CurrentTestResult":
						// This is an async call to marshal the current test result to the UI thread
						_threadMarshaller.InvokeAsync(new Action(() =>
						{
							// Rechecked because the workflow may start over before the queued
							// action runs. The index is read at run time, not when the event was
							// raised.
							if (_workflow != null && !_workflow.IsStartingOver)
							{
								_cells[(int)_workflow.CurrentFiberIndex].TestResult = _workflow.CurrentTestResult;
								SaveTestResults();
							}
						}));
						return;
				}
			}
		}

		private void SaveTestResults()
		{
			// Only cells that have a result are written, keyed by invariant index strings, for
			// example {"0": true, "3": false}. Each call rewrites the whole file.
			PropertyMap pm = new PropertyMap();
			for (int i = 0; i < _cells.Count; i++)
			{
				bool? testResult = _cells[i].TestResult;
				if (testResult.HasValue)
				{
					pm.SetBool(MiscUtils.ToInvariantString(i), testResult.Value);
				}
			}

			if (Directory.Exists(_jobDir))
			{
				SSTUtils.WriteJSON(pm, Path.Combine(_jobDir, "TestResults.json"));
			}
		}

		/// <summary>
		/// Keys that are not integers and values that are empty or not strings are skipped. If
		/// reading fails, a warning is logged and any entries already read are kept.
		/// </summary>
		private void LoadLabelCache()
		{
			if (!Directory.Exists(_jobDir))
			{
				return; // Directory doesn't exist, so we're wasting our time
			}

			string cacheFile = Path.Combine(_jobDir, "Labels.json");
			if (File.Exists(cacheFile))
			{
				try
				{
					// Load it up
					PropertyMap pm = new PropertyMap();
					SSTUtils.ReadJSON(cacheFile, pm);
					foreach (PropertyMapEntry entry in pm)
					{
						int index;
						if (int.TryParse(entry.Name, out index))
						{
							string label = entry.Value as string;
							if (!string.IsNullOrEmpty(label))
							{
								_labelCache[index] = label;
							}
						}
					}
				}
				catch (Exception e)
				{
					Logger.Warn("Failed to load label cache.", e);
				}
			}
		}

		private void SaveLabelCache()
		{
			try
			{
				if (!Directory.Exists(_jobDir))
				{
					return; // Directory doesn't exist, so we're wasting our time
				}

				string cacheFile = Path.Combine(_jobDir, "Labels.json");

				// The label cache needs locks for thread safety
				PropertyMap pm = new PropertyMap();
				// The entries are copied under the dictionary lock, so the file write that follows
				// does not hold that lock.
				lock (_labelCache as ICollection)
				{
					foreach (KeyValuePair<int, string> kvPair in _labelCache)
					{
						pm.SetString(kvPair.Key.ToInvariantString(), kvPair.Value);
					}
				}

				// The Syncfusion labels only get loaded once when the SmartClass Fiber test is loaded.
				// We have to save the label cache in a safe way so that each label is available for 
				// export, resume testing, and the navigator. The Syncfusion object doesn't save after
				// each test, so we have to remember those labels at this point.
				lock (_labelCacheFileLock)
				{
					SSTUtils.WriteJSON(pm, cacheFile);
				}
			}
			catch (Exception e)
			{
				Logger.Warn("Failed to save label cache.", e);
			}
		}

		private string GetLabelFromCache(int index)
		{
			// Try to get the label from the cache first
			if (_labelCache.ContainsKey(index))
			{
				// A cache hit neither calls the provider nor triggers a save.
				return _labelCache[index];
			}

			// Nope? Get it from the label provider
			return GetTestLabel(index);
		}

		#endregion


		#region ILinearTestNavigator Implementation

		#region Properties

		#region CurrentIndex

		public int CurrentIndex
		{
			get { return _currentIndex; }
			set
			{
				// Accepts 0 through _fixedSize inclusive.
				if ((value < 0) || (value > _fixedSize))
				{
					throw new ArgumentOutOfRangeException("value");
				}

				if (_currentIndex != value)
				{
					_currentIndex = value;
					NotifyPropertyChanged("CurrentIndex");
					OnCurrentIndexChanged();
				}
			}
		}

		#endregion // CurrentIndex


		#region Cells

		public ReadOnlyObservableCollection<ITestGridCell> Cells
		{
			get; private set;
		}

		#endregion // Cells


		#region IsFixedCount

		public bool IsFixedCount
		{
			get { return _labelProvider.IsFixedCount; }
		}

		#endregion // IsFixedCount


		#region Count

		public int Count
		{
			// Returns int.MaxValue when the provider has no fixed count.
			get { return _fixedSize; }
		}

		#endregion // Count

		#endregion // Properties


		#region GetTestLabel

		public string GetTestLabel(int index)
		{
			// Always asks the provider, even when the index is already cached. The result
			// overwrites the cache entry, and every call queues a full rewrite of Labels.json.
			string label = _labelProvider.GetTestLabel(index);

			// Save it to the cache
			lock (_labelCache as ICollection)
			{
				_labelCache[index] = label;
			}

			// And asynchronously save it to the cache file too
			ThreadPool.QueueUserWorkItem(_ => SaveLabelCache());

			return label;
		}

		#endregion // GetTestLabel

		#endregion
	}
}
