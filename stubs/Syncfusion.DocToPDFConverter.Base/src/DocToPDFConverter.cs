// Stand-in for Syncfusion's DOCX-to-PDF converter (Syncfusion.DocToPDFConverter): not a Word layout engine - it
// writes the document's text into a PDF through PDFsharp, paragraph by paragraph on Letter pages, with each
// run's size, weight, slant and colour, table cells side by side, and the pictures scaled into their place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;

namespace Syncfusion.DocToPDFConverter
{
    public class DocToPDFConverterSettings
    {
        public DocToPDFConverterSettings()
        {
            ImageQuality = 100;
        }

        /// <summary>
        /// Fast rendering, like both font-embedding flags below, is stored but never read by this
        /// stub, whereas the library's converter acts on each of them.
        /// </summary>
        public bool EnableFastRendering { get; set; }

        /// <summary>JPEG quality 1-100; kept for the callers, pictures are written as they are.</summary>
        public int ImageQuality { get; set; }

        public bool EmbedFonts { get; set; }

        public bool EmbedCompleteFonts { get; set; }
    }

    public class DocToPDFConverter : IDisposable
    {
        static DocToPDFConverter()
        {
            FileFontResolver.Install();
        }

        public DocToPDFConverter()
        {
            Settings = new DocToPDFConverterSettings();
        }

        public DocToPDFConverterSettings Settings { get; private set; }

        public PdfDocument ConvertToPDF(WordDocument document)
        {
            var pdf = new PdfSharp.Pdf.PdfDocument();
            var author = document.BuiltinDocumentProperties.Author;
            if (!string.IsNullOrEmpty(author))
                pdf.Info.Author = author;
            // Every section goes onto the same fixed Letter pages with 54-point margins, whereas
            // the library's converter takes page size, margins, headers and footers from each
            // section's own page setup.
            var writer = new PageWriter(pdf);
            foreach (var section in document.Sections)
                writer.WriteBlocks(section.Body.ChildEntities);
            writer.Finish();
            return new PdfDocument(pdf);
        }

        public PdfDocument ConvertToPDF(Stream stream)
        {
            using (var document = new WordDocument(stream))
                return ConvertToPDF(document);
        }

        /// <summary>
        /// Releases nothing in this stub, whereas the library's converter frees the resources it
        /// holds when disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Flows paragraphs and table rows down Letter pages.</summary>
    internal sealed class PageWriter
    {
        private const double PageWidth = 612, PageHeight = 792, Margin = 54;
        private const double DefaultSize = 11;

        private readonly PdfSharp.Pdf.PdfDocument _pdf;
        private XGraphics _gfx;
        private double _y;

        public PageWriter(PdfSharp.Pdf.PdfDocument pdf)
        {
            _pdf = pdf;
            NewPage();
        }

        private void NewPage()
        {
            if (_gfx != null)
                _gfx.Dispose();
            var page = _pdf.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            page.Height = XUnit.FromPoint(PageHeight);
            _gfx = XGraphics.FromPdfPage(page);
            _y = Margin;
        }

        public void Finish()
        {
            _gfx.Dispose();
        }

        public void WriteBlocks(IEnumerable<Entity> blocks)
        {
            foreach (var block in blocks)
            {
                var paragraph = block as WParagraph;
                var table = block as WTable;
                if (paragraph != null)
                {
                    foreach (var line in Lines(paragraph, PageWidth - 2 * Margin))
                    {
                        if ((line.PageBreakBefore || _y + line.Height > PageHeight - Margin) && _y > Margin)
                            NewPage();
                        DrawLine(line, Margin, PageWidth - 2 * Margin, _y);
                        _y += line.Height;
                    }
                    // Every section end starts a new page here, whatever the break type, whereas
                    // the library also honours continuous section breaks.
                    if (paragraph.IsEndOfSection)
                        NewPage();
                }
                else if (table != null)
                {
                    // Rows are drawn without borders or shading and are never split across pages
                    // here, whereas the library draws the table's borders and backgrounds and can
                    // break a row over pages.
                    foreach (WTableRow row in table.Rows)
                    {
                        double height = Row(row, Margin, PageWidth - 2 * Margin, _y, false);
                        if (_y + height > PageHeight - Margin && _y > Margin)
                            NewPage();
                        _y += Row(row, Margin, PageWidth - 2 * Margin, _y, true);
                    }
                }
            }
        }

