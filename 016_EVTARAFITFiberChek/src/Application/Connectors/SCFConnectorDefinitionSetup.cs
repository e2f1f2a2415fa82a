using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.IO;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Analytics;

using EVTARA.FIT.FiberChek.Connectors;
namespace EVTARA.FIT.FiberChek.Application.Connectors
{
	/// <summary>
	/// A setup group implementation for the Connector Definition SCF setup manager.
	/// </summary>
	public class SCFConnectorDefinitionSetup : SetupGroup, System.ComponentModel.IDataErrorInfo
	{
		#region Constructor

		/// <summary>
		/// Creates a new setup group.
		/// </summary>
		/// <param name="pcStore">The PC-based connector definition store to be managed by this setup group.</param>
		/// <param name="deviceStore">The device-based connector definition store to be managed by this setup group.</param>
		/// <param name="editorViewFunc">A means to create new instances of the connector editor view.</param>
		/// <param name="fileDialogSvc">A service that presents file open/save dialogs from which to retrieve file names.</param>
		/// <param name="msgBoxSvc">A service that presents message boxes.</param>
		/// <param name="eventSvc">An event broker instance. This instance will be used to subscribe to and publish events in this class.</param>
		/// <param name="loggerFactory"> A factory to create a logger for this instance. </param>
		public SCFConnectorDefinitionSetup(IConnectorDefinitionStore pcStore,
										   IConnectorDefinitionStore deviceStore,
										   Func<IConnectorDefinitionEditorView> editorViewFunc,
										   IFileDialogService fileDialogSvc,
										   IMessageBoxService msgBoxSvc,
											IEventScope eventSvc,
											ILoggerFactory loggerFactory)
		: base(new LocalizedString("Connector Definitions"),
				eventSvc,
				loggerFactory,
				EventIDs.Window.DeviceSetupPreviewClosed.FullName(),
				EventIDs.Window.DeviceSetupClosed.FullName())
		{
			_pcStore = pcStore;
			_deviceStore = deviceStore;

			_msgBoxSvc = msgBoxSvc;
			_editorViewFunc = editorViewFunc;
			_fileDialogSvc = fileDialogSvc;
			// The chooser calls back into this class for copies in either direction, so the fields
			// it uses in DoCopyLeft and DoCopyRight must be set before a copy runs.
			_chooser = new ConnectorLeftRightChooser(this);

			_pcDeletedItems = new List<IConnectorDefinition>();
			_deviceDeletedItems = new List<IConnectorDefinition>();

			// build commands
			_newCmd = new CATActionCommand(this, "New", NewImpl, Logger);
			_editCmd = new CATActionCommand(this, "Edit", EditImpl, Logger);
			_duplicateCmd = new CATActionCommand(this, "Duplicate", DuplicateImpl, Logger);
			_deleteCmd = new CATActionCommand(this, "Delete", DeleteImpl, Logger);
			_importCmd = new CATActionCommand(this, "Import", ImportImpl, Logger);
			_exportCmd = new CATActionCommand(this, "Export", ExportImpl, Logger);

			// Configure can-execute logic
			var selectionCheck = new PropertyEvaluator<bool>();
			// Edit, Duplicate, Delete and Export are enabled only while an item is selected in
			// either list.
			selectionCheck.EvaluateFunction = () => _chooser.SelectedItem != null;
			selectionCheck.AddPropertyTrigger(_chooser, MemberHelper.GetMemberName(() => _chooser.SelectedItem));
			_editCmd.ConfigureCanExecuteStrategy(selectionCheck);
			_duplicateCmd.ConfigureCanExecuteStrategy(selectionCheck);
			_deleteCmd.ConfigureCanExecuteStrategy(selectionCheck);
			_exportCmd.ConfigureCanExecuteStrategy(selectionCheck);

			IsLoaded = false;
		}
		#endregion

		#region Properties

		/// <summary>
		/// The chooser object for the left and right lists that are shown on the view.
		/// </summary>
		public ILeftRightChooser<IConnectorDefinition> Chooser { get { return _chooser; } }

		/// <summary>
		/// The New command to create a new connector definition.
		/// </summary>
		public ICATCommand New { get { return _newCmd; } }
		
		/// <summary>
		/// The Edit command to edit the selected connector definition.
		/// </summary>
		public ICATCommand Edit { get { return _editCmd; } }

