// Stand-in for Syncfusion's WPF GridControl (Syncfusion.Windows.Controls.Grid): a plain WPF control that lays its
// Model's cells out in rows and columns, shows each cell as text or through the cell's data templates, and keeps
// a current cell that the mouse and arrow keys move. Columns and rows are not resized by dragging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Syncfusion.Windows.ComponentModel;
using Syncfusion.Windows.Controls.Scroll;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.Grid")]

namespace Syncfusion.Windows.Controls.Grid
{
    /// <summary>
    /// Only CurrentCellBorder is read by this stub; the floating-cell, selection and column-sizing
    /// options are stored but change nothing, unlike in the library's grid.
    /// </summary>
    public class GridModelOptions
    {
        public bool EnableFloatingCell { get; set; }

        public GridSelectionFlags AllowSelection { get; set; }

        public GridControlLengthUnitType ColumnSizer { get; set; }

        public Brush CurrentCellBorder { get; set; }
    }

    public class GridModelSizer
    {
        public bool AllowAutoCalculateSize { get; set; }

        public bool ListenToSizeChanged { get; set; }
    }

    /// <summary>The grid's data and look: counts, sizes, styles and the cells' own styles.</summary>
    public class GridModel
    {
        private readonly Dictionary<long, GridStyleInfo> _cells = new Dictionary<long, GridStyleInfo>();
        private readonly Action _changed;
        private int _rowCount, _columnCount;

        internal GridModel(Action changed)
        {
            _changed = changed;
            RowHeights = new GridLineSizes(changed);
            ColumnWidths = new GridLineSizes(changed) { DefaultLineSize = 64 };
            TableStyle = new GridStyleInfo();
            HeaderStyle = new GridStyleInfo();
            Options = new GridModelOptions { AllowSelection = GridSelectionFlags.Any };
            Sizer = new GridModelSizer();
            HeaderRows = HeaderColumns = 1;
        }

        public int RowCount
        {
            get { return _rowCount; }
            set { _rowCount = value; _changed(); }
        }

        public int ColumnCount
        {
            get { return _columnCount; }
            set { _columnCount = value; _changed(); }
        }

        public int HeaderRows { get; set; }

        public int HeaderColumns { get; set; }

        public GridLineSizes RowHeights { get; private set; }

        public GridLineSizes ColumnWidths { get; private set; }

        public GridStyleInfo TableStyle { get; private set; }

        public GridStyleInfo HeaderStyle { get; private set; }

        public GridModelOptions Options { get; private set; }

        public GridModelSizer Sizer { get; private set; }

        /// <summary>Asked for each cell's style when the grid is drawn.</summary>
        public event GridQueryCellInfoEventHandler QueryCellInfo;

        /// <summary>The cell's own style (values set here stay with the cell).</summary>
        public GridStyleInfo this[int row, int column]
        {
            get
            {
                GridStyleInfo style;
                long key = ((long)row << 32) | (uint)column;
                if (!_cells.TryGetValue(key, out style))
                    _cells[key] = style = new GridStyleInfo { RowIndex = row, ColumnIndex = column };
                return style;
            }
        }

        /// <summary>Redraws the grid.</summary>
        public void InvalidateVisual()
        {
            _changed();
        }

        public void ResizeColumnsToFit(GridRangeInfo range, GridResizeToFitOptions options)
        {
            var handler = FitRequested;
            if (handler != null)
                handler(range, options, true);
        }

        public void ResizeRowsToFit(GridRangeInfo range, GridResizeToFitOptions options)
        {
            var handler = FitRequested;
            if (handler != null)
                handler(range, options, false);
        }

        internal event Action<GridRangeInfo, GridResizeToFitOptions, bool> FitRequested;

        /// <summary>The style a cell is drawn with: table style, header style, the cell's own, then QueryCellInfo.</summary>
        internal GridStyleInfo ComposedStyle(int row, int column)
        {
            var style = new GridStyleInfo { RowIndex = row, ColumnIndex = column };
            style.Merge(TableStyle);
            if (row < HeaderRows || column < HeaderColumns)
                style.Merge(HeaderStyle);
            GridStyleInfo own;
            if (_cells.TryGetValue(((long)row << 32) | (uint)column, out own))
                style.Merge(own);
            var handler = QueryCellInfo;
            if (handler != null)
                handler(this, new GridQueryCellInfoEventArgs(style));
            return style;
        }
    }

