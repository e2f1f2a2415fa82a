/*
 * Measures the on-screen width of text ranges and builds arrowheads for line shapes onto a
 * PdfPath. On the text side, MeasureTextRange picks the character format, font and text direction
 * for a range, then hands off to MeasureString overloads. MeasureSmallCapString and
 * MeasureUnicodeString split text into runs, measure each run with its own font and add up the
 * widths. On the shape side, DrawArrowHead handles the end arrow first and then the begin arrow,
 * and they share an endPoint passed by ref so that one shaft segment can join both heads. The
 * Get*DefaultValues tables turn arrow width, arrow length and line width into a head length, angle
 * and adjust value, and the angle helpers orient the head according to the shape's flip state.
 */
using System;
using System.Drawing;
using Syncfusion.DocIO;

//Document/Bitmap/Open/Save/Merge namespaces
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.DocIO.ReaderWriter.DataStreamParser.Escher;

using Syncfusion.Layouting;

//PDF namsepaces
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;


namespace Syncfusion.DocToPdfConverter.Rendering
{
    /// <summary>
    /// Used to draw a text and TextBox elements.
    /// </summary>
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Public methods
        
        #region [May removed later]
        /// <summary>
        /// Sorts characters into two groups. Uppercase letters and non-letters other than space
        /// keep full size. Lowercase letters and spaces are uppercased and measured with a smaller
        /// font. The two widths are summed into size.Width, and the caller's Height is left as it
        /// was.
        /// </summary>
        private void MeasureSmallCapString(string text, ref SizeF size, System.Drawing.Font font, StringFormat format, WCharacterFormat charFormat)
        {
            float defaultWidth = 0;

            // The reduced font is 80% of the original size, but drops to 2 when that would not
            // exceed 3. For example, 12 gives 9.6, while 3.5 gives 2.8 and so becomes 2.
            System.Drawing.Font adjustedFont = charFormat.Document.FontSettings.GetFont
                (font.Name, (font.Size * 0.8 > 3) ? (float)(font.Size * 0.8) : 2, font.Style);

            string upperCaseTxt = string.Empty;
            string repString = string.Empty;
            
            foreach (char txt in text)
            {
                // && binds tighter than ||, so this reads as IsUpper OR (not a letter AND not a
                // space). Digits and punctuation stay full size, while a space joins the reduced
                // group.
                if (Char.IsUpper(txt) || !Char.IsLetter(txt) && !txt.Equals(ControlChar.SpaceChar))
                {
                    upperCaseTxt += txt.ToString();
                }
                else
                {
                    repString += txt.ToString();
                }
            }

            // IsKernFont picks which surface does the measuring: Graphics when set, GraphicsBmp
            // otherwise. The same choice is repeated for every measurement in this class.
            if (charFormat.IsKernFont)
            {
                // Each group is measured as one string, so the width is that of the groups and not
                // of the characters in their original order.
                defaultWidth = Graphics.MeasureString(upperCaseTxt, font, new PointF(0, 0), format).Width;
                defaultWidth += Graphics.MeasureString(repString.ToUpper(), adjustedFont, new PointF(0, 0), format).Width;
            }
            else
            {
                defaultWidth = GraphicsBmp.MeasureString(upperCaseTxt, font, new PointF(0, 0), format).Width;
                defaultWidth += GraphicsBmp.MeasureString(repString.ToUpper(), adjustedFont, new PointF(0, 0), format).Width;
            }
           
            size.Width = defaultWidth;
        }
        /// <summary>
        /// Walks the characters and groups consecutive ones by whether IsUnicodeText accepts them.
        /// Runs it accepts are measured with font, and runs it rejects with defaultFont. A run is
        /// measured and cleared when the kind of character changes, and the last run is measured
        /// after the loop. text must not be empty, because text[0] is read at the end.
        /// </summary>
        private SizeF MeasureUnicodeString(string text, System.Drawing.Font font, System.Drawing.Font defaultFont, StringFormat format, WCharacterFormat charFormat)
        {
            char[] txtChars = text.ToCharArray();
            string txt = null;
            string unicode = null;
            // Arial and Times New Roman are swapped for Arial Unicode MS at the same size and
            // style, fetched through the document's font settings. That font then measures the
            // accepted runs and the returned height.
            if (font.Name == "Arial" || font.Name == "Times New Roman")
                font = charFormat.Document.FontSettings.GetFont("Arial Unicode MS", font.Size, font.Style);
            if (font.Name == "Arial Narrow" && font.Style == System.Drawing.FontStyle.Bold)
                text = text.Replace(ControlChar.NonBreakingSpaceChar, ControlChar.SpaceChar);

            // Holds the total width of all runs.
            float addtionalSpace = 0f;
            for (int i = 0; i < txtChars.Length; i++)
            {
                // Example: for characters a, b, X, c where only X is accepted, "ab" is measured
                // when X arrives, "X" is measured when c arrives, and "c" is measured after the
                // loop.
                if (!IsUnicodeText(txtChars[i].ToString()))
                {
                    // Appending a char to a null string starts a new string, so a null run means
                    // no pending characters of that kind.
                    txt += txtChars[i];
                    if (unicode != null)
                    {
                        // When the format has sub- or superscript, the font is fetched again at
                        // the size given by GetSubSuperScriptFontSize. Otherwise it is used
                        // unchanged.
                        System.Drawing.Font subFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ?
                           charFormat.Document.FontSettings.GetFont(font.Name, GetSubSuperScriptFontSize(font), font.Style) : font;
                        if (charFormat.IsKernFont)
                        {
                            addtionalSpace += Graphics.MeasureString(unicode, subFont, new PointF(0, 0), format).Width;
                        }
                        else
                        {
                            addtionalSpace += GraphicsBmp.MeasureString(unicode, subFont, new PointF(0, 0), format).Width;
                        }
                        // Clearing the flushed run keeps at most one of unicode and txt pending at
                        // any time.
                        unicode = null;
                    }
                }
                else
                {
                    unicode += txtChars[i];
                    if (txt != null)
                    {
                        System.Drawing.Font subFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ?
                             charFormat.Document.FontSettings.GetFont(defaultFont.Name, GetSubSuperScriptFontSize(defaultFont), defaultFont.Style) : defaultFont;
                        if (charFormat.IsKernFont)
                        {
                            addtionalSpace += Graphics.MeasureString(txt, subFont, new PointF(0, 0), format).Width;
                        }
                        else
                        {
                            addtionalSpace += GraphicsBmp.MeasureString(txt, subFont, new PointF(0, 0), format).Width;
                        }
                        txt = null;
                    }
                }
            }

            // After the loop only one of the two runs can still be pending, so this pair of
            // branches flushes whichever remains.
            if (unicode != null)
            {
                System.Drawing.Font subFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ?
                   charFormat.Document.FontSettings.GetFont(font.Name, GetSubSuperScriptFontSize(font), font.Style) : font;
                if (charFormat.IsKernFont)
                {
                    addtionalSpace += Graphics.MeasureString(unicode, subFont, new PointF(0, 0), format).Width;
                }
                else
                {
                    addtionalSpace += GraphicsBmp.MeasureString(unicode, subFont, new PointF(0, 0), format).Width;
                }
            }
            else if (txt != null)
            {
                System.Drawing.Font subFont = charFormat != null && charFormat.SubSuperScript != SubSuperScript.None ?
                   charFormat.Document.FontSettings.GetFont(defaultFont.Name, GetSubSuperScriptFontSize(defaultFont), defaultFont.Style) : defaultFont;
                if (charFormat.IsKernFont)
                {
                    addtionalSpace += Graphics.MeasureString(txt, subFont, new PointF(0, 0), format).Width;
                }
                else
                {
                    addtionalSpace += GraphicsBmp.MeasureString(txt, subFont, new PointF(0, 0), format).Width;
                }
            }
            // The height comes from measuring the first character with font, and the width is then
            // replaced by the sum of the run widths.
            SizeF size = Graphics.MeasureString(text[0].ToString(), font, new PointF(0, 0), format);
            size.Width = addtionalSpace;
            return size;
        }
        #endregion

