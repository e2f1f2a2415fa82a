/*
 * Draws the parts of a laid-out line that need special handling on the PDF page: list labels (text
 * or picture bullets) with their tab leaders, absolute tabs, separator lines, editable text form
 * fields and ordinary text ranges, including justified lines. It also keeps hyperlink,
 * bookmark-target and cross-reference state up to date as ranges are drawn. DrawList takes the
 * first entry of the paragraph's ListYPositions on each call, so lines must be drawn in order.
 * DrawTextRange sets currTextRange, which the bookmark-end lookup reads. The hyperlink and
 * reference-field state stays set across ranges until the closing field mark is reached.
 */
using System;
using System.Collections.Generic;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO;
using Syncfusion.Layouting;
using Syncfusion.DocIO.DLS.Rendering;
using System.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf;
using Img = System.Drawing.Image;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Barcode;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    /// <summary>
    /// PDF Drawing Context.
    /// </summary>
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Methods

        /// <summary>
        /// Draws the list.
        /// </summary>
        /// <param name="paragraph">The paragraph item.</param>
        /// <param name="ltWidget">ParagraphItem widget</param>
        /// <param name="listFormat">The format of the list.</param>
        internal void DrawList(WParagraph paragraph, LayoutedWidget ltWidget, WListFormat listFormat)
        {            
            // The label is drawn only when the paragraph has at least one laid-out line and a
            // non-empty list value; otherwise nothing is drawn and no y-position is consumed.
            var formatInfo = ltWidget.Widget.LayoutInfo as ParagraphLayoutInfo;            
            if (ltWidget.ChildWidgets.Count == 0 || formatInfo.ListValue == string.Empty)
                return;

            string text;
            // pos is the label's offset from the start of the text, so the label begins ListTab
            // points to its left. For example, with ListTab 36 and a label 10 wide, pos is -36 for
            // left, -41 for center and -46 for right alignment.
            float pos = -Math.Abs(formatInfo.ListTab);
            SizeF szText;
            bool isPictureBullet = false;
            Font bulletFont = formatInfo.ListFont.GetFont(paragraph.Document);
            WListLevel currentListLevel = paragraph.GetListLevel(listFormat);

            if (formatInfo.CurrentListType == ListType.Picture && currentListLevel.PicBullet != null)
            {
                isPictureBullet = true;
                szText = MeasurePictureBulletSize(currentListLevel.PicBullet, bulletFont);
            }
            else
            {
                szText = MeasureString(formatInfo.ListValue, bulletFont, null, formatInfo.CharacterFormat, true);
            }
            if (formatInfo.ListAlignment == ListNumberAlignment.Center)
                pos -= (szText.Width / 2);
            else if (formatInfo.ListAlignment == ListNumberAlignment.Right)
                pos -= szText.Width;
            
            // Right-to-left paragraphs mirror the offset so the label sits to the right of the
            // text instead of the left.
            if (paragraph.ParagraphFormat.Bidi)
                pos = -pos;

            // x becomes the right edge of the first line, taken as the largest Right among its
            // children, or the line's own Right when it has no children. It anchors right-to-left
            // labels.
            float x = 0;
            if (ltWidget.ChildWidgets[0].ChildWidgets.Count > 0)
            {
                foreach (LayoutedWidget widget in ltWidget.ChildWidgets[0].ChildWidgets)
                {
                    if (x < widget.Bounds.Right) 
                        x = widget.Bounds.Right;                                    
                }
            }
            else
                x = ltWidget.ChildWidgets[0].Bounds.Right;

            // This is the default label position from the first line's bounds. It is replaced
            // below when a suitable child widget is found.
            float llleft = 0f;
            if (!paragraph.ParagraphFormat.Bidi)
                llleft = ltWidget.ChildWidgets[0].Bounds.X + pos;
            else
                llleft = x + (pos - szText.Width);        
        
            float xPosition = llleft;
                        
            text = formatInfo.ListValue;

            // In right-to-left text the number suffix is moved to the front, so a value "1." with
            // suffix "." becomes ".1" and reads correctly once mirrored.
            if (paragraph.ParagraphFormat.Bidi && !string.IsNullOrEmpty(currentListLevel.NumberSuffix))
            {
                int i = text.LastIndexOf(currentListLevel.NumberSuffix);
                text = text.Remove(i);
                text = text.Insert(0, currentListLevel.NumberSuffix);                
            }
            
            // The position is refined from the first child that is text or an inline object,
            // because floating objects on the line do not mark where the text starts.
            if (ltWidget.ChildWidgets[0].ChildWidgets.Count > 0)
            {
                int index = 0;
                // When line numbers are on, the first child of the line is the line number, so the
                // search starts at the second child.
                if (paragraph.IsLineNumbersEnabled())
                {
                    index = 1;
                }

                IWidget childWidget = ltWidget.ChildWidgets[0].ChildWidgets[index].Widget;
                // If the starting child is neither text nor an inline picture, shape, text box or
                // chart, the later children are scanned. The first one that is text or inline
                // gives the position. If none is found, the default from above is kept.
                if (!(childWidget is WTextRange) && !(childWidget is SplitStringWidget) &&
                    (!((childWidget is WPicture) || (childWidget is Shape) || (childWidget is WTextBox) || (childWidget is WChart)) ||
                    (childWidget as ParagraphItem).GetTextWrappingStyle() != TextWrappingStyle.Inline))
                {
                    for (int ij = 1; ij < ltWidget.ChildWidgets[0].ChildWidgets.Count; ij++)
                    {
                        IWidget childWidg = ltWidget.ChildWidgets[0].ChildWidgets[ij].Widget;
                        if (childWidg is WTextRange || childWidg is SplitStringWidget ||
                            ((childWidg is WPicture || childWidg is Shape || childWidg is WTextBox || childWidg is WChart) &&
                            (childWidg as ParagraphItem).GetTextWrappingStyle() == TextWrappingStyle.Inline))
                        {
                            if (!paragraph.ParagraphFormat.Bidi)
                                xPosition = ltWidget.ChildWidgets[0].ChildWidgets[ij].Bounds.X + pos;
                            else
                                xPosition = ltWidget.ChildWidgets[0].ChildWidgets[ij].Bounds.Right - szText.Width + pos;
                            break;
                        }
                    }
                }
                else
                {
                    // The starting child is text or inline, so its left edge (or, right-to-left,
                    // the line's right edge) anchors the label.
                    if (!paragraph.ParagraphFormat.Bidi)
                        xPosition = ltWidget.ChildWidgets[0].ChildWidgets[index].Bounds.X + pos;
                    else
                        xPosition = x + (pos - szText.Width);
                }
            }

            // If no y-position was recorded, the label is drawn at y 0.
            float yPosition = 0.0f;

            // pick correct y-position for list
            if (formatInfo.ListYPositions.Count >= 1)
            {
                // Each call takes and removes the first y-position. A paragraph split across lines
                // or pages therefore gets its next recorded position on the next call.
                yPosition = formatInfo.ListYPositions[0];
                formatInfo.ListYPositions.RemoveAt(0);
                // Paragraphs with this font get an extra downward shift scaled by the label
                // height.
                if (paragraph.IsContainDinOffcFont())
                    yPosition += szText.Height * DEF_DINOFFC_LISTTEXT_FACTOR;
            }

            // The flag is set here and is not cleared in this method.
            IsListCharacter = true;
            // A picture bullet is drawn only if its image bytes produce an image. Otherwise the
            // list value is drawn as text.
            if (isPictureBullet && currentListLevel.PicBullet.GetImage(currentListLevel.PicBullet.ImageBytes, false) != null)
            {
                PdfImage bulletImage = GetPdfImage(currentListLevel.PicBullet.GetImage(currentListLevel.PicBullet.ImageBytes, false));
                PDFGraphics.DrawImage(bulletImage, xPosition, yPosition, szText.Width, szText.Height);
            }
            else
            {
                // The text rectangle is as wide as the list tab, Math.Abs(pos), and as tall as the
                // measured label.
                DrawString(text, formatInfo.CharacterFormat
                           , paragraph.ParagraphFormat
                           , new RectangleF(xPosition, yPosition, Math.Abs(pos), szText.Height), Math.Abs(pos), ltWidget);
            }
            // A leader is drawn only when the list's tab stop exists and has a leader other than
            // NoLeader.
            if (formatInfo.ListTabStop != null && formatInfo.ListTabStop.TabLeader != TabLeader.NoLeader)
            {
                // The width passed is the part of the label right of its tab start: with ListTab
                // 36 and label width 10 this is 10 for left, 5 for center and 0 for right
                // alignment.
                DrawListTabLeader(paragraph, formatInfo, formatInfo.ListTab + szText.Width + pos, ltWidget.ChildWidgets[0].Bounds.X, yPosition);
            }
        }

        /// <summary>
        /// Draw Tab Leader for List.
        /// </summary>
        /// <param name="paragraph">Collection of text range to draw.</param>
        /// <param name="paragraphInfo">The layout formatting information of the paragraph.</param>
        /// <param name="listWidth">List Width</param>
        /// <param name="xPosition">X Position</param>
        /// <param name="yPosition">Y Position</param>
        private void DrawListTabLeader(WParagraph paragraph, ParagraphLayoutInfo paragraphInfo, float listWidth, float xPosition, float yPosition)
        {
            // An empty leader character means an unsupported leader style, and nothing is drawn.
            string tabLeaderText = GetTabLeader(paragraphInfo);
            if (tabLeaderText != string.Empty)
            {
                // get the size of the tab leader text
                SizeF si = MeasureString(tabLeaderText, paragraphInfo.ListFont.GetFont(paragraph.Document), null,
                    paragraphInfo.CharacterFormat, true, false);
                float tabLeaderWidth = si.Width;

                // The label width is rounded up to whole leader characters and taken off the list
                // tab. For example, ListTab 36, listWidth 10 and a 3-wide dot give ceil(3.33)=4
                // dots, 12 points, and a start offset of 24.
                float tabLeaderStartPosition = paragraphInfo.ListTab - (float)Math.Ceiling(listWidth / tabLeaderWidth) * tabLeaderWidth;

                // Prepare the text tab leader text.
                int totalTabLeaderCount = (int)Math.Floor(tabLeaderStartPosition / tabLeaderWidth);
                string tabLeader = string.Empty;
                // The count is the number of whole characters that fit in the offset; with an
                // offset of 24 and width 3 that is 8 dots. A zero or negative offset leaves the
                // string empty.
                for (int index = 0; index < totalTabLeaderCount; index++)
                {
                    tabLeader += tabLeaderText;
                }

                // Measure the total tab leader string size.
                SizeF szText = MeasureString(tabLeader, paragraphInfo.ListFont.GetFont(paragraph.Document), null,
                    paragraphInfo.CharacterFormat, true, false);
                // The leader ends at the first line's left edge and starts the computed offset
                // before it. No layouted widget is passed for this draw.
                DrawString(tabLeader, paragraphInfo.CharacterFormat, paragraph.ParagraphFormat, new RectangleF(xPosition - tabLeaderStartPosition, yPosition, szText.Width, szText.Height), szText.Width, null);
            }
        }

        /// <summary>
        /// Get the tab leader text.
        /// </summary>
        /// <param name="paragraphInfo">The layout formatting information of the paragraph.</param>
        /// <returns>Tab Leader Text</returns>
        private string GetTabLeader(ParagraphLayoutInfo paragraphInfo)
        {
            // Only dots, underscores and hyphens map to a character. Any other leader value
            // returns the empty string.
            string tabLeader = string.Empty;

            switch (paragraphInfo.ListTabStop.TabLeader)
            {
                case TabLeader.Dots:
                    tabLeader = ".";
                    break;
                case TabLeader.Underscore:
                    tabLeader = "_";
                    break;
                case TabLeader.Hyphens:
                    tabLeader = "-";
                    break;
            }
            return tabLeader;
        }

        /// <summary>
        /// Gets the ascent value for eqfield
        /// </summary>
        /// <param name="field">WField</param>
        /// <returns>Ascent value for EQField </returns>
        public float GetAscentValueForEQField(WField field)
        {
            // The default ascent comes from the field's font. It is replaced by the negated top of
            // the field's laid-out equation when the field is in EquationFields.
            WCharacterFormat charFormat = field.GetCharacterFormatValue();
            float ascent = this.GetAscent(charFormat.Font);
            // The first entry whose field is this exact instance wins. Later duplicates are not
            // checked.
            for (int i = 0; i < EquationFields.Count; i++)
            {
                if (EquationFields[i].EQFieldEntity == field)
                {
                    ascent = -EquationFields[i].LayouttedEQField.Bounds.Y;
                    break;
                }
            }
            return ascent;
        }

        /// <summary>
        ///  get left postion of the EQfield.
        /// </summary>
        /// <param name="ltWidget">LayoutWidget</param>
        /// <returns>Float value</returns>
        internal float IsLineContainsEQfield(LayoutedWidget ltWidget)
        {
            // Only the first equation field on the line is used. float.MinValue is the result when
            // the line has none.
            for (int i=0; i < ltWidget.ChildWidgets.Count;i++)
            {
                LayoutedWidget lWidget = ltWidget.ChildWidgets[i];
                if (lWidget.Widget is WField && (lWidget.Widget as WField).FieldType == FieldType.FieldEquation)
                {
                    WCharacterFormat charFormat = (lWidget.Widget as WField).GetCharFormat();
                    // The height of a single space minus the font ascent gives the space below the
                    // baseline for this format.
                    float fieldheightValue = MeasureString(" ", charFormat.Font, null, charFormat, false).Height;
                    float ascentValue = fieldheightValue - GetAscent(charFormat.Font);
                    // The result is the widget's height less the equation's ascent and that
                    // below-baseline part.
                    return ltWidget.ChildWidgets[i].Bounds.Height - (GetAscentValueForEQField(lWidget.Widget as WField) + ascentValue);
                }
            }
            return float.MinValue;
        }
        /// <summary>
        /// To check the whether the paragraph is empty.
        /// </summary>
        /// <param name="para">Paragraph</param>
        /// <returns>Return the true|false</returns>
        internal bool IsEmptyParagraph(WParagraph para)
        {
            bool result = false;
            // A null paragraph, or one with text or any items, gives false.
            if (para != null && para.Text == "" && para.Items.Count == 0)
                result = true;
            return result;
        }

        /// <summary>
        /// Draws the absolute tab.
        /// </summary>
        /// <param name="absoluteTab">Instance of <see cref="WAbsoluteTab"/></param>
        /// <param name="ltWidget">LayoutedWidget</param>
        internal void DrawAbsoluteTab(WAbsoluteTab absoluteTab, LayoutedWidget ltWidget)
        {
            float x = ltWidget.Bounds.Left;
            float y = ltWidget.Bounds.Top;
            float height = ltWidget.Bounds.Height;
            // A copy of the shared StringFormt is used, so setting the right-to-left flag does not
            // change the shared format.
            StringFormat strFormt = new StringFormat(StringFormt);
            if (absoluteTab.CharacterFormat.Bidi)
                strFormt.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            else
                strFormt.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;

            // Without a leader the tab is drawn as an empty string. Its rectangle still spans the
            // measured width plus SubWidth.
            String text = string.Empty;

            //Check the tab item width is to be updated and the tab is custom tab.
            TabsLayoutInfo tabTemp = absoluteTab.m_layoutInfo as TabsLayoutInfo;
            // Leader text is built only when layout info is tab info and the tab has an alignment.
            if (tabTemp != null && absoluteTab.Alignment != AbsoluteTabAlignment.None)
            {
                //Calculates the text width of tab with alignment.
                this.UpdateAbsoluteTabLeader(absoluteTab, ltWidget, ref text);
            }

            SizeF size = this.MeasureString(text, absoluteTab.CharacterFormat.Font, strFormt);

            //Call the string draw
            RectangleF rect = new RectangleF(x, y, size.Width + ltWidget.SubWidth, height);
            // The widget's full width is passed to DrawString along with the rectangle.
            this.DrawString(text, absoluteTab.CharacterFormat, absoluteTab.GetOwnerParagraphValue().ParagraphFormat, rect, ltWidget.Bounds.Width, ltWidget);
        }

        /// <summary>
        /// Update the Tab leader for absolute tab based on alignment.
        /// </summary>
        /// <param name="absoluteTab">Instance of <see cref="WAbsoluteTab"/></param>
        /// <param name="ltWidget">LayoutedWidgets</param>
        /// <param name="text">Tab Leader Text</param>
        private void UpdateAbsoluteTabLeader(WAbsoluteTab absoluteTab, LayoutedWidget ltWidget, ref string text)
        {
            // text is reset first, so any value from the caller is discarded before filling.
            TabsLayoutInfo elem = absoluteTab.m_layoutInfo as TabsLayoutInfo;
            text = string.Empty;
            StringFormat strFormt = new StringFormat(StringFormt);
            WCharacterFormat charFormat = absoluteTab.CharacterFormat;
            if (charFormat.Bidi)
                strFormt.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            else strFormt.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
            WTextRange txtRange = new WTextRange((IWordDocument)absoluteTab.Document);
            txtRange.ApplyCharacterFormat(charFormat);
            // Underlined or struck-out tabs get the space fill first, so the decoration is drawn
            // across the tab's width. The leader fill below also receives text by reference.
            if (charFormat.Font.Underline || charFormat.Font.Strikeout)
            {
                this.FillSpace(absoluteTab.m_layoutInfo.Font.GetFont(absoluteTab.Document), ltWidget, strFormt, ref text);
            }
            // The leader kind comes from the tab layout info, not from the character format. Any
            // other leader adds no leader characters.
            switch (elem.CurrTabLeader)
            {
                case TabLeader.Dots:
                    this.FillDots(absoluteTab.m_layoutInfo.Font.GetFont(absoluteTab.Document), ltWidget, charFormat, strFormt, ref text);
                    break;
                case TabLeader.Underscore:
                    this.FillSingle(absoluteTab.m_layoutInfo.Font.GetFont(absoluteTab.Document), ltWidget, charFormat, strFormt, ref text);
                    break;
                case TabLeader.Hyphens:
                    this.FillHyphens(absoluteTab.m_layoutInfo.Font.GetFont(absoluteTab.Document), ltWidget, charFormat, strFormt, ref text);
                    break;
            }
        }

        /// <summary>
        /// Draw the Separator
        /// </summary>
        /// <param name="txtRange"> Textrange</param>
        /// <param name="ltWidget"> Layouted Widget</param>
        internal void DrawSeparator(WTextRange txtRange, LayoutedWidget ltWidget)
        {
            //Draw Separator line
            PdfPen pen = new PdfPen(new PdfColor(Color.Black), 0.5f);
            // The separator is a 0.5-point black horizontal line across the widget's full width,
            // at half its height.
            PDFGraphics.DrawLine(pen, new PointF(ltWidget.Bounds.X, (ltWidget.Bounds.Y + (ltWidget.Bounds.Height / 2))), new PointF(ltWidget.Bounds.Right, (ltWidget.Bounds.Y + (ltWidget.Bounds.Height / 2))));
        }

        /// <summary>
        /// Draws the editable text range.
        /// </summary>
        /// <param name="txtRange">TextRange to be drawn.</param>
        /// <param name="ltWidget">LayoutedWidget</param>
        internal void DrawEditableTextRange(WTextRange txtRange, LayoutedWidget ltWidget)
        {
            // The form field is found through the stored m_editableTextFormTextRange: its previous
            // sibling is the field mark whose parent field is the text form field.
            WTextFormField formField = ((m_editableTextFormTextRange.PreviousSibling as WFieldMark).ParentField as WTextFormField);

            PdfTextBoxField textField = new PdfTextBoxField(PDFGraphics.Page, formField.Name);
            textField.Text = ((m_editableTextFormTextRange.PreviousSibling as WFieldMark).ParentField as WTextFormField).Text;
            // Text and highlight colors come from the range's character format and fall back to
            // the form field's format when the range's color is empty.
            textField.ForeColor = m_editableTextFormTextRange.CharacterFormat.TextColor.IsEmpty ? formField.CharacterFormat.TextColor : m_editableTextFormTextRange.CharacterFormat.TextColor;
            textField.Font = new PdfTrueTypeFont(m_editableTextFormTextRange.CharacterFormat.Font, m_editableTextFormTextRange.CharacterFormat.FontSize);
            // The field is placed at the stored m_editableTextFormBounds, not at the widget's
            // bounds.
            textField.Bounds = new RectangleF(m_editableTextFormBounds.X, m_editableTextFormBounds.Y, m_editableTextFormBounds.Width, m_editableTextFormBounds.Height);
            textField.BackColor = m_editableTextFormTextRange.CharacterFormat.HighlightColor.IsEmpty ? formField.CharacterFormat.HighlightColor : m_editableTextFormTextRange.CharacterFormat.HighlightColor;
            // An empty border color is used for the field's border.
            textField.BorderColor = Color.Empty;
            textField.DefaultValue = ((m_editableTextFormTextRange.PreviousSibling as WFieldMark).ParentField as WTextFormField).DefaultText;
            textField.MaxLength = ((m_editableTextFormTextRange.PreviousSibling as WFieldMark).ParentField as WTextFormField).MaximumLength;
            // A disabled form field becomes an invisible PDF field.
            textField.Visible = ((m_editableTextFormTextRange.PreviousSibling as WFieldMark).ParentField as WTextFormField).Enabled;

            // With AutoTag on, the field is tagged as a Form structure element for tagged PDF
            // output.
            if (AutoTag)
                textField.PdfTag = new PdfStructureElement(PdfTagType.Form);

            ((this.PDFGraphics.Page as PdfPage).Document.Form.Fields as PdfFormFieldCollection).Add(textField);            
        }

        /// <summary>
        /// The method to draw a TextRange.
        /// </summary>
        /// <param name="txtRange">TextRange to be drawned.</param>
        /// <param name="ltWidget">LayoutedWidget.</param>
        internal void DrawTextRange(WTextRange txtRange, LayoutedWidget ltWidget, string text)
        {
            if (text == '\u0003'.ToString() || text == '\u0004'.ToString())
            {
                DrawSeparator(txtRange, ltWidget);
                return;
            }

            // This range becomes the current one, and IsOwnerParagraphContainBookMarkEnd searches
            // from it.
            currTextRange = txtRange;

            //Bound
            float x = ltWidget.Bounds.Left;
            float y = ltWidget.Bounds.Top;
            float width = ltWidget.Bounds.Width;
            float height = ltWidget.Bounds.Height;
            StringFormat strFormt = new StringFormat(StringFormt);

            if (txtRange.CharacterFormat.Bidi)
                strFormt.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            else
                strFormt.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;

             //Check the tab item width is to be updated and the tab is custom tab.
            TabsLayoutInfo tabTemp = txtRange.m_layoutInfo as TabsLayoutInfo;
            // For a tab range, the leader text replaces the drawn text unless the tab width was
            // already set from the indent. In both cases the range's stored text becomes a tab
            // character.
            if (tabTemp != null)
            {
                if(!tabTemp.IsTabWidthUpdatedBasedOnIndent)
                    //Replace the text range with tab leader text.
                    this.UpdateTabLeader(txtRange, ltWidget, ref text);
                //Update the actual text value also
                txtRange.Text = ControlChar.Tab;
            }
            // The laid-out size is used by default. It is kept only on the trailing-text branch
            // below.
            SizeF size = new SizeF(ltWidget.Widget.LayoutInfo.Size);
            if (text == '\u0002'.ToString() && txtRange.GetOwnerParagraphValue().OwnerTextBody.Owner is WFootnote)
                text = ((txtRange.GetOwnerParagraphValue().OwnerTextBody.Owner as WFootnote).m_layoutInfo as FootnoteLayoutInfo).FootnoteID;
            // When the text is the paragraph's last item, matches the whole range and is not
            // blank, trailing spaces are trimmed and the laid-out size is kept. Any other case
            // measures the text again.
            if (txtRange.Owner is WParagraph && txtRange.Text == text && txtRange.GetIndexInOwnerCollection() == (txtRange as ParagraphItem).OwnerParagraph.Items.Count - 1 && txtRange.Text.Trim() != string.Empty)
            {
                text = text.TrimEnd();
            }
            else
            {
                //Calculate the size of the string
                size = MeasureTextRange(txtRange, text);
            }
            //Draw the text
            RectangleF rect = new RectangleF(x, y, size.Width + ltWidget.SubWidth, height);

            // paraFormat stays null when the range is not directly in a paragraph.
            WParagraphFormat paraFormat = null;
            if (txtRange.Owner is WParagraph)
            {
                paraFormat = (txtRange as ParagraphItem).OwnerParagraph.ParagraphFormat;
            }

            //Text Formatting
            WCharacterFormat charFormat = txtRange.CharacterFormat;
            SolidBrush brush = new SolidBrush(charFormat.TextColor);
            // Justified and distributed lines are drawn by stretching. The last line of a
            // justified paragraph is drawn normally, but distributed lines are always stretched.
            bool textFullFilled = ltWidget.HorizontalAlign == HAlignment.distributed || ltWidget.HorizontalAlign == HAlignment.justify;

            // Normal drawing also requires that IsOwnerParagraphEmpty is false for the text. When
            // it is true on a non-stretched line, nothing is drawn.
            if ((!textFullFilled || ltWidget.IsLastLine) && ltWidget.HorizontalAlign != HAlignment.distributed && !IsOwnerParagraphEmpty(text))
            {
                DrawString(text, charFormat, paraFormat, rect, ltWidget.Bounds.Width, ltWidget);
            }
            else if (textFullFilled)
            {
                // A stretched range followed by a tab on the same line (the range itself included)
                // is drawn unstretched, so that tab positions still line up.
                if (IsTextRangeFollowWithTab(ltWidget))
                {
                    DrawString(text, charFormat, paraFormat,
                               rect, ltWidget.Bounds.Width, ltWidget);
                }
                else
                {
                    DrawJustifiedLine(text, charFormat, paraFormat, rect, ltWidget);
                }
            }


            // Each range inside an active hyperlink adds its bounds as a link area. The hyperlink
            // is cleared when the next sibling is a field end mark, so later ranges are not
            // linked.
            if (currHyperlink != null)
            {
                //Updates the hyperlink position.
                AddHyperLink(currHyperlink, ltWidget.Bounds);
                if (txtRange.NextSibling is WFieldMark &&
                    (txtRange.NextSibling as WFieldMark).Type == FieldMarkType.FieldEnd)
                    this.currHyperlink = null;
            }
        }
        /// <summary>
        /// Update bookmark bound when targeting bookmark
        /// </summary>
        /// <param name="ent">Entity object</param>
        /// <param name="ltWidget">Laid out widget</param>
        internal void UpdateBookmarkTargetPosition(Entity ent, LayoutedWidget ltWidget)
        {
            // Only an entity directly after a BookmarkStart is a target. Every entry with that
            // bookmark name, across all dictionaries, gets these bounds and the current page
            // number.
            if (ent.PreviousSibling is BookmarkStart)
            {
                BookmarkStart bkStart = ent.PreviousSibling as BookmarkStart;
                for (int i = 0; i < BookmarkHyperlinksList.Count; i++)
                {
                    foreach (KeyValuePair<string, BookmarkHyperlink> keyPair in BookmarkHyperlinksList[i])
                    {
                        if (keyPair.Key == bkStart.Name)
                        {
                            keyPair.Value.TargetBounds = ltWidget.Bounds;
                            keyPair.Value.TargetPageNumber = PageNumber;
                            UpdateTOCLevel((ent as ParagraphItem).OwnerParagraph, keyPair.Value);
                        }
                    }
                }
            }
        }

        internal void CreateBookmarkRerefeceLink(Entity ent, LayoutedWidget ltWidget)
        {
            // While a bookmark reference is active, each drawn entity adds its bounds as a
            // cross-reference area.
            if (this.CurrentBookmarkName != null && this.CurrentBookmarkName != null)
            {
                this.AddBookmarkCrossRef(ltWidget.Bounds);
                // The state is cleared only at the end mark of the current reference field. An end
                // mark of a nested or other field keeps the link going.
                if (ent.NextSibling is WFieldMark && (ent.NextSibling as WFieldMark).Type == FieldMarkType.FieldEnd && (ent.NextSibling as WFieldMark) == this.CurrentRefField.FieldEnd)
                {
                    this.CurrentBookmarkName = null;
                    this.CurrentRefField = null;
                }
            }
        }

        /// <summary>
        /// To check the whether paragraph contains BookmarkEnd.
        /// </summary>
        /// <param name="bk_Name">Bookmark name</param>
        /// <returns>Return true|false</returns>
        private bool IsOwnerParagraphContainBookMarkEnd(string bk_Name)
        {
            // This depends on currTextRange set by DrawTextRange. The search starts just after
            // that range, and starts at the first entity when the range is not found, since
            // IndexOf then gives -1.
            WParagraph para = currTextRange.GetOwnerParagraphValue();
            int i = para.ChildEntities.IndexOf(this.currTextRange) + 1;
            for (; i < para.ChildEntities.Count; i++)
            {
                if (para.ChildEntities[i] is BookmarkEnd && (para.ChildEntities[i] as BookmarkEnd).Name == bk_Name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// check the text range follows with tab
        /// </summary>
        /// <param name="ltWidget">LayoutWidget</param>
        /// <returns>Return true|false</returns>
        private bool IsTextRangeFollowWithTab(LayoutedWidget ltWidget)
        {
            // The scan includes the widget itself and runs to the end of the line. A widget not
            // found in its owner's children gives false.
            int index = ltWidget.Owner.ChildWidgets.IndexOf(ltWidget);
            if (index >= 0)
            {
                for (int i = index; i < ltWidget.Owner.ChildWidgets.Count; i++)
                {
                    if (ltWidget.Owner.ChildWidgets[i].Widget.LayoutInfo is TabsLayoutInfo)
                        return true;
                }
            }
            return false;
        }

        #endregion
    }
}
