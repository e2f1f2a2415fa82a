// Stand-in for Syncfusion Essential DocIO (Syncfusion.DocIO.DLS): tables, rows and cells over the DOCX w:tbl,
// w:tr and w:tc elements.
using System;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    public interface IWTable : ICompositeEntity
    {
        string Title { get; set; }

        WRowCollection Rows { get; }

        WTableCell this[int row, int column] { get; }

        float Width { get; }

        void ApplyHorizontalMerge(int rowIndex, int startCellIndex, int endCellIndex);
    }

    public class WTable : Entity, IWTable
    {
        internal WTable(WordDocument document, W.Table element)
            : base(document, element)
        {
        }

        internal W.Table TableElement
        {
            get { return (W.Table)Element; }
        }

        public override EntityType EntityType
        {
            get { return EntityType.Table; }
        }

        /// <summary>The table's title (its tblCaption), by which report templates name their tables.</summary>
        public string Title
        {
            get
            {
                var caption = TableElement.GetFirstChild<W.TableProperties>() == null ? null : TableElement.GetFirstChild<W.TableProperties>().TableCaption;
                return caption == null || caption.Val == null ? null : caption.Val.Value;
            }
            set
            {
                var props = TableElement.GetFirstChild<W.TableProperties>();
                if (props == null)
                    TableElement.PrependChild(props = new W.TableProperties());
                props.TableCaption = string.IsNullOrEmpty(value) ? null : new W.TableCaption { Val = value };
            }
        }

        public WRowCollection Rows
        {
            get { return new WRowCollection(this); }
        }

        public EntityCollection ChildEntities
        {
            get { return new EntityCollection(() => Rows.Cast<Entity>().ToList(), e => AppendRow(e.Element)); }
        }

        public WTableCell this[int row, int column]
        {
            get { return Rows[row].Cells[column]; }
        }

        /// <summary>Width in points: the sum of the grid columns.</summary>
        public float Width
        {
            get
            {
                var grid = TableElement.GetFirstChild<W.TableGrid>();
                if (grid == null)
                    return 0;
                float twips = 0;
                foreach (var col in grid.Elements<W.GridColumn>())
                {
                    float w;
                    if (col.Width != null && float.TryParse(col.Width.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out w))
                        twips += w;
                }
                return twips / 20f;
            }
        }

        /// <summary>Merges the cells startCellIndex..endCellIndex of the row; the cells stay, the first shows the merged area.</summary>
        public void ApplyHorizontalMerge(int rowIndex, int startCellIndex, int endCellIndex)
        {
            var cells = Rows[rowIndex].Cells;
            for (int i = startCellIndex; i <= endCellIndex; i++)
            {
                var props = cells[i].CellProperties(true);
                props.HorizontalMerge = new W.HorizontalMerge { Val = i == startCellIndex ? W.MergedCellValues.Restart : W.MergedCellValues.Continue };
            }
        }

        public new WTable Clone()
        {
            return (WTable)base.Clone();
        }

        internal void AppendRow(OpenXmlElement row)
        {
            var last = TableElement.Elements<W.TableRow>().LastOrDefault();
            if (last != null)
                last.InsertAfterSelf(row);
            else
                TableElement.AppendChild(row);
        }
    }

    public class WRowCollection : EntitySubCollection<WTableRow>
    {
        internal WRowCollection(WTable table)
            : base(() => table.TableElement.Elements<W.TableRow>().Select(r => (WTableRow)table.Document.Wrap(r)).ToList(), r => table.AppendRow(r.Element))
        {
        }
    }

    public class WTableRow : Entity, ICompositeEntity
    {
        internal WTableRow(WordDocument document, W.TableRow element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.TableRow; }
        }

        public WCellCollection Cells
        {
            get { return new WCellCollection(this); }
        }

        public EntityCollection ChildEntities
        {
            get { return new EntityCollection(() => Cells.Cast<Entity>().ToList(), e => Element.AppendChild(e.Element)); }
        }

        public new WTableRow Clone()
        {
            return (WTableRow)base.Clone();
        }
    }

    public class WCellCollection : EntitySubCollection<WTableCell>
    {
        internal WCellCollection(WTableRow row)
            : base(() => row.Element.Elements<W.TableCell>().Select(c => (WTableCell)row.Document.Wrap(c)).ToList(), c => row.Element.AppendChild(c.Element))
        {
        }
    }

    public class WTableCell : WTextBody
    {
        internal WTableCell(WordDocument document, W.TableCell element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.TableCell; }
        }

        /// <summary>Width in points.</summary>
        public float Width
        {
            get
            {
                var props = CellProperties(false);
                float w;
                return props != null && props.TableCellWidth != null && props.TableCellWidth.Width != null
                    && float.TryParse(props.TableCellWidth.Width.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out w) ? w / 20f : 0f;
            }
            set
            {
                CellProperties(true).TableCellWidth = new W.TableCellWidth
                {
                    Width = ((int)Math.Round(value * 20)).ToString(CultureInfo.InvariantCulture),
                    Type = W.TableWidthUnitValues.Dxa
                };
            }
        }

        public CellFormat CellFormat
        {
            get { return new CellFormat(this); }
        }

        public new WTableCell Clone()
        {
            return (WTableCell)base.Clone();
        }

        internal W.TableCellProperties CellProperties(bool create)
        {
            var props = Element.GetFirstChild<W.TableCellProperties>();
            if (props == null && create)
                Element.PrependChild(props = new W.TableCellProperties());
            return props;
        }
    }

    public class CellFormat
    {
        private readonly WTableCell _cell;

        internal CellFormat(WTableCell cell)
        {
            _cell = cell;
        }

        public Borders Borders
        {
            get { return new Borders(_cell); }
        }
    }

    public class Borders
    {
        private readonly WTableCell _cell;

        internal Borders(WTableCell cell)
        {
            _cell = cell;
        }

        public Border Top
        {
            get { return new Border(_cell, b => b.TopBorder, (b, v) => b.TopBorder = (W.TopBorder)v, () => new W.TopBorder()); }
        }

        public Border Bottom
        {
            get { return new Border(_cell, b => b.BottomBorder, (b, v) => b.BottomBorder = (W.BottomBorder)v, () => new W.BottomBorder()); }
        }

        public Border Left
        {
            get { return new Border(_cell, b => b.LeftBorder, (b, v) => b.LeftBorder = (W.LeftBorder)v, () => new W.LeftBorder()); }
        }

        public Border Right
        {
            get { return new Border(_cell, b => b.RightBorder, (b, v) => b.RightBorder = (W.RightBorder)v, () => new W.RightBorder()); }
        }
    }

    /// <summary>One border of a cell.</summary>
    public class Border
    {
        private readonly WTableCell _cell;
        private readonly Func<W.TableCellBorders, W.BorderType> _get;
        private readonly Action<W.TableCellBorders, W.BorderType> _set;
        private readonly Func<W.BorderType> _make;

        internal Border(WTableCell cell, Func<W.TableCellBorders, W.BorderType> get, Action<W.TableCellBorders, W.BorderType> set, Func<W.BorderType> make)
        {
            _cell = cell;
            _get = get;
            _set = set;
            _make = make;
        }

        public BorderStyle BorderType
        {
            get
            {
                var props = _cell.CellProperties(false);
                var border = props == null || props.TableCellBorders == null ? null : _get(props.TableCellBorders);
                if (border == null || border.Val == null)
                    return BorderStyle.None;
                var v = border.Val.Value;
                if (v == W.BorderValues.Nil || v == W.BorderValues.None)
                    return BorderStyle.None;
                if (v == W.BorderValues.Double)
                    return BorderStyle.Double;
                if (v == W.BorderValues.Dotted)
                    return BorderStyle.Dot;
                if (v == W.BorderValues.Thick)
                    return BorderStyle.Thick;
                return BorderStyle.Single;
            }
            set
            {
                var props = _cell.CellProperties(true);
                if (props.TableCellBorders == null)
                    props.TableCellBorders = new W.TableCellBorders();
                // The border element is rebuilt from scratch, so any width, color or spacing it
                // had before is lost. A drawn border always gets size 4 (eighths of a point) and
                // automatic color, while DocIO keeps LineWidth and Color apart from BorderType.
                var border = _make();
                // Only None, Cleared, Double, Dot and Thick get their own value, and every other
                // BorderStyle is written as a single line. Reading back maps any unlisted stored
                // value to Single, and Cleared reads back as None. DocIO keeps each of its border
                // styles distinct.
                border.Val = value == BorderStyle.None || value == BorderStyle.Cleared ? W.BorderValues.Nil
                    : value == BorderStyle.Double ? W.BorderValues.Double
                    : value == BorderStyle.Dot ? W.BorderValues.Dotted
                    : value == BorderStyle.Thick ? W.BorderValues.Thick : W.BorderValues.Single;
                if (value != BorderStyle.None && value != BorderStyle.Cleared)
                {
                    border.Size = 4;
                    border.Color = "auto";
                }
                _set(props.TableCellBorders, border);
            }
        }
    }
}