        /// <summary>
        /// Measure the TextRange
        /// </summary>
        /// <param name="txtRange"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public SizeF MeasureTextRange(WTextRange txtRange, string text)
        {
            // The range's own character format is used unless the special case below applies.
            WParagraph p = txtRange.OwnerParagraph;
            WCharacterFormat txtRangeCharFormat = txtRange.CharacterFormat;
            string txtRngTxt = txtRange.Text;
            string trimData = txtRngTxt.Trim(' ');
            // A range made only of spaces that is also the whole text of its paragraph is measured
            // with the paragraph's break character format. Trim(' ') removes only spaces, so tabs
            // still count as content.
            if (trimData == string.Empty && p != null && p.Text == txtRange.Text)
            {
                txtRangeCharFormat = p.BreakCharacterFormat;
            }
            // The font cached in the range's layout info is preferred. Without layout info,
            // GetFont derives the font from the range, the chosen format and the text.
            System.Drawing.Font DrawFont = txtRange.m_layoutInfo != null ? txtRange.m_layoutInfo.Font.GetFont(txtRange.Document) : GetFont(txtRange, txtRangeCharFormat, text);
            // Copies the shared StringFormt so that toggling the right-to-left flag never changes
            // the instance other callers use.
            StringFormat strFormat = new StringFormat(this.StringFormt);
            if (txtRangeCharFormat.Bidi)
            {
                strFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            }
            else
            {
                strFormat.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
            }
            // For TOC ranges with a paragraph style, direction comes from the paragraph style's
            // character format and replaces the direction just set from the range.
            if (this.IsTOC(txtRange) && txtRange.GetOwnerParagraphValue().ParaStyle != null)
            {
                strFormat = new StringFormat(this.StringFormt);
                if (txtRange.OwnerParagraph.ParaStyle.CharacterFormat.Bidi)
                {
                    strFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                }
                else
                {
                    strFormat.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
                }
            }

            // AllCaps is applied by uppercasing before measuring, so the width reflects the
            // uppercase glyphs.
            if (text != null && txtRangeCharFormat.AllCaps)
            {
                text = text.ToUpper();
            }

            SizeF size;
            System.Drawing.Font defaultFont = this.GetDefaultFont(DrawFont, txtRangeCharFormat);

            // The two-font overload is used only when the default font differs from the draw font
            // and IsUnicodeText accepts the text. Any other text goes through the single-font
            // overload.
            if (DrawFont.Name != defaultFont.Name && this.IsUnicodeText(text))
            {
                size = this.MeasureString(text, DrawFont, defaultFont, strFormat, txtRangeCharFormat);
            }
            else
                size = this.MeasureString(text, DrawFont, strFormat, txtRangeCharFormat, false);


            return size;
        }

