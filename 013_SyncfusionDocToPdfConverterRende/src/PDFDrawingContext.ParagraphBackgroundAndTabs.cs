using System;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Layouting;
using System.Drawing;
using Syncfusion.Pdf;
#if !SyncfusionFramework4_0
using System.Linq;
#endif

namespace Syncfusion.DocToPdfConverter.Rendering  //Syncfusion.DocToPDFConverter
{
    partial class PDFDrawingContext : DocumentLayouter
    {        
        private RectangleF GetBoundsToDrawParagraphBackGroundColor(WParagraph paragraph, LayoutedWidget ltWidget, bool isParagraphMarkIsHidden, bool isLineDrawing)
        {
            RectangleF bounds = ltWidget.Bounds;
            bool isFirstItem = false;
            bool isLastItem = false;
            // For Line Rendering Mode.
            if (isLineDrawing &&
                ltWidget.Owner.ChildWidgets.Count > 0)
            {
                LayoutedWidget par = ltWidget.Owner;
            
                // Check whether the line is single line inside the paragraph.
                if (par.ChildWidgets.Count == 1)
                {
                    isFirstItem = true;
                    isLastItem = true;
                }
                else if (par.ChildWidgets[0] == ltWidget)
                {
                    isFirstItem = true;
                }
                else if (par.ChildWidgets[par.ChildWidgets.Count - 1] == ltWidget)
                {
                    isLastItem = true;
                }
                ltWidget = par;
            }


            if (ltWidget.Owner != null)
            {
                // Increase Bottom size by considering the hidden paragraph mark.
                if (isParagraphMarkIsHidden && (isLineDrawing ? isLastItem : true))
                    AddNextParagraphBounds(ltWidget, ref bounds);
            }

            ParagraphLayoutInfo paraInfo = paragraph.m_layoutInfo as ParagraphLayoutInfo;

            if (ltWidget.ChildWidgets.Count > 0 && 
                Math.Round(ltWidget.Bounds.Y,2) != Math.Round(ltWidget.ChildWidgets[0].Bounds.Y,2))
            {
                if ((isLineDrawing) ? isFirstItem : true)
                {
                    bounds.Y = ltWidget.ChildWidgets[0].Bounds.Y - (paraInfo.SkipTopBorder ? (paraInfo.SkipHorizonatalBorder ? 0 : paragraph.ParagraphFormat.Borders.Horizontal.Space) : paragraph.ParagraphFormat.Borders.Top.Space);
                    bounds.Height = ltWidget.Bounds.Bottom - bounds.Y;
                }
            }
            // Check whether next paragraph has same border. If yes, then the current 
            // paragraph should drawn by considering the bottom of next paragraph.
            bool isNextContainingBG = false;
            WParagraph nextParagraph = paragraph.NextSibling as WParagraph;
            if (nextParagraph != null && !paragraph.ParagraphFormat.Borders.NoBorder)
            {
                // Check and adjust the Bottom size if the Next paragraph has same Border.
                if (paragraph.IsAdjacentParagraphHaveSameBorders(nextParagraph, (paraInfo.Margins.Left + ((paraInfo.FirstLineIndent > 0) ? 0 : paraInfo.FirstLineIndent))) && !ltWidget.IsLastItemInPage                    )
                {
                    if ((isLineDrawing) ? isLastItem : true)
                    {
                        bounds.Height += paraInfo.Margins.Bottom;
                        isNextContainingBG = true;
                    }
                }
            }

            IEntity ownerEntity = paragraph.Owner;

            WSection section = null;
            if (!(ownerEntity is WSection))
            {
               
                while (ownerEntity != null)
                {
                    if (ownerEntity is WSection || ownerEntity is WTableCell || ownerEntity is WTextBox || ownerEntity is WFootnote)
                        break;
                    ownerEntity = ownerEntity.Owner;
                }
            }
            float firstLineIndent = paraInfo.FirstLineIndent;
            if (firstLineIndent > 0)
            {
                firstLineIndent = 0;
            }
            //Skip Border Y value when it's previous paragraph contains border.
            IEntity prevEntiy = paragraph.PreviousSibling;
            WParagraph previousParagraph = prevEntiy as WParagraph != null ? prevEntiy as WParagraph : null;
            if (previousParagraph != null && !previousParagraph.ParagraphFormat.Borders.NoBorder && !previousParagraph.SectionEndMark)
            {
                if ((isLineDrawing) ? isFirstItem : true)
                {
                    float borderAdjustment = 0;
                    if (paragraph.ParagraphFormat.Borders.Top.BorderType == BorderStyle.None && previousParagraph.ParagraphFormat.Borders.Bottom.BorderType != BorderStyle.None)
                    {
                        borderAdjustment += previousParagraph.ParagraphFormat.Borders.Bottom.LineWidth / 2;
                    }
                    bounds.Y += borderAdjustment;
                    bounds.Height -= borderAdjustment;
                }
            }

            ILayoutSpacingsInfo paraSpacingsInfo = ltWidget.Widget.LayoutInfo is ILayoutSpacingsInfo ? ltWidget.Widget.LayoutInfo as ILayoutSpacingsInfo : null;

            float bgXmargin = firstLineIndent;
            float bgRightMargin = 0f;
            if (paraSpacingsInfo != null)
            {
                bgXmargin += paraSpacingsInfo.Margins.Left + paraSpacingsInfo.Paddings.Left;
                bgRightMargin = paraSpacingsInfo.Margins.Right + paraSpacingsInfo.Paddings.Right;
            }

            float ownerHeight = bounds.Height;
            IEntity nextSibling = paragraph.NextSibling;
            if (nextSibling is WParagraph)
            {
                if (!(nextSibling as WParagraph).ParagraphFormat.BackColor.IsEmpty && !ltWidget.IsLastItemInPage && !isNextContainingBG)
                {
                    if ((isLineDrawing ? isLastItem : true))
                    {
                        ownerHeight += (paraSpacingsInfo != null ? paraSpacingsInfo.Margins.Bottom : 0);
                    }
                }
            }

            if (ownerEntity is WSection)
            {
                section = ownerEntity as WSection;
                float width = section.PageSetup.ClientWidth;
                float leftMargin = Layouter.GetLeftMargin(section);
                if (section.Columns.Count > 1)
                {
                    int colIndex = GetColumnIndex(section, (ltWidget.Owner as LayoutedWidget).Bounds);
                    if (colIndex > -1 && colIndex < section.Columns.Count)// Fixed array out of range issue during save performance
                    {
                        width = section.Columns[colIndex].Width;

                        while (colIndex > 0)
                        {
                            leftMargin += (section.Columns[colIndex - 1].Width + section.Columns[colIndex - 1].Space);
                            colIndex--;
                        }
                    }
                }
                if (paragraph.ParagraphFormat.IsInFrame())
                {
                    RectangleF innerRange = GetInnerItemsRenderingBounds(ltWidget.ChildWidgets[0] as LayoutedWidget);
                    //Since the Frame only contains single paragraph, 
                    //priority is within this frame.
                    float widthToApply = paragraph.ParagraphFormat.FrameWidth == 0 ? ltWidget.Bounds.Width : paragraph.ParagraphFormat.FrameWidth;

                    float frameBottomBorder = paragraph.ParagraphFormat.IsNextParagraphInSameFrame() ? 0 : paragraph.ParagraphFormat.Borders.Bottom.GetLineWidthValue();
                    return new RectangleF(ltWidget.Bounds.X, innerRange.Y, widthToApply, ltWidget.Bounds.Height - frameBottomBorder);
                }
                return new RectangleF(leftMargin + bgXmargin, bounds.Y, width - bgXmargin - bgRightMargin, ownerHeight);
            }

            else if (ownerEntity is WTableCell && paragraph.IsInCell)
            {
                WTableCell ownerCell = ownerEntity as WTableCell;
                CellLayoutInfo cellInfo = ownerCell.m_layoutInfo as CellLayoutInfo;
                LayoutedWidget ownercell = GetOwnerCellLayoutedWidget(ltWidget);
                if (ownercell != null)
                {
                    //Set left
                    float x = bounds.X;
                    if (x <= ownercell.Owner.Bounds.X)
                        x = ownercell.Owner.Bounds.X + cellInfo.Paddings.Left;

                    //Set width
                    float width = 0;
                    if (bounds.Right > ownercell.Owner.Bounds.Right)
                        width = ownercell.Owner.Bounds.Right - x;
                    else if (bounds.Right > ownercell.Bounds.Right)
                        width = bounds.Right - x;
                    else
                        width = ownercell.Bounds.Right - x;

                    //Set top
                    float y = bounds.Y;
                    if ( y < ownercell.Bounds.Top)
                        y = ownercell.Bounds.Top;

                    //Set height 
                    float height = bounds.Bottom - y;
                    if (bounds.Bottom > ownercell.Bounds.Bottom)
                        height = ownercell.Bounds.Bottom - y;

                    return new RectangleF(x, y, width, height);
                }
                return bounds;
            }
            else
                return bounds;
        }
        
