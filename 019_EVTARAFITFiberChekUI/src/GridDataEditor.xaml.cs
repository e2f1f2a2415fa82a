using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using Syncfusion.Windows.Controls.Grid;
using System.IO;
using System.Windows.Media;
using System.Linq;
using Syncfusion.Windows.ComponentModel;
using Syncfusion.Windows.Controls.Scroll;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// A custom control based on Syncfusion's GridControl. This control includes
	/// two data templates (one item and one edit) for each of two row/column
	/// types (one inner and one outer).  These templates can be configured to
	/// accept already existing data templates (i.e., the <see cref="CellItemTemplate"/>
	/// and <see cref="CellEditTemplate"/> properties) or to have a new template
	/// created internally that is simply a text box bound to a specified object
	/// instance's property (i.e., the <see cref="CellMemberPath"/> property).
	/// The inner cells are then populated with the specified templates (or
	/// internally create templates) and the outer cells are populated with
	/// the internally created templates.  Styling is performed on the inner and
	/// item templates depending on their content or position in the grid.  Styling
	/// of the edit templates reuses those defined for the item templates and
	/// applies additional styling where necessary (mostly to ensure they
	/// have no margin or padding).
	/// </summary>
	public partial class GridDataEditor : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Template for an editable inner cell. %Path% is replaced with the member path, and the
		/// result is appended straight after "Path=.". When the replacement is empty, the path is
		/// "." and the TextBox binds to the cell value itself.
		/// </summary>
		private const string EditTemplateText =
			@"
			<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
						  xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
						  xmlns:local=""clr-namespace:EVTARA.FIT.FiberChek.UI;assembly=FiberChekPRO"">
				<TextBox Text=""{Binding Path=.%Path%}"" Style=""{x:Static local:GridDataEditor.DefaultEditTextBoxStyle}""
						 />
			</DataTemplate>
			";

		/// <summary>
		/// Same as the edit template, but read-only. It is used wherever an item (non-editing)
		/// template is built from a member path.
		/// </summary>
		private const string ItemTemplateText =
			@"
			<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
						  xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
						  xmlns:local=""clr-namespace:EVTARA.FIT.FiberChek.UI;assembly=FiberChekPRO"">
				<TextBox Text=""{Binding Path=.%Path%}"" Style=""{x:Static local:GridDataEditor.DefaultEditTextBoxStyle}""
						 IsReadOnly=""True""/>
			</DataTemplate>
			";

		#region Private instance variables
		private int _columnCount;							// number of columns displayed
		private int _rowCount;								// number of rows displayed
		private object[,] _cellData;						// data to display in cells (2D array, first index is column, second is row)
		private object[] _columnHeaderData;					// data to display in column headers
		private object[] _rowHeaderData;					// data to display in row headers
		private CellPosition _currentCellPosition;			// indexes of the grid's current cell
		private DataTemplate _innerCellItemTemplate;		// item template for inner cells
		private DataTemplate _innerCellEditTemplate;		// edit template for inner cells
		private DataTemplate _innerHeaderItemTemplate;		// item template for inner headers
		private DataTemplate _innerHeaderEditTemplate;		// edit template for inner headers
		private bool _refreshQueued;						// keeps track of whether a refresh is queued or not
		private DataTemplate _outerCellItemTemplate;		// item template for outer cells
		private DataTemplate _outerCellEditTemplate;		// edit template for outer cells
		private DataTemplate _outerHeaderItemTemplate;		// item template for outer headers
		private DataTemplate _outerHeaderEditTemplate;		// edit template for outer headers
		private List<double> _userColumnWidths;				// keeps track of the sizes the user has set column widths to; user's for a column might not be the initial size if AutoFitCells is true
		private bool _isMouseDown;							// keeps track of if the mouse is down or not
		private bool _isKeyDown;							// keeps track of if a key is down or not
		#endregion

		//notify property change
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged (string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
		}

		#region Static properties
		public static Style DefaultEditTextBoxStyle { get; private set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Contructor.
		/// </summary>
		public GridDataEditor ()
		{
			InitializeComponent ();

			// get default edit text box style from this control for use in edit cells
			if (DefaultEditTextBoxStyle == null)
				DefaultEditTextBoxStyle = (Style)Resources["EditTextBoxStyle"];

			// create the initial templates hard-coded from the text for all the cells
			_innerCellItemTemplate = XamlToDataTemplate (ItemTemplateText.Replace ("%Path%", ""));
			_innerCellEditTemplate = XamlToDataTemplate (EditTemplateText.Replace ("%Path%", ""));
			_innerHeaderItemTemplate = XamlToDataTemplate (ItemTemplateText.Replace ("%Path%", ""));
			_innerHeaderEditTemplate = XamlToDataTemplate (EditTemplateText.Replace ("%Path%", ""));

			// hook up the callbacks of the callback data template selectors to the
			// get methods for the templates
			(Resources["InnerCellItemTemplateSelector"] as CallbackDataTemplateSelector).Callback = () =>
			{ return _innerCellItemTemplate; };

			(Resources["InnerCellEditTemplateSelector"] as CallbackDataTemplateSelector).Callback = () =>
			{ return _innerCellEditTemplate; };

			(Resources["InnerHeaderItemTemplateSelector"] as CallbackDataTemplateSelector).Callback = () =>
			{ return _innerHeaderItemTemplate; };

			(Resources["InnerHeaderEditTemplateSelector"] as CallbackDataTemplateSelector).Callback = () =>
			{ return _innerHeaderEditTemplate; };

			// get hard-coded parts of templates for the outer cells
			_outerCellItemTemplate = Resources["OuterCellItemTemplate"] as DataTemplate;
			_outerCellEditTemplate = Resources["OuterCellEditTemplate"] as DataTemplate;
			_outerHeaderItemTemplate = Resources["OuterHeaderItemTemplate"] as DataTemplate;
			_outerHeaderEditTemplate = Resources["OuterHeaderEditTemplate"] as DataTemplate;

			// set up Syncfusion-specific features
			_grid.Model.ColumnCount = 0;
			_grid.Model.RowCount = 0;
			_grid.Model.TableStyle.VerticalAlignment = VerticalAlignment.Center;
			_grid.Model.TableStyle.HorizontalAlignment = HorizontalAlignment.Left;
			_grid.Model.HeaderStyle.HorizontalAlignment = HorizontalAlignment.Left;
			_grid.Model.TableStyle.Borders.All = new Pen () { Brush = Brushes.Black, Thickness = 0.18 };
			_grid.Model.Options.EnableFloatingCell = true;
			_grid.Model.QueryCellInfo += Model_QueryCellInfo;
			_grid.CurrentCellMoved += grid_CurrentCellMoved;
			_grid.CurrentCellMoving += grid_CurrentCellMoving;
			_grid.QueryNextCurrentCellPosition += grid_QueryNextCurrentCellPosition;
			_grid.CurrentCellActivated += grid_CurrentCellActivated;
			_grid.CurrentCellDeactivated += grid_CurrentCellDeactivated;
			_grid.CurrentCellStartEditing += grid_CurrentCellStartEditing;
			_grid.CurrentCellPreviewKeyDown += grid_CurrentCellPreviewKeyDown;
			_grid.ResizingColumns += grid_ResizingColumns;
			_grid.ResizingRows += grid_ResizingRows;

			// a value of 28 for row heights and 42 for column widths make things look more like a
			// traditional grid
			_grid.RowHeights.DefaultLineSize = 28;
			_grid.ColumnWidths.DefaultLineSize = 42;

			// make sure there aren't any header columns or rows so every column and row index we use (including in events that pass clicked cell indexes) refers to an inner cell index
			_grid.Model.HeaderColumns = 0;
			_grid.Model.HeaderRows = 0;

			// make sure when the cell is selected it doesn't show up as highlighted
			_grid.Model.Options.AllowSelection = GridSelectionFlags.None;

			// user column widths
			_userColumnWidths = new List<double> ();

			// hook up mouse and key down events for the grid
			_grid.PreviewMouseLeftButtonDown += grid_PreviewMouseLeftButtonDown;
			_grid.PreviewMouseLeftButtonUp += grid_PreviewMouseLeftButtonUp;
			_grid.MouseLeave += grid_MouseLeave;
		}

		private void grid_PreviewMouseLeftButtonDown (object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			_isMouseDown = true;
		}

		private void grid_PreviewMouseLeftButtonUp (object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			_isMouseDown = false;
		}

		private void grid_MouseLeave (object sender, System.Windows.Input.MouseEventArgs e)
		{
			_isMouseDown = false;
		}
		#endregion

		#region Inner Cell Item Template
		public static readonly DependencyProperty CellItemTemplateProperty =
			DependencyProperty.Register ("CellItemTemplate", typeof (DataTemplate), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (null, OnCellItemTemplateChanged));

		public DataTemplate CellItemTemplate
		{
			get { return (DataTemplate)GetValue (CellItemTemplateProperty); }
			set { SetValue (CellItemTemplateProperty, value); }
		}

		static void OnCellItemTemplateChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GridDataEditor)d).OnCellItemTemplateChanged (e);
		}

		/// <summary>
		/// Either sets the inner cell item template to the user-specified CellItemTemplate or creates
		/// a new template that is simply a TextBox bound to the property specified by the
		/// CellMemberPath property.
		/// </summary>
		/// <param name="e">The DependentyPropertyChangedEventArgs of the change</param>
		protected virtual void OnCellItemTemplateChanged (DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				_innerCellItemTemplate = (DataTemplate)e.NewValue;
			}
			else
			{
				// A null template goes back to a TextBox built from CellMemberPath. A null path
				// gives Path=.
				_innerCellItemTemplate = XamlToDataTemplate (ItemTemplateText.Replace ("%Path%", EffectiveCellMemberPath ()));
			}
		}
		#endregion

		#region Inner Cell Edit Template
		public static readonly DependencyProperty CellEditTemplateProperty =
			DependencyProperty.Register ("CellEditTemplate", typeof (DataTemplate), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (null, OnCellEditTemplateChanged));

		public DataTemplate CellEditTemplate
		{
			get { return (DataTemplate)GetValue (CellEditTemplateProperty); }
			set { SetValue (CellEditTemplateProperty, value); }
		}

		static void OnCellEditTemplateChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GridDataEditor)d).OnCellEditTemplateChanged (e);
		}

		/// <summary>
		/// Either sets the inner cell edit template to the user-specified CellEditTemplate or creates
		/// a new template that is simply a TextBox bound to the property specified by the
		/// CellMemberPath property, using (a custom made) style for a non-standard behaving
		/// text box that selects all the text in the box when you tab to it and restores the Text
		/// property of the text box when the Esc button is hit.
		/// </summary>
		/// <param name="e">The DependentyPropertyChangedEventArgs of the change</param>
		protected virtual void OnCellEditTemplateChanged (DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				_innerCellEditTemplate = (DataTemplate)e.NewValue;
			}
			else
			{
				_innerCellEditTemplate = XamlToDataTemplate (EditTemplateText.Replace ("%Path%", EffectiveCellMemberPath ()));
			}
		}
		#endregion

		#region Inner Header Item Template
		public static readonly DependencyProperty HeaderItemTemplateProperty =
			DependencyProperty.Register ("HeaderItemTemplate", typeof (DataTemplate), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (null, OnHeaderItemTemplateChanged));

		public DataTemplate HeaderItemTemplate
		{
			get { return (DataTemplate)GetValue (HeaderItemTemplateProperty); }
			set { SetValue (HeaderItemTemplateProperty, value); }
		}

		static void OnHeaderItemTemplateChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GridDataEditor)d).OnHeaderItemTemplateChanged (e);
		}

		/// <summary>
		/// Either sets the inner header item template to the user-specified HeaderItemTemplate or creates
		/// a new template that is simply a read-only TextBox bound to the property specified by the
		/// HeaderMemberPath property.
		/// </summary>
		/// <param name="e">The DependentyPropertyChangedEventArgs of the change</param>
		protected virtual void OnHeaderItemTemplateChanged (DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				_innerHeaderItemTemplate = (DataTemplate)e.NewValue;
			}
			else
			{
				// A null template goes back to a TextBox built from HeaderMemberPath. A null path
				// gives Path=.
				_innerHeaderItemTemplate = XamlToDataTemplate (ItemTemplateText.Replace ("%Path%", EffectiveHeaderMemberPath ()));
			}
		}
		#endregion

		#region Inner Header Edit Template
		public static readonly DependencyProperty HeaderEditTemplateProperty =
			DependencyProperty.Register ("HeaderEditTemplate", typeof (DataTemplate), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (null, OnHeaderEditTemplateChanged));

		public DataTemplate HeaderEditTemplate
		{
			get { return (DataTemplate)GetValue (HeaderEditTemplateProperty); }
			set { SetValue (HeaderEditTemplateProperty, value); }
		}

		static void OnHeaderEditTemplateChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GridDataEditor)d).OnHeaderEditTemplateChanged (e);
		}

		/// <summary>
		/// Either sets the inner header edit template to the user-specified HeaderEditTemplate or creates
		/// a new template that is simply a TextBox bound to the property specified by the
		/// HeaderMemberPath property, using (a custom made) style for a non-standard behaving
		/// text box that selects all the text in the box when you tab to it and restores the Text
		/// property of the text box when the Esc button is hit.
		/// </summary>
		/// <param name="e">The DependentyPropertyChangedEventArgs of the change</param>
		protected virtual void OnHeaderEditTemplateChanged (DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				_innerHeaderEditTemplate = (DataTemplate)e.NewValue;
			}
			else
			{
				_innerHeaderEditTemplate = XamlToDataTemplate (EditTemplateText.Replace ("%Path%", EffectiveHeaderMemberPath ()));
			}
		}
		#endregion

		#region CellMemberPath
		public static readonly DependencyProperty CellMemberPathProperty =
			DependencyProperty.Register ("CellMemberPath", typeof (string), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (null, OnCellMemberPathChanged));

		public string CellMemberPath
		{
			get { return (string)GetValue (CellMemberPathProperty); }
			set { SetValue (CellMemberPathProperty, value); }
		}

		static void OnCellMemberPathChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GridDataEditor)d).OnCellMemberPathChanged (e);
		}

		/// <summary>
		/// Update the cell item/edit templates if the corresponding templates aren't set (i.e., if they're still the defaults).
		/// </summary>
		/// <param name="e">The DependentyPropertyChangedEventArgs of the change</param>
		protected virtual void OnCellMemberPathChanged (DependencyPropertyChangedEventArgs e)
		{
			// A path change rebuilds only the templates that the user has not supplied.
			if (CellItemTemplate == null)
			{
				_innerCellItemTemplate = XamlToDataTemplate (ItemTemplateText.Replace ("%Path%", EffectiveCellMemberPath ()));
			}

			if (CellEditTemplate == null)
			{
				_innerCellEditTemplate = XamlToDataTemplate (EditTemplateText.Replace ("%Path%", EffectiveCellMemberPath ()));
			}
		}

		/// <summary>
		/// Gets CellMemberPath.
		/// </summary>
		private string EffectiveCellMemberPath ()
		{
			return CellMemberPath;
		}
		#endregion

		#region HeaderMemberPath
		public static readonly DependencyProperty HeaderMemberPathProperty =
			DependencyProperty.Register ("HeaderMemberPath", typeof (string), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (null, OnHeaderMemberPathChanged));

		public string HeaderMemberPath
		{
			get { return (string)GetValue (HeaderMemberPathProperty); }
			set { SetValue (HeaderMemberPathProperty, value); }
		}

		static void OnHeaderMemberPathChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GridDataEditor)d).OnHeaderMemberPathChanged (e);
		}

		/// <summary>
		/// Update the header item/edit templates if the corresponding templates aren't set (i.e., if they're still the defaults).
		/// </summary>
		/// <param name="e">The DependentyPropertyChangedEventArgs of the change</param>
		protected virtual void OnHeaderMemberPathChanged (DependencyPropertyChangedEventArgs e)
		{
			// A path change rebuilds only the templates that the user has not supplied.
			if (HeaderItemTemplate == null)
			{
				_innerHeaderItemTemplate = XamlToDataTemplate (ItemTemplateText.Replace ("%Path%", EffectiveHeaderMemberPath ()));
			}

			if (HeaderEditTemplate == null)
			{
				_innerHeaderEditTemplate = XamlToDataTemplate (EditTemplateText.Replace ("%Path%", EffectiveHeaderMemberPath ()));
			}
		}

		/// <summary>
		/// Gets HeaderMemberPath.
		/// </summary>
		private string EffectiveHeaderMemberPath ()
		{
			return HeaderMemberPath;
		}
		#endregion

		#region CanUserResizeColumns
		public static readonly DependencyProperty CanUserResizeColumnsProperty =
			DependencyProperty.Register ("CanUserResizeColumns", typeof (bool), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (false));

		public bool CanUserResizeColumns
		{
			get { return (bool)GetValue (CanUserResizeColumnsProperty); }
			set { SetValue (CanUserResizeColumnsProperty, value); }
		}
		#endregion

		#region CanUserResizeRows
		public static readonly DependencyProperty CanUserResizeRowsProperty =
			DependencyProperty.Register ("CanUserResizeRows", typeof (bool), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (false));

		public bool CanUserResizeRows
		{
			get { return (bool)GetValue (CanUserResizeRowsProperty); }
			set { SetValue (CanUserResizeRowsProperty, value); }
		}
		#endregion

		#region AreHeadersFocusable
		public static readonly DependencyProperty AreHeadersFocusableProperty =
			DependencyProperty.Register ("AreHeadersFocusable", typeof (bool), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (true));

		public bool AreHeadersFocusable
		{
			get { return (bool)GetValue (AreHeadersFocusableProperty); }
			set { SetValue (AreHeadersFocusableProperty, value); }
		}
		#endregion

		#region AreHeadersReadOnly
		public static readonly DependencyProperty AreHeadersReadOnlyProperty =
			DependencyProperty.Register ("AreHeadersReadOnly", typeof (bool), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (false));

		public bool AreHeadersReadOnly
		{
			get { return (bool)GetValue (AreHeadersReadOnlyProperty); }
			set { SetValue (AreHeadersReadOnlyProperty, value); }
		}
		#endregion

		#region AreCellsReadOnly
		public static readonly DependencyProperty AreCellsReadOnlyProperty =
			DependencyProperty.Register ("AreCellsReadOnly", typeof (bool), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (false));

		public bool AreCellsReadOnly
		{
			get { return (bool)GetValue (AreCellsReadOnlyProperty); }
			set { SetValue (AreCellsReadOnlyProperty, value); }
		}
		#endregion

		#region CurrentCellBackground
		public static readonly DependencyProperty CurrentCellBackgroundProperty =
			DependencyProperty.Register ("CurrentCellBackground", typeof (Brush), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (null));

		public Brush CurrentCellBackground
		{
			get { return (Brush)GetValue (CurrentCellBackgroundProperty); }
			set { SetValue (CurrentCellBackgroundProperty, value); }
		}
		#endregion

		#region AutoFitOnCurrentCellDeactivated
		public static readonly DependencyProperty AutoFitOnCurrentCellDeactivatedProperty =
			DependencyProperty.Register ("AutoFitOnCurrentCellDeactivated", typeof (bool), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (false));

		public bool AutoFitOnCurrentCellDeactivated
		{
			get { return (bool)GetValue (AutoFitOnCurrentCellDeactivatedProperty); }
			set { SetValue (AutoFitOnCurrentCellDeactivatedProperty, value); }
		}
		#endregion

		#region ColumnMaxWidth
		public static readonly DependencyProperty ColumnMaxWidthProperty =
			DependencyProperty.Register ("ColumnMaxWidth", typeof (double), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (double.PositiveInfinity));

		public double ColumnMaxWidth
		{
			get { return (double)GetValue (ColumnMaxWidthProperty); }
			set { SetValue (ColumnMaxWidthProperty, value); }
		}
		#endregion

		#region ColumnMinWidth
		public static readonly DependencyProperty ColumnMinWidthProperty =
			DependencyProperty.Register ("ColumnMinWidth", typeof (double), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (
		0.0, /* default value*/
		new PropertyChangedCallback (OnColumnMinWidthChanged), /* changed callback */
		new CoerceValueCallback (OnColumnMinWidthCoerceValue)));


		public double ColumnMinWidth
		{
			get { return (double)GetValue (ColumnMinWidthProperty); }
			set { SetValue (ColumnMinWidthProperty, value); }
		}

		private static void OnColumnMinWidthChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// nothing to do
		}

		private static object OnColumnMinWidthCoerceValue (DependencyObject d, object baseValue)
		{
			// UnsetValue is passed through unchanged. Negative values become 0, for example -5
			// becomes 0.
			if (baseValue == DependencyProperty.UnsetValue)
				return baseValue;
			// change the base value if necessary


			try
			{
				double minValue = Convert.ToDouble (baseValue);
				baseValue = Math.Max (0.0, minValue);
			}
			catch
			{
			}

			return baseValue;
		}
		#endregion

		#region RowMinHeight
		public static readonly DependencyProperty RowMinHeightProperty =
			DependencyProperty.Register ("RowMinHeight", typeof (double), typeof (GridDataEditor),
				new FrameworkPropertyMetadata (
		0.0, /* default value*/
		new PropertyChangedCallback (OnRowMinHeightChanged), /* changed callback */
		new CoerceValueCallback (OnRowMinHeightCoerceValue)));


		public double RowMinHeight
		{
			get { return (double)GetValue (RowMinHeightProperty); }
			set { SetValue (RowMinHeightProperty, value); }
		}

		private static void OnRowMinHeightChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// nothing to do
		}

		private static object OnRowMinHeightCoerceValue (DependencyObject d, object baseValue)
		{
			// UnsetValue is passed through unchanged. Negative values become 0, for example -5
			// becomes 0.
			if (baseValue == DependencyProperty.UnsetValue)
				return baseValue;
			// change the base value if necessary

			try
			{
				double minValue = Convert.ToDouble (baseValue);
				baseValue = Math.Max (0.0, minValue);
			}
			catch
			{
			}

			return baseValue;
		}
		#endregion

		#region HideHeaders
		/// <summary>
		/// Grid index 0 is reserved for the header row and column when this is 1. Every conversion
		/// between grid and inner indexes adds or subtracts this value. Set HideHeaders before
		/// assigning data, because UpdateSize and the data-changed methods read it at assignment
		/// time.
		/// </summary>
		private int _cellIndexOffset = 1; // offset of cell indexes due to grid view containing headers
		public bool HideHeaders
		{
			get { return _cellIndexOffset == 0; }
			set
			{
				if (this.HideHeaders != value)
				{
					_cellIndexOffset = value ? 0 : 1;
				}
			}
		}
		#endregion

		#region AutoFitCells
		private bool _autoFitCells = true;

		public bool AutoFitCells
		{
			get{ return _autoFitCells; }
			set{ _autoFitCells = value; }
		}
		#endregion

		#region Grid event handling
		private void grid_CurrentCellMoving (object sender, GridCurrentCellMovingEventArgs args)
		{
			// don't allow selection of headers with focusable property false
			if (!this.HideHeaders)
			{
				// The top-left corner cell is never made current while headers are shown.
				if (args.CellRowColumnIndex.ColumnIndex == 0 && args.CellRowColumnIndex.RowIndex == 0)
				{
					args.Cancel = true;
				}
				else if (!this.AreHeadersFocusable)
				{
					if (args.CellRowColumnIndex.ColumnIndex == 0 || args.CellRowColumnIndex.RowIndex == 0)
					{
						args.Cancel = true;
					}
				}
			}

			// only continue if we haven't decided to cancel the activation already
			if (!args.Cancel)
			{
				// figure out what the old and new cell positions will be (in inner cells indexing)
				int oldColumnIndex = _grid.CurrentCell.ColumnIndex - _cellIndexOffset;
				int oldRowIndex = _grid.CurrentCell.RowIndex - _cellIndexOffset;
				int newColumnIndex = args.CellRowColumnIndex.ColumnIndex - _cellIndexOffset;
				int newRowIndex = args.CellRowColumnIndex.RowIndex - _cellIndexOffset;

				// notify client (in inner cells indexing) and allow it to cancel the activation
				if (this.CellNavigating != null)
				{
					NavigatingEventArgs eventArgs = new NavigatingEventArgs (oldColumnIndex, oldRowIndex, newColumnIndex, newRowIndex);
					this.CellNavigating (this, eventArgs);
					// The client's Cancel overrides the grid's, so a handler can both allow and
					// block a move.
					args.Cancel = eventArgs.Cancel;
				}

				// if it's a mouse or key event, notify the client as well
				if (_isMouseDown || _isKeyDown)
				{
					if (!args.Cancel && this.CellClickNavigated != null)
					{
						this.CellClickNavigated (this, new CellPosition (newColumnIndex, newRowIndex));
					}
				}
			}
		}

		private void grid_CurrentCellMoved (object sender, GridCurrentCellMovedEventArgs args)
		{
			// keep track of the new location (in inner cell indexing)
			this.CurrentCellPosition = new CellPosition (_grid.CurrentCell.ColumnIndex - _cellIndexOffset, _grid.CurrentCell.RowIndex - _cellIndexOffset);
		}

		private void grid_QueryNextCurrentCellPosition (object sender, GridQueryNextCurrentCellPositionEventArgs args)
		{
			// notify client and let them choose the new location
			if (this.QueryNextCellPosition != null)
			{
				// old and new locations (in inner cell indexing)
				int oldColumn = _grid.CurrentCell.ColumnIndex - _cellIndexOffset;
				int oldRow = _grid.CurrentCell.RowIndex - _cellIndexOffset;
				int newColumn = args.ColIndex - _cellIndexOffset;
				int newRow = args.RowIndex - _cellIndexOffset;

				CellNavigationDirection direction = CellNavigationDirection.None;
				object eOut;
				// The grid's direction is mapped to CellNavigationDirection by name, ignoring
				// case. A name with no match leaves the direction as None.
				if (TryParseEnum<CellNavigationDirection> (args.Direction.ToString (), out eOut))
					direction = (CellNavigationDirection)eOut;

				QueryNavigateEventArgs eventArgs = new QueryNavigateEventArgs (oldColumn, oldRow, newColumn, newRow, direction);
				this.QueryNextCellPosition (this, eventArgs);

				// act on what the client decided
				if (eventArgs.Handled)
				{
					// adjust new location to outer cell indexing
					args.ColIndex = eventArgs.NextCellPosition.ColumnIndex + _cellIndexOffset;
					args.RowIndex = eventArgs.NextCellPosition.RowIndex + _cellIndexOffset;
					args.Handled = true;
					args.Result = true;
				}
			}
		}

		private static bool TryParseEnum<T> (string value, out object e)
		{
			try
			{
				e = Enum.Parse (typeof (T), value, true);
				return true;
			}
			catch
			{
				e = default (T);
				return false;
			}
		}

		private void grid_CurrentCellActivated (object sender, SyncfusionRoutedEventArgs args)
		{
			int column = _grid.CurrentCell.ColumnIndex;
			int row = _grid.CurrentCell.RowIndex;

			// inner cells get the current cell background; headers are only put into edit mode
			if ((column > 0 && row > 0) || HideHeaders)
			{
				// The grid model indexer takes the row first.
				_grid.Model[row, column].Background = CurrentCellBackground; // set background color
				if (!AreCellsReadOnly)
					_grid.CurrentCell.BeginEdit ();
			}
			else
			{
				if (!AreHeadersReadOnly)
					_grid.CurrentCell.BeginEdit ();
			}
		}

		private void grid_CurrentCellDeactivated (object sender, GridCurrentCellDeactivatedEventArgs args)
		{
			if (this.AutoFitOnCurrentCellDeactivated && AutoFitCells)
			{
				// These are grid indexes. Only the column and row that lost the current cell are
				// refitted.
				_grid.Model.ResizeColumnsToFit (GridRangeInfo.Col (args.CellRowColumnIndex.ColumnIndex), GridResizeToFitOptions.IncludeHeaders);
				_grid.Model.ResizeRowsToFit (GridRangeInfo.Row (args.CellRowColumnIndex.RowIndex), GridResizeToFitOptions.None);
			}

			// only inner cells carry the current cell background
			int column = args.CellRowColumnIndex.ColumnIndex;
			int row = args.CellRowColumnIndex.RowIndex;
			if ((column > 0 && row > 0) || HideHeaders)
			{
				_grid.Model[row, column].Background = null; // set background color
			}

			// Returns keyboard focus to the grid after the cell's edit TextBox goes away, so keys
			// keep reaching the grid.
			System.Windows.Input.Keyboard.Focus(_grid);
		}

		private void grid_CurrentCellStartEditing (object sender, SyncfusionCancelRoutedEventArgs args)
		{
			// focus activated cell's text box at Background priority to make sure other stuff gets initialized first (moving the cell, showing the edit template, etc)
			Dispatcher.BeginInvoke (new Action (TryFocusCurrentCellTextBox), System.Windows.Threading.DispatcherPriority.Background);
		}

		private void TryFocusCurrentCellTextBox ()
		{
			// Element is null when no cell element exists, and then nothing is focused.
			var element = _grid.CurrentCell.ActivateOptions.Element;
			if (element != null)
			{
				// if it is, return the first text box that can be focused in the edit template
				var textBox = VisualChildren (element).OfType<TextBox> ().FirstOrDefault (t => t.Focusable && !t.IsReadOnly);
				if (textBox != null)
					textBox.Focus ();
			}
		}

		private void grid_ResizingRows (object sender, GridResizingRowsEventArgs args)
		{
			// don't allow resizing grid rows (only inner) headers
			if (args.Reason == GridResizeCellsReason.QueryAllowResize)
			{
				// Only the row header column can offer a resize grip, and only when
				// CanUserResizeRows is set.
				if (_grid.PointToCellRowColumnIndex (args.Point).ColumnIndex == 0)
				{
					args.AllowResize = CanUserResizeRows;
				}
				else
				{
					args.AllowResize = false;
				}
			}

			// row resizing configuration if we're allowed
			if (CanUserResizeRows)
			{
				if (args.Reason == GridResizeCellsReason.MouseMove || args.Reason == GridResizeCellsReason.MouseUp)
				{
					// Drags at or below RowMinHeight pin the row to the minimum and reject the
					// resize.
					if (args.Height <= RowMinHeight)
					{
						_grid.Model.RowHeights[args.Rows.Top] = Math.Max (args.Height, RowMinHeight);
						args.AllowResize = false;
					}
				}
				if (args.Reason == GridResizeCellsReason.DoubleClick && this.AutoFitCells == true)
				{
					// Deferred so that the fit runs after the grid has finished its own
					// double-click handling.
					Dispatcher.BeginInvoke (new Action<int> (AutoFitRowHeight), args.Rows.Top);
				}
			}
		}

		private void grid_ResizingColumns (object sender, GridResizingColumnsEventArgs args)
		{
			// don't allow resizing grid columns (only inner) headers
			if (args.Reason == GridResizeCellsReason.QueryAllowResize)
			{
				// Only the column header row can offer a resize grip, and only when
				// CanUserResizeColumns is set.
				if (_grid.PointToCellRowColumnIndex (args.Point).RowIndex == 0)
				{
					args.AllowResize = CanUserResizeColumns;
				}
				else
				{
					args.AllowResize = false;
				}
			}

			// enforce minimum column width while resizing
			if (args.Reason == GridResizeCellsReason.MouseMove && CanUserResizeColumns && args.Width <= ColumnMinWidth)
			{
				// Drags at or below ColumnMinWidth pin the column to the minimum and reject the
				// resize.
				_grid.Model.ColumnWidths[args.Columns.Left] = Math.Max (args.Width, ColumnMinWidth);
				args.AllowResize = false;
			}

			// keep track of sizes user wants for columns and enforce minimum column width for user resizes
			if (args.Reason == GridResizeCellsReason.MouseUp && CanUserResizeColumns)
			{
				if (args.Width <= ColumnMinWidth)
				{
					_grid.Model.ColumnWidths[args.Columns.Left] = Math.Max (args.Width, ColumnMinWidth);
					args.AllowResize = false;
				}
				// args.Columns.Left is a grid column index, which matches how _userColumnWidths is
				// indexed.
				_userColumnWidths[args.Columns.Left] = args.Width;
				if (this.AutoFitCells == true)
					Dispatcher.BeginInvoke (new Action (AutoFitRowHeights));
			}

			// handle double clicks by resizing column width to fit new value
			if (args.Reason == GridResizeCellsReason.DoubleClick)
			{
				// A double-click drops the user's width (NaN), so the column goes back to fitted
				// sizing.
				_userColumnWidths[args.Columns.Left] = double.NaN;
				if (AutoFitCells == true)
					Dispatcher.BeginInvoke (new Action<int> (AutoFitColumnWidth), args.Columns.Left);
			}
		}

		private void Model_QueryCellInfo (object sender, GridQueryCellInfoEventArgs e)
		{
			if (HideHeaders)
			{
				// use templates hard-coded in code behind for outer cells
				e.Style.CellType = "DataBoundTemplate";
				e.Style.CellItemTemplate = _outerCellItemTemplate;
				e.Style.CellEditTemplate = _outerCellEditTemplate;
				e.Style.ReadOnly = this.AreCellsReadOnly;
			}
			else
			{
				if (e.Cell.ColumnIndex == 0 && e.Cell.RowIndex == 0)
				{
					// top-left cell
					e.Style.CellType = "Static";
					e.Style.Background = (Brush)Resources["headerBackgroundBrush"];
				}
				else if (e.Cell.ColumnIndex > 0 && e.Cell.RowIndex > 0)
				{
					// normal cells
					e.Style.CellType = "DataBoundTemplate";
					e.Style.CellItemTemplate = _outerCellItemTemplate;
					e.Style.CellEditTemplate = _outerCellEditTemplate;
					e.Style.ReadOnly = this.AreCellsReadOnly;
				}
				else
				{
					// headers
					e.Style.CellType = "DataBoundTemplate";
					e.Style.CellItemTemplate = _outerHeaderItemTemplate;
					e.Style.CellEditTemplate = _outerHeaderEditTemplate;
					e.Style.Background = (Brush)Resources["headerBackgroundBrush"];
					e.Style.ReadOnly = this.AreHeadersReadOnly;
				}
			}

			// The Tag lets templates reach this editor through the cell style.
			e.Style.Tag = this;
		}

		/// <summary>
		/// Restores the original text if the Esc key is pressed while a cell is being edited
		/// </summary>
		private void grid_CurrentCellPreviewKeyDown (object sender, GridCellKeyEventArgs args)
		{
			if (args.Key == System.Windows.Input.Key.Escape)
			{
				// if in edit mode, cancel editing (restore original text)
				TextBox focusedTextBox = System.Windows.Input.Keyboard.FocusedElement as TextBox;
				if (focusedTextBox != null)
				{
					BindingExpression expression = focusedTextBox.GetBindingExpression (TextBox.TextProperty);
					// UpdateTarget reloads the Text from its source, discarding what was typed. An
					// inactive binding is left alone.
					if (expression != null && expression.Status == BindingStatus.Active)
					{
						expression.UpdateTarget ();
					}
				}
			}
		}
		#endregion

		#region FocusedTextBox
		void grid_GotKeyboardFocus (object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			this.FocusedTextBox = System.Windows.Input.Keyboard.FocusedElement as TextBox;
		}

		private System.Windows.Controls.TextBox _focusedTextBox;

		/// <summary>
		/// Gets the current TextBox (if any) that has focus.  Mimics the FocusedElement static property
		/// on Keyboard.
		/// </summary>
		private TextBox FocusedTextBox
		{
			get { return _focusedTextBox; }
			set
			{
				// The handler is moved from the old TextBox to the new one, so a TextBox never has
				// it attached twice.
				if (_focusedTextBox != value)
				{
					if (_focusedTextBox != null)
					{
						_focusedTextBox.PreviewKeyDown -= focusedTextBox_KeyDown;
					}
					_focusedTextBox = value;
					if (_focusedTextBox != null)
					{
						_focusedTextBox.PreviewKeyDown += focusedTextBox_KeyDown;
					}
				}
			}
		}

		void focusedTextBox_KeyDown (object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (_focusedTextBox != null)
			{
				switch (e.Key)
				{
					case System.Windows.Input.Key.Up:
						// Moves are deferred to Background priority, so the TextBox finishes
						// handling the key first.
						this.Dispatcher.BeginInvoke (new Action (() => _grid.CurrentCell.MoveUp ()), System.Windows.Threading.DispatcherPriority.Background);
						break;
					case System.Windows.Input.Key.Down:
						this.Dispatcher.BeginInvoke (new Action (() => _grid.CurrentCell.MoveDown ()), System.Windows.Threading.DispatcherPriority.Background);
						break;
					case System.Windows.Input.Key.Left:
						// Left leaves the cell only when the caret is at the start. Otherwise it
						// moves the caret within the text.
						if (_focusedTextBox.CaretIndex == 0)
						{
							this.Dispatcher.BeginInvoke (new Action (() => _grid.CurrentCell.MoveLeft ()), System.Windows.Threading.DispatcherPriority.Background);
						}
						break;
					case System.Windows.Input.Key.Right:
						int textLength = 0; // start with length 0
						if (_focusedTextBox.Text != null)			// check if it is null and only then do we get the length of the string or if the string is empty we get 0
						{
							textLength = _focusedTextBox.Text.Length;
						}
						// Right leaves the cell only when the caret is after the last character.
						if (_focusedTextBox.CaretIndex == textLength)
						{
							this.Dispatcher.BeginInvoke (new Action (() => _grid.CurrentCell.MoveRight ()), System.Windows.Threading.DispatcherPriority.Background);
						}
						break;
					default:
						break;
				}
			}
		}
		#endregion

		#region Public events
		public event EventHandler LayoutRefreshed;
		public event EventHandler<NavigatingEventArgs> CellNavigating;
		public event EventHandler<QueryNavigateEventArgs> QueryNextCellPosition;
		public event EventHandler45<CellPosition> CellClickNavigated;
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the column header data to display in the edit control.
		/// </summary>
		public object[] ColumnHeaderData
		{
			get { return _columnHeaderData; }
			// The comparison is by reference. Changing elements of the same array and assigning it
			// again does not update the grid.
			set
			{
				if (_columnHeaderData != value)
				{
					_columnHeaderData = value;
					UpdateSize ();
					OnColumnHeaderDataChanged ();
					QueueRefreshUI ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the row header data to display in the edit control.
		/// </summary>
		public object[] RowHeaderData
		{
			get { return _rowHeaderData; }
			set
			{
				// The comparison is by reference. Changing elements of the same array and
				// assigning it again does not update the grid.
				if (_rowHeaderData != value)
				{
					_rowHeaderData = value;
					UpdateSize ();
					OnRowHeaderDataChanged ();
					QueueRefreshUI ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the data to display in the edit control.
		/// </summary>
		/// <remarks>
		/// The first dimension of the array is the column index and the second is the row index.
		/// </remarks>
		public object[,] CellData
		{
			get { return _cellData; }
			set
			{
				// The comparison is by reference. Changing elements of the same array and
				// assigning it again does not update the grid.
				if (_cellData != value)
				{
					_cellData = value;
					UpdateSize ();
					OnCellDataChanged ();
					QueueRefreshUI ();
				}
			}
		}

		/// <summary>
		/// Gets the internal SFGridControl.
		/// </summary>
		public GridControl SFGridControl
		{
			get { return _grid; }
		}

		/// <summary>
		/// Gets the internal ScrollViewer.
		/// </summary>
		public ScrollViewer ScrollViewer
		{
			get { return _scrollViewer; }
		}

		/// <summary>
		/// Gets the current cell position.
		/// </summary>
		public CellPosition CurrentCellPosition
		{
			get { return _currentCellPosition; }
			private set
			{
				if (_currentCellPosition != value)
				{
					_currentCellPosition = value;
					NotifyPropertyChanged ("CurrentCellPosition");
				}
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Sets the current cell position.
		/// </summary>
		/// <param name="columnIndex">The column index of the current cell.</param>
		/// <param name="rowIndex">The row index of the current cell.</param>
		public void SetCurrentCellPosition (int columnIndex, int rowIndex)
		{
			// MoveTo takes the row first. Inner indexes are shifted by the header offset.
			_grid.CurrentCell.MoveTo (rowIndex + _cellIndexOffset, columnIndex + _cellIndexOffset);
		}
		#endregion

		#region Private helper methods
		/// <summary>
		/// Makes sure that the size of the grid is at least as large as the data
		/// </summary>
		private void UpdateSize ()
		{
			// calculate the larger of the number of column headers we have and
			// the number of columns of data we have
			int columnCount = 0;
			// Header data is ignored for sizing when headers are hidden, so the grid is only as
			// large as the cell data.
			if (_columnHeaderData != null && !HideHeaders)
				columnCount = _columnHeaderData.Length;
			if (_cellData != null)
				columnCount = Math.Max (columnCount, _cellData.GetLength (0));

			// ditto for rows
			int rowCount = 0;
			if (_rowHeaderData != null && !HideHeaders)
				rowCount = _rowHeaderData.Length;
			if (_cellData != null)
				rowCount = Math.Max (rowCount, _cellData.GetLength (1));
			_columnCount = columnCount;
			_rowCount = rowCount;

			// update the grid's size and track user width settings
			_grid.Model.ColumnCount = _columnCount + _cellIndexOffset;
			_grid.Model.RowCount = _rowCount + _cellIndexOffset;
			// The list holds one entry per grid column, header column included, indexed by grid
			// column index. NaN means the user has set no width. For example, 3 data columns give
			// 4 entries, with index 0 for the header column. Widths already recorded are kept when
			// the column count changes.
			List<double> newUserColumnWidths = new List<double> (_columnCount + 1);
			for (int i = 0; i < _columnCount + 1; i++)
			{
				if (i < _userColumnWidths.Count)
					newUserColumnWidths.Add (_userColumnWidths[i]);
				else
					newUserColumnWidths.Add (double.NaN);
			}

			_userColumnWidths = newUserColumnWidths;
		}

		private void OnColumnHeaderDataChanged ()
		{
			if (HideHeaders)
				return;
			int count = 0;
			if (_columnHeaderData != null && !HideHeaders)
				count = _columnHeaderData.Length;

			for (int i = 0; i < _columnCount; i++)
			{
				if (i < count)
				{
					// Row 0 holds the column headers. Grid columns beyond the header data are
					// cleared to null.
					_grid.Model[0, i + _cellIndexOffset].CellValue = _columnHeaderData[i];
				}
				else
				{
					_grid.Model[0, i + _cellIndexOffset].CellValue = null;
				}
			}
		}

		private void OnRowHeaderDataChanged ()
		{
			if (HideHeaders)
				return;
			int count = 0;
			if (_rowHeaderData != null && !HideHeaders)
				count = _rowHeaderData.Length;

			for (int i = 0; i < _rowCount; i++)
			{
				if (i < count)
				{
					// Column 0 holds the row headers. Grid rows beyond the header data are cleared
					// to null.
					_grid.Model[i + _cellIndexOffset, 0].CellValue = _rowHeaderData[i];
				}
				else
				{
					_grid.Model[i + _cellIndexOffset, 0].CellValue = null;
				}
			}
		}

		private void OnCellDataChanged ()
		{
			int colCount = 0; // count
			int rowCount = 0; // length
			if (_cellData != null)
			{
				colCount = _cellData.GetLength (0);
				rowCount = _cellData.GetLength (1);
			}

			for (int j = 0; j < _rowCount; j++)
			{
				for (int i = 0; i < _columnCount; i++)
				{
					if (i < colCount && j < rowCount)
					{
						// _cellData is indexed [column, row], while the grid model indexer is
						// [row, column].
						_grid.Model[j + _cellIndexOffset, i + _cellIndexOffset].CellValue = _cellData[i, j];
					}
					else
					{
						_grid.Model[j + _cellIndexOffset, i + _cellIndexOffset].CellValue = null;
					}
				}
			}
		}

		private void QueueRefreshUI ()
		{
			// Setting headers and cell data in a row triggers only one refresh, run at Background
			// priority after the setters return.
			if (!_refreshQueued)
			{
				_refreshQueued = true;
				Dispatcher.BeginInvoke (new Action (RefreshUI), System.Windows.Threading.DispatcherPriority.Background);
			}
		}

		private void RefreshUI ()
		{
			// Before the control is loaded, the refresh is deferred to the Loaded event.
			// _refreshQueued stays true meanwhile, so further QueueRefreshUI calls do not queue
			// more refreshes.
			if (!this.IsLoaded)
			{
				this.Loaded += (o, e) => { RefreshUI (); };
				return;
			}

			_refreshQueued = false;
			// Any active cell, and its edit template, is ended before the grid is redrawn and
			// refitted to the new data.
			_grid.CurrentCell.Deactivate ();

			_grid.Model.InvalidateVisual ();

			if (AutoFitCells)
			{
				_grid.Model.ResizeColumnsToFit (GridRangeInfo.Table (), GridResizeToFitOptions.IncludeHeaders);
				_grid.Model.ResizeRowsToFit (GridRangeInfo.Table (), GridResizeToFitOptions.None);
			}

			if (LayoutRefreshed != null)
				LayoutRefreshed (this, EventArgs.Empty);
		}

		private static DataTemplate XamlToDataTemplate (string xamlString)
		{
			// XamlReader.Load throws if the path inserted into the template text produces invalid
			// XAML.
			return (DataTemplate)System.Windows.Markup.XamlReader.Load (XmlReader.Create (new StringReader (xamlString)));
		}

		/// <summary>
		/// Returns all visual descendants of an object (depth first), found with
		/// <see cref="System.Windows.Media.VisualTreeHelper.GetChild"/>, as an <see cref="IEnumerable{T}"/>.
		/// </summary>
		/// <param name="obj">
		/// The object whose visual descendants this method returns.
		/// </param>
		static IEnumerable<DependencyObject> VisualChildren (DependencyObject obj)
		{
			// Pre-order depth-first search: a child is yielded before its own descendants.
			int childCount = VisualTreeHelper.GetChildrenCount (obj);
			for (int i = 0; i < childCount; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild (obj, i);
				if (child != null)
				{
					yield return child;
					foreach (DependencyObject otherChild in VisualChildren (child))
					{
						yield return otherChild;
					}
				}
			}
		}
		#endregion

		#region Internal properties
		/// <summary>
		/// Gets the list of user-defined column widths.
		/// </summary>
		internal IList<double> UserColumnWidths
		{ get { return _userColumnWidths; } }
		#endregion

		#region Public methods
		/// <summary>
		/// Gets the column widths set by the user (NaN where the user has set none).
		/// </summary>
		public double[] GetUserColumnWidths ()
		{
			// The array is a copy, indexed by grid column, with NaN where no width is set.
			return _userColumnWidths.ToArray ();
		}

		public void SetUserColumnWidth (int colIndex, double width)
		{
			_userColumnWidths[colIndex] = width;
		}

		/// <summary>
		/// Resizes all rows to fit their content.
		/// </summary>
		public void AutoFitRowHeights ()
		{
			_grid.Model.ResizeRowsToFit (GridRangeInfo.Table (), GridResizeToFitOptions.None);
		}

		/// <summary>
		/// Resizes a single row to fit its content.
		/// </summary>
		/// <param name="row">The grid index of the row.</param>
		private void AutoFitRowHeight (int row)
		{
			_grid.Model.ResizeRowsToFit (GridRangeInfo.Row (row), GridResizeToFitOptions.None);
		}

		public void AutoFitColumnWidths ()
		{
			// Unlike RefreshUI, this fit leaves out the headers.
			_grid.Model.ResizeColumnsToFit (GridRangeInfo.Table (), GridResizeToFitOptions.None);
		}

		/// <summary>
		/// Resizes a single column to fit its content, then resizes all rows to fit.
		/// </summary>
		/// <param name="column">The grid index of the column.</param>
		private void AutoFitColumnWidth (int column)
		{
			_grid.Model.ResizeColumnsToFit (GridRangeInfo.Col (column), GridResizeToFitOptions.None);
			// Every row is refitted, because a new column width can change wrapping in any row.
			_grid.Model.ResizeRowsToFit (GridRangeInfo.Table (), GridResizeToFitOptions.None);
		}
		#endregion
	}
}