        /// <summary>Lays out (and, when draw is set, draws) a table row; returns its height.</summary>
        private double Row(WTableRow row, double x, double width, double y, bool draw)
        {
            var cells = row.Cells.ToList();
            if (cells.Count == 0)
                return 0;
            // Cell widths share out the row's width when every cell has one; otherwise the cells are equal.
            bool sized = cells.All(c => c.Width > 0);
            double total = cells.Sum(c => (double)c.Width);
            double height = 0, cx = x;
            foreach (var cell in cells)
            {
                double w = sized ? width * cell.Width / total : width / cells.Count;
                height = Math.Max(height, Cell(cell, cx + 2, w - 4, y + 2, draw) + 4);
                cx += w;
            }
            return height;
        }

        private double Cell(WTableCell cell, double x, double width, double y, bool draw)
        {
            double top = y;
            foreach (var block in cell.ChildEntities)
            {
                var paragraph = block as WParagraph;
                var table = block as WTable;
                if (paragraph != null)
                {
                    foreach (var line in Lines(paragraph, width))
                    {
                        if (draw)
                            DrawLine(line, x, width, y);
                        y += line.Height;
                    }
                }
                else if (table != null)
                {
                    foreach (WTableRow row in table.Rows)
                        y += Row(row, x, width, y, draw);
                }
            }
            return y - top;
        }

        private sealed class Piece
        {
            public string Text;
            public XFont Font;
            public XBrush Brush;
            public XImage Image;
            public double Width, Height;
        }

        private sealed class Line
        {
            public readonly List<Piece> Pieces = new List<Piece>();
            public double Width, Height;
            public HorizontalAlignment Alignment;
            public bool PageBreakBefore;
        }

        private IEnumerable<Line> Lines(WParagraph paragraph, double width)
        {
            width = Math.Max(width, 12);
            var alignment = paragraph.ParagraphFormat.HorizontalAlignment;
            // Only the left indent is applied here; first-line and right indents, spacing before
            // and after, and line spacing are ignored, whereas the library lays all of them out.
            double indent = Math.Min(Math.Max(0, paragraph.ParagraphFormat.LeftIndent), width / 2);
            var lines = new List<Line>();
            var line = new Line { Alignment = alignment };
            Action<Piece> place = piece =>
            {
                if (line.Pieces.Count > 0 && line.Width + piece.Width > width - indent)
                {
                    lines.Add(line);
                    line = new Line { Alignment = alignment };
                    if (piece.Text != null)
                    {
                        piece.Text = piece.Text.TrimStart();
                        piece.Width = _gfx.MeasureString(piece.Text, piece.Font).Width;
                    }
                }
                line.Pieces.Add(piece);
                line.Width += piece.Width;
                line.Height = Math.Max(line.Height, piece.Height);
            };
            foreach (var item in paragraph.ChildEntities)
            {
                var range = item as WTextRange;
                var picture = item as WPicture;
                var pageBreak = item as Break;
                // Line and column breaks inside a paragraph are skipped here, whereas the library
                // breaks the line or column at them.
                if (pageBreak != null && pageBreak.BreakType == BreakType.PageBreak)
                {
                    if (line.Height == 0)
                        line.Height = DefaultSize * 1.2;
                    lines.Add(line);
                    line = new Line { Alignment = alignment, PageBreakBefore = true };
                }
                else if (range != null)
                {
                    var format = range.CharacterFormat;
                    double size = format.FontSize > 0 ? format.FontSize : DefaultSize;
                    var style = format.Bold ? (format.Italic ? XFontStyleEx.BoldItalic : XFontStyleEx.Bold) : (format.Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular);
                    var font = new XFont(string.IsNullOrEmpty(format.FontName) ? FileFontResolver.DefaultFamily : format.FontName, size, style);
                    var brush = format.TextColor.IsEmpty ? XBrushes.Black : new XSolidBrush(XColor.FromArgb(format.TextColor.R, format.TextColor.G, format.TextColor.B));
                    // Tabs become single spaces, so tab stops are lost here, whereas the library
                    // places text at the paragraph's tab stops.
                    var parts = range.Text.Replace('\t', ' ').Split('\v');
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (i > 0)
                        {
                            line.Height = Math.Max(line.Height, size * 1.2);
                            lines.Add(line);
                            line = new Line { Alignment = alignment };
                        }
                        foreach (var word in Words(parts[i]))
                            place(new Piece { Text = word, Font = font, Brush = brush, Width = _gfx.MeasureString(word, font).Width, Height = size * 1.2 });
                    }
                }
                else if (picture != null)
                {
                    var image = LoadImage(picture);
                    if (image != null)
                    {
                        double w = picture.Width > 0 ? picture.Width : image.PointWidth, h = picture.Height > 0 ? picture.Height : image.PointHeight;
                        double scale = Math.Min(1, Math.Min((width - indent) / w, (PageHeight - 2 * Margin) / h));
                        place(new Piece { Image = image, Width = w * scale, Height = h * scale });
                    }
                }
            }
            if (line.Height == 0)
                line.Height = DefaultSize * 1.2;
            lines.Add(line);
            foreach (var l in lines)
                l.Width += indent;
            return lines;
        }