        /// <summary>
        /// Finds Ascent of Font
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public float GetAscent(System.Drawing.Font font)
        {
            // Delegates to the FontMetric helper.
            return this.FontMetric.Ascent(font);
        }
       
        #region Arrow head implementation
        /// <summary>
        /// Resets isArrowHeadExist, then handles the end arrow before the begin arrow. Styles other
        /// than Triangle and Open match no case, so the flag stays false and the path is not
        /// touched for that end.
        /// </summary>
        private void DrawArrowHead(Shape shape, PdfPen pen, RectangleF bounds, ref bool isArrowHeadExist, ref PdfPath path, PointF[] linePoints)
        {
            isArrowHeadExist = false;
            // Stays (0,0) unless an end arrow is drawn while a begin arrow also exists. The begin
            // methods treat (0,0) as "no stored point".
            PointF endPoint = new PointF(0, 0);
            switch (shape.LineFormat.EndArrowheadStyle)
            {
                case ArrowheadStyle.ArrowheadTriangle:
                    this.DrawCloseEndArrowHead(shape, pen, bounds, linePoints, ref endPoint, ref isArrowHeadExist, ref path);
                    break;
                case ArrowheadStyle.ArrowheadOpen:
                    this.DrawOpenEndArrowHead(shape, pen, bounds, linePoints, ref endPoint, ref isArrowHeadExist, ref path);
                    break;
            }
            // Must run after the end switch, because the begin methods read the endPoint that the
            // end methods may have set.
            switch (shape.LineFormat.BeginArrowheadStyle)
            {
                case ArrowheadStyle.ArrowheadOpen:
                    this.DrawOpenBeginArrowHead(shape, pen, bounds, linePoints, ref endPoint, ref isArrowHeadExist, ref path);
                    break;
                case ArrowheadStyle.ArrowheadTriangle:
                    this.DrawCloseBeginArrowHead(shape, pen, bounds, linePoints, ref endPoint, ref isArrowHeadExist, ref path);
                    break;
            }
        }

