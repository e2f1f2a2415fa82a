/*
 * Runs one job definition on top of a multi-fiber workflow. It owns a FiberMap built from the
 * job's map definition and hands that map whatever workflow is attached through TestWorkflow. When
 * the workflow starts over, the job reports a save or cancel event with its test counts and closes
 * itself. Closing detaches the map, returns the workflow to its home state and raises Closed.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	/// <summary>
	/// Concrete implementation of IJobWorkflow
	/// </summary>
	public class JobWorkflow : IJobWorkflow
	{
		private IMultiFiberWorkflow _workflow;
		private FiberMap _fiberMap;
		private bool _closed = false;

		/// <summary>
		/// Create a new instance of JobWorkflow.
		/// </summary>
		/// <param name="definition">The job definition being run in this workflow.</param>
		public JobWorkflow(IJobDefinition definition)
		{
			Definition = definition;
			_fiberMap = new FiberMap(definition.FiberMapDefinition);
			_fiberMap.JobDefinitionName = definition.Name;
		}

		/// <summary>
		/// Gets or sets the IWorkflow to use to run the job definition.
		/// </summary>
		public IMultiFiberWorkflow TestWorkflow
		{
			get { return _workflow; }
			// Assigning here also attaches or detaches the fiber map, and moves the StartedOver
			// subscription to the new workflow.
			set
			{
				if (_workflow != value)
				{
					if (_workflow != null)
					{
						_workflow.StartedOver -= workflow_StartedOver;
					}

					_workflow = value;
					_fiberMap.Workflow = _workflow;

					if (_workflow != null)
					{
						_workflow.StartedOver += workflow_StartedOver;
					}
				}
			}
		}

		#region IJobWorkflow Impl

		public IJobDefinition Definition
		{
			get; private set;
		}

		public IFiberMap FiberMap
		{
			get { return _fiberMap; }
		}

		//Ends the job workflow
		public void Close()
		{
			// Only the first call does anything. The map is detached before GoToHomeState, so its
			// configuration and NextFiber strategy are already removed when the workflow goes
			// home.
			if (_closed) return;
			_closed = true;
			_fiberMap.Workflow = null;

			if (_workflow != null && !_workflow.IsInHomeState)
			{
				_workflow.GoToHomeState();
			}

			this.TestWorkflow = null;

			if (this.Closed != null)
			{
				this.Closed(this, EventArgs.Empty);
			}
		}

		public event EventHandler Closed;

		/// <summary>
		/// Only EventArgs&lt;bool&gt; carries the save flag: true reports Save Job and false
		/// reports Cancel Job, with counts of non-empty cells and of those that have a result. The
		/// job closes in every case, even for other event args.
		/// </summary>
		private void workflow_StartedOver(object sender, EventArgs e)
		{
			EventArgs<bool> args = e as EventArgs<bool>;

			if (args != null)
			{
				Dictionary<string, string> dict = new Dictionary<string, string>();
				dict.Add("name", this.Definition.Name);

				int testCount = 0;
				int testedCount = 0;

				for (int c = 0; c < this.FiberMap.Cells.GetLength(0); c++)
				{
					for (int r = 0; r < this.FiberMap.Cells.GetLength(1); r++)
					{
						if (!this.FiberMap.Cells[c, r].IsEmpty)
						{
							testCount++;

							if (this.FiberMap.Cells[c, r].TestResult.HasValue)
							{
								testedCount++;
							}
						}
					}
				}

				dict.Add("testCount", testCount.ToInvariantString());
				dict.Add("testedCount", testedCount.ToInvariantString());
					
				ActivityMonitor.Instance.TrackEvent(
					"Other",
					args.Item ? "Save Job" : "Cancel Job",
					dict);
			}

			Close();
		}

		#endregion
	}
}
