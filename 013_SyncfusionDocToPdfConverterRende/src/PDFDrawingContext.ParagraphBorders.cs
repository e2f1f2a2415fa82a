/*
 * Draws the borders of a laid-out Word paragraph onto the PDF graphics. The entry
 * DrawParagraphBorders(paragraph, ...) first decides whether anything is drawn. It then adjusts a
 * copy of the widget bounds for table cells, hidden paragraph marks, page splits, indents and
 * first-line offsets, and builds an ordered list of the Border objects to paint, including the
 * previous paragraph's between border when adjacent paragraphs share borders. The list overload
 * derives half line widths and multiline flags per position and sends each border to a
 * side-specific method, which offsets endpoints so corners meet. Borders are painted in list
 * order, so later entries cover earlier ones; the sorting helpers reorder that list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Stream = System.IO.Stream;
using Syncfusion.Layouting;
using Syncfusion.Pdf.Graphics;
using PdfPen = Syncfusion.Pdf.Graphics.PdfPen;
using PdfFont = Syncfusion.Pdf.Graphics.PdfFont;
using SizeF = System.Drawing.SizeF;
using DocIORenderer = Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.DocIO.DLS.Rendering;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Syncfusion.DocIO.DLS;
using Pen = System.Drawing.Pen;
using Brush = System.Drawing.Brush;
using SolidBrush = System.Drawing.SolidBrush;
using Font = System.Drawing.Font;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Methods
        #region Border Drawing
        #region Paragraph Border Drawing
        /// <summary>
        /// Draw paragraph borders.
        /// </summary>
        /// <param name="paragraph">Current WParagraph instance</param>
        /// <param name="ltWidget">Layout info of given paragraph</param>
        /// <param name="isParagraphMarkIsHidden">Check whether paragraph mark is hidden.</param>
        private void DrawParagraphBorders(WParagraph paragraph, WParagraphFormat paraFormat, LayoutedWidget ltWidget, bool isParagraphMarkIsHidden)
        {
            // RectangleF is a struct, so bounds is a local copy; every adjustment below changes
            // only the rectangle used for drawing, never the widget's own bounds.
            RectangleF bounds = ltWidget.Bounds;
            ParagraphLayoutInfo layoutInfo = paragraph.m_layoutInfo as ParagraphLayoutInfo;

            // Nothing is drawn when the paragraph's layout info marks all four sides and the
            // between border as skipped.
            if (layoutInfo != null
                && layoutInfo.SkipBottomBorder
                && layoutInfo.SkipLeftBorder
                && layoutInfo.SkipRightBorder
                && layoutInfo.SkipTopBorder
                && layoutInfo.SkipHorizonatalBorder)
                return;

            // A paragraph with one zero-width line gets no border when that line holds only
            // bookmarks plus a trailing line break. For example, children [BookmarkStart,
            // Break(LineBreak)] skip index 0 and set skipRendering at index 1, but [text, Break]
            // stops at index 0 and borders are drawn.
            if (ltWidget.ChildWidgets.Count == 1 && ltWidget.ChildWidgets[0].Bounds.Width == 0)
            {
                LayoutedWidget lwChild = ltWidget.ChildWidgets[0] as LayoutedWidget;
                bool skipRendering = false;
                for (int i = 0; i < lwChild.ChildWidgets.Count; i++)
                {
                    if ((lwChild.ChildWidgets[i].Widget is BookmarkStart) || (lwChild.ChildWidgets[i].Widget is BookmarkEnd))
                        continue;
                    // The loop stops at the first non-bookmark child unless that child is a line
                    // break and also the last child.
                    if (!(lwChild.ChildWidgets[i].Widget is Break && (lwChild.ChildWidgets[i].Widget as Break).BreakType == BreakType.LineBreak) || i != lwChild.ChildWidgets.Count - 1)
                        break;
                    skipRendering = true;
                }
                if (skipRendering)
                    return;
            }

            // For a paragraph in a table row whose height is not exact, the paragraph's after
            // spacing is removed from the height, so the border does not enclose that spacing.
            if (paragraph.GetOwnerEntity() is WTableCell)
            {
                WTableCell cell = paragraph.GetOwnerEntity() as WTableCell;
                //Table->Rows, Rows->Cell, Cell->Paragraph
                WTableRow row = cell.Owner as WTableRow;
                if (row != null)//In TOC row is not applicable.
                {
                    RowLayoutInfo layoutInfoRow = row.m_layoutInfo as RowLayoutInfo;
                    //for multiline in cell need to consider the after spacing.
                    if (layoutInfoRow != null && paragraph.IsInCell && !layoutInfoRow.IsExactlyRowHeight)
                    {
                        bounds.Height -= paragraph.ParagraphFormat.AfterSpacing;
                    }
                }
            }

            if (ltWidget.Owner != null)
            {
                // When the paragraph mark is hidden, the paragraph runs into the following ones,
                // so the bounds are stretched over those paragraphs.
                if (isParagraphMarkIsHidden)
                {                    
                    AddNextParagraphBounds(ltWidget, ref bounds);
                }
            }
            bool isAdjacentBordersSame = false;
            bool isPrevAdjacentBordersSame = false;

            ILayoutInfo layoutInfo1 = ltWidget.Widget.LayoutInfo;
            ParagraphLayoutInfo paragraphLayoutInfo = layoutInfo1 as ParagraphLayoutInfo;
            if (paragraphLayoutInfo != null)
            {
                // Only a negative (hanging) first-line indent moves the border left; a positive
                // one is reset to 0. With FirstLineIndent -18 and left padding 4,
                // iBorderIndentLeft is -14.
                float iBorderIndentValue = paragraphLayoutInfo.FirstLineIndent;

                if (iBorderIndentValue > 0)
                    iBorderIndentValue = 0;

                float iBorderIndentLeft = paragraphLayoutInfo.Paddings.Left + iBorderIndentValue;
                float iBorderIndentRight = paragraphLayoutInfo.Paddings.Right;

                // The next paragraph is resolved across block content controls: past the end of a
                // control the control's own next sibling is used, and a control that comes next is
                // replaced by its first paragraph.
                IEntity nextEntity = paragraph.NextSibling;
                if (nextEntity == null && paragraph.OwnerTextBody.Owner is BlockContentControl)
                {
                    nextEntity = (paragraph.OwnerTextBody.Owner as BlockContentControl).NextSibling;
                }
                if (nextEntity is BlockContentControl)
                {
                    nextEntity = (nextEntity as BlockContentControl).GetFirstParagraphOfSDTContent();
                }

                // A paragraph split across pages that ends this page is treated as if its next
                // neighbour had matching borders, so no bottom border is drawn here. The bottom
                // border's space is also taken off the height.
                if (ltWidget.IsLastItemInPage && ltWidget.TextTag == "Splitted")/// This sould be checked while skipping since the borders drawn for each splitted page.
                {
                    isAdjacentBordersSame = true;
                    bounds.Height -= paragraph.ParagraphFormat.Borders.Bottom.Space;
                }
                // An unsplit paragraph that ends the page skips its bottom border only when the
                // bottom border type is None.
                if (ltWidget.IsLastItemInPage && ltWidget.TextTag != "Splitted")
                {
                    //If border is Bottom border will be made null after this method. so skip this code in WordToPDF conversion
                    layoutInfo.SkipBottomBorder = paragraph.ParagraphFormat.Borders.Bottom.BorderType == BorderStyle.None;
                }

                // Matching borders are checked against the next paragraph only when this part is
                // not last on the page. A match later suppresses this paragraph's bottom border,
                // because the shared border is drawn as the next paragraph's between border.
                if (nextEntity is WParagraph && !ltWidget.IsLastItemInPage)
                {
                    WParagraphFormat wFormat = (nextEntity as WParagraph).ParagraphFormat;
                    Borders borders = wFormat.Borders;
                    if (!borders.NoBorder)
                    {
                        isAdjacentBordersSame = paragraph.IsAdjacentParagraphHaveSameBorders(nextEntity as WParagraph, paragraphLayoutInfo.Margins.Left + iBorderIndentValue); //Line Width check added for PDF.
                    }
                }
                // The previous paragraph is resolved the same way as the next one: through the
                // enclosing control, or to the last paragraph of a preceding control.
                IEntity prvEntity = paragraph.PreviousSibling;

                if (prvEntity == null && paragraph.OwnerTextBody.Owner is BlockContentControl)
                {
                    prvEntity = (paragraph.OwnerTextBody.Owner as BlockContentControl).PreviousSibling;
                }
                if (prvEntity is BlockContentControl)
                {
                    prvEntity = (prvEntity as BlockContentControl).GetLastParagraphOfSDTContent();
                }

                Borders borderPrev = null;
                // Comparison with the previous paragraph needs it to exist and this paragraph not
                // to start a page. Otherwise the top border is skipped only if its type is None,
                // and the between border is always skipped.
                if (prvEntity is WParagraph && !layoutInfo1.IsFirstItemInPage)
                {
                    WParagraphFormat wFormat = (prvEntity as WParagraph).ParagraphFormat;
                    borderPrev = wFormat.Borders;
                    if (!borderPrev.NoBorder)
                    {
                        isPrevAdjacentBordersSame = paragraph.IsAdjacentParagraphHaveSameBorders((prvEntity as WParagraph), paragraphLayoutInfo.Margins.Left + iBorderIndentValue);
                    }
                }
                else if (layoutInfo != null)
                {
                    //If border is Top border will be made null after this method. so skip this code in WordToPDF conversion
                    layoutInfo.SkipTopBorder = paragraph.ParagraphFormat.Borders.Top.BorderType == BorderStyle.None;
                    layoutInfo.SkipHorizonatalBorder = true;
                }

                bool isTopCorrected = false;
                if (ltWidget.ChildWidgets.Count > 0)
                {
                    // When the first line starts below the widget top (for example after before
                    // spacing), the top edge moves to the first line. It is raised by the top
                    // border's width plus space, or, when the top is skipped and the between
                    // border is not, by the previous between border's width plus space. With child
                    // Y 120, top width 1.5 and space 4, bounds.Y is 114.5.
                    if (Math.Round(ltWidget.Bounds.Y, 2) != Math.Round(ltWidget.ChildWidgets[0].Bounds.Y, 2))
                    {
                        float isHorizontalBorderTaken = 0;
                        if (borderPrev != null)
                            isHorizontalBorderTaken = borderPrev.Horizontal.GetLineWidthValue() + borderPrev.Horizontal.Space;
                        bounds.Y = ltWidget.ChildWidgets[0].Bounds.Y - (layoutInfo.SkipTopBorder
                            ? (layoutInfo.SkipHorizonatalBorder ? 0 : isHorizontalBorderTaken)
                            : paraFormat.Borders.Top.GetLineWidthValue() + paraFormat.Borders.Top.Space);
                        // The height is recomputed so the bottom edge stays at the widget's bottom
                        // after the top has moved.
                        bounds.Height = ltWidget.Bounds.Bottom - bounds.Y;
                        isTopCorrected = true;
                    }
                }

                // A skipped bottom border extends the height by the bottom margin. If the
                // paragraph has a back color and no matching next paragraph, the extension is
                // taken back, so the net change is zero.
                if (layoutInfo.SkipBottomBorder)
                {
                    bounds.Height += layoutInfo.BottomMargin;
                    if (!paraFormat.BackColor.IsEmpty && !isAdjacentBordersSame)
                        bounds.Height -= layoutInfo.BottomMargin;
                }

                ILayoutSpacingsInfo spacingsInfo = (ILayoutSpacingsInfo)layoutInfo1;
                // The width loses the layout left margin and the paragraph's right indent before
                // indents are applied below.
                bounds.Width = bounds.Width - spacingsInfo.Margins.Left - paraFormat.RightIndent;

                // A paragraph alone in a frame of automatic width (FrameWidth 0), not split and
                // not in a cell, takes its border width from its single line.
                if (ltWidget.ChildWidgets.Count == 1 && ltWidget.TextTag != "Splitted" && !paragraph.IsInCell &&
                    paragraph.ParagraphFormat.IsFrame && paragraph.ParagraphFormat.FrameWidth == 0 &&
                    !paragraph.ParagraphFormat.IsNextParagraphInSameFrame() && !paragraph.ParagraphFormat.IsPreviousParagraphInSameFrame())
                {
                    bounds.Width = ltWidget.ChildWidgets[0].Bounds.Width;
                }
                // The left edge moves by the combined left indent, and the width grows by the
                // absolute sum of both indents. With left -14 and right 0, X moves 14 left and the
                // width grows by 14.
                bounds.X += iBorderIndentLeft;
                bounds.Width += Math.Abs(iBorderIndentLeft + iBorderIndentRight);

                if (!isTopCorrected)
                {
                    bounds.Height = bounds.Bottom - bounds.Y;
                }

                Borders borders1 = paraFormat.Borders;
                // The order of this list is the paint order used by the drawing overload.
                List<Border> borderRenderingOrder = new List<Border>();

                // When the previous paragraph has matching borders and the between border is not
                // skipped, the previous paragraph's Horizontal border is drawn at this paragraph's
                // top together with whichever side borders are kept. With both sides kept and
                // colors differing: equal widths on all three sort the whole list; otherwise only
                // the pair with equal width is sorted by SortTwoBorders.
                if (!layoutInfo.SkipHorizonatalBorder)
                {
                    if (isPrevAdjacentBordersSame)
                    {
                        if (!layoutInfo.SkipLeftBorder && !layoutInfo.SkipRightBorder)
                        {
                            borderRenderingOrder.Add(borderPrev.Horizontal);
                            borderRenderingOrder.Add(borders1.Left);
                            borderRenderingOrder.Add(borders1.Right);
                            if (borderPrev.Horizontal.Color != borders1.Left.Color ||
                                borderPrev.Horizontal.Color != borders1.Right.Color)
                            {
                                if (borderPrev.Horizontal.LineWidth == borders1.Left.LineWidth &&
                                    borderPrev.Horizontal.LineWidth == borders1.Right.LineWidth)
                                {
                                    borderRenderingOrder.Sort(new SortByColorBrightness());
                                }
                                //Sorting considering border's line width and color for left,horizontal and right borders
                                else if (borderPrev.Horizontal.LineWidth == borders1.Left.LineWidth)
                                {
                                    //Sorting considering border's line width and color for left and horizontal borders.
                                    SortTwoBorders(borderRenderingOrder, borderPrev.Horizontal, borders1.Left, borders1, true);
                                }
                                else if (borderPrev.Horizontal.LineWidth == borders1.Right.LineWidth)
                                {
                                    //Sorting considering border's line width and color for right and horizontal borders.
                                    SortTwoBorders(borderRenderingOrder, borderPrev.Horizontal, borders1.Right, borders1, false);
                                }
                            }
                        }
                        else if (!layoutInfo.SkipLeftBorder)
                        {
                            borderRenderingOrder.Add(borderPrev.Horizontal);
                            borderRenderingOrder.Add(borders1.Left);
                            //Sorting considering border's line width and color for left and horizontal borders.
                            SortTwoBorders(borderRenderingOrder, borderPrev.Horizontal, borders1.Left, null, false);
                        }
                        else if (!layoutInfo.SkipRightBorder)
                        {
                            borderRenderingOrder.Add(borderPrev.Horizontal);
                            borderRenderingOrder.Add(borders1.Right);
                            //Sorting considering border's line width and color for right and horizontal borders.
                            SortTwoBorders(borderRenderingOrder, borderPrev.Horizontal, borders1.Right, null, false);
                        }
                        else
                        {
                            // With both sides skipped, only the previous between border is drawn.
                            borderRenderingOrder.Add(borderPrev.Horizontal);
                        }
                    }
                }
                // When the between border is present it takes the top's place, so only the bottom
                // may be added. Otherwise each side is added unless skipped, with top dropped when
                // the previous paragraph matches and bottom dropped when the next one matches.
                if (borderRenderingOrder.Count > 0)
                {
                    if (!layoutInfo.SkipBottomBorder && !isAdjacentBordersSame)
                        borderRenderingOrder.Add(borders1.Bottom);
                }
                else
                {
                    if (!layoutInfo.SkipLeftBorder)
                        borderRenderingOrder.Add(borders1.Left);
                    if (!layoutInfo.SkipRightBorder)
                        borderRenderingOrder.Add(borders1.Right);
                    if (!layoutInfo.SkipTopBorder && !isPrevAdjacentBordersSame)
                        borderRenderingOrder.Add(borders1.Top);
                    if (!layoutInfo.SkipBottomBorder && !isAdjacentBordersSame)
                        borderRenderingOrder.Add(borders1.Bottom);
                }

                if (borderRenderingOrder.Count > 0)
                {
                    RectangleF prevBounds = RectangleF.Empty;
                    // The current clip is taken from the top of ClipBoundsContainer, except for
                    // paragraphs inside a text box. ResetClip runs only when a clip was actually
                    // taken.
                    if (ClipBoundsContainer != null && ClipBoundsContainer.Count > 0 && !(paragraph.GetOwnerEntity() is WTextBox))
                    {
                        prevBounds = ClipBoundsContainer.Peek();
                    }

                    SetClip(prevBounds);
                    DrawParagraphBorders(borderRenderingOrder, bounds, borders1, borderPrev);
                    if (prevBounds != RectangleF.Empty)
                        ResetClip();
                }
            }
        }

        /// <summary>
        /// Draws the ordered borders in three passes over the list: multiline flags, then half line
        /// widths, then the drawing itself. The first two passes must finish first, because each
        /// side method needs the widths and flags of its neighbours.
        /// </summary>
        private void DrawParagraphBorders(List<Border> borderRenderingOrder, RectangleF bounds, Borders borders, Borders previousBorder)
        {
            // The rectangle is widened before any endpoint is computed; every side method works
            // from these adjusted bounds.
            bounds.X -= DEF_SCRIPT_FACTOR;
            bounds.Width += 3;

            float topBorderSpace = 0f, bottomBorderSpace = 0f, leftBorderSpace = 0f, rightBorderSpace = 0f, lineWidthBetween = 0f;
            bool leftBorderMultiline = false, rightBorderMultiline = false, bottomBorderMultiline = false, topBorderMultiline = false, betweenBorderMultiline = false;

            //To find between border as multilined. But used here to set multiline status for all the borders.
            foreach (Border borderStatus in borderRenderingOrder)
            {
                switch (borderStatus.BorderPosition)
                {
                    case Border.BorderPositions.Left:
                        leftBorderMultiline = IsMultiLineParagraphBorder(borderStatus.BorderType);

                        break;
                    case Border.BorderPositions.Right:
                        rightBorderMultiline = IsMultiLineParagraphBorder(borderStatus.BorderType);
                        break;
                    case Border.BorderPositions.Top:
                        topBorderMultiline = IsMultiLineParagraphBorder(borderStatus.BorderType);
                        break;
                    case Border.BorderPositions.Bottom:
                        bottomBorderMultiline = IsMultiLineParagraphBorder(borderStatus.BorderType);
                        break;
                    case Border.BorderPositions.Horizontal:
                        betweenBorderMultiline = IsMultiLineParagraphBorder(borderStatus.BorderType);
                        break;
                }
            }

            // Each value is half the border's line width; a 3pt line gives 1.5. These halves are
            // what the side methods receive as their line-width parameters.
            foreach (Border border in borderRenderingOrder)
            {
                switch (border.BorderPosition)
                {
                    case Border.BorderPositions.Horizontal:

                        lineWidthBetween = border.GetLineWidthValue() / 2;
                        break;
                    case Border.BorderPositions.Left:

                        leftBorderSpace = border.GetLineWidthValue() / 2;
                        break;
                    case Border.BorderPositions.Right:
                        rightBorderSpace = border.GetLineWidthValue() / 2;

                        break;
                    case Border.BorderPositions.Top:
                        topBorderSpace = border.GetLineWidthValue() / 2;
                        break;
                    case Border.BorderPositions.Bottom:
                        bottomBorderSpace = border.GetLineWidthValue() / 2;
                        break;
                }
            }

            // The borders are painted in list order, so a later side is drawn over the joins of
            // earlier ones.
            foreach (Border border in borderRenderingOrder)
            {
                switch (border.BorderPosition)
                {
                    case Border.BorderPositions.Horizontal:
                        DrawHorizontalBorder(borderRenderingOrder, bounds, borders, border, leftBorderMultiline, rightBorderMultiline, betweenBorderMultiline, lineWidthBetween, leftBorderSpace, rightBorderSpace);
                        break;
                    case Border.BorderPositions.Left:
                        DrawLeftBorder(borderRenderingOrder, bounds, borders, border, previousBorder, topBorderMultiline, bottomBorderMultiline, leftBorderMultiline, betweenBorderMultiline, leftBorderSpace, topBorderSpace, lineWidthBetween, bottomBorderSpace);
                        break;
                    case Border.BorderPositions.Right:
                        DrawRightBorder(borderRenderingOrder, bounds, borders, border, previousBorder, topBorderMultiline, betweenBorderMultiline, rightBorderMultiline, bottomBorderMultiline, rightBorderSpace, topBorderSpace, lineWidthBetween, bottomBorderSpace);
                        break;
                    case Border.BorderPositions.Top:
                        DrawTopBorder(borderRenderingOrder, bounds, borders, border, topBorderMultiline, topBorderSpace, leftBorderSpace, rightBorderSpace);
                        break;
                    case Border.BorderPositions.Bottom:
                        DrawBottomBorder(borderRenderingOrder, bounds, borders, border, bottomBorderMultiline, leftBorderSpace, bottomBorderSpace, rightBorderSpace);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the previous paragraph's between border along the top edge. Each end extends
        /// outward by the side border's half width when both lines are multiline of the same type
        /// and equal width, so the lines join; otherwise it is inset by that half width. With left
        /// 10 and half width 0.75, the start is 9.25 when joined and 10.75 otherwise. The reverse
        /// flags record whether the between border is painted after the side border.
        /// </summary>
        private void DrawHorizontalBorder(List<Border> borderRenderingOrder, RectangleF bounds, Borders borders, Border border,
        bool isMultiLineLeftBorder, bool isMultiLineRightBorder, bool isMultiLineHorizontalBorder, float betweenBorderLineWidth, float leftBorderLineWidth, float rightBorderLineWidth)
        {
            bool inLeftMultilineLine = false;
            bool inRightMultilineLine = false;
            bool isLeftBorderPositionReverse = false;
            bool isRightBorderPositionReverse = false;

            Border inLeftBorderLine = null;
            Border inRightBorderLine = null;

            // Side details are gathered only for side borders present in the list; an absent side
            // leaves its line null and its flags false.
            if (borderRenderingOrder.Contains(borders.Left))
            {
                if (isMultiLineLeftBorder)
                {
                    inLeftMultilineLine = border.BorderType == borders.Left.BorderType && betweenBorderLineWidth == leftBorderLineWidth;
                    isLeftBorderPositionReverse = borderRenderingOrder.IndexOf(border) > borderRenderingOrder.IndexOf(borders.Left);
                }
                inLeftBorderLine = borders.Left;
            }
            if (borderRenderingOrder.Contains(borders.Right))
            {
                if (isMultiLineRightBorder)
                {
                    inRightMultilineLine = border.BorderType == borders.Right.BorderType && betweenBorderLineWidth == rightBorderLineWidth;
                    isRightBorderPositionReverse = borderRenderingOrder.IndexOf(border) > borderRenderingOrder.IndexOf(borders.Right);
                }
                inRightBorderLine = borders.Right;
            }
            float left = bounds.Left;
            float right = bounds.Right;

            //if left border is single line and paragraph borders is multiline then width will be added in leftBorderLine.
            left = inLeftMultilineLine ? left - leftBorderLineWidth : left + leftBorderLineWidth;
            right = inRightMultilineLine ? right + rightBorderLineWidth : right - rightBorderLineWidth;

            if (isMultiLineHorizontalBorder)
            {
                DrawMultiLineBetweenBorder(border, new PointF(left, bounds.Top), new PointF(right, bounds.Top), inLeftMultilineLine, inRightMultilineLine, inLeftBorderLine, inRightBorderLine, isLeftBorderPositionReverse, isRightBorderPositionReverse);
            }
            else
            {
                //Border line is moved down by the betweenBorderlineWidth to avoid overlap with the top border.
                DrawParagraphBorder(border, new PointF(left, bounds.Top + betweenBorderLineWidth), new PointF(right, bounds.Top + betweenBorderLineWidth));
            }
        }

        /// <summary>
        /// Draws the left border at bounds.Left. The top end is lowered by the top border's full
        /// width (twice its half) unless a multiline top of the same type and width joins it, which
        /// gives 0. The same rule applies at the bottom end. When there is no multiline top, a
        /// multiline previous between border counts as joined when type and width match and either
        /// the colors match or the between border is painted later.
        /// </summary>
        private void DrawLeftBorder(List<Border> borderRenderingOrder, RectangleF bounds, Borders borders, Border border, Borders previousBorder,
        bool isMultiLineTopBorder, bool isMultiLineBottomBorder, bool isMultiLineLeftBorder, bool isMultiLineHorizontalBorder, float leftBorderLineWidth, float topBorderLineWidth, float betweenBorderLineWidth, float bottomBorderLineWidth)
        {
            float topMargin = 0f;
            float bottomMargin = 0f;
            bool isTopborderContianedandTypeEqual = false;
            bool isBottomBorderContianedandTypeEqual = false;
            bool isHorizontalBorderContianedandTypeEqual = false;

            if (borderRenderingOrder.Contains(borders.Top) && isMultiLineTopBorder != false)
            {
                isTopborderContianedandTypeEqual = border.BorderType == borders.Top.BorderType && leftBorderLineWidth == topBorderLineWidth;
                // With a top half width 0.75 and a differing type, topMargin is 1.5.
                topMargin = isTopborderContianedandTypeEqual ? 0f : (topBorderLineWidth * 2);
            }
            else if (previousBorder != null && borderRenderingOrder.Contains(previousBorder.Horizontal))
            {
                if (isMultiLineHorizontalBorder)
                {
                    if ((border.BorderType == previousBorder.Horizontal.BorderType) &&
                        leftBorderLineWidth == betweenBorderLineWidth &&
                        ((previousBorder.Horizontal.Color == border.Color) || borderRenderingOrder.IndexOf(previousBorder.Horizontal) > borderRenderingOrder.IndexOf(border))
                        )
                        isHorizontalBorderContianedandTypeEqual = true;
                }
            }
            if (borderRenderingOrder.Contains(borders.Bottom))
            {
                if (isMultiLineBottomBorder)
                {
                    isBottomBorderContianedandTypeEqual = border.BorderType == borders.Bottom.BorderType && leftBorderLineWidth == bottomBorderLineWidth;
                    bottomMargin = isBottomBorderContianedandTypeEqual ? 0f : (bottomBorderLineWidth * 2);
                }
            }

            if (isMultiLineLeftBorder)
            {
                // The multiline line is moved outward by half its width, and its bottom end is
                // always raised by the full bottom width, whether or not the bottom joins.
                DrawMultiLineLeftBorder(border, new PointF(bounds.Left - leftBorderLineWidth, bounds.Top + topMargin), new PointF(bounds.Left - leftBorderLineWidth, bounds.Bottom - (bottomBorderLineWidth * 2)), isTopborderContianedandTypeEqual, isHorizontalBorderContianedandTypeEqual, isBottomBorderContianedandTypeEqual);
            }
            else
            {
                // A single line runs along the left edge between the computed margins.
                DrawParagraphBorder(border, new PointF(bounds.Left, bounds.Top + topMargin), new PointF(bounds.Left, bounds.Bottom - bottomMargin));
            }
        }

        /// <summary>
        /// Mirrors DrawLeftBorder for the right edge: same top, between and bottom join rules, with
        /// the multiline line moved to bounds.Right minus the half width.
        /// </summary>
        private void DrawRightBorder(List<Border> borderRenderingOrder, RectangleF bounds, Borders borders, Border border, Borders previousBorder,
        bool isMultiLineTopBorder, bool isMultiLineHorizontalBorder, bool isMultiLineRightBorder, bool isMultiLineBottomBorder, float rightBorderLineWidth, float topBorderLineWidth, float betweenBorderLineWidth, float bottomBorderLineWidth)
        {
            float topMargin = 0f;
            float bottomMargin = 0f;
            bool isTopborderContianedandTypeEqual = false;
            bool isBottomBorderContianedandTypeEqual = false;
            bool isHorizontalBorderContianedandTypeEqual = false;

            if (borderRenderingOrder.Contains(borders.Top) && isMultiLineTopBorder != false)
            {
                isTopborderContianedandTypeEqual = border.BorderType == borders.Top.BorderType && rightBorderLineWidth == topBorderLineWidth;
                topMargin = isTopborderContianedandTypeEqual ? 0f : (topBorderLineWidth * 2);
            }
            else if (previousBorder != null && borderRenderingOrder.Contains(previousBorder.Horizontal))
            {
                if (isMultiLineHorizontalBorder)
                {
                    if ((border.BorderType == previousBorder.Horizontal.BorderType) &&
                        rightBorderLineWidth == betweenBorderLineWidth
                        &&
                        ((previousBorder.Horizontal.Color == border.Color) ||
                        borderRenderingOrder.IndexOf(previousBorder.Horizontal) > borderRenderingOrder.IndexOf(border)
                        ))
                        isHorizontalBorderContianedandTypeEqual = true;
                }
            }
            if (borderRenderingOrder.Contains(borders.Bottom))
            {
                if (isMultiLineBottomBorder)
                {
                    isBottomBorderContianedandTypeEqual = border.BorderType == borders.Bottom.BorderType && rightBorderLineWidth == bottomBorderLineWidth;
                    bottomMargin = isBottomBorderContianedandTypeEqual ? 0f : (bottomBorderLineWidth * 2);
                }
            }

            if (isMultiLineRightBorder)
            {
                DrawMultiLineRightBorder(border, new PointF(bounds.Right - rightBorderLineWidth, bounds.Top + topMargin), new PointF(bounds.Right - rightBorderLineWidth, bounds.Bottom - (bottomBorderLineWidth * 2)), isTopborderContianedandTypeEqual, isHorizontalBorderContianedandTypeEqual, isBottomBorderContianedandTypeEqual);
            }
            else
            {
                // A single line runs along the right edge between the computed margins.
                DrawParagraphBorder(border, new PointF(bounds.Right, bounds.Top + topMargin), new PointF(bounds.Right, bounds.Bottom - bottomMargin));
            }
        }

        /// <summary>
        /// Draws the top border from the left edge minus the left half width to the right edge plus
        /// the right half width, so it covers the side lines' outer halves. A side counts as
        /// matching when it is in the list with the same type and half width, and that result goes
        /// to the multiline routine.
        /// </summary>
        private void DrawTopBorder(List<Border> borderRenderingOrder, RectangleF bounds, Borders borders, Border border,
         bool isMultiLineTopBorder, float topBorderLineWidth, float leftBorderLineWidth, float rightBorderLineWidth)
        {
            bool isLeftBorderlineWidthEqual = false;
            bool isRightBorderlineWidthEqual = false;

            if (borderRenderingOrder.Contains(borders.Left))
            {
                isLeftBorderlineWidthEqual = border.BorderType == borders.Left.BorderType && topBorderLineWidth == leftBorderLineWidth;
            }
            if (borderRenderingOrder.Contains(borders.Right))
            {
                isRightBorderlineWidthEqual = border.BorderType == borders.Right.BorderType && topBorderLineWidth == rightBorderLineWidth;
            }

            if (isMultiLineTopBorder)
            {
                DrawMultiLineTopBorder(border, new PointF(bounds.Left - leftBorderLineWidth, bounds.Top), new PointF(bounds.Right + rightBorderLineWidth, bounds.Top), isLeftBorderlineWidthEqual, isRightBorderlineWidthEqual);
            }
            else
            {
                // The single line is offset down by half the top width, so its stroke sits inside
                // the top edge.
                DrawParagraphBorder(border, new PointF(bounds.Left - leftBorderLineWidth, bounds.Top + topBorderLineWidth), new PointF(bounds.Right + rightBorderLineWidth, bounds.Top + topBorderLineWidth));
            }

        }

        /// <summary>
        /// Draws the bottom border across the same extended span as the top. The single line sits
        /// half its width above the bottom edge; the multiline start sits a full width above it.
        /// Side matching follows DrawTopBorder.
        /// </summary>
        private void DrawBottomBorder(List<Border> borderRenderingOrder, RectangleF bounds, Borders borders, Border border,
         bool isMultiLineBottomBorder, float leftBorderLineWidth, float bottomBorderLineWidth, float rightBorderLineWidth)
        {
            bool isLeftBorderlineWidthEqual = false;
            bool isRightBorderlineWidthEqual = false;

            if (borderRenderingOrder.Contains(borders.Left))
            {
                isLeftBorderlineWidthEqual = border.BorderType == borders.Left.BorderType && leftBorderLineWidth == bottomBorderLineWidth;
            }
            if (borderRenderingOrder.Contains(borders.Right))
            {
                isRightBorderlineWidthEqual = border.BorderType == borders.Right.BorderType && rightBorderLineWidth == bottomBorderLineWidth;
            }

            if (isMultiLineBottomBorder)
            {
                DrawMultiLineBottomBorder(border, new PointF(bounds.Left - leftBorderLineWidth, bounds.Bottom - (bottomBorderLineWidth * 2)), new PointF(bounds.Right + rightBorderLineWidth, bounds.Bottom - (bottomBorderLineWidth * 2)), isLeftBorderlineWidthEqual, isRightBorderlineWidthEqual);
            }
            else
            {
                DrawParagraphBorder(border, new PointF(bounds.Left - leftBorderLineWidth, bounds.Bottom - bottomBorderLineWidth), new PointF(bounds.Right + rightBorderLineWidth, bounds.Bottom - bottomBorderLineWidth));
            }
        }

        /// <summary>
        /// Reorders the list only when the two borders differ in color but have equal width. When a
        /// Borders set is given, the opposite side is removed before sorting and appended after it,
        /// so it keeps the last slot. For example, [H, L, R] with isLeftBorder true becomes
        /// sort([H, L]) followed by R.
        /// </summary>
        private void SortTwoBorders(List<Border> renderingOrderList, Border firstBorder, Border secondBorder, Borders borders, bool isLeftBorder)
        {
            if (firstBorder.Color != secondBorder.Color && firstBorder.LineWidth == secondBorder.LineWidth)
            {
                if (borders != null)
                    renderingOrderList.Remove(isLeftBorder ? borders.Right : borders.Left);
                //sorting to decide which border will be drawn last according to the line width and color.
                renderingOrderList.Sort(new SortByColorBrightness());
                if (borders != null)
                    renderingOrderList.Add(isLeftBorder ? borders.Right : borders.Left);
            }
        }

        /// <summary>
        /// Climbs the layout tree from the paragraph until it reaches the widget whose owner is a
        /// section, or a split container standing for a section. It then moves the bottom of the
        /// bounds to each following sibling's bottom. It stops after the first sibling that is not
        /// a paragraph, or whose paragraph mark is not hidden; that sibling's extent is still
        /// included.
        /// </summary>
        private void AddNextParagraphBounds(LayoutedWidget layoutedWidget, ref RectangleF bounds)
        {
            while (!(layoutedWidget.Owner.Widget is WSection) &&
                       !(layoutedWidget.Widget is SplitWidgetContainer &&
                           (layoutedWidget.Widget as SplitWidgetContainer).RealWidgetContainer is WSection))
            {
                layoutedWidget = layoutedWidget.Owner;
            }
            int layoutedIndex = layoutedWidget.Owner.ChildWidgets.IndexOf(layoutedWidget);
            for (int i = layoutedIndex + 1; i < layoutedWidget.Owner.ChildWidgets.Count; i++)
            {
                // Height grows by the gap between the sibling's bottom and the current bottom.
                // With a bottom of 200 and a sibling bottom of 230, the height grows by 30.
                bounds.Height += layoutedWidget.Owner.ChildWidgets[i].Bounds.Bottom - bounds.Bottom;

                if (!(layoutedWidget.Owner.ChildWidgets[i].Widget is WParagraph))
                    break;
                if (!(layoutedWidget.Owner.ChildWidgets[i].Widget as WParagraph).BreakCharacterFormat.Hidden)
                    break;
            }
        }
        #endregion
        /// <summary>
        /// The current clip is saved and cleared so the revision mark is never cut by it, and is
        /// then restored by replacing the clip with the saved bounds.
        /// </summary>
        internal void DrawRevisionMark(PointF start, PointF end, Color lineColor, float lineWidth)
        {
            RectangleF prevBounds = PDFGraphics.ClipBounds;
            PDFGraphics.ResetClip();
            PdfPen strokePen = new PdfPen(new PdfColor(lineColor), lineWidth);
            PDFGraphics.DrawLine(strokePen, start, end);
            PDFGraphics.SetClip(prevBounds, System.Drawing.Drawing2D.CombineMode.Replace);
        }
        #region Border Drawing

        /// <summary>
        /// A border whose type is the raw value 255 draws nothing. Any other type is drawn, and
        /// None is drawn only when HasNoneStyle is false. Differs from DrawParagraphBorder only in
        /// the flag passed to GetPen.
        /// </summary>
        private void DrawBorder(Border border, PointF start, PointF end)
        {
            if (border.BorderType == (BorderStyle)255)
                return;
            if ((border.BorderType == BorderStyle.None && !border.HasNoneStyle) || border.BorderType != BorderStyle.None)
            {
                PdfPen pen = GetPen(border, false);
                PDFGraphics.DrawLine(pen, start, end);
            }
        }

        /// <summary>
        /// Used for all paragraph border lines, with the same type rules as DrawBorder but passing
        /// true to GetPen.
        /// </summary>
        private void DrawParagraphBorder(Border border, PointF start, PointF end)
        {
            if (border.BorderType == (BorderStyle)255)
                return;
            if ((border.BorderType == BorderStyle.None && !border.HasNoneStyle) || border.BorderType != BorderStyle.None)
            {
                PdfPen pen = GetPen(border, true);
                PDFGraphics.DrawLine(pen, start, end);
            }
        }
        /// <summary>
        /// Table cell borders build their pen directly from the cell border's type, rendering line
        /// width and color.
        /// </summary>
        private void DrawBorder(CellLayoutInfo.CellBorder border, PointF start, PointF end)
        {
            PdfPen pen = GetPen(border.BorderType, border.RenderingLineWidth, border.BorderColor);
            PDFGraphics.DrawLine(pen, start, end);
        }

        #endregion

        #endregion

        #endregion
    }
}
