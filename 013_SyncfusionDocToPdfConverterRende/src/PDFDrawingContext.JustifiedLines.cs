/*
 * Draws Word text runs onto the PDF page: single runs at once, and justified lines word by word so
 * that each line fills the width the layout gave it. Both paths choose a PDF font the same way. A
 * sub- or superscript run gets a smaller font, a private font can replace a substituted one, and a
 * font from the embedded stream (m_privateFontStream) is used when one is registered under the
 * styled or plain name; otherwise a TrueType font is built from the GDI font. DrawJustifiedLine
 * reads currParagraph and currTextRange and updates the widget's SubWidth and WordSpace in place.
 * It also resets and reapplies the PDFGraphics transform through RotateAndScaleTransform, and sets
 * and clears a clip around every word. PrepareMatrix turns a GDI matrix into a PDF transformation
 * matrix scaled by the page scale.
 */
using System;
using System.Drawing;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Layouting;
using Syncfusion.Pdf.Graphics;
namespace Syncfusion.DocToPdfConverter.Rendering
{
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region public methods

        /*new DocIO Rendering support*/
        internal void DrawUnicodeString(string text, WCharacterFormat charFormat, Font font, Brush textBrush, RectangleF bounds, StringFormat format)
        {
            // Vertical shift added to the drawing Y; it stays zero except in the DIN Offc case
            // below, where a 10pt-high bound gives 2pt.
            float offsetY = 0;
            //If the font name is DIN offc, apply offset as 20% - WORD-2276
            //Exception : applying offset for list in din offc font leads to disinheritance of 1.5pt of font.  - WORD-1831
            if (!IsListCharacter && charFormat.FontName == "DIN Offc" &&
                currParagraph != null && currParagraph.IsContainDinOffcFont())
                offsetY = bounds.Height * 0.2f;
            //Special Case : SMALL CAPS
            if (charFormat != null && charFormat.SmallCaps)
            {
                // Small caps are drawn entirely by DrawSmallCapString with the passed brush; the
                // return skips all font and clip handling below, and that path is the only use of
                // textBrush.
                DrawSmallCapString(text, charFormat, bounds, font, format, textBrush, false);
                return;
            }

            // A sub- or superscript run uses a font from the document's font settings with the
            // same name and style, at the size GetSubSuperScriptFontSize gives; other runs keep
            // the passed font.
            Font subSuperFont = (charFormat != null && charFormat.SubSuperScript != SubSuperScript.None)
                                ? charFormat.Document.FontSettings.GetFont(font.Name, GetSubSuperScriptFontSize(font), font.Style)
                                : font;
            
            // Only for bold Arial Narrow are non-breaking spaces replaced by ordinary spaces
            // before the string is drawn.
            if (subSuperFont.Name == "Arial Narrow" && subSuperFont.Style == FontStyle.Bold)            
             text = text.Replace(ControlChar.NonBreakingSpaceChar, ControlChar.SpaceChar);
     
            if (PrivateFonts != null)
            {
                // If the resolved font name differs from the format's font name, the requested
                // font was substituted; it is replaced by a registered private font of that name,
                // keeping size and style.
                if (!charFormat.FontName.Equals(subSuperFont.Name, StringComparison.OrdinalIgnoreCase))
                {
                    if (HasPrivateFont(charFormat.FontName))
                    {
                        subSuperFont = GetPrivateFont(charFormat.FontName, subSuperFont.Size, subSuperFont.Style);                       
                    }
                }
            }
            //Bounds based on the Ascent difference.
            RectangleF newBounds = new RectangleF(bounds.X, bounds.Y + offsetY, bounds.Width, bounds.Height);
            PdfFont pdfFont = null;
            // The embedded-font key is "FontName_style" when GetEmbedFontStyle gives a style, so a
            // styled face can be found before the plain font name.
            string key = GetEmbedFontStyle(charFormat);
            if (!string.IsNullOrEmpty(key))
            {
                key = charFormat.FontName + "_" + key;
            }
            if (m_privateFontStream != null)
            {
                // Either the styled key or the plain font name in the embedded stream selects
                // CreatePdfFont; otherwise the GDI font is wrapped as a TrueType font.
                if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                {
                    pdfFont = CreatePdfFont(key, charFormat.FontName, subSuperFont.Size, GetFontStyle(subSuperFont.Style));
                }
                else
                {
                    // Unlike the per-word paths in DrawJustifiedLine, which pass EmbedFonts ||
                    // EmbedCompleteFonts, this call passes true as the second argument.
                    pdfFont = new PdfTrueTypeFont(subSuperFont, true, false, EmbedCompleteFonts);
                }
            }            
            else
            {
            pdfFont = new PdfTrueTypeFont(subSuperFont, true,false, EmbedCompleteFonts);
            }
            // The colour comes from GetTextColor on the character format, not from textBrush.
            PdfBrush solidBrush = new PdfSolidBrush(GetTextColor(charFormat));
            // The GDI format becomes a PDF format with complex-script shaping on when the run or
            // the renderer asks for it.
            PdfStringFormat pdfStringFormat = PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
            // The whole run is drawn in one call inside bounds shifted down by offsetY.
            PDFGraphics.DrawString(text, pdfFont, solidBrush, newBounds, pdfStringFormat,true);
        }
        internal bool IsOwnerParagraphEmpty(string text)
        {
            // The result is true only when the text is exactly one space and the current paragraph
            // exists, has empty text and no items; a null paragraph gives false.
            bool isEmptyText = false;
            if (text == " " && currParagraph != null && currParagraph.Text == "" && currParagraph.Items.Count == 0)
            {
                isEmptyText = true;
            }

            return isEmptyText;
        }
          
