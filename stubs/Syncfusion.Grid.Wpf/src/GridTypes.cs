// Stand-in for Syncfusion's WPF GridControl: the styles, sizes, ranges and event arguments its callers use.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Syncfusion.Windows.ComponentModel;
using Syncfusion.Windows.Controls.Scroll;

namespace Syncfusion.Windows.ComponentModel
{
    public class SyncfusionRoutedEventArgs : RoutedEventArgs
    {
    }

    public class SyncfusionCancelRoutedEventArgs : SyncfusionRoutedEventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace Syncfusion.Windows.Controls.Scroll
{
    /// <summary>A cell position: row and column index.</summary>
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
            : this()
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }
    }
}

namespace Syncfusion.Windows.Controls.Grid
{
    public enum GridResizeToFitOptions
    {
        None,
        IncludeHeaders
    }

    public enum GridResizeCellsReason
    {
        QueryAllowResize,
        MouseDown,
        MouseMove,
        MouseUp,
        DoubleClick,
        Cancel
    }

    [Flags]
    public enum GridSelectionFlags
    {
        None = 0,
        Cell = 1,
        Row = 2,
        Column = 4,
        Table = 8,
        Any = 15
    }

    public enum GridControlLengthUnitType
    {
        None,
        HeaderAndRecords
    }

    public enum GridDirectionType
    {
        None,
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>A rectangle of cells (the whole table, rows or columns).</summary>
    public class GridRangeInfo
    {
        private GridRangeInfo(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; private set; }

        public int Left { get; private set; }

        public int Bottom { get; private set; }

        public int Right { get; private set; }

        public static GridRangeInfo Table()
        {
            return new GridRangeInfo(0, 0, int.MaxValue, int.MaxValue);
        }

        public static GridRangeInfo Row(int row)
        {
            return new GridRangeInfo(row, 0, row, int.MaxValue);
        }

        public static GridRangeInfo Col(int column)
        {
            return new GridRangeInfo(0, column, int.MaxValue, column);
        }

        public static GridRangeInfo Cell(int row, int column)
        {
            return new GridRangeInfo(row, column, row, column);
        }
    }

    /// <summary>Heights of rows or widths of columns: a default and per-line sizes.</summary>
    public class GridLineSizes
    {
        private readonly Dictionary<int, double> _sizes = new Dictionary<int, double>();
        private readonly Action _changed;
        private double _default = 24;

        internal GridLineSizes(Action changed)
        {
            _changed = changed;
        }

        public double DefaultLineSize
        {
            get { return _default; }
            set { _default = value; _changed(); }
        }

        public double this[int index]
        {
            get { double size; return _sizes.TryGetValue(index, out size) ? size : _default; }
            set { _sizes[index] = value; _changed(); }
        }

        public void ResetLineSize(int index)
        {
            _sizes.Remove(index);
            _changed();
        }
    }

    public class GridBordersInfo
    {
        /// <summary>The pen of every cell border; null for none.</summary>
        public Pen All { get; set; }
    }

    /// <summary>How a cell looks and what it shows.</summary>
    public class GridStyleInfo
    {
        public GridStyleInfo()
        {
            Borders = new GridBordersInfo();
        }

        public int RowIndex { get; internal set; }

        public int ColumnIndex { get; internal set; }

        public object CellValue { get; set; }

        /// <summary>"Static" shows CellValue as text; "DataBoundTemplate" shows it through CellItemTemplate / CellEditTemplate.</summary>
        public string CellType { get; set; }

        public DataTemplate CellItemTemplate { get; set; }

        public DataTemplate CellEditTemplate { get; set; }

        public bool? ReadOnly { get; set; }

        public Brush Background { get; set; }

        public HorizontalAlignment? HorizontalAlignment { get; set; }

        public VerticalAlignment? VerticalAlignment { get; set; }

        public object Tag { get; set; }

        public GridBordersInfo Borders { get; private set; }