		/// <summary>
		/// The Duplicate command to duplicate the selected connector definition.
		/// </summary>
		public ICATCommand Duplicate { get { return _duplicateCmd; } }

		/// <summary>
		/// The Delete command to delete the selected connector definition.
		/// </summary>
		public ICATCommand Delete { get { return _deleteCmd; } }

		/// <summary>
		/// The Import command to import a connector definition from a file.
		/// </summary>
		public ICATCommand Import { get { return _importCmd; } }

		/// <summary>
		/// The Export command to export the selected connector definition to file.
		/// </summary>
		public ICATCommand Export { get { return _exportCmd; } }

		#endregion

		#region Events

		/// <summary>
		/// An event raised when a file being imported has a conflict with an existing
		/// connector.
		/// </summary>
		public event EventHandler<NameConflictEventArgs> ImportConflict;
		
		#endregion

		#region SetupGroup overrides

		/// <summary>
		/// Loads the available connector definitions from both data stores.
		/// </summary>
		public override void Load()
		{
			// Load does nothing once a load has finished; use Reload to refresh the lists.
			if (IsLoaded)
				return;

			Reload();
		}

		/// <summary>
		/// Reload or refresh the connector definitions.
		/// </summary>
		private void Reload()
		{
			IsLoading = true;

			// Loading runs on a pool thread. IsLoaded is set only after DoLoad returns, so a Load
			// call during an unfinished load starts a second one.
			ThreadPool.QueueUserWorkItem(_ =>
			{
				DoLoad();
				IsLoading = false;
				IsLoaded = true;
			});
		}

		/// <summary>
		/// Does the processing to load the chooser items and autofill the scf selection objects.
		/// </summary>
		private void DoLoad()
		{
			// load up connector items in left and right lists
			_chooser.ResetCollections(_pcStore.GetConnectorDefinitions().Select(c => new ConnectorDefinitionEditModel(c)),
									  _deviceStore.GetConnectorDefinitions().Select(c => new ConnectorDefinitionEditModel(c)));
		}

		/// <summary>
		/// An override of the connector definition creation logic for the left list; used to account for items
		/// that have been deleted (since the deleted item may have the same name as a new connector definition).
		/// </summary>
		/// <param name="source">The connector definition from the right list being copied over.</param>
		/// <returns>Null if no left connector should be created; the new left connector definition otherwise.</returns>
		private IConnectorDefinition DoCopyLeft(IConnectorDefinition source)
		{
			Logger.Trace("");
			var newConnector = source;
			var existingConnector = _chooser.LeftItems.Where(c => c.Name == newConnector.Name)
			                                .ToArray().FirstOrDefault() as ConnectorDefinitionEditModel;
			if(existingConnector != null)
			{
				// a connector with the same name exists, so prompt the user with an overwrite message.
				string msg = "OverwriteConnDefWarning1".Localize(newConnector.Name);
				if(_msgBoxSvc.Show(msg, MessageBoxResponse.No | MessageBoxResponse.Yes, MessageBoxType.Question) == MessageBoxResponse.Yes)
				{
					existingConnector.CopyFrom(newConnector, false);
					existingConnector.Metadata.IncrementVersion();
					// The PC copy drops the device handle, so the overwritten left item is no
					// longer linked to any device entry.
					existingConnector.AuxInfo.Remove("SCFHandle");
					_hasPCChanges = true;
				}
				// Returning null tells the chooser not to add an item, whether the user overwrote
				// the existing one or declined; a decline leaves the change flags untouched.
				return null;
			}
			// The flag is set before the item exists, so CommitChanges later writes the whole left
			// list, including this copy.
			_hasPCChanges = true;
			var newItem = new ConnectorDefinitionEditModel(newConnector);
			// Two items in one list must not share a UID. When the copied item's UID is already
			// present, a fresh-identity copy is made and the name is set again so the clash is on
			// identity only, not on name.
			if (_chooser.LeftItems.Any(c => c.Metadata.UID == newItem.Metadata.UID))
			{
				newItem = new ConnectorDefinitionEditModel(newItem, true, null) {Name = newItem.Name};
			}
			newItem.AuxInfo.Remove("SCFHandle");	//These objects are disassociated with the device from this point forward
			return newItem;
		}

