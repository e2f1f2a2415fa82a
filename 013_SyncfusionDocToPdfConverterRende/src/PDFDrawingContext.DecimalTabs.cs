using System;
using System.Drawing;
using System.Globalization;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Layouting;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        /// <summary>
        /// Updates the decimal tab position, while laying out the decimal tab.
        /// </summary>
        /// <param name="ltWidget">The layouted widget in which decimal tab widget should be layout its children.</param>
        /// <param name="clientArea">The client area of the widget.</param>
        private void UpdateDecimalTabPosition(LayoutedWidget ltWidget, RectangleF clientArea)
        {
            bool isTabJustification = false; //here used to identify next tab is in 'decimal tab'
            bool isTabNumber = false; //here used to identify sub level number for current tab stop.
            int decimalTabStart = 0; //store the start index of decimal tab
            float tabMaxWidth = 0f;
            for (int i = 0; i < ltWidget.ChildWidgets.Count; i++)
            {
                TabsLayoutInfo info = ltWidget.ChildWidgets[i].Widget.LayoutInfo as TabsLayoutInfo;

                if (ltWidget.ChildWidgets[i].PrevTabJustification == Syncfusion.Layouting.TabJustification.Decimal && info == null)
                {
                    if (isTabJustification)
                    {
                        decimalTabStart = i;
                        isTabJustification = false;
                        isTabNumber = true;
                        tabMaxWidth = GetWidthToShift(ltWidget, decimalTabStart, false, clientArea);
                        // The tab widget just before the run is widened by the shift, so the tab
                        // fills the gap that moves the run to the right.
                        ltWidget.ChildWidgets[decimalTabStart - 1].Bounds = new RectangleF(ltWidget.ChildWidgets[decimalTabStart - 1].Bounds.X, ltWidget.ChildWidgets[decimalTabStart - 1].Bounds.Y, tabMaxWidth, ltWidget.ChildWidgets[decimalTabStart - 1].Bounds.Height);
                    }
                }
                else
                {
                    // The return value is always true, so the next decimal-tab child that is not
                    // itself a tab starts a new run and triggers the width calculation.
                    isTabJustification = IsDecimalTabStart(ltWidget, decimalTabStart, isTabNumber, i, tabMaxWidth, false);

                    isTabNumber = false;
                }
                // On the last child, pending shifts are applied, and a trailing decimal tab widget
                // is stretched to end exactly at its stop, measured from the left page margin.
                if (i == ltWidget.ChildWidgets.Count - 1)
                {
                    isTabJustification = IsDecimalTabStart(ltWidget, decimalTabStart, isTabNumber, i, tabMaxWidth, false);
                    TabsLayoutInfo tabs = ltWidget.ChildWidgets[i].Widget.LayoutInfo as TabsLayoutInfo;
                    if (tabs != null)
                    {
                        if (tabs.m_currTab.Justification == Syncfusion.Layouting.TabJustification.Decimal)
                        {
                            // The width is the stop's absolute X minus the widget's own X.
                            // Example: stop 144, margin 72, X 100 gives 116.
                            ltWidget.ChildWidgets[i].Bounds = new RectangleF(ltWidget.ChildWidgets[i].Bounds.X, ltWidget.ChildWidgets[i].Bounds.Y, tabs.m_currTab.Position + (float)tabs.PageMarginLeft - ltWidget.ChildWidgets[i].Bounds.X, ltWidget.ChildWidgets[i].Bounds.Height);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Updates the decimal tab position, while laying out the decimal tab in cell.
        /// </summary>
        /// <param name="ltWidget">The layouted widget in which decimal tab widget should be layout its children.</param>
        /// <param name="clientArea">The client area of the widget.</param>
        private void UpdateDecimalTabPositionInCell(LayoutedWidget ltWidget, RectangleF clientArea)
        {
            int decimalTabStart = 0;
            float widthToShift = 0f;
            bool isDecimalTab = false;
            WParagraph par = GetOwnerParagraph(ltWidget);
            if (par == null)
                return;
            for (int i = 0; i < ltWidget.ChildWidgets.Count; i++)
            {
                if (par.IsInCell)
                {
                    // Only the paragraph's first tab stop is checked; a cell aligns on decimals
                    // only when that stop is a decimal stop.
                    if (par.ParagraphFormat.Tabs.Count != 0 && par.ParagraphFormat.Tabs[0].Justification == Syncfusion.DocIO.DLS.TabJustification.Decimal)
                    {
                        // A paragraph with a single child is aligned straight away, because no
                        // later child would set isDecimalTab.
                        if (isDecimalTab || ltWidget.ChildWidgets.Count == 1)
                        {
                            isDecimalTab = false;
                            //Gets the length of text to be shifted towards left
                            widthToShift = GetWidthToShift(ltWidget, decimalTabStart, true, clientArea);
                            IsDecimalTabStart(ltWidget, decimalTabStart, false, ltWidget.ChildWidgets.Count - 1, widthToShift, true);
                            break;
                        }
                        else
                        {
                            isDecimalTab = IsDecimalTabStart(ltWidget, decimalTabStart, false, i, widthToShift, true);
                        }
                        // The first child also runs IsDecimalTabStart, so the next pass computes
                        // the shift even when the branch above already took the other path.
                        if (i == 0)
                        {
                            isDecimalTab = IsDecimalTabStart(ltWidget, decimalTabStart, false, i, widthToShift, true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Check whether start of decimal tab.
        /// </summary>
        /// <param name="ltWidget">The widget that contains childs elements.</param>
        /// <param name="decimalTabStart">The starting element of decimal tabstop.</param>
        /// <param name="isDecimalTab">If set to <c>true</c> decimal tabstop is available.</param>
        /// <param name="i">The indexer use to find decimal tabstop.</param>
        /// <param name="widthToShift">The width to be shifted for the respectable decimal tabstop.</param>
        /// <param name="isInCell">If set to <c>true</c> its in table cell</param>
        /// <returns>Return true if its start decimal tabstop; otherwise false</returns>
        private bool IsDecimalTabStart(LayoutedWidget ltWidget, int decimalTabStart, bool isDecimalTab, int i, float widthToShift, bool isInCell)
        {
            // Every child from decimalTabStart through i is visited; the index is a by-value copy,
            // so the caller's start index does not change.
            while (decimalTabStart <= i)
            {
                // In cells every child in the range moves; in body text only non-tab children that
                // follow a decimal tab move, and only when isDecimalTab is set.
                if (isInCell)
                {
                    ltWidget.ChildWidgets[decimalTabStart].Bounds = new RectangleF(ltWidget.ChildWidgets[decimalTabStart].Bounds.X + widthToShift, ltWidget.ChildWidgets[decimalTabStart].Bounds.Y, ltWidget.ChildWidgets[decimalTabStart].Bounds.Width, ltWidget.ChildWidgets[decimalTabStart].Bounds.Height);
                }
                else if (ltWidget.ChildWidgets[decimalTabStart].PrevTabJustification == Syncfusion.Layouting.TabJustification.Decimal && !(ltWidget.ChildWidgets[decimalTabStart].Widget.LayoutInfo is TabsLayoutInfo))
                {
                    if (isDecimalTab)
                    {
                        ltWidget.ChildWidgets[decimalTabStart].Bounds = new RectangleF(ltWidget.ChildWidgets[decimalTabStart].Bounds.X + widthToShift, ltWidget.ChildWidgets[decimalTabStart].Bounds.Y, ltWidget.ChildWidgets[decimalTabStart].Bounds.Width, ltWidget.ChildWidgets[decimalTabStart].Bounds.Height);
                    }
                }
                decimalTabStart++;
            }
            return true;
        }
        /// <summary>
        /// Gets the width to shift.
        /// </summary>
        /// <param name="ltWidget">The widget.</param>
        /// <param name="decimalTabStart">The start index of the decimal tab.</param>
        /// <param name="isInCell">If set to <c>true</c> [is in cell].</param>
        /// <param name="clientArea">The client area.</param>
        /// <returns>Returns the width to be shifted for the decimal tabstop.</returns>
        private float GetWidthToShift(LayoutedWidget ltWidget, int decimalTabStart, bool isInCell, RectangleF clientArea)
        {
            float widthToShift = 0f;
            float requiredWidth = 0f;
            float fullColWidth = 0f;
            float bounds = 0;
            int decimalTabEnd;
            // The run ends just before the next tab widget, or at the last child when no tab
            // follows.
            decimalTabEnd = this.GetTabEndIndex(ltWidget, decimalTabStart);
            WParagraph paragraph = GetOwnerParagraph(ltWidget);
            //Gets paragraph left width value
            float leftWidth = GetLeftWidth(ltWidget, decimalTabStart, decimalTabEnd);
            //Gets the current paragraph tab format
            WParagraphFormat paraFormat = GetCurrentTabFormat(paragraph);
            //Used to get the maximum tab position
            float tabPosition = 0f;
            if (paraFormat != null && paraFormat.Tabs.Count > 0)
                tabPosition = paraFormat.Tabs[0].Position;
            //Get the owner page left padding top right padding
            float extraPadding = 0f;
            // requiredWidth covers the whole run up to the next tab, that is, both sides of the
            // separator.
            for (int i = decimalTabStart; i <= decimalTabEnd; i++)
            {
                requiredWidth += ltWidget.ChildWidgets[i].Bounds.Width;
            }
            //Gets the full column width to return back the line start position
            if (isInCell)
            {
                fullColWidth = clientArea.Width;
                extraPadding = clientArea.X;
            }
            else
            {
                // A column width not wider than the first tab stop falls back to 1584 points, so a
                // stop beyond the printable width still gets room to align against.
                fullColWidth = GetColumnWidth(paragraph) > tabPosition ? GetColumnWidth(paragraph) : 1584f;
                // Precondition for body text: decimalTabStart is at least 1 and the widget before
                // it carries TabsLayoutInfo, because both the margin and the current stop come
                // from that tab widget.
                TabsLayoutInfo info = ltWidget.ChildWidgets[decimalTabStart - 1].Widget.LayoutInfo as TabsLayoutInfo;
                extraPadding = (float)info.PageMarginLeft;
                // In Word 2013 compatibility mode a stop lying past the right page margin is
                // clamped to that margin; the result is made relative to the first run's X, so it
                // compares directly with leftWidth. Example: stop 300, left margin 72, run at X 90
                // gives 282.
                tabPosition = ((paragraph != null && paragraph.Document.Settings.CompatibilityMode == CompatibilityMode.Word2013) && (info.m_currTab.Position + info.PageMarginLeft > info.PageMarginRight) ? (float)info.PageMarginRight : (info.m_currTab.Position + extraPadding)) - ltWidget.ChildWidgets[decimalTabStart].Bounds.X;
            }
            // The run is moved only when the text before the separator is narrower than the
            // distance to the stop; otherwise widthToShift stays 0 and the run keeps its position.
            if (leftWidth < tabPosition)
            {
                // If the part after the separator fits between the stop and the column end, the
                // separator lands on the stop. Example: tabPosition 200, leftWidth 30 gives a
                // shift of 170.
                if (requiredWidth - leftWidth < fullColWidth - tabPosition)
                {
                    widthToShift = tabPosition - leftWidth;
                    bounds = ltWidget.ChildWidgets[decimalTabStart].Bounds.X - extraPadding;
                    // Outside cells, any overflow past the column width is taken back from the
                    // shift, so the run ends flush with the column edge.
                    if (!isInCell && fullColWidth < bounds + tabPosition + requiredWidth - leftWidth)
                    {
                        float tabWidth = bounds + tabPosition + requiredWidth - leftWidth - fullColWidth;
                        widthToShift -= tabWidth;
                    }
                }
                else
                {
                    // When the text after the separator cannot fit, the whole run is pushed flush
                    // against the right edge of the column.
                    widthToShift = fullColWidth - requiredWidth;
                }
            }
            return widthToShift;
        }
        /// <summary>
        /// Gets the current tab format.
        /// </summary>
        /// <param name="paragraph">The Paragraph.</param>
        /// <returns>Returns the paragraph WParagraphFormat</returns>

        public WParagraphFormat GetCurrentTabFormat(WParagraph paragraph)
        {
            // Walks up the base-format chain to the first format that defines tabs; the result is
            // null when none of them do, and callers must allow for that.
            WParagraphFormat tabFormat = paragraph.ParagraphFormat;

            while (tabFormat != null)
            {
                if (tabFormat.Tabs.Count > 0)
                    break;
                else
                    tabFormat = tabFormat.BaseFormat as WParagraphFormat;
            }
            return tabFormat;
        }
        /// <summary>
        /// Gets the width of the column.
        /// </summary>
        /// <param name="paragraph">The paragraph.</param>
        /// <returns>Returns the column width of the page</returns>
        private float GetColumnWidth(WParagraph paragraph)
        {
            Entity owner = paragraph;
            float fullColWidth = 0;
            // Climbs owners to the enclosing section; without one, the width stays 0.
            while (!(owner is WSection))
            {
                if (owner == null)
                {
                    break;
                }
                owner = owner.Owner;
            }
            if (owner is WSection)
                fullColWidth = (owner as WSection).PageSetup.ClientWidth - (float)(paragraph.m_layoutInfo as ParagraphLayoutInfo).Margins.Right;
            return fullColWidth;
        }
        /// <summary>
        /// Gets the left width.
        /// </summary>
        /// <param name="paragraph">The paragraph.</param>
        /// <param name="decimalTabStart">The start index of the decimal tab.</param>
        /// <param name="decimalTabEnd">The end index of the decimal tab.</param>
        /// <returns>
        /// Returns the total length of the text before decimal seperator in the paragraph.
        /// </returns>
        public float GetLeftWidth(WParagraph paragraph, int decimalTabStart, int decimalTabEnd)
        {
            float leftWidth = 0f;
            if (paragraph.ChildEntities.Count != 0)
            {
                int lastDecimalIndex = 0;

                int decimalSeperator = 0;
                bool isSeparator = false;

                // leftWidth gathers the widths of whole runs before the one holding the separator;
                // afterwards only the text before the separator in that run is added.
                lastDecimalIndex = GetIndexOfDecimalseparator(paragraph, decimalTabStart, decimalTabEnd, ref leftWidth, ref decimalSeperator, ref isSeparator);

                //get the width of the text before decimal seperator in the text
                if (paragraph.ChildEntities[lastDecimalIndex] is WTextRange)
                {

                    if (isSeparator)
                    {
                        // Only the text before the first occurrence of the separator is measured;
                        // the rest of that run sits to the right of the stop.
                        string[] text = (paragraph.ChildEntities[lastDecimalIndex] as WTextRange).Text.Split((char)decimalSeperator);
                        SizeF size = MeasureTextRange(paragraph.ChildEntities[lastDecimalIndex] as WTextRange, text[0]);
                        leftWidth += size.Width;
                    }
                }
            }
            return leftWidth;
        }
        /// <summary>
        /// Gets the left width.
        /// </summary>
        /// <param name="ltWidget">In which the basic text exist.</param>
        /// <param name="decimalTabStart">The start index of the decimal tab.</param>
        /// <param name="decimalTabEnd">The end index of the decimal tab.</param>
        /// <returns>
        /// Returns the total length of the text before decimal seperator in the paragraph.
        /// </returns>
        internal float GetLeftWidth(LayoutedWidget ltWidget, int decimalTabStart, int decimalTabEnd)
        {
            float leftWidth = 0f;
            if (ltWidget.ChildWidgets.Count != 0)
            {
                int lastDecimalIndex = 0;

                int decimalSeperator = 0;
                bool isSeparator = false;

                lastDecimalIndex = GetIndexOfDecimalseparator(ltWidget, decimalTabStart, decimalTabEnd, ref leftWidth, ref decimalSeperator, ref isSeparator);

                //get the width of the text before decimal seperator in the text
                if (ltWidget.ChildWidgets[lastDecimalIndex].Widget is WTextRange)
                {

                    if (isSeparator != false)
                    {
                        string[] text = (ltWidget.ChildWidgets[lastDecimalIndex].Widget as WTextRange).Text.Split((char)decimalSeperator);
                        SizeF size = MeasureTextRange(ltWidget.ChildWidgets[lastDecimalIndex].Widget as WTextRange, text[0]);
                        leftWidth += size.Width;
                    }
                }
                else if (ltWidget.ChildWidgets[lastDecimalIndex].Widget is SplitStringWidget)
                {
                    if (isSeparator)
                    {
                        string[] text = ((ltWidget.ChildWidgets[lastDecimalIndex].Widget as SplitStringWidget).SplittedText).Split((char)decimalSeperator);
                        SizeF size = MeasureTextRange((ltWidget.ChildWidgets[lastDecimalIndex].Widget as SplitStringWidget).RealStringWidget as WTextRange, text[0]);
                        leftWidth += size.Width;
                    }
                }
            }
            return leftWidth;
        }
        /// <summary>
        /// Gets the index value of decimal seperator in the text.
        /// </summary>
        /// <param name="paragraph">The paragraph to be find the index.</param>
        /// <param name="decimalTabStart">The start index of the decimal tab.</param>
        /// <param name="decimalTabEnd">The end index of the decimal tab.</param>
        /// <param name="leftWidth">The width before the decimal seperator in the text.</param>
        /// <param name="decimalSeparator">The index value of decimal separator in the text.</param>
        /// <param name="isSeparator"><c>true</c> if contains seperator; otherwise, <c>false</c>.</param>
        /// <returns>
        /// Returns the index value of decimal seperator in the text.
        /// </returns>
        private int GetIndexOfDecimalseparator(WParagraph paragraph, int decimalTabStart, int decimalTabEnd, ref float leftWidth, ref int decimalSeparator, ref bool isSeparator)
        {
            // The fallback separator comes from the current thread culture, so the same document
            // can align differently on machines with different regional settings.
            char seperator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
            bool hasSeparator = false;
            // isNumber is never reset inside the loop, so once one run contains a digit, every
            // later run is also treated as numeric.
            bool isNumber = false;
            // This overload starts currIndex at 0 rather than at decimalTabStart, so when no
            // separator is found the text measured later is child 0.
            int currIndex = 0;
            bool prevTextHasNumber = false;
            for (int i = decimalTabStart; i <= decimalTabEnd; i++)
            {
                // Runs flagged to be skipped in layout add no width and cannot hold the separator.
                if (paragraph.ChildEntities[i] is WTextRange && !((paragraph.ChildEntities[i] as IWidget).LayoutInfo.IsSkip))
                {
                    decimalSeparator = 0;
                    char[] ch = (paragraph.ChildEntities[i] as WTextRange).Text.ToCharArray();
                    for (int j = 0; j < ch.Length; j++)
                    {
                        if (char.IsNumber(ch[j]))
                        {
                            isNumber = true;
                            break;
                        }
                    }
                    if (isNumber)
                    {
                        hasSeparator = IsDecimalSeparator(ch, ref decimalSeparator, prevTextHasNumber);
                    }
                    // A run without digits counts as holding a separator only when it contains the
                    // culture's decimal separator character.
                    if (!(isNumber) && !(hasSeparator))
                    {
                        if ((paragraph.ChildEntities[i] as WTextRange).Text.Contains(seperator.ToString()))
                            hasSeparator = true;
                        decimalSeparator = seperator;
                    }
                    if (!hasSeparator)
                    {
                        SizeF sizeInfo = ((IWidget)(paragraph.ChildEntities[i] as WTextRange)).LayoutInfo.Size;
                        leftWidth = leftWidth + sizeInfo.Width;
                    }
                    else
                    {
                        currIndex = i;
                        isSeparator = true;
                        break;
                    }
                    prevTextHasNumber = isNumber;
                }
            }
            return currIndex;
        }
        /// <summary>
        /// Gets the index value of decimal seperator in the text.
        /// </summary>
        /// <param name="ltWidget">The ltwidget to be find the index.</param>
        /// <param name="decimalTabStart">The start index of the decimal tab.</param>
        /// <param name="decimalTabEnd">The end index of the decimal tab.</param>
        /// <param name="leftWidth">The width before the decimal seperator in the text.</param>
        /// <param name="decimalSeparator">The index value of decimal separator in the text.</param>
        /// <param name="isSeparator"><c>true</c> if contains seperator; otherwise, <c>false</c>.</param>
        /// <returns>
        /// Returns the index value of decimal seperator in the text.
        /// </returns>
        private int GetIndexOfDecimalseparator(LayoutedWidget ltWidget, int decimalTabStart, int decimalTabEnd, ref float leftWidth, ref int decimalSeparator, ref bool isSeparator)
        {
            char seperator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
            bool hasSeparator = false;
            bool isNumber = false;
            // currIndex defaults to the start of the run, so without a separator the first child
            // is the one measured.
            int currIndex = decimalTabStart;
            bool prevTextHasNumber = false;
            for (int i = decimalTabStart; i <= decimalTabEnd; i++)
            {
                if (ltWidget.ChildWidgets[i].Widget is WTextRange || ltWidget.ChildWidgets[i].Widget is SplitStringWidget)
                {
                    bool isWTextRange = ltWidget.ChildWidgets[i].Widget is WTextRange;
                    decimalSeparator = 0;
                    char[] ch = isWTextRange ? (ltWidget.ChildWidgets[i].Widget as WTextRange).Text.ToCharArray() : (ltWidget.ChildWidgets[i].Widget as SplitStringWidget).SplittedText.ToCharArray();
                    for (int j = 0; j < ch.Length; j++)
                    {
                        if (char.IsNumber(ch[j]))
                        {
                            isNumber = true;
                            break;
                        }
                    }
                    if (isNumber)
                    {
                        hasSeparator = IsDecimalSeparator(ch, ref decimalSeparator, prevTextHasNumber);
                    }
                    if (!(isNumber) && !(hasSeparator))
                    {
                        if (isWTextRange)
                        {
                            hasSeparator = (ltWidget.ChildWidgets[i].Widget as WTextRange).Text.Contains(seperator.ToString());
                        }
                        else
                        {
                            hasSeparator = (ltWidget.ChildWidgets[i].Widget as SplitStringWidget).SplittedText.Contains(seperator.ToString());
                        }
                        decimalSeparator = seperator;
                    }
                    if (!hasSeparator)
                    {
                        // A split run has no stored layout size, so only its visible part is
                        // measured.
                        SizeF sizeInfo = isWTextRange ? ((IWidget)(ltWidget.ChildWidgets[i].Widget as WTextRange)).LayoutInfo.Size : MeasureTextRange((ltWidget.ChildWidgets[i].Widget as SplitStringWidget).RealStringWidget as WTextRange, (ltWidget.ChildWidgets[i].Widget as SplitStringWidget).SplittedText);
                        leftWidth = leftWidth + sizeInfo.Width;
                    }
                    else
                    {
                        currIndex = i;
                        isSeparator = true;
                        break;
                    }
                    prevTextHasNumber = isNumber;
                }
            }
            return currIndex;
        }
        /// <summary>
        /// Determines whether the specified ch is decimal seperator.
        /// </summary>
        /// <param name="ch">The CH.</param>
        /// <param name="decimalSeparator">The decimal separator.</param>
        /// <param name="isPrevTextHasNumber">if set to <c>true</c> previous text has number.</param>
        /// <returns>
        ///   <c>true</c> if the specified ch is decimal seperator; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDecimalSeparator(Char[] ch, ref int decimalSeparator, bool isPrevTextHasNumber)
        {
            //Add the Square quote and close quote as unicode to be compatible with word
            int leftSigleQuote = 8217;
            int rightDoubleQuote = 8221;
            for (int i = 0; i < ch.Length; i++)
            {
                int val = ch[i];
                if (!char.IsNumber(ch[i]))
                {
                    // Only printable ASCII and the two curly quote characters can act as
                    // separators; other symbols are ignored.
                    if ((val > 31 && val < 127) || val == leftSigleQuote || val == rightDoubleQuote)
                    {
                        // Without a number in the previous run, a character counts only when it is
                        // the currency decimal separator or follows a digit. After a numeric run,
                        // the first printable non-digit counts.
                        if ((isPrevTextHasNumber == false && (val == CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0] || (i > 0 && char.IsNumber(ch[i - 1]))))
                            || isPrevTextHasNumber == true)
                        {
                            // The culture's currency group separator is never chosen, so in
                            // "1,234.5" under an en-US culture the period is used, not the comma.
                            if (val != CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator[0])
                            {
                                decimalSeparator = val;
                                return true;
                            }
                        }
                    }
                } //if (!char.IsNumber(ch[i]))
            } //for (int i = 0; i < ch.Length; i++)
            return false;
        }
        /// <summary>
        /// Gets the owner paragraph.
        /// </summary>
        /// <param name="ltWidget">The ltwidget.</param>
        /// <returns>Returns the owner paragraph from where the value getting layout.</returns>
        private WParagraph GetOwnerParagraph(LayoutedWidget ltWidget)
        {
            WParagraph par = null;
            if (ltWidget.Widget != null)
            {
                if (ltWidget.Widget is WParagraph)
                {
                    par = ltWidget.Widget as WParagraph;
                }
                else if (ltWidget.Widget is SplitWidgetContainer && (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer is WParagraph)
                {
                    par = (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer as WParagraph;
                }
            }
            return par;
        }
        /// <summary>
        /// Gets the next line tab position.
        /// </summary>
        /// <param name="ltWidget">The ltwidget.</param>
        /// <param name="startIndex">The start index for search the next tab.</param>
        /// <returns>Returns the next tab widget if exist.</returns>
        private int GetTabEndIndex(LayoutedWidget ltWidget, int startIndex)
        {
            for (int i = startIndex; i < ltWidget.ChildWidgets.Count; i++)
            {
                TabsLayoutInfo info = ltWidget.ChildWidgets[i].Widget.LayoutInfo as TabsLayoutInfo;
                if (info != null)
                {
                    // The index just before the tab widget is returned. A tab found at startIndex
                    // itself gives startIndex - 1, an empty range.
                    return i - 1;
                }
            }
            return ltWidget.ChildWidgets.Count - 1;
        }
        /// <summary>
        /// Gets the value of the list in the paragraph.
        /// </summary>
        /// <param name="paragraph">The paragraph.</param>
        /// <param name="paragraphInfo">The paragraph layout info.</param>
        /// <param name="listFormat">The list format.</param>
        /// <returns>Returns the list value of the paragraph.</returns>
        public float GetListValue(WParagraph paragraph, ParagraphLayoutInfo paragraphInfo, WListFormat listFormat)
        {
            float widthToShift = 0;
            // The base offset is always negative, so the number is placed left of the text by the
            // list tab width whatever the sign of ListTab.
            widthToShift = -Math.Abs(paragraphInfo.ListTab);
            SizeF size = new SizeF();
            Font listFont = paragraphInfo.ListFont.GetFont(paragraph.Document);
            WListLevel level = paragraph.GetListLevel(listFormat);
            // A picture bullet returns its positive measured width directly, with no alignment or
            // right-to-left handling.
            if (paragraphInfo.CurrentListType == ListType.Bulleted && level.PicBullet != null)
            {
                size = MeasurePictureBulletSize(level.PicBullet, listFont);
                return size.Width;
            }


            size = MeasureString(paragraphInfo.ListValue, listFont, null, paragraphInfo.CharacterFormat, true);
            // Centre alignment moves the number left by half its width and right alignment by its
            // full width, so that the number's midpoint or right edge sits on the tab. Example:
            // ListTab 18 with a right-aligned 10-point number gives -28.
            if (paragraphInfo.ListAlignment == ListNumberAlignment.Center)
                widthToShift -= size.Width / 2;
            else if (paragraphInfo.ListAlignment == ListNumberAlignment.Right)
                widthToShift -= size.Width;
            // Right-to-left paragraphs mirror the offset.
            if (paragraph.ParagraphFormat.Bidi)
                widthToShift = -widthToShift;
            return widthToShift;
        }
    }
}