    public class GridCurrentCellActivateOptions
    {
        /// <summary>The element showing the current cell's content.</summary>
        public UIElement Element { get; internal set; }
    }

    /// <summary>The grid's current cell.</summary>
    public class GridCurrentCell
    {
        private readonly GridControl _grid;

        internal GridCurrentCell(GridControl grid)
        {
            _grid = grid;
            RowIndex = ColumnIndex = -1;
            ActivateOptions = new GridCurrentCellActivateOptions();
        }

        public int RowIndex { get; internal set; }

        public int ColumnIndex { get; internal set; }

        public bool IsEditing { get; internal set; }

        public GridCurrentCellActivateOptions ActivateOptions { get; private set; }

        public bool MoveTo(int rowIndex, int columnIndex)
        {
            return _grid.MoveCurrentCell(rowIndex, columnIndex);
        }

        public bool MoveUp()
        {
            return _grid.MoveInDirection(GridDirectionType.Up);
        }

        public bool MoveDown()
        {
            return _grid.MoveInDirection(GridDirectionType.Down);
        }

        public bool MoveLeft()
        {
            return _grid.MoveInDirection(GridDirectionType.Left);
        }

        public bool MoveRight()
        {
            return _grid.MoveInDirection(GridDirectionType.Right);
        }

        public bool BeginEdit()
        {
            return _grid.BeginEdit();
        }

        public void Deactivate()
        {
            _grid.DeactivateCurrentCell();
        }
    }

    /// <summary>
    /// The cells sit in a plain WPF Grid with no scroll bars and no virtualizing, so every cell
    /// gets an element and content beyond the control's bounds cannot be scrolled to, whereas the
    /// library's grid scrolls and creates elements only for visible cells.
    /// </summary>
    public class GridControl : Control
    {
        private readonly System.Windows.Controls.Grid _panel = new System.Windows.Controls.Grid();
        private readonly Dictionary<long, ContentControl> _cellElements = new Dictionary<long, ContentControl>();
        private bool _refreshQueued;

        public GridControl()
        {
            Model = new GridModel(QueueRefresh);
            Model.FitRequested += FitToContent;
            CurrentCell = new GridCurrentCell(this);
            Focusable = true;
            AddVisualChild(_panel);
            PreviewKeyDown += OnGridPreviewKeyDown;
        }

        public GridModel Model { get; private set; }

        public GridCurrentCell CurrentCell { get; private set; }

        public GridLineSizes RowHeights
        {
            get { return Model.RowHeights; }
        }

        public GridLineSizes ColumnWidths
        {
            get { return Model.ColumnWidths; }
        }

        public event GridCellClickEventHandler CellClick;

        public event EventHandler<GridCurrentCellMovingEventArgs> CurrentCellMoving;

        public event EventHandler<GridCurrentCellMovedEventArgs> CurrentCellMoved;

        public event EventHandler<GridQueryNextCurrentCellPositionEventArgs> QueryNextCurrentCellPosition;

        public event EventHandler<SyncfusionRoutedEventArgs> CurrentCellActivated;

        public event EventHandler<GridCurrentCellDeactivatedEventArgs> CurrentCellDeactivated;

        public event EventHandler<SyncfusionCancelRoutedEventArgs> CurrentCellStartEditing;

        public event EventHandler<GridCellKeyEventArgs> CurrentCellPreviewKeyDown;

        /// <summary>Declared for the callers; this grid is not resized by dragging, so it is never raised.</summary>
        public event EventHandler<GridResizingColumnsEventArgs> ResizingColumns;

        /// <summary>Declared for the callers; this grid is not resized by dragging, so it is never raised.</summary>
        public event EventHandler<GridResizingRowsEventArgs> ResizingRows;

        /// <summary>The cell under a point of this control, or (-1, -1).</summary>
        public RowColumnIndex PointToCellRowColumnIndex(Point point)
        {
            return new RowColumnIndex(LineAt(point.Y, Model.RowCount, Model.RowHeights), LineAt(point.X, Model.ColumnCount, Model.ColumnWidths));
        }