		/// <summary>
		/// An override of the connector definition creation logic for the right list; used to account for items
		/// that have been deleted (since the deleted item may have the same name as a new connector definition).
		/// </summary>
		/// <param name="source">The connector definition from the left list being copied over.</param>
		/// <returns>Null if no right connector should be created; the new right connector definition otherwise.</returns>
		private IConnectorDefinition DoCopyRight(IConnectorDefinition source)
		{
			Logger.Trace("");
			var newConnector = source;
			var existingConnector = _chooser.RightItems.Where(c => c.Name == newConnector.Name)
			                                .ToArray().FirstOrDefault() as ConnectorDefinitionEditModel;
			if(existingConnector != null)
			{
				// a connector with the same name exists, so prompt the user with an overwrite message.
				string msg = "OverwriteConnDefWarning2".Localize(newConnector.Name);
				if(_msgBoxSvc.Show(msg, MessageBoxResponse.No | MessageBoxResponse.Yes, MessageBoxType.Question) == MessageBoxResponse.Yes)
				{
					// The device handle is read before CopyFrom and put back afterwards, so an
					// overwritten device item stays tied to its existing device entry; a copy with
					// no handle leaves none.
					string scfHandle = existingConnector.AuxInfo.Get("SCFHandle");
					existingConnector.CopyFrom(newConnector, false);
					if(scfHandle != null)
						existingConnector.AuxInfo["SCFHandle"] = scfHandle;
					existingConnector.Metadata.IncrementVersion();
					_hasDeviceChanges = true;
				}
				return null;
			}
			_hasDeviceChanges = true;
			var newItem = new ConnectorDefinitionEditModel(newConnector);
			// Same UID rule as the left list: a UID clash on the device side gets a new identity
			// while keeping the source name.
			if (_chooser.RightItems.Any(c => c.Metadata.UID == newItem.Metadata.UID))
			{
				newItem = new ConnectorDefinitionEditModel(newItem, true, null) { Name = newItem.Name };
			}
			newItem.AuxInfo.Remove("SCFHandle");
			return newItem;
		}

		#endregion

		#region Commands

		private void NewImpl()
		{
			// Create a new connector definition with a default name and just a single row in the connector.
			var newConnector = new ConnectorDefinitionEditModel(_chooser.RightItems.Select(c=>c.Name).ToArray());
			// A new definition starts as one row of 12 columns.
			newConnector.ColumnCount = 12; //use 12 columns for the default.
			newConnector.RowCount = 1;
			var editor = _editorViewFunc();
			bool saved = false;
			if(editor.Show(newConnector))
			{
				newConnector.SyncCellsToFibers();
				DoSaveToDevice(newConnector);
				// The new item is added to the chooser because it was written to the device
				// directly and is not yet in the list.
				AddSavedItem(newConnector, false);
				saved = true;
			}

			var dict = new Dictionary<string, string>();
			dict.Add("name", newConnector.Name ?? "(null)");
			dict.Add("saved", saved ? "1" : "0");
			dict.Add("cols", MiscUtils.ToInvariantString(newConnector.ColumnCount));
			dict.Add("rows", MiscUtils.ToInvariantString(newConnector.RowCount));
			// Cells are synced on cancel too, so the logged fiber list matches what the editor
			// showed.
			if (!saved)
				newConnector.SyncCellsToFibers();
			dict.Add("fibers", string.Join(",", newConnector.Fibers.Select(b => b ? "1" : "0")));
			ActivityMonitor.Instance.TrackEvent("Device Setup", "New Connector Definition", dict);
		}

