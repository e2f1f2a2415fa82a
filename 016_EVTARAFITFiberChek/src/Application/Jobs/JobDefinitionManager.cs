using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Analytics;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	/// <summary>
	/// This is the manager class for supporting the user interface to work with the job definitions
	/// given to us by the IJobDefinitionStore. This class is resolved by the UI (normally through an
	/// MVVM centric patter, ViewModel instance) and added to the list of setup controls.
	/// </summary>
	public class JobDefinitionManager : SetupGroup, IJobDefinitionManager
	{
		#region JobDefinitionComparer Private Class
		/// <summary>
		/// Orders job definitions by Name only, using the default string comparer, so the cached
		/// list keeps the same order the store returns.
		/// </summary>
		private class JobDefinitionComparer : IComparer<IJobDefinition>
		{
			#region IComparer<IJobDefinition> Members

			/// <summary>
			/// Null definitions are not expected here, because Name is read from both x and y
			/// without a null check.
			/// </summary>
			public int Compare(IJobDefinition x, IJobDefinition y)
			{
				return Comparer<string>.Default.Compare(x.Name, y.Name);
			}

			#endregion
		}
		#endregion

		#region Implementation of IJobDefinitionManager

		/// <summary>
		/// Creates a JobDefinitionManager with the given store and instances of the message box service and unity container.
		/// </summary>
		/// <param name="store"></param>
		/// <param name="msgBoxSvc"></param>
		public JobDefinitionManager(IJobDefinitionStore store, IMessageBoxService msgBoxSvc, IUnityContainer container, IEventScope eventScope, ILoggerFactory loggerFactory)
			: base(new LocalizedString("Job Definitions"), eventScope, loggerFactory,
				MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
				MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed))
		{
			// The "SelectedJob" name passed here must match the trigger registered below, or the
			// selection-sensitive commands never re-evaluate CanExecute.
			_selectedJobProp = new ObservableProperty<IJobDefinition>(this, "SelectedJob", NotifyPropertyChanged);

			// build the commands to support UI binding
			_newCmd = new CATActionCommand(this, "New", NewImpl, Logger);
			_duplicateCmd = new CATActionCommand(this, "Duplicate", DuplicateImpl, Logger);
			_editCmd = new CATActionCommand(this, "Edit", EditImpl, Logger);
			_deleteCmd = new CATActionCommand(this, "Delete", DeleteImpl, Logger);

			// build the CanExecuteStragegy objects for the commands:
			var listSelectionSensitive = new PropertyEvaluator<bool>();
			// Duplicate, Edit and Delete share one evaluator, so all three become enabled together
			// as soon as a job is selected.
			listSelectionSensitive.EvaluateFunction = IsJobSelected;
			listSelectionSensitive.AddPropertyTrigger(this, "SelectedJob");
			_duplicateCmd.ConfigureCanExecuteStrategy(listSelectionSensitive);
			_editCmd.ConfigureCanExecuteStrategy(listSelectionSensitive);
			_deleteCmd.ConfigureCanExecuteStrategy(listSelectionSensitive);

			_container = container;
			_store = store;
			// cache the list of job defs locally to deal with them better:
			_jobList = new ObservableCollection<IJobDefinition>(_store.GetJobDefinitions().OrderBy(job => job.Name));
			this.Jobs = new ReadOnlyObservableCollection<IJobDefinition>(_jobList);
			// Deletions are held here, keyed by name, until CommitChanges or a later save under
			// the same name. A name can collect several deleted definitions, hence the list per
			// key.
			_deletedJobs = new AutoAddDictionary<string, List<IJobDefinition>>();
			_msgBoxSvc = msgBoxSvc;
		}

		/// <summary>
		/// This is the read only observable collection of all the job definitions we have (as read and cached from the store).
		/// </summary>
		public ReadOnlyObservableCollection<IJobDefinition> Jobs
		{
			get;
			private set;
		}

		private ObservableProperty<IJobDefinition> _selectedJobProp;
		/// <summary>
		/// This is the JobDefinition as selected by the user.
		/// </summary>
		public IJobDefinition SelectedJob
		{
			get { return _selectedJobProp.Value; }
			set { _selectedJobProp.Value = value; }
		}

		/// <summary>
		/// Triggers the display of the Editor in a New Job mode.
		/// 
		/// Will show a blank editor to the user. At the end of the editing,
		/// if we have had a succesful save (validation pass, etc) then we
		/// will have a new job added to our listing.
		/// 
		/// When the user commits to the save, we should attempt to put the job
		/// object in our cache. If there is a failure, the editing window will be
		/// re-engaged with the message as to what has gone wrong.
		/// </summary>
		public ICATCommand New
		{
			get { return _newCmd; }
		}
		/// <summary>
		/// Indicates that the editor is to be displayed with a serialized copy of the selected
		/// job.  
		/// 
		/// When the save is commited with a new name, the resulting object is added
		/// to the job definitions listing.
		/// </summary>
		public ICATCommand Duplicate
		{
			get { return _duplicateCmd; }
		}
		/// <summary>
		/// Triggers the display of the editor in an Edit Job mode.
		/// 
		/// Will show the editor with the currently selected job. If we
		/// have a commited save to the job, we will update the cached listing
		/// of job DTOs if need be after we are done editing.
		/// </summary>
		public ICATCommand Edit
		{
			get { return _editCmd; }
		}
		/// <summary>
		/// Deletes the currently selected job from the listing. Only can be
		/// done if a job from the Jobs list is selected.
		/// </summary>
		public ICATCommand Delete
		{
			get { return _deleteCmd; }
		}

		#endregion

		#region Private implementations
		
		/// <summary>
		/// Handles the bound command button click event, "New", by showing the editor dialog.
		/// </summary>
		private void NewImpl()
		{
			// build new job def here
			var editModel = new JobDefinitionEditModel(_jobList.Select(j => j.Name).ToArray());
			// A fresh editor view is resolved for each command, so no dialog state carries over
			// between uses.
			var editor = _container.Resolve<IJobDefinitionEditorView>();
			bool saved = false;
            if (editor.Show(editModel))
			{
				// The store is written before the list is updated, so a throwing save leaves the
				// visible list unchanged.
				var newDefinition = editModel.ToDefinition();
				DoSave(newDefinition);
				_jobList.SortedInsert(newDefinition, new JobDefinitionComparer());
				saved = true;
			}
			var dict = new Dictionary<string, string>();
			// Analytics values must be non-null, and the name can be null when the dialog is
			// cancelled before a name is entered.
			dict.Add("name", editModel.Name ?? "(null)");
			dict.Add("saved", saved ? "1" : "0");
            dict.Add("cols", editModel.FiberMapDefinition.ColumnCount.ToInvariantString());
            dict.Add("rows", editModel.FiberMapDefinition.RowCount.ToInvariantString());

            ActivityMonitor.Instance.TrackEvent("Software Setup", "New Job Definition",
                dict);
		}

        /// <summary>
        /// Handles the bound command button click event, "Duplicate", by showing the editor dialog.
        /// </summary>
        private void DuplicateImpl()
		{
			// delegate to editor window (pass a serialized copy of existing job, with altered guid:)
			if (SelectedJob != null)
			{
                var allJobNames = _jobList.Select(j => j.Name).ToArray();
                // The true flag marks this as a duplicate, as opposed to the false flag used by
                // Edit.
                var editModel = new JobDefinitionEditModel(this.SelectedJob, allJobNames, true);
                var editor = _container.Resolve<IJobDefinitionEditorView>();
            
                bool saved = false;
                // The original XML is captured before the dialog opens, so the "changed" flag
                // compares the state before editing with the state after it.
                string origBuf = SelectedJob.ToXElement().ToString();
                string newBuf = null;
                if (editor.Show(editModel))
                {
                    var newDefinition = editModel.ToDefinition();
                    // Serialized before DoSave, because the store may rename the definition on a
                    // name clash, which would otherwise count as a change.
                    newBuf = newDefinition.ToXElement().ToString();
                    DoSave(newDefinition);
                    _jobList.SortedInsert(newDefinition, new JobDefinitionComparer());
                    SelectedJob = newDefinition;
                    saved = true;
                }
                var dict = new Dictionary<string, string>();
                dict.Add("name", editModel.Name);
                dict.Add("saved", saved ? "1" : "0");
                bool changed = false;
                if (saved)
			    {
                    // Only a saved dialog can count as changed. A cancel always reports 0.
                    changed = origBuf != newBuf;
                }
                dict.Add("changed", changed ? "1" : "0" );
                dict.Add("cols", editModel.FiberMapDefinition.ColumnCount.ToInvariantString());
                dict.Add("rows", editModel.FiberMapDefinition.RowCount.ToInvariantString());
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Duplicate Job Definition",
                    dict);
            }
        }

        /// <summary>
        /// Handles the bound command button click event, "Edit", by showing the editor dialog.
        /// </summary>
        private void EditImpl()
		{
			// delegate to editor window
			if (SelectedJob != null)
			{
				var origDefinition = this.SelectedJob;
                var allJobNames = _jobList.Select(j => j.Name).ToArray();
                var editModel = new JobDefinitionEditModel(origDefinition, allJobNames, false);
                var editor = _container.Resolve<IJobDefinitionEditorView>();
				bool saved = false;
				string origBuf = SelectedJob.ToXElement().ToString();
                string newBuf = null;
                if (editor.Show(editModel))
				{
                    var newDefinition = editModel.ToDefinition();
                    // Captured before IncrementVersion, so a save with no edits still compares
                    // equal to the original and reports unchanged.
                    newBuf = newDefinition.ToXElement().ToString();
                    saved = true;
					// increment the version number
                    newDefinition.Metadata.IncrementVersion();
                    DoSave(newDefinition);
					// A renamed definition has to move to its new sorted position. A plain
					// in-place replacement would leave the list out of order.
					if (origDefinition.Name != newDefinition.Name)
					{
						// Name changed, we have a new one, so will need to re-indexed it properly
						_jobList.Remove(origDefinition);
						_jobList.SortedInsert(newDefinition, new JobDefinitionComparer());
					}
					else
					{
                        //need to remap to the new GUID (which can be different):
                        int idx = _jobList.IndexOf(origDefinition);
                        // The original can be missing from the list if it has since been replaced.
                        // In that case the new definition is inserted instead.
                        if (idx >= 0)
                            _jobList[idx] = newDefinition;
                        else
    						_jobList.SortedInsert(newDefinition, new JobDefinitionComparer());
					}
                    SelectedJob = newDefinition;
				}
                var dict = new Dictionary<string, string>();
                dict.Add("name", editModel.Name);
                dict.Add("saved", saved ? "1" : "0");
                bool changed = false;
                if (saved)
                {
                    changed = origBuf != newBuf;
                }
                dict.Add("changed", changed ? "1" : "0" );
                dict.Add("cols", editModel.FiberMapDefinition.ColumnCount.ToInvariantString());
                dict.Add("rows", editModel.FiberMapDefinition.RowCount.ToInvariantString());
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Edit Job Definition",
                    dict);
            }
		}

		/// <summary>
		/// Saving a name that was deleted earlier in this session removes those earlier deletions
		/// in the same store call, so the old files are backed up before the new one is written.
		/// </summary>
		private void DoSave(IJobDefinition definition)
		{
			IJobDefinition[] toRemove = new IJobDefinition[0];

            if (_deletedJobs.ContainsKey(definition.Name))
			{
				toRemove = _deletedJobs[definition.Name].ToArray();
				_deletedJobs.Remove(definition.Name);
			}

			// store no longer returns anything, as the removed job is expected to be save off to an external media
			// and if that failed, then maybe it was already removed:
			_store.CommitChanges(new IJobDefinition[] { definition }, toRemove);
		}

		/// <summary>
		/// Handles the bound command button click event, "Delete", by removing the currently selected job from the job listing.
		/// </summary>
		private void DeleteImpl()
		{
			if (SelectedJob != null)
			{
				// The user must confirm with Yes. Any other response than No goes ahead with the
				// delete.
				var message = TranslationTables.Lookup("DeleteJobDefWarning", SelectedJob.Name);
				var response = _msgBoxSvc.Show(message, MessageBoxResponse.YesNo);
				if (response == MessageBoxResponse.No)
					return;
					
				// Deletion is only recorded here. Files stay on disk until CommitChanges, or until
				// a save reuses the name.
				_deletedJobs[SelectedJob.Name].Add(SelectedJob);

				// The index is read before removal so the selection moves to the item that takes
				// its place. Example: deleting index 2 of 5 selects the old index 3. Deleting the
				// last item leaves the selection unchanged.
				int index = _jobList.IndexOf(SelectedJob);
				_jobList.Remove(SelectedJob);
				if (index >= 0 && index < _jobList.Count)
				{
					SelectedJob = _jobList[index];
				}
			}
		}

		/// <summary>
		/// Implements the <see cref="SetupGroup.CommitChanges"/>method by committing the removals
		/// of all deleted job definitions to the store.
		/// </summary>
		public override void CommitChanges()
		{
			// Every recorded deletion is sent to the store in a single call with no saves. Because
			// _deletedJobs is not cleared afterwards, a second commit sends the same deletions
			// again.
			List<IJobDefinition> deleted = new List<IJobDefinition>();
            foreach (var i in _deletedJobs.Values)
            {
                deleted.AddRange(i);
            }
			// store no longer returns anything, as the removed job is expected to be save off to an external media
			// and if that failed, then maybe it was already removed:
			_store.CommitChanges(new IJobDefinition[] { }, deleted);
		}

        private bool IsJobSelected()
        {
            return (SelectedJob != null);
        }
		#endregion

		#region Private Members
		private CATActionCommand _newCmd;
		private CATActionCommand _duplicateCmd;
		private CATActionCommand _editCmd;
		private CATActionCommand _deleteCmd;

		private ObservableCollection<IJobDefinition> _jobList;
		private IDictionary<string, List<IJobDefinition>> _deletedJobs;

		private IUnityContainer _container;
		private IJobDefinitionStore _store;
		private IMessageBoxService _msgBoxSvc;

		#endregion	
	}
}
