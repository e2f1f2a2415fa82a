/*
 * Turns a tree of laid-out document widgets into PDF drawing calls, and decides page borders,
 * clipping and text merging along the way. The recursive Draw(LayoutedWidget, bool) visits each
 * node: it draws the node, records bookmark targets and links, then walks the children, which it
 * either defers, removes, clips or draws. The type-switching Draw(IWidget, ...) overload sends
 * each widget to its typed overload. Clipping works through the shared ClipBoundsContainer stack,
 * whose top is the innermost clip; pushes and pops are paired around child drawing. With AutoTag
 * on, a paragraph tag is opened before its children, and inline pictures, text boxes and shapes
 * are held in InlineItemsof508Compliance until that tag is reset.
 */
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf;
using System;
using Syncfusion.Layouting;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS.XML;
using Syncfusion.DocIO.DLS;
using System.Drawing;
using Syncfusion.DocIO.DLS.Rendering;
using System.Drawing.Imaging;
using System.Linq;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Drawing layouted widget
        /// <summary>
        /// Before handing a split container to its real container, adjusts the last laid-out part
        /// of its first split child when that part is not justified. If the final child is a text
        /// piece, every child is marked as a last line, and word spacing is removed from the
        /// widths. Inline items are then packed left to right. Example: a first child of width 100
        /// with Spaces 3 and WordSpace 2.5 shrinks to 92.5, and the next inline child starts at its
        /// X plus 92.5.
        /// </summary>
        internal void Draw(SplitWidgetContainer widget, LayoutedWidget layoutedWidget) 
        {
            if (layoutedWidget.ChildWidgets.Count > 0)
            {
                LayoutedWidget splitLayoutedCell = layoutedWidget.ChildWidgets[0];
                // Only a split container that has laid-out children can be adjusted; in any other
                // case the widget goes straight to the final Draw call unchanged.
                if (splitLayoutedCell.Widget is SplitWidgetContainer && splitLayoutedCell.ChildWidgets.Count > 0)
                {
                    WParagraph paragraph = (splitLayoutedCell.Widget as SplitWidgetContainer).RealWidgetContainer as WParagraph;
                    // The last child of the split cell holds the lines being adjusted, and its
                    // children are the laid-out items measured below.
                    LayoutedWidget splitLayoutedParagraph = splitLayoutedCell.ChildWidgets[splitLayoutedCell.ChildWidgets.Count - 1];
                    int lineCount = splitLayoutedParagraph.ChildWidgets.Count;
                    if (lineCount>0)
                    if (splitLayoutedParagraph.ChildWidgets[0].HorizontalAlign != HAlignment.both)
                    {
                        // The adjustment applies only when the final item is plain text or a split
                        // piece of text; a trailing picture or field leaves the bounds untouched.
                        if (splitLayoutedParagraph.ChildWidgets[lineCount - 1].Widget is SplitStringWidget || splitLayoutedParagraph.ChildWidgets[lineCount - 1].Widget is WTextRange)
                        {
                            for (int i = 0; i < splitLayoutedParagraph.ChildWidgets.Count; i++)
                            {
                                splitLayoutedParagraph.ChildWidgets[i].IsLastLine = true;
                            }
                            // When line numbers are enabled, the first child is taken to be the
                            // line number, so trimming and repositioning start at index 1.
                            int index = 0;
                            //line number
                            if (paragraph != null && paragraph.IsLineNumbersEnabled())
                                index = 1;
                            //removing space size in first child width
                            splitLayoutedParagraph.ChildWidgets[index].Bounds = new RectangleF(splitLayoutedParagraph.ChildWidgets[index].Bounds.X, splitLayoutedParagraph.ChildWidgets[index].Bounds.Y, splitLayoutedParagraph.ChildWidgets[index].Bounds.Width - Convert.ToSingle(splitLayoutedParagraph.ChildWidgets[index].Spaces * splitLayoutedParagraph.ChildWidgets[index].WordSpace), splitLayoutedParagraph.ChildWidgets[index].Bounds.Height);

                            // Each item's X depends on the already updated bounds of the item
                            // before it, so this loop must run in ascending order after the first
                            // item has been trimmed.
                            for (int i = index + 1; i < splitLayoutedParagraph.ChildWidgets.Count; i++)
                            {
                                LayoutedWidget prevLayoutedWidget = splitLayoutedParagraph.ChildWidgets[i - 1];
                                LayoutedWidget currentLayoutedWidget = splitLayoutedParagraph.ChildWidgets[i];

                                //Updating X position of the items which are not floating
                                if (!(prevLayoutedWidget.Widget is WTextBox || prevLayoutedWidget.Widget is WPicture || prevLayoutedWidget.Widget is WChart || prevLayoutedWidget.Widget is Shape) ||
                                 (prevLayoutedWidget.Widget as ParagraphItem).GetTextWrappingStyle() == TextWrappingStyle.Inline)
                                {
                                    // Floating text boxes, pictures, charts and shapes keep their
                                    // own positions. An item is moved only when both it and its
                                    // predecessor are inline or not of those types.
                                    if (!(currentLayoutedWidget.Widget is WTextBox || currentLayoutedWidget.Widget is WPicture || currentLayoutedWidget.Widget is WChart || currentLayoutedWidget.Widget is Shape) ||
                                    (currentLayoutedWidget.Widget as ParagraphItem).GetTextWrappingStyle() == TextWrappingStyle.Inline)
                                    {
                                        RectangleF relBounds = currentLayoutedWidget.Bounds;
                                        // Word spacing is subtracted only when SubWidth is
                                        // non-zero; otherwise the item's width is kept as laid
                                        // out.
                                        float width = relBounds.Width - (currentLayoutedWidget.SubWidth != 0 ? Convert.ToSingle(currentLayoutedWidget.Spaces * currentLayoutedWidget.WordSpace) : 0);
                                        currentLayoutedWidget.Bounds = new RectangleF(prevLayoutedWidget.Bounds.X + prevLayoutedWidget.Bounds.Width, currentLayoutedWidget.Bounds.Y, width, currentLayoutedWidget.Bounds.Height);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Goes through the IWidget overload, so the real container is dispatched by its entity
            // type rather than treated as a split widget again.
            this.Draw(widget.RealWidgetContainer as IWidget, layoutedWidget);
        }
        internal void Draw(IWidgetContainer widget, LayoutedWidget ltWidget)
        {
            DrawImpl(widget, ltWidget);
        }

        /// <summary>
        /// Has an empty body here, so containers that reach it draw nothing unless a derived class
        /// overrides it.
        /// </summary>
        internal virtual void DrawImpl(IWidgetContainer widget, LayoutedWidget ltWidget)
        {
        }

        /// <summary>
        /// Chooses the typed Draw overload from the entity type. Footnotes go to DrawImpl directly.
        /// Entity types with no case, and non-entity widgets of unlisted kinds, fall back to
        /// DrawImpl(layoutedWidget).
        /// </summary>
        internal void Draw(IWidget widget, LayoutedWidget layoutedWidget)
        {
            if (widget is Entity)
            {
                switch ((widget as Entity).EntityType)
                {
                    case EntityType.BookmarkStart:
                        this.Draw(widget as BookmarkStart, layoutedWidget);
                        return;
                    case EntityType.Picture:
                        this.Draw(widget as WPicture, layoutedWidget);
                        return;
                    case EntityType.AutoShape:
                        this.Draw(widget as Shape, layoutedWidget);
                        return;
                    case EntityType.TextBox:
                        this.Draw(widget as WTextBox, layoutedWidget);
                        return;
                    case EntityType.TextRange:
                        this.Draw(widget as WTextRange, layoutedWidget);
                        break;
                    case EntityType.Chart:
                        this.Draw(widget as WChart, layoutedWidget);
                        return;
                    case EntityType.TableRow:
                        this.Draw(widget as WTableRow, layoutedWidget);
                        return;
                    case EntityType.TableCell:
                        this.Draw(widget as WTableCell, layoutedWidget);
                        return;
                    case EntityType.Table:
                        this.Draw(widget as WTable, layoutedWidget);
                        return;
                    case EntityType.Symbol:
                        this.Draw(widget as WSymbol, layoutedWidget);
                        return;
                    case EntityType.Paragraph:
                        this.Draw(widget as WParagraph, layoutedWidget);
                        return;
                    case EntityType.Field:
                        this.Draw(widget as WField, layoutedWidget);
                        return;
                    case EntityType.OleObject:
                        this.Draw(widget as WOleObject, layoutedWidget);
                        return;
                    case EntityType.Footnote:
                        this.DrawImpl(widget as WFootnote, layoutedWidget);
                        return;    
                    case EntityType.DropDownFormField:
                        this.Draw(widget as WDropDownFormField, layoutedWidget);
                        return;
                    case EntityType.CheckBox:
                        this.Draw(widget as WCheckBox, layoutedWidget);
                        return;       
                    case EntityType.AbsoluteTab:
                        this.Draw(widget as WAbsoluteTab, layoutedWidget);
                        return;
                    case EntityType.BlockContentControl:
                        this.Draw(widget as BlockContentControl, layoutedWidget);
                        return;
                    case EntityType.InlineContentControl:
                        this.Draw(widget as InlineContentControl, layoutedWidget);
                        return;
                    default:
                        DrawImpl(layoutedWidget);
                        return;
                }
            }
            else if (widget is SplitWidgetContainer)
                this.Draw(widget as SplitWidgetContainer, layoutedWidget);
            else if (widget is SplitStringWidget)
                this.Draw(widget as SplitStringWidget, layoutedWidget);
            else if (widget is SplitTableWidget)
                this.Draw(widget as SplitTableWidget, layoutedWidget);
            else if (widget is LeafEmtyWidget)
                this.Draw(widget as LeafEmtyWidget, layoutedWidget);
            else
                DrawImpl(layoutedWidget);
        }
        /// <summary>
        /// Works out whether the page at pageNumber gets a border from its section's apply type,
        /// comparing each page's setup owner with the previous page's to find section starts.
        /// Example: pages 0 and 1 in one section and page 2 in the next give borders on pages 0 and
        /// 2 for FirstPage, and on page 1 only for AllExceptFirstPage. Any apply type not listed
        /// leaves the page without a border.
        /// </summary>
        internal void DrawPageBorder(int pageNumber, PageCollection pageCollection)
        {
            bool isPageBorderApply = false;
            Page page = pageCollection[pageNumber];
            switch (page.Setup.PageBordersApplyType)
            {
                //All pages except the first page of each section
                case PageBordersApplyType.AllExceptFirstPage:
                    // Page 0 is always a first page, so it never gets a border under this setting.
                    if (pageNumber > 0 && page.Setup.OwnerBase == pageCollection[pageNumber - 1].Setup.OwnerBase)
                        isPageBorderApply = true;
                    break;
                //All page border 
                case PageBordersApplyType.AllPages:
                    isPageBorderApply = true;
                    break;
                //Page Border are applied to first page of each section.
                case PageBordersApplyType.FirstPage:
                    if (pageNumber == 0 || pageNumber > 0 && page.Setup.OwnerBase != pageCollection[pageNumber - 1].Setup.OwnerBase)
                        isPageBorderApply = true;
                    break;
            }
            // The first three page widgets supply the bounds passed to the border-drawing
            // overload.
            if (isPageBorderApply && page.PageWidgets.Count != 0)
                DrawPageBorder(page.Setup, page.PageWidgets[0].Bounds, page.PageWidgets[1].Bounds, page.PageWidgets[2].Bounds);
        }

        #region DrawWidget
        /// <summary>
        /// Names starting with "_" are skipped. Positions are collected here only when
        /// ExportBookmarks is not None.
        /// </summary>
        internal void Draw(BookmarkStart bookmarkStart, LayoutedWidget ltWidget)
        {
            //Draw Bookmark which are not hidden
            if (!bookmarkStart.Name.StartsWithExt("_") && ExportBookmarks != ExportBookmarkType.None)
                Bookmarks.Add(new BookmarkPosition(bookmarkStart.Name, PageNumber, ltWidget.Bounds));
        }

        /// <summary>
        /// Determines whether the item bounds need to be clipped.
        /// </summary>
        /// <param name="itemBounds">The item bounds.</param>
        /// <returns>Returns state of whether item bounds are need to be clipped</returns>
        private bool IsNeedToClip(RectangleF itemBounds)
        {
            // With no clip on the stack, nothing is clipped.
            if (ClipBoundsContainer == null || ClipBoundsContainer.Count == 0)
                return false;
            // Only the innermost clip, the top of the stack, is tested.
            RectangleF clipBounds = ClipBoundsContainer.Peek();            
            // Left edges are compared after rounding to two decimals, so tiny float differences do
            // not force a clip.
            if (Math.Round(itemBounds.X,2) < Math.Round(clipBounds.X,2))
                return true;
            if (itemBounds.Y < clipBounds.Y)
                return true;
            if (itemBounds.Right > clipBounds.Right)
                return true;
            // The bottom is rounded to whole units and tested with >=. An item whose rounded
            // bottom only touches the clip's rounded bottom is still clipped. Example: item bottom
            // 99.6 and clip bottom 100.2 both round to 100, so the result is true.
            if (Math.Round(itemBounds.Bottom) >= Math.Round(clipBounds.Bottom))
                return true;
            return false;
        }
        
        /// <summary>
        /// Determines whether [is text range] [the specified paragraph].
        /// </summary>
        /// <param name="paragraph">The paragraph.</param>
        internal bool IsTextRange(WParagraph paragraph)
        {
            // Only the paragraph's direct children are checked. Returns true on the first text
            // range that is not a tab and has non-empty text. This decides whether a paragraph
            // gets its own tag.
            for (int i = 0; i < paragraph.ChildEntities.Count; i++)
            {
                WTextRange textRange = paragraph.ChildEntities[i] as WTextRange;
                if (textRange != null && !(textRange.m_layoutInfo is TabsLayoutInfo) && (textRange.Text != ""))
                    return true;
            }
            return false;

        }
        /// <summary>
        /// Renders a laid-out subtree. The node itself is drawn first, then its children in order.
        /// Children may be removed from ChildWidgets during the loop, so the list is changed by
        /// this call. When isHaveToInitLayoutInfo is true, removed behind-text children have their
        /// layout info reset.
        /// </summary>
        internal void Draw(LayoutedWidget layoutedWidget, bool isHaveToInitLayoutInfo)
        {
            this.Draw(layoutedWidget.Widget, layoutedWidget);
            // Bookmark targets and reference links are tracked only for paragraph items. For split
            // text, the real string widget is used.
            Entity widget = layoutedWidget.Widget is ParagraphItem ? layoutedWidget.Widget as Entity :
                layoutedWidget.Widget is SplitStringWidget ? (layoutedWidget.Widget as SplitStringWidget).RealStringWidget as Entity : null;
            if (widget != null)
            {
                UpdateBookmarkTargetPosition(widget, layoutedWidget);
                CreateBookmarkRerefeceLink(widget, layoutedWidget);
            }
            bool pTag = false;
            PdfStructureElement pElement;
            // A paragraph tag is opened only when the node is a paragraph whose first child is
            // that same paragraph and which has visible text. The tag's actual text is the whole
            // paragraph text.
            if ((AutoTag) && (layoutedWidget.Widget is WParagraph) && (layoutedWidget.ChildWidgets.Count > 0) && ((layoutedWidget.ChildWidgets[0].Widget) == (layoutedWidget.Widget as WParagraph)) && IsTextRange((layoutedWidget.Widget as WParagraph)))
            {
                pTag = true;
                pElement = new PdfStructureElement(PdfTagType.Paragraph);
                pElement.ActualText = (layoutedWidget.Widget as WParagraph).Text;
                PDFGraphics.SetTag(pElement);
            }
            // len is cached, so each removal below also decrements i and len. This keeps the next
            // child from being skipped and stops the loop from running past the end.
            for (int i = 0, len = layoutedWidget.ChildWidgets.Count; i < len; i++)
            {
                LayoutedWidget childLWidget = layoutedWidget.ChildWidgets[i];
                Entity ownerEntity = GetOwnerLayoutedWidget(childLWidget);
                WParagraph ownerParagragh = GetParagraphWidget(childLWidget);
                WTableCell ownerCellWidget = GetCellWidget(childLWidget);

                //Seperating inline pictures, text boxes and shapes from the paragraph items
                if (AutoTag)
                {
                    // Under AutoTag, inline pictures, text boxes and shapes inside a paragraph are
                    // held back and drawn after the paragraph tag is reset, so they are not tagged
                    // as paragraph content.
                    if (childLWidget.Widget is WPicture || childLWidget.Widget is WTextBox || childLWidget.Widget is Shape)
                    {
                        if (!(childLWidget.Widget as Entity).IsFloatingItem(true) && (ownerEntity is WParagraph))

                        {
                            InlineItemsof508Compliance.Add(childLWidget);
                            continue;
                        }
                    }
                }
                // Overlapped shapes are keyed by their order index; when two share an index, the
                // first one stored is kept. All of them are removed from this node's children and
                // not drawn in this pass.
                if (IsOverLappedShapeWidget(childLWidget))
                {
                    int orderIndex = GetOrderIndex(childLWidget.Widget);
                    if (!OverLappedShapeWidgets.ContainsKey(orderIndex))
                    {
                        OverLappedShapeWidgets.Add(orderIndex, childLWidget);

                    }
                    layoutedWidget.ChildWidgets.RemoveAt(i);
                    i--;
                    len--;
                }
                else if (childLWidget.IsBehindWidget(childLWidget.Widget))
                {
                    layoutedWidget.ChildWidgets.RemoveAt(i);
                    if (isHaveToInitLayoutInfo)
                        childLWidget.InitLayoutInfoAll();
                    i--;
                    len--;

                    
                }
                //Row
                else if (ownerEntity is WTableRow)
                {
                    // A row child is drawn before the clip is set, so the clip applies only to the
                    // cell borders drawn next.
                    this.Draw(childLWidget, isHaveToInitLayoutInfo);
                    bool isNeedToClipChildBounds = false;
                    if (ClipBoundsContainer != null && ClipBoundsContainer.Count > 0)
                    {
                        isNeedToClipChildBounds = true;
                        RectangleF bnd = ClipBoundsContainer.Peek();

                        // For a table inside a text box, outside Word 2013 compatibility mode, the
                        // border clip is widened by the table paddings.
                        if ((ownerEntity as WTableRow).Document.Settings.CompatibilityMode != CompatibilityMode.Word2013 && IsTableInTextBox(childLWidget.Widget as Entity))
                        {
                            WTable table = ownerEntity.Owner as WTable;
                            bnd = TextboxClipBounds(table, bnd);
                        }
                        this.SetClip(bnd);
                    }
                    if (ownerCellWidget != null)
                    {
                        DrawCellBorders(ownerCellWidget, childLWidget);
                    }

                    // The clip set for the borders is reset right after them, so later siblings
                    // are not clipped by it.
                    if (isNeedToClipChildBounds)
                        this.ResetClip();

                }
                else if ((ownerCellWidget != null) && (ownerEntity is WTableCell))
                {
                    // The cell clip is widened by the cell margins: left and right for horizontal
                    // text. For vertical text the top and bottom margins are used, and X moves
                    // left by the bottom margin.
                    Spacings margin = (childLWidget.Widget.LayoutInfo as CellLayoutInfo).Margins;
                    RectangleF rectangle = ((ownerCellWidget as WTableCell).LayoutInfo as ILayoutInfo).IsVerticalText ? new RectangleF(childLWidget.Bounds.X - margin.Bottom, childLWidget.Bounds.Y, childLWidget.Bounds.Width + margin.Top + margin.Bottom, childLWidget.Bounds.Height) :
new RectangleF(childLWidget.Bounds.X - margin.Left, childLWidget.Bounds.Y, childLWidget.Bounds.Width + margin.Left + margin.Right, childLWidget.Bounds.Height);
                    bool isVerticalText = (ownerEntity as IWidget).LayoutInfo.IsVerticalText;
                    RectangleF clipBounds = UpdateClipBounds(rectangle, isVerticalText);
                    // A clip with zero width or height means the cell content is not drawn at all.
                    // Otherwise the clip is pushed for the duration of the child draw only.
                    if (clipBounds.Width != 0 && clipBounds.Height != 0)
                    {
                        ClipBoundsContainer.Push(clipBounds);

                        this.Draw(childLWidget, isHaveToInitLayoutInfo);
                        ClipBoundsContainer.Pop();
                    }
                }
                /*WFrame*/
                else if (childLWidget != null && ownerParagragh != null && !(ownerParagragh.IsInCell)
                && ownerParagragh.ParagraphFormat.IsFrame
                && !(ownerEntity is WParagraph))
                {
                    RectangleF bounds = childLWidget.Bounds;
                    WParagraphFormat wFormat = ownerParagragh.ParagraphFormat;
                    ParagraphLayoutInfo para = childLWidget.Widget.LayoutInfo as ParagraphLayoutInfo;
                    if (!bounds.IsEmpty)
                    {
                        if (wFormat.FrameHeight != 0f || wFormat.FrameWidth != 0f)
                        {
                            if (para != null)
                            {
                                RectangleF relBounds = layoutedWidget.GetFrameClipBounds(bounds, wFormat, para);
                                relBounds = UpdateClipBounds(relBounds, false);
                                relBounds = GetClipBounds(relBounds, relBounds.Width, 0);
                                // A frame clip reduced to zero width hides the child entirely.
                                if (relBounds.Width == 0)
                                {
                                    continue;
                                }
                                ClipBoundsContainer.Push(relBounds);
                                this.Draw(childLWidget, isHaveToInitLayoutInfo);
                                ClipBoundsContainer.Pop();
                                continue;
                            }
                        }
                    }
                    this.Draw(childLWidget, isHaveToInitLayoutInfo);
                }
                //Paragraph
                else if (childLWidget != null)
                {
                    // The last item of a paragraph is never merged with its successors.
                    if ((childLWidget.Widget is WTextRange) && (childLWidget.Widget as WTextRange).OwnerParagraph != null && (childLWidget.Widget as WTextRange).Index != (childLWidget.Widget as WTextRange).OwnerParagraph.Items.Count - 1 && IsNeedToMergeSameFormatingText(childLWidget))
                    {
                        //Initilize widget's index for using in internal functions.
                        int widgetIndex = i;
                        float exceededWidth = 0;
                        // widgetIndex comes back as the index of the last merged sibling, and
                        // exceededWidth as the sum of their widths.
                        string mergedText = MergeSameFormattingText(layoutedWidget, childLWidget.Widget as WTextRange, ref widgetIndex, ref exceededWidth);
                        //If Text has been merged, draw mergedtext ie. clip text.
                        if (mergedText != (childLWidget.Widget as WTextRange).Text)
                        {
                            string oldTxt = (childLWidget.Widget as WTextRange).Text;
                            (childLWidget.Widget as WTextRange).Text = mergedText;

                            //Modified clipped bounds with new Width.
                            RectangleF oldBounds = childLWidget.Bounds;
                            // Example: "Hello" at index 3 of width 30 merged with " world" of
                            // width 40 is drawn as "Hello world" with width 70. widgetIndex
                            // becomes 4, so the loop continues at index 5.
                            childLWidget.Bounds = new RectangleF(childLWidget.Bounds.X, childLWidget.Bounds.Y, childLWidget.Bounds.Width + exceededWidth, childLWidget.Bounds.Height);

                            this.Draw(childLWidget, isHaveToInitLayoutInfo);

                            //ReStoring mergedtext value for restoring WTextRange object to Maintain correct state.
                            // So when start writing restore process, this object will not be effect and 
                            //have same value maintained through out the lifetime of document object at run time only.
                            childLWidget.Bounds = oldBounds;
                            (childLWidget.Widget as WTextRange).Text = oldTxt;
                            //Setting new index after using 
                            i = widgetIndex;
                        }
                        else
                        {
                            this.Draw(childLWidget, isHaveToInitLayoutInfo);
                        }
                    }
                    else
                    {

                        this.Draw(childLWidget, isHaveToInitLayoutInfo);
                    }
                }
            }
            // The paragraph tag is reset before the deferred inline items are drawn, so those
            // items fall outside it.
            if (pTag)
            {
                PDFGraphics.ReSetTag();
            }
            if ((AutoTag) && (layoutedWidget.Widget is WParagraph) && (layoutedWidget.ChildWidgets.Count > 0) && ((layoutedWidget.ChildWidgets[0].Widget) == (layoutedWidget.Widget as WParagraph)))
            {
                // Deferred inline items are drawn here with the same init flag; the list is then
                // cleared and set to null.
                for (int i = 0; i < InlineItemsof508Compliance.Count; i++ )
                {
                    this.Draw(InlineItemsof508Compliance[i], isHaveToInitLayoutInfo);
                }
                InlineItemsof508Compliance.Clear();
                InlineItemsof508Compliance = null;
            }
            if ((AutoTag) && m_inlineItemsInPara.Count>0)
            {
                // For text boxes, table cells and shapes, the list of deferred inline items is
                // restored from the saved stack m_inlineItemsInPara.
                if ((layoutedWidget.Widget is WTextBox) || (layoutedWidget.Widget is WTableCell) || (layoutedWidget.Widget is Shape))
                    InlineItemsof508Compliance = m_inlineItemsInPara.Pop();
            }
            // After a text box, a shape or a frame table has drawn its children, the innermost
            // clip is popped. For a table, the pop happens only when its first cell's first
            // paragraph has a frame width or height.
            if (IsNeedToRemoveClipBounds(layoutedWidget.Widget))
            {
                if (layoutedWidget.Widget is WTable)
                {
                    WParagraphFormat format = (layoutedWidget.Widget as WTable).Rows[0].Cells[0].Paragraphs[0].ParagraphFormat;
                    if (format.FrameWidth != 0 || format.FrameHeight != 0)
                        ClipBoundsContainer.Pop();
                }
                else
                    ClipBoundsContainer.Pop();
            }
                
           
        }

        /// <summary>
        /// Returns false when the clip stack is empty, so the pop in the caller never runs on an
        /// empty stack.
        /// </summary>
        private bool IsNeedToRemoveClipBounds(Syncfusion.Layouting.IWidget widget)
        {
            if (ClipBoundsContainer == null || ClipBoundsContainer.Count == 0)
                return false;
            return (widget is WTextBox || widget is Shape || (widget is WTable && (widget as WTable).IsFrame));
        }

        /// <summary>
        /// Returns a copy of the clip grown by the table paddings on each side. Example: clip (10,
        /// 20, 100, 50) with paddings left 2, right 3, top 1, bottom 4 gives (8, 19, 105, 55).
        /// </summary>
        private RectangleF TextboxClipBounds(WTable table, RectangleF clipBounds)
        {
            RectangleF bounds = new RectangleF(clipBounds.X, clipBounds.Y, clipBounds.Width, clipBounds.Height);

            bounds.X -= table.TableFormat.Paddings.Left;
            bounds.Width += table.TableFormat.Paddings.Left + table.TableFormat.Paddings.Right;
            bounds.Y -= table.TableFormat.Paddings.Top;
            bounds.Height += table.TableFormat.Paddings.Top + table.TableFormat.Paddings.Bottom;

            return bounds;
        }

        /// <summary>
        /// Determines whether to [resizes and merges the text if running text has same character format]
        /// </summary>
        /// <param name="ltWidget">The layouted widget of the text range.</param>
        private bool IsNeedToMergeSameFormatingText(LayoutedWidget ltWidget)
        {
            // Every check below must pass before the underline test. List characters, empty-sized
            // bounds, tabs, the single-character texts tested here, Unicode text and bidi text are
            // never merged.
            Entity childWidget = ltWidget.Widget as Entity;
            WTextRange text = childWidget as WTextRange;
            if (!IsListCharacter)
            {
                if (childWidget != null && childWidget.EntityType == Syncfusion.DocIO.DLS.EntityType.TextRange)
                {
                    RectangleF bounds = ltWidget.Bounds;
                    if (bounds.Height != 0)
                    {
                        if (ltWidget.Bounds.Width != 0)
                        {
                            if (!((childWidget as IWidget).LayoutInfo is TabsLayoutInfo))
                            {
                                if (!(text.Text == '\u0003'.ToString()))
                                {
                                    if (!(text.Text == '\u0004'.ToString()))
                                    {
                                        //This is to avoid the mis alignment caused for the unicode characters in bidi text while drawing.
                                        if (!IsUnicode(text.Text))
                                        {
                                            //In Bidi text, while merging is breaking the proper rendering.
                                            if (!text.CharacterFormat.Bidi)
                                            {
                                                //Only single underlined text is merged, and not in justified lines other than the last line.
                                                if ((ltWidget.HorizontalAlign != HAlignment.both && ltWidget.HorizontalAlign != HAlignment.distribute) || ltWidget.IsLastLine)
                                                {
                                                    return text.CharacterFormat.UnderlineStyle == UnderlineStyle.Single;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Merges the text with space if running text has same character format.
        /// </summary>
        /// <param name="ltWidget">The layouted widget.</param>
        /// <param name="textRange">The text range.</param>
        /// <param name="textRangeIndex">The index of the changed text range.</param>
        /// <param name="exceededWidth">The exceeded width.</param>
        /// <returns>The merged text.</returns>
        private string MergeSameFormattingText(LayoutedWidget ltWidget, WTextRange textRange, ref int textRangeIndex, ref float exceededWidth)
        {
            //Initializing string text variable with existing text.
            string val = textRange.Text;
            //Checks same format and if the text is concatinated by space sequentially with more than one text ranges having same format
            //while child text ranges' index are being swapped !! so should maintain unique indexing value always.
            for (int i = textRangeIndex + 1; i < ltWidget.ChildWidgets.Count; i++)
            {
                //swapping the index to process the next possible merge.
                textRangeIndex = i;
                //If all features are matching and to avalid special character field mark.
                WTextRange txtRange = ltWidget.ChildWidgets[textRangeIndex].Widget as WTextRange;
                // A sibling is merged only if it has the same character format, the same owner
                // paragraph, and passes the same merge checks as the first text range.
                if (txtRange != null && txtRange.CharacterFormat.Compare(textRange.CharacterFormat) &&
                    txtRange.OwnerParagraph == textRange.OwnerParagraph && IsNeedToMergeSameFormatingText(ltWidget.ChildWidgets[textRangeIndex]))
                {
                    string sibTxt = txtRange.Text;

                    //While having internal footnote, when text range is merged the superscript for footnote will not be applied appropriately.
                    if (sibTxt == '\u0002'.ToString() && txtRange.GetOwnerParagraphValue().OwnerTextBody.Owner is WFootnote)
                        sibTxt = ((txtRange.GetOwnerParagraphValue().OwnerTextBody.Owner as WFootnote).m_layoutInfo as FootnoteLayoutInfo).FootnoteID;
                    // When the sibling is the paragraph's last item and is not blank, its trailing
                    // whitespace is dropped. A sibling replaced by a footnote ID is not trimmed.
                    if (txtRange.Owner is WParagraph && txtRange.Text == sibTxt && txtRange.GetIndexInOwnerCollection() == txtRange.OwnerParagraph.Items.Count - 1 && txtRange.Text.Trim() != string.Empty)
                        sibTxt = sibTxt.TrimEnd();

                    // The sibling's laid-out width is added, so the caller can widen the first
                    // text range's bounds to cover the merged run.
                    exceededWidth += ltWidget.ChildWidgets[textRangeIndex].Bounds.Width;
                    val += sibTxt;
                }
                else
                {
                    // textRangeIndex is stepped back so the caller resumes at the sibling that
                    // could not be merged, not the one after it.
                    textRangeIndex -= 1;
                    break;
                }
            }
            return val;
        }
        #endregion
        #endregion
    }
}
