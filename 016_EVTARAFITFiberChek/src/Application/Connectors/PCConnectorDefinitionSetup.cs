/*
 * Backs the connector definition settings page. It loads definitions from a store into a list
 * sorted by name, with a lookup map by UID, and runs the new, edit, duplicate, delete, import and
 * export commands against them. Loading runs on a pool thread, and the list, map and IsLoaded are
 * then set on the caller's synchronization context. Additions and edits go to the store at once
 * through DoSave. Deletions only wait in a pending list until a later save of a definition with
 * the same name, or CommitChanges, sends them to the store. Each command reports its outcome to
 * the activity monitor as an event with string properties.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.Logging;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System;

namespace EVTARA.FIT.FiberChek.Application.Connectors
{

    /// <summary>
    /// Definition for the Connector Definition setup group.
    /// 
    /// This class represents the view-model for the Connector Definition
    /// setup group. In addition, this class implements the Setup group
    /// command callback method implementations.
    /// </summary>
    public class PCConnectorDefinitionSetup : SetupGroup, IComparer<IConnectorDefinition>
    {

        #region Fields 

        /// <summary>
        /// Source and sink of every persisted definition: read once while loading, and written by
        /// DoSave and CommitChanges.
        /// </summary>
        private IConnectorDefinitionStore _pcStore;
        /// <summary>
        /// Lookup by metadata UID over the same objects held in _connectorsList. It stays null
        /// until the loaded results are applied, so every insert into it depends on loading having
        /// finished.
        /// </summary>
        private IDictionary<Guid, IConnectorDefinition> _connectorsMap;
        /// <summary>
        /// Backing list, kept in name order by the Compare method below. It is exposed read-only
        /// through Connectors, so only this class changes it.
        /// </summary>
        private ObservableCollection<IConnectorDefinition> _connectorsList;
        private IConnectorDefinition _selectedConnector;
        private IMessageBoxService _msgBoxSvc;
        /// <summary>
        /// Called once per New, Edit or Duplicate, so each command gets its own editor view.
        /// </summary>
        private Func<IConnectorDefinitionEditorView> _editorViewFunc;
        private IFileDialogService _fileDialogSvc;
        /// <summary>
        /// Definitions already removed from the list and map but not yet removed from the store.
        /// </summary>
        private List<IConnectorDefinition> _deletedItems;
        /// <summary>
        /// Context captured in Load so that results computed on the pool thread are posted back to
        /// the calling thread; null when Load ran without one.
        /// </summary>
        private SynchronizationContext _loadContext;

        // command members
        private CATActionCommand _newCmd;
        private CATActionCommand _editCmd;
        private CATActionCommand _duplicateCmd;
        private CATActionCommand _deleteCmd;
        private CATActionCommand _importCmd;
        private CATActionCommand _exportCmd;

        #endregion

        #region Constructors
        /// <summary>
        /// Construct a <i>PCConnectorDefinitionSetup</i> with the specified
        /// properties. 
        /// </summary>
        /// <param name="pcStore"></param>
        /// <param name="editorViewFunc"></param>
        /// <param name="fileDialogSvc"></param>
        /// <param name="msgBoxSvc"></param>
        /// <param name="eventScope"></param>
        /// <param name="loggerFactory"></param>
        public PCConnectorDefinitionSetup(IConnectorDefinitionStore pcStore, Func<IConnectorDefinitionEditorView> editorViewFunc, IFileDialogService fileDialogSvc, IMessageBoxService msgBoxSvc,
            IEventScope eventScope, ILoggerFactory loggerFactory) :
            base((LocalizedString)"Connector Definitions", eventScope, loggerFactory,
                EventIDs.Window.SoftwareSetupPreviewClosed.FullName(),
                EventIDs.Window.SoftwareSetupClosed.FullName())
        {
            _pcStore = pcStore;
            _editorViewFunc = editorViewFunc;
            _msgBoxSvc = msgBoxSvc;
            _fileDialogSvc = fileDialogSvc;

            _connectorsList = new ObservableCollection<IConnectorDefinition>();
            // Wraps the same list instance, so later changes to _connectorsList show through
            // Connectors.
            Connectors = new ReadOnlyObservableCollection<IConnectorDefinition>(_connectorsList);
            _deletedItems = new List<IConnectorDefinition>();

            // initialize commands
            _newCmd = new CATActionCommand(this, "New", NewImpl, Logger);
            _editCmd = new CATActionCommand(this, "Edit", EditImpl, Logger);
            _duplicateCmd = new CATActionCommand(this, "Duplicate", DuplicateImpl, Logger);
            _deleteCmd = new CATActionCommand(this, "Delete", DeleteImpl, Logger);
            _importCmd = new CATActionCommand(this, "Import", ImportImpl, Logger);
            _exportCmd = new CATActionCommand(this, "Export", ExportImpl, Logger);

            // set up can-execute evaluator for duplicate/edit/delete/export commands
            var selectedConnectorEval = new PropertyEvaluator<bool> { EvaluateFunction = () => this.SelectedConnector != null };
            // One evaluator is shared by four commands. The trigger re-runs it whenever
            // SelectedConnector raises its change notification, so all four are enabled and
            // disabled together. New and Import get no strategy here and instead return early
            // while not loaded.
            selectedConnectorEval.AddPropertyTrigger(this, "SelectedConnector");
            _duplicateCmd.ConfigureCanExecuteStrategy(selectedConnectorEval);
            _editCmd.ConfigureCanExecuteStrategy(selectedConnectorEval);
            _deleteCmd.ConfigureCanExecuteStrategy(selectedConnectorEval);
            _exportCmd.ConfigureCanExecuteStrategy(selectedConnectorEval);


            // Note: override default behavior to load the data asynchronously
            IsLoaded = false;
        }
        #endregion

        #region Properties
        public ReadOnlyObservableCollection<IConnectorDefinition> Connectors
        {
            get;
            private set;
        }

        public IConnectorDefinition SelectedConnector
        {
            get
            {
                return _selectedConnector;
            }
            set
            {
                // Notifies only when the reference changes; that notification is what re-evaluates
                // the can-execute state of the commands bound to the selection.
                if (_selectedConnector != value)
                {
                    _selectedConnector = value;
                    this.NotifyPropertyChanged("SelectedConnector");
                }
            }
        }

        #endregion

        #region Commands

        public ICATCommand New
        {
            get
            {
                return _newCmd;
            }
        }

        public ICATCommand Duplicate
        {
            get
            {
                return _duplicateCmd;
            }
        }

        public ICATCommand Edit
        {
            get
            {
                return _editCmd;
            }
        }

        public ICATCommand Delete
        {
            get
            {
                return _deleteCmd;
            }
        }

        public ICATCommand Import
        {
            get
            {
                return _importCmd;
            }
        }

        public ICATCommand Export
        {
            get
            {
                return _exportCmd;
            }
        }

        #endregion

        #region Load From Store

        /// <summary>
        /// Returns at once when already loaded. On failure only IsLoading is cleared and IsLoaded
        /// stays false, so a later call tries again.
        /// </summary>
        public override void Load()
        {
            if (!IsLoaded)
            {
                this.IsLoading = true;
                // Loading reads the store on a pool thread; the results and IsLoaded are applied on
                // the calling thread's context afterwards.
                // Until then _connectorsMap is null, so the commands that add to the map must not
                // run before loading completes.
                _loadContext = SynchronizationContext.Current;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        DoLoad();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error loading connector definitions", ex);
                        RunOnLoadContext(() => this.IsLoading = false);
                    }
                });
            }
        }

        /// <summary>
        /// Runs on the pool thread. It builds the sorted edit models and the UID map there and
        /// touches shared state only inside the posted action. ToDictionary throws if two
        /// definitions share a UID, and that exception lands in Load's catch.
        /// </summary>
        private void DoLoad()
        {
            // initialize the list from the workspace
            var items = _pcStore.GetConnectorDefinitions()
                .OrderBy(c => c.Name)
                .Select(c => new ConnectorDefinitionEditModel(c)).ToList();

            // initialize the map for quick-lookup of connector definition by UID
            var map = items.ToDictionary(c => c.Metadata.UID, c => (IConnectorDefinition)c);

            RunOnLoadContext(() =>
            {
                // List, map and both flags are set in one posted action, so code on the load
                // context never sees the map missing while IsLoaded is true.
                _connectorsList.AddRange(items);
                _connectorsMap = map;
                this.IsLoading = false;
                this.IsLoaded = true;
            });
        }

        /// <summary>
        /// With a captured context the action is posted and runs later; without one it runs
        /// immediately on the current pool thread.
        /// </summary>
        private void RunOnLoadContext(Action action)
        {
            if (_loadContext != null)
                _loadContext.Post(s => action(), null);
            else
                action();
        }

        #endregion

        #region Commands Implementation

        /// <summary>
        /// Raised by Import when the file's name matches a listed definition; the handler sets the
        /// resolution on the arguments. With no subscriber, RaiseImportConflict falls back to
        /// Replace.
        /// </summary>
        public event EventHandler<NameConflictEventArgs> ImportConflict;

        /// <summary>
        /// Opens the editor on a fresh model seeded with 12 columns, 1 row and the current names.
        /// If the editor is accepted, the model is inserted in name order, mapped by UID and saved.
        /// Usage is tracked whether or not the editor was accepted.
        /// </summary>
        private void NewImpl()
        {
            if (!this.IsLoaded)
            {
                return;
            }
            // create an editor item populated with default values
            var newItem = new ConnectorDefinitionEditModel(_connectorsList.Select(c => c.Name).ToArray());
            newItem.ColumnCount = 12;
            newItem.RowCount = 1;

            var editor = _editorViewFunc();

            bool wasSaved = false;
            if (editor.Show(newItem))
            {
                newItem.SyncCellsToFibers();

                // save the new item
                _connectorsList.SortedInsert(newItem, this);
                _connectorsMap.Add(newItem.Metadata.UID, newItem);
                this.DoSave(newItem);

                wasSaved = true;
            }

            var eventProps = new Dictionary<string, string>();
            eventProps.Add("name", newItem.Name ?? "(null)");
            eventProps.Add("saved", wasSaved ? "1" : "0");
            eventProps.Add("cols", newItem.ColumnCount.ToInvariantString());
            eventProps.Add("rows", newItem.RowCount.ToInvariantString());
            if (!wasSaved)
            {
                // Syncs even when the editor was cancelled, so the tracked "fibers" property
                // reflects the model's cells; a saved item was already synced above.
                newItem.SyncCellsToFibers();
            }
            // Encodes the fiber flags as a comma list; for example, flags true, false, true become
            // "1,0,1".
            eventProps.Add("fibers", string.Join(",", newItem.Fibers.Select(b => b ? "1" : "0")));
            ActivityMonitor.Instance.TrackEvent("Software Setup", "New Connector Definition", eventProps);
        }

        /// <summary>
        /// Edits a copy of the selection rather than the selection itself, so a cancelled editor
        /// leaves the listed item untouched.
        /// </summary>
        private void EditImpl()
        {
            if (this.SelectedConnector == null)
            {
                return;
            }

            var editModel = new ConnectorDefinitionEditModel(this.SelectedConnector, _connectorsList.Select(c => c.Name).ToArray());
            var editor = _editorViewFunc();

            bool wasSaved = false;

            // Changes are detected by comparing the XML text of the model before and after
            // editing. Identical text means nothing is written and the version stays the same.
            var cdBeforeEdit = ConnectorDefinition.ToXElement((IConnectorDefinition)editModel).ToString();
            string cdAfterEdit = null;

            if (editor.Show(editModel))
            {
                editModel.SyncCellsToFibers();

                cdAfterEdit = ConnectorDefinition.ToXElement((IConnectorDefinition)editModel).ToString();

                // if the connector definition was actually modified then update the version and persist the new (updated) definition 
                if (cdBeforeEdit != cdAfterEdit)
                {
                    // The listed instance is then updated in place through CopyFrom, so the list
                    // and map keep referring to the same object while its contents change.
                    editModel.Metadata.IncrementVersion();
                    ((ConnectorDefinitionEditModel)this.SelectedConnector).CopyFrom(editModel, true);
                    this.DoSave(this.SelectedConnector);
                }

                // Set for any accepted editor, even when nothing changed; the "changed" property
                // tells those cases apart.
                wasSaved = true;
            }

            var eventProps = new Dictionary<string, string>();
            eventProps.Add("name", editModel.Name ?? "(null)");
            eventProps.Add("saved", wasSaved ? "1" : "0");
            var changed = cdBeforeEdit != cdAfterEdit;
            eventProps.Add("changed", changed ? "1" : "0");
            eventProps.Add("cols", editModel.ColumnCount.ToInvariantString());
            eventProps.Add("rows", editModel.RowCount.ToInvariantString());
            eventProps.Add("fibers", string.Join(",", editModel.Fibers.Select(b => b ? "1" : "0")));
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Edit Connector Definition", eventProps);
        }

        /// <summary>
        /// Same flow as NewImpl, but the model starts as a copy of the selection, built by the
        /// duplicating constructor against the current names.
        /// </summary>
        private void DuplicateImpl()
        {
            if (this.SelectedConnector == null)
            {
                return;
            }

            var editModel = new ConnectorDefinitionEditModel(this.SelectedConnector, true, _connectorsList.Select(c => c.Name).ToArray());
            var editor = _editorViewFunc();

            bool wasSaved = false;
            if (editor.Show(editModel))
            {
                editModel.SyncCellsToFibers();

                // add the new connector as a peer of the selected connector
                _connectorsList.SortedInsert(editModel, this);

                // save the new connector to the workspace
                _connectorsMap.Add(editModel.Metadata.UID, editModel);
                this.DoSave(editModel);

                wasSaved = true;
            }

            var eventProps = new Dictionary<string, string>();
            eventProps.Add("name", editModel.Name ?? "(null)");
            eventProps.Add("saved", wasSaved ? "1" : "0");
            eventProps.Add("cols", editModel.ColumnCount.ToInvariantString());
            eventProps.Add("rows", editModel.RowCount.ToInvariantString());
            eventProps.Add("fibers", string.Join(",", editModel.Fibers.Select(b => b ? "1" : "0")));
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Duplicate Connector Definition", eventProps);
        }

        /// <summary>
        /// Removes the confirmed selection from the list and map at once but only queues it for the
        /// store; the store removal happens through DoSave or CommitChanges.
        /// </summary>
        private void DeleteImpl()
        {
            if (this.SelectedConnector == null)
            {
                return;
            }

            var msg = "DeleteConnDefWarning".Localize(this.SelectedConnector.Name);
            // Only an explicit No cancels; any other response goes ahead with the delete.
            if (_msgBoxSvc.Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No) == MessageBoxResponse.No)
                return;

            // Remove from UI
            _deletedItems.Add(this.SelectedConnector);
            _connectorsMap.Remove(this.SelectedConnector.Metadata.UID);
            // The index is taken before removal so the item that moves into the gap can be
            // selected. In A, B, C, deleting B at index 1 leaves A, C and selects C. Deleting the
            // last item leaves the index out of range, and no new selection is made.
            var idx = _connectorsList.IndexOf(this.SelectedConnector);
            _connectorsList.Remove(this.SelectedConnector);

            // select the item that took the place of the deleted item, if any
            if (idx >= 0 && idx < _connectorsList.Count)
            {
                this.SelectedConnector = _connectorsList[idx];
            }

            // Removed from the database put off until page is saved or page is navigated away from or app is closed
        }

        /// <summary>
        /// Writes one definition and, in the same store call, every queued deletion with the same
        /// name. For example, delete "X" and then create a new "X": saving the new one commits the
        /// old "X" removal with it and drops it from the queue.
        /// </summary>
        private void DoSave(IConnectorDefinition connector)
        {
            // get the deletions related to this edit, if any
            var deletes = new List<IConnectorDefinition>();
            // Iterates a snapshot because matching entries are removed from _deletedItems inside
            // the loop, which would otherwise break the enumeration.
            foreach (var d in _deletedItems.ToArray())
            {
                if (connector.Name == d.Name)
                {
                    deletes.Add(d);
                    _deletedItems.Remove(d);
                    TrackDeletedItem(d);
                }
            }

            // save the new connector to the workspace for immediate use
            _pcStore.CommitChanges(new IConnectorDefinition[] { connector }, deletes);
        }

        /// <summary>
        /// Reports a deletion when it is committed to the store, not when the user confirmed it.
        /// </summary>
        private void TrackDeletedItem(IConnectorDefinition connector)
        {
            var eventProps = new Dictionary<string, string>();
            eventProps.Add("name", connector.Name ?? "(null)");
            eventProps.Add("cols", connector.ColumnCount.ToInvariantString());
            eventProps.Add("rows", connector.RowCount.ToInvariantString());
            eventProps.Add("fibers", string.Join(",", connector.Fibers.Select(b => b ? "1" : "0")));
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Delete Connector Definition", eventProps);
        }

        /// <summary>
        /// Reads one .fccon file, builds an edit model from it, resolves a name clash through
        /// ImportConflict, then adds and saves the result. It returns before anything else when not
        /// loaded or when the dialog gives no path.
        /// </summary>
        private void ImportImpl()
        {
            if (!this.IsLoaded)
            {
                return;
            }
            var filepath = _fileDialogSvc.GetOpenFilePath(new FileDialogParams
            {
                Filter = "Connector Definition Files (*.fccon)|*.fccon",
            });

            if (filepath == null)
            {
                return;
            }

            var eventProps = new Dictionary<string, string>();

            // parse the definition from file and validate
            ConnectorDefinitionEditModel newItem = null;
            try
            {
                // DTDs are skipped and no resolver is set, so the reader does not fetch external
                // resources named in the file.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                XDocument inspectionXml;
                using (var reader = XmlReader.Create(filepath, readerSettings))
                {
                    inspectionXml = XDocument.Load(reader);
                }
                var def = ConnectorDefinition.LoadFromXElement(inspectionXml.Root);

                newItem = new ConnectorDefinitionEditModel(def);
            }
            catch (Exception ex)
            {
                // Any read or parse failure ends the import with a logged error, a message box and
                // a "Failed" event; nothing is added.
                Logger.Error(string.Format("Error loading connector definition from file \"{0}\"", filepath), ex);
                // The localized text is joined to the format before formatting, so any {0} inside
                // it also receives the exception message.
                var msg = string.Format("ImportConnDefError".Localize() + "\r\n\r\n{0}", ex.Message);
                _msgBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Error);

                eventProps.Add("result", "Failed");
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Connector Definitions", eventProps);
                return;
            }

            // find existing, if name already exists
            var existingItem = _connectorsList.FirstOrDefault(c => c.Name == newItem.Name);
            if (existingItem != null)
            {
                // resolve duplicate name
                var existingNames = _connectorsList.Select(c => c.Name).ToList();
                // This is only a proposed name, built from the starting number 2 and the existing
                // names; the handler decides whether it is used.
                var fixedName = DuplicateNameFixer.FixSingleName(newItem.Name, 2, existingNames);

                // Zero remaining conflicts are passed, since a single file is imported.
                var resolutionEvtArgs = this.RaiseImportConflict(newItem.Name, fixedName, 0);
                switch (resolutionEvtArgs.Resolution)
                {
                    case NameConflictResolution.Skip:
                    case NameConflictResolution.CancelAll:
                        newItem = null; // signals when we should not save
                        eventProps.Add("result", "Skip");
                        break;

                    case NameConflictResolution.Rename:
                        newItem.Name = fixedName;
                        eventProps.Add("result", "Rename");
                        break;

                    // For Replace, the existing instance is overwritten, versioned and saved here;
                    // newItem is then nulled so the add below is skipped.
                    case NameConflictResolution.Replace:
                        // copy values into existing item so that references remain consistent
                        ((ConnectorDefinitionEditModel)existingItem).CopyFrom(newItem, false);
                        ((ConnectorDefinitionEditModel)existingItem).Metadata.IncrementVersion();

                        this.DoSave(existingItem);
                        newItem = null; // signals when we should not save
                        eventProps.Add("result", "Replace");
                        break;
                }
            }
            else
            {
                eventProps.Add("result", "Success");
            }

            if (newItem != null)
            {
                var namesByUID = _connectorsList.ToDictionary(c => c.Metadata.UID, c => c.Name);
                // If the imported UID is already held by a listed definition under another name,
                // or is empty, the item is rebuilt with the duplicating constructor against the
                // current names and then given back its imported name.
                if ((namesByUID.ContainsKey(newItem.Metadata.UID) && namesByUID[newItem.Metadata.UID] != newItem.Name)
                    || newItem.Metadata.UID == Guid.Empty)
                {
                    var newNonConflictingItem = new ConnectorDefinitionEditModel(newItem, true, namesByUID.Values);
                    newNonConflictingItem.Name = newItem.Name;
                    newItem = newNonConflictingItem;
                }

                // add the item
                _connectorsList.SortedInsert(newItem, this);
                // Dictionary.Add throws if this UID is already a key.
                _connectorsMap.Add(newItem.Metadata.UID, newItem);

                // save the item
                this.DoSave(newItem);
            }

            // Tracked once per import that got this far, with the result set above: Success, Skip
            // or Rename, or Replace.
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Connector Definition", eventProps);
        }

        /// <summary>
        /// Handlers run synchronously and record their choice on the arguments, which are returned.
        /// With no subscriber, the result is Replace with RepeatResolution set.
        /// </summary>
        private NameConflictEventArgs RaiseImportConflict(string fileName, string fileNameRenamed, int remainingConflictCount)
        {
            var args = new NameConflictEventArgs(fileName, fileNameRenamed, remainingConflictCount);

            if (this.ImportConflict != null)
            {
                this.ImportConflict(this, args);
            }
            else
            {
                // default behavior, requires check that "ImportConflict" is always registered
                args.Resolution = NameConflictResolution.Replace;
                args.RepeatResolution = true;
            }

            return args;
        }

        /// <summary>
        /// Writes the selection as XML to the chosen path; FileMode.Create overwrites an existing
        /// file. Errors are logged, shown and tracked as "Failed", and do not propagate.
        /// </summary>
        private void ExportImpl()
        {
            if (this.SelectedConnector == null)
            {
                return;
            }

            var filepath = _fileDialogSvc.GetSaveFilePath(new FileDialogParams
            {
                Filter = "Connector Definition Files (*.fccon)|*.fccon",
                InitialFileName = this.SelectedConnector.Name,
            });

            if (filepath == null)
            {
                return;
            }

            var eventProps = new Dictionary<string, string>();
            try
            {
                // FileShare.Read lets other readers open the file while it is being written.
                using (var fs = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    ConnectorDefinition.SaveToXml(this.SelectedConnector, fs);
                }
                eventProps.Add("result", "Success");
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error exporting connector definition \"{0}\" to path \"{1}\".", this.SelectedConnector.Name, filepath), ex);
                // The name is passed as {0} so the localized text can refer to it; {1} receives
                // the exception message.
                var msg = string.Format("ExportConnDefError".Localize() + "\r\n\r\n{1}", this.SelectedConnector.Name, ex.Message);
                _msgBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Error);

                eventProps.Add("result", "Failed");
            }

            ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Connector Definition", eventProps);

        }

        /// <summary>
        /// Sends the queued deletions to the store in one call, tracking each one first, then
        /// clears the queue so a repeated call writes nothing. Additions and edits were already
        /// saved by DoSave.
        /// </summary>
        public override void CommitChanges()
        {
            // if the setup has already been closed, then changes were already committed
            if (this.IsClosed)
            {
                return;
            }

            if (_deletedItems.Count > 0)
            {
                foreach (var evt in _deletedItems)
                {
                    TrackDeletedItem(evt);
                }
                _pcStore.CommitChanges(Enumerable.Empty<IConnectorDefinition>(), _deletedItems);
                _deletedItems.Clear();
            }
        }

        #endregion

        #region IComparer Implementation

        /// <summary>
        /// Uses the same default string comparer as the OrderBy in DoLoad, so SortedInsert keeps
        /// the order set at load; a null name sorts before any other.
        /// </summary>
        int IComparer<IConnectorDefinition>.Compare(IConnectorDefinition x, IConnectorDefinition y)
        {
            // order by name
            return Comparer<string>.Default.Compare(x.Name, y.Name);
        }

        #endregion
    }
}
