/*
 * Keeps two observable lists side by side and lets a bound view move, copy and reorder items
 * between them, with one selection per list. The private collections are changed only here and are
 * exposed as read-only wrappers. The selection setters refuse items that are not in their list.
 * The selection-change handlers keep SelectedItem in step and, unless dual selection is allowed,
 * clear the other side. Each command wraps an Impl method, and its enablement is tied to
 * property-change notifications on the selections and flags. Auto-sort keeps both lists ordered by
 * the sort comparer and marks manual up and down moves as unsupported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;

using Microsoft.Practices.Prism;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications
{
	public class LeftRightChooser<T> : ILeftRightChooser<T>, INotifyPropertyChanged
	{
		#region State Variables

		/// <summary>
		/// Used for selection lookups and as the equality rule of the selection properties; falls
		/// back to EqualityComparer&lt;T&gt;.Default.
		/// </summary>
		protected IEqualityComparer<T> _itemComparer;
		/// <summary>
		/// Orders items while auto-sort is on; falls back to Comparer&lt;T&gt;.Default.
		/// </summary>
		protected IComparer<T> _sortComparer;

		/// <summary>
		/// Mutable backing lists; outside code sees them only through LeftItems and RightItems.
		/// </summary>
		protected ObservableCollection<T> _leftItems;
		protected ObservableCollection<T> _rightItems;

		protected ObservableProperty<T> _leftSelectedItemProp;
		protected ObservableProperty<T> _rightSelectedItemProp;
		/// <summary>
		/// Mirrors whichever side's selection changed last; only the outermost selection handler
		/// writes it.
		/// </summary>
		protected ObservableProperty<T> _selectedItemProp;
		protected ObservableProperty<bool> _allowDualSelectionProp;
		protected ObservableProperty<bool> _enableAutoSortProp;

		protected CATActionCommand _moveLeftCommand;
		protected CATActionCommand _moveRightCommand;
		protected CATActionCommand _moveUpCommand;
		protected CATActionCommand _moveDownCommand;

		protected CATActionCommand _copyLeftCommand;
		protected CATActionCommand _copyRightCommand;

		/// <summary>
		/// Becomes true on the first change to either list; nothing in this class clears it again.
		/// </summary>
		protected bool _collectionsChanged;

		#endregion State Variables

		#region Constructor

		public LeftRightChooser( IEnumerable<T> leftItems, IEnumerable<T> rightItems, ILoggerFactory loggerFactory )
			: this( leftItems, rightItems, null, null, loggerFactory )
		{
		}

		public LeftRightChooser( IEnumerable<T> leftItems, IEnumerable<T> rightItems, IEqualityComparer<T> itemComparer )
			: this( leftItems, rightItems, itemComparer, null, null )
		{
		}

		public LeftRightChooser( IEnumerable<T> leftItems, IEnumerable<T> rightItems )
			: this( leftItems, rightItems, null, null, null )
		{
		}

		public LeftRightChooser( IEnumerable<T> leftItems, IEnumerable<T> rightItems, IEqualityComparer<T> itemComparer, IComparer<T> sortComparer, ILoggerFactory loggerFactory )
		{
			// The loggers are static, so all instances of the same closed type share them. Only
			// the first constructor call creates them, and later loggerFactory arguments are
			// ignored. For T = string the base name is "LeftRightChooser`1<String>", with
			// ".Property" and ".Command" appended for the other two loggers.
			if(Logger == null)
			{
				loggerFactory = loggerFactory ?? new NullLoggerFactory();
				string loggerName = string.Format( "{0}<{1}>", GetType().Name, typeof(T).Name );
				Logger = loggerFactory.CreateLogger(loggerName);
				PropertyLogger = loggerFactory.CreateLogger(loggerName + ".Property");
				CommandLogger = loggerFactory.CreateLogger(loggerName + ".Command");
			}

			_sortComparer = sortComparer;
			_itemComparer = itemComparer;
			if(_itemComparer == null)
				_itemComparer = EqualityComparer<T>.Default;
			if(_sortComparer == null)
				_sortComparer = Comparer<T>.Default;

			// Null inputs become empty lists. Nothing is sorted here; turning EnableAutoSort on
			// later sorts the lists in OnEnableAutoSortChanged.
			_leftItems = new ObservableCollection<T>(leftItems ?? Enumerable.Empty<T>());
			_rightItems = new ObservableCollection<T>(rightItems ?? Enumerable.Empty<T>());

			LeftItems = new ReadOnlyObservableCollection<T>(_leftItems);
			RightItems = new ReadOnlyObservableCollection<T>(_rightItems);

			_rightItems.CollectionChanged += OnCollectionsChanged;
			_leftItems.CollectionChanged += OnCollectionsChanged;

			// Each selection property raises this object's PropertyChanged through
			// NotifyPropertyChanged, and the handler attached next passes the old and new values
			// to the virtual change hook.
			_leftSelectedItemProp = new ObservableProperty<T>(
				this, "LeftSelectedItem",
				NotifyPropertyChanged, _itemComparer,
				PropertyLogger);
			MiscUtils.Cast<INotifyPropertyChanged>(_leftSelectedItemProp).PropertyChanged +=
				(s, e) =>
				{
					var ce = (PropertyChangedEventArgs<T>)e;
					OnLeftSelectedItemChanged( ce.OldValue, ce.NewValue );
				};

			_rightSelectedItemProp = new ObservableProperty<T>(
				this, "RightSelectedItem",
				NotifyPropertyChanged, _itemComparer,
				PropertyLogger);
			MiscUtils.Cast<INotifyPropertyChanged>(_rightSelectedItemProp).PropertyChanged +=
				(s, e) =>
				{
					var ce = (PropertyChangedEventArgs<T>)e;
					OnRightSelectedItemChanged( ce.OldValue, ce.NewValue );
				};

			_selectedItemProp = new ObservableProperty<T>(
				this, "SelectedItem",
				NotifyPropertyChanged, _itemComparer,
				PropertyLogger);

			_allowDualSelectionProp = new ObservableProperty<bool>(
				this, "AllowDualSelection",
				NotifyPropertyChanged,
				PropertyLogger);
			MiscUtils.Cast<INotifyPropertyChanged>(_allowDualSelectionProp).PropertyChanged +=
				(s, e) =>
				{
					var ce = (PropertyChangedEventArgs<bool>)e;
					OnAllowDualSelectionChanged( ce.OldValue, ce.NewValue );
				};

			_enableAutoSortProp = new ObservableProperty<bool>(
				this, "EnableAutoSort",
				NotifyPropertyChanged,
				PropertyLogger);
			MiscUtils.Cast<INotifyPropertyChanged>(_enableAutoSortProp).PropertyChanged +=
				(s, e) =>
				{
					var ce = (PropertyChangedEventArgs<bool>)e;
					OnEnableAutoSortChanged( ce.OldValue, ce.NewValue );
				};

			_moveLeftCommand = new CATActionCommand( this, "MoveLeft", MoveLeftImpl, CommandLogger );
			_moveRightCommand = new CATActionCommand( this, "MoveRight", MoveRightImpl, CommandLogger );
			_moveUpCommand = new CATActionCommand( this, "MoveUp", MoveUpImpl, CommandLogger );
			_moveDownCommand = new CATActionCommand( this, "MoveDown", MoveDownImpl, CommandLogger );

			_copyLeftCommand = new CATActionCommand( this, "CopyLeft", CopyLeftImpl, CommandLogger );
			_copyRightCommand = new CATActionCommand( this, "CopyRight", CopyRightImpl, CommandLogger );
			#region Configure MoveLeft CanExecute

			// Moving or copying to the left needs a right-side selection, so RightSelectedItem is
			// registered as the trigger for this rule.
			var moveLeftCanExecute = new PropertyEvaluator<bool>();
			moveLeftCanExecute.EvaluateFunction = () => RightSelectedItem != null;
			moveLeftCanExecute.AddPropertyTrigger( this, "RightSelectedItem" );
			_moveLeftCommand.ConfigureCanExecuteStrategy( moveLeftCanExecute );

			// CopyLeft shares the MoveLeft enablement rule but starts with its supported base
			// value set to false.
			_copyLeftCommand.ConfigureCanExecuteStrategy( moveLeftCanExecute );
			_copyLeftCommand.IsSupportedStrategy.BaseValue = false;

			#endregion Configure MoveLeft CanExecute

			#region Configure MoveRight CanExecute

			var moveRightCanExecute = new PropertyEvaluator<bool>();
			moveRightCanExecute.EvaluateFunction = () => LeftSelectedItem != null;
			moveRightCanExecute.AddPropertyTrigger( this, "LeftSelectedItem" );
			_moveRightCommand.ConfigureCanExecuteStrategy( moveRightCanExecute );

			_copyRightCommand.ConfigureCanExecuteStrategy( moveRightCanExecute );
			_copyRightCommand.IsSupportedStrategy.BaseValue = false;

			#endregion Configure MoveRight CanExecute

			#region Configure MoveUp CanExecute

			// Moving up depends on both selections and both flags, so all four properties are
			// registered as triggers.
			var moveUpCanExecute = new PropertyEvaluator<bool>();
			moveUpCanExecute.EvaluateFunction = CanMoveUp;
			moveUpCanExecute.AddPropertyTrigger( this, "RightSelectedItem" );
			moveUpCanExecute.AddPropertyTrigger( this, "LeftSelectedItem" );
			moveUpCanExecute.AddPropertyTrigger( this, "AllowDualSelection" );
			moveUpCanExecute.AddPropertyTrigger( this, "EnableAutoSort" );
			_moveUpCommand.ConfigureCanExecuteStrategy( moveUpCanExecute );

			#endregion Configure MoveUp CanExecute

			#region Configure MoveDown CanExecute

			var moveDownCanExecute = new PropertyEvaluator<bool>();
			moveDownCanExecute.EvaluateFunction = CanMoveDown;
			moveDownCanExecute.AddPropertyTrigger( this, "RightSelectedItem" );
			moveDownCanExecute.AddPropertyTrigger( this, "LeftSelectedItem" );
			moveDownCanExecute.AddPropertyTrigger( this, "AllowDualSelection" );
			moveDownCanExecute.AddPropertyTrigger( this, "EnableAutoSort" );
			_moveDownCommand.ConfigureCanExecuteStrategy( moveDownCanExecute );

			#endregion Configure MoveDown CanExecute
		}

		#endregion Constructor

		#region Methods

		/// <summary>
		/// Replaces both lists with new collection objects instead of clearing them. Wrappers
		/// obtained earlier from LeftItems or RightItems stop receiving changes, so the LeftItems
		/// and RightItems notifications at the end tell bound views to read the new ones.
		/// </summary>
		public void ResetCollections( IEnumerable<T> leftItems, IEnumerable<T> rightItems )
		{
			// Detach from the old lists first so they can no longer set the change flags.
			if(_leftItems != null)
				_leftItems.CollectionChanged -= OnCollectionsChanged;
			if(_rightItems != null)
				_rightItems.CollectionChanged -= OnCollectionsChanged;

			leftItems = leftItems ?? Enumerable.Empty<T>();
			rightItems = rightItems ?? Enumerable.Empty<T>();

			// With auto-sort on, the new contents are ordered here, because
			// OnEnableAutoSortChanged sorts only when the flag itself changes.
			if(EnableAutoSort)
			{
				leftItems = leftItems.OrderBy( x => x, _sortComparer );
				rightItems = rightItems.OrderBy( x => x, _sortComparer );
			}

			_leftItems = new ObservableCollection<T>(leftItems);
			_rightItems = new ObservableCollection<T>(rightItems);

			_rightItems.CollectionChanged += OnCollectionsChanged;
			_leftItems.CollectionChanged += OnCollectionsChanged;

			LeftItems = new ReadOnlyObservableCollection<T>( _leftItems );
			RightItems = new ReadOnlyObservableCollection<T>( _rightItems );

			// The old selections refer to the discarded lists, so both are cleared; a null value
			// always passes the setter's membership check.
			RightSelectedItem = default(T);
			LeftSelectedItem = default(T);

			NotifyPropertyChanged( "LeftItems" );
			NotifyPropertyChanged( "RightItems" );
		}

		#endregion Methods

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged( string propertyName )
		{
			if(PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs( propertyName ));
		}

		#endregion Events

		#region Event Handlers

		/// <summary>
		/// Records only which list changed most recently. A change on the left sets
		/// LeftCollectionChanged true and RightCollectionChanged false, and the next change on the
		/// right swaps them, while CollectionsChanged stays true.
		/// </summary>
		private void OnCollectionsChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			_collectionsChanged = true;
			LeftCollectionChanged = (sender == _leftItems);
			RightCollectionChanged = (sender == _rightItems);
		}

		#endregion Event Handlers

		#region Properties

		public T LeftSelectedItem
		{
			get
			{
				return _leftSelectedItemProp.Value;
			}
			// Null always clears the selection. A non-null value is looked up with the item
			// comparer, and a negative index (not in the left list) drops the assignment silently,
			// keeping the old selection.
			set
			{
				int i = 0;
				if(value != null)
					i = _leftItems.IndexOf( value, _itemComparer );
				if(i >= 0)
				{
					_leftSelectedItemProp.Value = value;
				}
			}
		}

		public T RightSelectedItem
		{
			get
			{
				return _rightSelectedItemProp.Value;
			}
			// Same membership rule as LeftSelectedItem, checked against the right list.
			set
			{
				int i = 0;
				if(value != null)
					i = _rightItems.IndexOf( value, _itemComparer );
				if(i >= 0)
				{
					_rightSelectedItemProp.Value = value;
				}
			}
		}

		/// <summary>
		/// Re-entrancy guard that is true while a selection handler runs, so a nested change caused
		/// by clearing the other side does not overwrite SelectedItem.
		/// </summary>
		private bool _selectionChanging;
		public T SelectedItem
		{
			get
			{
				return _selectedItemProp.Value;
			}
			protected set
			{
				_selectedItemProp.Value = value;
			}
		}

		public ReadOnlyObservableCollection<T> LeftItems { get; protected set; }
		public ReadOnlyObservableCollection<T> RightItems { get; protected set; }

		public ICATCommand MoveLeft
		{
			get { return _moveLeftCommand; }
		}

		public ICATCommand MoveRight
		{
			get { return _moveRightCommand; }
		}

		public ICATCommand MoveUp
		{
			get { return _moveUpCommand; }
		}

		public ICATCommand MoveDown
		{
			get { return _moveDownCommand; }
		}

		public bool AllowDualSelection
		{
			get { return _allowDualSelectionProp.Value; }
			set { _allowDualSelectionProp.Value = value; }
		}

		public bool EnableAutoSort
		{
			get { return _enableAutoSortProp.Value; }
			set { _enableAutoSortProp.Value = value; }
		}

		public ICATCommand CopyLeft
		{
			get { return _copyLeftCommand; }
		}

		public ICATCommand CopyRight
		{
			get { return _copyRightCommand; }
		}

		public bool CollectionsChanged
		{
			get { return _collectionsChanged; }
		}

		public bool LeftCollectionChanged { get; protected set; }
		public bool RightCollectionChanged { get; protected set; }

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Appends the item, or with auto-sort inserts it at its sorted place, then selects it;
		/// without dual selection this also clears the right selection.
		/// </summary>
		public void AddLeftItem( T item )
		{
			if(EnableAutoSort)
				_leftItems.SortedInsert( item, _sortComparer );
			else
				_leftItems.Add(item);
			LeftSelectedItem = item;
		}

		/// <summary>
		/// Uses the collection's default equality, not _itemComparer. Any successful removal clears
		/// the left selection, even when a different item was selected.
		/// </summary>
		public void RemoveLeftItem(T item)
		{
			if(_leftItems.Remove(item))
				LeftSelectedItem = default(T);
		}

		public void AddRightItem( T item )
		{
			if(EnableAutoSort)
				_rightItems.SortedInsert( item, _sortComparer );
			else
				_rightItems.Add(item);
			RightSelectedItem = item;
		}

		public void RemoveRightItem(T item)
		{
			if(_rightItems.Remove(item))
				RightSelectedItem = default(T);
		}

		/// <summary>
		/// Worked case with AllowDualSelection false: selecting A sets the guard and clears the
		/// right selection. The right handler then runs nested, sees the guard already set and
		/// leaves SelectedItem alone. Back here, SelectedItem becomes A and the guard is reset,
		/// because only the outermost call resets it.
		/// </summary>
		protected virtual void OnLeftSelectedItemChanged(T oldValue, T newValue)
		{
			bool oldSelectionChanging = _selectionChanging;
			_selectionChanging = true;

			if(!AllowDualSelection && newValue != null)
				RightSelectedItem = default(T);

			if(!oldSelectionChanging)
			{
				SelectedItem = newValue;
				_selectionChanging = false;
			}
		}

		protected virtual void OnRightSelectedItemChanged(T oldValue, T newValue)
		{
			bool oldSelectionChanging = _selectionChanging;
			_selectionChanging = true;

			if(!AllowDualSelection && newValue != null)
				LeftSelectedItem = default(T);

			if(!oldSelectionChanging)
			{
				SelectedItem = newValue;
				_selectionChanging = false;
			}
		}

		protected virtual void OnAllowDualSelectionChanged(bool oldValue, bool newValue)
		{
		}

		/// <summary>
		/// Switching auto-sort on rebuilds each list that is out of order. The sorted copy is
		/// taken, and the selection is remembered and cleared so it never names an item while the
		/// list is empty. The list is then refilled and the selection restored through the setter.
		/// Switching it off keeps the current order.
		/// </summary>
		protected virtual void OnEnableAutoSortChanged(bool oldValue, bool newValue)
		{
			if(newValue == true)
			{
				if(!_leftItems.IsSorted( _sortComparer ))
				{
					var tempItems = _leftItems.OrderBy( t => t, _sortComparer ).ToList();
					var leftSelectedItem = LeftSelectedItem;

					LeftSelectedItem = default(T);
					_leftItems.Clear();
					_leftItems.AddRange( tempItems );
					LeftSelectedItem = leftSelectedItem;
				}
				if(!_rightItems.IsSorted( _sortComparer ))
				{
					var tempItems = _rightItems.OrderBy( t => t, _sortComparer ).ToList();
					var rightSelectedItem = RightSelectedItem;

					RightSelectedItem = default(T);
					_rightItems.Clear();
					_rightItems.AddRange( tempItems );
					RightSelectedItem = rightSelectedItem;
				}
			}

			// Manual reordering is reported as unsupported while auto-sort is on, and CanMoveUp
			// and CanMoveDown return false in that state.
			_moveDownCommand.IsSupportedStrategy.BaseValue = !newValue;
			_moveUpCommand.IsSupportedStrategy.BaseValue = !newValue;
		}

		#endregion Public Methods

		#region Command Implementations

		/// <summary>
		/// Moves the left selection to the right list. The next left selection is the item at index
		/// Count-2 before removal: with [A,B,C,D] and B selected, that is C. The selection is
		/// cleared before Remove, so if the selected item itself sat at Count-2, the setter later
		/// finds it missing and the left side stays unselected. Selecting the moved item on the
		/// right comes last, so without dual selection it clears the left selection just set.
		/// </summary>
		protected virtual void MoveRightImpl()
		{
			var selectedItem = LeftSelectedItem;
			if(selectedItem != null)
			{
				var prevSelectedItem = default(T);
				if(_leftItems.Count > 1)
					prevSelectedItem = _leftItems[_leftItems.Count - 2];

				LeftSelectedItem = default(T);
				_leftItems.Remove(selectedItem);

				if(EnableAutoSort)
					_rightItems.SortedInsert( selectedItem, _sortComparer );
				else
					_rightItems.Add(selectedItem);

				LeftSelectedItem = prevSelectedItem;
				RightSelectedItem = selectedItem;
			}
		}

		/// <summary>
		/// Same steps as MoveRightImpl with the sides swapped.
		/// </summary>
		protected virtual void MoveLeftImpl()
		{
			var selectedItem = RightSelectedItem;
			if(selectedItem != null)
			{
				var prevSelectedItem = default(T);
				if(_rightItems.Count > 1)
					prevSelectedItem = _rightItems[_rightItems.Count - 2];

				RightSelectedItem = default(T);
				_rightItems.Remove(selectedItem);

				if(EnableAutoSort)
					_leftItems.SortedInsert( selectedItem, _sortComparer );
				else
					_leftItems.Add(selectedItem);

				RightSelectedItem = prevSelectedItem;
				LeftSelectedItem = selectedItem;
			}
		}

		/// <summary>
		/// The right selection takes precedence: the left list is reordered only when nothing is
		/// selected on the right.
		/// </summary>
		protected virtual void MoveUpImpl()
		{
			if(AllowDualSelection && RightSelectedItem != null)
				MoveUpImpl( _rightSelectedItemProp, _rightItems );
			else if(RightSelectedItem != null)
				MoveUpImpl( _rightSelectedItemProp, _rightItems );
			else if(LeftSelectedItem != null)
				MoveUpImpl( _leftSelectedItemProp, _leftItems );
		}

		/// <summary>
		/// Writes the property directly, bypassing the public setter's membership check. Worked
		/// case: an item at index 2 is removed and reinserted at index 1. Index 0 leaves the list
		/// unchanged.
		/// </summary>
		protected virtual void MoveUpImpl( ObservableProperty<T> selectedItemProp, ObservableCollection<T> items )
		{
			var selectedItem = selectedItemProp.Value;
			int selectedIndex = items.IndexOf( selectedItem, _itemComparer );
			if(selectedItem != null && selectedIndex > 0)
			{
				selectedItemProp.Value = default(T);
				items.RemoveAt( selectedIndex );
				items.Insert( selectedIndex - 1, selectedItem );
				selectedItemProp.Value = selectedItem;
			}
		}

		protected virtual void MoveDownImpl()
		{
			if(AllowDualSelection && RightSelectedItem != null)
				MoveDownImpl( _rightSelectedItemProp, _rightItems );
			else if(RightSelectedItem != null)
				MoveDownImpl( _rightSelectedItemProp, _rightItems );
			else if(LeftSelectedItem != null)
				MoveDownImpl( _leftSelectedItemProp, _leftItems );
		}

		/// <summary>
		/// Worked case: in a list of 4, the item at index 1 moves to index 2, while the last item
		/// (index 3) stays in place.
		/// </summary>
		protected virtual void MoveDownImpl( ObservableProperty<T> selectedItemProp, ObservableCollection<T> items )
		{
			var selectedItem = selectedItemProp.Value;
			int selectedIndex = items.IndexOf( selectedItem, _itemComparer );
			if(selectedItem != null && selectedIndex < (items.Count - 1))
			{
				selectedItemProp.Value = default(T);
				items.RemoveAt( selectedIndex );
				items.Insert( selectedIndex + 1, selectedItem );
				selectedItemProp.Value = selectedItem;
			}
		}

		/// <summary>
		/// With dual selection only the right list is checked, matching MoveUpImpl's preference for
		/// the right side.
		/// </summary>
		protected virtual bool CanMoveUp()
		{
			if(EnableAutoSort)
				return false;

			if(!AllowDualSelection)
				return CanMoveItemUp( _leftSelectedItemProp, _leftItems ) || CanMoveItemUp( _rightSelectedItemProp, _rightItems );
			else
				return CanMoveItemUp( _rightSelectedItemProp, _rightItems );
		}

		protected virtual bool CanMoveItemUp( ObservableProperty<T> selectedItemProp, ObservableCollection<T> items )
		{
			return selectedItemProp.Value != null && items.IndexOf( selectedItemProp.Value, _itemComparer ) > 0;
		}

		protected virtual bool CanMoveDown()
		{
			if(EnableAutoSort)
				return false;

			if(!AllowDualSelection)
				return CanMoveItemDown( _leftSelectedItemProp, _leftItems ) || CanMoveItemDown( _rightSelectedItemProp, _rightItems );
			else
				return CanMoveItemDown( _rightSelectedItemProp, _rightItems );
		}

		/// <summary>
		/// The index must be found (0 or more) and must not be the last: with 3 items, only indexes
		/// 0 and 1 can move down.
		/// </summary>
		protected virtual bool CanMoveItemDown( ObservableProperty<T> selectedItemProp, ObservableCollection<T> items )
		{
			int sel = items.IndexOf( selectedItemProp.Value, _itemComparer );
			return selectedItemProp.Value != null && sel >= 0 && sel < items.Count - 1;
		}

		/// <summary>
		/// Copies the right selection into the left list through DoCopyLeft, which throws
		/// NotSupportedException unless a subclass overrides it. For reference types a null copy
		/// cancels the command, and the copy is then selected on the left.
		/// </summary>
		protected virtual void CopyLeftImpl()
		{
			if(RightSelectedItem != null)
			{
				var copiedItem = DoCopyLeft( RightSelectedItem );
				if(!IsValueType && copiedItem == null)
					return;
				
				if(EnableAutoSort)
					_leftItems.SortedInsert( copiedItem, _sortComparer );
				else
					_leftItems.Add(copiedItem);
				LeftSelectedItem = copiedItem;
			}
		}

		protected virtual void CopyRightImpl()
		{
			if(LeftSelectedItem != null)
			{
				var copiedItem = DoCopyRight( LeftSelectedItem );
				if(!IsValueType && copiedItem == null)
					return;

				if(EnableAutoSort)
					_rightItems.SortedInsert( copiedItem, _sortComparer );
				else
					_rightItems.Add(copiedItem);
				RightSelectedItem = copiedItem;
			}
		}

		/// <summary>
		/// Subclasses override these to produce the copy; the base versions always throw.
		/// </summary>
		protected virtual T DoCopyLeft( T source )
		{
			throw new NotSupportedException();
		}

		protected virtual T DoCopyRight( T source )
		{
			throw new NotSupportedException();
		}

		#endregion Command Implementations
		#region Static

		/// <summary>
		/// Computed once per closed type, so the copy commands can skip the null check for value
		/// types, which can never be null.
		/// </summary>
		static bool IsValueType = typeof(T).IsValueType;
		static ILogger Logger;
		static ILogger PropertyLogger;
		static ILogger CommandLogger;

		#endregion Static
	}
}
