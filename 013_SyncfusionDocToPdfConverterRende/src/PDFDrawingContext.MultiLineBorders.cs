/*
 * Draws table-cell and paragraph borders whose style has two or three parallel lines, splitting
 * each logical border into several thin PDFGraphics.DrawLine calls. GetBorderLineWidthArray turns
 * a style and a line width into alternating line and gap widths. Each drawer centres line n at the
 * sum of the earlier entries plus half its own width, so lines and gaps sit edge to edge from the
 * start point. When a neighbouring border has the same style, and for cells the same
 * RenderingLineWidth, single lines are lengthened or shortened by these sums so the two borders
 * join at the corner. Overloads taking CellLayoutInfo read the neighbours from the layout info;
 * overloads taking Border get the matches as booleans and pick a two- or three-line routine
 * through IsDoubleBorder.
 */
#region Namespaces
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Layouting;
using Syncfusion.DocIO.DLS;
using System.Drawing;
#endregion

namespace Syncfusion.DocToPdfConverter.Rendering
{
    /// <summary>
    /// Class for PDF Drawing
    /// </summary>
    /// <seealso cref="Syncfusion.DocIO.DLS.Rendering.DocumentLayouter" />
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Private method
        /// <summary>
        /// Draws a table cell's two-line right border as two vertical lines: the first starting at
        /// start.X and the second beyond the gap. Each end is moved down when the adjoining top or
        /// bottom border has the same style and rendering width.
        /// </summary>
        private void DrawDoubleLineRightBorder(CellLayoutInfo cellLayoutInfo, CellLayoutInfo.CellBorder rightBorder, PointF start, PointF end
                                               , bool isFirstRow, bool isLastRow, bool isFirstCell, bool isLastCell)
        {
            // Index 0 is the first line's width, index 1 the gap and index 2 the second line's
            // width, so the border is their sum wide. A style outside the seven two-line styles
            // yields a single entry, and the indexing below would then throw.
            float[] borderLineWidth = GetBorderLineWidthArray(rightBorder.BorderType, rightBorder.BorderLineWidth);
            PdfPen pen = GetPen(rightBorder.BorderType, borderLineWidth[0], rightBorder.BorderColor);
            // In the first row the cell's own TopBorder is the neighbour. In later rows it is the
            // last key of UpdatedTopBorders, reached by copying the keys into a list. It is null
            // when that collection is empty.
            CellLayoutInfo.CellBorder topBorder = isFirstRow ? cellLayoutInfo.TopBorder :
                cellLayoutInfo.UpdatedTopBorders.Count > 0 ? new List<CellLayoutInfo.CellBorder>(cellLayoutInfo.UpdatedTopBorders.Keys)[cellLayoutInfo.UpdatedTopBorders.Count - 1] : null;
            // Shifting by half the pen width puts the line's left edge on start.X. The line is
            // stroked about its centre.
            PointF borderStart = new PointF(start.X + borderLineWidth[0] / 2, start.Y);
            PointF borderEnd = new PointF(end.X + borderLineWidth[0] / 2, end.Y);
            // A matching top border's first horizontal line already covers the corner, so this
            // line starts below the top border's first line and gap.
            if (topBorder != null && topBorder.BorderType == rightBorder.BorderType && topBorder.RenderingLineWidth == rightBorder.RenderingLineWidth)
                borderStart = new PointF(borderStart.X, borderStart.Y + borderLineWidth[0] + borderLineWidth[1]);
            PDFGraphics.DrawLine(pen, borderStart, borderEnd);
            // The second line is centred past the first line and the gap. For Double at width 0.5
            // the entries are {0.5, 0.5, 0.5}, so this X is start.X + 1.25.
            borderStart = new PointF(start.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, start.Y);
            borderEnd = new PointF(end.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, end.Y);
            PdfPen outerPen = GetPen(rightBorder.BorderType, borderLineWidth[2], rightBorder.BorderColor);
            // The second line starts lower only when the next cell's top border matches this
            // border's style and width.
            if (cellLayoutInfo.NextCellTopBorder != null && cellLayoutInfo.NextCellTopBorder.BorderType == rightBorder.BorderType
                && cellLayoutInfo.NextCellTopBorder.RenderingLineWidth == rightBorder.RenderingLineWidth)
                borderStart = new PointF(borderStart.X, borderStart.Y + borderLineWidth[0] + borderLineWidth[1]);
            // && binds tighter than ||, so the end is extended in two cases. The first is the last
            // row, when the next cell's bottom border differs in both style and width and this
            // cell's bottom border matches. The second is the last cell, when this cell's bottom
            // border matches. The extension is the full border width, so the line reaches the far
            // side of the bottom border.
            if (isLastRow && cellLayoutInfo.NextCellBottomBorder != null && cellLayoutInfo.NextCellBottomBorder.BorderType != rightBorder.BorderType && cellLayoutInfo.NextCellBottomBorder.RenderingLineWidth != rightBorder.RenderingLineWidth
                && cellLayoutInfo.BottomBorder != null && cellLayoutInfo.BottomBorder.BorderType == rightBorder.BorderType && cellLayoutInfo.BottomBorder.RenderingLineWidth == rightBorder.RenderingLineWidth ||
                isLastCell && cellLayoutInfo.BottomBorder != null && cellLayoutInfo.BottomBorder.BorderType == rightBorder.BorderType && cellLayoutInfo.BottomBorder.RenderingLineWidth == rightBorder.RenderingLineWidth)
                borderEnd = new PointF(borderEnd.X, borderEnd.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2]);
            PDFGraphics.DrawLine(outerPen, borderStart, borderEnd);
        }

        /// <summary>
        /// Dispatches on the cell's bottom border style, which must be non-null. The seven two-line
        /// styles are drawn; ThinThickThinSmallGap, ThinThickThinMediumGap and every other style
        /// draw nothing here.
        /// </summary>
        private void DrawMultiLineBottomBorder(CellLayoutInfo cellLayoutInfo, PointF start, PointF end, bool isBiDiTable)
        {
            switch (cellLayoutInfo.BottomBorder.BorderType)
            {
                case BorderStyle.Double:
                case BorderStyle.ThinThickSmallGap:
                case BorderStyle.ThinThinSmallGap:
                case BorderStyle.ThickThinMediumGap:
                case BorderStyle.ThickThickThinMediumGap:
                case BorderStyle.ThinThickLargeGap:
                case BorderStyle.ThickThinLargeGap:
                    DrawDoubleLineBottomBorder(cellLayoutInfo, start, end, isBiDiTable);
                    break;
                case BorderStyle.ThinThickThinSmallGap:
                    break;
                case BorderStyle.ThinThickThinMediumGap:
                    break;
            }
        }

        /// <summary>
        /// Draws a cell's two-line bottom border as two horizontal lines below start.Y. isBiDiTable
        /// swaps which side border counts as the leading side and which as the trailing side.
        /// </summary>
        private void DrawDoubleLineBottomBorder(CellLayoutInfo cellLayoutInfo, PointF start, PointF end, bool isBiDiTable)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(cellLayoutInfo.BottomBorder.BorderType, cellLayoutInfo.BottomBorder.BorderLineWidth);
            PdfPen pen = GetPen(cellLayoutInfo.BottomBorder.BorderType, borderLineWidth[0], cellLayoutInfo.BottomBorder.BorderColor);
            // Half the first line's width below start.Y puts that line's top edge on start.Y.
            PointF innerStart = new PointF(start.X, start.Y + borderLineWidth[0] / 2);
            PointF innerEnd = new PointF(end.X, end.Y + borderLineWidth[0] / 2);
            // At the leading side (left, or right in a bidirectional table) a matching vertical
            // border already fills the corner. The first line therefore starts past that border's
            // first line and gap.
            if (!isBiDiTable && cellLayoutInfo.LeftBorder != null && cellLayoutInfo.LeftBorder.BorderType == cellLayoutInfo.BottomBorder.BorderType && cellLayoutInfo.LeftBorder.RenderingLineWidth == cellLayoutInfo.BottomBorder.RenderingLineWidth)
                innerStart = new PointF(innerStart.X + borderLineWidth[0] + borderLineWidth[1], innerStart.Y);
            else if (isBiDiTable && cellLayoutInfo.RightBorder != null && cellLayoutInfo.RightBorder.BorderType == cellLayoutInfo.BottomBorder.BorderType && cellLayoutInfo.RightBorder.RenderingLineWidth == cellLayoutInfo.BottomBorder.RenderingLineWidth)
                innerStart = new PointF(innerStart.X + borderLineWidth[0] + borderLineWidth[1], innerStart.Y);
            // At the trailing side a matching vertical border lets the first line run on by one
            // line width, into the corner of that border.
            if (isBiDiTable && cellLayoutInfo.LeftBorder != null && cellLayoutInfo.LeftBorder.BorderType == cellLayoutInfo.BottomBorder.BorderType && cellLayoutInfo.LeftBorder.RenderingLineWidth == cellLayoutInfo.BottomBorder.RenderingLineWidth)
                innerEnd = new PointF(innerEnd.X + borderLineWidth[0], innerEnd.Y);
            else if (!isBiDiTable && cellLayoutInfo.RightBorder != null && cellLayoutInfo.RightBorder.BorderType == cellLayoutInfo.BottomBorder.BorderType && cellLayoutInfo.RightBorder.RenderingLineWidth == cellLayoutInfo.BottomBorder.RenderingLineWidth)
                innerEnd = new PointF(innerEnd.X + borderLineWidth[0], innerEnd.Y);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen outerPen = GetPen(cellLayoutInfo.BottomBorder.BorderType, borderLineWidth[2], cellLayoutInfo.BottomBorder.BorderColor);
            // The second line lies below the first line and the gap. With ThinThickSmallGap at
            // width 3 the entries are {3, 0.75, 0.75}, giving start.Y + 4.125.
            PointF outerStart = new PointF(start.X, start.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            PointF outerEnd = new PointF(end.X, start.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            // At the trailing side a matching vertical border makes the second line run the full
            // border width further, covering the outer corner.
            if (!isBiDiTable && cellLayoutInfo.RightBorder != null && cellLayoutInfo.RightBorder.BorderType == cellLayoutInfo.BottomBorder.BorderType && cellLayoutInfo.RightBorder.RenderingLineWidth == cellLayoutInfo.BottomBorder.RenderingLineWidth)
                outerEnd = new PointF(outerEnd.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2], outerEnd.Y);
            else if (isBiDiTable && cellLayoutInfo.LeftBorder != null && cellLayoutInfo.LeftBorder.BorderType == cellLayoutInfo.BottomBorder.BorderType && cellLayoutInfo.LeftBorder.RenderingLineWidth == cellLayoutInfo.BottomBorder.RenderingLineWidth)
                outerEnd = new PointF(outerEnd.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2], outerEnd.Y);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

        /// <summary>
        /// Dispatches the given cell top border like the bottom-border dispatcher. Only the seven
        /// two-line styles are drawn; the other styles draw nothing.
        /// </summary>
        private void DrawMultiLineTopBorder(CellLayoutInfo cellLayoutInfo, CellLayoutInfo.CellBorder topBorder, PointF start, PointF end, bool isStart, bool isEnd)
        {
            switch (topBorder.BorderType)
            {
                case BorderStyle.Double:
                case BorderStyle.ThinThickSmallGap:
                case BorderStyle.ThinThinSmallGap:
                case BorderStyle.ThickThinMediumGap:
                case BorderStyle.ThickThickThinMediumGap:
                case BorderStyle.ThinThickLargeGap:
                case BorderStyle.ThickThinLargeGap:
                    DrawDoubleLineTopBorder(cellLayoutInfo, topBorder, start, end, isStart, isEnd);
                    break;
                case BorderStyle.ThinThickThinSmallGap:
                    break;
                case BorderStyle.ThinThickThinMediumGap:
                    break;
            }
        }

        /// <summary>
        /// Draws a cell's two-line top border as two horizontal lines. The first line is trimmed by
        /// the matching borders of the adjacent cells, and the second line by this cell's own left
        /// and right borders when isStart or isEnd is set.
        /// </summary>
        private void DrawDoubleLineTopBorder(CellLayoutInfo cellLayoutInfo, CellLayoutInfo.CellBorder topBorder, PointF start, PointF end, bool isStart, bool isEnd)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(topBorder.BorderType, topBorder.BorderLineWidth);
            PdfPen pen = GetPen(topBorder.BorderType, borderLineWidth[0], topBorder.BorderColor);
            PointF innerStart = new PointF(start.X, start.Y + borderLineWidth[0] / 2);
            PointF innerEnd = new PointF(end.X, end.Y + borderLineWidth[0] / 2);
            // When the adjacent cell's left border matches, the first line begins past that
            // border's first line and gap, so the two borders meet instead of crossing.
            if (topBorder.AdjCellLeftBorder != null && topBorder.AdjCellLeftBorder.BorderType == topBorder.BorderType && topBorder.AdjCellLeftBorder.RenderingLineWidth == topBorder.RenderingLineWidth)
                innerStart = new PointF(innerStart.X + borderLineWidth[0] + borderLineWidth[1], innerStart.Y);
            // When the adjacent cell's right border matches, the first line stops short by the gap
            // plus the second-line width.
            if (topBorder.AdjCellRightBorder != null && topBorder.AdjCellRightBorder.BorderType == topBorder.BorderType && topBorder.AdjCellRightBorder.RenderingLineWidth == topBorder.RenderingLineWidth)
                innerEnd = new PointF(innerEnd.X - (borderLineWidth[1] + borderLineWidth[2]), innerEnd.Y);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen outerPen = GetPen(topBorder.BorderType, borderLineWidth[2], topBorder.BorderColor);
            // The second line is centred below the first line and the gap. Double at width 1 gives
            // {1, 1, 1} and start.Y + 2.5.
            PointF outerStart = new PointF(start.X, start.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            PointF outerEnd = new PointF(end.X, end.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            // The second line is trimmed at its start only for the first segment (isStart), and
            // only when this cell's left border matches.
            if (isStart && cellLayoutInfo.LeftBorder != null && cellLayoutInfo.LeftBorder.BorderType == topBorder.BorderType && cellLayoutInfo.LeftBorder.RenderingLineWidth == topBorder.RenderingLineWidth)
                outerStart = new PointF(outerStart.X + borderLineWidth[0] + borderLineWidth[1], outerStart.Y);
            // The second line is trimmed at its end only for the last segment (isEnd), and only
            // when this cell's right border matches.
            if (isEnd && cellLayoutInfo.RightBorder != null && cellLayoutInfo.RightBorder.BorderType == topBorder.BorderType && cellLayoutInfo.RightBorder.RenderingLineWidth == topBorder.RenderingLineWidth)
                outerEnd = new PointF(outerEnd.X - (borderLineWidth[1] + borderLineWidth[2]), outerEnd.Y);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

        /// <summary>
        /// True for the seven two-line styles that the cell border routines in this class can draw.
        /// </summary>
        private bool IsMultiLineBorder(BorderStyle borderType)
        {
            switch (borderType)
            {
                case BorderStyle.Double:
                case BorderStyle.ThinThickSmallGap:
                case BorderStyle.ThinThinSmallGap:
                case BorderStyle.ThickThinMediumGap:
                case BorderStyle.ThickThickThinMediumGap:
                case BorderStyle.ThinThickLargeGap:
                case BorderStyle.ThickThinLargeGap:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true for the eleven styles treated as multi-line: the seven two-line styles plus
        /// Triple and the three ThinThickThin styles. All eleven have a multi-entry width array in
        /// GetBorderLineWidthArray.
        /// </summary>
        private bool IsMultiLineParagraphBorder(BorderStyle borderType)
        {
            switch (borderType)
            {
                case BorderStyle.Double:
                case BorderStyle.Triple:
                case BorderStyle.ThinThickSmallGap:
                case BorderStyle.ThinThinSmallGap:
                case BorderStyle.ThinThickThinSmallGap:
                case BorderStyle.ThickThinMediumGap:
                case BorderStyle.ThickThickThinMediumGap:
                case BorderStyle.ThinThickThinMediumGap:
                case BorderStyle.ThinThickLargeGap:
                case BorderStyle.ThickThinLargeGap:
                case BorderStyle.ThinThickThinLargeGap:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a style and a line width to the widths of alternating lines and gaps. A
        /// non-negative factor is multiplied by lineWidth. A negative factor becomes a fixed width
        /// equal to its absolute value, independent of lineWidth. For example,
        /// ThinThickThinLargeGap at width 2 gives {0.75, 2, 1.5, 2, 0.75}.
        /// </summary>
        private float[] GetBorderLineWidthArray(BorderStyle borderType, float lineWidth)
        {
            // Any style not in the switch, including single-line ones, keeps this one-entry array
            // holding the plain line width.
            float[] borderArray = new float[] { lineWidth };
            switch (borderType)
            {
                case BorderStyle.Double:
                    borderArray = new float[] { 1, 1, 1 };
                    break;
                case BorderStyle.ThinThickSmallGap:
                    borderArray = new float[] { 1, -0.75f, -0.75f };
                    break;
                case BorderStyle.ThinThinSmallGap:
                    borderArray = new float[] { -0.75f, -0.75f, 1 };
                    break;
                case BorderStyle.ThickThinMediumGap:
                    borderArray = new float[] { 1, 0.5f, 0.5f };
                    break;
                case BorderStyle.ThickThickThinMediumGap:
                    borderArray = new float[] { 0.5f, 0.5f, 1 };
                    break;
                case BorderStyle.ThinThickLargeGap:
                    borderArray = new float[] { -1.5f, 1, -0.75f };
                    break;
                case BorderStyle.ThickThinLargeGap:
                    borderArray = new float[] { -0.75f, 1, -1.5f };
                    break;
                case BorderStyle.Triple:
                    borderArray = new float[] { 1, 1, 1, 1, 1 };
                    break;
                case BorderStyle.ThinThickThinSmallGap:
                    borderArray = new float[] { -0.75f, -0.75f, 1, -0.75f, -0.75f };
                    break;
                case BorderStyle.ThinThickThinMediumGap:
                    borderArray = new float[] { 0.5f, 0.5f, 1, 0.5f, 0.5f };
                    break;
                case BorderStyle.ThinThickThinLargeGap:
                    borderArray = new float[] { -0.75f, 1, -1.5f, 1, -0.75f };
                    break;
            }
            // A single-line result is returned as a fresh array, which callers treat as one line
            // of the given width.
            if (borderArray.Length == 1)
                return new float[] { lineWidth };
            else
            {
                // The factors are scaled in place on the array created by the switch for this
                // call.
                for (int i = 0; i < borderArray.Length; i++)
                {
                    if (borderArray[i] >= 0)
                        borderArray[i] *= lineWidth;
                    else
                        borderArray[i] = Math.Abs(borderArray[i]);
                }
            }
            return borderArray;
        }

        /// <summary>
        /// Same two-line style set as IsMultiLineBorder, but read from a Border. Every other style
        /// sends the Border overloads to the three-line routines.
        /// </summary>
        private bool IsDoubleBorder(Border border)
        {
            switch (border.BorderType)
            {
                case BorderStyle.Double:
                case BorderStyle.ThinThickSmallGap:
                case BorderStyle.ThinThinSmallGap:
                case BorderStyle.ThickThinMediumGap:
                case BorderStyle.ThickThickThinMediumGap:
                case BorderStyle.ThinThickLargeGap:
                case BorderStyle.ThickThinLargeGap:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Draws a paragraph-style left border. A style that is not one of the two-line styles goes
        /// to the three-line routine, which reads five width entries; the style must therefore be
        /// one of the three-line styles.
        /// </summary>
        private void DrawMultiLineLeftBorder(Border leftBorder, PointF start, PointF end, bool isTopBorderSame, bool isBetweenBorderSame, bool isBottomBorderSame)
        {
            if (IsDoubleBorder(leftBorder))
                DrawDoubleLineLeftBorder(leftBorder, start, end, isTopBorderSame, isBetweenBorderSame, isBottomBorderSame);
            else
                DrawTripleLineLeftBorder(leftBorder, start, end, isTopBorderSame, isBetweenBorderSame, isBottomBorderSame);
        }

        /// <summary>
        /// Draws a two-line left border as two vertical lines from start.X outwards. The flags say
        /// whether the top, between or bottom border has the same style.
        /// </summary>
        private void DrawDoubleLineLeftBorder(Border leftBorder, PointF start, PointF end, bool isTopBorderSame, bool isBetweenBorderSame, bool isBottomBorderSame)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(leftBorder.BorderType, leftBorder.LineWidth);
            PdfPen pen = GetPen(leftBorder.BorderType, borderLineWidth[0], leftBorder.Color);
            PointF innerStart = new PointF(start.X + borderLineWidth[0] / 2, start.Y);
            PointF innerEnd = new PointF(end.X + borderLineWidth[0] / 2, end.Y);
            // With a matching bottom border, the line at start.X runs down the full border width
            // so it closes the bottom corner.
            if (isBottomBorderSame)
                innerEnd = new PointF(innerEnd.X, innerEnd.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2]);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen outerPen = GetPen(leftBorder.BorderType, borderLineWidth[2], leftBorder.Color);
            // The second line begins after the first line and the gap. With ThickThinMediumGap at
            // width 2 the entries are {2, 1, 1}, so it is centred at start.X + 3.5.
            PointF outerStart = new PointF(start.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, start.Y);
            PointF outerEnd = new PointF(end.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, end.Y);
            // A matching top or between border covers the corner, so the second line starts below
            // that border's first line and gap.
            if (isTopBorderSame || isBetweenBorderSame)
                outerStart = new PointF(outerStart.X, outerStart.Y + borderLineWidth[0] + borderLineWidth[1]);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

        /// <summary>
        /// Draws a three-line left border as three vertical lines: two gaps separate lines of
        /// widths entry 0, entry 2 and entry 4. Each line is lengthened or shortened by the widths
        /// that lie between it and the corner.
        /// </summary>
        private void DrawTripleLineLeftBorder(Border leftBorder, PointF start, PointF end, bool isTopBorderSame, bool isBetweenBorderSame, bool isBottomBorderSame)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(leftBorder.BorderType, leftBorder.LineWidth);
            PdfPen pen = GetPen(leftBorder.BorderType, borderLineWidth[0], leftBorder.Color);
            PointF innerStart = new PointF(start.X + borderLineWidth[0] / 2, start.Y);
            PointF innerEnd = new PointF(end.X + borderLineWidth[0] / 2, end.Y);
            // With a matching bottom border, the line at start.X runs down the whole five-entry
            // width to the bottom corner.
            if (isBottomBorderSame)
                innerEnd = new PointF(innerEnd.X, innerEnd.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4]);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen borderPen = GetPen(leftBorder.BorderType, borderLineWidth[2], leftBorder.Color);
            // The middle line is centred after the first line and gap. With Triple at width 1 it
            // sits at start.X + 2.5, and the whole border is 5 wide.
            PointF borderStart = new PointF(start.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, start.Y);
            PointF borderEnd = new PointF(end.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, end.Y);
            // The middle line is pushed down only for a matching top border, not for a between
            // border. With a matching bottom border it is extended down by the first three
            // entries.
            if (isTopBorderSame)
                borderStart = new PointF(borderStart.X, borderStart.Y + borderLineWidth[0] + borderLineWidth[1]);
            if (isBottomBorderSame)
                borderEnd = new PointF(borderEnd.X, borderEnd.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2]);
            PDFGraphics.DrawLine(borderPen, borderStart, borderEnd);
            PdfPen outerPen = GetPen(leftBorder.BorderType, borderLineWidth[4], leftBorder.Color);
            // The last line lies past the first four entries; for Triple at width 1 it is centred
            // at start.X + 4.5.
            PointF outerStart = new PointF(start.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4] / 2, start.Y);
            PointF outerEnd = new PointF(end.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4] / 2, end.Y);
            // A matching top or between border lets the last line start below the first four
            // entries. Its end is never extended.
            if (isTopBorderSame || isBetweenBorderSame)
                outerStart = new PointF(outerStart.X, outerStart.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3]);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

        /// <summary>
        /// Right-border counterpart of the left-border dispatcher. The two-line routine is used for
        /// IsDoubleBorder styles and the three-line routine otherwise.
        /// </summary>
        private void DrawMultiLineRightBorder(Border rightBorder, PointF start, PointF end, bool isTopBorderSame, bool isBetweenBorderSame, bool isBottomBorderSame)
        {
            if (IsDoubleBorder(rightBorder))
                DrawDoubleLineRightBorder(rightBorder, start, end, isTopBorderSame, isBetweenBorderSame, isBottomBorderSame);
            else
                DrawTripleLineRightBorder(rightBorder, start, end, isTopBorderSame, isBetweenBorderSame, isBottomBorderSame);
        }

        /// <summary>
        /// Mirror of the two-line left border: the line at start.X is shortened at the top, and the
        /// line past the gap is extended at the bottom.
        /// </summary>
        private void DrawDoubleLineRightBorder(Border rightBorder, PointF start, PointF end, bool isTopBorderSame, bool isBetweenBorderSame, bool isBottomBorderSame)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(rightBorder.BorderType, rightBorder.LineWidth);
            PdfPen pen = GetPen(rightBorder.BorderType, borderLineWidth[0], rightBorder.Color);
            PointF innerStart = new PointF(start.X + borderLineWidth[0] / 2, start.Y);
            PointF innerEnd = new PointF(end.X + borderLineWidth[0] / 2, end.Y);
            // With a matching top or between border, the line at start.X starts below the first
            // line and gap of that horizontal border.
            if (isTopBorderSame || isBetweenBorderSame)
                innerStart = new PointF(innerStart.X, innerStart.Y + borderLineWidth[0] + borderLineWidth[1]);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen outerPen = GetPen(rightBorder.BorderType, borderLineWidth[2], rightBorder.Color);
            PointF outerStart = new PointF(start.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, start.Y);
            PointF outerEnd = new PointF(end.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, end.Y);
            // With a matching bottom border, the line furthest from start.X runs down the full
            // border width to close the outer corner.
            if (isBottomBorderSame)
                outerEnd = new PointF(outerEnd.X, outerEnd.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2]);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

        /// <summary>
        /// Mirror of the three-line left border. The line at start.X is trimmed at the top, and the
        /// line furthest from start.X is extended at the bottom.
        /// </summary>
        private void DrawTripleLineRightBorder(Border rightBorder, PointF start, PointF end, bool isTopBorderSame, bool isBetweenBorderSame, bool isBottomBorderSame)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(rightBorder.BorderType, rightBorder.LineWidth);
            PdfPen pen = GetPen(rightBorder.BorderType, borderLineWidth[0], rightBorder.Color);
            PointF innerStart = new PointF(start.X + borderLineWidth[0] / 2, start.Y);
            PointF innerEnd = new PointF(end.X + borderLineWidth[0] / 2, end.Y);
            // With a matching top or between border, the first line starts below the first four
            // entries of the horizontal border.
            if (isTopBorderSame || isBetweenBorderSame)
                innerStart = new PointF(innerStart.X, innerStart.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3]);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen borderPen = GetPen(rightBorder.BorderType, borderLineWidth[2], rightBorder.Color);
            PointF borderStart = new PointF(start.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, start.Y);
            PointF borderEnd = new PointF(end.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2, end.Y);
            // As on the left side, the middle line moves down only for a matching top border, and
            // runs further down for a matching bottom border.
            if (isTopBorderSame)
                borderStart = new PointF(borderStart.X, borderStart.Y + borderLineWidth[0] + borderLineWidth[1]);
            if (isBottomBorderSame)
                borderEnd = new PointF(borderEnd.X, borderEnd.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2]);
            PDFGraphics.DrawLine(borderPen, borderStart, borderEnd);
            PdfPen outerPen = GetPen(rightBorder.BorderType, borderLineWidth[4], rightBorder.Color);
            // The grouping in parentheses does not change the sum, so start and end share the same
            // X.
            PointF outerStart = new PointF(start.X + borderLineWidth[0] + borderLineWidth[1] + (borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4] / 2), start.Y);
            PointF outerEnd = new PointF(end.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4] / 2, end.Y);
            // With a matching bottom border, the last line reaches down the whole five-entry
            // width.
            if (isBottomBorderSame)
                outerEnd = new PointF(outerEnd.X, outerEnd.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4]);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

        /// <summary>
        /// Dispatches a Border-based top border to the two-line or three-line routine by
        /// IsDoubleBorder.
        /// </summary>
        private void DrawMultiLineTopBorder(Border topBorder, PointF start, PointF end, bool isLeftBorderSame, bool isRightBorderSame)
        {
            if (IsDoubleBorder(topBorder))
                DrawDoubleLineTopBorder(topBorder, start, end, isLeftBorderSame, isRightBorderSame);
            else
                DrawTripleLineTopBorder(topBorder, start, end, isLeftBorderSame, isRightBorderSame);
        }

        /// <summary>
        /// Draws a two-line top border. The first line spans start to end unchanged. The line below
        /// the gap is trimmed at each side whose vertical border matches.
        /// </summary>
        private void DrawDoubleLineTopBorder(Border topBorder, PointF start, PointF end, bool isLeftBorderSame, bool isRightBorderSame)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(topBorder.BorderType, topBorder.LineWidth);
            PdfPen pen = GetPen(topBorder.BorderType, borderLineWidth[0], topBorder.Color);
            PointF innerStart = new PointF(start.X, start.Y + borderLineWidth[0] / 2);
            PointF innerEnd = new PointF(end.X, end.Y + borderLineWidth[0] / 2);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen outerPen = GetPen(topBorder.BorderType, borderLineWidth[2], topBorder.Color);
            PointF outerStart = new PointF(start.X, start.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            PointF outerEnd = new PointF(end.X, end.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            // A matching left border moves the second line's start right by the first line and
            // gap; a matching right border pulls its end back by the gap and the second line.
            if (isLeftBorderSame)
                outerStart = new PointF(outerStart.X + borderLineWidth[0] + borderLineWidth[1], outerStart.Y);
            if (isRightBorderSame)
                outerEnd = new PointF(outerEnd.X - (borderLineWidth[1] + borderLineWidth[2]), outerEnd.Y);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

        /// <summary>
        /// Draws a three-line top border. The first line spans the full length, while the middle
        /// and last lines are trimmed at each side with a matching vertical border, by the widths
        /// that lie outside them.
        /// </summary>
        private void DrawTripleLineTopBorder(Border topBorder, PointF start, PointF end, bool isLeftBorderSame, bool isRightBorderSame)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(topBorder.BorderType, topBorder.LineWidth);
            PdfPen pen = GetPen(topBorder.BorderType, borderLineWidth[0], topBorder.Color);
            PointF innerStart = new PointF(start.X, start.Y + borderLineWidth[0] / 2);
            PointF innerEnd = new PointF(end.X, end.Y + borderLineWidth[0] / 2);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen borderPen = GetPen(topBorder.BorderType, borderLineWidth[2], topBorder.Color);
            PointF borderStart = new PointF(start.X, start.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            PointF borderEnd = new PointF(end.X, end.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            // The middle line loses the first line and gap on the left, and the last gap and line
            // on the right. With Triple at width 1 that is 2 at each end.
            if (isLeftBorderSame)
                borderStart = new PointF(borderStart.X + borderLineWidth[0] + borderLineWidth[1], borderStart.Y);
            if (isRightBorderSame)
                borderEnd = new PointF(borderEnd.X - (borderLineWidth[3] + borderLineWidth[4]), borderEnd.Y);
            PDFGraphics.DrawLine(borderPen, borderStart, borderEnd);
            PdfPen outerPen = GetPen(topBorder.BorderType, borderLineWidth[4], topBorder.Color);
            PointF outerStart = new PointF(start.X, start.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4] / 2);
            PointF outerEnd = new PointF(end.X, end.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4] / 2);
            // The last line loses the first four entries on the left and the last four on the
            // right. With Triple at width 1 that is 4 at each end.
            if (isLeftBorderSame)
                outerStart = new PointF(outerStart.X + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3], outerStart.Y);
            if (isRightBorderSame)
                outerEnd = new PointF(outerEnd.X - (borderLineWidth[1] + borderLineWidth[2] + borderLineWidth[3] + borderLineWidth[4]), outerEnd.Y);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

        /// <summary>
        /// Dispatches a Border-based bottom border to the two-line or three-line routine by
        /// IsDoubleBorder.
        /// </summary>
        private void DrawMultiLineBottomBorder(Border bottomBorder, PointF start, PointF end, bool isLeftBorderSame, bool isRightBorderSame)
        {
            if (IsDoubleBorder(bottomBorder))
                DrawDoubleLineBottomBorder(bottomBorder, start, end, isLeftBorderSame, isRightBorderSame);
            else
                DrawTripleLineBottomBorder(bottomBorder, start, end, isLeftBorderSame, isRightBorderSame);
        }

        /// <summary>
        /// Draws a two-line bottom border. The line nearest start.Y is trimmed at each side with a
        /// matching vertical border, and the line past the gap always spans start to end.
        /// </summary>
        private void DrawDoubleLineBottomBorder(Border bottomBorder, PointF start, PointF end, bool isLeftBorderSame, bool isRightBorderSame)
        {
            float[] borderLineWidth = GetBorderLineWidthArray(bottomBorder.BorderType, bottomBorder.LineWidth);
            PdfPen pen = GetPen(bottomBorder.BorderType, borderLineWidth[0], bottomBorder.Color);
            PointF innerStart = new PointF(start.X, start.Y + borderLineWidth[0] / 2);
            PointF innerEnd = new PointF(end.X, end.Y + borderLineWidth[0] / 2);
            // Trimming uses the same amounts as the top border's second line: the first line and
            // gap on the left, and the gap and second line on the right.
            if (isLeftBorderSame)
                innerStart = new PointF(innerStart.X + borderLineWidth[0] + borderLineWidth[1], innerStart.Y);
            if (isRightBorderSame)
                innerEnd = new PointF(innerEnd.X - (borderLineWidth[1] + borderLineWidth[2]), innerEnd.Y);
            PDFGraphics.DrawLine(pen, innerStart, innerEnd);
            PdfPen outerPen = GetPen(bottomBorder.BorderType, borderLineWidth[2], bottomBorder.Color);
            // The second line is centred below the first line and gap. Double at width 0.75 gives
            // {0.75, 0.75, 0.75} and start.Y + 1.875.
            PointF outerStart = new PointF(start.X, start.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            PointF outerEnd = new PointF(end.X, end.Y + borderLineWidth[0] + borderLineWidth[1] + borderLineWidth[2] / 2);
            PDFGraphics.DrawLine(outerPen, outerStart, outerEnd);
        }

     #endregion
    }
}