        /// <summary>
        /// The two flags passed to FindArrowHeadPoints select open versus closed and begin versus
        /// end, as the four draw methods show. Point 0 ends the shaft and points 1 to 3 form the
        /// head.
        /// </summary>
        private void DrawOpenEndArrowHead(Shape shape, PdfPen pen, RectangleF bounds, PointF[] linePoints, ref PointF endPoint, ref bool isArrowHeadExist, ref PdfPath path)
        {
            PointF[] pointCollection = this.FindArrowHeadPoints(shape, pen, bounds, linePoints, true, false);
            // Without a begin arrow the shaft is drawn here, from linePoints[0] to point 0, as its
            // own closed figure.
            if (shape.LineFormat.BeginArrowheadStyle != ArrowheadStyle.ArrowheadTriangle && shape.LineFormat.BeginArrowheadStyle != ArrowheadStyle.ArrowheadOpen)
            {
                path.AddLine(linePoints[0].X, linePoints[0].Y, pointCollection[0].X, pointCollection[0].Y);
                path.CloseFigure();
            }
            else
            {
                // With a begin arrow the shaft is left to the begin method, which starts it from
                // this stored point.
                endPoint = pointCollection[0];
            }
            this.AddOpenArrowHeadPoints(pointCollection, ref path);
            isArrowHeadExist = true;
        }

        /// <summary>
        /// Same flow as the open end arrow, except that the head is added as a closed, filled
        /// triangle.
        /// </summary>
        private void DrawCloseEndArrowHead(Shape shape, PdfPen pen, RectangleF bounds, PointF[] linePoints, ref PointF endPoint, ref bool isArrowHeadExist, ref PdfPath path)
        {
            PointF[] pointCollection = this.FindArrowHeadPoints(shape, pen, bounds, linePoints, false, false);
            if (shape.LineFormat.BeginArrowheadStyle != ArrowheadStyle.ArrowheadTriangle && shape.LineFormat.BeginArrowheadStyle != ArrowheadStyle.ArrowheadOpen)
            {
                path.AddLine(linePoints[0].X, linePoints[0].Y, pointCollection[0].X, pointCollection[0].Y);
                path.CloseFigure();
            }
            else
            {
                endPoint = pointCollection[0];
            }
            this.AddCloseArrowHeadPoints(pointCollection, ref path, pen);
            isArrowHeadExist = true;
        }

        /// <summary>
        /// Starts a new figure for the shaft. The shaft runs from the end arrow's stored point when
        /// there is one, and otherwise from linePoints[1], to this head's point 0.
        /// </summary>
        private void DrawOpenBeginArrowHead(Shape shape, PdfPen pen, RectangleF bounds, PointF[] linePoints, ref PointF endPoint, ref bool isArrowHeadExist, ref PdfPath path)
        {
            PointF[] pointCollection = this.FindArrowHeadPoints(shape, pen, bounds, linePoints, true, true);
            path.StartFigure();
            // A stored end point lying exactly at (0,0) is handled the same as no stored point.
            if (endPoint.X == 0 && endPoint.Y == 0)
                path.AddLine(linePoints[1].X, linePoints[1].Y, pointCollection[0].X, pointCollection[0].Y);
            else
                path.AddLine(endPoint.X, endPoint.Y, pointCollection[0].X, pointCollection[0].Y);

            path.CloseFigure();
            this.AddOpenArrowHeadPoints(pointCollection, ref path);
            isArrowHeadExist = true;
        }

        /// <summary>
        /// Closed counterpart of the open begin arrow, with the same shaft logic.
        /// </summary>
        private void DrawCloseBeginArrowHead(Shape shape, PdfPen pen, RectangleF bounds, PointF[] linePoints, ref PointF endPoint, ref bool isArrowHeadExist, ref PdfPath path)
        {
            PointF[] pointCollection = this.FindArrowHeadPoints(shape, pen, bounds, linePoints, false, true);
            path.StartFigure();
            if (endPoint.X == 0 && endPoint.Y == 0)
                path.AddLine(linePoints[1].X, linePoints[1].Y, pointCollection[0].X, pointCollection[0].Y);
            else
                path.AddLine(endPoint.X, endPoint.Y, pointCollection[0].X, pointCollection[0].Y);

            path.CloseFigure();
            this.AddCloseArrowHeadPoints(pointCollection, ref path, pen);
            isArrowHeadExist = true;
        }

