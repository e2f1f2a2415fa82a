/*
 * Turns shape and character formatting into drawing values for PDF output. For line shapes, it
 * picks the two end points of the line from its bounds and flip flags, then builds a four-point
 * arrow head around a base point, using a length and angle supplied by the open-arrow or
 * closed-arrow helpers. For text, it works out the text colour in a fixed order of precedence:
 * revision marks, TOC hyperlink colour, explicit colour, text box theme colour, shape font colour,
 * and finally a black or white choice that contrasts with the cell, text box, paragraph or
 * highlight background. It builds fonts from the character format by adjusting the style bits,
 * normalising the font name and size, and applying substitution, alternate-font and bidi
 * overrides. Several helpers read the shared currTextRange and currParagraph fields, so those
 * fields must already point at the item being drawn.
 */
using System;
using Syncfusion.DocIO.DLS;
using System.Drawing;
using System.Drawing.Drawing2D;
using Syncfusion.DocIO.DLS.Rendering;
using System.Drawing.Imaging;
using Syncfusion.Pdf;
using Pdfg = Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Exporting;
using Syncfusion.Layouting;
using Syncfusion.Drawing;
using System.Globalization;
namespace Syncfusion.DocToPdfConverter.Rendering
{
    /// <summary>
    /// Represents PDF Drawing Context
    /// </summary>
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Code for line shape