        private static int LineAt(double offset, int count, GridLineSizes sizes)
        {
            double position = 0;
            for (int i = 0; i < count; i++)
            {
                position += sizes[i];
                if (offset < position)
                    return i;
            }
            return -1;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _panel;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (_refreshQueued)
                Refresh();
            _panel.Measure(constraint);
            return _panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _panel.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void QueueRefresh()
        {
            if (_refreshQueued)
                return;
            _refreshQueued = true;
            InvalidateMeasure();
        }

        /// <summary>Builds one element per cell from the model.</summary>
        private void Refresh()
        {
            _refreshQueued = false;
            _panel.Children.Clear();
            _panel.RowDefinitions.Clear();
            _panel.ColumnDefinitions.Clear();
            _cellElements.Clear();
            for (int r = 0; r < Model.RowCount; r++)
                _panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Model.RowHeights[r]) });
            for (int c = 0; c < Model.ColumnCount; c++)
                _panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Model.ColumnWidths[c]) });
            for (int r = 0; r < Model.RowCount; r++)
            {
                for (int c = 0; c < Model.ColumnCount; c++)
                {
                    var cell = new ContentControl { Focusable = false };
                    System.Windows.Controls.Grid.SetRow(cell, r);
                    System.Windows.Controls.Grid.SetColumn(cell, c);
                    int row = r, column = c;
                    cell.MouseLeftButtonUp += (s, e) => OnCellClick(row, column);
                    _cellElements[CellKey(r, c)] = cell;
                    FillCell(cell, r, c);
                    _panel.Children.Add(cell);
                }
            }
        }

        private static long CellKey(int row, int column)
        {
            return ((long)row << 32) | (uint)column;
        }

        private void FillCell(ContentControl cell, int row, int column)
        {
            var style = Model.ComposedStyle(row, column);
            bool editing = CurrentCell.IsEditing && row == CurrentCell.RowIndex && column == CurrentCell.ColumnIndex;
            var pen = style.Borders.All;
            var border = new Border
            {
                Background = style.Background,
                BorderBrush = pen == null ? null : pen.Brush,
                BorderThickness = new Thickness(pen == null ? 0 : pen.Thickness),
                Padding = new Thickness(2)
            };
            if (row == CurrentCell.RowIndex && column == CurrentCell.ColumnIndex && Model.Options.CurrentCellBorder != null)
                border.BorderBrush = Model.Options.CurrentCellBorder;
            FrameworkElement content;
            // Only DataBoundTemplate cells use templates; every other cell type, including text
            // box, check box and combo box cells, shows its value as plain text, and editing such
            // a cell shows no editor, unlike the library.
            if (style.CellType == "DataBoundTemplate")
            {
                content = new ContentPresenter
                {
                    Content = new GridCellBoundWrapper(style),
                    ContentTemplate = editing && style.ReadOnly != true && style.CellEditTemplate != null ? style.CellEditTemplate : style.CellItemTemplate
                };
            }
            else
            {
                content = new TextBlock { Text = style.CellValue == null ? string.Empty : style.CellValue.ToString() };
            }
            content.HorizontalAlignment = style.HorizontalAlignment ?? HorizontalAlignment.Stretch;
            content.VerticalAlignment = style.VerticalAlignment ?? VerticalAlignment.Stretch;
            border.Child = content;
            cell.Content = border;
            if (row == CurrentCell.RowIndex && column == CurrentCell.ColumnIndex)
                CurrentCell.ActivateOptions.Element = content;
        }

        private void RefillCell(int row, int column)
        {
            ContentControl cell;
            if (_cellElements.TryGetValue(CellKey(row, column), out cell))
                FillCell(cell, row, column);
        }

        private void OnCellClick(int row, int column)
        {
            var handler = CellClick;
            if (handler != null)
                handler(this, new GridCellClickEventArgs(row, column));
            MoveCurrentCell(row, column);
            Focus();
        }

        internal bool MoveCurrentCell(int row, int column)
        {
            if (row < 0 || column < 0 || row >= Model.RowCount || column >= Model.ColumnCount)
                return false;
            if (row == CurrentCell.RowIndex && column == CurrentCell.ColumnIndex)
                return true;
            var moving = new GridCurrentCellMovingEventArgs(new RowColumnIndex(row, column));
            Raise(CurrentCellMoving, moving);
            if (moving.Cancel)
                return false;
            var from = new RowColumnIndex(CurrentCell.RowIndex, CurrentCell.ColumnIndex);
            DeactivateCurrentCell();
            CurrentCell.RowIndex = row;
            CurrentCell.ColumnIndex = column;
            RefillCell(row, column);
            Raise(CurrentCellMoved, new GridCurrentCellMovedEventArgs(from));
            Raise(CurrentCellActivated, new SyncfusionRoutedEventArgs());
            return true;
        }

        internal bool MoveInDirection(GridDirectionType direction)
        {
            int row = CurrentCell.RowIndex + (direction == GridDirectionType.Down ? 1 : direction == GridDirectionType.Up ? -1 : 0);
            int column = CurrentCell.ColumnIndex + (direction == GridDirectionType.Right ? 1 : direction == GridDirectionType.Left ? -1 : 0);
            var query = new GridQueryNextCurrentCellPositionEventArgs(direction, row, column);
            Raise(QueryNextCurrentCellPosition, query);
            if (query.Handled && !query.Result)
                return false;
            return MoveCurrentCell(query.RowIndex, query.ColIndex);
        }

        internal bool BeginEdit()
        {
            if (CurrentCell.RowIndex < 0 || CurrentCell.IsEditing)
                return CurrentCell.IsEditing;
            var start = new SyncfusionCancelRoutedEventArgs();
            Raise(CurrentCellStartEditing, start);
            if (start.Cancel)
                return false;
            CurrentCell.IsEditing = true;
            RefillCell(CurrentCell.RowIndex, CurrentCell.ColumnIndex);
            return true;
        }

        internal void DeactivateCurrentCell()
        {
            if (CurrentCell.RowIndex < 0)
                return;
            int row = CurrentCell.RowIndex, column = CurrentCell.ColumnIndex;
            // Leaving the cell drops the editing state here without raising any validating or
            // end-edit event, whereas the library raises those events before the cell is
            // deactivated.
            CurrentCell.IsEditing = false;
            CurrentCell.RowIndex = CurrentCell.ColumnIndex = -1;
            CurrentCell.ActivateOptions.Element = null;
            RefillCell(row, column);
            Raise(CurrentCellDeactivated, new GridCurrentCellDeactivatedEventArgs(new RowColumnIndex(row, column)));
        }

        private void OnGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var args = new GridCellKeyEventArgs(e.Key);
            Raise(CurrentCellPreviewKeyDown, args);
            if (args.Handled)
            {
                e.Handled = true;
                return;
            }
            bool moved = false;
            // Only the arrow keys and F2 are handled here; Tab, Enter, Escape, Home, End and the
            // paging keys do nothing, whereas the library's grid moves the current cell or ends
            // editing with them.
            if (e.Key == Key.Up) moved = MoveInDirection(GridDirectionType.Up);
            else if (e.Key == Key.Down) moved = MoveInDirection(GridDirectionType.Down);
            else if (e.Key == Key.Left && !CurrentCell.IsEditing) moved = MoveInDirection(GridDirectionType.Left);
            else if (e.Key == Key.Right && !CurrentCell.IsEditing) moved = MoveInDirection(GridDirectionType.Right);
            else if (e.Key == Key.F2) moved = BeginEdit();
            e.Handled = moved;
        }

        /// <summary>Sets the widths (or heights) of the range's lines to what their cells' content needs.</summary>
        private void FitToContent(GridRangeInfo range, GridResizeToFitOptions options, bool columns)
        {
            if (_refreshQueued)
                Refresh();
            var needed = new Dictionary<int, double>();
            foreach (var pair in _cellElements)
            {
                int row = (int)(pair.Key >> 32), column = (int)(pair.Key & 0xFFFFFFFF);
                if (row < range.Top || row > range.Bottom || column < range.Left || column > range.Right)
                    continue;
                bool header = row < Model.HeaderRows || column < Model.HeaderColumns;
                // Of the fit options, only IncludeHeaders is checked here; any other value, such
                // as the library's NoShrinkSize, is treated as excluding headers, and lines can
                // still shrink to their content.
                if (header && options != GridResizeToFitOptions.IncludeHeaders && (columns ? row < Model.HeaderRows : column < Model.HeaderColumns))
                    continue;
                var content = (UIElement)pair.Value.Content;
                content.Measure(new Size(columns ? double.PositiveInfinity : Model.ColumnWidths[column], double.PositiveInfinity));
                int line = columns ? column : row;
                double size = columns ? content.DesiredSize.Width : content.DesiredSize.Height;
                double current;
                needed[line] = needed.TryGetValue(line, out current) ? Math.Max(current, size) : size;
            }
            foreach (var pair in needed)
            {
                if (columns)
                    Model.ColumnWidths[pair.Key] = Math.Max(pair.Value, 1);
                else
                    Model.RowHeights[pair.Key] = Math.Max(pair.Value, 1);
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null)
                handler(this, args);
        }
    }
}