        /// <summary>
        /// Uses points 1 to 3 as a triangle, adds it to the path as a closed figure, and fills it
        /// straight away on Graphics.
        /// </summary>
        private void AddCloseArrowHeadPoints(PointF[] points, ref PdfPath path, PdfPen pen)
        {
            PointF[] arrowPoints = new PointF[3];
            arrowPoints[0] = points[1];
            arrowPoints[1] = points[2];
            arrowPoints[2] = points[3];
            path.AddPolygon(arrowPoints);
            path.CloseFigure();
            // The fill happens during this call with a solid brush in the pen's colour, separately
            // from whenever the caller strokes the path.
            Graphics.FillPolygon(new SolidBrush(pen.Color), arrowPoints);
        }

        /// <summary>
        /// Adds two joined segments, 1 to 2 and 2 to 3, and does not close them, so the head is an
        /// open V with point 2 as the shared vertex.
        /// </summary>
        private void AddOpenArrowHeadPoints(PointF[] points, ref PdfPath path)
        {
            path.AddLine(points[1], points[2]);
            path.AddLine(points[2], points[3]);
        }


        /// <summary>
        /// Reads the begin or end arrow's width, which selects the narrow, medium or wide table;
        /// GetArrowHeadLength supplies the length. A width outside the three cases leaves all three
        /// ref outputs at the caller's values.
        /// </summary>
        private void GetOpenArrowDefaultValues(Shape shape, float lineWidth, ref float arrowLength, ref float arrowAngle, ref float adjustValue, bool isFromBeginArrow)
        {
            LineEndWidth endWidth = shape.LineFormat.EndArrowheadWidth;
            if (isFromBeginArrow)
                endWidth = shape.LineFormat.BeginArrowheadWidth;
            LineEndLength endLength = LineEndLength.MediumLenArrow;
            switch (endWidth)
            {
                case LineEndWidth.NarrowArrow:
                    endLength = shape.LineFormat.EndArrowheadLength;
                    endLength = GetArrowHeadLength(shape, isFromBeginArrow);
                    this.GetOpenNarrowArrowDefaultValues(endLength, lineWidth, ref arrowLength, ref arrowAngle, ref adjustValue);
                    break;
                case LineEndWidth.MediumWidthArrow:
                    endLength = GetArrowHeadLength(shape, isFromBeginArrow);
                    this.GetOpenMediumArrowDefaultValues(endLength, lineWidth, ref arrowLength, ref arrowAngle, ref adjustValue);
                    break;
                case LineEndWidth.WideArrow:
                    endLength = GetArrowHeadLength(shape, isFromBeginArrow);
                    this.GetOpenWideArrowDefaultValues(endLength, lineWidth, ref arrowLength, ref arrowAngle, ref adjustValue);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the open version but dispatches to the closed tables.
        /// </summary>
        private void GetCloseArrowDefaultValues(Shape shape, float lineWidth, ref float arrowLength, ref float arrowAngle, ref float adjustValue, bool isFromBeginArrow)
        {
            LineEndWidth endWidth = shape.LineFormat.EndArrowheadWidth;
            if (isFromBeginArrow)
                endWidth = shape.LineFormat.BeginArrowheadWidth;
            LineEndLength endLength = LineEndLength.MediumLenArrow;
            switch (endWidth)
            {
                case LineEndWidth.NarrowArrow:
                    endLength = shape.LineFormat.EndArrowheadLength;
                    endLength = GetArrowHeadLength(shape, isFromBeginArrow);
                    this.GetCloseNarrowArrowDefaultValues(endLength, lineWidth, ref arrowLength, ref arrowAngle, ref adjustValue);
                    break;
                case LineEndWidth.MediumWidthArrow:
                    endLength = GetArrowHeadLength(shape, isFromBeginArrow);
                    this.GetCloseMediumArrowDefaultValues(endLength, lineWidth, ref arrowLength, ref arrowAngle, ref adjustValue);
                    break;
                case LineEndWidth.WideArrow:
                    endLength = GetArrowHeadLength(shape, isFromBeginArrow);
                    this.GetCloseWideArrowDefaultValues(endLength, lineWidth, ref arrowLength, ref arrowAngle, ref adjustValue);
                    break;
            }
        }

        /// <summary>
        /// Returns the end arrow's length unless the begin arrow is requested.
        /// </summary>
        private LineEndLength GetArrowHeadLength(Shape shape, bool isFromBeginArrow)
        {
            LineEndLength endLength = LineEndLength.MediumLenArrow;
            endLength = shape.LineFormat.EndArrowheadLength;
            if (isFromBeginArrow)
                endLength = shape.LineFormat.BeginArrowheadLength;
            return endLength;
        }

        /// <summary>
        /// Each length case sets a head length, an angle in degrees and an adjust value. When
        /// lineWidth is 1 or less the length is a fixed value; otherwise it scales with lineWidth
        /// and is sometimes rounded. The adjust value always scales with lineWidth.
        /// </summary>
        private void GetCloseNarrowArrowDefaultValues(LineEndLength arrowHeadLength, float lineWidth, ref float arrowLength, ref float arrowAngle, ref float adjustValue)
        {
            LineEndLength endLength = arrowHeadLength;
            switch (endLength)
            {
                case LineEndLength.ShortArrow:
                    if (lineWidth <= 1)
                        arrowLength = 2.7f;
                    else
                        arrowLength = lineWidth * 0.37f;
                    arrowAngle = 26;
                    adjustValue = lineWidth * 1.15f;
                    break;
                case LineEndLength.MediumLenArrow:
                    // Example: lineWidth 3 gives Math.Round(2.91) = 3, an angle of 18.5 and an
                    // adjust value of 4.77, while lineWidth 1 gives 4.2 and 1.59.
                    if (lineWidth <= 1)
                        arrowLength = 4.2f;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 0.97f);
                    arrowAngle = 18.5f;
                    adjustValue = lineWidth * 1.59f;
                    break;
                case LineEndLength.LongArrow:
                    if (lineWidth <= 1)
                        arrowLength = 9;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 2.05f);
                    arrowAngle = 11.3f;
                    adjustValue = lineWidth * 2.52f;
                    break;
            }
        }