        /// <summary>
        /// Finds the angle radians.
        /// </summary>
        /// <param name="linePoints">The line points.</param>
        /// <param name="isFromBottomToTop">True if from bottom to top.</param>
        /// <returns></returns>
        private double FindAngleRadians(PointF[] linePoints, bool isFromBottomToTop)
        {
            // Builds two rays from linePoints[0], one horizontal and one along the real line, and
            // swaps their roles by isFromBottomToTop, so only the sign of the result changes.
            // Example: (0,0) to (10,10) gives 0 - π/4 = -π/4 when false and π/4 - 0 = π/4 when
            // true.
            PointF pt1InLine1 = linePoints[0];
            PointF pt2InLine1 = new PointF(linePoints[1].X, isFromBottomToTop ? linePoints[1].Y : linePoints[0].Y);
            PointF pt1InLine2 = linePoints[0];
            PointF pt2InLine2 = new PointF(linePoints[1].X, isFromBottomToTop ? linePoints[0].Y : linePoints[1].Y);
            // Atan2 keeps the quadrant. For (10,0) to (0,10) with false, the horizontal ray gives
            // π and the line gives 3π/4, so the result is π/4.
            return Math.Atan2(pt2InLine1.Y - pt1InLine1.Y, pt2InLine1.X - pt1InLine1.X) -
                    Math.Atan2(pt2InLine2.Y - pt1InLine2.Y, pt2InLine2.X - pt1InLine2.X);
        }
        /// <summary>
        /// Finds the arrow head points.
        /// </summary>
        /// <param name="pen">The pen.</param>
        /// <param name="linePoints">The line points.</param>
        /// <param name="isFromOpenArrow">if set to <c>true</c> [is from open arrow].</param>
        /// <param name="isFromBeginArrow">if set to <c>true</c> [is from begin arrow].</param>
        /// <returns></returns>
        private PointF[] FindArrowHeadPoints(Shape shape, PdfPen pen, RectangleF bounds, PointF[] linePoints, bool isFromOpenArrow, bool isFromBeginArrow)
        {
            // Layout of the result: [0] is the base point from FindBaseLineEndPoint, [1] and [3]
            // are the two wing ends, and [2] is a copy of [0], so a polyline through all four
            // points runs wing, base, wing.
            PointF[] points = new PointF[4];
            float arrowAngle = 0;
            float arrowLength = 0;
            float adjustValue = 0;
            // All three values start at zero and are filled by the open-arrow or closed-arrow
            // helper, depending on isFromOpenArrow, using the pen width.
            GetArrowDefaultValues(shape, pen, ref arrowLength, ref arrowAngle, ref adjustValue, isFromOpenArrow, isFromBeginArrow);
            // Must run before FindLeftRightHeadPoints, which reads points[0] as the point the
            // wings grow from.
            points[0] = FindBaseLineEndPoint(shape, linePoints, adjustValue, isFromBeginArrow);
            FindLeftRightHeadPoints(shape, linePoints, ref points, arrowAngle, arrowLength, isFromBeginArrow);
            return points;
        }
        /// <summary>
        /// Finds the left and right head points.
        /// </summary>
        /// <param name="linePoints">The line points.</param>
        /// <param name="points">The points.</param>
        /// <param name="arrowAngle">The arrow angle.</param>
        /// <param name="arrowLength">Length of the arrow.</param>
        private void FindLeftRightHeadPoints(Shape shape, PointF[] linePoints, ref PointF[] points, float arrowAngle, float arrowLength, bool isFromBeginArrow)
        {
            PointF point1 = new PointF();
            PointF point2 = new PointF();
            // point1 is the far end of the line (linePoints[1] for a begin arrow, linePoints[0]
            // otherwise), and point2 is the base point, so the angle helper sees the segment that
            // leads into the arrow.
            ConstrucBasetLine(isFromBeginArrow, points[0], linePoints, ref point1, ref point2);
            double angle = FindAngleToLeftAndRightHeadPoint(shape, point1, point2, isFromBeginArrow);
            float end_x = 0, end_y = 0;
            GetEndPoint(Degree2Radian(angle - (double)arrowAngle), arrowLength, point2.X, point2.Y, out end_x, out end_y);
            points[1] = new PointF(end_x, end_y);
            points[2] = new PointF(point2.X, point2.Y);
            GetEndPoint(Degree2Radian(angle + (double)arrowAngle), arrowLength, point2.X, point2.Y, out end_x, out end_y);
            points[3] = new PointF(end_x, end_y);
        }
        /// <summary>
        /// Constructs the base t line.
        /// </summary>
        /// <param name="isFromBeginArrow">if set to <c>true</c> [is from begin arrow].</param>
        /// <param name="points">The points.</param>
        /// <param name="linePoints">The line points.</param>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        private void ConstrucBasetLine(bool isFromBeginArrow, PointF points, PointF[] linePoints, ref PointF point1, ref PointF point2)
        {
            // Only the far end point differs between the two branches; point2 is the base point
            // either way.
            if (isFromBeginArrow)
            {
                point1 = new PointF(linePoints[1].X, linePoints[1].Y);
                point2 = points;
            }
            else
            {
                point1 = new PointF(linePoints[0].X, linePoints[0].Y);
                point2 = points;
            }
        }
        /// <summary>
        /// Gets the arrow default values.
        /// </summary>
        /// <param name="pen">The pen.</param>
        /// <param name="arrowLength">Length of the arrow.</param>
        /// <param name="arrowAngle">The arrow angle.</param>
        /// <param name="adjustValue">The adjust value.</param>
        /// <param name="isFromOpenArrow">if set to <c>true</c> [is from open arrow].</param>
        /// <param name="isFromBeginArrow">if set to <c>true</c> [is from begin arrow].</param>
        private void GetArrowDefaultValues(Shape shape, PdfPen pen, ref float arrowLength, ref float arrowAngle, ref float adjustValue, bool isFromOpenArrow, bool isFromBeginArrow)
        {
            if (isFromOpenArrow)
            {
                GetOpenArrowDefaultValues(shape, pen.Width, ref arrowLength, ref arrowAngle, ref adjustValue, isFromBeginArrow);
            }
            else
            {
                GetCloseArrowDefaultValues(shape, pen.Width, ref arrowLength, ref arrowAngle, ref adjustValue, isFromBeginArrow);
            }
        }
        /// <summary>
        /// Radians to degree.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <returns></returns>
        private double RadianToDegree(double angle)
        {
            // Multiplies by 180/π. For example, π/4 gives 45.
            return angle * (180.0 / Math.PI);
        }
        /// <summary>
        /// Degree2s the radian.
        /// </summary>
        /// <param name="a">A.</param>
        /// <returns></returns>
        private double Degree2Radian(double a)
        {
            // The constant approximates π/180, so 180 gives about 3.14159. This is the inverse of
            // RadianToDegree, up to rounding.
            return (a * 0.017453292519);
        }
        /// <summary>
        /// Gets the end point.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <param name="len">The len.</param>
        /// <param name="start_x">The start_x.</param>
        /// <param name="start_y">The start_y.</param>
        /// <param name="end_x">The end_x.</param>
        /// <param name="end_y">The end_y.</param>
        private void GetEndPoint(double angle, float len, float start_x, float start_y, out float end_x, out float end_y)
        {
            // Polar offset from the start point: x moves by len·cos(angle) and y by
            // len·sin(angle). Angle 0 and length 5 from (1,2) gives (6,2).
            end_x = (float)(start_x + len * Math.Cos(angle));
            end_y = (float)(start_y + len * Math.Sin(angle));
        }
        /// <summary>
        /// Gets the line points based on flip.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="bounds">The bounds.</param>
        /// <returns>Line points</returns>
        private PointF[] GetLinePointsBasedOnFlip(Shape shape, RectangleF bounds)
        {
            // Index 0 is the start of the line and index 1 its end; flips only choose which
            // opposite corners of the bounds these are.
            PointF[] linePoints = new PointF[2];
            if (shape.FlipHorizantal && shape.FlipVertical)
            {
                // Both flips: bottom-right to top-left, which is the unflipped diagonal reversed.
                // For bounds (0,0,10,20) this gives (10,20) to (0,0).
                linePoints[0] = new PointF(bounds.Right, bounds.Bottom);
                linePoints[1] = new PointF(bounds.X, bounds.Y);
            }
            else if (shape.FlipVertical)
            {
                // Vertical flip only: bottom-left to top-right, the other diagonal.
                linePoints[0] = new PointF(bounds.X, bounds.Bottom);
                linePoints[1] = new PointF(bounds.Right, bounds.Y);
            }
            else if (shape.FlipHorizantal)
            {
                // Horizontal flip only: top-right to bottom-left, the same diagonal as the
                // vertical case but in the opposite direction.
                linePoints[0] = new PointF(bounds.Right, bounds.Y);
                linePoints[1] = new PointF(bounds.X, bounds.Bottom);
            }
            else
            {
                // No flip: top-left to bottom-right, for example (0,0) to (10,20).
                linePoints[0] = new PointF(bounds.X, bounds.Y);
                linePoints[1] = new PointF(bounds.Right, bounds.Bottom);
            }
            return linePoints;
        }
         #endregion

