/*
 * Renders the outline of one laid-out table cell onto the PDF page. DrawCellBorders reads the
 * cell's CellLayoutInfo and its LayoutedWidget, works out where the cell's row and the cell sit in
 * the table, and then draws the left, right, top, bottom and two diagonal borders, in that order.
 * Single-line borders go through DrawBorder. Two-line styles go through DrawMultiLineLeftBorder or
 * DrawMultiLineRightBorder, which pass the double-line group to a per-side routine, and through
 * DrawMultiLineTopBorder and DrawMultiLineBottomBorder for horizontal edges. In right-to-left
 * (Bidi) tables the logical left border is painted on the rectangle's right edge and the logical
 * right border on its left edge. Line ends are moved by half the width of neighbouring borders so
 * that corners meet.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using Syncfusion.Pdf;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Layouting;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.DocIO;
using Syncfusion.DocIO.Render;
using Syncfusion.DocToPDFConverter;

namespace Syncfusion.DocToPdfConverter.Rendering
{    
    /// <summary>
    /// Used for calculating info of the document where ILayoutedItem is implemented.
    /// </summary>
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Methods

        /// <summary>
        ///  Draws the borders of table cell.
        /// </summary>
        internal virtual void DrawCellBorders(WTableCell cell, LayoutedWidget ltWidget)
        {
            // The widget's layout info is cast to CellLayoutInfo and is used below without a null
            // check, so a widget carrying any other layout info type fails at the first member
            // access.
            CellLayoutInfo cellLayoutInfo = ltWidget.Widget.LayoutInfo as CellLayoutInfo;
            // Every border and diagonal below is positioned relative to this rectangle, which may
            // be narrowed when the table uses cell spacing.
            RectangleF rectCell = ltWidget.Bounds;
            // When set, this flag makes the bottom border get drawn on every non-continuation cell
            // and lets its far end extend past the right edge.
            bool isSpacing = false;
            // Cell spacing on either the row or the table is enough to treat the cell as a
            // separate box with its own complete outline.
            if (cell.OwnerRow.RowFormat.CellSpacing > 0 || cell.OwnerRow.OwnerTable.TableFormat.CellSpacing > 0)
            {
                isSpacing = true;
                // Moves the left edge inward by half the left border width and shrinks the width
                // by both halves, so strokes centred on the edges stay inside the spaced cell.
                // Example: X=50, width 100, left width 2 and right width 4 give X=51 and width 97.
                // In Bidi tables the two halves swap sides.
                if (!cell.OwnerRow.OwnerTable.TableFormat.Bidi)
                    rectCell = new RectangleF(rectCell.Left + (cellLayoutInfo.LeftBorder != null ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0), rectCell.Top, rectCell.Width - ((cellLayoutInfo.LeftBorder != null ? (cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 ) : 0) + (cellLayoutInfo.RightBorder != null ? (cellLayoutInfo.RightBorder.RenderingLineWidth / 2) : 0)), rectCell.Height);
                else if (cell.OwnerRow.OwnerTable.TableFormat.Bidi)
                    rectCell = new RectangleF(rectCell.Left + (cellLayoutInfo.RightBorder != null ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0), rectCell.Top, rectCell.Width - ((cellLayoutInfo.RightBorder != null ? (cellLayoutInfo.RightBorder.RenderingLineWidth / 2) : 0) + (cellLayoutInfo.LeftBorder != null ? (cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 ) : 0)), rectCell.Height);
            }

            // The layout tree nests the cell widget inside a row widget inside a table widget, so
            // two Owner steps reach the table; its Widget is cast to WTable without a check.
            LayoutedWidget ltTable = ltWidget.Owner.Owner;
            // This local copy is only passed to DrawMultiLineBottomBorder; every other branch
            // below reads TableFormat.Bidi again directly.
            bool bidi = false;
            if((ltTable.Widget as WTable).TableFormat.Bidi == true)
            {
                bidi = true;
            }
            // Index of this cell's row among the table widget's laid-out rows; the first-row and
            // last-row flags below are derived from it.
            int currentRowIndex = ltTable.ChildWidgets.IndexOf(ltWidget.Owner);
            // The first-row flag selects TopBorder over UpdatedTopBorders, and the last-row flag
            // enables the bottom border.
            bool isRowStart = currentRowIndex == 0;
            bool isRowEnd = currentRowIndex == ltTable.ChildWidgets.Count - 1;
            // The last-cell and first-cell flags decide whether a multi-line top border pushes
            // down the start of a vertical line, and whether a bottom border extends to the right.
            bool isCellEnd = ltWidget.Owner.ChildWidgets.IndexOf(ltWidget) == ltWidget.Owner.ChildWidgets.Count - 1;
            bool isFirstCell = ltWidget.Owner.ChildWidgets.IndexOf(ltWidget) == 0;

            // Updates TopBorders for header rows which are split to more pages and has the row span cells.
            if (!isRowStart && (ltTable.ChildWidgets[currentRowIndex - 1].Widget as WTableRow).IsHeader && cellLayoutInfo.UpdatedSplittedTopBorders != null)
            {
                // This runs when the row above is a header and split top borders exist. isRowStart
                // is tested first, so the index currentRowIndex - 1 is never negative. Clearing
                // first keeps old segments from mixing in. If the split set is empty,
                // UpdatedTopBorders ends up empty and the top border falls back to TopBorder
                // below.
                cellLayoutInfo.UpdatedTopBorders.Clear();
                foreach (CellLayoutInfo.CellBorder cellBorder in cellLayoutInfo.UpdatedSplittedTopBorders.Keys)
                {
                    // Copies each key together with its width value, so the top-border loop sees
                    // exactly the split set's segments and widths.
                    cellLayoutInfo.UpdatedTopBorders.Add(cellBorder, cellLayoutInfo.UpdatedSplittedTopBorders[cellBorder]);
                }
            }
            // Drawing left border            
            if (!(ltTable.Widget as WTable).TableFormat.Bidi && !cellLayoutInfo.SkipLeftBorder && cellLayoutInfo.LeftBorder != null)
            {
                // Non-Bidi tables draw the logical left border on the rectangle's left edge. The
                // multi-line routine receives an x that is half the border's rendering width left
                // of that edge, as the near edge of its strokes.
                if (IsMultiLineBorder(cellLayoutInfo.LeftBorder.BorderType))
                {
                    // The last-row argument is also true for spaced cells that are not
                    // vertical-merge continuations, so the double-line routine's end-extension
                    // test can apply to those cells as well.
                    DrawMultiLineLeftBorder(cellLayoutInfo, cellLayoutInfo.LeftBorder, new PointF(rectCell.Left - (cellLayoutInfo.LeftBorder.RenderingLineWidth / 2), rectCell.Top), new PointF(rectCell.Left - (cellLayoutInfo.LeftBorder.RenderingLineWidth / 2), rectCell.Bottom), isRowStart, isRowEnd || (isSpacing && !cellLayoutInfo.IsRowMergeContinue), isFirstCell, isCellEnd);
                }
                else
                {
                    // To avoid overlapping when top border has multiline border style.
                    CellLayoutInfo.CellBorder topBorderToCheck = isRowStart ? cellLayoutInfo.TopBorder : cellLayoutInfo.UpdatedTopBorders.Count > 0 ? (new System.Collections.Generic.List<CellLayoutInfo.CellBorder>(cellLayoutInfo.UpdatedTopBorders.Keys))[0] : null;
                    // The top border meeting this edge is TopBorder on the first row, otherwise
                    // the first UpdatedTopBorders segment, or null when there are none. If that
                    // border is multi-line and this is not the first cell, the vertical line
                    // starts lower by the top border's full rendering width, so it does not cross
                    // the double top line. Example: a 3-point double top border on a second cell
                    // starts the line at Top + 3.
                    float topBorderEffect = topBorderToCheck != null && IsMultiLineBorder(topBorderToCheck.BorderType) && !isFirstCell ? topBorderToCheck.RenderingLineWidth : 0;
                    // A single-line left border runs along the exact left edge, from the possibly
                    // lowered start down to Bottom.
                    DrawBorder(cellLayoutInfo.LeftBorder, new PointF(rectCell.Left, rectCell.Top + topBorderEffect), new PointF(rectCell.Left, rectCell.Bottom));
                }
            }
            else if (!cellLayoutInfo.SkipLeftBorder && cellLayoutInfo.LeftBorder != null && (ltTable.Widget as WTable).TableFormat.Bidi)
            {
                // In Bidi tables the logical left border is drawn on the visual right edge, so the
                // multi-line case uses the right-border routine, with x set half the border width
                // left of rectCell.Right.
                if (IsMultiLineBorder(cellLayoutInfo.LeftBorder.BorderType))
                {
                    DrawMultiLineRightBorder(cellLayoutInfo, cellLayoutInfo.LeftBorder, new PointF(rectCell.Right - (cellLayoutInfo.LeftBorder.RenderingLineWidth / 2), rectCell.Top), new PointF(rectCell.Right - (cellLayoutInfo.LeftBorder.RenderingLineWidth / 2), rectCell.Bottom), isRowStart, isRowEnd || (isSpacing && !cellLayoutInfo.IsRowMergeContinue), isFirstCell, isCellEnd);
                }
                else
                {
                    // To avoid overlapping when top border has multiline border style.
                    CellLayoutInfo.CellBorder topBorderToCheck = isRowStart ? cellLayoutInfo.TopBorder : cellLayoutInfo.UpdatedTopBorders.Count > 0 ? (new System.Collections.Generic.List<CellLayoutInfo.CellBorder>(cellLayoutInfo.UpdatedTopBorders.Keys))[0] : null;
                    // This is the same top-border check as on the non-Bidi left edge: it still
                    // uses the first UpdatedTopBorders segment and the first-cell flag, although
                    // the line is placed at rectCell.Right.
                    float topBorderEffect = topBorderToCheck != null && IsMultiLineBorder(topBorderToCheck.BorderType) && !isFirstCell ? topBorderToCheck.RenderingLineWidth : 0;
                    DrawBorder(cellLayoutInfo.LeftBorder, new PointF(rectCell.Right, rectCell.Top + topBorderEffect), new PointF(rectCell.Right, rectCell.Bottom));
                }
            }

            // Drawing right border.            
            if (!(ltTable.Widget as WTable).TableFormat.Bidi && !cellLayoutInfo.SkipRightBorder && cellLayoutInfo.RightBorder != null)
            {
                // The logical right border goes on the visual right edge; in the multi-line case
                // the strokes start half its rendering width left of rectCell.Right.
                if (IsMultiLineBorder(cellLayoutInfo.RightBorder.BorderType))
                {
                    DrawMultiLineRightBorder(cellLayoutInfo, cellLayoutInfo.RightBorder, new PointF(rectCell.Right - (cellLayoutInfo.RightBorder.RenderingLineWidth / 2), rectCell.Top), new PointF(rectCell.Right - (cellLayoutInfo.RightBorder.RenderingLineWidth / 2), rectCell.Bottom), isRowStart, isRowEnd || (isSpacing && !cellLayoutInfo.IsRowMergeContinue), isFirstCell, isCellEnd);
                }
                else
                {
                    // To avoid overlapping when top border has multiline border style.
                    CellLayoutInfo.CellBorder topBorderToCheck = isRowStart ? cellLayoutInfo.TopBorder : cellLayoutInfo.UpdatedTopBorders.Count > 0 ? (new System.Collections.Generic.List<CellLayoutInfo.CellBorder>(cellLayoutInfo.UpdatedTopBorders.Keys))[cellLayoutInfo.UpdatedTopBorders.Count - 1] : null;
                    // On the right edge the last UpdatedTopBorders segment is the one that meets
                    // the line, and the offset is skipped on the row's last cell instead of the
                    // first.
                    float topBorderEffect = topBorderToCheck != null && IsMultiLineBorder(topBorderToCheck.BorderType) && !isCellEnd ? topBorderToCheck.RenderingLineWidth : 0;
                    // The single-line right border runs along rectCell.Right from the possibly
                    // lowered start down to Bottom.
                    DrawBorder(cellLayoutInfo.RightBorder, new PointF(rectCell.Right, rectCell.Top + topBorderEffect), new PointF(rectCell.Right, rectCell.Bottom));
                }
            }
            else if (!cellLayoutInfo.SkipRightBorder && cellLayoutInfo.RightBorder != null && (ltTable.Widget as WTable).TableFormat.Bidi)
            {
                // Bidi mirror: the logical right border goes on the visual left edge through the
                // left-border multi-line routine.
                if (IsMultiLineBorder(cellLayoutInfo.RightBorder.BorderType))
                {
                    DrawMultiLineLeftBorder(cellLayoutInfo, cellLayoutInfo.RightBorder, new PointF(rectCell.Left - (cellLayoutInfo.RightBorder.RenderingLineWidth / 2), rectCell.Top), new PointF(rectCell.Left - (cellLayoutInfo.RightBorder.RenderingLineWidth / 2), rectCell.Bottom), isRowStart, isRowEnd || (isSpacing && !cellLayoutInfo.IsRowMergeContinue), isFirstCell, isCellEnd);
                }
                else
                {
                    // To avoid overlapping when top border has multiline border style.
                    CellLayoutInfo.CellBorder topBorderToCheck = isRowStart ? cellLayoutInfo.TopBorder : cellLayoutInfo.UpdatedTopBorders.Count > 0 ? (new System.Collections.Generic.List<CellLayoutInfo.CellBorder>(cellLayoutInfo.UpdatedTopBorders.Keys))[cellLayoutInfo.UpdatedTopBorders.Count - 1] : null;
                    // Same last-segment and last-cell test as the non-Bidi right edge, applied to
                    // a line drawn at rectCell.Left.
                    float topBorderEffect = topBorderToCheck != null && IsMultiLineBorder(topBorderToCheck.BorderType) && !isCellEnd ? topBorderToCheck.RenderingLineWidth : 0;
                    DrawBorder(cellLayoutInfo.RightBorder, new PointF(rectCell.Left, rectCell.Top + topBorderEffect), new PointF(rectCell.Left, rectCell.Bottom));
                }
            }

            // Drawing top border.  
            // Drawing top border for the table cells which are not row merge continue and column merge continue.           
            if (!cellLayoutInfo.SkipTopBorder && !cellLayoutInfo.IsRowMergeContinue && !cellLayoutInfo.IsColumnMergeContinue)
            {
                // Segmented top borders are used only below the first row. UpdatedTopBorders pairs
                // each top-border piece with the width it covers, and the pieces are laid end to
                // end starting at rectCell.Left. On the first row the single TopBorder is used
                // even when segments exist.
                if (cellLayoutInfo.UpdatedTopBorders.Count > 0 && !isRowStart)
                {
                    // Running x offset of the current segment, measured from rectCell.Left.
                    float splittedCellWidth = 0;
                    // The keys are copied into a list so each segment can be addressed by index,
                    // which the first-segment and last-segment tests need.
                    List<CellLayoutInfo.CellBorder> updatedTopBorderWidthKeys = new System.Collections.Generic.List<CellLayoutInfo.CellBorder>(cellLayoutInfo.UpdatedTopBorders.Keys);
                    // Drawing the top border which have different width or drawing the splitted top border of the horizontally merged cell.
                    for (int updatedBorderIndex = 0; updatedBorderIndex < updatedTopBorderWidthKeys.Count; updatedBorderIndex++)
                    {
                        // Null, Cleared and None segments draw nothing, but the offset still
                        // advances at the end of the loop, so later segments stay aligned.
                        if (updatedTopBorderWidthKeys[updatedBorderIndex] != null && updatedTopBorderWidthKeys[updatedBorderIndex].BorderType != BorderStyle.Cleared && updatedTopBorderWidthKeys[updatedBorderIndex].BorderType != BorderStyle.None)
                        {
                            if (IsMultiLineBorder(updatedTopBorderWidthKeys[updatedBorderIndex].BorderType))
                            {
                                // For a multi-line segment each end reaches outward by half the
                                // width of the neighbouring vertical border stored on the segment.
                                // On the first and last segments, the cell's own side border
                                // replaces that value when its half width is larger. Example: a
                                // neighbour width of 1 and an own left width of 3 on segment 0
                                // give 1.5.
                                float leftBorderEffect = 0;
                                float rightBorderEffect = 0;
                                if (!(ltTable.Widget as WTable).TableFormat.Bidi)
                                {
                                    leftBorderEffect = (updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder != null ? updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder.RenderingLineWidth / 2 : 0);
                                    leftBorderEffect = updatedBorderIndex == 0 && cellLayoutInfo.LeftBorder != null && cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 > leftBorderEffect ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : leftBorderEffect;
                                    rightBorderEffect = (updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder != null ? updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder.RenderingLineWidth / 2 : 0);
                                    rightBorderEffect = updatedBorderIndex == updatedTopBorderWidthKeys.Count - 1 && cellLayoutInfo.RightBorder != null && cellLayoutInfo.RightBorder.RenderingLineWidth / 2 > rightBorderEffect ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : rightBorderEffect;
                                }
                                else if ((ltTable.Widget as WTable).TableFormat.Bidi)
                                {
                                    // Bidi swaps which stored neighbour border and which own side
                                    // border feed each end of the segment.
                                    leftBorderEffect = (updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder != null ? updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder.RenderingLineWidth / 2 : 0);
                                    leftBorderEffect = updatedBorderIndex == 0 && cellLayoutInfo.RightBorder != null && cellLayoutInfo.RightBorder.RenderingLineWidth / 2 > leftBorderEffect ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : leftBorderEffect;
                                    rightBorderEffect = (updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder != null ? updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder.RenderingLineWidth / 2 : 0);
                                    rightBorderEffect = updatedBorderIndex == updatedTopBorderWidthKeys.Count - 1 && cellLayoutInfo.LeftBorder != null && cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 > rightBorderEffect ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : rightBorderEffect;
                                }
                                // Draws along rectCell.Top from Left + offset - leftEffect to Left
                                // + offset + segment width + rightEffect; the two flags mark the
                                // first and the last piece.
                                DrawMultiLineTopBorder(cellLayoutInfo, updatedTopBorderWidthKeys[updatedBorderIndex], new PointF(rectCell.Left - leftBorderEffect + splittedCellWidth, rectCell.Top), new PointF(rectCell.Left + splittedCellWidth + cellLayoutInfo.UpdatedTopBorders[updatedTopBorderWidthKeys[updatedBorderIndex]] + rightBorderEffect, rectCell.Top), updatedBorderIndex == 0, updatedBorderIndex == updatedTopBorderWidthKeys.Count - 1);
                            }
                            else
                            {
                                // Single-line segments use signed end adjustments. A single-line
                                // neighbour extends the end by half its width to cover the corner,
                                // while a multi-line neighbour makes the value negative, so the
                                // segment stops short of the double vertical line. Example: a
                                // 2-point single neighbour gives +1 and a 2-point double neighbour
                                // gives -1.
                                float leftBorderEffect = 0;
                                float rightBorderEffect = 0;
                                if (!(ltTable.Widget as WTable).TableFormat.Bidi)
                                {
                                    leftBorderEffect = (updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder != null ? (IsMultiLineBorder(updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder.BorderType) ? -(updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder.RenderingLineWidth / 2) : updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder.RenderingLineWidth / 2) : 0);
                                    // On the first segment, the cell's own left border, when
                                    // present and not skipped, replaces the value if its half
                                    // width is larger, using the same sign rule. A negative
                                    // neighbour value is therefore always replaced by an own
                                    // border of any positive width.
                                    leftBorderEffect = updatedBorderIndex == 0 && cellLayoutInfo.LeftBorder != null && !cellLayoutInfo.SkipLeftBorder && cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 > leftBorderEffect ? (IsMultiLineBorder(cellLayoutInfo.LeftBorder.BorderType) ? -(cellLayoutInfo.LeftBorder.RenderingLineWidth / 2) : cellLayoutInfo.LeftBorder.RenderingLineWidth / 2) : leftBorderEffect;
                                    rightBorderEffect = (updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder != null ? (IsMultiLineBorder(updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder.BorderType) ? -(updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder.RenderingLineWidth / 2) : updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder.RenderingLineWidth / 2) : 0);
                                    // The same rule applies to the right end of the last segment,
                                    // using the cell's own right border.
                                    rightBorderEffect = updatedBorderIndex == updatedTopBorderWidthKeys.Count - 1 && cellLayoutInfo.RightBorder != null && !cellLayoutInfo.SkipRightBorder && cellLayoutInfo.RightBorder.RenderingLineWidth / 2 > rightBorderEffect ? (IsMultiLineBorder(cellLayoutInfo.RightBorder.BorderType) ? -(cellLayoutInfo.RightBorder.RenderingLineWidth / 2) : cellLayoutInfo.RightBorder.RenderingLineWidth / 2) : rightBorderEffect;
                                }
                                else if ((ltTable.Widget as WTable).TableFormat.Bidi)
                                {
                                    // Bidi swaps the neighbour borders and the own side borders
                                    // between the two ends, with the same sign rule.
                                    leftBorderEffect = (updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder != null ? (IsMultiLineBorder(updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder.BorderType) ? -(updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder.RenderingLineWidth / 2) : updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellRightBorder.RenderingLineWidth / 2) : 0);
                                    leftBorderEffect = updatedBorderIndex == 0 && cellLayoutInfo.RightBorder != null && !cellLayoutInfo.SkipRightBorder && cellLayoutInfo.RightBorder.RenderingLineWidth / 2 > leftBorderEffect ? (IsMultiLineBorder(cellLayoutInfo.RightBorder.BorderType) ? -(cellLayoutInfo.RightBorder.RenderingLineWidth / 2) : cellLayoutInfo.RightBorder.RenderingLineWidth / 2) : leftBorderEffect;
                                    rightBorderEffect = (updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder != null ? (IsMultiLineBorder(updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder.BorderType) ? -(updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder.RenderingLineWidth / 2) : updatedTopBorderWidthKeys[updatedBorderIndex].AdjCellLeftBorder.RenderingLineWidth / 2) : 0);
                                    rightBorderEffect = updatedBorderIndex == updatedTopBorderWidthKeys.Count - 1 && cellLayoutInfo.LeftBorder != null && !cellLayoutInfo.SkipLeftBorder && cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 > rightBorderEffect ? (IsMultiLineBorder(cellLayoutInfo.LeftBorder.BorderType) ? -(cellLayoutInfo.LeftBorder.RenderingLineWidth / 2) : cellLayoutInfo.LeftBorder.RenderingLineWidth / 2) : rightBorderEffect;
                                }
                                // The y value is Top plus half the segment's rendering width, so a
                                // stroke centred on it lies just below the top edge. Example: a
                                // 1-point border with Top=200 is drawn at y=200.5.
                                PointF startPoint = new PointF(rectCell.Left - leftBorderEffect + splittedCellWidth, rectCell.Top + updatedTopBorderWidthKeys[updatedBorderIndex].RenderingLineWidth / 2);
                                PointF endPoint = new PointF(rectCell.Left + splittedCellWidth + cellLayoutInfo.UpdatedTopBorders[updatedTopBorderWidthKeys[updatedBorderIndex]] + rightBorderEffect, rectCell.Top + updatedTopBorderWidthKeys[updatedBorderIndex].RenderingLineWidth / 2);
                                DrawBorder(updatedTopBorderWidthKeys[updatedBorderIndex], startPoint, endPoint);
                            }

                        }
                        // Advances by this segment's width whether or not it was drawn. Example:
                        // widths 30 and then 50 place the second segment from Left+30 to Left+80,
                        // before the end adjustments.
                        splittedCellWidth += cellLayoutInfo.UpdatedTopBorders[updatedTopBorderWidthKeys[updatedBorderIndex]];
                    }
                }
                else if (cellLayoutInfo.TopBorder != null && cellLayoutInfo.TopBorder.BorderType != BorderStyle.Cleared && cellLayoutInfo.TopBorder.BorderType != BorderStyle.None)
                {
                    // This is the single TopBorder path. A multi-line style spans the full cell
                    // plus half of each side border, and both the first and last flags are set
                    // because there is only one piece.
                    if (IsMultiLineBorder(cellLayoutInfo.TopBorder.BorderType))
                    {
                        if (!(ltTable.Widget as WTable).TableFormat.Bidi)
                        {
                            DrawMultiLineTopBorder(cellLayoutInfo, cellLayoutInfo.TopBorder, new PointF(rectCell.Left - (cellLayoutInfo.LeftBorder != null ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0), rectCell.Top), new PointF(rectCell.Right + (cellLayoutInfo.RightBorder != null ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0), rectCell.Top), true, true);
                        }
                        else if ((ltTable.Widget as WTable).TableFormat.Bidi)
                        {
                            // Bidi swaps which side border's half width extends each end.
                            DrawMultiLineTopBorder(cellLayoutInfo, cellLayoutInfo.TopBorder, new PointF(rectCell.Left - (cellLayoutInfo.RightBorder != null ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0), rectCell.Top), new PointF(rectCell.Right + (cellLayoutInfo.LeftBorder != null ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0), rectCell.Top), true, true);
                        }

                    }
                    else
                    {
                        // A single-line top border extends each end by half the width of a side
                        // border that is present and not skipped; skipped sides leave that end
                        // flush with the rectangle.
                        float leftBorderEffect = 0;
                        float rightBorderEffect = 0;
                        if (!(ltTable.Widget as WTable).TableFormat.Bidi)
                        {
                            leftBorderEffect = (cellLayoutInfo.LeftBorder != null && !cellLayoutInfo.SkipLeftBorder ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0);
                            rightBorderEffect = (cellLayoutInfo.RightBorder != null && !cellLayoutInfo.SkipRightBorder ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0);
                        }
                        else if ((ltTable.Widget as WTable).TableFormat.Bidi)
                        {
                            // Bidi swaps which side border's half width extends each end.
                            leftBorderEffect = (cellLayoutInfo.RightBorder != null && !cellLayoutInfo.SkipRightBorder ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0);
                            rightBorderEffect = (cellLayoutInfo.LeftBorder != null && !cellLayoutInfo.SkipLeftBorder ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0);
                        }
                        // As with the segments, the stroke is centred half its width below Top.
                        PointF startPoint = new PointF(rectCell.Left - leftBorderEffect, rectCell.Top + cellLayoutInfo.TopBorder.RenderingLineWidth / 2);
                        PointF endPoint = new PointF(rectCell.Right + rightBorderEffect, rectCell.Top + cellLayoutInfo.TopBorder.RenderingLineWidth / 2);
                        DrawBorder(cellLayoutInfo.TopBorder, startPoint, endPoint);
                    }
                }
            }
            // Drawing bottom border for the last row cells or row span cells or table with cell spacing.
            if (!cellLayoutInfo.SkipBottomBorder)
            {
                // Bottom borders are drawn only on the table's last row, or on spaced cells that
                // are not vertical-merge continuations; otherwise this cell draws no bottom edge.
                if (isRowEnd || (isSpacing && !cellLayoutInfo.IsRowMergeContinue))
                {
                    if (cellLayoutInfo.BottomBorder != null)
                    {
                        // A multi-line bottom border gets endpoints at half a side border width
                        // left of rectCell.Left and left of rectCell.Right, plus the bidi flag
                        // read earlier.
                        if (IsMultiLineBorder(cellLayoutInfo.BottomBorder.BorderType))
                        {
                            if (!(ltTable.Widget as WTable).TableFormat.Bidi)
                            {
                                DrawMultiLineBottomBorder(cellLayoutInfo, new PointF(rectCell.Left - (cellLayoutInfo.LeftBorder != null ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0), rectCell.Bottom), new PointF(rectCell.Right - (cellLayoutInfo.RightBorder != null ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0), rectCell.Bottom), bidi);
                            }
                            else if ((ltTable.Widget as WTable).TableFormat.Bidi)
                            {
                                DrawMultiLineBottomBorder(cellLayoutInfo, new PointF(rectCell.Left - (cellLayoutInfo.RightBorder != null ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0), rectCell.Bottom), new PointF(rectCell.Right - (cellLayoutInfo.LeftBorder != null ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0), rectCell.Bottom), bidi);
                            }
                        }
                        else
                        {
                            // A single-line bottom border sits at Bottom plus half of
                            // BottomPadding. Its near end always reaches back by half the side
                            // border width. Its far end extends by half the other side border only
                            // on the row's last cell or in spaced tables.
                            if (!(ltTable.Widget as WTable).TableFormat.Bidi)
                            {
                                DrawBorder(cellLayoutInfo.BottomBorder, new PointF(rectCell.Left - (cellLayoutInfo.LeftBorder != null ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0), rectCell.Bottom + cellLayoutInfo.BottomPadding / 2), new PointF(rectCell.Right + ((isCellEnd || isSpacing) && cellLayoutInfo.RightBorder != null ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0), rectCell.Bottom + cellLayoutInfo.BottomPadding / 2));
                            }
                            else if ((ltTable.Widget as WTable).TableFormat.Bidi)
                            {
                                // The Bidi mirror uses the right border for the near end and the
                                // left border for the far end.
                                DrawBorder(cellLayoutInfo.BottomBorder, new PointF(rectCell.Left - (cellLayoutInfo.RightBorder != null ? cellLayoutInfo.RightBorder.RenderingLineWidth / 2 : 0), rectCell.Bottom + cellLayoutInfo.BottomPadding / 2), new PointF(rectCell.Right + ((isCellEnd || isSpacing) && cellLayoutInfo.LeftBorder != null ? cellLayoutInfo.LeftBorder.RenderingLineWidth / 2 : 0), rectCell.Bottom + cellLayoutInfo.BottomPadding / 2));
                            }

                        }
                    }
                }
            }

            // Drawing diagonal down border of the table cell.
            Border diagonalDown = cell.CellFormat.Borders.DiagonalDown;
            // A diagonal border is resolved by fallback: first the cell's own definition, then the
            // row's, then the table's; the first one whose IsBorderDefined is true is used.
            if (!diagonalDown.IsBorderDefined)
            {
                diagonalDown = cell.OwnerRow.RowFormat.Borders.DiagonalDown;
            }
            if (!diagonalDown.IsBorderDefined)
            {
                diagonalDown = cell.OwnerRow.OwnerTable.TableFormat.Borders.DiagonalDown;
            }
            // A border that is defined but set to Cleared or None still draws nothing.
            if (diagonalDown.IsBorderDefined && diagonalDown.BorderType != BorderStyle.Cleared && diagonalDown.BorderType != BorderStyle.None)
            {
                // Runs from top-left to bottom-right of rectCell, so in spaced tables the diagonal
                // follows the narrowed rectangle.
                DrawBorder(diagonalDown, new PointF(rectCell.Left, rectCell.Top), new PointF(rectCell.Right, rectCell.Bottom));
            }

            // Drawing diagonal up border of the table cell.
            Border diagonalUp = cell.CellFormat.Borders.DiagonalUp;
            // The diagonal-up border uses the same cell, row and table fallback as the
            // diagonal-down border.
            if (!diagonalUp.IsBorderDefined)
            {
                diagonalUp = cell.OwnerRow.RowFormat.Borders.DiagonalUp;
            }
            if (!diagonalUp.IsBorderDefined)
            {
                diagonalUp = cell.OwnerRow.OwnerTable.TableFormat.Borders.DiagonalUp;
            }
            if (diagonalUp.IsBorderDefined && diagonalUp.BorderType != BorderStyle.Cleared && diagonalUp.BorderType != BorderStyle.None)
            {
                // Runs from bottom-left to top-right of rectCell.
                DrawBorder(diagonalUp, new PointF(rectCell.Left, rectCell.Bottom), new PointF(rectCell.Right, rectCell.Top));
            }
        }
        /// <summary>
        /// Draw left border for the table cell if the left border has multi line border style.
        /// </summary>  
        private void DrawMultiLineLeftBorder(CellLayoutInfo cellLayoutInfo, CellLayoutInfo.CellBorder leftBorder, PointF start, PointF end, bool isFirstRow, bool isLastRow, bool isFirstCell, bool isLastCell)
        {
            // Dispatches on style: the seven two-line styles, Double and the thin-thick or
            // thick-thin gap variants, share one routine that draws two parallel strokes.
            switch (leftBorder.BorderType)
            {
                case BorderStyle.Double:
                case BorderStyle.ThinThickSmallGap:
                case BorderStyle.ThickThinSmallGap:
                case BorderStyle.ThinThickMediumGap:
                case BorderStyle.ThickThinMediumGap:
                case BorderStyle.ThinThickLargeGap:
                case BorderStyle.ThickThinLargeGap:
                    DrawDoubleLineLeftBorder(cellLayoutInfo, leftBorder, start, end, isFirstRow, isLastRow, isFirstCell, isLastCell);
                    break;
                case BorderStyle.ThinThickThinSmallGap:
                    break;
                case BorderStyle.ThinThickThinMediumGap:
                    break;
            }
        }
        /// <summary>
        /// Draw left border for the table cell if the left border has double line border style.
        /// </summary>
        private void DrawDoubleLineLeftBorder(CellLayoutInfo cellLayoutInfo, CellLayoutInfo.CellBorder leftBorder, PointF start, PointF end, bool isFirstRow, bool isLastRow, bool isFirstCell, bool isLastCell)
        {
            // Index 0 is the first stroke's width, index 2 the second stroke's width, and index 1
            // the space between them, as the x positions below show. Example: widths {1, 2, 1}
            // with start.X=100 centre the first stroke at 100.5 (covering 100 to 101) and the
            // second at 103.5 (covering 103 to 104).
            float[] lineWidthArray = GetBorderLineWidthArray(leftBorder.BorderType, leftBorder.BorderLineWidth);
            PdfPen pen1 = GetPen(leftBorder.BorderType, lineWidthArray[0], leftBorder.BorderColor);
            // Pen strokes are centred on the path, so x is the stroke's near edge plus half its
            // width.
            PointF startPoint = new PointF(start.X + lineWidthArray[0] / 2, start.Y);
            PointF endPoint = new PointF(end.X + lineWidthArray[0] / 2, end.Y);
            // Adjust the thickness of the left border and the thickness of the cell to next thickness(4 - 2).
            if (cellLayoutInfo.PrevCellTopBorder != null && cellLayoutInfo.PrevCellTopBorder.BorderType == leftBorder.BorderType && cellLayoutInfo.PrevCellTopBorder.RenderingLineWidth == leftBorder.RenderingLineWidth)
            {
                // When PrevCellTopBorder has the same style and rendering width as this border,
                // the first stroke starts lower by w0 + w1, which clears that border's first
                // stroke and gap.
                startPoint = new PointF(startPoint.X, startPoint.Y + lineWidthArray[0] + lineWidthArray[1]);
            }
            // Adjust the thickness of the left border and the thickness of the cell to next thickness(4 - 2 - 0.75).
            if ((isLastRow && cellLayoutInfo.PrevCellBottomBorder != null && cellLayoutInfo.PrevCellBottomBorder.BorderType != leftBorder.BorderType && cellLayoutInfo.PrevCellBottomBorder.RenderingLineWidth != leftBorder.RenderingLineWidth && cellLayoutInfo.BottomBorder != null  && cellLayoutInfo.BottomBorder.BorderType == leftBorder.BorderType && cellLayoutInfo.BottomBorder.RenderingLineWidth == leftBorder.RenderingLineWidth) || (isFirstCell && cellLayoutInfo.BottomBorder != null && cellLayoutInfo.BottomBorder.BorderType == leftBorder.BorderType && cellLayoutInfo.BottomBorder.RenderingLineWidth == leftBorder.RenderingLineWidth))
            {
                // The end extends down by w0 + w1 + w2 when the cell's own bottom border matches
                // this border in style and width, and either this is the first cell, or this is
                // the last row and PrevCellBottomBorder differs in both style and width.
                endPoint = new PointF(endPoint.X, endPoint.Y + lineWidthArray[0] + lineWidthArray[1] + lineWidthArray[2]);
            }
            PDFGraphics.DrawLine(pen1, startPoint, endPoint);

            // The second stroke's near edge is at start.X + w0 + w1, past the first stroke and the
            // gap.
            PointF startPoint2 = new PointF(start.X + lineWidthArray[0] + lineWidthArray[1] + lineWidthArray[2] / 2, start.Y);
            PointF endPoint2 = new PointF(end.X + lineWidthArray[0] + lineWidthArray[1] + lineWidthArray[2] / 2, end.Y);
            PdfPen pen2 = GetPen(leftBorder.BorderType, lineWidthArray[2], leftBorder.BorderColor);
            // Adjust the thickness of the left border and the thickness of the top border cell to next thickness. (2 - 2).
            CellLayoutInfo.CellBorder topBorderToCheck = isFirstRow ? cellLayoutInfo.TopBorder : cellLayoutInfo.UpdatedTopBorders.Count > 0 ? (new System.Collections.Generic.List<CellLayoutInfo.CellBorder>(cellLayoutInfo.UpdatedTopBorders.Keys))[0] : null;
            // The top border to compare is TopBorder on the first row, otherwise the first
            // UpdatedTopBorders segment. A match in style and width starts the second stroke lower
            // by w0 + w1.
            if (topBorderToCheck != null && topBorderToCheck.BorderType == leftBorder.BorderType && topBorderToCheck.RenderingLineWidth == leftBorder.RenderingLineWidth)
            {
                startPoint2 = new PointF(startPoint2.X, startPoint2.Y + lineWidthArray[0] + lineWidthArray[1]);
            }
            PDFGraphics.DrawLine(pen2, startPoint2, endPoint2);
        }
        /// <summary>
        /// Draw right border for the table cell if the right border has multi line border style.
        /// </summary>  
        private void DrawMultiLineRightBorder(CellLayoutInfo cellLayoutInfo, CellLayoutInfo.CellBorder rightBorder, PointF start, PointF end, bool isFirstRow, bool isLastRow, bool isFirstCell, bool isLastCell)
        {
            // Uses the same routing as the left-border dispatcher, sending the seven two-line
            // styles to the right-border double-line routine with all position flags passed
            // through unchanged.
            switch (rightBorder.BorderType)
            {
                case BorderStyle.Double:
                case BorderStyle.ThinThickSmallGap:
                case BorderStyle.ThickThinSmallGap:
                case BorderStyle.ThinThickMediumGap:
                case BorderStyle.ThickThinMediumGap:
                case BorderStyle.ThinThickLargeGap:
                case BorderStyle.ThickThinLargeGap:
                    DrawDoubleLineRightBorder(cellLayoutInfo, rightBorder, start, end, isFirstRow, isLastRow, isFirstCell, isLastCell);
                    break;
                case BorderStyle.ThinThickThinSmallGap:
                    break;
                case BorderStyle.ThinThickThinMediumGap:
                    break;
            }
        }
        #endregion
    }
}
