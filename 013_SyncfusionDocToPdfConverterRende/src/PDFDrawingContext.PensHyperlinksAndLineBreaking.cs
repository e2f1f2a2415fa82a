/*
 * Supports the PDF drawing context with font creation, border pens, image downscaling, hyperlink
 * and bookmark collection, line-break measurement and drawing order for shapes behind text.
 * Hyperlinks are recorded as source rectangles while drawing. Bookmark links are matched by name
 * against bookmark positions already gathered, so a link's target bounds and page are filled only
 * if its bookmark was recorded first. Line breaking starts in GetSplitIndexByOffset, which fits
 * whole words and then hands its result to UpdateResIndex. UpdateResIndex may refine the result
 * character by character and applies CJK line-start and line-end rules. Close releases the
 * graphics, bitmap and collected-link state held by the context.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Collections.Generic;
using System.Text;
using Syncfusion.Drawing;

using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Layouting;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf;
using Syncfusion.Compression;
using System.Globalization;

using System.Drawing.Imaging;
using Syncfusion.DocIO.ReaderWriter.DataStreamParser.Escher;
using Syncfusion.DocIO.ReaderWriter.Biff_Records;
using Syncfusion.DocIO.ReaderWriter;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    /// <summary>
    /// Represents PDFDrawingContext class.
    /// </summary>
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Fields

        /// <summary>
        /// Thread-static, so each thread has its own list and concurrent conversions on separate
        /// threads do not share records; its type allows a list of dictionaries keyed by link
        /// value.
        /// </summary>
        [ThreadStatic]
        private static List<Dictionary<string, BookmarkHyperlink>> m_bookmarkHyperlinks = null;

        /// <summary>
        /// Thread-static bookmark positions, with one list for each thread, each starting as null.
        /// </summary>
        [ThreadStatic]
        private static List<BookmarkPosition> m_bookmarks = null;
        #endregion

        #region Private methods

        /// <summary>
        /// Create a Font object with the specified font name and size.
        /// </summary>
        /// <param name="fontName">font name</param>
        /// <param name="fontSize">font size</param>
        /// <param name="fontStyle">font style</param>
        /// <returns>created Font</returns>
        Font CreateFont(string fontName, float fontSize, FontStyle fontStyle)
        {

            // The Font constructor may substitute another family instead of throwing, so the
            // resolved name is compared with the requested one before private fonts are consulted.
            try
            {
                Font font = new Font(fontName, fontSize, fontStyle);
                if (!fontName.Equals(font.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The private collection is used only when the system lookup did not return
                    // the requested family and the name is known there; otherwise the substituted
                    // system font is kept.
                    if (PrivateFonts != null && FontNames != null && HasPrivateFont(fontName))
                    {
                        font = GetPrivateFont(fontName, fontSize, fontStyle);
                    }
                }
                return font;
            }
            catch
            {
                // When the requested style is rejected, the retry adds bold and italic where the
                // family reports them as available. Underline and strikeout are lines drawn over
                // the face, so they stay as requested.
                FontFamily fontFamily = new FontFamily(fontName);
                if (fontFamily.IsStyleAvailable(FontStyle.Bold))
                    fontStyle |= FontStyle.Bold;
                if (fontFamily.IsStyleAvailable(FontStyle.Italic))
                    fontStyle |= FontStyle.Italic;

                return new Font(fontName, fontSize, fontStyle);
            }
        }

        bool HasPrivateFont(string fontName)
        {
            // The FontNames check sits inside the loop, so an empty private family collection
            // returns false even when FontNames holds the name.
            foreach (FontFamily fontFamily in PrivateFonts.Families)
            {
                if (fontFamily.Name.Equals(fontName, StringComparison.OrdinalIgnoreCase) || FontNames.ContainsKey(fontName))
                {
                    return true;
                }
            }

            return false;
        }

        StringAlignment GetStringAlignment(WParagraphFormat paraFormat)
        {
            // Only Right and Center change the result; every other alignment, including justified,
            // maps to Near.
            StringAlignment alignment = StringAlignment.Near;

            HorizontalAlignment align = paraFormat.GetAlignmentToRender();
            if (align == HorizontalAlignment.Right)
                alignment = StringAlignment.Far;
            else if (align == HorizontalAlignment.Center)
                alignment = StringAlignment.Center;

            return alignment;
        }

        PdfPen GetPen(Border border, bool isParagraphBorder)
        {
            float lineWidth = border.LineWidth;

            PdfPen pen = null;

            // An empty colour or one whose ARGB value is 0 falls back to black.
            Color color = Color.Black;
            if (!border.Color.IsEmpty)
                if (border.Color.ToArgb() != 0)
                    color = border.Color;

            pen = new PdfPen(color, border.LineWidth);
            // Custom is set for every border type, but only the dashed and dotted types below
            // assign a pattern; the others keep the pen's default pattern.
            pen.DashStyle = PdfDashStyle.Custom;
            switch (border.BorderType)
            {
                case BorderStyle.DashLargeGap:
                    pen.DashPattern = new float[] { 3.0f, 5.0f };
                    break;
                case BorderStyle.DashSmallGap:
                    pen.DashPattern = new float[] { 3.0f, 3.0f };
                    break;
                case BorderStyle.Dot:
                    pen.DashPattern = new float[] { 1.0f, 2.0f };
                    break;
                case BorderStyle.DotDash:
                    pen.DashPattern = new float[] { 4.0f, 3.0f, 1.0f, 3.0f };
                    break;
                case BorderStyle.DotDotDash:
                    pen.DashPattern = new float[] { 8.0f, 3.0f, 1.0f, 3.0f, 1.0f, 3.0f };
                    break;
                case BorderStyle.Double:
                    // Paragraph double borders keep the plain single-width pen, so the doubling is
                    // only applied for other borders.
                    if (!isParagraphBorder)
                    {
                        // The compound array splits the widened stroke into three equal bands and
                        // draws the outer two. For example, a 0.5 width becomes 1.5, with a 0.5
                        // line, a 0.5 gap and another 0.5 line.
                        pen.Width = lineWidth * 3;
                        pen.CompoundArray = new float[] { 0.0f, 0.3333333f, 0.6666667f, 1.0f };
                        break;
                    }
                    break;
                case BorderStyle.Triple:
                    // Five equal bands are drawn as line, gap, line, gap, line. A 0.5 width
                    // becomes 2.5, giving three 0.5 lines.
                    pen.Width = lineWidth * 5;
                    pen.CompoundArray = new float[] { 0.0f, 0.1666667f, 0.3333333f, 0.6666667f, 0.8333333f, 1.0f };
                    break;
                case BorderStyle.Single:
                    break;
                case BorderStyle.Thick:
                    break;
                case BorderStyle.Hairline:
                    break;
                case BorderStyle.ThinThickSmallGap:
                    break;
                case BorderStyle.ThickThinSmallGap:
                    break;
                case BorderStyle.ThinThickThinSmallGap:
                    break;
                case BorderStyle.ThinThickMediumGap:
                    break;
                case BorderStyle.ThickThinMediumGap:
                    break;
                case BorderStyle.ThinThickThinMediumGap:
                    break;
                case BorderStyle.ThinThickLargeGap:
                    break;
                case BorderStyle.ThickThinLargeGap:
                    break;
                case BorderStyle.ThinThickThinLargeGap:
                    break;
                case BorderStyle.Wave:
                    break;
                case BorderStyle.DoubleWave:
                    break;
                case BorderStyle.DashDotStroked:
                    break;
                case BorderStyle.Emboss3D:
                    break;
                case BorderStyle.Engrave3D:
                    break;
                case BorderStyle.Outset:
                    break;
                case BorderStyle.Inset:
                    break;
                default: break;
            }
            // Square caps extend each segment by half the pen width past its endpoints, so
            // segments meeting at a corner overlap instead of leaving a notch. Paragraph borders
            // keep the default caps.
            if (!isParagraphBorder)
            {
                pen.StartCap = PdfLineCap.Square;
                pen.EndCap = PdfLineCap.Square;
            }
            return pen;
        }

        /// <summary>
        /// Applies the same colour fallback and dash patterns as the Border overload, but never
        /// widens the pen, sets compound lines or changes caps.
        /// </summary>
        PdfPen GetPen(BorderStyle borderType, float borderLineWidth, Color borderColor)
        {
            PdfPen pen = null;

            Color color = Color.Black;
            if (!borderColor.IsEmpty)
                if (borderColor.ToArgb() != 0)
                    color = borderColor;

            pen = new PdfPen(color, borderLineWidth);
            pen.DashStyle = PdfDashStyle.Custom;
            switch (borderType)
            {
                case BorderStyle.DashLargeGap:
                    pen.DashPattern = new float[] { 3.0f, 5.0f };
                    break;
                case BorderStyle.DashSmallGap:
                    pen.DashPattern = new float[] { 3.0f, 3.0f };
                    break;
                case BorderStyle.Dot:
                    pen.DashPattern = new float[] { 1.0f, 2.0f };
                    break;
                case BorderStyle.DotDash:
                    pen.DashPattern = new float[] { 4.0f, 3.0f, 1.0f, 3.0f };
                    break;
                case BorderStyle.DotDotDash:
                    pen.DashPattern = new float[] { 8.0f, 3.0f, 1.0f, 3.0f, 1.0f, 3.0f };
                    break;
                case BorderStyle.Outset:
                    break;
                case BorderStyle.Inset:
                    break;
                default: break;
            }
            return pen;
        }

        Image ScaleImage(Image srcImage, float width, float height)
        {
            // An image that already fits is returned as is, so callers may get back the same
            // object they passed in.
            if (srcImage.Width <= width && srcImage.Height <= height)
            {
                return srcImage;
            }

            int destX = 0;
            int destY = 0;

            // Target sizes are truncated and raised to at least 1 pixel, and the image is
            // stretched to fill them without keeping its aspect ratio. A 400 by 300 image scaled
            // to 200.7 by 0.4 becomes 200 by 1.
            int destWidth = (int)width;
            int destHeight = (int)height;

            if (destWidth <= 0)
                destWidth = 1;

            if (destHeight <= 0)
                destHeight = 1;

            Bitmap bmPhotoOut = new Bitmap(destWidth, destHeight);
            // Copying the source DPI keeps the scaled bitmap's physical size tied to its pixel
            // size in the same way as the source.
            bmPhotoOut.SetResolution(srcImage.HorizontalResolution, srcImage.VerticalResolution);

            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bmPhotoOut);
            graphics.DrawImage(srcImage, new Rectangle(destX, destY, destWidth, destHeight));
            graphics.Dispose();
            return bmPhotoOut;
        }

        /// <summary>
        /// Records a link from the given rectangle on the current page to the bookmark named by
        /// CurrentBookmarkName, appending a one-entry dictionary keyed by that name.
        /// </summary>
        private void AddBookmarkCrossRef(RectangleF bounds)
        {
            Dictionary<string, BookmarkHyperlink> SourcePageNumber_HyperlinkInfo = new Dictionary<string, BookmarkHyperlink>();
            //Adds source bookmarkhyperlink information
            BookmarkHyperlink BmSourceHyperlink = new BookmarkHyperlink();
            BmSourceHyperlink.HyperlinkValue = this.CurrentBookmarkName;
            BmSourceHyperlink.SourceBounds = bounds;
            BmSourceHyperlink.SourcePageNumber = PageNumber;
            // Target bounds and page are looked up now, so they stay at their defaults if the
            // named bookmark has not yet been added to Bookmarks.
            UpdateBookmarkTargetBoundsAndPageNumber(BmSourceHyperlink, this.CurrentBookmarkName);
                
            SourcePageNumber_HyperlinkInfo.Add(BmSourceHyperlink.HyperlinkValue, BmSourceHyperlink);

            BookmarkHyperlinksList.Add(SourcePageNumber_HyperlinkInfo);   
        }

        private void AddHyperLink(Hyperlink hyperlink, RectangleF bounds)
        {
            string hyperlinkValue = "";
            string localReference = string.Empty;
            
            // A non-empty local reference is appended as "#name" to web and file links only;
            // e-mail links ignore it.
            if (hyperlink.Field.IsLocal && hyperlink.Field.LocalReference != null && hyperlink.Field.LocalReference != string.Empty)
                localReference = "#" + hyperlink.Field.LocalReference; 

            switch (hyperlink.Type)
            {
                case HyperlinkType.WebLink:
                    hyperlinkValue = hyperlink.Uri + localReference;
                    break;
                case HyperlinkType.EMailLink:
                    hyperlinkValue = hyperlink.Uri;
                    break;
                case HyperlinkType.FileLink:
                    hyperlinkValue = hyperlink.FilePath + localReference;
                    break;
                case HyperlinkType.Bookmark:
                    // Bookmark links go into the bookmark hyperlink list instead of m_hyperLinks
                    // and return early; every other type falls through to the value-to-rectangle
                    // list below.
                    Dictionary<string, BookmarkHyperlink> SourcePageNumber_HyperlinkInfo = new Dictionary<string, BookmarkHyperlink>();

                    //Adds source bookmarkhyperlink information
                    BookmarkHyperlink BmSourceHyperlink = new BookmarkHyperlink();
                    //Bookmark value
                    BmSourceHyperlink.HyperlinkValue = hyperlink.Field.FieldValue.Replace("\"", string.Empty);
                    // Table-of-contents bookmarks, matched case-insensitively on the "_toc"
                    // prefix, use the whole current paragraph as the clickable area instead of
                    // just the text bounds.
                    if (hyperlink.BookmarkName.ToLower().StartsWithExt("_toc"))
                        BmSourceHyperlink.SourceBounds = CurrParagraphBounds;
                    else
                        BmSourceHyperlink.SourceBounds = bounds;
                    BmSourceHyperlink.SourcePageNumber = PageNumber;
                    UpdateBookmarkTargetBoundsAndPageNumber(BmSourceHyperlink, BmSourceHyperlink.HyperlinkValue);
                
                    SourcePageNumber_HyperlinkInfo.Add(BmSourceHyperlink.HyperlinkValue, BmSourceHyperlink);

                    BookmarkHyperlinksList.Add(SourcePageNumber_HyperlinkInfo);
                    return;
                default: break;
            }
            // A type not handled above still adds an entry here, with an empty string as its
            // value.
            Dictionary<string, RectangleF> p_hyperLink = new Dictionary<string, RectangleF>();
            p_hyperLink.Add(hyperlinkValue, bounds);
            m_hyperLinks.Add(p_hyperLink);
        }

        private void UpdateBookmarkTargetBoundsAndPageNumber(BookmarkHyperlink bmhyperlink, string bmHyperlinkValue)
        {
            // Uses the first bookmark whose name matches with case-sensitive string equality; with
            // no match, the link keeps whatever target it already had.
            foreach (BookmarkPosition bookmark in Bookmarks)
            {
                if (bookmark.BookmarkName == bmHyperlinkValue)
                {
                    bmhyperlink.TargetBounds = bookmark.Bounds;
                    bmhyperlink.TargetPageNumber = bookmark.PageNumber;
                    break;
                }
            }
        }

        private void UpdateTOCLevel(WParagraph paragraph, BookmarkHyperlink bookmark)
        {
            // Only values starting with "_Toc" in this exact case are treated as TOC entries,
            // unlike the case-insensitive check in AddHyperLink.
            if (bookmark.HyperlinkValue != null && bookmark.HyperlinkValue.StartsWithExt("_Toc"))
            {
                // Style names are compared lowercased with spaces removed, so "Heading 2" and
                // "heading2" match; a null style is treated as "normal".
                string paraStyleName = paragraph.StyleName;
                if (paraStyleName != null)
                    paraStyleName = paraStyleName.ToLower().Replace(" ", "");
                else
                    paraStyleName = "normal";
                foreach (TableOfContent tableOfContent in paragraph.Document.TOC.Values)
                {
                    // The level reported is the position of the matching entry in the TOCLevels
                    // enumeration, counted from 1, not the dictionary key.
                    tableOfContent.UpdateTOCStyleLevels();
                    int levelCount = 1;
                    foreach (KeyValuePair<int, List<string>> pair in tableOfContent.TOCLevels)
                    {
                        foreach (string style in pair.Value)
                        {
                            if (paraStyleName == style.ToLower().Replace(" ", ""))
                            {
                                bookmark.TOCLevel = levelCount;
                                bookmark.TOCText = paragraph.Text;
                                // The break leaves only the inner style loop, so a later level or
                                // a later table of contents that also lists the style overwrites
                                // the level and text set here.
                                break;
                            }
                        }
                        levelCount++;
                    }
                }
            }

        }

        #endregion

        #region Public Measurement Methods

        /// <summary>
        /// Returns the index of the last character that fits within offset, or -1 for empty text or
        /// a non-positive offset with a non-negative client width. The argument name reported for a
        /// null measurer is "strWidget".
        /// </summary>
        public int GetSplitIndexByOffset(String text, ITextMeasurable measurer, double offset, bool bSplitByChar, bool bIsInCell,
            float clientWidth, float clientActiveAreaWidth, bool isSplitByCharacter)
        {
            if (text == null)
                throw new System.ArgumentNullException("text");
            if (measurer == null)
                throw new System.ArgumentNullException("strWidget");
            if (offset < 0)
                throw new System.ArgumentOutOfRangeException("offset", offset, "Value can not be less 0");
            int resIndex = -1;
            // A zero client width is replaced by the offset so the negative check in
            // UpdateResIndex only applies when the caller passed a negative width.
            if (clientWidth == 0)
                clientWidth = (float)offset;
            if (text.Length != 0 && (offset > 0 || clientWidth < 0))
            {
                int startIndex = 0;
                int curLength = 0;
                double curOffset = 0;
                // Each step takes one word plus its trailing spaces, until GetWordLength returns
                // -1 at the end of the text.
                while ((curLength = this.GetWordLength(text, startIndex)) > -1)
                {
                    SizeF size = measurer.Measure(text.Substring(startIndex, curLength));
                    // The first word that overflows ends the search at the start of that word. If it
                    // is the first word, resIndex becomes -1 and UpdateResIndex falls back to the
                    // character search.
                    if (size.Width + curOffset > offset)
                    {
                        break;
                    }
                    curOffset += size.Width;
                    startIndex += curLength;
                }
                // startIndex is the first character that did not fit, so this is the last fitting
                // character. For "ab cd", where "ab " fits but "cd" does not, startIndex is 3 and
                // resIndex is 2; if all text fits, it is the last index.
                resIndex = startIndex - 1;

                resIndex = UpdateResIndex(text, measurer, resIndex, bSplitByChar, bIsInCell,
                    offset, clientWidth, clientActiveAreaWidth, isSplitByCharacter);
            }
            return resIndex;
        }

        /// <summary>
        /// Refines the word-based split index and always returns an index from 0 to text.Length - 1
        /// for non-empty text, with the whole text as the fallback.
        /// </summary>
        internal int UpdateResIndex(String text, ITextMeasurable measurer, int resIndex, bool bSplitByChar,
           bool bIsInCell, double offset, float clientWidth, float clientActiveAreaWidth, bool isSplitByCharacter)
        {
            //if the string width greater than the free width
            if (resIndex < 0 || bSplitByChar || bIsInCell)
            {
                // find the best match of the sub string. 
                for (int i = 0; i < text.Length; i++)
                {
                    // Prefixes grow one character at a time. The index before the first
                    // overflowing prefix is taken; if no prefix overflows, the incoming resIndex
                    // is kept.
                    SizeF size = measurer.Measure(text.Substring(0, i + 1));
                    if (size.Width > offset)
                    {
                        resIndex = i - 1;
                        // A lone first character wider than the offset gives -1. Inside a cell, it
                        // is forced to 0 only when that character is also wider than the cell, so
                        // one character is placed on the line.
                        if (resIndex == -1) // to avoid the reason of the line compress
                        {
                            if (bIsInCell)
                            {
                                float cellWidth = this.GetCellWidth(measurer as WTextRange);
                                if(size.Width > cellWidth)
                                    resIndex = 0;
                            }
                        }
                        // A negative client width always forces a split after the first character
                        // when an overflow is found.
                        if (clientWidth < 0)
                            resIndex = 0;
                        break;
                    }
                }
            }


            //check cjk character word split rule.
            String[] Words = text.Split(' ');

            if (IsUnicodeText(text))
            {
                if (resIndex > -1)
                {
                    // This is read as (next character exists and cannot begin a line) or (current
                    // character cannot end a line). Either case moves the break one character
                    // earlier.
                    if (text.Length > resIndex + 1 && IsBeginCharacter(text[resIndex + 1]) || IsLeadingCharacter(text[resIndex]))
                    {
                        resIndex--;
                    }
                    // Punctuation in the overflow set may hang at the line end, so the break moves
                    // one character later to keep it on this line.
                    if (text.Length > resIndex + 1 && IsOverFlowCharacter(text[resIndex + 1]))
                    {
                        resIndex++;
                    }
                }
            }
            else
            {
                // Split always yields at least one element, so this measures the first
                // space-separated word. If it is wider than the active area and character
                // splitting is off, -1 is set and then becomes the whole text below.
                if (Words.Length >= 1)
                {
                    SizeF size = measurer.Measure(Words[0]);
                    if (size.Width > clientActiveAreaWidth && !isSplitByCharacter)
                        resIndex = -1;
                }
            }
            if (resIndex < 0)
                resIndex = text.Length - 1;
            return resIndex;
        }

        /// <summary>
        /// Characters that must not end a line in the CJK break rules above, such as opening
        /// brackets and currency signs; a break just after one moves earlier.
        /// </summary>
        internal bool IsLeadingCharacter(char c)
        {
            switch (c)
            {
                case '"':
                case '$':
                case '\'':
                case '(':
                case '[':
                case '{':
                case '\x009d':
                case '〈':
                case '《':
                case '「':
                case '『':
                case '【':
                case '〔':
                case '＄':
                case '）':
                case 'ｋ':
                case 'ｚ':
                case '￡':
                case '￥':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Characters that must not start a line, such as closing punctuation and some small kana;
        /// a break just before one moves earlier.
        /// </summary>
        public bool IsBeginCharacter(char c)
        {
            switch (c)
            {
                case ')':
                case ',':
                case '.':
                case '?':
                case ']':
                case 'ー':
                case '、':
                case '」':
                case '）':
                case '〕':
                case '}':
                case '〟':
                case '｝':
                case '〪':
                case '!':
                case '%':
                case '〉':
                case '》':
                case 'う':
                case 'え':
                case 'つ':
                case 'は':
                case 'や':
                case 'ね':
                case 'ゆ':
                case 'ア':
                case 'イ':
                case 'エ':
                case 'ク':
                case '．':
                case '］':
                case '＿':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Punctuation allowed to overhang the line end, so a break before one moves later.
        /// </summary>
        internal bool IsOverFlowCharacter(char c)
        {
            switch (c)
            {
                case ',':
                case '.':
                case '`':
                case '．':
                case '｡':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any character falls in one of the listed ranges, which include
        /// CJK ideographs, kana and full-width forms; null or empty text returns false.
        /// </summary>
        public bool IsUnicodeText(String text)
        {
            bool IS_UNICODE = false;
            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char Value = text[i];

                    if ((Value >= '\u3000' && Value <= '\u30FF') || (Value >= '\uFF00' && Value <= '\uFFEF') || (Value >= '\u4E00' && Value <= '\u9FAF') ||
                        (Value >= '㐀' && Value <= '䶿') || (Value >= '\uAC00' && Value <= '\uFFEF') || (Value >= '\u0D80' && Value <= '\u0DFF'))
                    {
                        IS_UNICODE = true;
                        break;
                    }

                }
            }
            return IS_UNICODE;
        }

        /// <summary>
        /// Walks back past bookmark starts and ends, field marks and widgets flagged to skip
        /// layout. It returns the first other entity, which may be a non-text item, or null at the
        /// start of the paragraph.
        /// </summary>
        public Entity GetPreviousSibling(WTextRange textRange)
        {
            Entity prevSibling = textRange.PreviousSibling as Entity;

            while (prevSibling != null && (!(prevSibling is WTextRange) || (prevSibling as IWidget).LayoutInfo.IsSkip))
            {
                if (prevSibling is BookmarkStart || prevSibling is BookmarkEnd || prevSibling is WFieldMark
                    || (prevSibling is IWidget) && (prevSibling as IWidget).LayoutInfo != null && (prevSibling as IWidget).LayoutInfo.IsSkip)
                {
                    prevSibling = prevSibling.PreviousSibling as Entity;

                }
                else
                {
                    return prevSibling;
                }
            }
            return prevSibling;
        }

        public float GetCellWidth(ParagraphItem paraItem)
        {
            // The paragraph is taken from the direct owner, or through an inline content control
            // or XML item, or from the character format's base owner; these cases are tried in
            // that order.
            WParagraph Paragraph = paraItem.Owner as WParagraph;
            if (Paragraph == null)
            {
                if (paraItem.Owner is InlineContentControl || paraItem.Owner is XmlParagraphItem)
                    Paragraph = paraItem.GetOwnerParagraphValue();
                else if (paraItem is WTextRange && ((paraItem as WTextRange).ParaItemCharFormat.BaseFormat.OwnerBase is WParagraph))
                    Paragraph = (paraItem as WTextRange).ParaItemCharFormat.BaseFormat.OwnerBase as WParagraph;
            }
            WTextBody OwnerTextBody = Paragraph.OwnerTextBody;
            // Climbs through block content controls until a table cell body is reached.
            while (!(OwnerTextBody is WTableCell) && OwnerTextBody != null)
                if (OwnerTextBody.Owner is BlockContentControl)
                {
                    OwnerTextBody = ((OwnerTextBody.Owner as BlockContentControl).Owner as WTextBody);

                }

            float cellWidth = (float)(OwnerTextBody.LayoutInfo as CellLayoutInfo).CellContentLayoutingBounds.Width;

            ParagraphLayoutInfo info = Paragraph.LayoutInfo as ParagraphLayoutInfo;
            // Subtracts the paragraph's horizontal margins, and on the first line also the
            // first-line indent and list tab. A 200-point cell with margins 10 and 5 and a
            // first-line indent of 20 gives 165; negative results become 0.
            cellWidth -= info.Margins.Left + info.Margins.Right + (info.IsFirstLine ? info.FirstLineIndent + info.ListTab : 0);
            if (cellWidth < 0)
                cellWidth = 0;
            return cellWidth;
        }
        internal bool IsUnicode(String text)
        {
            if (text == null)
                return false;
            // The counts differ only when some character needs more than one UTF-8 byte, so any
            // non-ASCII character returns true. "héllo" has 5 characters and 6 bytes.
            return !(Encoding.UTF8.GetByteCount(text) == text.Length);
        }

        /// <summary>
        /// Returns the length of the word at startIndex plus all spaces after it, or -1 when
        /// nothing remains. For "ab  cd" from 0 it returns 4; the last word returns the rest of the
        /// text.
        /// </summary>
        private int GetWordLength(string text, int startIndex)
        {
            int length = -1;
            int remaingTxtLength = text.Length - startIndex;
            if (remaingTxtLength > 0)
            {
                for (int i = startIndex, totalLength = text.Length; i < totalLength; i++)
                {
                    if (i == totalLength - 1)
                    {
                        length = i - startIndex + 1;
                        break;
                    }
                    else if (text[i] == ' ' && text[i + 1] != ' ')
                    {
                        length = i - startIndex + 1; break;
                    }
                }
            }
            return length;
        }
        #endregion
        #region Public Methods

        
        /// <summary>
        /// Closes the context and disposes resources.
        /// </summary>
        public void Close() 
        { 
            // The PDF graphics are cleared only when m_graphics is set; both are dropped together.
            if (m_graphics != null)
            {
                if (m_pdfgraphics != null)
                    m_pdfgraphics.Clear();
                m_graphics = null;
            }

            if (m_graphicsBmp != null)
            {
                m_graphicsBmp.Dispose();
                m_graphicsBmp = null;
            }

            if (m_hyperLinks != null)
            {
                m_hyperLinks.Clear();
                m_hyperLinks = null; 
            }

            if (m_overLappedShapeWidgets != null)
            {
                m_overLappedShapeWidgets.Clear();
                m_overLappedShapeWidgets = null;
            }

            if (ClipBoundsContainer != null)
            {
                ClipBoundsContainer.Clear();
                ClipBoundsContainer = null;
            }
        }

        /// <summary>
        /// Draw all the shapes in the behind text
        /// </summary>
        internal void DrawBehindWidgets(LayoutedWidgetList behindWidgets, IWidget ownerWidget, int length, bool isHaveToInitLayoutInfo)
        {
            // Widgets are keyed by z-order index, so a widget whose index is already taken is
            // skipped and stays in behindWidgets instead of being drawn.
            Dictionary<int, LayoutedWidget> orderedWidget = new Dictionary<int, LayoutedWidget>();
            for (int i = 0; i < length; i++)
            {
                // Only the first length entries are considered, since drawn widgets are removed
                // from behindWidgets as the loop below runs.
                int index = GetOrderIndex(behindWidgets[i].Widget);
                if (orderedWidget.ContainsKey(index))
                    continue;

                orderedWidget.Add(index, behindWidgets[i]); 
            }

            List<int> orderIndex = new List<int>(orderedWidget.Keys);
            orderIndex.Sort();
            foreach (int index in orderIndex)
            {
                // The owner paragraph is set before each Draw call because Draw works with
                // currParagraph.
                currParagraph = GetOwnerParagraph(orderedWidget[index]);
                Draw(orderedWidget[index], isHaveToInitLayoutInfo);
                (behindWidgets).Remove(orderedWidget[index]);
            }
            orderedWidget.Clear();
            orderIndex.Clear();
            // Resetting the counter makes fallback indices from GetOrderIndex start again at 1 for
            // the next batch.
            m_orderIndex = 1;
        }

        internal int GetOrderIndex(IWidget widget)
        {
            int OderIndex = 0;
            if (widget is WPicture)
                OderIndex = (widget as WPicture).OrderIndex;
            else if(widget is Shape)
                OderIndex = (widget as Shape).ZOrderPosition;
            else if (widget is WTextBox)
                OderIndex = (widget as WTextBox).TextBoxFormat.OrderIndex;
            // Zero and int.MaxValue are treated as unset order indices and replaced by a running
            // counter. Two such widgets get 1 and 2, in the order they are asked for.
            if (OderIndex == int.MaxValue || OderIndex == 0)
            {
                OderIndex = m_orderIndex;
                m_orderIndex++;
            }
            return OderIndex;
        }

        /// <summary>
        /// A row format whose own horizontal and vertical borders are copied from another row
        /// format, so they can be read without changing the source.
        /// </summary>
        internal class DefaultBorders : RowFormat
        {
            public Border Vertical
            {
                get
                {
                    return Borders.Vertical;
                }
            }

            public Border Horizontal
            {
                get
                {
                    return Borders.Horizontal;
                }
            }

            public DefaultBorders(RowFormat format)
            {
                InitBorder(Borders.Horizontal, format.Borders.Horizontal);
                InitBorder(Borders.Vertical, format.Borders.Vertical);
            }

            /// <summary>
            /// Copies the type, colour, width, shadow, spacing and no-style flag; any other border
            /// settings keep the defaults of the new format.
            /// </summary>
            private void InitBorder(Border destination, Border sourse)
            {
                destination.BorderType = sourse.BorderType;
                destination.Color = sourse.Color;
                destination.LineWidth = sourse.LineWidth;
                destination.Shadow = sourse.Shadow;
                destination.Space = sourse.Space;
                destination.HasNoneStyle = sourse.HasNoneStyle;
            }
        }
        #endregion

        #region Helper Methods
        public float GetLineWidth(BorderCode border)
        {
            float lineWidth = 0.0f;
            // A zero border type means no border and returns width 0. Otherwise LineWidth is
            // divided by 8, so 16 gives 2, and a zero result becomes 0.75.
            if (border.BorderType != 0)
            {
                lineWidth = border.LineWidth / 8;
                if (lineWidth == 0)
                    lineWidth = 0.75f;
            }
            return lineWidth;
        }

        public float GetLineWidth(WPicture picture)
        {
            float lineWidth = 0.0f;
            // A width is read only when the shape has options and its line is enabled; otherwise 0
            // is returned.
            if ((picture.PictureShape.ShapeContainer.ShapeOptions != null) && (picture.PictureShape.ShapeContainer.ShapeOptions.LineProperties.Line))
            {
                if ((picture.PictureShape.ShapeContainer.ShapeOptions.Properties as TypedSortedListEx<int, FOPTEBase>).ContainsKey(459))
                {
                    string linewidth = picture.PictureShape.ShapeContainer.GetPropertyValue(459).ToString();
                    // A parsed property value is divided by 12700, so 25400 gives 2. If the value
                    // does not parse, or the property is absent, the width is 0.75.
                    lineWidth = float.TryParse(linewidth, NumberStyles.Number, CultureInfo.InvariantCulture, out lineWidth) ? (float)(lineWidth / 12700d) : (float)(.75);
                }
                else
                    lineWidth = 0.75f;
            }
            return lineWidth;
        } 
        #endregion
    }
}
