/*
 * A WPF user control for editing a table of wavelength settings, held by an
 * OPMWavelengthTableEditModel that is set as its DataContext. Four string dependency properties
 * feed the column headers, and three boolean properties show or collapse columns. The grid's Items
 * collection is watched so each row item's PropertyChanged is hooked and a newly added row is
 * selected and focused. Validation errors reported by the numeric up/down editors are collected,
 * and while any remain the control blocks row commits, Tab, arrow and mouse row changes and
 * disables the add/remove button grid. A second partial class, PONWavelengthThresholdEditView,
 * pushes a double up/down value to its binding source on Return.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.DotNetCommons;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
	/// <summary>
	/// Interaction logic for WavelengthTableEditor.xaml
	/// </summary>
	public partial class WavelengthTableEditor : INotifyPropertyChanged
	{
		#region Data members

		/// <summary>
		/// Each of these four header properties defaults to null, and its change callback copies
		/// the new value straight into the matching column's Header.
		/// </summary>
		public static readonly DependencyProperty WavelengthColumnHeaderProperty =
            DependencyProperty.Register("WavelengthColumnHeader", typeof(string), typeof(WavelengthTableEditor),
                new FrameworkPropertyMetadata(null, OnWavelengthColumnHeaderChanged));
		public static readonly DependencyProperty ReferenceColumnHeaderProperty =
            DependencyProperty.Register("ReferenceColumnHeader", typeof(string), typeof(WavelengthTableEditor),
                new FrameworkPropertyMetadata(null, OnReferenceColumnHeaderChanged));
		public static readonly DependencyProperty LimitColumnHeaderProperty =
            DependencyProperty.Register("LimitColumnHeader", typeof(string), typeof(WavelengthTableEditor),
                new FrameworkPropertyMetadata(null, OnLimitColumnHeaderChanged));
	    public static readonly DependencyProperty VisibilityColumnHeaderProperty =
	        DependencyProperty.Register("VisibilityColumnHeader", typeof (string), typeof (WavelengthTableEditor),
	                                    new FrameworkPropertyMetadata(null, OnVisibilityColumnHeaderChanged));

        /// <summary>
        /// Backing field of HasValidationErrors; the arrow-key and mouse handlers read it directly
        /// instead of the property.
        /// </summary>
        private bool _hasErrors = false;
        /// <summary>
        /// The column flags start true, and their setters act only on a change, so assigning true
        /// at start-up leaves the columns untouched.
        /// </summary>
        private bool _showRefColumn = true;
        private bool _showLimitColumn = true;
        private bool _showVisibilityColumn = true;
        /// <summary>
        /// Holds every error reported as Added to dataGrid_Error and not yet Removed;
        /// HasValidationErrors is true exactly while this list has entries, and it is emptied on an
        /// Items Reset and on a DataContext change.
        /// </summary>
        private List<ValidationError> _errors = new List<ValidationError>();

	    public event PropertyChangedEventHandler PropertyChanged;
	    private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
		#endregion

		#region Constructor and events hookups

		public WavelengthTableEditor()
		{
			InitializeComponent();

            // Hooked after InitializeComponent because _dataGrid exists only from then on; if
            // Items did not implement INotifyCollectionChanged, no row item would get a
            // PropertyChanged handler.
            var notify = _dataGrid.Items as INotifyCollectionChanged;
            if (notify != null)
            {
                notify.CollectionChanged += items_CollectionChanged;
            }

            // A new DataContext means a new model, so errors collected for the old one are
            // dropped.
            DataContextChanged += this_DataContextChanged;
		}
        #endregion

		#region Properties

        /// <summary>
        /// Yields null when the DataContext is anything other than an OPMWavelengthTableEditModel,
        /// which is why the button handlers test for null.
        /// </summary>
        public OPMWavelengthTableEditModel Model
            { get { return this.DataContext as OPMWavelengthTableEditModel; } set { DataContext = value; } }

		/// <summary>
		/// The setter notifies and then collapses the column rather than hiding it, so a hidden
		/// column takes no space.
		/// </summary>
		public bool ShowReferenceColumn
        {
            get { return _showRefColumn; }
            set
            {
                if (_showRefColumn != value)
                {
                    _showRefColumn = value;
                    NotifyPropertyChanged("ShowReferenceColumn");
                    _refColumn.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        public bool ShowLimitColumn
        {
            get { return _showLimitColumn; }
            set
            {
                if (_showLimitColumn != value)
                {
                    _showLimitColumn = value;
                    NotifyPropertyChanged("ShowLimitColumn");
                    _limitColumn.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        public bool ShowVisibilityColumn
        {
            get { return _showVisibilityColumn; }
            set
            {
                if (_showVisibilityColumn != value)
                {
                    _showVisibilityColumn = value;
                    NotifyPropertyChanged("ShowVisibilityColumn");
                    _visibilityColumn.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        public string WavelengthColumnHeader
        { get { return (string)GetValue(WavelengthColumnHeaderProperty); } set { SetValue(WavelengthColumnHeaderProperty, value); } }
        /// <summary>
        /// The static callback only forwards to the protected virtual method, so a derived control
        /// can override how the header is applied.
        /// </summary>
        private static void OnWavelengthColumnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WavelengthTableEditor)d).OnWavelengthColumnHeaderChanged(e);
        }
        protected virtual void OnWavelengthColumnHeaderChanged(DependencyPropertyChangedEventArgs e)
        {
            this._wavelengthColumn.Header = e.NewValue;
        }
		public string ReferenceColumnHeader
		{ get { return (string)GetValue(ReferenceColumnHeaderProperty); } set { SetValue(ReferenceColumnHeaderProperty, value); } }
		private static void OnReferenceColumnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((WavelengthTableEditor)d).OnReferenceColumnHeaderChanged(e);
		}
		protected virtual void OnReferenceColumnHeaderChanged(DependencyPropertyChangedEventArgs e)
		{
			this._refColumn.Header = e.NewValue;
		}
		public string LimitColumnHeader
		{ get { return (string)GetValue(LimitColumnHeaderProperty); } set { SetValue(LimitColumnHeaderProperty, value); } }
		private static void OnLimitColumnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((WavelengthTableEditor)d).OnLimitColumnHeaderChanged(e);
		}
		protected virtual void OnLimitColumnHeaderChanged(DependencyPropertyChangedEventArgs e)
		{
			this._limitColumn.Header = e.NewValue;
		}
        public string VisibilityColumnHeader
        { get { return (string)GetValue(VisibilityColumnHeaderProperty); } set { SetValue(VisibilityColumnHeaderProperty, value); } }
        private static void OnVisibilityColumnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WavelengthTableEditor)d).OnVisibilityColumnHeaderChanged(e);
        }
        protected virtual void OnVisibilityColumnHeaderChanged(DependencyPropertyChangedEventArgs e)
        {
            this._visibilityColumn.Header = e.NewValue;
        }
		#endregion

		#region Methods

		#endregion

        #region Event Handlers

        /// <summary>
        /// The popup opens whenever the count is exactly 30 after AddWavelength, so it appears when
        /// the 30th row is added and again on later clicks as long as the count stays at 30.
        /// </summary>
        private void addBtn_Click(object sender, RoutedEventArgs e)
	    {
            if(Model != null)
            {
                Model.AddWavelength();
                if(Model.Wavelengths.Count == 30)
                {
                    // The localized message is built with 30 as its argument.
                    this._addBtnPopupTxtBx.Text = "Cannot add more than {#} wavelengths".Localize(30);
                    this._addBtnPopup.IsOpen = true;
                }
            }
	    }

        /// <summary>
        /// Nothing happens when no row is selected or the selected item is not an
        /// IOPMWavelengthSettingsEditModel.
        /// </summary>
        private void removeBtn_Click(object sender, RoutedEventArgs e)
        {
            var currentItem = _dataGrid.SelectedItem as IOPMWavelengthSettingsEditModel;
            if (Model != null && currentItem != null)
            {
                Model.RemoveWavelength(currentItem);
            }
        }

        private void row_Selected(object sender, RoutedEventArgs e)
        {
        }

        private void cell_Selected(object sender, RoutedEventArgs e)
		{
		}

        private void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no item lists, so the error list is cleared and the handler is
            // attached to every item the grid now shows.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _errors.Clear();
                HasValidationErrors = false;
                foreach (var item in _dataGrid.Items.OfType<IOPMWavelengthSettingsEditModel>())
                {
                    item.PropertyChanged += wavelength_PropertyChanged;
                }

            }
            else
            {
                // For other actions new items are hooked and old ones unhooked, so removed rows
                // stop calling RefreshSort; a Replace passes through both branches.
                if (e.NewItems != null)
                {
                    foreach (var wavelength in e.NewItems.OfType<IOPMWavelengthSettingsEditModel>())
                    {
                        wavelength.PropertyChanged += wavelength_PropertyChanged;
                    }
                }

                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems.OfType<IOPMWavelengthSettingsEditModel>())
                    {
                        item.PropertyChanged -= wavelength_PropertyChanged;
                    }
                }
            }

            // Only the first added item is selected and focused, even when several arrive in one
            // notification.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                var addedItem = e.NewItems.OfType<IOPMWavelengthSettingsEditModel>().FirstOrDefault();
                if (addedItem != null)
                {
                    // set the selected item so the row is selected
                    _dataGrid.SelectedItem = addedItem;

                    // set the focus on the text box in the first column
                    Dispatcher.BeginInvoke(new Action(()=>
                    {
                        // The work is deferred to Background priority because the row container
                        // may not be generated yet; if it is still null, nothing gets focus.
                        var row = _dataGrid.ItemContainerGenerator.ContainerFromItem(addedItem) as DataGridRow;
                        if (row != null)
                        {
                            var cell = row.VisualChildren().OfType<DataGridCell>().FirstOrDefault(c => c.Column.DisplayIndex == 0);
                            if (cell != null)
                            {
                                var tb = cell.VisualChildren().OfType<TextBox>().FirstOrDefault();
                                if (tb != null)
                                {
                                    // Focus is deferred once more, so it is requested only after
                                    // the previous queued work at this priority has run.
                                    Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            tb.Focus();
                                        }), DispatcherPriority.Background);
                                }
                            }
                        }
                    }), DispatcherPriority.Background);
                }
            }
        }

        void wavelength_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the Wavelength property lead to RefreshSort; edits to other
            // properties are ignored here.
            if (e.PropertyName == "Wavelength")
            {
                RefreshSort();
            }
        }

	    private void dataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
	    {
	    }
        
        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }

        private void dataGrid_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // Cancelling keeps the row in edit mode, so a row with an invalid value is never
            // committed.
            if (HasValidationErrors)
            {
                e.Cancel = true;
            }
        }

        private void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Despite its name, this does no reordering itself; it only calls BeginEdit on the grid's
        /// current cell.
        /// </summary>
        private void RefreshSort()
        {
            _dataGrid.BeginEdit();
        }

        private void int32UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void numericUpDown_GotFocus(object sender, RoutedEventArgs e)
        {
            // An editor that gets focus while showing a validation error puts the grid back into
            // edit mode so the value can be corrected.
            if (Validation.GetHasError((DependencyObject) sender))
            {
                _dataGrid.BeginEdit();
            }
            // Selecting all text is deferred, so it runs after the focus change is processed and
            // typing then replaces the whole value.
            Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var editor = ((DependencyObject)sender).VisualChildren().OfType<TextBox>().FirstOrDefault();
                        if (editor != null)
                        {
                            editor.SelectAll();
                        }
                    }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Deferred to Background priority, so the select-all runs after the double-click itself
        /// has been handled.
        /// </summary>
        private void doubleUpDown_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var editor = ((DependencyObject)sender).VisualChildren().OfType<TextBox>().FirstOrDefault();
                        if (editor != null)
                        {
                            editor.SelectAll();
                        }
                    }), DispatcherPriority.Background);
        }
        
        private void row_PreviewKeyDown(object sender, KeyEventArgs e)
        {
	        if (e.Key == Key.Return)
            {
                // if an element in a cell is focused (i.e. in edit mode) then move to the cell below it and focus it.
                var element = Keyboard.FocusedElement as FrameworkElement;
                // if the focused element is the dropdown list, then we need to use the owner
                if (element != null)
                {
                    // Maps the focused element, such as an inner TextBox or dropdown, to its
                    // nearest InputBase ancestor; the result is null if no such ancestor exists.
                    element = element.VisualAncestors().OfType<InputBase>().FirstOrDefault();
                }
                // Column 0 is used when the grid has no current cell column.
                var column = 0;
                var info = _dataGrid.CurrentCell;
                if (_dataGrid.CurrentCell.Column != null)
                {
                    column = _dataGrid.CurrentCell.Column.DisplayIndex;
                }
                // With no editor focused, Return is swallowed; otherwise the grid still sees the
                // key, and the deferred code below refocuses the editor in the same column.
                if (element == null)
                {
                    e.Handled = true;
                }
                Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (element == null || !Validation.GetHasError(element))
                            {
                                // On a WPF DataGrid the first CommitEdit commits the cell and the
                                // second commits the row; both are skipped when the focused editor
                                // has an error.
                                _dataGrid.CommitEdit();
                                _dataGrid.CommitEdit();
                            }
                            Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        // Looks up the row at the current SelectedIndex once the
                                        // commit has run, then focuses the first InputBase in the
                                        // remembered column.
                                        var row = _dataGrid.ItemContainerGenerator.ContainerFromIndex(_dataGrid.SelectedIndex) as DataGridRow;
                                        if (row != null)
                                        {
                                            var cell = row.VisualChildren().OfType<DataGridCell>().FirstOrDefault(c => c.Column.DisplayIndex == column);
                                            if (cell != null)
                                            {
                                                var editor = cell.VisualChildren().OfType<InputBase>().FirstOrDefault();
                                                if (editor != null)
                                                {
                                                        editor.Focus();
                                                }
                                            }
                                        }
                                    }), DispatcherPriority.Background);
                        }), DispatcherPriority.Background);
            }

            // Target row for Up/Down, clamped to the grid: with 5 items and SelectedIndex 4, Down
            // gives min(5, 4) = 4; Up from 0 gives max(0, -1) = 0; with nothing selected (-1),
            // Down gives 0 and Up gives max(0, -2) = 0.
            var index = -1;
            if (e.Key == Key.Down)
            {
                index = Math.Min(_dataGrid.SelectedIndex+1, _dataGrid.Items.Count-1);
            }
            else if (e.Key == Key.Up)
            {
                index = Math.Max(0, _dataGrid.SelectedIndex-1);
            }
            if (index != -1)
            {
                var col = _dataGrid.CurrentCell;
                // Selection moves only when there are no validation errors; the key is not marked
                // handled here either way.
                if (!_hasErrors)
                {
                    // Keeps the current column, so the caret stays in the same column on the new
                    // row; the selection and current cell are assigned later at Background
                    // priority.
                    var newCell = new DataGridCellInfo(_dataGrid.Items[index], _dataGrid.CurrentCell.Column);
                    Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _dataGrid.SelectedIndex = index;
                                _dataGrid.CurrentCell = newCell;
                            }), DispatcherPriority.Background);
                }
            }
            // Tab is swallowed while errors exist so focus cannot leave the invalid cell.
            if (e.Key == Key.Tab && HasValidationErrors)
            {
                e.Handled = true;
            }
        }

	    private void cell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	    {
	    }

        private void row_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While errors exist, a click on an unselected row is swallowed unless that row holds
            // an editor with an error. For example, if row 2 is invalid, clicks on rows 0 and 1
            // are ignored.
            if (_hasErrors && !((DataGridRow)sender).IsSelected)
            {
                var child = ((DataGridRow) sender).VisualChildren().OfType<InputBase>().Where(c => Validation.GetHasError(c)).FirstOrDefault();
                if (child == null)
                {
                    e.Handled = true;
                }
            }
        }

        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _errors.Clear();
            HasValidationErrors = false;
        }

        #endregion

        #region Validation

	    public bool HasValidationErrors
        {
            get { return _hasErrors; }
            // The setter is private, so only the validation handlers and the reset paths change
            // it; the button grid and notification react only to a real change.
            private set
            {
                if (_hasErrors != value)
                {
                    _hasErrors = value;
	                addRemoveBtnGrid.IsEnabled = !_hasErrors;
                    NotifyPropertyChanged("HasValidationErrors");    
                }
            }
        }

        private void dataGrid_Error(object sender, ValidationErrorEventArgs e)
        {
            switch (e.Action)
            {
                // Added appends the error and always sets the flag to true.
                case ValidationErrorEventAction.Added:
                    _errors.Add(e.Error);
                    HasValidationErrors = true;
                    break;
                // Removed drops one entry and recomputes the flag: with two errors and one
                // removed, the count is 1 and the flag stays true.
                case ValidationErrorEventAction.Removed:
                    _errors.Remove(e.Error);
                    HasValidationErrors = _errors.Count > 0;
                    break;
            }
        }
    
        #endregion

	    private void numericUpDown_Initialized(object sender, EventArgs e)
	    {
	        // Attaches dataGrid_Error to each numeric editor as it initializes, so that editor's
	        // validation errors reach _errors.
	        Validation.AddErrorHandler((DependencyObject)sender, dataGrid_Error);
	    }

	    private void numericUpDown_Loaded(object sender, RoutedEventArgs e)
	    {
            // remove the following restrictions
            // 1. user can't drag-n-drop into the field.
            var editor = ((DependencyObject)sender).VisualChildren().OfType<TextBox>().FirstOrDefault();
            // Only the first TextBox among the editor's visual children is changed; if the
            // template has produced none yet, dragging stays allowed.
            if (editor != null)
            {
                editor.AllowDrop = false;
            }
	    }
	}

    public partial class PONWavelengthThresholdEditView
    {
        public PONWavelengthThresholdEditView()
        {
            InitializeComponent();
        }

        private void doubleUpDown_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return is handled; other keys, senders that are not FCProDoubleUpDown and
            // controls without a binding on ValueProperty are left alone.
            if (e.Key == Key.Return)
            {
                var box = sender as FCProDoubleUpDown;
                if (box != null)
                {
                    var bex = box.GetBindingExpression(FCProDoubleUpDown.ValueProperty);
                    if (bex != null)
                    {
                        // The source update is deferred to Background priority, so it runs after
                        // the control has processed the key and then writes its Value to the bound
                        // property.
                        Dispatcher.BeginInvoke(new Action(() =>
                            {
                                bex.UpdateSource();
                            }), DispatcherPriority.Background);
                    }
                }
            }
        }
    }
}
