/*
 * Manages PON threshold sets shown in two lists. The left list holds sets from the PC's XML store,
 * limited to those whose wavelengths match the device. The right list holds sets read from the
 * device store. Load fills both lists once and records the device names. New, duplicate and edit
 * write to a store straight away, while deletes and left/right copies only change the lists and
 * raise a flag. CommitChanges then compares the right list with the names recorded at Load, and
 * rewrites the PC store from the left list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.ENI;

using CATActionCommand = EVTARA.FIT.Applications.Commanding.CATActionCommand;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
	public class PONThresholdSetsDeviceSetup : SetupGroup, IPONThresholdSetsDeviceSetup
	{
		private IPONThresholdSetDeviceStore _deviceStore;
		private LeftRightChooser<PONThresholdSet> _chooser;
		private CATActionCommand _newItemCmd;
		private CATActionCommand _duplicateItemCmd;
		private CATActionCommand _editItemCmd;
		private CATActionCommand _deleteItemCmd;
		/// <summary>
		/// Set only by a confirmed delete or an accepted copy. CommitChanges writes nothing while
		/// it is false.
		/// </summary>
		private bool _shouldCommitChanges;
		private PONThresholdSetXmlStore _xmlStore;
		private IMessageBoxService _msgBoxSvc;
		private Func<IPONThresholdSetEditorView> _editorViewResolveFunc;
		/// <summary>
		/// Names of right-side sets that were replaced by a copy with the same name. The name diff
		/// in CommitChanges cannot see such a replacement, so these names are saved again
		/// explicitly.
		/// </summary>
		private ISet<string> _rightPendingOverwrite;
		private int[] _supportedWavelengthInts;
		/// <summary>
		/// Snapshot of device set names taken in Load. CommitChanges treats right-list names
		/// outside it as added and names inside it but no longer listed as removed.
		/// </summary>
		private string[] _initialNames;

		public PONThresholdSetsDeviceSetup(IPONThresholdSetDeviceStore deviceStore, PONThresholdSetXmlStore xmlStore, Func<IPONThresholdSetEditorView> editorViewFunc, IMessageBoxService msgBoxSvc, EVTARA.FIT.Applications.Events.IEventScope eventScope, EVTARA.FIT.Logging.ILoggerFactory loggerFactory)
			: base((LocalizedString)"PON Threshold Sets", eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
		{
			_deviceStore = deviceStore;

			// The fallback applies only to the command logger. The base constructor has already
			// received the original argument.
			if (loggerFactory == null)
				loggerFactory = new EVTARA.FIT.Logging.NullLoggerFactory();
			EVTARA.FIT.Logging.ILogger commandLogger = loggerFactory.CreateLogger("ThresholdSetsDeviceSetup.Command");

			_msgBoxSvc = msgBoxSvc;
			_editorViewResolveFunc = editorViewFunc;
			_rightPendingOverwrite = new HashSet<string>();

			_chooser = new PONThresholdSetChooser(this);
			// Re-raises the chooser's SelectedItem change under this object's own SelectedItem
			// property. The command evaluators below listen to that property, so without this
			// relay the commands would never re-evaluate.
			_chooser.PropertyChanged += (o, e) =>
				{
					if (e.PropertyName == "SelectedItem")
						NotifyPropertyChanged("SelectedItem");
				};
			
			_newItemCmd = new CATActionCommand(this, "NewItem", NewItemImpl, commandLogger);
			_duplicateItemCmd = new CATActionCommand(this, "DuplicateItem", DuplicateItemImpl, commandLogger);
			_editItemCmd = new CATActionCommand(this, "EditItem", EditItemImpl, commandLogger);
			_deleteItemCmd = new CATActionCommand(this, "DeleteItem", DeleteItemImpl, commandLogger);

			PropertyEvaluator<bool> eval = new PropertyEvaluator<bool>();
			eval.EvaluateFunction = () => { return SelectedItem != null; };
			eval.AddPropertyTrigger(this, "SelectedItem");
			_duplicateItemCmd.ConfigureCanExecuteStrategy(eval);
			_editItemCmd.ConfigureCanExecuteStrategy(eval);

			eval = new PropertyEvaluator<bool>();
			// Delete is disabled when the right-side selection is named "default". Otherwise it
			// follows whether anything is selected. The trigger is only SelectedItem, so the
			// result is recomputed only when the selection changes.
			eval.EvaluateFunction = () => { return _chooser.RightSelectedItem == null || _chooser.RightSelectedItem.Name != "default" ? SelectedItem != null : false; };
			eval.AddPropertyTrigger(this, "SelectedItem");
			_deleteItemCmd.ConfigureCanExecuteStrategy(eval);

			_xmlStore = xmlStore;
			IsLoaded = false;

			// Cached once here and reused by Load, by every command and by CommitChanges as the
			// device's wavelength set.
			_supportedWavelengthInts = _deviceStore.SupportedWavelengthInfos.Select(w => w.Wavelength).ToArray();
			WavelengthSet = new ENI.WavelengthSet(_supportedWavelengthInts);
		}

		public override void Load()
		{
			// Later calls do nothing, so the lists and the _initialNames snapshot are taken only
			// on the first Load.
			if (!IsLoaded)
			{
				IsLoading = true;

				PseudoWaitHandle.RunAndWait(() =>
					{
						// Filter threshold sets based on supported wavelengths of a device.
						Func<PONThresholdSet, bool> filterPCSets = (s) =>
							{
								// A PC set is shown only when its wavelengths, compared as sets,
								// equal the device's supported wavelengths. A set covering only
								// part of the device's wavelengths is left out.
								return s.Thresholds.Select(t => t.Wavelength).SetEquals(_supportedWavelengthInts);
							};

						IEnumerable<PONThresholdSet> pcSets = _xmlStore.GetThresholdSets().Where(filterPCSets);

						IEnumerable<PONThresholdSet> deviceSets = _deviceStore.GetThresholdSets();

						// Taken before the chooser is filled, so the snapshot reflects the device
						// exactly as read.
						_initialNames = deviceSets.Select(t => t.Name).ToArray();

						_chooser.ResetCollections(pcSets, deviceSets);
					});

				IsLoading = false;
				IsLoaded = true;
			}
		}

		public WavelengthSet WavelengthSet { get; private set; }

		public ILeftRightChooser<PONThresholdSet> Chooser
		{
			get { return _chooser; }
		}

		public PONThresholdSet SelectedItem
		{
			get { return _chooser.SelectedItem; }
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand NewItem
		{
			get { return _newItemCmd; }
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand DuplicateItem
		{
			get { return _duplicateItemCmd; }
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand EditItem
		{
			get { return _editItemCmd; }
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand DeleteItem
		{
			get { return _deleteItemCmd; }
		}

		private void NewItemImpl()
		{
			// Maps each supported wavelength to its power range so the editor model can check
			// thresholds against it.
			var validWavelengths = _deviceStore.SupportedWavelengthInfos.ToDictionary(w => w.Wavelength, w => w.PowerRange);
			var existingNames = _chooser.RightItems.Select(t => t.Name).ToList();

			// Names come from the right list only, because a new set always goes to the device.
			var model = new PONThresholdSetEditModel(_supportedWavelengthInts, validWavelengths, existingNames, false);
			if (_editorViewResolveFunc().Show(model))
			{
				PONThresholdSet newSet = model.ToThresholdSet();
				// Written to the device immediately rather than at commit. It also goes into the
				// right list, so the later name diff sees it as already present.
				_deviceStore.SaveThresholdSet(newSet);
				_chooser.AddRightItem(newSet);
				_chooser.RightSelectedItem = newSet;
			}
		}

		private void DuplicateItemImpl()
		{
			if (SelectedItem == null)
				return;

			IList<string> existingNames;
			// The active side is found by comparing the selection with the left selection.
			// Anything else is treated as the right side.
			if (SelectedItem == Chooser.LeftSelectedItem)
				existingNames = _chooser.LeftItems.Select(t => t.Name).ToList();
			else
				existingNames = _chooser.RightItems.Select(t => t.Name).ToList();

			var validWavelengths = _deviceStore.SupportedWavelengthInfos.ToDictionary(w => w.Wavelength, w => w.PowerRange);
			// The name list still contains the source's own name, so the copy cannot keep it
			// unchanged.
			var model = new PONThresholdSetEditModel(SelectedItem, validWavelengths, existingNames, true);
			if (_editorViewResolveFunc().Show(model))
			{
				PONThresholdSet newSet = model.ToThresholdSet();
				// The copy is saved to the same store it came from, added to that list and
				// selected.
				if (SelectedItem == Chooser.LeftSelectedItem)
				{
					_xmlStore.SaveThresholdSet(newSet);
					_chooser.AddLeftItem(newSet);
					_chooser.LeftSelectedItem = newSet;
				}
				else
				{
					_deviceStore.SaveThresholdSet(newSet);
					_chooser.AddRightItem(newSet);
					_chooser.RightSelectedItem = newSet;
				}
			}
		}

		private void EditItemImpl()
		{
			if (SelectedItem == null)
				return;

			var oriSet = SelectedItem;
			IList<string> existingNames;
			if (SelectedItem == Chooser.LeftSelectedItem)
				existingNames = _chooser.LeftItems.Select(t => t.Name).ToList();
			else
				existingNames = _chooser.RightItems.Select(t => t.Name).ToList();
			// The edited set's own name is removed from the taken names, so it may keep its name
			// while still avoiding its neighbours' names.
			existingNames.Remove(SelectedItem.Name);

			var validWavelengths = _deviceStore.SupportedWavelengthInfos.ToDictionary(w => w.Wavelength, w => w.PowerRange);
			var model = new PONThresholdSetEditModel(SelectedItem, validWavelengths, existingNames, false);
			// A cancelled editor, or one closed with no changes, leaves stores and lists
			// untouched.
			if (_editorViewResolveFunc().Show(model) && model.HasChanges)
			{
				PONThresholdSet newSet = model.ToThresholdSet();
				if (SelectedItem == Chooser.LeftSelectedItem)
				{
					// The new set is saved before the old name is deleted, so the set is never
					// missing from the store. The delete runs only on a rename, since saving under
					// the same name already replaces it.
					_xmlStore.SaveThresholdSet(newSet);
					if (oriSet.Name != newSet.Name)
						_xmlStore.DeleteThresholdSet(oriSet);

					List<PONThresholdSet> leftSets = _chooser.LeftItems.ToList();
					leftSets.Remove(oriSet);
					leftSets.Add(newSet);
					// The list is rebuilt with the edited set in place of the original and then
					// reselected, since the new set is a different object.
					_chooser.ResetCollections(leftSets, _chooser.RightItems);
					_chooser.LeftSelectedItem = newSet;
				}
				else
				{
					_deviceStore.SaveThresholdSet(newSet);
					if (oriSet.Name != newSet.Name)
					{
						_deviceStore.DeleteThresholdSet(oriSet.Name);
					}

					List<PONThresholdSet> rightSets = _chooser.RightItems.ToList();
					rightSets.Remove(oriSet);
					rightSets.Add(newSet);
					_chooser.ResetCollections(_chooser.LeftItems, rightSets);
					_chooser.RightSelectedItem = newSet;
				}
			}
		}

		private void DeleteItemImpl()
		{
			if (SelectedItem == null)
				return;

			string msg = "DeleteThresholdSetWarning".Localize(SelectedItem.Name);
			if (_msgBoxSvc.Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Warning) == MessageBoxResponse.Yes)
			{
				// Only the list changes here. The store deletion happens in CommitChanges, which
				// finds the missing name by comparison.
				if (SelectedItem == Chooser.LeftSelectedItem)
					_chooser.RemoveLeftItem(SelectedItem);
				else
					_chooser.RemoveRightItem(SelectedItem);

				_shouldCommitChanges = true;
			}
		}

		/// <summary>
		/// Device writes are driven by the difference between the names read at Load (plus those on
		/// the device at commit, for deletions) and the current right list; a set whose name never
		/// changed is written only when it is listed in
		/// _rightPendingOverwrite. Nothing is written unless a delete or copy set the flag, and a
		/// commit before Load does nothing.
		/// </summary>
		public override void CommitChanges()
		{
			if (_shouldCommitChanges && IsLoaded)
			{
				IEnumerable<string> originalNames = _initialNames;
				var newNames = _chooser.RightItems.Select(t => t.Name);

				// Removed items (existed in _initialNames or on the device now, but not in current Right chooser)
				var removedNames = originalNames.Union(_deviceStore.GetThresholdSets().Select(t => t.Name)).Except(newNames).ToList();

				// Added items (existed in Right chooser now, but not in _initialNames)
				var addedNames = newNames.Except(originalNames).ToList();

				// Delete first, so removed and original with same name (overwritten) won't conflict
				foreach (var removedName in removedNames.ToList())
				{
					_deviceStore.DeleteThresholdSet(removedName);
				}

				// Built from the current right list. Names must be unique there, or ToDictionary
				// throws.
				var itemsByName = _chooser.RightItems.ToDictionary(t => t.Name);
				foreach (var addedName in addedNames)
				{
					_deviceStore.SaveThresholdSet(itemsByName[addedName]);
				}

				// Items that originally existed that got overwritten, still listed in _rightPendingOverwrite.
				foreach (var overwrittenName in _rightPendingOverwrite)
				{
					if (itemsByName.ContainsKey(overwrittenName)) // Just in case they deleted
					{
						_deviceStore.SaveThresholdSet(itemsByName[overwrittenName]);
					}
				}

				// The PC baseline is read fresh from the XML store with the same wavelength filter
				// as Load, not from a snapshot.
				var pcItemsByName = _xmlStore.GetThresholdSets().Where(s => s.Thresholds.Select(t => t.Wavelength).SetEquals(_supportedWavelengthInts)).ToDictionary(t => t.Name);
				originalNames = pcItemsByName.Keys;
				newNames = _chooser.LeftItems.Select(t => t.Name);

				// Removed items (existed originally in the PC store, but not in current Left chooser)
				var pcRemovedNames = originalNames.Except(newNames).ToList();

				foreach (var pcRemovedName in pcRemovedNames.ToList())
				{
					_xmlStore.DeleteThresholdSet(pcItemsByName[pcRemovedName]);
				}

				// Every left item is saved again, not just the changed ones.
				foreach (var item in _chooser.LeftItems)
				{
					_xmlStore.SaveThresholdSet(item);
				}
			}
		}

		private PONThresholdSet OnCopyLeft(PONThresholdSet source)
		{
			Logger.Trace("");

			// Looks for a PC set with the same name. If the user agrees to replace it, it is
			// removed so the copy can take its place; a refusal returns null and cancels the copy.
			var p = _chooser.LeftItems.Where(p2 => p2.Name == source.Name).ToArray().FirstOrDefault();
			if (p != null)
			{
				string msg = "OverwritePCThresholdSetWarning".Localize(source.Name);
				if (_msgBoxSvc.Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Question) == MessageBoxResponse.Yes)
				{
					_chooser.RemoveLeftItem(p);
				}
				else
					return null;
			}

			_shouldCommitChanges = true;
			// Returns a new set built from the source's name and thresholds rather than the source
			// object itself.
			return new PONThresholdSet(source.Name, source.Thresholds);
		}

		private PONThresholdSet OnCopyRight(PONThresholdSet source)
		{
			Logger.Trace("");

			// Reject sets whose wavelengths don't match the device
			if (!source.Thresholds.Select(t => t.Wavelength).SetEquals(_supportedWavelengthInts))
			{
				string msg = "ThresholdSetWavelengthMismatchError".Localize(source.Name);
				_msgBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Error);
				return null;
			}

			// Check for duplicate names
			var p = _chooser.RightItems.Where(p2 => p2.Name == source.Name).ToArray().FirstOrDefault();
			if (p != null)
			{
				string msg = "OverwriteDeviceThresholdSetWarning".Localize(source.Name);
				// Declining the overwrite returns null before the commit flag is set.
				if (_msgBoxSvc.Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Question) != MessageBoxResponse.Yes)
					return null;
			}

			_shouldCommitChanges = true;

			var copyWithProperNames = new PONThresholdSet(source.Name, source.Thresholds);
			copyWithProperNames = Validate(copyWithProperNames);

			// The existing right item is removed only when validation produced a set and a
			// same-named item existed, so a cancelled validation keeps it.
			if (copyWithProperNames != null && p != null)
			{
				_chooser.RemoveRightItem(p);

				// Keep track of names that overwrite originals so CommitChanges saves them again.
				_rightPendingOverwrite.Add(source.Name);
			}

			return copyWithProperNames;
		}

		private PONThresholdSet Validate(PONThresholdSet item)
		{
			// Kept so that a rename in the editor can delete the set under its old name after the
			// new one is saved.
			string nameBeforeEditing = item.Name;
			var existingNames = _chooser.RightItems.Select(t => t.Name).ToList();
			// The item's own name is excluded from the taken names before the model is built.
			existingNames.Remove(item.Name);
			var validWavelengths = _deviceStore.SupportedWavelengthInfos.ToDictionary(w => w.Wavelength, w => w.PowerRange);
			var model = new PONThresholdSetEditModel(SelectedItem, validWavelengths, existingNames, false);

			if (model.HasError) // Will be set to true in case of Name issue   
			{
				// The editor opens only when the model reports an error. When it is accepted with
				// changes, the result is written to the device at once.
				if (_editorViewResolveFunc().Show(model) && model.HasChanges)
				{
					item = model.ToThresholdSet();

					_deviceStore.SaveThresholdSet(item);
					if (nameBeforeEditing != item.Name)
					{
						_deviceStore.DeleteThresholdSet(nameBeforeEditing);
					}
				}
				else // Cancel pressed after editing, or pressed on the Edit window without making any change.
				{
					// A null result cancels the copy, and the clashing right item is kept.
					item = null;
				}
			}

			return item;
		}

		/// <summary>
		/// Sorts both lists through the name comparer and enables copying in both directions. Each
		/// copy is delegated to the parent's OnCopyLeft or OnCopyRight, where a null result cancels
		/// it.
		/// </summary>
		private class PONThresholdSetChooser : LeftRightChooser<PONThresholdSet>
		{
			public PONThresholdSetChooser(PONThresholdSetsDeviceSetup parent)
				: base(null, null, null, new PONThresholdSetComparer(), null)
			{
				_parent = parent;
				EnableAutoSort = true;

				_copyLeftCommand.IsSupportedStrategy.BaseValue = true;
				_copyRightCommand.IsSupportedStrategy.BaseValue = true;
			}

			protected override PONThresholdSet DoCopyLeft(PONThresholdSet source)
			{
				return _parent.OnCopyLeft(source);
			}

			protected override PONThresholdSet DoCopyRight(PONThresholdSet source)
			{
				return _parent.OnCopyRight(source);
			}

			private PONThresholdSetsDeviceSetup _parent;
		}

		private class PONThresholdSetComparer : IComparer<PONThresholdSet>
		{
			/// <summary>
			/// Orders sets by Name with the default string comparer, which drives the chooser's
			/// automatic sorting.
			/// </summary>
			public int Compare(PONThresholdSet x, PONThresholdSet y)
			{
				return _stringComp.Compare(x.Name, y.Name);
			}

			private IComparer<string> _stringComp = Comparer<string>.Default;
		}
	}
}