         #region Methods to get the font attributes

        /// <summary>
        ///  Returns whether the current text contains only the soft-hyphen which has been wrapped in the page.
        /// </summary>
        /// <param name="ltWidget">ltWidget</param>
        /// <returns>True if the widget is a wrapped soft-hyphen.</returns>
        private bool IsSoftHyphen(LayoutedWidget ltWidget)
        {
            bool result = false;
            if (ltWidget != null)
            {
                // A split piece is unwrapped to the text range it was cut from, so each part of a
                // split run is tested against the same full text.
                WTextRange txtRange = ltWidget.Widget is WTextRange ? ltWidget.Widget as WTextRange : ltWidget.Widget is SplitStringWidget ? (ltWidget.Widget as SplitStringWidget).RealStringWidget as WTextRange : null;
                if (txtRange != null)
                {
                    // Matches only when the whole text is exactly the single character U+001F; any
                    // other text, or longer text containing it, gives false.
                    if (txtRange.Text == '\u001F'.ToString())
                    {
                        // A zero-width occurrence counts as not shown, so only an entry that takes
                        // up width on the line returns true.
                        if (ltWidget.Bounds.Width > 0)
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the string format.
        /// </summary>
        /// <param name="charFormat">The character format.</param>
        /// <returns></returns>
        private StringFormat GetStringFormat(WCharacterFormat charFormat)
        {
            // Starts from a copy of GenericTypographic so that changing the flags does not alter
            // the shared static instance.
            StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
            // Clearing NoFontFallback lets GDI+ fall back to another font for glyphs the chosen
            // font lacks. MeasureTrailingSpaces keeps trailing blanks in measured widths, and
            // NoClip lets glyphs draw past the layout box.
            stringFormat.FormatFlags &= ~StringFormatFlags.NoFontFallback;
            stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            stringFormat.FormatFlags |= StringFormatFlags.NoClip;
            stringFormat.Trimming = StringTrimming.Word;
            // Right-to-left direction is set only for bidi runs; other runs keep the default
            // direction.
            if (charFormat.Bidi)
                stringFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            return stringFormat;
        }
        /// <summary>
        /// Gets the brush.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        private System.Drawing.SolidBrush GetBrush(Color color)
        {
            // Each call returns a new brush, which the caller owns; the GDI+ SolidBrush is
            // disposable.
            return new SolidBrush(color);
        }
        /// <summary>
        /// Gets the PDF brush.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        private PdfSolidBrush GetPDFBrush(Color color)
        {
            return new PdfSolidBrush(color);
        }
        /// <summary>
        /// Gets the color of the text.
        /// </summary>
        /// <param name="charFormat">The character format.</param>
        /// <returns></returns>
        private Color GetTextColor(WCharacterFormat charFormat)
        {
            Color textColor = Color.Black;
            bool IsParaFormat = false;

            // The paragraph that owns the current text range takes priority over currParagraph, so
            // background checks use the text's own paragraph.
            WParagraph paragraph = this.currParagraph;
            if (this.currTextRange != null)
            {
                paragraph = currTextRange.Owner as WParagraph;
            }

            // The paragraph's owner entity (for example a text box, shape or table cell) decides
            // which fallbacks below apply.
            Entity oldOwner = null;
            if (paragraph != null)
                oldOwner = paragraph.GetOwnerEntity();

            // Revision colours win over every other rule and return at once, but only when a
            // current text range exists and the document shows revision marks.
            if (this.currTextRange != null && this.currTextRange.Document.RevisionOptions.ShowRevisionMarks)
            {
                if (charFormat.IsInsertRevision && IsNeedToShowInsertionMarkups(charFormat))
                {
                    textColor = this.currTextRange.Document.RevisionOptions.InsertedTextColor;
                    return textColor;
                }

                // Checked only when the insertion case did not return, so a run marked as both
                // inserted and deleted gets the inserted colour if insertions are shown.
                if (charFormat.IsDeleteRevision && IsNeedToShowDeletionMarkups(charFormat))
                {
                    textColor = this.currTextRange.Document.RevisionOptions.DeletedTextColor;
                    return textColor;
                }
            }

            // TOC entries that sit inside a hyperlink field take the paragraph style colour
            // instead of the hyperlink style colour, unless the run sets its own different colour.
            if (isTOCParagraphInHyperLink(currTextRange))
            {
                // Property key 1 being present in the run's own property table means the colour is
                // set directly on this run, not only inherited.
                if (charFormat.PropertiesHash.ContainsKey(1))
                {
                    WCharacterStyle charStyle = charFormat.CharStyle;
                    // When the run's colour merely equals the Hyperlink style's colour, it is
                    // treated as coming from that style and the paragraph style colour is used
                    // instead.
                    if (charStyle != null && charStyle.Name == "Hyperlink" && charStyle.CharacterFormat.TextColor == charFormat.TextColor)
                    {
                        textColor = paragraph.ParaStyle != null ? paragraph.ParaStyle.CharacterFormat.TextColor : Color.Black;
                    }
                    else
                        textColor = charFormat.TextColor;
                }
                else
                    textColor = paragraph.ParaStyle != null ? paragraph.ParaStyle.CharacterFormat.TextColor : Color.Black;
                // An empty result here sends the TOC case to the fallback block below, which picks
                // black or white.
                IsParaFormat = textColor == Color.Empty;
            }
            else if (charFormat.TextColor != Color.Empty)
            {
                // An explicit run colour wins over the text box and shape colours.
                textColor = charFormat.TextColor;
            }
            else if (oldOwner is WTextBox && (oldOwner as WTextBox).TextBoxFormat.TextThemeColor != Color.Empty)
            {
                textColor = (oldOwner as WTextBox).TextBoxFormat.TextThemeColor;
            }
            else if (oldOwner is Shape)
            {
                Shape shape = oldOwner as Shape;
                Color fontRefColor = shape.FontRefColor;
                if (fontRefColor != Color.Empty)
                {
                    textColor = fontRefColor;
                }
                else
                    IsParaFormat = true;
            }
            else
                IsParaFormat = true;

            // Fallback block: starts from black and lets each later check override the earlier
            // ones. Its order is cell background, cell texture, text box fill, paragraph
            // background, and lastly the run highlight. With a null paragraph, the colour chosen
            // above is kept as it is.
            if (IsParaFormat && paragraph != null)
            {
                textColor = Color.Black;
                if (paragraph.IsInCell)
                {
                    CellFormat cellFormat = (paragraph.GetOwnerEntity() as WTableCell).CellFormat;
                    // A non-empty cell back colour that WordColor.IsNotVeryDarkColor rejects
                    // switches the text to white.
                    if (cellFormat.BackColor != Color.Empty && !WordColor.IsNotVeryDarkColor(cellFormat.BackColor))
                    {
                        textColor = Color.White;
                    }

                    TextureStyle textureStyle = cellFormat.TextureStyle;
                    if (textureStyle != TextureStyle.TextureNone)
                    {
                        Color foreColor = cellFormat.ForeColor;
                        Color backColor = cellFormat.BackColor;
                        // Percent textures read their value from the enum name. For example, a
                        // name such as Texture12Pt5Percent becomes "12.5", which is parsed with
                        // the invariant culture so the dot is always read as the decimal
                        // separator.
                        if (textureStyle.ToString().Contains("Percent"))
                        {
                            // An empty back colour is taken as white, so the shading percentage
                            // still has a base colour to mix with.
                            if (backColor.IsEmpty)
                                backColor = Color.White;
                            string percent = textureStyle.ToString().Replace("Texture", "").Replace("Percent", "").Replace("Pt", ".");
                            float percentValue = float.Parse(percent, CultureInfo.InvariantCulture);
                            // Replaces the fore colour with the result of combining the fore and
                            // back colours at that percentage, so the darkness test below sees the
                            // shade that is actually shown.
                            foreColor = GetForeColor(foreColor, backColor, percentValue);
                        }
                        // && binds tighter than ||: the test is (non-empty fore colour with a
                        // percent texture, or a solid texture) together with a dark fore colour.
                        // Other textures force black, even if the cell back colour chose white
                        // above.
                        if ((foreColor != Color.Empty && textureStyle.ToString().Contains("Percent") || textureStyle == TextureStyle.TextureSolid)
                            && !WordColor.IsNotVeryDarkColor(foreColor))
                        {
                            textColor = Color.White;
                        }
                        else
                            textColor = Color.Black;
                    }
                }
                // A dark text box fill overrides the cell-based choice with white.
                if (oldOwner is WTextBox && (oldOwner as WTextBox).TextBoxFormat != null)
                {
                    if ((oldOwner as WTextBox).TextBoxFormat.FillColor != Color.Empty && !WordColor.IsNotVeryDarkColor((oldOwner as WTextBox).TextBoxFormat.FillColor))
                    {
                        textColor = Color.White;
                    }
                }
                if (paragraph.ParagraphFormat.BackColor != Color.Empty && !WordColor.IsNotVeryDarkColor(paragraph.ParagraphFormat.BackColor))
                {
                    textColor = Color.White;
                }

                // The run's highlight is the last check and always decides: light gives black and
                // dark gives white, whatever the earlier steps chose.
                if (charFormat.TextBackgroundColor != Color.Empty)
                {
                    if (WordColor.IsNotVeryDarkColor(charFormat.TextBackgroundColor))
                        textColor = Color.Black;
                    else
                        textColor = Color.White;
                }
            }
            return textColor;
        }
        /// <summary>
        /// Determines whether [is need to show insertion markups] [the specified character format].
        /// </summary>
        /// <param name="characterFormat">The character format.</param>
        private bool IsNeedToShowInsertionMarkups(WCharacterFormat characterFormat)
        {
            // Null-safe: a null format or a format with no document gives false. Otherwise this
            // tests the Insertions flag of the ShowMarkup bit set.
            return characterFormat != null && characterFormat.Document != null && (characterFormat.Document.RevisionOptions.ShowMarkup & ShowMarkupType.Insertions) == ShowMarkupType.Insertions;
        }

        /// <summary>
        /// Determines whether [is need to show deletion markups] [the specified character format].
        /// </summary>
        /// <param name="characterFormat">The character format.</param>
        private bool IsNeedToShowDeletionMarkups(WCharacterFormat characterFormat)
        {
            // Deletions also need ShowDeletedText; with the Deletions flag set but deleted text
            // hidden, the result is false.
            return characterFormat != null && characterFormat.Document != null && (characterFormat.Document.RevisionOptions.ShowMarkup & ShowMarkupType.Deletions) == ShowMarkupType.Deletions && characterFormat.Document.RevisionOptions.ShowDeletedText;
        }
        /// <summary>
        /// Gets Font for TextRange with font properties.
        /// </summary>
        /// <param name="txtRange">Text range</param>
        /// <param name="charFormat">Character format</param>
        /// <param name="text">Text</param>
        /// <returns>Font</returns>
        public Font GetFont(WTextRange txtRange, WCharacterFormat charFormat, string text)
        {
            Font result = null;
            string fontName = null;
            float fontSize = 0;
            FontStyle fontStyle = FontStyle.Regular;
            // Without a text range, or without a paragraph that owns it, the run-specific rules
            // below cannot apply, so the format-only overload does the work.
            if (txtRange == null)
            {
                return this.GetFont(charFormat, text);
            }
            WParagraph para = txtRange.OwnerParagraph;
            if (para == null)
            {
                return this.GetFont(charFormat, text);
            }
            // The font name comes from the range's own format, while the size comes from the
            // charFormat argument, so the two can describe different formats.
            fontName = txtRange.CharacterFormat.FontName;
            fontSize = charFormat.FontSize;
            if (txtRange != null && txtRange.CharacterFormat != null)
            {
                string charStyleName = txtRange.CharacterFormat.CharStyleName;
                FontStyle currentFontStyle = this.GetFontStyle(charFormat);
                if (!(charStyleName == "Hyperlink") || !(this.IsTOC(txtRange)))
                {
                    fontStyle = currentFontStyle;
                }
                if (this.IsTOC(txtRange))
                {
                    // In a TOC, a run with the hyperlink style (name compared case-insensitively,
                    // or style id 85) drops the style bits its character style adds. Example:
                    // current Bold|Underline with a style giving Underline leaves Bold.
                    fontStyle = (txtRange.CharacterFormat.CharStyle != null && (charStyleName != null && charStyleName.ToLower() == "hyperlink" || txtRange.CharacterFormat.CharStyle.StyleId == 85) ?
                        currentFontStyle & ~GetFontStyle(txtRange.CharacterFormat.CharStyle.CharacterFormat) : currentFontStyle);
                }
            }
            // Space-only runs that are not tabs lose underline and strikeout when nothing with
            // content follows them, so trailing blanks at the end of a paragraph are not
            // underlined.
            if (txtRange.Text.Trim(' ') == string.Empty && !(((IWidget)txtRange).LayoutInfo is TabsLayoutInfo))
            {
                if ((charFormat.UnderlineStyle != UnderlineStyle.None) || charFormat.Font.Strikeout)
                {
                    if (txtRange.NextSibling == null)
                    {
                        fontStyle &= ~FontStyle.Underline;
                        fontStyle &= ~FontStyle.Strikeout;
                    }
                    else if (txtRange.NextSibling != null)
                    {
                        Entity entity = txtRange.NextSibling as Entity;
                        // Skips over following space-only, non-tab text ranges to find the next
                        // entity that could carry visible text.
                        while ((entity is WTextRange) && ((entity as WTextRange).Text.Trim(' ') == string.Empty) && !((entity as WTextRange).m_layoutInfo is TabsLayoutInfo))
                        {
                            entity = entity.NextSibling as Entity;
                        }
                        // After the loop, the entity is null, a non-text item, or a text range
                        // with content or a tab. The marks are kept only in the last case; a
                        // following field or picture still removes them.
                        if (!((entity != null) && (entity is WTextRange) && ((entity as WTextRange).Text.Trim(' ') != string.Empty || (entity as WTextRange).m_layoutInfo is TabsLayoutInfo)))
                        {
                            fontStyle &= ~FontStyle.Underline;
                            fontStyle &= ~FontStyle.Strikeout;
                        }
                    }
                }
            }

            // When property key 72 holds a value and the text is detected as Unicode, the font
            // name is taken from the format's font hint instead of the plain font name.
            if (charFormat.HasValue(72) && IsUnicodeText(text))
            {
                fontName = charFormat.GetFontNameFromHint();
            }
            // Only the family name is kept; bold comes from the style bits.
            if (fontName == "Times New Roman Bold")
            {
                fontName = "Times New Roman";
            }
            // A zero size is replaced by 0.5, so font creation never receives a size of zero.
            if (fontSize == 0)
            {
                fontSize = 0.5f;
            }
            // This name always goes through the document's substitution table, falling back to
            // Arial, and the font comes from FontSettings instead of CreateFont.
            if (fontName == "ArialUnicodeMS")
            {
                if (charFormat.Document.FontSubstitutionTable.ContainsKey(fontName))
                {
                    fontName = charFormat.Document.FontSubstitutionTable[fontName];
                }
                else
                {
                    fontName = "Arial";
                }
                result = charFormat.Document.FontSettings.GetFont(fontName, fontSize, fontStyle);
            }
            else
            {
                result = this.CreateFont(fontName, fontSize, fontStyle);
                // When FontNames is set and the created font's name is not among its values, the
                // font is looked up again through the alternate-font path.
                if (this.FontNames != null && !this.FontNames.ContainsValue(result.Name))
                {
                    UpdateAlternateFont(charFormat, fontName, ref result);
                }
            }
            if (txtRange.CharacterFormat.Bidi)
            {
                // The style passed here is freshly computed from the range's format, so a font
                // replaced through FontNameBidi does not keep the TOC and trailing-space
                // adjustments made above.
                result = UpdateBidiFont(txtRange.CharacterFormat, result, fontSize, this.GetFontStyle(txtRange.CharacterFormat));
            }
            return result;
        }
        /// <summary>
        /// Gets the font style.
        /// </summary>
        /// <param name="charFormat">The character format.</param>
        /// <returns></returns>
        private FontStyle GetFontStyle(WCharacterFormat charFormat)
        {
            FontStyle fontStyle = FontStyle.Regular;
            if (charFormat.Bold)
                fontStyle |= FontStyle.Bold;
            if (charFormat.Italic)
                fontStyle |= FontStyle.Italic;
            if (charFormat.UnderlineStyle != UnderlineStyle.None)
                fontStyle |= FontStyle.Underline;
            if (charFormat.Strikeout)
                fontStyle |= FontStyle.Strikeout;
            // Adds at most one revision effect. Insertion is checked first, so a run marked both
            // ways gets only the insertion effect. charFormat.Document must not be null here.
            if (charFormat.Document.RevisionOptions.ShowRevisionMarks)
            {
                if (charFormat.IsInsertRevision && IsNeedToShowInsertionMarkups(charFormat))
                {
                    fontStyle |= GetTextEffect(charFormat.Document.RevisionOptions.InsertedTextEffect);
                }
                else if (charFormat.IsDeleteRevision && IsNeedToShowDeletionMarkups(charFormat))
                {
                    fontStyle |= GetTextEffect(charFormat.Document.RevisionOptions.DeletedTextEffect);
                }
            }
            return fontStyle;
        }
        /// <summary>
        /// Maps a revision text effect to one FontStyle bit. Effects not listed map to Regular
        /// (zero), so OR-ing the result adds nothing.
        /// </summary>
        FontStyle GetTextEffect(RevisedTextEffect effect)
        {
            FontStyle fontStyle = FontStyle.Regular;
            switch (effect)
            {
                case RevisedTextEffect.BoldText:
                    fontStyle = FontStyle.Bold;
                    break;
                case RevisedTextEffect.ItalicText:
                    fontStyle = FontStyle.Italic;
                    break;
                case RevisedTextEffect.StrikeThrough:
                    fontStyle = FontStyle.Strikeout;
                    break;
                case RevisedTextEffect.UnderlineText:
                    fontStyle = FontStyle.Underline;
                    break;
            }
            return fontStyle;
        }
        /// <summary>
        /// Updates the alternate font.
        /// </summary>
        /// <param name="charFormat">The char format.</param>
        /// <param name="fontName">Name of the font.</param>
        /// <param name="font">The font.</param>
        private void UpdateAlternateFont(WCharacterFormat charFormat, string fontName, ref Font font)
        {
            // The substitution is used only when the table has the requested name and the created
            // font did not already resolve to that name.
            if (charFormat.Document != null && charFormat.Document.FontSubstitutionTable.ContainsKey(fontName) && fontName != font.Name)
            {
                fontName = charFormat.Document.FontSubstitutionTable[fontName];
            }
            // Always replaces the font, keeping its size and style and using the substituted name
            // or the original one.
            font = charFormat.Document.FontSettings.GetFont(fontName, font.Size, font.Style);
        }

        /// <summary>
        /// Determines whether the specified text range is in a table of contents paragraph.
        /// </summary>
        /// <param name="txtRange">The text range.</param>
        /// <returns>
        ///   <c>true</c> if the text range is in a table of contents paragraph; otherwise, <c>false</c>.
        /// </returns>
        public bool IsTOC(WTextRange txtRange)
        {
            // Decides by the first child of the owning paragraph only: a TableOfContent entry, or
            // a hyperlink field whose bookmark name starts with "_Toc", marks the whole paragraph
            // as TOC.
            if (txtRange != null && txtRange.Owner is WParagraph && ((txtRange.Owner as WParagraph).ChildEntities.FirstItem) != null)
            {
                if ((txtRange.OwnerParagraph.ChildEntities.FirstItem) is TableOfContent ||
                    ((txtRange.OwnerParagraph.ChildEntities.FirstItem) is WField
                    && (txtRange.OwnerParagraph.ChildEntities.FirstItem as WField).FieldType == FieldType.FieldHyperlink
                    && new Hyperlink(txtRange.OwnerParagraph.ChildEntities.FirstItem as WField).BookmarkName != null
                    && new Hyperlink(txtRange.OwnerParagraph.ChildEntities.FirstItem as WField).BookmarkName.StartsWithExt("_Toc")))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Callers test for WField first; here the as-cast result is used directly, so a non-field
        /// item must never be passed in.
        /// </summary>
        bool isHyperlinkField(Entity item)
        {
            return (item as WField).FieldType == FieldType.FieldHyperlink
                    && (new Hyperlink(item as WField).BookmarkName != null && new Hyperlink(item as WField).BookmarkName.StartsWithExt("_Toc"));
        }
        /// <summary>
        /// Unlike IsTOC, this is true only when the range itself lies inside the TOC hyperlink
        /// field's range, not merely in a TOC paragraph.
        /// </summary>
        internal bool isTOCParagraphInHyperLink(WTextRange txtRange)
        {
            IWParagraph ownerPara = null;
            if (txtRange != null && txtRange.Owner is WParagraph && ((txtRange.Owner as WParagraph).ChildEntities.FirstItem) != null)
            {
                ownerPara = txtRange.Owner as WParagraph;
                if (ownerPara.ChildEntities.FirstItem is TableOfContent)
                {
                    // Starts at 1 because index 0 is the TableOfContent entry. Only the first TOC
                    // hyperlink field is tested: if the range is not inside it, the loop stops and
                    // the result is false.
                    for (int i = 1; i < ownerPara.ChildEntities.Count; i++)
                    {
                        if (ownerPara.ChildEntities[i] is WField && isHyperlinkField(ownerPara.ChildEntities[i]))
                        {
                            if (!IsTextRangeFound(ownerPara.ChildEntities[i] as WField, txtRange))
                                break;
                            return true;
                        }
                    }
                }
                else if ((ownerPara.ChildEntities.FirstItem) is WField
                    && isHyperlinkField(ownerPara.ChildEntities.FirstItem))
                {
                    if (IsTextRangeFound(ownerPara.ChildEntities.FirstItem as WField, txtRange))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Matches by reference over the field's range items, so an equal but separate text range
        /// object does not match.
        /// </summary>
        private bool IsTextRangeFound(Entity hyperLinkField, WTextRange textRange)
        {
            if (hyperLinkField != null)
            {
                for (int itemIndex = 0; itemIndex < (hyperLinkField as WField).Range.Count; itemIndex++)
                {
                    if ((hyperLinkField as WField).Range.InnerList[itemIndex] is WTextRange
                        && (hyperLinkField as WField).Range.InnerList[itemIndex] == (object)textRange)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the font.
        /// </summary>
        /// <param name="charFormat">The character format.</param>
        /// <returns></returns>
        public Font GetFont(WCharacterFormat charFormat, string text)
        {
            Font font = null;
            string fontName = charFormat.FontName;
            float fontSize = charFormat.FontSize;
            FontStyle fontStyle = GetFontStyle(charFormat);
            // Hyperlink-styled runs are underlined unless the current text range is in a TOC or
            // property key 7 is set directly on the format. This relies on currTextRange, not on a
            // parameter.
            if (charFormat.CharStyleName != null && charFormat.CharStyleName.ToLower().Equals("hyperlink"))
            {
                if (!(IsTOC(this.currTextRange)))
                {
                    if (!charFormat.HasKey(7))
                        fontStyle |= FontStyle.Underline;
                }
            }
            // For numbered list labels, underline follows the list level's font: it is added when
            // the level is underlined and removed when it is not, whatever the run says.
            if (IsListCharacter && currParagraph != null && currParagraph.ListFormat.ListType == ListType.Numbered
                && currParagraph.ListFormat.CurrentListLevel != null)
            {
                if (currParagraph.ListFormat.CurrentListLevel.CharacterFormat.Font.Underline)
                {
                    if ((fontStyle & FontStyle.Underline) == 0)
                    {
                        fontStyle = fontStyle | FontStyle.Underline;
                    }
                }
                else if ((fontStyle & FontStyle.Underline) != 0)
                {
                    fontStyle &= ~FontStyle.Underline;
                }
            }


            if (charFormat.HasValue(72) && IsUnicodeText(text))
            {
                fontName = charFormat.GetFontNameFromHint();
            }
            if (fontName == "Times New Roman Bold")
            {
                fontName = "Times New Roman";
            }
            if (fontSize == 0)
            {
                fontSize = 0.5f;
            }
            if (fontName == "ArialUnicodeMS")
            {
                if (charFormat.Document.FontSubstitutionTable.ContainsKey(fontName))
                {
                    fontName = charFormat.Document.FontSubstitutionTable[fontName];
                }
                else
                {
                    fontName = "Arial";
                }
                font = charFormat.Document.FontSettings.GetFont(fontName, fontSize, fontStyle);
            }
            else
            {
                font = CreateFont(fontName, fontSize, fontStyle);
                if (this.FontNames != null && !this.FontNames.ContainsValue(font.Name))
                {
                    UpdateAlternateFont(charFormat, fontName, ref font);
                }
            }
            if (charFormat.Bidi)
            {
                // Unlike the text range overload, the bidi font here keeps the style computed
                // above, including any hyperlink or list underline changes.
                font = UpdateBidiFont(charFormat, font, fontSize, fontStyle);
            }
            return font;
        }

        /// <summary>
        /// Applies the bidi overrides in two steps, and the second step uses the font's current
        /// name. Example: Arial 11 with bidi Tahoma 14 becomes Tahoma at 11, then Tahoma at 14.
        /// </summary>
        private Font UpdateBidiFont(WCharacterFormat charFormat, Font font, float fontSize, FontStyle fontStyle)
        {
            // A null or empty bidi name, or one equal to FontName, keeps the incoming font.
            if (!string.IsNullOrEmpty(charFormat.FontNameBidi))
            {
                if (charFormat.FontName != charFormat.FontNameBidi)
                    font = charFormat.Document.FontSettings.GetFont(charFormat.FontNameBidi, fontSize, fontStyle);
            }
            // The size override keeps the current font's own style, not the fontStyle argument.
            if (charFormat.FontSize != charFormat.FontSizeBidi)
            {
                font = charFormat.Document.FontSettings.GetFont(font.Name, charFormat.FontSizeBidi, font.Style);
            }
            return font;
        }

        #endregion    
    }
}