        private static IEnumerable<string> Words(string text)
        {
            int start = 0;
            for (int i = 1; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] != ' ' && text[i - 1] == ' '))
                {
                    yield return text.Substring(start, i - start);
                    start = i;
                }
            }
        }

        private static XImage LoadImage(WPicture picture)
        {
            try
            {
                var bytes = picture.ImageBytes;
                return bytes == null ? null : XImage.FromStream(new MemoryStream(bytes));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void DrawLine(Line line, double x, double width, double y)
        {
            double offset = line.Alignment == HorizontalAlignment.Center ? (width - line.Width) / 2
                : line.Alignment == HorizontalAlignment.Right ? width - line.Width : 0;
            double indent = line.Pieces.Count == 0 ? 0 : line.Width - line.Pieces.Sum(p => p.Width);
            double cx = x + Math.Max(0, offset) + indent;
            foreach (var piece in line.Pieces)
            {
                if (piece.Image != null)
                    _gfx.DrawImage(piece.Image, cx, y + line.Height - piece.Height, piece.Width, piece.Height);
                else if (piece.Text.Length > 0)
                    _gfx.DrawString(piece.Text, piece.Font, piece.Brush, cx, y + line.Height * 0.8);
                cx += piece.Width;
            }
        }
    }

    /// <summary>
    /// Finds TrueType files for PDFsharp in the system's font folders (Windows' Fonts, /usr/share/fonts, ...):
    /// the file named after the family, else a common sans-serif font. Bold and italic are simulated.
    /// </summary>
    internal sealed class FileFontResolver : IFontResolver
    {
        public const string DefaultFamily = "Arial";

        private static readonly string[] Fallbacks = { "arial", "liberationsans-regular", "dejavusans", "freesans" };
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private FileFontResolver()
        {
            var folders = new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts") };
            foreach (var folder in folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)))
            {
                foreach (var file in SafeFiles(folder))
                {
                    var key = Path.GetFileNameWithoutExtension(file).Replace(" ", string.Empty);
                    if (!_files.ContainsKey(key))
                        _files[key] = file;
                }
            }
        }

        public static void Install()
        {
            try
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new FileFontResolver();
            }
            catch (InvalidOperationException)
            {
                // Fonts were already resolved another way in this process.
            }
        }

        private static IEnumerable<string> SafeFiles(string folder)
        {
            try
            {
                return Directory.GetFiles(folder, "*.ttf", SearchOption.AllDirectories);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var key = (familyName ?? string.Empty).Replace(" ", string.Empty);
            if (!_files.ContainsKey(key))
                key = Fallbacks.FirstOrDefault(f => _files.ContainsKey(f)) ?? _files.Keys.FirstOrDefault();
            return key == null ? null : new FontResolverInfo(key, isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            string file;
            return _files.TryGetValue(faceName, out file) ? File.ReadAllBytes(file) : null;
        }
    }
}