		private void EditImpl()
		{
			if (_chooser.SelectedItem == null)
				return;

			bool isLeftItem = false;
			string[] rightItemedited = null;
			if (_chooser.SelectedItem == _chooser.LeftSelectedItem)
			{
				//editing a PC item
				isLeftItem = true;
				rightItemedited = _chooser.LeftItems.Select(c => c.Name).ToArray();
			}
			else
			{
				//editing a device item
				isLeftItem = false;
				rightItemedited = _chooser.RightItems.Select(c => c.Name).ToArray();
			}

			var cd = new ConnectorDefinitionEditModel(_chooser.SelectedItem, rightItemedited);
			var editor = _editorViewFunc();
			bool saved = false;
			string oldXml = ConnectorDefinition.ToXElement(cd).ToString();
			string newXml = null;
			if(editor.Show(cd))
			{
				cd.SyncCellsToFibers();
				
				newXml = ConnectorDefinition.ToXElement(cd).ToString();
				// The XML is compared as text, so reopening and closing the editor without real
				// changes neither bumps the version nor writes to a store.
				if (oldXml != newXml)	//If the values really have changed, then do some saving and version incrementing
				{
					cd.Metadata.IncrementVersion();
					((ConnectorDefinitionEditModel)_chooser.SelectedItem).CopyFrom(cd, true); //copy before saving (it's concidered the same object)
					if (isLeftItem)
						DoSaveToPC(_chooser.SelectedItem);
					else
						DoSaveToDevice(_chooser.SelectedItem);
				}
				saved = true;
			}

			var dict = new Dictionary<string, string>();
			dict.Add("name", cd.Name ?? "(null)");
			dict.Add("saved", saved ? "1" : "0");
			var changed = (oldXml != newXml);
			dict.Add("changed", changed ? "1" : "0");
			dict.Add("cols", MiscUtils.ToInvariantString(cd.ColumnCount));
			dict.Add("rows", MiscUtils.ToInvariantString(cd.RowCount));
			dict.Add("fibers", string.Join(",", cd.Fibers.Select(b => b ? "1" : "0")));
			ActivityMonitor.Instance.TrackEvent(isLeftItem ? "Software Setup" : "Device Setup", "Edit Connector Definition", dict);
		}

		private void DuplicateImpl()
		{
			if (_chooser.SelectedItem == null)
				return;

			bool isLeftItem = false;
			string[] rightItemedited = null;
			if (_chooser.SelectedItem == _chooser.LeftSelectedItem)
			{
				//editing a PC item
				isLeftItem = true;
				rightItemedited = _chooser.LeftItems.Select(c => c.Name).ToArray();
			}
			else
			{
				//editing a device item
				isLeftItem = false;
				rightItemedited = _chooser.RightItems.Select(c => c.Name).ToArray();
			}

			var cd = new ConnectorDefinitionEditModel(_chooser.SelectedItem, true, rightItemedited);
			var editor = _editorViewFunc();
			bool saved = false;
			if(editor.Show(cd))
			{
				cd.SyncCellsToFibers();
				if (isLeftItem)
					DoSaveToPC(cd);
				else
					DoSaveToDevice(cd);
				AddSavedItem(cd, isLeftItem);
				saved = true;
			}

			var dict = new Dictionary<string, string>();
			dict.Add("name", cd.Name ?? "(null)");
			dict.Add("saved", saved ? "1" : "0");
			dict.Add("cols", MiscUtils.ToInvariantString(cd.ColumnCount));
			dict.Add("rows", MiscUtils.ToInvariantString(cd.RowCount));
			dict.Add("fibers", string.Join(",", cd.Fibers.Select(b => b ? "1" : "0")));
			ActivityMonitor.Instance.TrackEvent(isLeftItem ? "Software Setup" : "Device Setup", "Duplicate Connector Definition", dict);
		}

		private void DeleteImpl()
		{
			if (_chooser.SelectedItem == null)
				return;

			var msg = "DeleteConnDefWarning".Localize(_chooser.SelectedItem.Name);
			if(_msgBoxSvc.Show(msg, "", MessageBoxResponse.No | MessageBoxResponse.Yes, MessageBoxType.Question) != MessageBoxResponse.Yes)
				return;

			// Deleted items are only queued here. They leave the store when CommitChanges runs, or
			// earlier when a save commits a new item with the same name.
			if (_chooser.SelectedItem == _chooser.LeftSelectedItem)
			{
				_pcDeletedItems.Add(_chooser.SelectedItem);
				_chooser.RemoveLeftItem(_chooser.SelectedItem);
				_hasPCChanges = true;
				return;
			}
			if (_chooser.SelectedItem == _chooser.RightSelectedItem)
			{
				_deviceDeletedItems.Add(_chooser.SelectedItem);
				_chooser.RemoveRightItem(_chooser.SelectedItem);
				_hasDeviceChanges = true;
				return;
			}
		}

		/// <summary>
		/// A flag indicating if device changes have been made
		/// </summary>
		public bool MadeDeviceChanges {  get { return _madeDeviceChanges; } }