        /// <summary>
        /// Closed medium-width table. Its medium-length case scales lineWidth by DEF_SCRIPT_FACTOR,
        /// a constant held elsewhere in the class.
        /// </summary>
        private void GetCloseMediumArrowDefaultValues(LineEndLength arrowHeadLength, float lineWidth, ref float arrowLength, ref float arrowAngle, ref float adjustValue)
        {
            LineEndLength endLength = arrowHeadLength;
            switch (endLength)
            {
                case LineEndLength.ShortArrow:
                    if (lineWidth <= 1)
                        arrowLength = 3.5f;
                    else
                        arrowLength = lineWidth * 0.845f;
                    arrowAngle = 37;
                    adjustValue = lineWidth * 0.83f;
                    break;
                case LineEndLength.MediumLenArrow:
                    if (lineWidth <= 1)
                        arrowLength = 5f;
                    else
                        arrowLength = lineWidth * DEF_SCRIPT_FACTOR;
                    arrowAngle = 26.5f;
                    adjustValue = lineWidth * 1.15f;
                    break;
                case LineEndLength.LongArrow:
                    if (lineWidth <= 1)
                        arrowLength = 8;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 2.87f);
                    arrowAngle = 16.65f;
                    adjustValue = lineWidth * 1.75f;
                    break;
            }
        }

        /// <summary>
        /// Closed wide table. Across the closed tables, a wider arrow gets a larger angle at the
        /// same length setting.
        /// </summary>
        private void GetCloseWideArrowDefaultValues(LineEndLength arrowHeadLength, float lineWidth, ref float arrowLength, ref float arrowAngle, ref float adjustValue)
        {
            LineEndLength endLength = arrowHeadLength;
            switch (endLength)
            {
                case LineEndLength.ShortArrow:
                    if (lineWidth <= 1)
                        arrowLength = 4.5f;
                    else
                        arrowLength = lineWidth * 1.36f;
                    arrowAngle = 51.5f;
                    adjustValue = lineWidth * 0.65f;
                    break;
                case LineEndLength.MediumLenArrow:
                    if (lineWidth <= 1)
                        arrowLength = 6.2f;
                    else
                        arrowLength = lineWidth * 2.24f;
                    arrowAngle = 39.7f;
                    adjustValue = lineWidth * 0.78f;
                    break;
                case LineEndLength.LongArrow:
                    if (lineWidth <= 1)
                        arrowLength = 9.45f;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 3.78f);
                    arrowAngle = 26.55f;
                    adjustValue = lineWidth * 1.13f;
                    break;
            }
        }

        /// <summary>
        /// Open narrow table. These multiply by lineWidth in the same way, with larger factors than
        /// the closed tables.
        /// </summary>
        private void GetOpenNarrowArrowDefaultValues(LineEndLength arrowHeadLength, float lineWidth, ref float arrowLength, ref float arrowAngle, ref float adjustValue)
        {
            LineEndLength endLength = arrowHeadLength;
            switch (endLength)
            {
                case LineEndLength.ShortArrow:
                    if (lineWidth <= 1)
                        arrowLength = 5f;
                    else
                        arrowLength = lineWidth * 2.8f;
                    arrowAngle = 32;
                    adjustValue = lineWidth * 0.9f;
                    break;
                case LineEndLength.MediumLenArrow:
                    if (lineWidth <= 1)
                        arrowLength = 7f;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 3.5);
                    arrowAngle = 22;
                    adjustValue = lineWidth * 1.3f;
                    break;
                case LineEndLength.LongArrow:
                    if (lineWidth <= 1)
                        arrowLength = 9.5f;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 5f);
                    arrowAngle = 15.5f;
                    adjustValue = lineWidth * 1.83f;
                    break;
            }
        }

        /// <summary>
        /// Open medium-width table. For example, lineWidth 1.5 with a short length gives 4.5, an
        /// angle of 41 and an adjust value of 1.125.
        /// </summary>
        private void GetOpenMediumArrowDefaultValues(LineEndLength arrowHeadLength, float lineWidth, ref float arrowLength, ref float arrowAngle, ref float adjustValue)
        {
            LineEndLength endLength = arrowHeadLength;
            switch (endLength)
            {
                case LineEndLength.ShortArrow:
                    if (lineWidth <= 1)
                        arrowLength = 5.5f;
                    else
                        arrowLength = lineWidth * 3.0f;
                    arrowAngle = 41.0f;
                    adjustValue = lineWidth * 0.75f;
                    break;
                case LineEndLength.MediumLenArrow:
                    if (lineWidth <= 1)
                        arrowLength = 7f;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 3.8);
                    arrowAngle = 30f;
                    adjustValue = lineWidth;
                    break;
                case LineEndLength.LongArrow:
                    if (lineWidth <= 1)
                        arrowLength = 10f;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 5f);
                    arrowAngle = 21f;
                    adjustValue = lineWidth * 1.35f;
                    break;
            }
        }

        /// <summary>
        /// Open wide table. For example, lineWidth 2 with a long length gives Math.Round(11.4) =
        /// 11, an angle of 29 and an adjust value of 2.
        /// </summary>
        private void GetOpenWideArrowDefaultValues(LineEndLength arrowHeadLength, float lineWidth, ref float arrowLength, ref float arrowAngle, ref float adjustValue)
        {
            LineEndLength endLength = arrowHeadLength;
            switch (endLength)
            {
                case LineEndLength.ShortArrow:
                    if (lineWidth <= 1)
                        arrowLength = 6.5f;
                    else
                        arrowLength = lineWidth * 3.7f;
                    arrowAngle = 52;
                    adjustValue = lineWidth * 0.65f;
                    break;
                case LineEndLength.MediumLenArrow:
                    if (lineWidth <= 1)
                        arrowLength = 8f;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 4.2);
                    arrowAngle = 40;
                    adjustValue = lineWidth * 1;
                    break;
                case LineEndLength.LongArrow:
                    if (lineWidth <= 1)
                        arrowLength = 10.5f;
                    else
                        arrowLength = (float)Math.Round(lineWidth * 5.7f);
                    arrowAngle = 29;
                    adjustValue = lineWidth * 1;
                    break;
            }
        }

        /// <summary>
        /// Turns the radian angle between the two points into degrees according to flip state. With
        /// both flips it uses 360 minus the angle for a zero-width shape and 180 minus it
        /// otherwise. With one flip it uses 360 minus the angle measured from x = 0. With no flip
        /// it uses 360 minus the angle. The result is not normalised into 0 to 360.
        /// </summary>
        private double FindAngleToLeftAndRightHeadPoint(Shape shape, PointF point1, PointF point2, bool isFromBeginArrow)
        {
            double angle = 0;
            if (shape.FlipHorizantal && shape.FlipVertical)
            {
                if (shape.Width == 0)
                {
                    angle = 360 - RadianToDegree(FindArrowHeadAngleRadians(point1, point2, true));
                }
                else
                {
                    angle = 180 - RadianToDegree(FindArrowHeadAngleRadians(point1, point2, true));
                }
                // For a begin arrow on a shape with width, the direction is turned by 180 degrees.
                // The single-flip branch does not apply this turn.
                if (isFromBeginArrow && shape.Width != 0)
                {
                    angle -= 180;
                }
            }
            else if (shape.FlipVertical || shape.FlipHorizantal)
            {
                angle = 360 - RadianToDegree(FindArrowHeadAngleRadians(point1, point2, false));
            }
            else
            {
                angle = 360 - RadianToDegree(FindArrowHeadAngleRadians(point1, point2, true));
                if (isFromBeginArrow && shape.Width != 0)
                {
                    angle -= 180;
                }
            }
            return angle;
        }

        /// <summary>
        /// Builds a reference point at point2's Y and at point1's X, or at X = 0 when the flag is
        /// false. It returns the atan2 of the vector from the reference to point2 minus the atan2
        /// of the vector from point2 to point1.
        /// </summary>
        private double FindArrowHeadAngleRadians(PointF point1, PointF point2, bool isFromSeparateOrientation)
        {
            // With the flag true the first vector is horizontal, so its atan2 is 0 or π. Example:
            // point1 (0,0) and point2 (10,10) give 0 − atan2(−10,−10) = 3π/4.
            PointF point0 = new PointF(isFromSeparateOrientation ? point1.X : 0, point2.Y);
            PointF pointAngle1 = point2;
            PointF pointAngle2 = point2;
            PointF pointAngle3 = point1;
            return Math.Atan2(pointAngle1.Y - point0.Y, pointAngle1.X - point0.X) - Math.Atan2(pointAngle3.Y - pointAngle2.Y, pointAngle3.X - pointAngle2.X);
        }

        /// <summary>
        /// Finds the point at distance (shape diagonal − adjustValue) from a line end, in the
        /// direction given by the flip-dependent angle. Example: a 3×4 shape has a diagonal of 5,
        /// so an adjust value of 1.15 gives a distance of 3.85.
        /// </summary>
        private PointF FindBaseLineEndPoint(Shape shape, PointF[] linePoints, float adjustValue, bool isFromBeginArrow)
        {
            float beginX = 0;
            float beginY = 0;
            // The && term is already covered by the || term, so this branch runs whenever the
            // shape is flipped horizontally, with or without a vertical flip.
            if (shape.FlipHorizantal && shape.FlipVertical || shape.FlipHorizantal)
            {
                double degree = 0;
                if (shape.Width == 0)
                    degree = 360 - RadianToDegree(FindAngleRadians(linePoints, false));
                else
                    degree = 180 - RadianToDegree(FindAngleRadians(linePoints, false));
                GetEndPointForBaseLine(isFromBeginArrow, degree, Math.Sqrt(shape.Width * shape.Width + shape.Height * shape.Height), adjustValue, linePoints, ref beginX, ref beginY);
            }
            else if (shape.FlipVertical)
            {
                double degree = 360 - RadianToDegree(FindAngleRadians(linePoints, false));
                GetEndPointForBaseLine(isFromBeginArrow, degree, Math.Sqrt(shape.Width * shape.Width + shape.Height * shape.Height), adjustValue, linePoints, ref beginX, ref beginY);
            }
            else
            {
                // Without flips the angle is used as computed, with no subtraction from 360 or
                // 180.
                double degree = RadianToDegree(FindAngleRadians(linePoints, true));
                GetEndPointForBaseLine(isFromBeginArrow, degree, Math.Sqrt(shape.Width * shape.Width + shape.Height * shape.Height), adjustValue, linePoints, ref beginX, ref beginY);
            }
            return new PointF(beginX, beginY);
        }

        /// <summary>
        /// For a begin arrow the angle is turned by 180 degrees and measured from linePoints[1].
        /// For an end arrow it is measured from linePoints[0]. GetEndPoint receives the angle in
        /// radians, the shortened distance and the start point, and writes x and y.
        /// </summary>
        private void GetEndPointForBaseLine(bool isFromBeginArrow, double degree, double length, float adjustValue, PointF[] linePoints, ref float x, ref float y)
        {
            if (isFromBeginArrow)
            {
                degree -= 180;
                GetEndPoint(Degree2Radian(degree), (float)length - adjustValue, linePoints[1].X, linePoints[1].Y, ref x, ref y);
            }
            else
            {
                GetEndPoint(Degree2Radian(degree), (float)length - adjustValue, linePoints[0].X, linePoints[0].Y, ref x, ref y);
            }
        }
        #endregion

        #endregion

    }
}