        /// <summary>
        /// Draw the justified line.
        /// </summary>
        /// <param name="text">Text string.</param>
        /// <param name="charFormat">Character format.</param> 
        /// <param name="bounds">Rectangle bounds of drawing text.</param>
        /// <param name="paraFormat">Paragraph format.</param>        
        /// <param name="ltWidget">Layouted widget.</param> 
        /// <remarks> Method will draw the justified text line by line.</remarks>
        internal void DrawJustifiedLine(string text, WCharacterFormat charFormat, WParagraphFormat paraFormat, RectangleF bounds, LayoutedWidget ltWidget)
        {
            // Null text draws nothing and leaves the transform and clip as they were.
            if (text == null)
                return;
            
            
            // Trailing spaces are removed before the split; otherwise "a b " would split into "a",
            // "b" and an empty last word with a gap before it.
            if (ltWidget.IsContainsSpaceCharAtEnd)
                text = text.TrimEnd(ControlChar.SpaceChar);
            // The U+001E character is replaced by a hyphen, so it is measured and drawn as "-".
            char endOfParaChar = '\u001E';
            if (text.Contains(endOfParaChar.ToString()))
                text = text.Replace(endOfParaChar.ToString(), "-");
            // Width of the leading whitespace removed from the first widget of a line; it later
            // moves X back for the clip check and is left out of the extra-space figure.
            float trimWidth = 0;
            // Splitting on single spaces keeps runs of spaces as empty words: "ab  cd" gives "ab",
            // "", "cd", and each empty entry still takes a gap.
            string[] split = text.Split(' ');
            //Get render font.
            Font font = currTextRange != null && currTextRange.m_layoutInfo != null ? currTextRange.m_layoutInfo.Font.GetFont(currTextRange.Document) : GetFont(charFormat, text);

            //Initialize the string format.
            StringFormat pdfStringFormat = new StringFormat(StringFormt);
            // The right-to-left flag is set or cleared on a copy, so the shared StringFormt is not
            // changed.
            if (charFormat.Bidi)
                pdfStringFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            else
                pdfStringFormat.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
            // The colour and GDI brush serve the helpers that draw Chinese text, small caps and
            // character-spaced words.
            Color fontColor = GetTextColor(charFormat);
            Brush brush = GetBrush(fontColor);            
            // defFont is the fallback used for measuring; when the run font differs and the text
            // has no Unicode characters, the run font is used instead, so only Unicode text is
            // measured with both fonts.
            Font defFont = GetDefaultFont(font, charFormat);

            if (font.Name != defFont.Name && !IsUnicodeText(text))
                defFont = font;

            // For a soft-hyphen widget the text becomes "-" and only the first split entry is
            // replaced; a zero width is taken from the widget bounds.
            if (IsSoftHyphen(ltWidget))
            {
                text = "-";
                split[0] = text;
                if (bounds.Width == 0)
                    bounds.Width = ltWidget.Bounds.Width;
            }

            //To check whether default font is unicodefont.
            bool isUnicodeText = font.Name != defFont.Name && IsUnicodeText(text);
            //To draw highlight color for text
            if (!charFormat.TextBackgroundColor.IsEmpty)            
                PDFGraphics.DrawRectangle(new PdfSolidBrush(charFormat.TextBackgroundColor), bounds);
            // Only the first widget on its line is trimmed. TrimStart with an empty array trims
            // white space, so "  Hello" measured 40 against "Hello" at 30 gives trimWidth 10 and
            // moves X right by 10.
            if (ltWidget.Owner.ChildWidgets[0] == ltWidget)
            {
                // The split is always rebuilt from the trimmed text here, even when the trim
                // removes nothing.
                split = text.TrimStart(new char[] { }).Split(' ');
                SizeF trimmedSize = MeasureString(text, font, defFont, pdfStringFormat, charFormat);
                SizeF trimmedStartSize = MeasureString(text.TrimStart(new char[] { }), font, defFont, pdfStringFormat, charFormat);
                if (trimmedSize != trimmedStartSize)
                {
                    trimWidth = trimmedSize.Width - trimmedStartSize.Width;
                    bounds.X += trimWidth;
                    text = text.TrimStart(new char[] { });
                }
            }
            // The highlight spans the (possibly shifted) bound width, but its height is the
            // measured text height, not the bound height.
            if (!charFormat.HighlightColor.IsEmpty)
            {
                Brush High = new SolidBrush(charFormat.HighlightColor);
                SizeF textMeasURe = new SizeF();
                if(isUnicodeText)
                    textMeasURe = MeasureString(text, font, defFont, pdfStringFormat, charFormat);
                else
                    textMeasURe = MeasureString(text, defFont, pdfStringFormat, charFormat,false,true);

                PDFGraphics.DrawRectangle(new PdfSolidBrush(charFormat.HighlightColor), bounds.X, bounds.Y, bounds.Width, textMeasURe.Height);

            }

            // Clipping starts from the widget width; IsWidgetNeedToClipBasedOnXPosition may change
            // it through ref.
            float pageWidth = ltWidget.Bounds.Width;
            float clipTopPos = GetClipTopPosition(bounds, false);
            float scaleFactor = charFormat.Scaling;

            // Scaling is a percentage; applyTransform is set when it differs from 100.
            bool applyTransform = scaleFactor != 100f && (scaleFactor >= 1f || scaleFactor <= 600f);

            #region Layout Setting
            // Rotation and translation start at zero, so the first RotateAndScaleTransform below
            // only scales; TransformGraphicsPosition fills them in later.
            PointF translatePoints = PointF.Empty;
            float rotationAngle = 0;
            // The trim shift is undone here so the X-position check sees where the widget really
            // starts.
            RectangleF transformBounds = trimWidth != 0 ? new RectangleF(bounds.X - trimWidth, bounds.Y, bounds.Width, bounds.Height) : bounds;
            // A zero width or a widget the check rejects ends drawing after resetting the
            // transform; the background and highlight rectangles already drawn stay on the page.
            if ((pageWidth == 0 || this.IsWidgetNeedToClipBasedOnXPosition(ltWidget, ref pageWidth, transformBounds)))
            {
                ResetTransform();
                return;
            }

            RectangleF clipBounds = GetClipBounds(bounds, pageWidth, clipTopPos);
            #endregion

            #region Draw Text
            //Text Drawing Section

            if (bounds.Width > 0)
            {
                //Draw Text
                if (applyTransform)
                {
                    // This first transform scales X only; it divides bounds and clip X and width
                    // by the scale, and the clip width becomes the new limit.
                    RotateAndScaleTransform(ref bounds, ref clipBounds, scaleFactor, translatePoints, rotationAngle);
                    pageWidth = clipBounds.Width;
                }
            }
            #endregion
            #region Calculation

            // Sub- or superscript runs use a reduced font for the emboss, engrave, word and space
            // fonts below.
            bool isSubSuperScript = charFormat.SubSuperScript != SubSuperScript.None;
            
            float offsetY = 0;

            // This is the same DIN Offc shift as in DrawUnicodeString: 20 percent of the bound
            // height.
            if (!IsListCharacter && charFormat.FontName == "DIN Offc" &&
                currParagraph != null && currParagraph.IsContainDinOffcFont())
                offsetY = bounds.Height * 0.2f;

            //Emboss and Engrave support to be checking here.
            if (charFormat.Emboss)
            {
                // Emboss draws a gray copy of the whole text 0.2pt right and down before the
                // words, so the coloured words drawn later sit on top of it.
                Font embossFont = isSubSuperScript ?  charFormat.Document.FontSettings.GetFont(charFormat.FontName, GetSubSuperScriptFontSize(charFormat.Font), charFormat.Font.Style) 
                                  : charFormat.Font;

                // The private font is swapped in only when the resolved name differs from the
                // format's name and the embedded stream has the plain font name.
                if (!charFormat.FontName.Equals(embossFont.Name, StringComparison.OrdinalIgnoreCase) && m_privateFontStream != null && m_privateFontStream.ContainsKey(charFormat.FontName))
                    embossFont = GetPrivateFont(charFormat.FontName, embossFont.Size, embossFont.Style);
                PdfFont embossPdfFont = null;
                string key = GetEmbedFontStyle(charFormat);
                if (!string.IsNullOrEmpty(key))
                {
                    key = charFormat.FontName + "_" + key;
                }
                if (m_privateFontStream != null)
                {
                    if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                    {
                        embossPdfFont = CreatePdfFont(key, charFormat.FontName, embossFont.Size, GetFontStyle(embossFont.Style));
                    }
                    else
                    {
                        embossPdfFont = new PdfTrueTypeFont(embossFont, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                    }
                }
                else
                {
                    embossPdfFont = new PdfTrueTypeFont(embossFont, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                }

                PdfBrush embossSolidBrush = new PdfSolidBrush(Color.Gray);
                PdfStringFormat embossPdfStringFormat = PDFGraphics.ConvertFormat(pdfStringFormat, charFormat.ComplexScript || EnableComplexScript);
                // Unicode text is placed at a point through PDFDrawString; other text is drawn in
                // a rectangle of the bound size.
                if (IsUnicode(text))
                {
                    PDFDrawString(text, embossPdfFont, embossSolidBrush, bounds.X + 0.2f, bounds.Y + 0.2f + offsetY, embossPdfStringFormat);
                }
                else
                {
                    PDFGraphics.DrawString(text, embossPdfFont, embossSolidBrush, new RectangleF(bounds.X + 0.2f, bounds.Y + 0.2f + offsetY, bounds.Width, bounds.Height), embossPdfStringFormat, true);
                }
            }

            // Engrave mirrors emboss with a gray copy shifted 0.2pt left and up; its reduced size
            // is FontSize / DEF_SCRIPT_FACTOR.
            if (charFormat.Engrave)
            {
                Font engraveFont = isSubSuperScript ?  charFormat.Document.FontSettings.GetFont(charFormat.FontName, charFormat.FontSize / DEF_SCRIPT_FACTOR, charFormat.Font.Style) 
                                   : charFormat.Font;
                if (!charFormat.FontName.Equals(engraveFont.Name, StringComparison.OrdinalIgnoreCase) && m_privateFontStream != null && m_privateFontStream.ContainsKey(charFormat.FontName))
                    engraveFont = GetPrivateFont(charFormat.FontName, engraveFont.Size, engraveFont.Style);
                PdfFont engravePdfFont = null;
                string key = GetEmbedFontStyle(charFormat);
                if (!string.IsNullOrEmpty(key))
                {
                    key = charFormat.FontName + "_" + key;
                }
                if (m_privateFontStream != null)
                {
                    if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                    {
                        engravePdfFont = CreatePdfFont(key, charFormat.FontName, engraveFont.Size, GetFontStyle(engraveFont.Style));
                    }
                    else
                    {
                        engravePdfFont = new PdfTrueTypeFont(engraveFont, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                    }
                }
                else
                {
                    engravePdfFont = new PdfTrueTypeFont(engraveFont, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                }
                PdfBrush engraveSolidBrush = new PdfSolidBrush(Color.Gray);
                PdfStringFormat engravePdfStringFormat = PDFGraphics.ConvertFormat(pdfStringFormat, charFormat.ComplexScript || EnableComplexScript);
                // The same Unicode choice as the emboss path decides between point and rectangle
                // drawing.
                if (IsUnicode(text))
                {
                    PDFDrawString(text, engravePdfFont, engraveSolidBrush, bounds.X - 0.2f, bounds.Y - 0.2f + offsetY, engravePdfStringFormat);
                }
                else
                {
                    PDFGraphics.DrawString(text, engravePdfFont, engraveSolidBrush, new RectangleF(bounds.X - 0.2f, bounds.Y - 0.2f + offsetY, bounds.Width, bounds.Height), engravePdfStringFormat, true);
                }
            }

            //Sepcial Case: AllCaps
            if (charFormat.AllCaps)
                text = text.ToUpper();

            // AllCaps has already been applied, so the full line is measured in upper case.
            SizeF actualSize = new SizeF();

            if (isUnicodeText)
                actualSize = MeasureString(text, font, defFont, pdfStringFormat, charFormat);
            else
                actualSize = MeasureString(text, defFont, pdfStringFormat, charFormat, false, false);

            // When the widget width is not the measured text plus SubWidth, the gap is added to
            // SubWidth and spread over the spaces.
            if (ltWidget.Bounds.Width != Convert.ToSingle(actualSize.Width + ltWidget.SubWidth))
            {
                if (text != string.Empty)
                {
                    // Example: widget 200, trimWidth 0, text 170, SubWidth 10 gives 20 more, so
                    // SubWidth becomes 30; with 3 spaces WordSpace is 10.
                    float width = ltWidget.Bounds.Width - trimWidth - Convert.ToSingle(actualSize.Width + ltWidget.SubWidth);
                    // The widget is changed in place, so a second call with the same text and no
                    // trim finds the widths equal and leaves it alone.
                    ltWidget.SubWidth += width;
                    ltWidget.WordSpace = ltWidget.Spaces != 0 ? Convert.ToSingle(ltWidget.SubWidth / ltWidget.Spaces) : 0;
                }
            }

            // Words are drawn with a typographic format that measures trailing spaces and does not
            // clip, while the measuring format loses its line limit.
            StringFormat drawStringFormat = new StringFormat(StringFormat.GenericTypographic);
            pdfStringFormat.FormatFlags &= ~StringFormatFlags.LineLimit;
            drawStringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces; 
            drawStringFormat.FormatFlags |= StringFormatFlags.NoClip;

            // Natural width per space is the line width minus the width without spaces, divided by
            // the space count. Example: 30 wide, 20 without spaces, 2 spaces gives 5.
            string trimmedTextWithoutSpace = text.Replace(" ", string.Empty);
            float unTrimmedTextWidth = 0;
            if (isUnicodeText)            
                unTrimmedTextWidth = MeasureString(text, font, defFont, pdfStringFormat, charFormat).Width;
            else
                unTrimmedTextWidth = MeasureString(text, defFont, pdfStringFormat, charFormat, false, true).Width;

            float trimmedTextWithoutSpaceWidth = 0;
            if (isUnicodeText)
                trimmedTextWithoutSpaceWidth = MeasureString(trimmedTextWithoutSpace, font, defFont, pdfStringFormat, charFormat).Width;
            else
                trimmedTextWithoutSpaceWidth = MeasureString(trimmedTextWithoutSpace, defFont, pdfStringFormat, charFormat, false, true).Width;

            float wordSpace = 0;
            if (ltWidget.Spaces > 0)
                wordSpace = (unTrimmedTextWidth - trimmedTextWithoutSpaceWidth) / ltWidget.Spaces;

            float defWordWidth = 0;
            // When scaling is not 1, multiplying X and width reverses the division done by the
            // earlier RotateAndScaleTransform, so the second call starts from the original
            // positions.
            float scaleFactorInFloat = scaleFactor / 100f;
            if (scaleFactorInFloat != 1.0f)
            {
                clipBounds = new RectangleF(clipBounds.X * scaleFactorInFloat, clipBounds.Y, clipBounds.Width * scaleFactorInFloat, clipBounds.Height);
                bounds = new RectangleF(bounds.X * scaleFactorInFloat, bounds.Y, bounds.Width * scaleFactorInFloat, bounds.Height);
            }

            // The transform is rebuilt from scratch; TransformGraphicsPosition sets the widget's
            // translation and rotation, and RotateAndScaleTransform then applies them with the
            // scale.
            ResetTransform();
            TransformGraphicsPosition(ltWidget, applyTransform, ref translatePoints, ref rotationAngle);

            if (bounds.Width > 0)
            {
                //Draw Text
                if (applyTransform)
                {
                    RotateAndScaleTransform(ref bounds, ref clipBounds, scaleFactor, translatePoints, rotationAngle);
                    pageWidth = clipBounds.Width;
                }
            }

            // Each word is drawn at bounds.X and X then moves by the word width plus its gap, so
            // the justification extra goes only into the gaps.
            for (int index = 0; index < split.Length; index++)
            {
                // This flag marks words drawn by DrawChineseText; their gap is measured with the
                // run font instead of defFont.
                bool chinIndic = false;
                if (font.Name != defFont.Name && IsUnicodeText(split[index]))
                    defWordWidth = MeasureString(split[index], font, defFont, pdfStringFormat, charFormat).Width; //(split[index]) is unicode text
                else
                    defWordWidth = MeasureString(split[index], defFont, pdfStringFormat, charFormat, false, true).Width;

                // The split was taken before text was uppercased, so each word is uppercased here,
                // after its width is measured.
                if (charFormat.AllCaps)
                    split[index] = split[index].ToUpper();

                if (IsUnicode(split[index]))
                {
                    // Unicode words are drawn by DrawChineseText in a rectangle as wide as the
                    // word, without the per-word clip set below.
                    DrawChineseText(split[index], charFormat, font, brush, new RectangleF(bounds.X, bounds.Y,
                                                                    defWordWidth, bounds.Height), drawStringFormat);
                    chinIndic = true;
                }
                else
                {
                    // The clip runs from the word's X to the right edge of the line plus the extra
                    // space. Example: pageWidth 200, word X 150, widget X 100, scale 1, subWidth
                    // 10 gives 200 - 50 + 10 = 160.
                    float subWidth = ltWidget.SubWidth / scaleFactorInFloat;
                    if (subWidth < 0.0f) { subWidth = 0; }
                    float clipOuterMargin = pageWidth - (bounds.X - ltWidget.Bounds.X / scaleFactorInFloat) + subWidth;
                    if (clipOuterMargin < 0.0f) { clipOuterMargin = 0; }
                    clipBounds = new RectangleF(bounds.X, bounds.Y, clipOuterMargin, bounds.Height);
                    // When IsNeedToClip says so, the clip on top of ClipBoundsContainer replaces
                    // the computed one.
                    if(IsNeedToClip(clipBounds))
                       clipBounds = ClipBoundsContainer.Peek();
                    SetClip(clipBounds);
                    // A zero-width clip hides the word: the transform and clip are reset and the
                    // loop continues, skipping the word's gap and the X advance.
                    if (PDFGraphics.ClipBounds.Width == 0)
                    {
                        PDFGraphics.ResetTransform();
                        ResetClip();
                        continue;
                    }
                    // Small-cap words are drawn with defFont in a rectangle as wide as the word.
                    if (charFormat.SmallCaps)
                    {
                        DrawSmallCapString(split[index], charFormat, new RectangleF(bounds.X, bounds.Y, defWordWidth, bounds.Height), defFont, drawStringFormat, brush, false);
                    }
                    else
                    {
                        // The word font is reduced by DEF_SCRIPT_FACTOR for sub- and superscript,
                        // and a private font replaces a substituted name.
                        Font wordFont = isSubSuperScript ? charFormat.Document.FontSettings.GetFont(defFont.Name, defFont.Size / DEF_SCRIPT_FACTOR, defFont.Style)
                                        : defFont;
                        if (!charFormat.FontName.Equals(wordFont.Name, StringComparison.OrdinalIgnoreCase) && m_privateFontStream != null && m_privateFontStream.ContainsKey(charFormat.FontName))
                            wordFont = GetPrivateFont(charFormat.FontName, wordFont.Size, wordFont.Style);
                        // Any non-zero character spacing sends the word to
                        // DrawStringBasedOnCharSpacing, which spaces each character.
                        if (charFormat.CharacterSpacing != 0f)
                        {
                            DrawStringBasedOnCharSpacing(wordFont, brush, new RectangleF(bounds.X, bounds.Y, defWordWidth, bounds.Height), split[index], pdfStringFormat, charFormat);
                        }
                        else
                        {
                            // The same embedded-font lookup as above picks the PDF font for the
                            // word.
                            PdfFont wordFontInPdf = null;
                            string key = GetEmbedFontStyle(charFormat);
                            if (!string.IsNullOrEmpty(key))
                            {
                                key = charFormat.FontName + "_" + key;
                            }
                            if (m_privateFontStream != null)
                            {
                                if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                                {
                                    wordFontInPdf = CreatePdfFont(key, charFormat.FontName, wordFont.Size, GetFontStyle(wordFont.Style));
                                }
                                else
                                {
                                    wordFontInPdf = new PdfTrueTypeFont(wordFont, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                                }
                            }
                            else
                            {
                                wordFontInPdf = new PdfTrueTypeFont(wordFont, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                            }
                            PdfBrush solidBrush = new PdfSolidBrush(fontColor);
                            PdfStringFormat pdfWordStringFormat = PDFGraphics.ConvertFormat(drawStringFormat, charFormat.ComplexScript || EnableComplexScript);
                                // The word is drawn with the typographic format, shifted down by
                                // offsetY and as wide as its measured width.
                                PDFGraphics.DrawString(split[index], wordFontInPdf, solidBrush, new RectangleF(bounds.X, bounds.Y + offsetY, defWordWidth, bounds.Height), pdfWordStringFormat,true);
                        }
                    }
                }
                Font tempFont = chinIndic ? font : defFont;
                // The gap is the natural space width plus the widget's justification extra; the
                // extra is divided by the scale because bounds are in scaled units.
                float spaceWidth = wordSpace + (ltWidget.WordSpace / scaleFactorInFloat);
                #region space beetween words                
                // An underlined gap before the next word is filled with space characters, so the
                // underline stays unbroken between words.
                if (tempFont.Underline && index != (split.Length - 1))
                {
                    string space = "";
                    int i = 0;
                    // Spaces are added until their total width covers the gap. Example: gap 7,
                    // space 3 runs 7 to 4 to 1 to -2, which is three spaces; a gap of zero or less
                    // adds none.
                    while (spaceWidth > 0)
                    {
                        space += " ";
                        spaceWidth = spaceWidth - MeasureString(" ", defFont, pdfStringFormat).Width;
                        i++;
                    }
                    // The space string is measured with the word's font and drawn right after the
                    // word.
                    float spaceWidthInPoint = MeasureString(space, tempFont, pdfStringFormat).Width;
                    Font ulFont = isSubSuperScript ?  charFormat.Document.FontSettings.GetFont(tempFont.Name, tempFont.Size / DEF_SCRIPT_FACTOR, tempFont.Style)
                                    : tempFont;
                    if (!charFormat.FontName.Equals(ulFont.Name, StringComparison.OrdinalIgnoreCase) && m_privateFontStream != null && m_privateFontStream.ContainsKey(charFormat.FontName))
                        ulFont = GetPrivateFont(charFormat.FontName, ulFont.Size, ulFont.Style);
                    PdfFont pdfFont = null;
                    string key = GetEmbedFontStyle(charFormat);
                    if (!string.IsNullOrEmpty(key))
                    {
                        key = charFormat.FontName + "_" + key;
                    }
                    if (m_privateFontStream != null)
                    {
                        if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                        {
                            pdfFont = CreatePdfFont(key, charFormat.FontName, ulFont.Size, GetFontStyle(ulFont.Style));
                        }
                        else
                        {
                            pdfFont = new PdfTrueTypeFont(font, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                        }
                    }
                    else
                    {
                        pdfFont = new PdfTrueTypeFont(font, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                    }
                    PdfBrush solidBrush = new PdfSolidBrush(GetTextColor(charFormat));
                    PdfStringFormat pdfStringFormData = PDFGraphics.ConvertFormat(pdfStringFormat, charFormat.ComplexScript || EnableComplexScript);
                    PDFGraphics.DrawString(space, pdfFont, solidBrush, new RectangleF(bounds.X + defWordWidth, bounds.Y + offsetY, spaceWidthInPoint, bounds.Height), pdfStringFormData,true);
                }
                #endregion
                //Acrobat window is not drawing the spaces properly, so draw the space character - WORD-619
                if (!ltWidget.IsLastLine && index != split.Length - 1)
                {
                    // Except on the last line and after the last word, a real space character is
                    // drawn in the gap.
                    RectangleF spaceBounds = new RectangleF(bounds.X + defWordWidth, bounds.Y + offsetY, wordSpace + ltWidget.WordSpace, bounds.Height);
                    Font ulFont = isSubSuperScript ? charFormat.Document.FontSettings.GetFont(tempFont.Name, tempFont.Size / DEF_SCRIPT_FACTOR, tempFont.Style) : tempFont;
                    if (!charFormat.FontName.Equals(ulFont.Name, StringComparison.OrdinalIgnoreCase) && m_privateFontStream != null && m_privateFontStream.ContainsKey(charFormat.FontName))
                        ulFont = GetPrivateFont(charFormat.FontName, ulFont.Size, ulFont.Style);
                    PdfFont pdfFont = null;
                    string key = GetEmbedFontStyle(charFormat);
                    if (!string.IsNullOrEmpty(key))
                    {
                        key = charFormat.FontName + "_" + key;
                    }
                    if (m_privateFontStream != null)
                    {
                        if (m_privateFontStream.ContainsKey(key) || m_privateFontStream.ContainsKey(charFormat.FontName))
                        {
                            pdfFont = CreatePdfFont(key, charFormat.FontName, ulFont.Size, GetFontStyle(ulFont.Style));
                        }
                        else
                        {
                            pdfFont = new PdfTrueTypeFont(font, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                        }
                    }
                    else
                    {
                        pdfFont = new PdfTrueTypeFont(font, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);
                    }
                    PdfBrush solidBrush = new PdfSolidBrush(GetTextColor(charFormat));                    
                    PDFGraphics.DrawString(" ", pdfFont, solidBrush, spaceBounds);                    
                    // Example: word 40, WordSpace 10, scale 1, natural space 3 moves X by 53.
                    float shiftX = defWordWidth + (ltWidget.WordSpace / scaleFactorInFloat) + wordSpace;
                    bounds.X += shiftX;
                }
                else
                    bounds.X = bounds.X + defWordWidth + wordSpace;                
                // Each word's clip is cleared so the next word sets its own.
                ResetClip();
            }
            #endregion
        }

        private void RotateAndScaleTransform(ref RectangleF bounds, ref RectangleF clipBounds, float scaleFactor, PointF translatePoints, float rotationAngle)
        {
            // The percentage becomes a fraction; zero becomes 1 so the divisions below do not
            // divide by zero.
            scaleFactor /= 100;
            if (scaleFactor == 0)
                scaleFactor = 1;
            System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();

            // Rotate and Scale prepend and Translate appends, so points are scaled in X, then
            // rotated, then translated; the assignment replaces the graphics transform.
            m.Rotate(rotationAngle);
            m.Scale(scaleFactor, 1);
            m.Translate(translatePoints.X, translatePoints.Y, System.Drawing.Drawing2D.MatrixOrder.Append);
            PDFGraphics.Transform = m;

            // Dividing X and width undoes the matrix scale. Example: scale 1.5 turns X 30 into 20
            // and width 60 into 40, and the matrix draws them back at 30 and 60.
            bounds = new RectangleF(bounds.X / scaleFactor, bounds.Y, (float)(bounds.Width / scaleFactor), bounds.Height);
            clipBounds = new RectangleF(clipBounds.X / scaleFactor, clipBounds.Y, (float)(clipBounds.Width / scaleFactor), clipBounds.Height);
        }
              

        /// <summary>
        /// Creates the pdf transformation matrix
        /// </summary>
        /// <param name="matrix">The matrix</param>
        /// <param name="pageScale">The page scale.</param>
        /// <returns>Transformation matrix</returns>
        private PdfTransformationMatrix PrepareMatrix(System.Drawing.Drawing2D.Matrix matrix, float pageScale)
        {
            // The GDI matrix goes between a page-scale step with a Y flip and a final Y flip, so
            // the two flips bracket it.
            PdfTransformationMatrix newMetrix = new PdfTransformationMatrix();
            PdfTransformationMatrix clipMatrix = new PdfTransformationMatrix();
            clipMatrix.Matrix = matrix;
            //To set the clip area as visible area not as actual size of the document.
            newMetrix.Scale(pageScale, -pageScale);
            newMetrix.Multiply(clipMatrix);
            newMetrix.Scale(1, -1);
            return newMetrix;
        }

        #endregion
    }
}