		/// <summary>
		/// Saves a connector definition to the PC store, committing any matching deleted items.
		/// </summary>
		private void DoSaveToPC(IConnectorDefinition connector)
		{
			var deletedList = new List<IConnectorDefinition>();
			// The list is iterated over a snapshot because matching items are removed from it
			// inside the loop.
			foreach(var item in _pcDeletedItems.ToArray())
			{
				// A pending delete with the same name is committed in the same store call as the
				// new item, so the store never ends up holding both the old and new definitions
				// under one name. Deletes with other names stay pending until CommitChanges.
				if(connector.Name == item.Name)	//This deleted item matches this new connector, so the deletion is committed along with it
				{
					deletedList.Add(item);
					_pcDeletedItems.Remove(item);
					TrackDeletedItem(item, true);
				}

			}
			_pcStore.CommitChanges(new IConnectorDefinition[] {connector}, deletedList);
		}

		/// <summary>
		/// Saves a connector definition to the device store, committing any matching deleted items.
		/// </summary>
		private void DoSaveToDevice(IConnectorDefinition connector)
		{
			var deletedList = new List<IConnectorDefinition>();
			foreach (var item in _deviceDeletedItems.ToArray())
			{
				if (connector.Name == item.Name)	//This deleted item matches this new connector, so the deletion is committed along with it
				{
					deletedList.Add(item);
					_deviceDeletedItems.Remove(item);
					TrackDeletedItem(item, false);
				}
			}
			_deviceStore.CommitChanges(new IConnectorDefinition[] { connector }, deletedList);
			_madeDeviceChanges = true;
		}

		private void AddSavedItem(IConnectorDefinition item, bool toLeft)
		{
			var left = _chooser.LeftItems.ToList();
			var right = _chooser.RightItems.ToList();
			(toLeft ? left : right).Add(item);
			_chooser.ResetCollections(left, right);
		}

		private void TrackDeletedItem(IConnectorDefinition connector, bool isPCItem)
		{
			var dict = new Dictionary<string, string>();
			dict.Add("name", connector.Name ?? "(null)");
			dict.Add("cols", MiscUtils.ToInvariantString(connector.ColumnCount));
			dict.Add("rows", MiscUtils.ToInvariantString(connector.RowCount));
			dict.Add("fibers", string.Join(",", connector.Fibers.Select(b => b ? "1" : "0")));
			ActivityMonitor.Instance.TrackEvent(isPCItem ? "Software Setup" : "Device Setup", "Delete Connector Definition", dict);
		}

		private void ImportImpl()
		{
			string fileName = _fileDialogSvc.GetOpenFilePath(
				new FileDialogParams()
				{
					Filter = "Connector Definition Files (*.fccon)|*.fccon"
				});
			if(fileName == null)
				return;		//the user cancelled

			var trackParams = new Dictionary<string, string>();

			// open the file, read its XML, load connector definition
			ConnectorDefinitionEditModel impCD = null;

			try
			{
				// DTDs are refused and no external resolver is used, so the file is read only as
				// plain XML.
				var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
				XDocument xDoc;
				using (var reader = XmlReader.Create(fileName, readerSettings))
				{
					xDoc = XDocument.Load(reader);
				}
				var cd = ConnectorDefinition.LoadFromXElement(xDoc.Root);
				impCD = new ConnectorDefinitionEditModel(cd);
			}
			catch (Exception ex)
			{
				Logger.Error(string.Format("Error loading connector definition from file \"{0}\"", fileName), ex);
				string msg = string.Format("ImportConnDefError".Localize() + "\r\n\r\n{0}", ex.Message);
				_msgBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Error);
				trackParams.Add("result", "Failed");
				ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Connector Definitions", trackParams);
				return;
			}

			// check for name conflict
			var matchingLeftDef = _chooser.LeftItems.FirstOrDefault(c => c.Name == impCD.Name);
			if(matchingLeftDef != null)
			{
				var leftNames = _chooser.LeftItems.Select(c => c.Name).ToList();

				// The replacement name is built from the PC names only, since imports always go to
				// the PC store.
				string replacementName = DuplicateNameFixer.FixSingleName(impCD.Name, 2, leftNames);
				var evt = RaiseImportConflict(impCD.Name, replacementName, 0);
				switch(evt.Resolution)
				{
					case NameConflictResolution.Skip:
					// Cancel-all is handled like Skip because only one file is imported at a time.
					case NameConflictResolution.CancelAll:
						impCD = null;
						trackParams.Add("result", "Skip");
						break;

					case NameConflictResolution.Rename:
						impCD.Name = replacementName;
						trackParams.Add("result", "Rename");
						break;

					// Replace writes into the existing PC item so it keeps its identity, then
					// bumps its version and saves it straight away.
					case NameConflictResolution.Replace:
						((ConnectorDefinitionEditModel)matchingLeftDef).CopyFrom(impCD, false);
						((ConnectorDefinitionEditModel)matchingLeftDef).Metadata.IncrementVersion();
						DoSaveToPC(matchingLeftDef);
						impCD = null;
						trackParams.Add("result", "Replace");
						break;
				}
			}
			else
			{
				trackParams.Add("result", "Success");
			}

