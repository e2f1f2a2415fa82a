using System;
using System.Collections.Generic;
using System.IO;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.UnityExtensions;
using System.Windows;
using System.ComponentModel;
using EVTARA.FIT.SST;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	/// <summary>
	/// Manages workflow within a job.
	/// </summary>
	public class JobWorkflowManager : IFileMenuItemProvider
	{
		private static ILogger Logger;
		private IUnityContainer _container;
		private IJobDefinitionStore _store;
		private JobWorkflow _currentJobWorkflow;
		private IMultiFiberWorkflow _multiFiberWorklow;
		private IRuntimePropertyScope _runtimeProperties;
		private IMultiFiberWorkflowEx _workflowEx;
		private IMessageBoxService _msgBoxSvc;

		/// <summary>
		/// Gets the current job workflow, if any.
		/// </summary>
		public JobWorkflow CurrentJobWorkflow
		{
			get{ return _currentJobWorkflow; }
		}

		/// <summary>
		/// Creates a new job workflow manager.
		/// </summary>
		public JobWorkflowManager(IUnityContainer container, IJobDefinitionStore store, IMultiFiberWorkflow multiFiberWorkflow, ILoggerFactory loggerFactory, IMessageBoxService msgBoxSvc)
		{
			if (Logger == null)
			{
				Logger = loggerFactory.CreateLogger(this.GetType());
			}

			_container = container;
			_store = store;
			_multiFiberWorklow = multiFiberWorkflow;
			_runtimeProperties = container.Resolve<IRuntimePropertyScope>().Root;
			_multiFiberWorklow.PropertyChanged += multiFiberWorklow_PropertyChanged;
			// Runs the handler once by hand so a job file already in the data directory at
			// construction time is picked up for resuming; without it only later directory changes
			// would trigger a resume.
			multiFiberWorklow_PropertyChanged(null, new PropertyChangedEventArgs("DataDirectory"));

			// May be null when the workflow does not implement the extended interface; StartJob
			// then skips forcing the test to start.
			_workflowEx = _multiFiberWorklow as IMultiFiberWorkflowEx;
			_msgBoxSvc = msgBoxSvc;
		}

		private void multiFiberWorklow_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DataDirectory" && !MiscUtils.IsNullOrEmpty(_multiFiberWorklow.DataDirectory) && File.Exists(Path.Combine(_multiFiberWorklow.DataDirectory, "JobDefinition.fcjob")))
			{
				// Resuming opens job UI, so it is deferred until the first window has been shown;
				// otherwise the handler waits for the FirstWindowShown event.
				if (_runtimeProperties.GetProperty<bool>("IsFirstWindowShown"))
				{
					TryResumeJob();
				}
				else
				{
					_container.Resolve<IEventScope>().Root.GetEvent(EventIDs.Application.FirstWindowShown).AddHandler(OnFirstWindowShown);
				}
			}
		}

		private void OnFirstWindowShown(CATEventArgs args)
		{
			TryResumeJob();
		}

		/// <summary>
		/// Start job workflow to select a job and slot order.
		/// </summary>
		private void StartJob()
		{
			// Only one job may run at a time; the field is cleared by the Closed handler.
			if (_currentJobWorkflow != null) return;

			IJobChooserView jobChooser = _container.TryResolve<IJobChooserView>();

			if (jobChooser != null)
			{
				IEnumerable<IJobDefinition> jobDefs = _store.GetJobDefinitions();
				IJobDefinition chosenJobDef = jobChooser.Show(jobDefs);

				if (chosenJobDef != null)
				{
					// Must run before the JobWorkflow is built, because FiberMap counts only
					// non-empty cells and a map with none would have no fibers to test.
					FixEmptyFiberMap(ref chosenJobDef);
					_currentJobWorkflow = _container.Resolve<JobWorkflow>(new DependencyOverride<IJobDefinition>(chosenJobDef));
					_currentJobWorkflow.TestWorkflow = _multiFiberWorklow;
					_currentJobWorkflow.Closed += currentJobWorkflow_Closed;

					// Auto-save job definition to the test workflow's data directory.
					Directory.CreateDirectory(_multiFiberWorklow.DataDirectory);
					// This file is the marker that TryResumeJob and the DataDirectory handler look
					// for after a restart; it is written before the test starts so an interruption
					// can still be resumed.
					chosenJobDef.SaveToXml(Path.Combine(_multiFiberWorklow.DataDirectory, "JobDefinition.fcjob"));

					// Force test to start.
					if (_workflowEx != null)
						_workflowEx.Start.Execute(new StartInfoImpl()
						{
							FiberNameBase = "",
							GroupName = "",
							StartingFiberIndex = 0
						});

					ActivityMonitor.Instance.TrackEvent("Other", "Start Job", "name_" + chosenJobDef.Name);
				}
			}
		}

		private class StartInfoImpl : IStartInfo
		{
			public string FiberNameBase { get; set; }
			public string GroupName { get; set; }
			public int StartingFiberIndex { get; set; }
		}

		/// <summary>
		/// Clearing the field re-enables "Start Job..." and lets a new job start.
		/// </summary>
		private void currentJobWorkflow_Closed(object sender, EventArgs e)
		{
			_currentJobWorkflow = null;
		}

		/// <summary>
		/// Starts a job workflow for the specified job definition.
		/// </summary>
		/// <param name="jobDefinition">A specific job definition to run. If null, the user is prompted to choose one.</param>
		public void StartJob(IJobDefinition jobDefinition)
		{
			// Unlike the menu path, this overload neither saves the job file nor forces the test
			// to start, so a job started here is not resumed after restart.
			if (_currentJobWorkflow != null) return;

			if (jobDefinition == null)
			{
				IJobChooserView jobChooser = _container.TryResolve<IJobChooserView>();

				if (jobChooser != null)
				{
					IEnumerable<IJobDefinition> jobDefs = _store.GetJobDefinitions();
					jobDefinition = jobChooser.Show(jobDefs);
				}
			}

			if (jobDefinition != null)
			{
				FixEmptyFiberMap(ref jobDefinition);
				_currentJobWorkflow = _container.Resolve<JobWorkflow>(new DependencyOverride<IJobDefinition>(jobDefinition));
				_currentJobWorkflow.TestWorkflow = _multiFiberWorklow;
				_currentJobWorkflow.Closed += currentJobWorkflow_Closed;
				ActivityMonitor.Instance.TrackEvent("Other", "Start Job", "name_" + jobDefinition.Name);
			}
		}

		/// <summary>
		/// If the fiber map is all empty, that means the default job without a name manually defined was chosen.
		/// We need to fill in a default value for the empty position to be able to start the test.
		/// </summary>
		/// <param name="jobDef">Input job definition.</param>
		private void FixEmptyFiberMap(ref IJobDefinition jobDef)
		{
			// Cells are indexed [column, row].
			int cols = jobDef.FiberMapDefinition.ColumnCount;
			int rows = jobDef.FiberMapDefinition.RowCount;
			IFiberMapDefinitionCell[,] cells = jobDef.FiberMapDefinition.Cells;
			int pop = 0;

			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < cols; c++)
				{
					if (!cells[c, r].IsEmpty) pop++;
				}
			}

			// When every cell is empty, cell [0,0] gets a localized "Fiber {#}" name with 1, so
			// the map holds exactly one fiber. The reference is replaced with the edited copy and
			// the caller's definition object is left unchanged.
			if (pop == 0)
			{
				JobDefinitionEditModel edit = new JobDefinitionEditModel(jobDef);
				edit.FiberMapDefinition.Cells[0, 0].TestName = TranslationTables.Lookup("Fiber {#}", 1);
				jobDef = edit.ToDefinition();
			}
		}

		#region IFileMenuItemProvider Members

		IEnumerable<IMenuItem> IFileMenuItemProvider.GetMenuItems()
		{
			List<IMenuItem> items = new List<IMenuItem>();

			if (_multiFiberWorklow.IsSelected)
			{
				MenuItemImpl menuItem = new MenuItemImpl("Start Job...".Localize(), StartJob);
				// Starting is allowed only from the home state with no job running.
				menuItem.IsEnabled = _multiFiberWorklow.IsInHomeState && _multiFiberWorklow.IsActive && (_currentJobWorkflow == null);
				items.Add(menuItem);

				string txt = "Save and Exit".Localize();
				if (_currentJobWorkflow != null)
				{
					txt = "Save Job and Exit".Localize();
				}

				menuItem = new MenuItemImpl(txt, SaveAndExitImpl);
				// Save and exit needs at least one tested fiber.
				menuItem.IsEnabled = _multiFiberWorklow.IsActive && _multiFiberWorklow.TestedFiberCount > 0;
				items.Add(menuItem);
			}

			return items;
		}

		private void SaveAndExitImpl()
		{
			try
			{
				// Message failures are logged and swallowed so the application still shuts down
				// below.
				string saveAndExitMessage = null;
				string groupName = null;

				if (_currentJobWorkflow != null)
				{
					groupName = _currentJobWorkflow.Definition.Name;
				}
				else if (_multiFiberWorklow is IMultiFiberWorkflowEx)
				{
					groupName = _multiFiberWorklow.Cast<IMultiFiberWorkflowEx>()
							.GroupName;
				}

				if (groupName != null)
				{
					saveAndExitMessage = "SaveAndExitMessage1".Localize(_multiFiberWorklow.TestedFiberCount, groupName);
				}
				else
				{
					saveAndExitMessage = "SaveAndExitMessage2".Localize(_multiFiberWorklow.TestedFiberCount);
				}
				
				_msgBoxSvc.Show(saveAndExitMessage);
			}
			catch (Exception ex)
			{
				Logger.Error("Caught exception upon Save and Exit", ex);
			}

			// Application.Current is null when no WPF application is running, for example under a
			// test host.
			if (System.Windows.Application.Current != null)
			{
				System.Windows.Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Try to resume job upon launching FiberChekPro in the scenario where
		/// the app was terminated without explictly exitting the current job.
		/// </summary>
		private void TryResumeJob()
		{
			if (!File.Exists(Path.Combine(_multiFiberWorklow.DataDirectory, "JobDefinition.fcjob")))
				return;

			try
			{
				XDocument doc = XDocument.Load(Path.Combine(_multiFiberWorklow.DataDirectory, "JobDefinition.fcjob"));
				IJobDefinition jobDef = JobDefinition.LoadFromXElement(doc.Root);

				// It's technically not allowed to initialize a new job workflow without completing or
				// discarding an existing one. Although, this should not be necessary because in theory
				// whatever state the app left behind saying it was in the middle of a job is authorative.
				FixEmptyFiberMap(ref jobDef);
				
				// Detaches the old handler first so closing a replaced workflow cannot null out
				// the newly resumed one.
				if (_currentJobWorkflow != null)
				{
					_currentJobWorkflow.Closed -= currentJobWorkflow_Closed;
				}

				_currentJobWorkflow = _container.Resolve<JobWorkflow>(new DependencyOverride<IJobDefinition>(jobDef));
				_currentJobWorkflow.TestWorkflow = _multiFiberWorklow;
				_currentJobWorkflow.Closed += currentJobWorkflow_Closed;
				// Restores the position from the test workflow; this triggers GoToFiberIndex and
				// may go live.
				_currentJobWorkflow.FiberMap.CurrentIndex = _multiFiberWorklow.CurrentFiberIndex;

				// Manually re-populate the results.
				PropertyMap results = new PropertyMap();
				SSTUtils.ReadJSON(Path.Combine(_multiFiberWorklow.DataDirectory, "TestResults.json"), results);
				int index;
				bool testResult;
				int col;
				int row;

				// Keys are fiber indices in test order, as written by FiberMap.SaveTestResults;
				// non-numeric or non-bool entries are skipped.
				foreach (string propName in results.PropertyNames)
				{
					if (int.TryParse(propName, out index) && results.CanGetBool(propName))
					{
						testResult = results.GetBool(propName);
						_currentJobWorkflow.FiberMap.Cast<FiberMap>().FromIndex(index, out col, out row);

						// FromIndex returns -1,-1 for an index beyond this map, such as when the
						// job definition has changed.
						if (col >= 0 && row >= 0)
						{
							_currentJobWorkflow.FiberMap.Cells[col, row].TestResult = testResult;
						}
					}
				}

				// Re-applies the same directory, presumably so the workflow reloads its state now
				// that the job is attached.
				_multiFiberWorklow.SetDataDirectory.ExecuteNow(_multiFiberWorklow.DataDirectory);
			}
			catch
			{
			}
		}

		#endregion
	}
}
