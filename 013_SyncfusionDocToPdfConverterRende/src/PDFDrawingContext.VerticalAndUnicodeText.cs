/*
 * Places and draws text for PDF output when it runs vertically or mixes character sets, as part of
 * the PDF drawing context. TransformGraphicsPosition reads the current text range and, for
 * vertical text in a table cell, text box or shape, works out a translation and a 90 or 270 degree
 * rotation, applying them to PDFGraphics at once unless scaling is requested; its helpers find the
 * owning cell widget, the laid-out text box height and the alignment shift. The clip helpers snap
 * a rectangle to a 0.75 grid and intersect it with an owner clip, either plainly or with the axes
 * swapped. DrawChineseText, DrawUnicodeText and DrawUnicodeBidiText can split a string into runs
 * by character class, draw each run with its own font and advance bounds.X by each run's measured
 * width, so the runs sit side by side.
 */
#region System Namespaces
using System;
using System.Drawing;
#endregion

#region Syncfusion Namespaces
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Layouting;
#endregion

namespace Syncfusion.DocToPdfConverter.Rendering
{
    #region PDF Drawing Context
    /// <summary>
    /// Represent the class which given access to write text and images directly to a PDF document.
    /// </summary>
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        /// <summary>
        /// Works out the translation and rotation for vertical text and hands them back through the
        /// ref parameters. When isNeedToScale is false, it also applies them to PDFGraphics right
        /// away. Nothing changes, not even the ref values, unless the current text range has layout
        /// info marked as vertical text. It also does nothing when the owner entity is neither a
        /// cell, a text box nor a shape, or when no owning cell widget is found.
        /// </summary>
        private void TransformGraphicsPosition(LayoutedWidget ltWidget, bool isNeedToScale, ref PointF translatePoints, ref float rotationAngle)
        {
            // Each later step depends on currTextRange, which the caller must set before this
            // method runs.
            if (currTextRange != null && currTextRange.m_layoutInfo != null && currTextRange.m_layoutInfo.IsVerticalText)
            {
                // The owner may not be a paragraph directly, so the paragraph is found through
                // GetOwnerParagraphValue instead.
                WParagraph paragraph = currTextRange.Owner as WParagraph;
                if (paragraph == null)
                    paragraph = currTextRange.GetOwnerParagraphValue();
                // The paragraph's owner entity decides whether the text box or the shape branch is
                // used when the paragraph is not in a cell.
                Entity entity = paragraph.GetOwnerEntity();
                if (paragraph.IsInCell)
                {
                    WTableCell cell = paragraph.GetOwnerEntity() as WTableCell;
                    // This climbs the layouted tree to the cell's widget. If no cell widget is
                    // found above ltWidget, no transform is set.
                    LayoutedWidget ltWidgetCell = GetOwnerCellLayoutedWidget(ltWidget);
                    if (ltWidgetCell != null)
                    {
                        // The bounds come from the owner of the layouted cell, not from the cell
                        // widget itself.
                        RectangleF rect = ltWidgetCell.Owner.Bounds;
                        if (cell.CellFormat.TextDirection == TextDirection.VerticalBottomToTop)
                        {
                            // X and Y are folded together because the rotation swaps the axes. For
                            // example, with rect X=10, Y=50 and Width=20, the translation is
                            // (10+50+20, 50-10) = (80, 40).
                            translatePoints = new PointF(rect.X + rect.Y + rect.Width, rect.Y - rect.X);
                            rotationAngle = 90;
                            // When scaling is needed, only the ref values are filled in and
                            // PDFGraphics is left as it is.
                            if (!isNeedToScale)
                            {
                                PDFGraphics.TranslateTransform(translatePoints.X, translatePoints.Y);
                                PDFGraphics.RotateTransform(rotationAngle);
                            }
                        }
                        else
                        {
                            // Every cell direction other than VerticalBottomToTop uses 270
                            // degrees. For example, with rect X=10, Y=50 and Height=30, the
                            // translation is (10-50, 10+50+30) = (-40, 90).
                            translatePoints = new PointF(rect.X - rect.Y, rect.X + rect.Y + rect.Height);
                            rotationAngle = 270;
                            if (!isNeedToScale)
                            {
                                PDFGraphics.TranslateTransform(translatePoints.X, translatePoints.Y);
                                PDFGraphics.RotateTransform(rotationAngle);
                            }
                        }
                    }

                }
                else
                {
                    if (entity is WTextBox)
                    {
                        WTextBox textBox = entity as WTextBox;
                        // The height of the laid-out text body plus the text box margins. This
                        // becomes the "layouted height" that is compared against the layouting
                        // bounds height to find the alignment shift.
                        float height = GetLayoutedTextBoxContentHeight(ltWidget);
                        // The result is 0 for top alignment and for content taller than the box,
                        // so only Middle and Bottom move the text.
                        float width = GetWidthToShiftVerticalText(textBox.TextBoxFormat.TextVerticalAlignment, height, textBox.TextLayoutingBounds.Height);
                        // Both vertical directions share the 90 degree case. Every other text
                        // direction falls to the 270 degree branch.
                        if (textBox.TextBoxFormat.TextDirection == TextDirection.VerticalBottomToTop || textBox.TextBoxFormat.TextDirection == TextDirection.VerticalTopToBottom)
                        {
                            // The alignment shift is subtracted along the rotated axis. For
                            // example, with bounds X=0, Y=100, Height=40 and shift 5, the
                            // translation is (0+100+40-5, 100-0) = (135, 100).
                            translatePoints = new PointF(textBox.TextLayoutingBounds.X + textBox.TextLayoutingBounds.Y + textBox.TextLayoutingBounds.Height - width, textBox.TextLayoutingBounds.Y - textBox.TextLayoutingBounds.X);
                            rotationAngle = 90;
                            if (!isNeedToScale)
                            {
                                // This recomputes the same values stored in translatePoints just
                                // above, so the two stay equal.
                                PDFGraphics.TranslateTransform(textBox.TextLayoutingBounds.X + textBox.TextLayoutingBounds.Y + textBox.TextLayoutingBounds.Height - width, textBox.TextLayoutingBounds.Y - textBox.TextLayoutingBounds.X);
                                PDFGraphics.RotateTransform(90);
                            }
                        }
                        else
                        {
                            // For 270 degrees the shift is added instead. For example, with bounds
                            // X=0, Y=100, Width=60 and shift 5, the translation is (0-100+5,
                            // 0+100+60) = (-95, 160).
                            translatePoints = new PointF(textBox.TextLayoutingBounds.X - textBox.TextLayoutingBounds.Y + width, textBox.TextLayoutingBounds.X + textBox.TextLayoutingBounds.Y + textBox.TextLayoutingBounds.Width);
                            rotationAngle = 270;
                            if (!isNeedToScale)
                            {
                                PDFGraphics.TranslateTransform(textBox.TextLayoutingBounds.X - textBox.TextLayoutingBounds.Y + width, textBox.TextLayoutingBounds.X + textBox.TextLayoutingBounds.Y + textBox.TextLayoutingBounds.Width);
                                PDFGraphics.RotateTransform(270);
                            }
                        }
                    }
                    else if (entity is Shape)
                    {
                        Shape shape = entity as Shape;
                        // Shapes follow the same 90/270 rule as text boxes but get no
                        // vertical-alignment shift.
                        if (shape.TextFrame.TextDirection == TextDirection.VerticalBottomToTop || shape.TextFrame.TextDirection == TextDirection.VerticalTopToBottom)
                        {
                            translatePoints = new PointF(shape.TextLayoutingBounds.X + shape.TextLayoutingBounds.Y + shape.TextLayoutingBounds.Height, shape.TextLayoutingBounds.Y - shape.TextLayoutingBounds.X);
                            rotationAngle = 90;
                            if (!isNeedToScale)
                            {
                                PDFGraphics.TranslateTransform(shape.TextLayoutingBounds.X + shape.TextLayoutingBounds.Y + shape.TextLayoutingBounds.Height, shape.TextLayoutingBounds.Y - shape.TextLayoutingBounds.X);
                                PDFGraphics.RotateTransform(90);
                            }
                        }
                        else
                        {
                            // For example, with shape bounds X=20, Y=30 and Width=50, the
                            // translation is (20-30, 50+20+30) = (-10, 100).
                            translatePoints = new PointF(shape.TextLayoutingBounds.X - shape.TextLayoutingBounds.Y, shape.TextLayoutingBounds.Width + shape.TextLayoutingBounds.X + shape.TextLayoutingBounds.Y);
                            rotationAngle = 270;
                            if (!isNeedToScale)
                            {
                                PDFGraphics.TranslateTransform(shape.TextLayoutingBounds.X - shape.TextLayoutingBounds.Y, shape.TextLayoutingBounds.Width + shape.TextLayoutingBounds.X + shape.TextLayoutingBounds.Y);
                                PDFGraphics.RotateTransform(270);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Walks up the Owner chain, starting from the parent, so ltWidget itself is never tested.
        /// It stops at the first widget that is a WTableCell, or a SplitWidgetContainer whose real
        /// container is a WTableCell. It returns null when the chain ends without one.
        /// </summary>
        private LayoutedWidget GetOwnerCellLayoutedWidget(LayoutedWidget ltWidget)
        {
            LayoutedWidget ltWidgetCell = null;
            while (ltWidget != null)
            {
                ltWidget = ltWidget.Owner;
                if (ltWidget != null && ((ltWidget.Widget is SplitWidgetContainer && (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer is WTableCell) || ltWidget.Widget is WTableCell))
                    break;
            }
            // The test is repeated because the loop also ends when the chain runs out. In that
            // case ltWidget is null and nothing is returned.
            if (ltWidget != null && ((ltWidget.Widget is SplitWidgetContainer && (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer is WTableCell) || ltWidget.Widget is WTableCell))
                ltWidgetCell = ltWidget;
            return ltWidgetCell;
        }

        /// <summary>
        /// Climbs to the nearest WTextBody layouted widget. When that body belongs to a WTextBox,
        /// it returns the body height plus the top and bottom internal margins minus half the line
        /// width. For example, 100 + 3.6 + 3.6 - 0.75/2 = 106.825. Otherwise it returns 0.
        /// </summary>
        private float GetLayoutedTextBoxContentHeight(LayoutedWidget ltWidget)
        {
            while (ltWidget != null && !(ltWidget.Widget is WTextBody))
                ltWidget = ltWidget.Owner;
            if (ltWidget.Owner != null && ltWidget.Owner.Widget is WTextBox)
            {
                WTextBox textBox = ltWidget.Owner.Widget as WTextBox;
                return ltWidget.Bounds.Height + textBox.TextBoxFormat.InternalMargin.Top + textBox.TextBoxFormat.InternalMargin.Bottom - textBox.TextBoxFormat.LineWidth / 2;
            }
            return 0;
        }

        /// <summary>
        /// Gives how far vertical text moves to honour vertical alignment, using the leftover space
        /// cellHeight - cellLayoutedHeight. For example, with cellHeight 120 and layouted 100,
        /// Middle gives 10, Bottom gives 20, and Top or any other value gives 0.
        /// </summary>
        private float GetWidthToShiftVerticalText(VerticalAlignment verticalAlignment, float cellLayoutedHeight, float cellHeight)
        {
            float width = 0;
            switch (verticalAlignment)
            {
                case VerticalAlignment.Middle:
                    width = (cellHeight - cellLayoutedHeight) / 2;
                    break;
                case VerticalAlignment.Bottom:
                    width = cellHeight - cellLayoutedHeight;
                    break;
            }
            // When the content is taller than the box the leftover is negative, and it is clamped
            // so the text is never shifted backwards.
            if (width < 0)
                width = 0;
            return width;
        }

        /// <summary>
        /// Moves the top down by clipTop, snaps X and Y down onto a 0.75 grid, and then grows the
        /// width and height by the distance snapped. That way the right edge stays where the caller
        /// put it, and the bottom edge stays at its position less clipTop.
        /// </summary>
        internal RectangleF GetClipBounds(RectangleF bounds, float clipWidth, float clipTop)
        {
            float x = bounds.X;
            float y = bounds.Y + clipTop;
            // Values whose remainder rounds to 0.02 or less are treated as already on the grid and
            // left alone. For example, x=10 has remainder 0.25, so it is snapped. temp is then
            // 9.75, which is on the grid, so x becomes 9.75.
            if (x % 0.75 != 0 && Math.Round(x % 0.75, 2) > 0.02)
            {
                float temp = (float)(x - Math.Round(x % 0.75, 2));
                // When the snapped value is still not close to a multiple of 0.75, another 0.75 is
                // subtracted.
                if (temp % 0.75 < 0.03)
                    x = (float)Math.Round(x - Math.Round(x % 0.75, 2), 2);
                else
                    x = (float)Math.Round(x - Math.Round(x % 0.75, 2) - 0.75, 2);
            }
            // Y is snapped with the same rule as X. For example, y=20 has remainder 0.5 and snaps
            // to 19.5.
            if (y % 0.75 != 0 && Math.Round(y % 0.75, 2) > 0.02)
            {
                float temp = (float)(y - Math.Round(y % 0.75, 2));
                if (temp % 0.75 < 0.03)
                    y = (float)Math.Round(y - Math.Round(y % 0.75, 2), 2);
                else
                    y = (float)Math.Round(y - Math.Round(y % 0.75, 2) - 0.75, 2);
            }
            // With bounds (10, 20, w, 50), clipTop 0 and clipWidth 30, the result is (9.75, 19.5,
            // 30.25, 50.5).
            clipWidth += bounds.X - x;
            float height = bounds.Height + bounds.Y - y;
            return new RectangleF(x, y, clipWidth, height);
        }

        /// <summary>
        /// Intersects the clip with the owner's clip, but in rotated space. The owner's Width is
        /// compared against Y and its Height against X, because for vertical text the two axes are
        /// swapped. Height and Width are reduced before X and Y move, so the far edges stay fixed.
        /// Negative sizes are clamped to zero so an empty intersection becomes a zero-size clip.
        /// </summary>
        private RectangleF UpdateClipBounds(RectangleF clipBounds, RectangleF ownerClipBounds)
        {
            if (ownerClipBounds.X > clipBounds.X)
            {
                clipBounds.Height -= ownerClipBounds.X - clipBounds.X;
                clipBounds.X = ownerClipBounds.X;
            }
            if (ownerClipBounds.Y > clipBounds.Y)
            {
                clipBounds.Width -= ownerClipBounds.Y - clipBounds.Y;
                clipBounds.Y = ownerClipBounds.Y;
            }
            // For example, clip (10, 20, W50, H40) and owner (15, 25, W30, H100) become X=15 with
            // Height 35, then Y=25 with Width 45. Width is then capped to 25+30-25 = 30, so the
            // result is (15, 25, 30, 35).
            if (ownerClipBounds.Y + ownerClipBounds.Width < clipBounds.Y + clipBounds.Width)
                clipBounds.Width = (ownerClipBounds.Y + ownerClipBounds.Width) - clipBounds.Y;
            if (ownerClipBounds.X + ownerClipBounds.Height < clipBounds.X + clipBounds.Height)
                clipBounds.Height = (ownerClipBounds.X + ownerClipBounds.Height) - clipBounds.X;
            clipBounds.Width = clipBounds.Width < 0 ? 0 : clipBounds.Width;
            clipBounds.Height = clipBounds.Height < 0 ? 0 : clipBounds.Height;
            return clipBounds;
        }
        
        /// <summary>
        /// Plain axis-aligned intersection of clipBounds with the owner clip. The width and height
        /// are reduced before X and Y move, so that the right and bottom edges stay fixed when only
        /// the left or top is clipped. Empty results come back with zero size, not negative size.
        /// </summary>
        internal RectangleF UpdateClipBoundsBasedOnOwner(RectangleF clipBounds, RectangleF ownerClipBounds)
        {
            if (ownerClipBounds.X > clipBounds.X)
            {
                clipBounds.Width -= ownerClipBounds.X - clipBounds.X;
                clipBounds.X = ownerClipBounds.X;
            }
            // This uses the X that may have just moved, so the left edge must be handled first.
            // For example, clip (0, 0, 100, 50) and owner (10, 10, 60, 100) become X=10 with Width
            // 90, and then Width = 70 - 10 = 60.
            if (ownerClipBounds.Right < clipBounds.Right)
                clipBounds.Width = ownerClipBounds.Right - clipBounds.X;
            if (ownerClipBounds.Y > clipBounds.Y)
            {
                clipBounds.Height -= ownerClipBounds.Y - clipBounds.Y;
                clipBounds.Y = ownerClipBounds.Y;
            }
            // Continuing the same example, Y becomes 10 with Height 40. The owner bottom of 110
            // lies below the clip bottom of 50, so the result is (10, 10, 60, 40).
            if (ownerClipBounds.Bottom < clipBounds.Bottom)
                clipBounds.Height = ownerClipBounds.Bottom - clipBounds.Y;
            clipBounds.Width = clipBounds.Width < 0 ? 0 : clipBounds.Width;
            clipBounds.Height = clipBounds.Height < 0 ? 0 : clipBounds.Height;
            return clipBounds;
        }
        /// <summary>
        /// For vertical text, the cell width is the length available along a line. This returns
        /// that width minus the left and right paddings and margins, each side reduced by twice the
        /// table cell spacing. ent must be a ParagraphItem whose paragraph sits directly in a
        /// WTableCell that has CellLayoutInfo.
        /// </summary>
        private float GetCellHeightForVerticalText(Entity ent)
        {
            WTableCell cell = (ent as ParagraphItem).GetOwnerParagraphValue().OwnerTextBody as WTableCell;
            float cellSpacing = 0;
            if (cell.OwnerRow.OwnerTable.TableFormat.CellSpacing > 0)
            {
                // For example, with cell width 100, both paddings 5, margins 0 and spacing 2,
                // cellSpacing is 4. Each side then counts 5-4 = 1, so the method returns 98.
                cellSpacing = cell.OwnerRow.OwnerTable.TableFormat.CellSpacing * 2;
            }
            float cellHeight = cell.Width;
            float paddings = (float)((cell as IWidget).LayoutInfo as CellLayoutInfo).Paddings.Left + (float)((cell as IWidget).LayoutInfo as CellLayoutInfo).Margins.Left - cellSpacing;
            float paddings1 = (float)((cell as IWidget).LayoutInfo as CellLayoutInfo).Paddings.Right + (float)((cell as IWidget).LayoutInfo as CellLayoutInfo).Margins.Right - cellSpacing;
            cellHeight = cellHeight - paddings - paddings1;
            return cellHeight;
        }
       
        /// <summary>
        /// Draws the specified Chinese text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="charFormat">The character format.</param>
        /// <param name="font">Text font.</param>
        /// <param name="textBrush">Text brush.</param>
        /// <param name="bounds">Text bounds.</param>
        /// <param name="format">String format.</param>
        private void DrawChineseText(string text, WCharacterFormat charFormat, Font font, Brush textBrush, RectangleF bounds, StringFormat format)
        {
            // Assigned on each drawing path from the base font, scaled down when the format is
            // subscript or superscript.
            Font subSuperScriptFont;
            // With non-zero character spacing, no run splitting happens. Small caps go entirely to
            // DrawSmallCapString, and other text is drawn with DrawStringBasedOnCharSpacing.
            if (charFormat.CharacterSpacing != 0)
            {
                if (charFormat != null && charFormat.SmallCaps)
                {
                    DrawSmallCapString(text, charFormat, bounds, font, format, textBrush, true);
                    return;
                }
                subSuperScriptFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ? charFormat.Document.FontSettings.GetFont(font.Name, GetSubSuperScriptFontSize(font), font.Style) : font;
                DrawStringBasedOnCharSpacing(subSuperScriptFont, textBrush, bounds, text, format, charFormat);
            }
            else
            {
                char[] uniChar = text.ToCharArray();
                string defaultText = null;
                string unicodeText = null;
                Font unicodeFont = font;
                // Only these three font names get a separate Unicode font. For any other font,
                // unicodeFont starts as the same font.
                if (unicodeFont.Name == "Arial" || unicodeFont.Name == "Times New Roman" || unicodeFont.Name == "Trebuchet MS")
                {
                    unicodeFont = charFormat.Document.FontSettings.GetFont("Arial Unicode MS", unicodeFont.Size, unicodeFont.Style);
                }
                float size = 0.0f;
                float y = 0.0f;
                float defFontAsc = 0.0f, unidFontAsc = 0.0f;
                float remUnicodeValue = 0.0f;
                float resDefaultValue = 0.0f;
                float dinOffcShift = 0.0f;
                // DIN Offc text in a paragraph that contains that font is lowered by 20% of the
                // bounds height, for example 3 points for a 15 point high box. List characters are
                // excluded.
                if (!IsListCharacter && charFormat.FontName == "DIN Offc")
                {
                    if (currParagraph != null && currParagraph.IsContainDinOffcFont())
                        dinOffcShift = bounds.Height * 0.2f;
                }
                // The default font is picked after the Unicode font, so the name comparison at 303
                // uses the default font's name.
                font = GetDefaultFont(font, charFormat);
                defFontAsc = GetAscent(font);
                unidFontAsc = GetAscent(unicodeFont);
                // At most one of the two offsets is non-zero. For example, with default ascent 10
                // and Unicode ascent 12, remUnicodeValue is 2 and default-font runs are drawn 2
                // lower. With the ascents reversed, resDefaultValue is 2 and Unicode runs are
                // drawn 2 higher.
                if (unidFontAsc > defFontAsc)
                    remUnicodeValue = unidFontAsc - defFontAsc;
                if (defFontAsc > unidFontAsc)
                    resDefaultValue = defFontAsc - unidFontAsc;
                // Splitting only happens when the two fonts differ by name and IsUnicodeText
                // reports the string as Unicode. Otherwise the whole string goes to
                // DrawUnicodeText at 377.
                if (font.Name.Equals(unicodeFont.Name) == false && IsUnicodeText(text))
                {
                    // Characters are gathered into runs of one class. When a character of the
                    // other class arrives, the pending run is drawn and bounds.X moves past it by
                    // its measured width. As a result, at most one run is pending after each
                    // character.
                    for (int i = 0; i < uniChar.Length; i++)
                    {
                        if (IsUnicodeText(uniChar[i].ToString()) == false)
                        {
                            defaultText += uniChar[i].ToString();
                            if (unicodeText != null)
                            {
                                // The width is measured before drawing so the next run can start
                                // right after this one.
                                size = MeasureString(unicodeText, unicodeFont, format, charFormat, false, true).Width;
                                if (charFormat != null && charFormat.SmallCaps)
                                {
                                    DrawSmallCapString(text, charFormat, new RectangleF(new PointF(bounds.X, bounds.Y - resDefaultValue), bounds.Size), font, format, textBrush, false);
                                }
                                else
                                {
                                    subSuperScriptFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ? charFormat.Document.FontSettings.GetFont(unicodeFont.Name, GetSubSuperScriptFontSize(unicodeFont), unicodeFont.Style) : unicodeFont;
                                    // If an embedded private font stream holds the character
                                    // format's font name and the chosen font differs, the private
                                    // font replaces it.
                                    if (!charFormat.FontName.Equals(subSuperScriptFont.Name, StringComparison.OrdinalIgnoreCase) && m_privateFontStream != null && m_privateFontStream.ContainsKey(charFormat.FontName))
                                    {
                                        subSuperScriptFont = GetPrivateFont(charFormat.FontName, subSuperScriptFont.Size, subSuperScriptFont.Style);
                                    }
                                    // The style key is FontName + "_" + style. When the private
                                    // streams hold that key or the plain name, CreatePdfFont
                                    // builds the font from the stream. Otherwise a PdfTrueTypeFont
                                    // is made from the system font.
                                    PdfFont pdfFont = null; string fontStyle = GetEmbedFontStyle(charFormat);
                                    if (!string.IsNullOrEmpty(fontStyle)) fontStyle = charFormat.FontName + "_" + fontStyle;
                                    if (m_privateFontStream != null && (m_privateFontStream.ContainsKey(fontStyle) || m_privateFontStream.ContainsKey(charFormat.FontName)))
                                        pdfFont = CreatePdfFont(fontStyle, charFormat.FontName, subSuperScriptFont.Size, GetFontStyle(subSuperScriptFont.Style));
                                    else
                                        pdfFont = new PdfTrueTypeFont(subSuperScriptFont, true, false, EmbedCompleteFonts);
                                    PdfBrush textPdfBrush = new PdfSolidBrush(GetTextColor(charFormat));
                                    // Complex-script shaping is turned on when either the
                                    // character format or the global EnableComplexScript asks for
                                    // it.
                                    PdfStringFormat pdfFormat = PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                                    PDFDrawString(unicodeText, pdfFont, textPdfBrush, bounds.X, bounds.Y - resDefaultValue + dinOffcShift, pdfFormat);
                                }
                                bounds.X += size;
                                unicodeText = null;
                            }
                        }
                        else
                        {
                            // A Unicode character ends any pending default run. That run is drawn
                            // through DrawUnicodeText, lowered by remUnicodeValue.
                            unicodeText += uniChar[i].ToString();
                            if (defaultText != null)
                            {
                                y = MeasureString(defaultText, font, format, charFormat, false, true).Width;
                                DrawUnicodeText(defaultText, charFormat, font, textBrush, new RectangleF(bounds.X, bounds.Y + remUnicodeValue, bounds.Width, bounds.Height), format);
                                bounds.X += y;
                                defaultText = null;
                            }
                        }
                    }
                    // Only one run can be pending here, so it alone is flushed. Unicode runs take
                    // the PDF font path, and default runs go to DrawUnicodeText.
                    if (unicodeText != null)
                    {
                        if (charFormat != null && charFormat.SmallCaps)
                        {
                            DrawSmallCapString(text, charFormat, new RectangleF(new PointF(bounds.X, bounds.Y - resDefaultValue), bounds.Size), font, format, textBrush, false);
                        }
                        else
                        {
                            subSuperScriptFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ? charFormat.Document.FontSettings.GetFont(unicodeFont.Name, GetSubSuperScriptFontSize(unicodeFont), unicodeFont.Style) : unicodeFont;
                            PdfFont pdfFont = null; string fontStyle = GetEmbedFontStyle(charFormat);
                            if (!string.IsNullOrEmpty(fontStyle)) fontStyle = charFormat.FontName + "_" + fontStyle;
                            if (m_privateFontStream != null && (m_privateFontStream.ContainsKey(fontStyle) || m_privateFontStream.ContainsKey(charFormat.FontName)))
                                pdfFont = CreatePdfFont(fontStyle, charFormat.FontName, subSuperScriptFont.Size, GetFontStyle(subSuperScriptFont.Style));
                            else
                                pdfFont = new PdfTrueTypeFont(subSuperScriptFont, true, false, EmbedCompleteFonts);
                            PdfBrush textPdfBrush = new PdfSolidBrush(GetTextColor(charFormat));
                            PdfStringFormat pdfFormat = PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                            PDFDrawString(unicodeText, pdfFont, textPdfBrush, bounds.X, bounds.Y - resDefaultValue + dinOffcShift, pdfFormat);
                        }
                    }
                    else if (defaultText != null)
                    {
                        DrawUnicodeText(defaultText, charFormat, font, textBrush, new RectangleF(bounds.X, bounds.Y + remUnicodeValue, bounds.Width, bounds.Height), format);
                    }
                }
                else
                {
                    // The string is drawn as one piece with the default font.
                    DrawUnicodeText(text, charFormat, font, textBrush, bounds, format);
                }
            }
        }

        /// <summary>
        /// Draws the string at the specified position.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="font">The PDF font.</param>
        /// <param name="brush">The PDF brush.</param>
        /// <param name="x">The X position.</param>
        /// <param name="y">The Y position.</param>
        /// <param name="stringFormat">The PDF string format.</param>
        private void PDFDrawString(string text, PdfFont font, PdfBrush brush, float x, float y, PdfStringFormat stringFormat)
        {
            // The zero-size rectangle gives only the position (x, y) for the text, with no layout
            // box around it.
            PDFGraphics.DrawString(text, font, brush, new RectangleF(x, y, 0, 0), stringFormat, true);
        }

        /// <summary>
        /// Returns true only when every character is '★', and also for an empty string. Any other
        /// character returns false at once.
        /// </summary>
        private bool IsInvalidCharacter(string text)
        {
            foreach (char ch in text)
            {
                if (ch != '★')
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Bidi text goes to DrawUnicodeBidiText. Otherwise the string is split at code 255.
        /// Characters below 255 collect in bidiUnicode and are drawn by DrawUnicodeString, while
        /// characters from 255 up collect in bidiText and are drawn through a PDF font.
        /// </summary>
        private void DrawUnicodeText(string text, WCharacterFormat charFormat, Font font, Brush textBrush, RectangleF bounds, StringFormat format)
        {
            if (charFormat.Bidi)
            {
                DrawUnicodeBidiText(text, charFormat, font, textBrush, bounds, format);
                return;
            }
            char[] uniChar = text.ToCharArray();
            string bidiUnicode = null;
            string bidiText = null;
            Font bidiFont = font;
            float size = 0.0f;
            float resDefaultValue = 0.0f;
            // Applies the same DIN Offc rule as DrawChineseText, but here it is added to Y for the
            // runs drawn through a PDF font.
            if (!IsListCharacter && charFormat.FontName == "DIN Offc")
            {
                if (currParagraph != null && currParagraph.IsContainDinOffcFont())
                    resDefaultValue = bounds.Height * 0.2f;
            }
            for (int i = 0; i < uniChar.Length; i++)
            {
                // A character below 255 ends any pending bidiText run. That run is measured,
                // drawn, and bounds.X is advanced by its width.
                if (uniChar[i] < 255)
                {
                    bidiUnicode += uniChar[i].ToString();
                    if (bidiText != null)
                    {
                        // An Arial run made only of '★' characters switches to Arial Unicode MS.
                        // bidiFont keeps that font for every later run in this call.
                        if ((bidiFont.Name == "Arial") && IsInvalidCharacter(bidiText))
                            bidiFont = charFormat.Document.FontSettings.GetFont("Arial Unicode MS", bidiFont.Size, bidiFont.Style);
                        size = MeasureString(bidiText, bidiFont, format, charFormat, false, true).Width;
                        if (charFormat.SmallCaps)
                        {
                            DrawSmallCapString(bidiText, charFormat, bounds, bidiFont, format, textBrush, false);
                        }
                        else
                        {
                            Font subSuperScriptFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ? charFormat.Document.FontSettings.GetFont(bidiFont.Name, GetSubSuperScriptFontSize(bidiFont), bidiFont.Style) : bidiFont;
                            // For bold Arial Narrow, non-breaking spaces are drawn as normal
                            // spaces. The width was already measured at 432 on the original text.
                            if (subSuperScriptFont.Name == "Arial Narrow" && subSuperScriptFont.Style == FontStyle.Bold)
                            {
                                bidiText = bidiText.Replace(ControlChar.NonBreakingSpaceChar, ControlChar.SpaceChar);
                            }
                            if (!charFormat.FontName.Equals(subSuperScriptFont.Name, StringComparison.OrdinalIgnoreCase) && m_privateFontStream != null && m_privateFontStream.ContainsKey(charFormat.FontName))
                            {
                                subSuperScriptFont = GetPrivateFont(charFormat.FontName, subSuperScriptFont.Size, subSuperScriptFont.Style);
                            }
                            PdfFont pdfFont = null; string fontStyle = GetEmbedFontStyle(charFormat);
                            if (!string.IsNullOrEmpty(fontStyle)) fontStyle = charFormat.FontName + "_" + fontStyle;
                            if (m_privateFontStream != null && (m_privateFontStream.ContainsKey(fontStyle) || m_privateFontStream.ContainsKey(charFormat.FontName)))
                                pdfFont = CreatePdfFont(fontStyle, charFormat.FontName, subSuperScriptFont.Size, GetFontStyle(subSuperScriptFont.Style));
                            else
                                pdfFont = new PdfTrueTypeFont(subSuperScriptFont, true, false, EmbedCompleteFonts);
                            PdfBrush textPdfBrush = new PdfSolidBrush(GetTextColor(charFormat));
                            PdfStringFormat pdfFormat = PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                            PDFDrawString(bidiText, pdfFont, textPdfBrush, bounds.X, bounds.Y + resDefaultValue, pdfFormat);
                        }
                        bounds.X += size;
                        bidiText = null;
                    }
                }
                else
                {
                    // A character from 255 up ends any pending run below 255. That run is drawn by
                    // DrawUnicodeString in a box exactly as wide as its measured width.
                    bidiText += uniChar[i].ToString();
                    if (bidiUnicode != null)
                    {
                        size = MeasureString(bidiUnicode, font, format, charFormat, false, true).Width;
                        DrawUnicodeString(bidiUnicode, charFormat, font, textBrush, new RectangleF(bounds.X, bounds.Y, size, bounds.Height), format);
                        bounds.X += size;
                        bidiUnicode = null;
                    }
                }
            }
            // Only one run can be pending after the loop, so exactly one of these branches draws
            // it.
            if (bidiText != null)
            {
                if (charFormat.SmallCaps)
                {
                    DrawSmallCapString(bidiText, charFormat, bounds, font, format, textBrush, false);
                }
                else
                {
                    Font subSuperScriptFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ? charFormat.Document.FontSettings.GetFont(font.Name, GetSubSuperScriptFontSize(font), font.Style) : font;
                    if (subSuperScriptFont.Name == "Arial Narrow" && subSuperScriptFont.Style == FontStyle.Bold)
                    {
                        bidiText = bidiText.Replace(ControlChar.NonBreakingSpaceChar, ControlChar.SpaceChar);
                    }
                    PdfFont pdfFont = null; string fontStyle = GetEmbedFontStyle(charFormat);
                    if (!string.IsNullOrEmpty(fontStyle)) fontStyle = charFormat.FontName + "_" + fontStyle;
                    if (m_privateFontStream != null && (m_privateFontStream.ContainsKey(fontStyle) || m_privateFontStream.ContainsKey(charFormat.FontName)))
                        pdfFont = CreatePdfFont(fontStyle, charFormat.FontName, subSuperScriptFont.Size, GetFontStyle(subSuperScriptFont.Style));
                    else
                        pdfFont = new PdfTrueTypeFont(subSuperScriptFont, true, false, EmbedCompleteFonts);
                    PdfBrush textPdfBrush = new PdfSolidBrush(GetTextColor(charFormat));
                    PdfStringFormat pdfFormat = PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                    PDFDrawString(bidiText, pdfFont, textPdfBrush, bounds.X, bounds.Y + resDefaultValue, pdfFormat);
                }
            }
            else if (bidiUnicode != null)
            {
                // X is not advanced after the last run, because nothing follows it.
                size = MeasureString(bidiUnicode, font, format, charFormat, false, true).Width;
                DrawUnicodeString(bidiUnicode, charFormat, font, textBrush, new RectangleF(bounds.X, bounds.Y, size, bounds.Height), format);
            }
        }

        /// <summary>
        /// Draws the unicode bidi text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="charFormat">The character format.</param>
        /// <param name="font">The font.</param>
        /// <param name="textBrush">Text brush.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="format">The format.</param>
        private void DrawUnicodeBidiText(string text, WCharacterFormat charFormat, Font font, Brush textBrush, RectangleF bounds, StringFormat format)
        {
            // Walks the string from last to first and groups characters into runs split at code
            // 255. Here bidiText holds characters below 255 and bidiUnicode holds the rest. Each
            // run is reversed back to its own order before drawing, so the run order is flipped
            // while each run reads forward. For example, "abXY" draws "XY" first and then "ab".
            // Every run goes to DrawUnicodeString with the same font.
            char[] uniChar = text.ToCharArray();
            string bidiText = null;
            string bidiUnicode = null;
            float size = 0.0f;
            for (int i = uniChar.Length - 1; i >= 0; i--)
            {
                if (uniChar[i] < 255)
                {
                    bidiText += uniChar[i].ToString();
                    if (bidiUnicode != null)
                    {
                        // The run was built backwards by the reverse loop, so it is reversed here
                        // before it is measured and drawn.
                        char[] arr = bidiUnicode.ToCharArray();
                        Array.Reverse(arr);
                        bidiUnicode = new string(arr);
                        size = MeasureString(bidiUnicode, font, format, charFormat, false, true).Width;
                        DrawUnicodeString(bidiUnicode, charFormat, font, textBrush, new RectangleF(bounds.X, bounds.Y, size, bounds.Height), format);
                        // bounds.X moves right by the run's width, so each earlier run in the
                        // string lands to the right of the later ones.
                        bounds.X += size;
                        bidiUnicode = null;
                    }
                }
                else
                {
                    bidiUnicode += uniChar[i].ToString();
                    if (bidiText != null)
                    {
                        char[] arr = bidiText.ToCharArray();
                        Array.Reverse(arr);
                        bidiText = new string(arr);
                        size = MeasureString(bidiText, font, format, charFormat, false, true).Width;
                        DrawUnicodeString(bidiText, charFormat, font, textBrush, new RectangleF(bounds.X, bounds.Y, size, bounds.Height), format);
                        bounds.X += size;
                        bidiText = null;
                    }
                }
            }
            // Only one run can be pending after the loop. It is reversed and drawn in the same way
            // as the runs inside the loop.
            if (bidiUnicode != null)
            {
                char[] arr = bidiUnicode.ToCharArray();
                Array.Reverse(arr);
                bidiUnicode = new string(arr);
                size = MeasureString(bidiUnicode, font, format, charFormat, false, true).Width;
                DrawUnicodeString(bidiUnicode, charFormat, font, textBrush, new RectangleF(bounds.X, bounds.Y, size, bounds.Height), format);
            }
            else if (bidiText != null)
            {
                char[] arr = bidiText.ToCharArray();
                Array.Reverse(arr);
                bidiText = new string(arr);
                size = MeasureString(bidiText, font, format, charFormat, false, true).Width;
                DrawUnicodeString(bidiText, charFormat, font, textBrush, new RectangleF(bounds.X, bounds.Y, size, bounds.Height), format);
            }
        }
    }
    #endregion
}
