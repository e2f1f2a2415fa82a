/*
 * Setup page for editing PON threshold sets held in a PC-side store. Load fills an observable list
 * from the store once. The new, duplicate and edit commands open an editor view on a
 * PONThresholdSetEditModel, and when the user accepts, they save the result to the store at once
 * and add it to the list. Deletion is staged instead: confirmed deletes leave the list immediately
 * but reach the store only in CommitChanges. Any staged set whose name matches a newly saved one
 * is dropped from staging.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Prism;
using System;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class PONThresholdSetsPCSetup : SetupGroup, IPONThresholdSetsPCSetup
    {
		/// <summary>
		/// Default range per wavelength key, shared by all instances and handed to every editor
		/// model created here.
		/// </summary>
		private static IDictionary<int, Range<double>> _DefaultPowerRangeMap = new Dictionary<int, Range<double>>()
		    {
				{ 1310, new Range<double>(-40, 13.0) },
				{ 1490, new Range<double>(-50, 13.0) },
				{ 1550, new Range<double>(-50, 26.0) },
				{ 1270, new Range<double>(-40, 13.0) },
				{ 1578, new Range<double>(-50, 13.0) },
			};

        private ObservableCollection<PONThresholdSet> _availableItems;
        private PONThresholdSet _selectedItem;

        private CATActionCommand _newItemCmd;
        private CATActionCommand _duplicateItemCmd;
        private CATActionCommand _editItemCmd;
        private CATActionCommand _deleteItemCmd;

        /// <summary>
        /// Sets confirmed for deletion but not yet removed from the store; CommitChanges drains
        /// this list.
        /// </summary>
        private List<PONThresholdSet> _deletedItems;
        /// <summary>
        /// Set by a confirmed delete; CommitChanges does nothing while it is false.
        /// </summary>
        private bool _shouldCommitChanges = false;
        private IPONThresholdSetPCStore _xmlStore;
        private IMessageBoxService _msgBoxSvc;
        private Func<IPONThresholdSetEditorView> _editorViewResolveFunc;

        public PONThresholdSetsPCSetup(
            IPONThresholdSetPCStore xmlStore, 
            IMessageBoxService msgBoxSvc,
            Func<IPONThresholdSetEditorView> editorViewFunc,
            IEventScope eventScope,
            ILoggerFactory loggerFactory)
            : base(new LocalizedString("PON Threshold Sets"), eventScope, loggerFactory, EventIDs.Window.SoftwareSetupPreviewClosed.FullName(), EventIDs.Window.SoftwareSetupClosed.FullName())
        {
            if (loggerFactory == null)
                loggerFactory = new NullLoggerFactory();
            ILogger commandLogger = loggerFactory.CreateLogger("ThresholdSetsPCSetup.Command");
            this._msgBoxSvc = msgBoxSvc;
            this._editorViewResolveFunc = editorViewFunc;

            this._newItemCmd = new CATActionCommand(this, "NewItem", new Action(NewItemImpl), commandLogger);
            this._duplicateItemCmd = new CATActionCommand(this, "DuplicateItem", new Action(DuplicateItemImpl), commandLogger);
            this._editItemCmd = new CATActionCommand(this, "EditItem", new Action(EditItemImpl), commandLogger);
            this._deleteItemCmd = new CATActionCommand(this, "DeleteItem", new Action(DeleteItemImpl), commandLogger);

            // Duplicate, edit and delete share one evaluator that enables them only while a set is
            // selected. It re-evaluates on SelectedItem change notifications, so the setter must
            // keep raising them.
            var evaluator = new PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () => { return this.SelectedItem != null; };
            evaluator.AddPropertyTrigger(this, "SelectedItem");
            this._duplicateItemCmd.ConfigureCanExecuteStrategy(evaluator);
            this._editItemCmd.ConfigureCanExecuteStrategy(evaluator);
            this._deleteItemCmd.ConfigureCanExecuteStrategy(evaluator);

            this._xmlStore = xmlStore;
            this._deletedItems = new List<PONThresholdSet>();
            this._availableItems = new ObservableCollection<PONThresholdSet>();
            this.AvailableItems = new ReadOnlyObservableCollection<PONThresholdSet>(this._availableItems);
            this.IsLoaded = false;
        }

        #region ISetupGroup Members

        /// <summary>
        /// Guarded by IsLoaded so that reopening the page does not add the stored sets to the list
        /// a second time. After loading, the commands keep the list in step with the store.
        /// </summary>
        public override void Load()
        {
            if (!this.IsLoaded)
            {
                IEnumerable<PONThresholdSet> items = this._xmlStore.GetThresholdSets();
                this._availableItems.AddRange(items);
                this.IsLoaded = true;
            }
        }

        #endregion

        #region IPONThresholdSetsPCSetup Members

        public ReadOnlyObservableCollection<PONThresholdSet> AvailableItems { get; private set; }

        /// <summary>
        /// Notifies only when the value actually changes, and that notification drives command
        /// enabling.
        /// </summary>
        public PONThresholdSet SelectedItem
        {
            get
            {
                return this._selectedItem;
            }
            set
            {
                if (this._selectedItem != value)
                {
                    this._selectedItem = value;
                    this.NotifyPropertyChanged("SelectedItem");
                }
            }
        }

        #endregion

        #region IPONThresholdSetsSetup Members

        public ICATCommand NewItem
        {
            get
            {
                return this._newItemCmd;
            }
        }

        public ICATCommand DuplicateItem
        {
            get
            {
                return this._duplicateItemCmd;
            }
        }

        public ICATCommand EditItem
        {
            get
            {
                return this._editItemCmd;
            }
        }

        public ICATCommand DeleteItem
        {
            get
            {
                return this._deleteItemCmd;
            }
        }

        #endregion

        /// <summary>
        /// Groups existing names by wavelength set so the editor sees which names are used for each
        /// set of wavelengths, and starts the model from the three-wavelength set. On accept, the
        /// set is saved first, any staged deletion with the same name is dropped, and the set is
        /// then added and selected.
        /// </summary>
        private void NewItemImpl()
        {
            var lookup = this._availableItems.ToLookup(
                t => GetWavelengthSet(t),
                t => t.Name);
            PONThresholdSetEditModel editModel = new PONThresholdSetEditModel(WavelengthSet.ThreeLambda.Wavelengths, _DefaultPowerRangeMap, lookup);
            if (this._editorViewResolveFunc().Show(editModel))
            {
                PONThresholdSet newItem = editModel.ToThresholdSet();
                this._xmlStore.SaveThresholdSet(newItem);
                foreach (PONThresholdSet item in (from t in this._deletedItems
                                                  where t.Name == newItem.Name
                                                  select t).ToList())
                    this._deletedItems.Remove(item);
                this._availableItems.Add(newItem);
                this.SelectedItem = newItem;
            }
        }

        private void DuplicateItemImpl()
        {
            if (this.SelectedItem == null)
                return;

            // The names passed to the editor include the source's own name, unlike in
            // EditItemImpl, which removes it. The model is built with true here and with false for
            // editing.
            WavelengthSet waveSet = GetWavelengthSet(this.SelectedItem);
            var names = (from t in this._availableItems
                         where GetWavelengthSet(t) == waveSet
                         select t.Name).ToList();
            PONThresholdSetEditModel editModel = new PONThresholdSetEditModel(this.SelectedItem, _DefaultPowerRangeMap, names, true);
            if (this._editorViewResolveFunc().Show(editModel))
            {
                PONThresholdSet newItem = editModel.ToThresholdSet();
                this._xmlStore.SaveThresholdSet(newItem);
                foreach (PONThresholdSet item in (from t in this._deletedItems
                                                  where t.Name == newItem.Name
                                                  select t).ToList())
                    this._deletedItems.Remove(item);
                this._availableItems.Add(newItem);
                this.SelectedItem = newItem;
            }
        }

        private void EditItemImpl()
        {
            if (this.SelectedItem == null)
                return;

            // Keeps the pre-edit selection so it can be removed from the list once the updated set
            // is added.
            PONThresholdSet oldItem = this.SelectedItem;
            WavelengthSet waveSet = GetWavelengthSet(this.SelectedItem);
            var names = (from t in this._availableItems
                         where GetWavelengthSet(t) == waveSet
                         select t.Name).ToList();
            // The edited set's current name is left out of the names handed to the editor.
            names.Remove(this.SelectedItem.Name);
            PONThresholdSetEditModel editModel = new PONThresholdSetEditModel(this.SelectedItem, _DefaultPowerRangeMap, names, false);
            // Nothing is saved when the editor is cancelled or reports no changes.
            if (this._editorViewResolveFunc().Show(editModel) && editModel.HasChanges)
            {
                PONThresholdSet updatedItem = editModel.ToThresholdSet();
                this._xmlStore.SaveThresholdSet(updatedItem);
                // On a rename, the new set is written before the old one is deleted from the
                // store, and that delete happens at once rather than being staged.
                if (oldItem.Name != updatedItem.Name)
                {
                    this._xmlStore.DeleteThresholdSet(oldItem);
                    foreach (PONThresholdSet item in (from t in this._deletedItems
                                                      where t.Name == updatedItem.Name
                                                      select t).ToList())
                        this._deletedItems.Remove(item);
                }
                // Swapped in both cases so the list holds the object that was saved.
                this._availableItems.Remove(oldItem);
                this._availableItems.Add(updatedItem);
                this.SelectedItem = updatedItem;
            }
        }

        private void DeleteItemImpl()
        {
            if (this.SelectedItem == null)
                return;

            // Asks for confirmation with a localized message containing the set's name. Only Yes
            // stages the deletion, which hides the set from the list without touching the store.
            string warningStr = LocalizationExtensions.Localize("DeleteThresholdSetWarning", new object[]{SelectedItem.Name});
            MessageBoxResponse ret = this._msgBoxSvc.Show(warningStr, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Question);
            if (ret == MessageBoxResponse.Yes)
            {
                this._deletedItems.Add(this.SelectedItem);
                this._availableItems.Remove(this.SelectedItem);
                this._shouldCommitChanges = true;
            }
        }

        /// <summary>
        /// Applies staged deletions to the store in the order they were made, then clears them. If
        /// no delete has been confirmed since the last commit, it does nothing.
        /// </summary>
        public override void CommitChanges()
        {
            if (this._shouldCommitChanges)
            {
                foreach (PONThresholdSet item in this._deletedItems)
                {
                    this._xmlStore.DeleteThresholdSet(item);
                }
                this._deletedItems.Clear();
                this._shouldCommitChanges = false;
            }
        }

        /// <summary>
        /// Builds a WavelengthSet from the wavelengths of a set's thresholds. The grouping in
        /// NewItemImpl and the comparisons in DuplicateItemImpl and EditItemImpl rely on
        /// WavelengthSet equality.
        /// </summary>
        private static WavelengthSet GetWavelengthSet(PONThresholdSet set)
        {
            return new WavelengthSet(from t in set.Thresholds select t.Wavelength);
        }
    }
}
