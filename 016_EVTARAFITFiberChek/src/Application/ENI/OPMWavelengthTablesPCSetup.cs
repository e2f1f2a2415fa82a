using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.ENI;
using EVTARA.FIT.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Lists saved OPM wavelength tables and handles create, duplicate, edit and delete. New and
    /// edited tables are saved at once, while deletes wait until the setup is committed.
    /// </summary>
    public class OPMWavelengthTablesPCSetup : SetupGroup, IOPMWavelengthTablesPCSetup
    {
        #region Private Fields

        protected IMessageBoxService _msgBoxSvc;
        protected IOPMWavelengthTableStore _xmlStore;
        protected Func<IOPMWavelengthTableEditorView> _editorViewResolveFunc;

        protected ObservableCollection<OPMWavelengthTable> _availableItems;
        protected OPMWavelengthTable _selectedItem;

        protected CATActionCommand _newPCItemCmd;
        protected CATActionCommand _duplicatePCItemCmd;
        protected CATActionCommand _editPCItemCmd;
        protected CATActionCommand _deletePCItemCmd;

        /// <summary>
        /// Track deleted wavelength tables so they aren't actually deleted until this setup is committed...
        /// Also, with the way these collections work, it is important to maintain a "working" list of tables...
        /// </summary>
        protected List<OPMWavelengthTable> _deletedItems;

        #endregion


        /// <summary>
        /// Initializes new instance
        /// </summary>
        public OPMWavelengthTablesPCSetup(IOPMWavelengthTableStore xmlStore, IMessageBoxService msgBoxSvc, Func<IOPMWavelengthTableEditorView> editorViewFunc, 
                                            EVTARA.FIT.Applications.Events.IEventScope eventScope, ILoggerFactory loggerFactory)
            : base((LocalizedString)"OPM Wavelength Tables", eventScope, loggerFactory,
            MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _xmlStore = xmlStore;
            _msgBoxSvc = msgBoxSvc;
            _editorViewResolveFunc = editorViewFunc;
            // Falls back to a logger that does nothing, so the commands always get a logger.
            if (loggerFactory == null) { loggerFactory = new NullLoggerFactory(); }
            ILogger commandLogger = loggerFactory.CreateLogger("OPMWavelengthTablesPCSetup.Command");

            _newPCItemCmd = new CATActionCommand(this, "NewPCItem", NewPCItemImpl, commandLogger);
            _duplicatePCItemCmd = new CATActionCommand(this, "DuplicatePCItem", DuplicatePCItemImpl, commandLogger);
            _editPCItemCmd = new CATActionCommand(this, "EditPCItem", EditPCItemImpl, commandLogger);
            _deletePCItemCmd = new CATActionCommand(this, "DeletePCItem", DeletePCItemImpl, commandLogger);

            PropertyEvaluator<bool> canExecute = new PropertyEvaluator<bool>();
            // One evaluator drives duplicate, edit and delete. All three turn on and off with the
            // selection, and New stays available.
            canExecute.EvaluateFunction = () => { return this.SelectedPCItem != null; };
            canExecute.AddPropertyTrigger(this, "SelectedPCItem");
            _duplicatePCItemCmd.ConfigureCanExecuteStrategy(canExecute);
            _editPCItemCmd.ConfigureCanExecuteStrategy(canExecute);
            _deletePCItemCmd.ConfigureCanExecuteStrategy(canExecute);

            this.IsLoaded = false;

            this._deletedItems = new List<OPMWavelengthTable>();
            _availableItems = new ObservableCollection<OPMWavelengthTable>();
            AvailablePCItems = new ReadOnlyObservableCollection<OPMWavelengthTable>(_availableItems);
        }

        #region Load Implementation

        public override void Load()
        {
            // Guards against loading twice, which would repeat every stored table in the list.
            if (this.IsLoaded) { return; }

            this.IsLoading = true;

            IEnumerable<OPMWavelengthTable> items = _xmlStore.GetItems();
            _availableItems.AddRange(items);

            this.IsLoading = false;
            this.IsLoaded = true;
        }

        #endregion

        #region IPCAPISetup Implementation

        /// <summary>
        /// Gets the collection of available PC API Items
        /// </summary>
        public ReadOnlyObservableCollection<OPMWavelengthTable> AvailablePCItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the selected PC API Item
        /// </summary>
        public OPMWavelengthTable SelectedPCItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    NotifyPropertyChanged("SelectedPCItem");
                }
            }
        }

        /// <summary>
        /// Gets the command to, well, you know...
        /// </summary>
        public ICATCommand NewPCItem
        {
            get { return _newPCItemCmd; }
        }

        /// <summary>
        /// Gets the duplication command
        /// </summary>
        public ICATCommand DuplicatePCItem
        {
            get { return _duplicatePCItemCmd; }
        }

        /// <summary>
        /// Gets the command to edit the selected item
        /// </summary>
        public ICATCommand EditPCItem
        {
            get { return _editPCItemCmd; }
        }

        /// <summary>
        /// Gets the command to delete the selected item
        /// </summary>
        public ICATCommand DeletePCItem
        {
            get { return _deletePCItemCmd; }
        }

        /// <summary>
        /// Commit Changes to this Setup View Model
        /// </summary>
        public override void CommitChanges()
        {
            foreach (OPMWavelengthTable item in _deletedItems)
            {
                // Deletes by name. If a later create or edit reused a name, the save removes that
                // name from this list first, so the new table survives the commit.
                _xmlStore.DeleteItem(item.Name);
            }
        }

        #endregion

        #region Wavelength Validation

        /// <summary>
        /// The wavelength is limited to 800 to 1700, and both reference and limit to -85 to 27.
        /// Derived classes can change this through the virtual properties.
        /// </summary>
        private static Range<int> _DefaultWavelengthRange = new Range<int>(800, 1700);
        private static Range<double> _DefaultPowerRange = new Range<double>(-85, 27);
        protected virtual Range<int> ValidWavelengthRange
        {
            get { return _DefaultWavelengthRange; }
        }

        protected virtual Range<double> ValidPowerRange
        {
            get { return _DefaultPowerRange; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// New command execution impl
        /// </summary>
        private void NewPCItemImpl()
        {
            // The query runs when the edit model copies it into a list, which happens before the
            // dialog opens.
            IEnumerable<string> existingNames = _availableItems.Select(t => t.Name);

            OPMWavelengthTableEditModel editModel = new OPMWavelengthTableEditModel(null, existingNames, false, ValidWavelengthRange, ValidPowerRange);

            // start off with one power level
            editModel.AddWavelength();

            IOPMWavelengthTableEditorView view = _editorViewResolveFunc();
            if (view.Show(editModel))
            {
                // user selected OK
                OPMWavelengthTable newItem = editModel.ToWavelengthTable();

                // Saved to the store at once, even before commit. Only deletes wait.
                _xmlStore.SaveItem(newItem);
                // A deleted table with the same name is taken off the pending list so the commit
                // does not delete the new save.
                _deletedItems.RemoveAll(t => t.Name == newItem.Name);
                _availableItems.Add(newItem);
                this.SelectedPCItem = newItem; // will ensure the new item is visible
            }
        }

        /// <summary>
        /// Duplicate command execution impl
        /// </summary>
        private void DuplicatePCItemImpl()
        {
            if (SelectedPCItem == null) { return; }

            IEnumerable<string> existingNames = _availableItems.Select(t => t.Name);
            OPMWavelengthTableEditModel editModel = new OPMWavelengthTableEditModel(SelectedPCItem, existingNames, true, ValidWavelengthRange, ValidPowerRange);

            IOPMWavelengthTableEditorView view = _editorViewResolveFunc();
            if (view.Show(editModel))
            {
                OPMWavelengthTable newItem = editModel.ToWavelengthTable();

                _xmlStore.SaveItem(newItem);
                _deletedItems.RemoveAll(t => t.Name == newItem.Name);
                _availableItems.Add(newItem);
                // Selects the copy through the property, like the New and Edit commands.
                this.SelectedPCItem = newItem; // will ensure the new item is visible
            }
        }

        /// <summary>
        /// Edit command execution impl
        /// </summary>
        private void EditPCItemImpl()
        {
            if (this.SelectedPCItem == null) { return; }

            OPMWavelengthTable origItem = SelectedPCItem;
            // The table's own name is left out so keeping its name is not flagged as a duplicate.
            IEnumerable<string> existingNames = _availableItems.Select(t => t.Name).Except(SelectedPCItem.Name);
            OPMWavelengthTableEditModel editModel = new OPMWavelengthTableEditModel(SelectedPCItem, existingNames, false, ValidWavelengthRange, ValidPowerRange);

            IOPMWavelengthTableEditorView view = _editorViewResolveFunc();
            if (view.Show(editModel))
            {
                OPMWavelengthTable updatedItem = editModel.ToWavelengthTable();

                _xmlStore.SaveItem(updatedItem);
                if (origItem.Name != updatedItem.Name) // name could have changed...
                {
                    // The old name is removed from the store at once, since the save went under
                    // the new name.
                    _xmlStore.DeleteItem(origItem.Name);

                    // also remove an item from the _deletedItem collection so it's not removed upon committing the changes...
                    foreach (OPMWavelengthTable item in _deletedItems.Where(t => t.Name == updatedItem.Name).ToList())
                    {
                        _deletedItems.Remove(item);
                    }
                }
                // Even an unchanged table is removed and added again, so it moves to the end of
                // the list.
                _availableItems.Remove(origItem);
                _availableItems.Add(updatedItem);

                this.SelectedPCItem = updatedItem; // will ensure the updated item is visible
            }
        }

        /// <summary>
        /// Delete command executionimpl
        /// </summary>
        private void DeletePCItemImpl()
        {
            if (this.SelectedPCItem == null) { return; }

            // if the user wants to do it
            string msg = "DeleteOPMWaveTableWarning".Localize(SelectedPCItem.Name);
            // Nothing happens unless the user answers Yes.
            if(_msgBoxSvc.Show(msg, MessageBoxResponse.YesNo, MessageBoxType.Question) == MessageBoxResponse.Yes)
            {
                // Only queued here. The store removes the table in CommitChanges, and this list is
                // not cleared afterwards.
                _deletedItems.Add(this.SelectedPCItem);
                _availableItems.Remove(this.SelectedPCItem); // remove it from the view model
            }
        }

        #endregion

    }
}