			// save connector info to PC data file if the import hasn't been canceled
			if(impCD != null)
			{
				// ToDictionary throws if two left items share a UID, so the left list is expected
				// to keep UIDs unique.
				var ccLookup = _chooser.LeftItems.ToDictionary(c => c.Metadata.UID, c => c.Name);
				// A new identity is given when the imported UID belongs to a differently named PC
				// item, or when the file carried no UID; a UID matching an item of the same name
				// is kept.
				if((ccLookup.ContainsKey(impCD.Metadata.UID) && ccLookup[impCD.Metadata.UID] != impCD.Name) ||
					impCD.Metadata.UID == Guid.Empty)
				{
					// Name is set again after the identity copy so the name chosen for the import
					// (possibly the renamed one) is kept.
					impCD = new ConnectorDefinitionEditModel(impCD, true, null) { Name = impCD.Name };
				}
				DoSaveToPC(impCD);
				AddSavedItem(impCD, true);
			}
			ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Connector Definition", trackParams);
		}

		private NameConflictEventArgs RaiseImportConflict(string fileName, string renamedFile, int remainingConflictCount)
		{
			var evt = new NameConflictEventArgs(fileName, renamedFile, remainingConflictCount);
			if (ImportConflict != null)
				ImportConflict(this, evt);
			else
			{
				// With no handler attached, a conflict is settled as Replace for this and any
				// later conflicts, so an import never stops without a handler to ask.
				evt.Resolution = NameConflictResolution.Replace;
				evt.RepeatResolution = true;
			}
			return evt;
		}

		private void ExportImpl()
		{
			if (_chooser.SelectedItem == null)
				return;

			bool isLeftItem = false;
			if (_chooser.SelectedItem == _chooser.LeftSelectedItem)
			{
				//editing a PC item
				isLeftItem = true;
			}
			else
			{
				//editing a device item
				isLeftItem = false;
			}

			var deviceDef = _chooser.SelectedItem;

			string fileName = _fileDialogSvc.GetSaveFilePath(
				new FileDialogParams()
				{
					Filter = "Connector Definition Files (*.fccon)|*.fccon",
					InitialFileName = deviceDef.Name
				});
			if(fileName == null)
				return;

			var trackParams = new Dictionary<string, string>();

			// open/create file, write connector definition XML out
			try
			{
				// FileMode.Create replaces any existing file with this name.
				using (var file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
				{
					ConnectorDefinition.SaveToXml(deviceDef, file);
				}
				trackParams.Add("result", "Success");
			}
			catch (Exception ex)
			{
				Logger.Error(string.Format("Error exporting connector definition \"{0}\" to path \"{1}\".", deviceDef.Name, fileName), ex);
				// The format takes the name as {0} and the message as {1}, so the localized text
				// may refer to the name.
				string msg = string.Format("ExportConnDefError".Localize() + "\r\n\r\n{1}", deviceDef.Name, ex.Message);
				_msgBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Error);
				trackParams.Add("result", "Failed");
			}
			ActivityMonitor.Instance.TrackEvent(isLeftItem ? "Software Setup" : "Device Setup", "Export Connector Definition", trackParams);
		}
		#endregion

		#region SetupGroup Overrides

