// Stand-in for Syncfusion Essential DocIO (Syncfusion.DocIO.DLS.HTMLExport): writes the document as XHTML -
// paragraphs, text with its direct character format, tables (merged cells as colspan), pictures as data URIs
// with their alternative text, and check box form fields as inputs named after the field.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    public class HTMLExport
    {
        private static readonly XNamespace X = "http://www.w3.org/1999/xhtml";

        /// <summary>
        /// The document's styles are not exported: unlike DocIO, which writes them as CSS in the
        /// chosen style sheet type, this stub writes a fixed style sheet and only the direct
        /// formats of paragraphs and runs inline.
        /// </summary>
        public void SaveAsXhtml(WordDocument document, Stream stream)
        {
            var body = new XElement(X + "body");
            foreach (var block in document.Sections.SelectMany(s => s.Body.ChildEntities))
                body.Add(Block(block));
            var html = new XElement(X + "html",
                new XElement(X + "head",
                    new XElement(X + "meta", new XAttribute("http-equiv", "Content-Type"), new XAttribute("content", "text/html; charset=utf-8")),
                    new XElement(X + "title"),
                    new XElement(X + "style", new XAttribute("type", "text/css"),
                        "body { font-family: Calibri, Arial, sans-serif; font-size: 11pt; } p { margin: 0; } table { border-collapse: collapse; }")),
                body);
            var settings = new System.Xml.XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (var writer = System.Xml.XmlWriter.Create(stream, settings))
                new XDocument(html).Save(writer);
        }

        /// <summary>
        /// Only paragraphs and tables are written; any other block gives null, which XElement.Add
        /// skips, so it leaves no trace in the output.
        /// </summary>
        private static object Block(Entity block)
        {
            var paragraph = block as WParagraph;
            if (paragraph != null)
                return Paragraph(paragraph);
            var table = block as WTable;
            if (table != null)
                return Table(table);
            return null;
        }

        private static XElement Paragraph(WParagraph paragraph)
        {
            var p = new XElement(X + "p");
            var style = new StringBuilder();
            var format = paragraph.ParagraphFormat;
            if (format.HorizontalAlignment != HorizontalAlignment.Left)
                style.Append("text-align:" + format.HorizontalAlignment.ToString().ToLowerInvariant() + ";");
            if (format.LeftIndent != 0)
                style.Append("margin-left:" + Pt(format.LeftIndent) + ";");
            if (style.Length > 0)
                p.SetAttributeValue("style", style.ToString());
            foreach (var item in paragraph.ChildEntities)
            {
                var range = item as WTextRange;
                var picture = item as WPicture;
                var checkBox = item as WCheckBox;
                if (range != null)
                    p.Add(Span(range));
                else if (picture != null)
                    p.Add(Image(picture));
                else if (checkBox != null)
                {
                    var input = new XElement(X + "input", new XAttribute("type", "checkbox"), new XAttribute("name", checkBox.Name ?? string.Empty));
                    if (checkBox.Checked)
                        input.SetAttributeValue("checked", "checked");
                    p.Add(input);
                }
            }
            if (!p.Nodes().Any())
                p.Add("\u00A0");
            return p;
        }

        private static XElement Span(WTextRange range)
        {
            // Every span gets lang="en-US", whatever the run's own language.
            var span = new XElement(X + "span", new XAttribute("lang", "en-US"));
            var format = range.CharacterFormat;
            var style = new StringBuilder();
            if (!string.IsNullOrEmpty(format.FontName))
                style.Append("font-family:'" + format.FontName + "';");
            if (format.FontSize > 0)
                style.Append("font-size:" + Pt(format.FontSize) + ";");
            if (format.Bold)
                style.Append("font-weight:bold;");
            if (format.Italic)
                style.Append("font-style:italic;");
            if (!format.TextColor.IsEmpty)
                style.Append("color:#" + Hex(format.TextColor) + ";");
            var background = !format.HighlightColor.IsEmpty ? format.HighlightColor : format.TextBackgroundColor;
            if (!background.IsEmpty)
                style.Append("background-color:#" + Hex(background) + ";");
            if (style.Length > 0)
                span.SetAttributeValue("style", style.ToString());
            var lines = range.Text.Replace('\t', ' ').Split('\v');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    span.Add(new XElement(X + "br"));
                span.Add(lines[i]);
            }
            return span;
        }

        private static XElement Image(WPicture picture)
        {
            var img = new XElement(X + "img", new XAttribute("alt", picture.AlternativeText ?? string.Empty));
            var bytes = picture.ImageBytes;
            // Only JPEG is told apart; any other image, GIF or BMP too, is labelled PNG in the
            // data URI.
            string mime = bytes != null && bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "image/jpeg" : "image/png";
            img.SetAttributeValue("src", bytes == null ? string.Empty : "data:" + mime + ";base64," + Convert.ToBase64String(bytes));
            if (picture.Width > 0)
                img.SetAttributeValue("width", ((int)Math.Round(picture.Width * 96 / 72)).ToString(CultureInfo.InvariantCulture));
            if (picture.Height > 0)
                img.SetAttributeValue("height", ((int)Math.Round(picture.Height * 96 / 72)).ToString(CultureInfo.InvariantCulture));
            return img;
        }

        private static XElement Table(WTable table)
        {
            var t = new XElement(X + "table");
            if (table.Width > 0)
                t.SetAttributeValue("style", "width:" + Pt(table.Width) + ";");
            foreach (WTableRow row in table.Rows)
            {
                var tr = new XElement(X + "tr");
                XElement lastTd = null;
                foreach (WTableCell cell in row.Cells)
                {
                    var props = cell.CellProperties(false);
                    var merge = props == null ? null : props.HorizontalMerge;
                    if (merge != null && merge.Val != null && merge.Val.Value == W.MergedCellValues.Continue && lastTd != null)
                    {
                        int span = (int?)lastTd.Attribute("colspan") ?? 1;
                        lastTd.SetAttributeValue("colspan", span + 1);
                        continue;
                    }
                    var td = new XElement(X + "td");
                    var style = new StringBuilder("vertical-align:top;");
                    if (cell.Width > 0)
                        style.Append("width:" + Pt(cell.Width) + ";");
                    // Only top and bottom borders are written, and always as 1px solid black,
                    // whatever their style, width or colour in the document.
                    AppendBorder(style, "top", cell.CellFormat.Borders.Top, props);
                    AppendBorder(style, "bottom", cell.CellFormat.Borders.Bottom, props);
                    td.SetAttributeValue("style", style.ToString());
                    foreach (var block in cell.ChildEntities)
                        td.Add(Block(block));
                    int gridSpan = props != null && props.GridSpan != null && props.GridSpan.Val != null ? props.GridSpan.Val.Value : 1;
                    if (gridSpan > 1)
                        td.SetAttributeValue("colspan", gridSpan);
                    tr.Add(td);
                    lastTd = td;
                }
                t.Add(tr);
            }
            return t;
        }

        private static void AppendBorder(StringBuilder style, string side, Border border, W.TableCellProperties props)
        {
            if (props != null && props.TableCellBorders != null && border.BorderType != BorderStyle.None)
                style.Append("border-" + side + ":1px solid black;");
        }

        private static string Pt(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture) + "pt";
        }

        private static string Hex(System.Drawing.Color color)
        {
            return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }
    }
}