        internal bool IsParagraphContainingListHasBreak(LayoutedWidget ltWidget)
        {
            if (ltWidget != null && ltWidget.ChildWidgets.Count > 0)
            {
                LayoutedWidgetList childWidgets = ltWidget.ChildWidgets[0].ChildWidgets;
                for (int i = 0; i < childWidgets.Count; i++)
                {
                    if (!(childWidgets[i].Widget is BookmarkStart)
                        && !(childWidgets[i].Widget is BookmarkEnd))
                    {
                        if (!(childWidgets[i].Widget is Break)
                            || (childWidgets[i].Widget as Break).BreakType == BreakType.LineBreak
                            || this.GetOwnerParagraph(ltWidget).IsInCell)
                            break;
                        return true;
                    }
                }
            }
            return false;
        }
        
        private Entity GetBaseEntity(Entity entity)
        {
            Entity ownerEntity = entity;            
            do
            {
                if (ownerEntity.Owner == null)
                    return ownerEntity;
                ownerEntity = ownerEntity.Owner;
            }
            while (!(ownerEntity is WSection || ownerEntity is HeaderFooter || ownerEntity is WTextBox || ownerEntity is Shape));
            return ownerEntity;
        }
                
        /// <summary>
        /// Update x Position for Center Tab and Right Tab 
        /// </summary>
        public void UpdateTabPosition(LayoutedWidget widget, RectangleF clientArea)
        {
            if (widget != null)
            {
                float diff = 0.0f;
                int startIndex = 0;
                int i = 0;
                bool isTab = true;
                for (; i < widget.ChildWidgets.Count; i++)
                {
                    TabsLayoutInfo currentLayoutInfo = widget.ChildWidgets[i].Widget.LayoutInfo as TabsLayoutInfo;
                    if (widget.ChildWidgets[i].PrevTabJustification == TabJustification.Center && currentLayoutInfo == null)
                    {
                        if (isTab)
                        {
                            startIndex = i;
                            isTab = false;
                            if (widget.ChildWidgets.Count > i - 1 && i != 0)
                            {
                                TabsLayoutInfo layoutInfo = widget.ChildWidgets[i - 1].Widget.LayoutInfo as TabsLayoutInfo;
                                int endIndex = this.GetTabEndIndex(widget, startIndex);
                                if (layoutInfo != null)
                                {
                                    float leftMargin = (float)layoutInfo.PageMarginLeft;
                                    float centerWidth = widget.ChildWidgets[endIndex].Bounds.Right - widget.ChildWidgets[startIndex].Bounds.X;
                                    WParagraph paragraph = this.GetOwnerParagraph(widget);
                                    float tabPosition = ((paragraph != null && paragraph.Document.Settings.CompatibilityMode == CompatibilityMode.Word2013) && layoutInfo.m_currTab.Position + leftMargin > layoutInfo.PageMarginRight ? (float)layoutInfo.PageMarginRight : layoutInfo.m_currTab.Position + leftMargin) - (widget.ChildWidgets[startIndex].Bounds.X);
                                    if (centerWidth < tabPosition)
                                    {
                                        diff = tabPosition - centerWidth;
                                        widget.ChildWidgets[startIndex - 1].Bounds = new RectangleF(widget.ChildWidgets[startIndex - 1].Bounds.X,
                                           widget.ChildWidgets[startIndex - 1].Bounds.Y, diff, widget.ChildWidgets[startIndex - 1].Bounds.Height);
                                        widget.Bounds = new RectangleF(widget.Bounds.X, widget.Bounds.Y, widget.Bounds.Width + diff, widget.Bounds.Height);
                                    }
                                    else
                                    {
                                        diff = 0;
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        while (startIndex <= i)
                        {
                            if (widget.ChildWidgets[startIndex].PrevTabJustification == TabJustification.Center && !(widget.ChildWidgets[startIndex].Widget.LayoutInfo is TabsLayoutInfo))
                            {
                                widget.ChildWidgets[startIndex].Bounds = new RectangleF(widget.ChildWidgets[startIndex].Bounds.X + diff, widget.ChildWidgets[startIndex].Bounds.Y, widget.ChildWidgets[startIndex].Bounds.Width, widget.ChildWidgets[startIndex].Bounds.Height);
                            }
                            isTab = true;
                            startIndex++;
                        }
                    }
                    if (i == widget.ChildWidgets.Count - 1)
                    {
                        while (startIndex <= i)
                        {
                            if (widget.ChildWidgets[startIndex].PrevTabJustification == TabJustification.Center && !(widget.ChildWidgets[startIndex].Widget.LayoutInfo is TabsLayoutInfo))
                            {
                                widget.ChildWidgets[startIndex].Bounds = new RectangleF(widget.ChildWidgets[startIndex].Bounds.X + diff, widget.ChildWidgets[startIndex].Bounds.Y, widget.ChildWidgets[startIndex].Bounds.Width, widget.ChildWidgets[startIndex].Bounds.Height);
                            }

                            isTab = true;
                            startIndex++;
                        }
                        TabsLayoutInfo tabInfo = widget.ChildWidgets[i].Widget.LayoutInfo as TabsLayoutInfo;
                        //TBIndex 477487
                        //In Word, Center Tab should be applied along with Left Tab
                        if (tabInfo != null && tabInfo.m_currTab.Justification == TabJustification.Center)
                        {
                            widget.ChildWidgets[i].Bounds = new RectangleF(widget.ChildWidgets[i].Bounds.X,
                                                                        widget.ChildWidgets[i].Bounds.Y, tabInfo.m_currTab.Position + (float)tabInfo.PageMarginLeft - widget.ChildWidgets[i].Bounds.X,
                                                                        widget.ChildWidgets[i].Bounds.Height);
                        }

                    }
                }

                //Calculate and update for the Right Tab
                isTab = true;
                startIndex = 0;
                int j = 0;
                for (; j < widget.ChildWidgets.Count; j++)
                {
                    TabsLayoutInfo currentLayoutInfo = widget.ChildWidgets[j].Widget.LayoutInfo as TabsLayoutInfo;
                    if (widget.ChildWidgets[j].PrevTabJustification == TabJustification.Right && currentLayoutInfo == null)
                    {
                        if (isTab)
                        {
                            startIndex = j;
                            isTab = false;
                            if (widget.ChildWidgets.Count > j - 1 && j != 0)
                            {
                                TabsLayoutInfo layoutInfo = (widget.ChildWidgets[j - 1].Widget.LayoutInfo as TabsLayoutInfo);
                                int endIndex = this.GetTabEndIndex(widget, startIndex);
                                float rightWidth = (widget.ChildWidgets[endIndex].Bounds.Right - widget.ChildWidgets[startIndex].Bounds.X) / 2;
                                if (layoutInfo != null)
                                {
                                    float tabPosition = layoutInfo.m_currTab.Position + (float)layoutInfo.PageMarginLeft - (widget.ChildWidgets[startIndex].Bounds.X);
                                    WParagraph paragraph = this.GetOwnerParagraph(widget);

                                    if (paragraph != null && paragraph.Document.Settings.CompatibilityMode == CompatibilityMode.Word2013 &&
                                        ((layoutInfo.m_currTab.Position + layoutInfo.PageMarginLeft) > layoutInfo.PageMarginRight))
                                    {
                                        tabPosition = (float)layoutInfo.PageMarginRight - (widget.ChildWidgets[startIndex].Bounds.X);
                                        // Divides by 2, because the tab position slightly moves to left in layout.(Since, this is applied for third party PDF generation.)
                                        rightWidth = rightWidth * 2;
                                    }
                                    WParagraph ownerParagraph = this.GetOwnerParagraph(widget);
                                    if (rightWidth < tabPosition)
                                    {
                                        bool canShift = true;
                                        if (ownerParagraph != null && ownerParagraph.ParagraphFormat.GetAlignmentToRender() == HorizontalAlignment.Justify)
                                        {
                                            canShift = (widget.ChildWidgets[endIndex].Bounds.Right +
                                                (tabPosition - rightWidth)) < (float)layoutInfo.PageMarginRight;
                                        }
                                        if (canShift)
                                        {
                                            diff = tabPosition - rightWidth;
                                            widget.ChildWidgets[startIndex - 1].Bounds = new RectangleF(widget.ChildWidgets[startIndex - 1].Bounds.X,
                                                widget.ChildWidgets[startIndex - 1].Bounds.Y, diff, widget.ChildWidgets[startIndex - 1].Bounds.Height);
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        while (startIndex <= j)
                        {
                            if (widget.ChildWidgets[startIndex].PrevTabJustification == TabJustification.Right && !(widget.ChildWidgets[startIndex].Widget.LayoutInfo is TabsLayoutInfo))
                            {
                                widget.ChildWidgets[startIndex].Bounds = new RectangleF(widget.ChildWidgets[startIndex].Bounds.X + diff, widget.ChildWidgets[startIndex].Bounds.Y, widget.ChildWidgets[startIndex].Bounds.Width, widget.ChildWidgets[startIndex].Bounds.Height);
                            }
                            startIndex++;
                        }
                        isTab = true;
                    }
                    if (j == widget.ChildWidgets.Count - 1)
                    {
                        while (startIndex <= j)
                        {
                            if (widget.ChildWidgets[startIndex].PrevTabJustification == TabJustification.Right && !(widget.ChildWidgets[startIndex].Widget.LayoutInfo is TabsLayoutInfo))
                            {
                                widget.ChildWidgets[startIndex].Bounds = new RectangleF(widget.ChildWidgets[startIndex].Bounds.X + diff, widget.ChildWidgets[startIndex].Bounds.Y, widget.ChildWidgets[startIndex].Bounds.Width, widget.ChildWidgets[startIndex].Bounds.Height);
                            }

                            startIndex++;
                        }
                        isTab = true;
                        TabsLayoutInfo tabInfo = widget.ChildWidgets[j].Widget.LayoutInfo as TabsLayoutInfo;
                        // TBIndex 477487. Apply Right tab along with Left tab.
                        if (tabInfo != null && tabInfo.m_currTab.Justification == TabJustification.Right)
                        {
                            widget.ChildWidgets[j].Bounds = new RectangleF(widget.ChildWidgets[j].Bounds.X,
                                                                        widget.ChildWidgets[j].Bounds.Y, tabInfo.m_currTab.Position + (float)tabInfo.PageMarginLeft - widget.ChildWidgets[j].Bounds.X,
                                                                        widget.ChildWidgets[j].Bounds.Height);
                        }
                        
                    }
                }
                 
                //Updating for Decimal Tab
                UpdateDecimalTabPosition(widget, clientArea);
                UpdateDecimalTabPositionInCell(widget, clientArea);

            }
        }        
    }
}