        /// <summary>Takes the values set in the other style.</summary>
        internal void Merge(GridStyleInfo other)
        {
            if (other == null)
                return;
            if (other.CellValue != null) CellValue = other.CellValue;
            if (other.CellType != null) CellType = other.CellType;
            if (other.CellItemTemplate != null) CellItemTemplate = other.CellItemTemplate;
            if (other.CellEditTemplate != null) CellEditTemplate = other.CellEditTemplate;
            if (other.ReadOnly != null) ReadOnly = other.ReadOnly;
            if (other.Background != null) Background = other.Background;
            if (other.HorizontalAlignment != null) HorizontalAlignment = other.HorizontalAlignment;
            if (other.VerticalAlignment != null) VerticalAlignment = other.VerticalAlignment;
            if (other.Tag != null) Tag = other.Tag;
            if (other.Borders.All != null) Borders.All = other.Borders.All;
        }
    }

    /// <summary>The data context of a DataBoundTemplate cell.</summary>
    public class GridCellBoundWrapper
    {
        internal GridCellBoundWrapper(GridStyleInfo style)
        {
            Style = style;
        }

        public GridStyleInfo Style { get; private set; }

        public object CellValue
        {
            get { return Style.CellValue; }
            set { Style.CellValue = value; }
        }
    }

    public class GridQueryCellInfoEventArgs : EventArgs
    {
        internal GridQueryCellInfoEventArgs(GridStyleInfo style)
        {
            Style = style;
            Cell = new RowColumnIndex(style.RowIndex, style.ColumnIndex);
        }

        public RowColumnIndex Cell { get; private set; }

        public GridStyleInfo Style { get; private set; }
    }

    public delegate void GridQueryCellInfoEventHandler(object sender, GridQueryCellInfoEventArgs e);

    public class GridCellClickEventArgs : SyncfusionRoutedEventArgs
    {
        internal GridCellClickEventArgs(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; private set; }

        public int ColumnIndex { get; private set; }
    }

    public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);

    public class GridCurrentCellMovingEventArgs : SyncfusionCancelRoutedEventArgs
    {
        internal GridCurrentCellMovingEventArgs(RowColumnIndex to)
        {
            CellRowColumnIndex = to;
        }

        /// <summary>The cell the current cell is moving to.</summary>
        public RowColumnIndex CellRowColumnIndex { get; private set; }
    }

    public class GridCurrentCellMovedEventArgs : SyncfusionRoutedEventArgs
    {
        internal GridCurrentCellMovedEventArgs(RowColumnIndex from)
        {
            CellRowColumnIndex = from;
        }

        /// <summary>The cell the current cell was before.</summary>
        public RowColumnIndex CellRowColumnIndex { get; private set; }
    }

    public class GridCurrentCellDeactivatedEventArgs : SyncfusionRoutedEventArgs
    {
        internal GridCurrentCellDeactivatedEventArgs(RowColumnIndex cell)
        {
            CellRowColumnIndex = cell;
        }

        public RowColumnIndex CellRowColumnIndex { get; private set; }
    }

    public class GridQueryNextCurrentCellPositionEventArgs : SyncfusionRoutedEventArgs
    {
        internal GridQueryNextCurrentCellPositionEventArgs(GridDirectionType direction, int rowIndex, int colIndex)
        {
            Direction = direction;
            RowIndex = rowIndex;
            ColIndex = colIndex;
        }

        public GridDirectionType Direction { get; private set; }

        public int RowIndex { get; set; }

        public int ColIndex { get; set; }

        /// <summary>Whether a next position was found (when Handled).</summary>
        public bool Result { get; set; }
    }

    public class GridCellKeyEventArgs : SyncfusionRoutedEventArgs
    {
        internal GridCellKeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public class GridResizingColumnsEventArgs : SyncfusionRoutedEventArgs
    {
        public GridResizeCellsReason Reason { get; set; }

        public Point Point { get; set; }

        public bool AllowResize { get; set; }

        public double Width { get; set; }

        public GridRangeInfo Columns { get; set; }
    }

    public class GridResizingRowsEventArgs : SyncfusionRoutedEventArgs
    {
        public GridResizeCellsReason Reason { get; set; }

        public Point Point { get; set; }

        public bool AllowResize { get; set; }

        public double Height { get; set; }

        public GridRangeInfo Rows { get; set; }
    }
}