		/// <summary>
		/// Overridden. Executes the logic needed to save changes made in the setup group.
		/// </summary>
		public override void CommitChanges()
		{
			// Changes are not written once the group is closed.
			if (IsClosed)
				return;

			if (_hasPCChanges)	//save possibly updated connector values to the PC
			{
				// Deletes are logged when they are committed, not when the user deletes them.
				foreach (var ct in _pcDeletedItems) { TrackDeletedItem(ct, true); }
				// Every left item is written, not just changed ones, along with all pending PC
				// deletes.
				_pcStore.CommitChanges(_chooser.LeftItems, _pcDeletedItems);
			}

			if (_hasDeviceChanges)	//save possibly updated connector values to the device
			{
				foreach (var ct in _deviceDeletedItems) { TrackDeletedItem(ct, false); }
				_deviceStore.CommitChanges(_chooser.RightItems, _deviceDeletedItems);
				_madeDeviceChanges = true;
			}
		}

		#endregion

		#region IDataErrorInfo Members

		string System.ComponentModel.IDataErrorInfo.this[string columnName]
		{
			get { return null; }
		}

		string System.ComponentModel.IDataErrorInfo.Error
		{
			get
			{
				//This is an error check trigger that is only concered with the right list being empty
				if (Chooser.RightItems.Count == 0) // Check the amount of right list connectors not left list count that has the potential to be a zero on start up
					return "ZeroConnDefsError".Localize();
				return null;
			}
		}
		#endregion

		#region Nested Class: ConnectorLeftRightChooser

		/// <summary>
		/// A LeftRightChooser implementation for the connector definition setup.
		/// </summary>
		private class ConnectorLeftRightChooser : LeftRightChooser<IConnectorDefinition>, IComparer<IConnectorDefinition>
		{
			private SCFConnectorDefinitionSetup _parent;

			/// <summary>
			/// The constructor
			/// </summary>
			/// <param name="parent">the parent class for this copier</param>
			public ConnectorLeftRightChooser(SCFConnectorDefinitionSetup parent)
				:base(null, null, ReferenceEqualityComparer<IConnectorDefinition>.Instance)
			{
				_parent = parent;
				EnableAutoSort = true;	//sort the lists on add/change
				_sortComparer = this;

				//copying is supported in both directions
				_copyLeftCommand.IsSupportedStrategy.BaseValue = true;
				_copyRightCommand.IsSupportedStrategy.BaseValue = true;
			}

			/// <summary>
			/// Overridden. Produces the correct Connector definition for copying to the left list
			/// </summary>
			/// <remarks>
			/// This override provides a separate "Copy To Left" implementation in the parent setup class
			/// </remarks>
			/// <param name="source">the source object.</param>
			/// <returns>the copy object.</returns>
			protected override IConnectorDefinition DoCopyLeft(IConnectorDefinition source)
			{
				return _parent.DoCopyLeft(source);
			}

			/// <summary>
			/// Overridden. Produces the correct Connector definition for copying to the right list
			/// </summary>
			/// <remarks>
			/// This override provides a separate "Copy To Right" implementation in the parent setup class
			/// </remarks>
			/// <param name="source">the source object.</param>
			/// <returns>the copy object.</returns>
			protected override IConnectorDefinition DoCopyRight(IConnectorDefinition source)
			{
				return _parent.DoCopyRight(source);
			}
			#region IComparer<ConnectorDefinition> Members

			/// <summary>
			/// Overridden. See the IComparer interface for the functionality and return values.
			/// </summary>
			/// <param name="x">The first item.</param>
			/// <param name="y">The second item.</param>
			/// <returns>See the IComparer interface for the functionality and return values.</returns>
			public int Compare(IConnectorDefinition x, IConnectorDefinition y)
			{
				// Sorting is by name with the current culture, and a null name on x throws.
				return x.Name.CompareTo(y.Name);
			}

			#endregion
		}
		#endregion

		#region Member variables

		private IConnectorDefinitionStore _pcStore;
		private IConnectorDefinitionStore _deviceStore;
		private IMessageBoxService _msgBoxSvc;
		private IFileDialogService _fileDialogSvc;
		private Func<IConnectorDefinitionEditorView> _editorViewFunc;
		private ConnectorLeftRightChooser _chooser;
		private List<IConnectorDefinition> _pcDeletedItems;
		private List<IConnectorDefinition> _deviceDeletedItems;

		private bool _hasPCChanges;
		private bool _hasDeviceChanges;
		private bool _madeDeviceChanges;

		// shared commands
		CATActionCommand _newCmd;
		CATActionCommand _editCmd;
		CATActionCommand _duplicateCmd;
		CATActionCommand _deleteCmd;
		CATActionCommand _importCmd;
		CATActionCommand _exportCmd;
		#endregion
	}
}
