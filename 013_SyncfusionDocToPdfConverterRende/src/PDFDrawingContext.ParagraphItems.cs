/*
 * Draws paragraph-level content of a laid-out Word document onto the PDF graphics surface, with
 * one Draw overload for each element type. Paragraph drawing adds revision bars in the left
 * margin, sends split paragraphs to DrawParagraph, and otherwise fills line backgrounds around
 * floating items. Framed tables compute a clip rectangle and push it onto ClipBoundsContainer,
 * where UpdateClipBounds later reads it with Peek to narrow child clip rectangles. Most field
 * types draw text that layout already computed, while hyperlink and bookmark reference fields only
 * record state on the context. Charts are rendered to an in-memory image and drawn, with a figure
 * tag when AutoTag is set.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using Syncfusion.Layouting;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf;
using RectangleF = System.Drawing.RectangleF;
using PointF = System.Drawing.PointF;
using TextureStyle = Syncfusion.DocIO.TextureStyle;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    /// <summary>
    /// Represents a class that renders layouted elements of documents into PDF format.
    /// </summary>
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        /// <summary>
        /// Update clipBounds of the current widget with clipBounds of its parent widget.
        /// </summary>
        private RectangleF UpdateClipBounds(RectangleF clipBounds, bool reverseClipping)
        {
            // The stack is created on first use, so callers never need to set it up first.
            if (ClipBoundsContainer == null)
                ClipBoundsContainer = new Stack<RectangleF>();
            // With an empty stack the bounds come back unchanged; otherwise the innermost pushed
            // clip (the top of the stack) narrows them.
            if (ClipBoundsContainer.Count > 0)
            {
                RectangleF tableCellClipBounds = ClipBoundsContainer.Peek();
                if (reverseClipping)
                {
                    // For reverse clipping the parent's width and height are swapped and X and Y
                    // are kept, so a 100 x 40 parent clip becomes 40 x 100 before it is combined.
                    tableCellClipBounds = new RectangleF(tableCellClipBounds.X, tableCellClipBounds.Y, tableCellClipBounds.Height, tableCellClipBounds.Width);
                    clipBounds = UpdateClipBounds(clipBounds, tableCellClipBounds);
                }
                else
                    clipBounds = UpdateClipBoundsBasedOnOwner(clipBounds, tableCellClipBounds);

            }
            return clipBounds;
        }

        private void SetClip(RectangleF clippingBounds)
        {
            // An empty rectangle means no clip, so the current clip stays as it is; otherwise
            // CombineMode.Replace discards any earlier clip instead of intersecting with it.
            if (clippingBounds != RectangleF.Empty)
                PDFGraphics.SetClip(GetClipBounds(clippingBounds, clippingBounds.Width, 0),
                    CombineMode.Replace);
        }

        private void ResetClip()
        {
            PDFGraphics.ResetClip();
        }

        private void ResetTransform()
        {
            PDFGraphics.ResetTransform();
        }

        /// <summary>
        /// Returns bounds only for the first cell (Index 0) whose first child is a framed paragraph
        /// with a frame width or height above zero; every other case returns RectangleF.Empty,
        /// which SetClip ignores.
        /// </summary>
        private RectangleF GetClippingBounds(LayoutedWidget cellltWidget)
        {
            IWidget widget = cellltWidget.Widget;
            if (widget is WTableCell && (widget as WTableCell).Index == 0)
            {
                WParagraph paragraph = (widget as WTableCell).ChildEntities.Count > 0 ? (widget as WTableCell).ChildEntities[0] as WParagraph : null;
                if (paragraph != null && paragraph.ParagraphFormat.IsFrame)
                {
                    if (paragraph.ParagraphFormat.FrameWidth > 0 || paragraph.ParagraphFormat.FrameHeight > 0)
                    {
                        // The frame height is scaled by 20 into a ushort. If the top bit 0x8000 is
                        // set, the height is taken as 0; otherwise the low 15 bits divided by 20
                        // give the height. For example, FrameHeight 50 gives 1000, the bit is
                        // clear, and the height is 50. The integer division drops fractions, so
                        // 50.5 gives 1010 and then 50.
                        ushort heightValue = (ushort)(paragraph.ParagraphFormat.FrameHeight * 20);
                        bool isAutoHeight = (heightValue & 0x8000) == 0 ? false : true;
                        float width = paragraph.ParagraphFormat.FrameWidth;
                        float height = isAutoHeight ? 0 : (heightValue & 0x7fff) / 20;
                        // Searches the children of the cell's third-level owner, starting at the
                        // index of its second-level owner, for the earliest preceding sibling that
                        // is still in the same frame.
                        LayoutedWidget itemInFrame = GetFirstItemInFrame(cellltWidget.Owner.Owner.Owner.ChildWidgets, (cellltWidget.Owner.Owner.Owner.ChildWidgets as List<LayoutedWidget>).IndexOf(cellltWidget.Owner.Owner), paragraph.ParagraphFormat);
                        float startX;
                        // A missing width falls back to both the width and the X of the cell's
                        // second-level owner; a given width starts at the X of the first item in
                        // the frame.
                        if (width <= 0)
                        {
                            width = cellltWidget.Owner.Owner.Bounds.Width;
                            startX = cellltWidget.Owner.Owner.Bounds.X;
                        }
                        else
                            startX = itemInFrame.Bounds.X;
                        float startY;
                        // Height follows the same rule as width: a zero height falls back to the
                        // owner's height and Y, otherwise it starts at the Y of the first frame
                        // item.
                        if (height <= 0)
                        {
                            height = cellltWidget.Owner.Owner.Bounds.Height;
                            startY = cellltWidget.Owner.Owner.Bounds.Y;
                        }
                        else
                            startY = itemInFrame.Bounds.Y;
                        // All four values are floored, so X 10.7 becomes 10, which keeps the clip
                        // on whole points.
                        return new RectangleF(Floor(startX), Floor(startY), Floor(width), Floor(height));
                    }
                }
            }
            return RectangleF.Empty;
        }
        /// <summary>
        /// Rounds toward negative infinity, so 3.9 becomes 3 and -0.5 becomes -1.
        /// </summary>
        float Floor(float value)
        {
            return (float)Math.Floor(value);
        }
        #region Draw Methods

        /// <summary>
        /// Draws a paragraph at the specified position.
        /// </summary>
        /// <param name="paragraph">The paragraph to be drawn.</param>
        /// <param name="ltWidget">Layouted widget of that paragraph.</param>
        private void Draw(WParagraph paragraph, LayoutedWidget ltWidget)
        {
            // Common widget drawing runs first; the revision bar, split-paragraph and
            // line-background steps below add to it.
            DrawImpl(ltWidget);
            // True when the layouted widget's first child is the paragraph itself, meaning this
            // widget wraps the whole paragraph rather than its lines.
            bool isSplitWidget = ltWidget.ChildWidgets.Count > 0 && ltWidget.ChildWidgets[0].Widget == paragraph;
            if (ltWidget.Widget is WParagraph || (ltWidget.Widget as SplitWidgetContainer) != null && (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer is WParagraph)
            {
                // Resolves the real paragraph either directly or through the split container, so
                // revision state is read from the document paragraph.
                WParagraph para = ltWidget.Widget is WParagraph ? ltWidget.Widget as WParagraph : (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer as WParagraph;
                // A bar is needed for track-changes widgets, inserted or deleted paragraphs, and
                // paragraphs with changed formatting, but the last case only when the widget wraps
                // the paragraph.
                if (ltWidget.IsTrackChanges || para.IsInsertRevision || para.IsDeleteRevision || (isSplitWidget && para.IsChangedPFormat))
                {
                    if (paragraph.Document.RevisionOptions.ShowRevisionBars)
                    {
                        // The bar sits halfway into the section's left margin; a 72 pt margin puts
                        // it at x = 36.
                        float pageLeftMargin = (para.GetOwnerSection(para) as WSection).PageSetup.Margins.Left;
                        PointF start;
                        PointF end;
                        // A paragraph inside an inserted inline (non-floating) shape or text box
                        // gets one bar spanning the whole enclosing shape widget instead of the
                        // paragraph.
                        if ((para.OwnerTextBody.Owner is Shape || para.OwnerTextBody.Owner is WTextBox) && (para.OwnerTextBody.Owner as ParagraphItem).IsInsertRevision
                            && !(para.OwnerTextBody.Owner as ParagraphItem).IsFloatingItem(false))
                        {
                            LayoutedWidget wtext = ltWidget;
                            // Walks up the owner chain until it reaches the widget of the text box
                            // or shape.
                            while (wtext != null && !(wtext.Widget is WTextBox || wtext.Widget is Shape))
                            {
                                wtext = wtext.Owner;
                            }
                            start = new PointF(pageLeftMargin / 2, wtext.Bounds.Y);
                            end = new PointF(pageLeftMargin / 2, wtext.Bounds.Y + wtext.Bounds.Height);
                        }
                        else
                        {
                            LayoutedWidget previousWidget = ltWidget.Owner;

                            bool isFirstColumn = false;
                            bool isLastColumn = false;
                            // A lone child is both first and last. Only the first piece extends
                            // the bar upward over spacing and the top border, and only the last
                            // piece extends it down over the bottom border.
                            if (previousWidget.ChildWidgets.Count == 1)
                            {
                                isFirstColumn = true;
                                isLastColumn = true;
                            }
                            else if (previousWidget.ChildWidgets[0] == ltWidget)
                                isFirstColumn = true;
                            else if (previousWidget.ChildWidgets[previousWidget.ChildWidgets.Count - 1] == ltWidget)
                                isLastColumn = true;

                            // Before spacing is reduced by the previous paragraph's after spacing
                            // and clamped at zero; before 12 and previous after 8 give 4, and
                            // before 6 with previous 10 gives 0.
                            float paraPrevSiblingAfterSpacing = para.PreviousSibling != null
                                && para.PreviousSibling is WParagraph ?
                                (para.PreviousSibling as WParagraph).ParagraphFormat.AfterSpacing : 0;
                            float spacing = para.ParagraphFormat.BeforeSpacing > paraPrevSiblingAfterSpacing ?
                                para.ParagraphFormat.BeforeSpacing - paraPrevSiblingAfterSpacing : 0;

                            // The top extension is the effective spacing plus the top border's
                            // line width and its space, so the bar covers the border too.
                            float topMargin = isFirstColumn == true ? spacing + para.ParagraphFormat.Borders.Top.GetLineWidthValue() + para.ParagraphFormat.Borders.Top.Space : 0;
                            // After spacing is added only outside tables; the bottom border width
                            // and space are added in both cases.
                            float bottomMargin = isLastColumn == true ? ((!para.IsInCell) ? para.ParagraphFormat.AfterSpacing : 0)
                                + para.ParagraphFormat.Borders.Bottom.GetLineWidthValue()
                                + para.ParagraphFormat.Borders.Bottom.Space : 0;

                            start = new PointF(pageLeftMargin / 2, ltWidget.Bounds.Y - topMargin);
                            // For a formatting change on a wrapped paragraph, the first child's
                            // height is used instead of the whole widget's height.
                            float height = (para.IsChangedPFormat && isSplitWidget) ? (ltWidget.ChildWidgets[0] as LayoutedWidget).Bounds.Height : ltWidget.Bounds.Height;
                            end = new PointF(pageLeftMargin / 2, ltWidget.Bounds.Y + height + bottomMargin);
                        }
                        DrawRevisionMark(start, end, para.Document.RevisionOptions.RevisionMarkColor, para.Document.RevisionOptions.RevisionMarkWidth);
                    }
                }
            }
            // A split container keeps the trailing Count items of the real paragraph, so
            // firstBreakIndex is the item just before them. For example, with 10 items and 6 in
            // the split, index 3 is checked.
            if (ltWidget.Widget is SplitWidgetContainer && (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer is WParagraph)
            {
                WParagraph realParagraph = ((ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer as WParagraph);
                int realParagraphItemsCount = realParagraph.ChildEntities.Count;
                int firstBreakIndex = realParagraphItemsCount - 1 - (ltWidget.Widget as SplitWidgetContainer).Count;

                if (!paragraph.IsInCell && realParagraphItemsCount > (ltWidget.Widget as SplitWidgetContainer).Count && firstBreakIndex >= 0 && firstBreakIndex < realParagraphItemsCount && realParagraph.ChildEntities[firstBreakIndex] is Break)
                {
                    IEntity entity = realParagraph.ChildEntities[firstBreakIndex];
                    Break BreakItem = entity as Break;
                    if (BreakItem.BreakType == BreakType.PageBreak || BreakItem.BreakType == BreakType.ColumnBreak)
                    {
                        // The flag on the paragraph makes this promotion happen once, so later
                        // split pieces after the same page or column break are not promoted again.
                        if (!paragraph.SplitWidgetContainerDrawn)
                        {
                            isSplitWidget = true;
                            paragraph.SplitWidgetContainerDrawn = true;
                        }
                    }
                }
            }

            // Wrapped or promoted paragraphs are drawn by DrawParagraph, and the floating-item
            // background step is skipped.
            if (isSplitWidget)
            {
                DrawParagraph(paragraph, ltWidget);
                return;
            }

            // Line backgrounds are drawn here only when a sibling line overlaps floating items and
            // the paragraph has a texture or a back color.
            if (IsLinesInteresectWithFloatingItems(ltWidget, false))
            {
                WParagraphFormat format = paragraph.ParagraphFormat;
                bool isEmptyColor = format.BackColor.IsEmpty;
                if (format.TextureStyle != TextureStyle.TextureNone || !isEmptyColor)
                    DrawLineBackGroundColors(paragraph, ltWidget);
            }
        }

        /// <summary>
        /// Given a line, it first steps up to the owner that holds all the lines; a line container
        /// is checked directly. It returns true as soon as one child has recorded intersecting
        /// bounds.
        /// </summary>
        private bool IsLinesInteresectWithFloatingItems(LayoutedWidget ltWidget, bool isLineContainer)
        {
            if (!isLineContainer)
                ltWidget = ltWidget.Owner as LayoutedWidget;

            for (int i = 0; i < ltWidget.ChildWidgets.Count; i++)
            {
                LayoutedWidget childWidget = ltWidget.ChildWidgets[i] as LayoutedWidget;
                if (childWidget.IntersectingBounds.Count > 0)
                    return true;
            }
            return false;
        }

        private void DrawLineBackGroundColors(WParagraph paragraph, LayoutedWidget ltWidget)
        {
            // Starts from the paragraph's background area; zero width or height means there is
            // nothing to fill.
            RectangleF remaingingBounds = GetBoundsToDrawParagraphBackGroundColor(paragraph, ltWidget, paragraph.BreakCharacterFormat.Hidden, true);
            if (remaingingBounds.Width <= 0 || remaingingBounds.Height <= 0)
                return;
            IEntity nextParagraph = paragraph.NextSibling;
            WParagraphFormat format = paragraph.ParagraphFormat;
            // For the last line in a non-exact-height table row, after spacing is taken off the
            // fill height. It is kept only when the next paragraph has no back color and this
            // widget is the last on the page.
            if ((ltWidget.Owner.ChildWidgets[ltWidget.Owner.ChildWidgets.Count - 1] as LayoutedWidget) == ltWidget && paragraph.IsInCell
                && !((paragraph.GetOwnerEntity() as WTableCell).OwnerRow.LayoutInfo as RowLayoutInfo).IsExactlyRowHeight)
            {
                bool skipAfterSpacing = false;
                if (nextParagraph != null && nextParagraph is WParagraph)
                {
                    Color backColor = ((nextParagraph) as WParagraph).ParagraphFormat.BackColor;
                    if (backColor.IsEmpty && ltWidget.IsLastItemInPage)
                        skipAfterSpacing = true;
                }
                if (!skipAfterSpacing)
                    remaingingBounds.Height -= format.AfterSpacing;
            }
            // Cuts the fill area into pieces that avoid the floating items overlapping this line.
            List<RectangleF> backGroundColorRenderingBounds = GetBackGroundColorRenderingBounds(ltWidget, remaingingBounds);
            // A texture takes precedence over a plain back color; each piece is filled separately.
            if (format.TextureStyle != TextureStyle.TextureNone)
            {
                for (int i = 0; i < backGroundColorRenderingBounds.Count; i++)
                {
                    DrawTextureStyle(format.TextureStyle, format.ForeColor, format.BackColor, backGroundColorRenderingBounds[i]);
                }
            }
            else if (!format.BackColor.IsEmpty)
            {
                for (int i = 0; i < backGroundColorRenderingBounds.Count; i++)
                {
                    PDFGraphics.DrawRectangle(new PdfSolidBrush(format.BackColor), backGroundColorRenderingBounds[i]);
                }
            }
            backGroundColorRenderingBounds.Clear();
        }
        /// <summary>
        /// Returns an empty list when the line has no intersecting bounds, so nothing is filled.
        /// Otherwise the last piece of remaining bounds is always added.
        /// </summary>
        private List<RectangleF> GetBackGroundColorRenderingBounds(LayoutedWidget ltWidget, RectangleF remaingingBounds)
        {
            List<RectangleF> intersectionBounds = ltWidget.IntersectingBounds;
            List<RectangleF> renderingBounds = new List<RectangleF>();
            if (intersectionBounds.Count > 0)
            {
                // The span of the line's inline (non-floating) items decides which gap between
                // floating items holds the text.
                RectangleF boundsInsideParagraph = GetInnerItemsRenderingBounds(ltWidget);
                bool isNeedToFindFillColorRenderingBounds = true;
                remaingingBounds = FindFillColorBounds(ref isNeedToFindFillColorRenderingBounds, boundsInsideParagraph, intersectionBounds, remaingingBounds);
                if (isNeedToFindFillColorRenderingBounds)
                {
                    // If the text sits in no single gap, the remaining area is cut at each
                    // floating item in list order. For example, with remaining 0..500 and an item
                    // at 100..200, 0..100 is added and the remainder becomes 200..500.
                    for (int i = 0; i < (ltWidget as LayoutedWidget).IntersectingBounds.Count; i++)
                    {
                        RectangleF bounds = (ltWidget as LayoutedWidget).IntersectingBounds[i];
                        if (remaingingBounds.X < bounds.X)
                        {
                            RectangleF newBounds = new RectangleF(remaingingBounds.X, remaingingBounds.Y, (ltWidget as LayoutedWidget).IntersectingBounds[i].X - remaingingBounds.X, remaingingBounds.Height);
                            renderingBounds.Add(newBounds);
                            remaingingBounds = new RectangleF((ltWidget as LayoutedWidget).IntersectingBounds[i].Right, remaingingBounds.Y, remaingingBounds.Right - (ltWidget as LayoutedWidget).IntersectingBounds[i].Right, remaingingBounds.Height);
                        }
                        else if (remaingingBounds.X < bounds.Right)
                        {
                            // An item that covers the left edge of the remaining area just moves
                            // its start to the item's right edge.
                            remaingingBounds = new RectangleF(bounds.Right, remaingingBounds.Y, remaingingBounds.Right - bounds.Right, remaingingBounds.Height);
                        }

                    }
                }
                renderingBounds.Add(remaingingBounds);
                // intersectionBounds is the widget's own IntersectingBounds list, so clearing it
                // empties that list on the widget. A later check on this line then finds no
                // intersections.
                intersectionBounds.Clear();
            }
            return renderingBounds;
        }
        /// <summary>
        /// Expects at least one intersecting rectangle, which the caller ensures. On a match it
        /// clears the flag and returns just the gap that holds the content; otherwise it returns
        /// the bounds unchanged with the flag still set.
        /// </summary>
        private RectangleF FindFillColorBounds(ref bool isNeedToFindFillColorRenderingBounds, RectangleF childItemBounds, List<RectangleF> intersectingBoundsCollection, RectangleF remaingingBounds)
        {
            // Content entirely left of the first floating item, for example 20..80 before an item
            // at 100, fills from the area's X up to 100.
            if (childItemBounds.X < (intersectingBoundsCollection[0].X))
            {
                if (childItemBounds.Right < (intersectingBoundsCollection[0].X))
                {
                    remaingingBounds = new RectangleF(remaingingBounds.X, remaingingBounds.Y, (intersectingBoundsCollection[0].X) - remaingingBounds.X, remaingingBounds.Height);
                    isNeedToFindFillColorRenderingBounds = false;
                    return remaingingBounds;
                }
            }
            // Content starting at or after the last item's right edge fills from that edge to the
            // area's right side.
            if (childItemBounds.X >= (intersectingBoundsCollection[intersectingBoundsCollection.Count - 1].Right))
            {
                remaingingBounds = new RectangleF((intersectingBoundsCollection[intersectingBoundsCollection.Count - 1]).Right, remaingingBounds.Y, remaingingBounds.Right - (intersectingBoundsCollection[intersectingBoundsCollection.Count - 1].Right), remaingingBounds.Height);
                isNeedToFindFillColorRenderingBounds = false;
            }
            else
            {
                // Otherwise it looks for two neighbouring items whose gap fully contains the
                // content, and fills exactly that gap.
                for (int j = 0; j + 1 < intersectingBoundsCollection.Count; j++)
                {
                    RectangleF bounds = (intersectingBoundsCollection[j]);
                    RectangleF nextBounds = intersectingBoundsCollection[j + 1];
                    if (childItemBounds.X >= (bounds.Right) && childItemBounds.Right < (nextBounds.X))
                    {
                        remaingingBounds = new RectangleF((bounds.Right), remaingingBounds.Y, (nextBounds.X) - (bounds.Right), remaingingBounds.Height);
                        isNeedToFindFillColorRenderingBounds = false;
                        break;
                    }
                }
            }
            return remaingingBounds;
        }
        /// <summary>
        /// Computes the smallest X and the largest Right among the non-floating paragraph items in
        /// the widget, and keeps the widget's own Y and height.
        /// </summary>
        public RectangleF GetInnerItemsRenderingBounds(LayoutedWidget ltWidget)
        {
            RectangleF bounds = (ltWidget as LayoutedWidget).Bounds;
            float startX = float.MaxValue;
            float endX = 0;
            for (int i = 0; i < (ltWidget as LayoutedWidget).ChildWidgets.Count; i++)
            {
                ParagraphItem childItem = (ltWidget as LayoutedWidget).ChildWidgets[i].Widget as ParagraphItem;
                if (childItem != null && !childItem.IsFloatingItem(false))
                {
                    if (startX > (ltWidget as LayoutedWidget).ChildWidgets[i].Bounds.X)
                    {
                        startX = (ltWidget as LayoutedWidget).ChildWidgets[i].Bounds.X;
                    }
                    if (endX < (ltWidget as LayoutedWidget).ChildWidgets[i].Bounds.Right)
                    {
                        endX = (ltWidget as LayoutedWidget).ChildWidgets[i].Bounds.Right;
                    }
                }
            }
            // If no child qualifies, X falls back to the widget's own X.
            return new RectangleF(startX != float.MaxValue ? startX : bounds.X, (ltWidget as LayoutedWidget).Bounds.Y, endX - startX, (ltWidget as LayoutedWidget).Bounds.Height);
        }

        private void Draw(BlockContentControl SDT, LayoutedWidget ltWidget)
        {
        }



        private void Draw(InlineContentControl SDT, LayoutedWidget ltWidget)
        {
        }

        private void Draw(WAbsoluteTab absoluteTab, LayoutedWidget ltWidget)
        {
            DrawAbsoluteTab(absoluteTab, ltWidget);
        }
        /// <summary>
        /// Draws chart to PDF
        /// </summary>
        /// <param name="chart">Instance of WChart.</param>
        /// <param name="ltWidget">Layouted widget of the chart.</param>
        internal void Draw(WChart chart, LayoutedWidget ltWidget)
        {
            if (chart.Document.ChartToImageConverter != null)
            {
                chart.InitializeOfficeChartToImageConverter();
                DrawChart(chart, ltWidget);
            }
        }
        /// <summary>
        /// Draws chart to PDF
        /// </summary>
        /// <param name="chart">Instance of WChart.</param>
        internal void DrawChart(WChart chart, LayoutedWidget widget)
        {

            // The chart is rasterized at its own Width and Height and then scaled into the
            // layouted bounds.
            RectangleF bounds = widget.Bounds;

            MemoryStream chartStream = new MemoryStream();
            chart.OfficeChart.Width = chart.Width;
            chart.OfficeChart.Height = chart.Height;
            chart.OfficeChart.SaveAsImage(chartStream);
            // An empty stream draws nothing. With AutoTag the image is tagged as a Figure carrying
            // the chart's alternative text and title, and in both branches the transform is reset
            // after drawing.
            if (chartStream.Length > 0)
            {
                PdfImage image = GetPdfImage(chartStream);
                if (AutoTag)
                {
                    PdfStructureElement element = new PdfStructureElement(PdfTagType.Figure);
                    element.AlternateText = chart.AlternativeText;
                    element.Title = chart.Title;
                    image.PdfTag = element;
                    PDFGraphics.DrawImage(image, bounds);
                    PDFGraphics.ResetTransform();
                }
                else
                {
                    PDFGraphics.DrawImage(image, bounds);
                    PDFGraphics.ResetTransform();
                }
            }
            // The stream is disposed whether or not anything was drawn.
            chartStream.Dispose();
        }

        /// <summary>
        /// Draws checkbox into pdf
        /// </summary>
        /// <param name="checkBox">Specifies instance of WCheckBox</param>
        /// <param name="ltWidget">Layouted widget of the checkbox.</param>
        internal void Draw(WCheckBox checkBox, LayoutedWidget ltWidget)
        {
            // With PreserveFormFields the check box becomes an editable PDF form field; otherwise
            // it is drawn as static content.
            if (this.PreserveFormFields)
                DrawEditableCheckbox(checkBox, ltWidget);
            else
                DrawCheckBox(checkBox, ltWidget);
        }
        /// <summary>
        /// Draws drop down field as normal text into PDF
        /// </summary>
        /// <param name="dropDownFormField">Instance of WDropDownFormField</param>
        /// <param name="ltWidget">Layouted widget of the drop down field.</param>
        internal void Draw(WDropDownFormField dropDownFormField, LayoutedWidget ltWidget)
        {
            // Without PreserveFormFields only the selected DropDownValue is drawn as text, with no
            // paragraph format.
            if (this.PreserveFormFields)
                DrawEditableDropDown(dropDownFormField, ltWidget);
            else
                DrawString(dropDownFormField.DropDownValue, dropDownFormField.CharacterFormat, null, ltWidget.Bounds, ltWidget.Bounds.Width, ltWidget);
        }

        /// <summary>
        /// Draws field and its resultant data into PDF.
        /// </summary>
        /// <param name="field">Instance of WField entity</param>
        /// <param name="ltWidget">Layouted widget of the field.</param>
        private void Draw(WField field, LayoutedWidget ltWidget)
        {
            switch (field.FieldType)
            {
                // A hyperlink field draws nothing; it only records the field as currHyperlink.
                case FieldType.FieldHyperlink:
                    currHyperlink = new Hyperlink(field);
                    break;
                // These page-related fields draw ltWidget.TextTag, the text already placed on the
                // widget, using the current text range's character format and the owner
                // paragraph's format.
                case FieldType.FieldAutoNum:
                    WField autoNumField = field as WField;
                    currTextRange = field.GetCurrentTextRange();
                    DrawString(ltWidget.TextTag, currTextRange.CharacterFormat, autoNumField.GetOwnerParagraphValue().ParagraphFormat, ltWidget.Bounds, ltWidget.Bounds.Width, ltWidget);
                    break;
                case FieldType.FieldPage:
                    WField pageField = field as WField;
                    currTextRange = field.GetCurrentTextRange();
                    DrawString(ltWidget.TextTag, currTextRange.CharacterFormat, pageField.GetOwnerParagraphValue().ParagraphFormat, ltWidget.Bounds, ltWidget.Bounds.Width, ltWidget);
                    break;
                case FieldType.FieldSectionPages:
                    WField sectionPagesField = field as WField;
                    currTextRange = field.GetCurrentTextRange();
                    DrawString(ltWidget.TextTag, currTextRange.CharacterFormat, sectionPagesField.GetOwnerParagraphValue().ParagraphFormat, ltWidget.Bounds, ltWidget.Bounds.Width, ltWidget);
                    break;
                case FieldType.FieldFormula:
                    WField eqField = field as WField;
                    // Finds the layouted equation that belongs to this field, moves its switches
                    // to the widget's origin, and draws it. The search stops at the first match,
                    // and a field with no entry draws nothing.
                    for (int i = 0; i < DocumentLayouter.EquationFields.Count; i++)
                    {
                        if (DocumentLayouter.EquationFields[i].EQFieldEntity == eqField)
                        {
                            //Alignment of final EQField switches wrt to word document.
                            AlignEqFieldSwitches(DocumentLayouter.EquationFields[i].LayouttedEQField, ltWidget.Bounds.X, ltWidget.Bounds.Y);

                            currTextRange = field.GetCurrentTextRange();
                            DrawEquationField(DocumentLayouter.EquationFields[i].LayouttedEQField, currTextRange.CharacterFormat);
                            break;
                        }
                    }
                    break;
                case FieldType.FieldDocVariable:
                    WField variableField = field as WField;
                    // The document variable named by the field value is stored in TextTag before
                    // drawing, so the widget holds the text that was drawn.
                    ltWidget.TextTag = field.Document.Variables[variableField.FieldValue];
                    DrawString(ltWidget.TextTag, variableField.CharacterFormat, variableField.OwnerParagraph.ParagraphFormat,
                        ltWidget.Bounds, ltWidget.Bounds.Width, ltWidget);
                    break;
                case FieldType.FieldNumPages:
                    WField numPagesField = field as WField;
                    currTextRange = field.GetCurrentTextRange();
                    // Unlike the other page fields, the total page count is drawn from FieldResult
                    // rather than TextTag.
                    DrawString(field.FieldResult, currTextRange.CharacterFormat, numPagesField.GetOwnerParagraphValue().ParagraphFormat, ltWidget.Bounds, ltWidget.Bounds.Width, ltWidget);
                    break;
                case FieldType.FieldPageRef:
                case FieldType.FieldRef:
                    {
                        string bookmarkName = null;
                        // Only cross references to a bookmark record the field and bookmark name;
                        // other references draw nothing here, as do field types not listed.
                        if (field.IsBookmarkCrossRefField(ref bookmarkName))
                        {
                            CurrentRefField = field;
                            CurrentBookmarkName = bookmarkName;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws oleobject into PDF
        /// </summary>
        /// <param name="oleObject">Instance of WOleObject object.</param>
        /// <param name="ltWidget">Layouted widget of the ole object.</param>
        internal void Draw(WOleObject oleObject, LayoutedWidget ltWidget)
        {
            // Only an OLE object with a picture is drawn, and only its picture.
            if (oleObject != null && oleObject.OlePicture != null)
                DrawPicture(oleObject.OlePicture, ltWidget);
        }

        /// <summary>
        /// Draws picture into PDF
        /// </summary>
        /// <param name="picture">Instance of WPicture object.</param>
        /// <param name="ltWidget">Layouted widget of the picture.</param>
        internal void Draw(WPicture picture, LayoutedWidget ltWidget)
        {
            DrawPicture(picture, ltWidget);
        }

        /// <summary>
        /// Draws symbol picture into PDF
        /// </summary>
        /// <param name="symbol">Instance of WSymbol object.</param>
        /// <param name="ltWidget">Layouted widget of the symbol.</param>
        internal void Draw(WSymbol symbol, LayoutedWidget ltWidget)
        {
            DrawSymbol(symbol, ltWidget);
        }

        /// <summary>
        /// Draws a table at the specified position.
        /// </summary>
        /// <param name="table">The table to be drawn.</param>
        private void Draw(WTable table, LayoutedWidget ltWidget)
        {
            // A framed table needs non-empty bounds, a frame size, and layout info on its first
            // paragraph before a clip is computed.
            if (table.IsFrame)
            {
                WParagraph paragraph = ((table.Rows[0].Cells[0] as WTableCell).Paragraphs[0] as WParagraph);
                if (!ltWidget.Bounds.IsEmpty)
                {
                    if (paragraph.ParagraphFormat.FrameHeight != 0 || paragraph.ParagraphFormat.FrameWidth != 0)
                    {
                        if (paragraph.m_layoutInfo != null)
                        {
                            // The clip comes from the first cell of the first row widget. It is
                            // narrowed by any parent clip and then converted by GetClipBounds.
                            RectangleF clippingBounds = GetClippingBounds((ltWidget.ChildWidgets[0] as LayoutedWidget).ChildWidgets[0] as LayoutedWidget);
                            clippingBounds = UpdateClipBounds(clippingBounds, false);
                            clippingBounds = GetClipBounds(clippingBounds, clippingBounds.Width, 0);
                            // It is pushed so that clips computed while drawing the table's
                            // content can be narrowed by it through Peek in UpdateClipBounds.
                            ClipBoundsContainer.Push(clippingBounds);
                        }
                    }
                }
            }
            DrawTable(table, ltWidget);
        }

        private LayoutedWidget GetFirstItemInFrame(LayoutedWidgetList layoutedWidgets, int index, WParagraphFormat originalFormat)
        {
            // Walks backward while the previous sibling is in the same frame; for a table, the
            // format of its first cell's first paragraph is compared. For example, from index 5
            // with items 4 and 3 in the frame and item 2 not, it returns item 3.
            while (index - 1 > -1)
            {
                WParagraphFormat paragraphFormat;
                LayoutedWidget layoutedWidget = layoutedWidgets[index - 1];
                if (layoutedWidget.Widget is WTable)
                    paragraphFormat = (((layoutedWidget.Widget as WTable).Rows[0].Cells[0] as WTableCell).Paragraphs[0] as WParagraph).ParagraphFormat;
                else
                    paragraphFormat = (layoutedWidget.Widget as WParagraph).ParagraphFormat;
                bool isInSameFrame = paragraphFormat.IsInSameFrame(originalFormat);
                if (isInSameFrame == false)
                    break;
                index--;
            }
            return (layoutedWidgets[index] as LayoutedWidget);
        }
        #endregion
    }
}
