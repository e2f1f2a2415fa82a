/*
 * Turns laid-out Word content into PDF output on the shared PDFGraphics surface. Drop-down form
 * fields become editable PDF combo boxes. EQ field trees are moved by offsets or lifted so their
 * top sits on a given Y, and a failed field gets an error placeholder. Small-caps text is split
 * into full-size and reduced-size runs. Spaced text is drawn one character at a time. Further
 * helpers decide whether a line falls outside its cell, shape, text box or column, and resolve
 * fonts from m_privateFontStream and PrivateFonts. The clipping checks and the DIN offset in
 * drawing read currParagraph, so it must be set for the paragraph being drawn before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;

using Syncfusion.Layouting;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.OfficeChart;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Pdf.Interactive;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region internal methods

        /// <summary>
        /// Widens the widget's laid-out bounds by a fixed 15 points before building the combo box,
        /// and writes the wider rectangle back into ltWidget so later users see it too. The field
        /// is added to the form of the page's document, so PDFGraphics.Page must be a PdfPage;
        /// otherwise the as-cast yields null and reading Document throws.
        /// </summary>
        internal void DrawEditableDropDown(WDropDownFormField dropDownFormField, LayoutedWidget ltWidget)
        {
            // A field with a null or empty name gets a fixed name before the PDF field is created
            // with it; this also renames the source form field.
            if (string.IsNullOrEmpty(dropDownFormField.Name))
                // Fix for the Bug 27669: Invalid PDF file after HTML to PDF conversion.
                dropDownFormField.Name = "dropdownformfield";
            // Example: a widget 40 points wide at (10, 20) becomes 55 points wide, while X, Y and
            // Height are kept.
            float widthToIncrease = 15; 
            widthToIncrease = widthToIncrease + ltWidget.Bounds.Width;
            ltWidget.Bounds = new RectangleF(new PointF(ltWidget.Bounds.X, ltWidget.Bounds.Y), new SizeF(widthToIncrease, ltWidget.Bounds.Height));
            PdfComboBoxField comboBoxField = new PdfComboBoxField(PDFGraphics.Page, dropDownFormField.Name);
            comboBoxField.Editable = true;
            comboBoxField.Bounds = ltWidget.Bounds;
            comboBoxField.ToolTip = dropDownFormField.StatusBarHelp;
            comboBoxField.BorderColor = PdfColor.Empty;
            // Visibility follows the source Enabled flag, so a disabled drop-down produces a
            // hidden field.
            comboBoxField.Visible = dropDownFormField.Enabled;

            PdfTrueTypeFont ft = new PdfTrueTypeFont(dropDownFormField.CharacterFormat.Font);
            comboBoxField.Font = ft;

            // Each drop-down item is added with its text used both as the displayed text and as
            // the export value.
            for (int itemIndex = 0; itemIndex < dropDownFormField.DropDownItems.Count; itemIndex++)
            {
                comboBoxField.Items.Add(new PdfListFieldItem(dropDownFormField.DropDownItems[itemIndex].Text, dropDownFormField.DropDownItems[itemIndex].Text));
            }

            // Both the index and the value are copied from the source field, with the value set
            // after the index.
            comboBoxField.SelectedIndex = dropDownFormField.DropDownSelectedIndex;
            comboBoxField.SelectedValue = dropDownFormField.DropDownValue;

            // To handle accessibility.
            if (this.AutoTag)
                comboBoxField.PdfTag = new PdfStructureElement(PdfTagType.Form);

            (PDFGraphics.Page as PdfPage).Document.Form.Fields.Add(comboBoxField);
        }

        #region EqField support

        /// <summary>
        /// GetTopMostY starts from yPosition and only lowers it, so alignment is zero or positive.
        /// Example: yPosition 100 and a child text at Y 88 give alignment 12, and the whole tree
        /// moves down 12 so its top lands on yPosition. The X offset is applied only when alignment
        /// is nonzero.
        /// </summary>
        private void AlignEqFieldSwitches(LayoutedEQFields ltEQField, float xPosition, float yPosition)
        {
            //The default Y position of the EQ Fields is the base line with respect to the result.
            //The value of y position differs for Switches with other Fields.
            //For Example ASCII, Big Operator and FRACTION Have different Y position
            //Here, align the height of the Field and shifting the Y position.
            float alignment = yPosition - GetTopMostY(ltEQField, yPosition);
            if (alignment != 0f)
                ShiftEqFieldXYPosition(ltEQField, xPosition, alignment);
        }

        /// <summary>
        /// Shifts the position of EQ fields.
        /// </summary>
        internal void ShiftEqFieldXYPosition(LayoutedEQFields ltEQField, float xPosition, float yPosition)
        {

            // Type order matters: text and line fields are leaves and are matched before the
            // general branch, so their children are never visited. Any other non-null field moves
            // its own bounds and then each child recursively. A null field is ignored.
            if (ltEQField is TextEQField)
            {
                //Shift the position of rectangle.
                RectangleF rect = (ltEQField as TextEQField).Bounds;
                (ltEQField as TextEQField).Bounds = new RectangleF(rect.X + xPosition, rect.Y + yPosition, rect.Width, rect.Height);
            }
            else if (ltEQField is LineEQField)
            {
                //Shift the position of points.
                PointF p1 = (ltEQField as LineEQField).Point1;
                // Both end points and the bounds move by the same offset, so the drawn line and
                // its bounds stay together.
                PointF p2 = (ltEQField as LineEQField).Point2;
                (ltEQField as LineEQField).Point1 = new PointF(p1.X + xPosition, p1.Y + yPosition);
                (ltEQField as LineEQField).Point2 = new PointF(p2.X + xPosition, p2.Y + yPosition);

                //Shift the position of rectangle.
                RectangleF rect = (ltEQField as LineEQField).Bounds;
                (ltEQField as LineEQField).Bounds = new RectangleF(rect.X + xPosition, rect.Y + yPosition, rect.Width, rect.Height);
            }
            else if (ltEQField != null)
            {
                ltEQField.Bounds = new RectangleF(ltEQField.Bounds.X + xPosition, ltEQField.Bounds.Y + yPosition, ltEQField.Bounds.Width, ltEQField.Bounds.Height);
                // Each child receives the same absolute offset rather than one relative to its
                // parent, so the whole subtree moves rigidly.
                for (int i = 0; i < ltEQField.ChildEQFileds.Count; i++)
                {
                    ShiftEqFieldXYPosition(ltEQField.ChildEQFileds[i], xPosition, yPosition);
                }
            }
            }
        

        /// <summary>
        /// Generates the error field code text if failed to generate the EQ field code text.
        /// </summary>
        public void GenerateErrorFieldCode(LayoutedEQFields ltEQFiled, float xPosition, float yPosition, WCharacterFormat charFormat)
        {
            // Builds a bold 11-point text field from a fixed font name and sizes its bounds by
            // measuring the text. The field is added as a child of ltEQFiled, and the parent's
            // bounds are replaced by the error bounds. Children that were already present stay in
            // the list.
            TextEQField errorField = new TextEQField();
            errorField.Text = "Error!";
            errorField.Font = charFormat.Document.FontSettings.GetFont("Calibri", 11f, FontStyle.Bold);
            errorField.Bounds = new RectangleF(new PointF(xPosition, yPosition), MeasureString(errorField.Text, errorField.Font, null, charFormat, false));
            float topAdustment = GetAscent(errorField.Font);
            // Lifting by the ascent makes yPosition act as the text baseline. Example: an ascent
            // of 9 at y 50 puts the top at 41.
            ShiftEqFieldYPosition(errorField, -topAdustment);
            ltEQFiled.ChildEQFileds.Add(errorField);
            ltEQFiled.Bounds = errorField.Bounds;
        }
        /// <summary>
        /// Shifts the EQ field values.
        /// </summary>
        public void ShiftEqFieldYPosition(LayoutedEQFields LayoutedEQFields, float yPosition)
        {
            // Works like ShiftEqFieldXYPosition but moves along Y only, using the same leaf-first
            // dispatch and recursion.
            if (LayoutedEQFields is TextEQField)
            {
                TextEQField textEqField = LayoutedEQFields as TextEQField;
                textEqField.Bounds = new RectangleF(textEqField.Bounds.X, textEqField.Bounds.Y + yPosition, textEqField.Bounds.Width, textEqField.Bounds.Height);
            }
            else if (LayoutedEQFields is LineEQField)
            {
                LineEQField lineEqField = LayoutedEQFields as LineEQField;
                lineEqField.Point1 = new PointF(lineEqField.Point1.X, lineEqField.Point1.Y + yPosition);
                lineEqField.Point2 = new PointF(lineEqField.Point2.X, lineEqField.Point2.Y + yPosition);
                lineEqField.Bounds = new RectangleF(lineEqField.Bounds.X, lineEqField.Bounds.Y + yPosition, lineEqField.Bounds.Width, lineEqField.Bounds.Height);
            }
            else if (LayoutedEQFields != null)
            {
                LayoutedEQFields.Bounds = new RectangleF(LayoutedEQFields.Bounds.X, LayoutedEQFields.Bounds.Y + yPosition, LayoutedEQFields.Bounds.Width, LayoutedEQFields.Bounds.Height);
                for (int i = 0; i < LayoutedEQFields.ChildEQFileds.Count; i++)
                {
                    ShiftEqFieldYPosition(LayoutedEQFields.ChildEQFileds[i], yPosition);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the smaller of minY and the smallest top found in the tree. Lines are judged by
        /// Point1.Y only, and a null field returns minY unchanged. Example: minY 100, a text child
        /// at Y 92 and a line with Point1.Y 95 give 92.
        /// </summary>
        internal float GetTopMostY(LayoutedEQFields ltEQField, float minY)
        {
            if (ltEQField is TextEQField)
            {
                if (ltEQField.Bounds.Y < minY)
                    minY = ltEQField.Bounds.Y;
            }
            else if (ltEQField is LineEQField)
            {
                if ((ltEQField as LineEQField).Point1.Y < minY)
                    minY = (ltEQField as LineEQField).Point1.Y;
            }
            else if (ltEQField != null)
            {
                if (ltEQField.Bounds.Y < minY)
                    minY = ltEQField.Bounds.Y;
                foreach (LayoutedEQFields lteqf in ltEQField.ChildEQFileds)
                {
                    float lminY = GetTopMostY(lteqf, minY);
                    if (lminY < minY)
                        minY = lminY;
                }
            }
                return minY;
        }

        /// <summary>
        /// The style-specific key, such as "Arial_Bold", is tried before the plain font name. The
        /// method returns null when neither key has a stream or the stream cannot be read. It reads
        /// m_privateFontStream without a null check, so callers test that first.
        /// </summary>
        private PdfFont CreatePdfFont(string styleName, string fontName, float size, PdfFontStyle style)
        {
            Stream fontStream = null;
            if (m_privateFontStream.ContainsKey(styleName))
                fontStream = m_privateFontStream[styleName];
            else if (m_privateFontStream.ContainsKey(fontName))
                fontStream = m_privateFontStream[fontName];

            if (fontStream != null && fontStream.CanRead)
            {
                // The stream is rewound because the same stored stream is reused for every font
                // created from it, and an earlier read leaves its position at the end.
                fontStream.Position = 0;
                return new PdfTrueTypeFont(fontStream, size, true, style);
            }
            return null;
        }

        /// <summary>
        /// The result is appended to the font name with an underscore to form the lookup key into
        /// m_privateFontStream. Bold and italic together give "BoldItalic", and a format with
        /// neither gives "Regular".
        /// </summary>
        private string GetEmbedFontStyle(WCharacterFormat format)
        {
            if (format.Bold && format.Italic)
                return "BoldItalic";
            else if (format.Bold)
                return "Bold";
            else if (format.Italic)
                return "Italic";

            return "Regular";
        }

        // When the font name returned by platform (OS) API provider is different from the true one, 
        // (The name of SunnyBrook font, which is included in the PrivateFontCollection,
        // is returned as "Times New Roman PS MT") we need to take a few steps to recover
        // the true style name to draw characters and obtain font-related settings successfully.
        private Font GetPrivateFont(string fontName, float fontsize, FontStyle style)
        {
            // FontNames maps the name reported by the platform to the real family name before the
            // private families are searched case-insensitively. When no family matches, the font
            // is created from the name through the system font constructor.
            if (FontNames.ContainsKey(fontName))
                fontName = FontNames[fontName];

            foreach (FontFamily ff in PrivateFonts.Families)
            {
                if (ff.Name.Equals(fontName, StringComparison.OrdinalIgnoreCase))
                    return new Font(ff, fontsize, style);
            }
            return new Font(fontName, fontsize, style);
        }

        /// <summary>
        /// The search starts at the parent, so the widget passed in is never tested itself. Returns
        /// the nearest WTextBox ancestor, or null when the owner chain ends first.
        /// </summary>
        private LayoutedWidget GetTextBoxWidget(LayoutedWidget ltWidget)
        {
            LayoutedWidget ltTextBoxWidget = null;
            while (ltWidget != null)
            {
                ltWidget = ltWidget.Owner;
                if (ltWidget != null && ltWidget.Widget is WTextBox)
                {
                    ltTextBoxWidget = ltWidget;
                    break;
                }
            }

            return ltTextBoxWidget;
        }
        // Reverse each characters in the text values
        private void ReverseString(ref string text)
        {

            // Reverses UTF-16 code units one by one, so "abc" becomes "cba".
            char[] charArray = text.ToCharArray();
            string reversedString = String.Empty;
            for (int i = charArray.Length - 1; i > -1; i--)
            {
                reversedString += charArray[i];
            }
            text = reversedString;
        }

        /// <summary>
        /// Draws the text as alternating runs. Uppercase letters and non-letters are drawn at full
        /// size. Lowercase letters and spaces are uppercased and drawn with a reduced font, lowered
        /// so their baseline matches. Each run starts where the previous run's measured width
        /// ended.
        /// </summary>
        private void DrawSmallCapString(string text, WCharacterFormat charFormat, RectangleF bounds, Font font, StringFormat format, Brush textBrush,bool isCharacterSpacing)
        {
            // The reduced font is 80% of the size, but falls to 2 when 80% would be 3 or less.
            // Example: 12 points gives 9.6, and 3.5 points gives 2.8, which becomes 2.
            Font smallfont = charFormat.Document.FontSettings.GetFont(font.Name, font.Size * 0.8 > 3 ? (float)(font.Size * 0.8) : 2, font.Style);
           

            float texPos = 0;
            SizeF size = SizeF.Empty;
            float fontascent = GetAscent(font);
            // Both ascents are capped at the bounds height, so the downward offset fontascent -
            // ascent cannot exceed the line height.
            fontascent = fontascent > bounds.Height ? bounds.Height : fontascent;
            float ascent = GetAscent(smallfont);
            ascent = ascent > bounds.Height ? bounds.Height : ascent;
            string capitalsText = string.Empty;
            string smallCapsText = string.Empty;
            List<char> storeChar = new List<char>();
            List<string> storeText = new List<string>();
            // Done this to avoid child widget into porgaraph widget overlapping issue.
            float fontAscentDiff = 0.0f;
            // When the paragraph contains the named font, the text uses it and this is not a list
            // character, all runs drop by 20% of the bounds height.
            if (!this.IsListCharacter && charFormat.FontName == "DIN Offc" && this.currParagraph != null && this.currParagraph.IsContainDinOffcFont())
            {
                fontAscentDiff = bounds.Height * 0.2f;
            }

            char st;

            foreach (char temp in text)
            {
                // Classification example: "Hello World" gives "H" as capitals, "ello " as small,
                // "W" as capitals and "orld" as small. Spaces join small runs; digits and
                // punctuation stay full size.
                if (Char.IsUpper(temp) || !Char.IsLetter(temp) && !temp.Equals(ControlChar.SpaceChar))
                {
                    // Switching class flushes the pending run of the other class. storeChar
                    // records 'c' or 's' and storeText holds the matching run at the same index.
                    if (smallCapsText.Length != 0)
                    {
                        storeChar.Add('s');
                        storeText.Add(smallCapsText.ToUpper());
                        smallCapsText = string.Empty;
                    }
                    st = Convert.ToChar(temp);
                    capitalsText += st.ToString();
                }
                else
                {
                    if (capitalsText.Length != 0)
                    {
                        storeChar.Add('c');
                        storeText.Add(capitalsText);
                        capitalsText = string.Empty;
                    }
                    st = Convert.ToChar(temp);
                    smallCapsText += st.ToString();

                }
            }
            // Any switch flushes the other buffer, so at most one buffer is non-empty here and the
            // if/else flushes whatever remains.
            if (smallCapsText.Length != 0)
            {
                storeChar.Add('s');
                storeText.Add(smallCapsText.ToUpper());
                smallCapsText = string.Empty;
            }
            else if (capitalsText.Length != 0)
            {
                storeChar.Add('c');
                storeText.Add(capitalsText);
                capitalsText = string.Empty;
            }
            for (int i = 0; i < storeChar.Count; i++)
            {
                if (storeChar[i] == 'c')
                {
                    // Capital runs are measured with the full font. The drawing font is swapped
                    // for a sub- or superscript size when needed, and for a private font when the
                    // resolved name differs from the format's font name and a private stream
                    // exists for it.
                    size = MeasureString(storeText[i], font, format, charFormat, false, true);
                    Font drawFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ? charFormat.Document.FontSettings.GetFont(font.Name, GetSubSuperScriptFontSize(font), font.Style) : font;
                    if (!charFormat.FontName.Equals(drawFont.Name, StringComparison.OrdinalIgnoreCase)
                        && m_privateFontStream != null && m_privateFontStream.ContainsKey(charFormat.FontName))
                        drawFont = GetPrivateFont(charFormat.FontName, drawFont.Size, drawFont.Style);
                    // With character spacing, the run's measured width becomes the box that
                    // DrawStringBasedOnCharSpacing spreads the characters across.
                    if (isCharacterSpacing)
                    {
                        DrawStringBasedOnCharSpacing(drawFont, textBrush, new RectangleF(bounds.X + texPos, bounds.Y, size.Width, bounds.Height), storeText[i], format, charFormat);
                    }
                    else
                    {
                        PdfFont pdfFont = null;
                        // The private stream is used when either "FontName_Style" or the plain
                        // name is present. Otherwise the font is built from the GDI font with its
                        // own embedding settings.
                        string key = GetEmbedFontStyle(charFormat);
                        if (!string.IsNullOrEmpty(key))
                            key = charFormat.FontName + "_" + key;
                        if (m_privateFontStream != null)
                        {
                            if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                                pdfFont = CreatePdfFont(key, charFormat.FontName, drawFont.Size, GetFontStyle(drawFont.Style));
                            else
                                pdfFont = new PdfTrueTypeFont(drawFont, true, false, EmbedCompleteFonts);
                        }
                        else
                            pdfFont = new PdfTrueTypeFont(drawFont, true, false, EmbedCompleteFonts);
                        PdfStringFormat pdfFormat = this.PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                        PdfBrush brush1 = GetPDFBrush(GetTextColor(charFormat));
                        // The run is drawn with the full bounds width and only its X start
                        // shifted. Runs are kept apart by the texPos advance, not by clipping.
                        PDFGraphics.DrawString(storeText[i], pdfFont, brush1, new RectangleF(bounds.X + texPos, bounds.Y + fontAscentDiff, bounds.Width, bounds.Height), pdfFormat, true);
                    }

                    // The advance comes from the full-font measurement even when a sub- or
                    // superscript font was used for drawing.
                    texPos += size.Width;
                }
                else
                {
                    // Small runs are lowered by fontascent - ascent so baselines match. Example:
                    // ascents of 10 and 8 lower the run by 2 points.
                    size = MeasureString(storeText[i].ToUpper(), smallfont, format, charFormat, false, true);
                    Font s_drawFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ? charFormat.Document.FontSettings.GetFont(smallfont.Name, GetSubSuperScriptFontSize(smallfont), smallfont.Style) : smallfont;
                    if (isCharacterSpacing)
                    {
                        DrawStringBasedOnCharSpacing(s_drawFont, textBrush, new RectangleF(bounds.X + texPos, bounds.Y + (fontascent - ascent), size.Width, bounds.Height), storeText[i], format, charFormat);
                    }
                    else
                    {
                        // The same private-font lookup as the capital branch, sized from the
                        // reduced drawing font.
                        PdfFont smallPdfFont = null;
                        string key = GetEmbedFontStyle(charFormat);
                        if (!string.IsNullOrEmpty(key))
                            key = charFormat.FontName + "_" + key;
                        if (m_privateFontStream != null)
                        {
                            if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                                smallPdfFont = CreatePdfFont(key, charFormat.FontName, s_drawFont.Size, GetFontStyle(s_drawFont.Style));
                            else
                                smallPdfFont = new PdfTrueTypeFont(s_drawFont, true, false, EmbedCompleteFonts);
                        }
                        else
                            smallPdfFont = new PdfTrueTypeFont(s_drawFont, true, false, EmbedCompleteFonts);
                        PdfStringFormat smallPdfFormat = this.PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                        PdfSolidBrush brush1 = new PdfSolidBrush(GetTextColor(charFormat));
                        PDFGraphics.DrawString(storeText[i], smallPdfFont, brush1, new RectangleF(bounds.X + texPos, bounds.Y + (fontascent - ascent) + fontAscentDiff, bounds.Width, bounds.Height), smallPdfFormat, true);
                    }
                    texPos += size.Width;
                }
            }

        }
        #endregion
        #region internal methods

        /// <summary>
        /// Verifies whether text needs to be clipped or not.
        /// </summary>
        /// <param name="ltWidget">A reference to Ltwidget to get text location</param>
        private bool IsTextNeedToClip(LayoutedWidget ltWidget)
        {
            // Returns false for a null widget, vertical text, no current paragraph, or a paragraph
            // outside a table cell. Reading ltWidget.Widget assumes the widget has one.
            if (ltWidget == null || ltWidget.Widget.LayoutInfo.IsVerticalText || currParagraph == null || !currParagraph.IsInCell)
                return false;

            LayoutedWidget cellLtWidget = ltWidget.Owner;
            LayoutedWidget rowLtWidget = ltWidget.Owner;

            // The walk stops at a row or a Shape. Despite the names, cellLtWidget ends on the row
            // and rowLtWidget keeps the last cell passed, which is the cell directly inside that
            // row.
            while (cellLtWidget != null && (!(cellLtWidget.Widget is WTableRow) && !(cellLtWidget.Widget is Shape)))
            {
                if (cellLtWidget.Widget is WTableCell)
                    rowLtWidget = cellLtWidget;

                cellLtWidget = cellLtWidget.Owner;
            }

            // Cells that start a vertical merge are excluded. Otherwise the line is clipped when
            // its top is at or below the row bottom, both rounded to two decimals. Example: Y
            // 120.004 against bottom 120.0 rounds to equal values, so the line is clipped.
            if (rowLtWidget != null && rowLtWidget.Widget is WTableCell
                && !(rowLtWidget.Widget.LayoutInfo as CellLayoutInfo).IsRowMergeStart
                && cellLtWidget != null && cellLtWidget.Widget is WTableRow)
            {
                RectangleF lineBound = ltWidget.Bounds;
                return Math.Round(lineBound.Y, 2) >= Math.Round(cellLtWidget.Bounds.Bottom, 2);
            }
            else if (cellLtWidget != null && cellLtWidget.Widget is Shape)
            {
                RectangleF lineBound = ltWidget.Bounds;
                return Math.Round(lineBound.Y, 2) >= Math.Round((cellLtWidget.Widget as Shape).TextLayoutingBounds.Bottom, 2);
            }

            return false;
        }        
    
        /// <summary>
        /// Verifies whether text needs to be clipped or not, and gets precise clipping width.
        /// </summary>
        /// <param name="ltWidget">A reference to Ltwidget to get text location</param>
        /// <param name="clipWidth">Precise clipping width</param>
        private bool IsWidgetNeedToClipBasedOnXPosition(LayoutedWidget ltWidget, ref float clipWidth, RectangleF bounds)
        {
            // maxXPosition stays -1 when no right limit applies. The method returns true when the
            // widget starts beyond the limit. When the widget only overhangs it, clipWidth becomes
            // the visible width and the method returns false. Example: limit 300, X 250 and width
            // 80 give clipWidth 50; X 310 returns true.
            float maxXPosition = -1;
            if (ltWidget != null && !ltWidget.Widget.LayoutInfo.IsVerticalText && this.currParagraph != null)
            {
                LayoutedWidget child = ltWidget.Owner;
                // A text box is recognised through the base entity of the owner's widget, when
                // that widget is an Entity.
                WTextBox textbox = (child.Widget is Entity) ? GetBaseEntity(child.Widget as Entity) as WTextBox : null;
                if (currParagraph.IsInCell)
                {
                    LayoutedWidget cell = ltWidget.Owner;
                    // cell ends on the outermost cell below the row. If the walk passes no cell,
                    // cell stays the owner and is used only if the owner is itself a cell.
                    while (child != null && !(child.Widget is WTableRow))
                    {
                        if (child.Widget is WTableCell)
                            cell = child;
                        child = child.Owner;
                    }
                    if (cell != null && cell.Widget is WTableCell)
                        maxXPosition = cell.Bounds.Right;
                }
                else if (currParagraph.OwnerTextBody.Owner is Shape)
                    maxXPosition = (currParagraph.OwnerTextBody.Owner as Shape).TextLayoutingBounds.Right;
                else if (textbox != null)
                {
                    maxXPosition = textbox.TextLayoutingBounds.Right;
                    // An explicit text box width allows text to run into the right internal margin
                    // as well.
                    if (textbox.TextBoxFormat.Width > 0)
                        maxXPosition += textbox.TextBoxFormat.InternalMargin.Right;
                }
                else if (currParagraph.ParagraphFormat.IsInFrame())
                    maxXPosition = bounds.Right;
                else
                {//Fix for the BUG-28559
                    // For multi-column sections, the walk climbs to the section widget or to a
                    // split container wrapping a section. Every column except the last is limited
                    // at its start plus its width plus half the gap. Example: X 72, width 200 and
                    // space 36 give 290.
                    Entity ownerEntity = GetBaseEntity(currParagraph);
                    while (child != null && !(child.Widget is WSection) && !((child.Widget is SplitWidgetContainer) && (child.Widget as SplitWidgetContainer).RealWidgetContainer is WSection))
                        child = child.Owner;

                    if (child != null && ownerEntity is WSection && (ownerEntity as WSection).Columns.Count > 1)
                    {
                        int colIndex = this.GetColumnIndex(ownerEntity as WSection, child.Bounds);
                        if (colIndex != (ownerEntity as WSection).Columns.Count - 1)
                            maxXPosition = child.Bounds.X + (ownerEntity as WSection).Columns[colIndex].Width + (ownerEntity as WSection).Columns[colIndex].Space / 2;
                    }
                }
            }

            if (maxXPosition > 0 && bounds.X > maxXPosition)
                return true;

            if (maxXPosition > 0 && bounds.Right > maxXPosition)
                clipWidth = maxXPosition - bounds.X;

            return false;
        }

        /// <summary>
        /// Gets column index based on child widget.
        /// </summary>
        public int GetColumnIndex(WSection section, RectangleF sectionBounds)
        {
            // Columns are laid out from the page's left margin by adding each width and then its
            // gap. The result is the first column whose right edge exceeds X. Example: margin 72,
            // widths 200 and gap 36, X 300: 272 is not past 300, then 308 + 200 = 508 is, so the
            // result is 1. An X past every column gives 0.
            int index = 0;
            float sectionPos = m_pageMarginLeft;
            for (int count = 0; count < section.Columns.Count; count++)
            {
                sectionPos += section.Columns[count].Width;
                if (sectionBounds.X < sectionPos)
                {
                    index = count;
                    break;
                }
                sectionPos += section.Columns[count].Space;
            }
            return index;
        }

        /// <summary>
        /// Gets text clipping top position.
        /// </summary>
        /// <param name="bounds">A reference to the layouting bounds</param>
        /// <param name="isInlinePicture">identifies whether the drawn item is an inline picture or not</param>
        private float GetClipTopPosition(RectangleF bounds, bool isInlinePicture)
        {
            // Returns a downward offset that centres content in a line spacing smaller than the
            // content height. It applies to exact spacing, and to multiple spacing whose scaled
            // height is below DEF_FONT_SIZE when the item is not an inline picture. Otherwise it
            // returns 0.
            float ydiff = 0;
            float paraLineSpacing = 0;
            LineSpacingRule rule = LineSpacingRule.Multiple;
            if (currParagraph != null)
            {
                // The magnitude is used, so a negative stored spacing is treated like a positive
                // one.
                paraLineSpacing = Math.Abs(currParagraph.ParagraphFormat.LineSpacing);
                rule = currParagraph.ParagraphFormat.LineSpacingRule;
            }
            if (currParagraph != null && (rule == LineSpacingRule.Exactly || (bounds.Height * (paraLineSpacing / DEF_FONT_SIZE) < DEF_FONT_SIZE && rule == LineSpacingRule.Multiple && !isInlinePicture)))
            {
                if (paraLineSpacing < bounds.Height)
                {
                    float paraTopMargin = ((currParagraph as IWidget).LayoutInfo as ParagraphLayoutInfo).Margins.Top;
                    // In multiple mode, the spacing is converted to a height by scaling the bounds
                    // height by spacing / DEF_FONT_SIZE.
                    if (bounds.Height * (paraLineSpacing / DEF_FONT_SIZE) < DEF_FONT_SIZE && rule == LineSpacingRule.Multiple)
                        paraLineSpacing = bounds.Height * (paraLineSpacing / DEF_FONT_SIZE);
                    // Example with exact spacing: spacing 12, height 20 and top margin 2 give (20
                    // - 12 - 2) / 2 = 3.
                    if (paraTopMargin + paraLineSpacing < bounds.Height)
                        ydiff = (bounds.Height - paraLineSpacing - paraTopMargin) / 2;
                }
            }

            return ydiff;
        }


        /// <summary>
        /// Gets the default font through ascii hint.
        /// Eg., IJZ wordart and SmartArt textframe font is based on East-Asia Hint.
        /// </summary>
        /// <param name="font">A reference to the doc font</param>
        /// <param name="charFormat">A reference to Character format </param>
        public Font GetDefaultFont(Font font, WCharacterFormat charFormat)
        {
            // Runs only when the format holds a value for that property key. A font is built from
            // the non-far-east name only when it differs from the hint-derived name; otherwise the
            // font passed in is returned.
            if (charFormat.HasValue(72))
            {
                string fontName = charFormat.GetFontNameFromHint();

                if (charFormat.FontNameNonFarEast != fontName)
                    return charFormat.Document.FontSettings.GetFont(charFormat.FontNameNonFarEast, font.Size, font.Style);
            }

            return font;
        }

        #region drawCharacterSpacing

        /// <summary>
        /// Draws the character text in textbody item.
        /// </summary>
        internal void DrawStringBasedOnCharSpacing(Font font, Brush textBrush, RectangleF bounds, string text, StringFormat format, WCharacterFormat charFormat)
        {
            //Get the total width based on the spacing
            float width1 = 0;
            // The sum of the single-character widths is compared with the box width, and the
            // difference is shared equally after every character. Example: width 100 and three
            // 30-point characters give extraSpace 10/3, about 3.33. Empty text draws nothing.
            foreach (char temp in text)
            {
                width1 += MeasureString(temp.ToString(), font, format).Width;
            }
            float extraSpace = ((bounds.Width) - width1) / text.Length;
            // Done this to avoid child widget into porgaraph widget overlapping issue.
            float fontAscentDiff = 0.0f;
            if (!this.IsListCharacter && charFormat.FontName == "DIN Offc" && this.currParagraph != null && this.currParagraph.IsContainDinOffcFont())
            {
                fontAscentDiff =  bounds.Height * 0.2f;
            }
            float texPos = 0;

            foreach (char textchar in text)
            {
                float charWidth = MeasureString(textchar.ToString(), font, format).Width;
                PdfFont pdfFont = null;
                string key = GetEmbedFontStyle(charFormat);
                if (!string.IsNullOrEmpty(key))
                    key = charFormat.FontName + "_" + key;
                if (m_privateFontStream != null)
                {
                    if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                        pdfFont = CreatePdfFont(key, charFormat.FontName, font.Size, GetFontStyle(font.Style));
                    else
                        pdfFont = new PdfTrueTypeFont(font, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                }
                else
                    pdfFont = new PdfTrueTypeFont(font, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                PdfSolidBrush brush1 = new PdfSolidBrush(GetTextColor(charFormat));
                PdfStringFormat pdfFormat = this.PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                // The test holds while texPos is zero or positive. When negative extraSpace pulls
                // texPos below zero, the character is drawn at bounds.X instead.
                if (bounds.X <= (bounds.X + texPos))
                {
                    PDFGraphics.DrawString(textchar.ToString(), pdfFont, brush1, new RectangleF(bounds.X + texPos, bounds.Y + fontAscentDiff, charWidth, bounds.Height), pdfFormat, true);
                    // The gap after each character is filled with a space only when the box is
                    // wider than the measured text.
                    if (extraSpace > 0)
                    {
                        PDFGraphics.DrawString(" ", pdfFont, brush1, new RectangleF(bounds.X + texPos + charWidth, bounds.Y + fontAscentDiff, extraSpace, bounds.Height), pdfFormat, true);
                    }
                }
                else
                {
                    PDFGraphics.DrawString(textchar.ToString(), pdfFont, brush1, new RectangleF(bounds.X, bounds.Y + fontAscentDiff, charWidth, bounds.Height), pdfFormat, true);
                }
                // Each character advances by its own width plus the shared gap, which may be
                // negative.
                texPos += charWidth + extraSpace;

            }
        }
        #endregion
        #endregion
    }
}
