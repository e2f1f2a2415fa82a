// Stand-in for Syncfusion Essential DocIO (Syncfusion.DocIO.DLS): paragraphs and the items in them (text ranges,
// pictures, check boxes, bookmark marks), over the DOCX w:p and w:r elements.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public interface IWParagraph : ICompositeEntity
    {
        string Text { get; set; }

        WParagraphFormat ParagraphFormat { get; }

        WTextRange AppendText(string text);

        ParagraphItem AppendHyperlink(string link, string text, HyperlinkType type);
    }

    public class WParagraph : Entity, IWParagraph
    {
        internal WParagraph(WordDocument document, W.Paragraph element)
            : base(document, element)
        {
        }

        internal W.Paragraph ParagraphElement
        {
            get { return (W.Paragraph)Element; }
        }

        public override EntityType EntityType
        {
            get { return EntityType.Paragraph; }
        }

        public EntityCollection ChildEntities
        {
            get { return new EntityCollection(() => Items().ToList(), e => ParagraphElement.AppendChild(e.Element)); }
        }

        public WParagraphFormat ParagraphFormat
        {
            get { return new WParagraphFormat(ParagraphElement); }
        }

        /// <summary>Whether a section ends with this paragraph (the next content starts a new page).</summary>
        public bool IsEndOfSection
        {
            get { return ParagraphElement.ParagraphProperties != null && ParagraphElement.ParagraphProperties.GetFirstChild<W.SectionProperties>() != null; }
        }

        /// <summary>The text of the paragraph's text ranges. Setting it leaves one text range, formatted as the first one was.</summary>
        public string Text
        {
            get { return string.Concat(Items().OfType<WTextRange>().Select(r => r.Text)); }
            set
            {
                var first = Items().OfType<WTextRange>().FirstOrDefault();
                var props = first == null ? null : first.RunElement.RunProperties;
                foreach (var item in Items().ToList())
                {
                    if (!(item is BookmarkStart) && !(item is BookmarkEnd))
                        item.Element.Remove();
                }
                var range = AppendText(value ?? string.Empty);
                if (props != null)
                    range.RunElement.PrependChild((W.RunProperties)props.CloneNode(true));
            }
        }

        public WTextRange AppendText(string text)
        {
            var run = new W.Run();
            WTextRange.SetRunText(run, text);
            ParagraphElement.AppendChild(run);
            return (WTextRange)Document.Wrap(run);
        }

        /// <summary>Appends a hyperlink whose text is shown blue and underlined.</summary>
        public ParagraphItem AppendHyperlink(string link, string text, HyperlinkType type)
        {
            // DocIO inserts a HYPERLINK field and returns that field; this stub writes a
            // w:hyperlink element, keeps a bookmark link as its anchor and returns the wrapped run
            // instead.
            var run = new W.Run(new W.RunProperties(new W.Color { Val = "0563C1" }, new W.Underline { Val = W.UnderlineValues.Single }));
            WTextRange.SetRunText(run, text);
            var hyperlink = new W.Hyperlink(run);
            if (type == HyperlinkType.Bookmark)
                hyperlink.Anchor = link;
            else
                hyperlink.Id = Document.MainPart.AddHyperlinkRelationship(new Uri(link, UriKind.RelativeOrAbsolute), true).Id;
            ParagraphElement.AppendChild(hyperlink);
            return (ParagraphItem)Document.Wrap(run);
        }

        internal IEnumerable<Entity> Items()
        {
            return Document.InlineElements(ParagraphElement).Select(e => Document.Wrap(e));
        }
    }

    public class WParagraphFormat
    {
        private readonly W.Paragraph _p;

        internal WParagraphFormat(W.Paragraph p)
        {
            _p = p;
        }

        private W.ParagraphProperties Props
        {
            get { return _p.ParagraphProperties ?? (_p.ParagraphProperties = new W.ParagraphProperties()); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                var jc = _p.ParagraphProperties == null ? null : _p.ParagraphProperties.Justification;
                if (jc == null || jc.Val == null)
                    return HorizontalAlignment.Left;
                var v = jc.Val.Value;
                if (v == W.JustificationValues.Center)
                    return HorizontalAlignment.Center;
                if (v == W.JustificationValues.Right || v == W.JustificationValues.End)
                    return HorizontalAlignment.Right;
                if (v == W.JustificationValues.Both)
                    return HorizontalAlignment.Justify;
                return HorizontalAlignment.Left;
            }
            set
            {
                var v = value == HorizontalAlignment.Center ? W.JustificationValues.Center
                    : value == HorizontalAlignment.Right ? W.JustificationValues.Right
                    : value == HorizontalAlignment.Justify ? W.JustificationValues.Both : W.JustificationValues.Left;
                Props.Justification = new W.Justification { Val = v };
            }
        }

        /// <summary>Left indent in points.</summary>
        public float LeftIndent
        {
            get { return Twips(Indent(false).Left); }
            set { Indent(true).Left = ((int)Math.Round(value * 20)).ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>Right indent in points.</summary>
        public float RightIndent
        {
            get { return Twips(Indent(false).Right); }
            set { Indent(true).Right = ((int)Math.Round(value * 20)).ToString(CultureInfo.InvariantCulture); }
        }

        private W.Indentation Indent(bool create)
        {
            var ind = _p.ParagraphProperties == null ? null : _p.ParagraphProperties.Indentation;
            if (ind == null)
            {
                ind = new W.Indentation();
                if (create)
                    Props.Indentation = ind;
            }
            return ind;
        }

        private static float Twips(StringValue value)
        {
            float twips;
            return value != null && float.TryParse(value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out twips) ? twips / 20f : 0f;
        }
    }

    /// <summary>An item in a paragraph.</summary>
    public abstract class ParagraphItem : Entity
    {
        internal ParagraphItem(WordDocument document, OpenXmlElement element)
            : base(document, element)
        {
        }

        /// <summary>The paragraph holding the item; for a bookmark mark between paragraphs, the paragraph next to it.</summary>
        public WParagraph OwnerParagraph
        {
            get
            {
                var p = Element.Ancestors<W.Paragraph>().FirstOrDefault();
                if (p == null)
                    p = (this is BookmarkEnd ? Element.ElementsBefore().OfType<W.Paragraph>().LastOrDefault() : null)
                        ?? Element.ElementsAfter().OfType<W.Paragraph>().FirstOrDefault();
                return p == null ? null : (WParagraph)Document.Wrap(p);
            }
        }
    }

    /// <summary>A run the stand-in has no richer view of (field codes and marks, symbols...).</summary>
    public class WOtherItem : ParagraphItem
    {
        internal WOtherItem(WordDocument document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.Undefined; }
        }
    }

    public enum BreakType
    {
        LineBreak,
        PageBreak,
        ColumnBreak
    }

    /// <summary>A run holding only a page or column break.</summary>
    public class Break : ParagraphItem
    {
        internal Break(WordDocument document, W.Run element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.Break; }
        }

        public BreakType BreakType
        {
            get
            {
                var br = Element.GetFirstChild<W.Break>();
                if (br == null || br.Type == null)
                    return BreakType.LineBreak;
                return br.Type.Value == W.BreakValues.Page ? BreakType.PageBreak
                    : br.Type.Value == W.BreakValues.Column ? BreakType.ColumnBreak : BreakType.LineBreak;
            }
        }
    }

    /// <summary>A run of text with one character format.</summary>
    public class WTextRange : ParagraphItem
    {
        internal WTextRange(WordDocument document, W.Run element)
            : base(document, element)
        {
        }

        internal W.Run RunElement
        {
            get { return (W.Run)Element; }
        }

        public override EntityType EntityType
        {
            get { return EntityType.TextRange; }
        }

        public string Text
        {
            get
            {
                var text = new System.Text.StringBuilder();
                foreach (var child in RunElement.ChildElements)
                {
                    if (child is W.Text)
                        text.Append(((W.Text)child).Text);
                    else if (child is W.TabChar)
                        text.Append('\t');
                    else if (child is W.Break || child is W.CarriageReturn)
                        text.Append('\v');
                }
                return text.ToString();
            }
            set { SetRunText(RunElement, value); }
        }

        public WCharacterFormat CharacterFormat
        {
            get { return new WCharacterFormat(RunElement); }
        }

        /// <summary>Gives this range the character format of another one.</summary>
        public void ApplyCharacterFormat(WCharacterFormat format)
        {
            if (RunElement.RunProperties != null)
                RunElement.RunProperties.Remove();
            var props = format.Run.RunProperties;
            if (props != null)
                RunElement.PrependChild((W.RunProperties)props.CloneNode(true));
        }

        /// <summary>Replaces the run's content by the text ('\t' a tab, '\v' or '\n' a line break).</summary>
        internal static void SetRunText(W.Run run, string text)
        {
            foreach (var child in run.ChildElements.Where(c => !(c is W.RunProperties)).ToList())
                child.Remove();
            var part = new System.Text.StringBuilder();
            Action flush = () =>
            {
                if (part.Length > 0)
                {
                    run.AppendChild(new W.Text(part.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                    part.Clear();
                }
            };
            foreach (char c in text ?? string.Empty)
            {
                if (c == '\t')
                {
                    flush();
                    run.AppendChild(new W.TabChar());
                }
                else if (c == '\v' || c == '\n')
                {
                    flush();
                    run.AppendChild(new W.Break());
                }
                else if (c != '\r')
                    part.Append(c);
            }
            flush();
        }
    }

    /// <summary>The direct character format of a run.</summary>
    public class WCharacterFormat
    {
        internal WCharacterFormat(W.Run run)
        {
            Run = run;
        }

        internal W.Run Run { get; private set; }

        private W.RunProperties Props
        {
            get { return Run.RunProperties ?? (Run.RunProperties = new W.RunProperties()); }
        }

        /// <summary>
        /// These getters read only the run's own properties, so unset values give null, 0 or false;
        /// DocIO falls back to the styles and document defaults.
        /// </summary>
        public string FontName
        {
            get
            {
                var fonts = Run.RunProperties == null ? null : Run.RunProperties.RunFonts;
                return fonts == null || fonts.Ascii == null ? null : fonts.Ascii.Value;
            }
            set { Props.RunFonts = new W.RunFonts { Ascii = value, HighAnsi = value, ComplexScript = value }; }
        }

        /// <summary>Size in points (0 when the run does not set it).</summary>
        public float FontSize
        {
            get
            {
                var size = Run.RunProperties == null ? null : Run.RunProperties.FontSize;
                float halfPoints;
                return size != null && float.TryParse(size.Val, NumberStyles.Float, CultureInfo.InvariantCulture, out halfPoints) ? halfPoints / 2f : 0f;
            }
            set { Props.FontSize = new W.FontSize { Val = ((int)Math.Round(value * 2)).ToString(CultureInfo.InvariantCulture) }; }
        }

        public bool Bold
        {
            get { return IsOn(Run.RunProperties == null ? null : Run.RunProperties.Bold); }
            set { Props.Bold = value ? new W.Bold() : null; }
        }

        public bool Italic
        {
            get { return IsOn(Run.RunProperties == null ? null : Run.RunProperties.Italic); }
            set { Props.Italic = value ? new W.Italic() : null; }
        }

        public Color TextColor
        {
            get
            {
                var color = Run.RunProperties == null ? null : Run.RunProperties.Color;
                return color == null ? Color.Empty : ParseHex(color.Val);
            }
            set { Props.Color = value.IsEmpty ? null : new W.Color { Val = Hex(value) }; }
        }

        public Color TextBackgroundColor
        {
            get
            {
                var shading = Run.RunProperties == null ? null : Run.RunProperties.Shading;
                return shading == null ? Color.Empty : ParseHex(shading.Fill);
            }
            set { Props.Shading = value.IsEmpty ? null : new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(value), Color = "auto" }; }
        }

        /// <summary>
        /// Get-only in this stub; DocIO's HighlightColor can also be set.
        /// </summary>
        public Color HighlightColor
        {
            get
            {
                var highlight = Run.RunProperties == null ? null : Run.RunProperties.Highlight;
                if (highlight == null || highlight.Val == null)
                    return Color.Empty;
                string name = ((IEnumValue)highlight.Val.Value).Value;
                var color = Color.FromName(name);
                return color.IsKnownColor ? Color.FromArgb(color.R, color.G, color.B) : Color.Empty;
            }
        }

        private static bool IsOn(W.OnOffType value)
        {
            return value != null && (value.Val == null || value.Val.Value);
        }

        private static string Hex(Color color)
        {
            return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        private static Color ParseHex(StringValue value)
        {
            int rgb;
            if (value == null || value.Value == null || value.Value.Length != 6
                || !int.TryParse(value.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                return Color.Empty;
            return Color.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }
    }

    /// <summary>A picture drawn inline or anchored in a run.</summary>
    public class WPicture : ParagraphItem
    {
        private const long EmuPerPoint = 12700;

        internal WPicture(WordDocument document, W.Run element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.Picture; }
        }

        private DW.DocProperties DocProperties
        {
            get { return Element.Descendants<DW.DocProperties>().FirstOrDefault(); }
        }

        /// <summary>The picture's title (its docPr title).</summary>
        public string Title
        {
            get { var d = DocProperties; return d == null || d.Title == null ? null : d.Title.Value; }
            set { var d = DocProperties; if (d != null) d.Title = value; }
        }

        /// <summary>The picture's alternative text (its docPr description).</summary>
        public string AlternativeText
        {
            get { var d = DocProperties; return d == null || d.Description == null ? null : d.Description.Value; }
            set { var d = DocProperties; if (d != null) d.Description = value; }
        }

        /// <summary>Width in points.</summary>
        public float Width
        {
            get { var e = Extent; return e == null ? 0 : e.Cx.Value / (float)EmuPerPoint; }
            set { SetSize(value, Height); }
        }

        /// <summary>Height in points.</summary>
        public float Height
        {
            get { var e = Extent; return e == null ? 0 : e.Cy.Value / (float)EmuPerPoint; }
            set { SetSize(Width, value); }
        }

        /// <summary>Width in percent of the image's own width (its pixels at its resolution).</summary>
        public float WidthScale
        {
            // Read-only here; in DocIO WidthScale and HeightScale can be set to resize the
            // picture.
            get { SizeF size = NaturalSize; return size.Width <= 0 ? 100f : Width * 100f / size.Width; }
        }

        /// <summary>Height in percent of the image's own height (its pixels at its resolution).</summary>
        public float HeightScale
        {
            get { SizeF size = NaturalSize; return size.Height <= 0 ? 100f : Height * 100f / size.Height; }
        }

        /// <summary>The image's own size in points; empty when the picture holds no readable image.</summary>
        private SizeF NaturalSize
        {
            get
            {
                byte[] bytes = ImageBytes;
                if (bytes == null)
                    return SizeF.Empty;
                using (var stream = new MemoryStream(bytes))
                using (var image = Image.FromStream(stream))
                {
                    return new SizeF(image.Width * 72f / image.HorizontalResolution, image.Height * 72f / image.VerticalResolution);
                }
            }
        }

        /// <summary>The image bytes, read from the image part.</summary>
        public byte[] ImageBytes
        {
            get
            {
                var blip = Element.Descendants<A.Blip>().FirstOrDefault();
                if (blip == null || blip.Embed == null)
                    return null;
                var part = Document.MainPart.GetPartById(blip.Embed.Value);
                using (var stream = part.GetStream())
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    return copy.ToArray();
                }
            }
        }

        private DW.Extent Extent
        {
            get { return Element.Descendants<DW.Extent>().FirstOrDefault(); }
        }

        private void SetSize(float width, float height)
        {
            long cx = (long)Math.Round(width * EmuPerPoint), cy = (long)Math.Round(height * EmuPerPoint);
            foreach (var extent in Element.Descendants<DW.Extent>())
            {
                extent.Cx = cx;
                extent.Cy = cy;
            }
            foreach (var extents in Element.Descendants<A.Extents>())
            {
                extents.Cx = cx;
                extents.Cy = cy;
            }
        }

        /// <summary>Replaces the image by the given PNG, JPEG, GIF or BMP bytes; the size stays.</summary>
        public void LoadImage(byte[] imageBytes)
        {
            var blip = Element.Descendants<A.Blip>().FirstOrDefault();
            if (blip == null)
                throw new InvalidOperationException("The picture has no image to replace.");
            var part = Document.MainPart.AddImagePart(ImageType(imageBytes));
            using (var stream = new MemoryStream(imageBytes))
                part.FeedData(stream);
            blip.Embed = Document.MainPart.GetIdOfPart(part);
        }

        private static PartTypeInfo ImageType(byte[] bytes)
        {
            if (bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P')
                return ImagePartType.Png;
            if (bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8)
                return ImagePartType.Jpeg;
            if (bytes.Length > 2 && bytes[0] == 'G' && bytes[1] == 'I')
                return ImagePartType.Gif;
            if (bytes.Length > 2 && bytes[0] == 'B' && bytes[1] == 'M')
                return ImagePartType.Bmp;
            return ImagePartType.Png;
        }
    }

    /// <summary>A check box form field (the run opening its FORMCHECKBOX field).</summary>
    public class WCheckBox : ParagraphItem
    {
        internal WCheckBox(WordDocument document, W.Run element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.CheckBox; }
        }

        private W.FormFieldData Data
        {
            get { return Element.Descendants<W.FormFieldData>().FirstOrDefault(); }
        }

        public string Name
        {
            get
            {
                var name = Data == null ? null : Data.GetFirstChild<W.FormFieldName>();
                return name == null || name.Val == null ? null : name.Val.Value;
            }
            set
            {
                var data = Data;
                if (data == null)
                    return;
                var name = data.GetFirstChild<W.FormFieldName>();
                if (name == null)
                    data.PrependChild(name = new W.FormFieldName());
                name.Val = value;
            }
        }

        /// <summary>
        /// Read-only here, unlike DocIO, where setting Checked ticks or clears the box.
        /// </summary>
        public bool Checked
        {
            get
            {
                var box = Element.Descendants<W.CheckBox>().FirstOrDefault();
                if (box == null)
                    return false;
                var state = box.GetFirstChild<W.Checked>() ?? (OpenXmlElement)box.GetFirstChild<W.DefaultCheckBoxFormFieldState>();
                var onOff = state as W.OnOffType;
                return onOff != null && (onOff.Val == null || onOff.Val.Value);
            }
        }
    }

    public class BookmarkStart : ParagraphItem
    {
        internal BookmarkStart(WordDocument document, W.BookmarkStart element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.BookmarkStart; }
        }

        public string Name
        {
            get { var n = ((W.BookmarkStart)Element).Name; return n == null ? null : n.Value; }
        }
    }

    public class BookmarkEnd : ParagraphItem
    {
        internal BookmarkEnd(WordDocument document, W.BookmarkEnd element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.BookmarkEnd; }
        }

        /// <summary>The name of the bookmark this mark ends.</summary>
        public string Name
        {
            get
            {
                var id = ((W.BookmarkEnd)Element).Id;
                var start = Document.Body.Descendants<W.BookmarkStart>().FirstOrDefault(s => id != null && s.Id != null && s.Id.Value == id.Value);
                return start == null || start.Name == null ? null : start.Name.Value;
            }
        }
    }

    public class Bookmark
    {
        internal Bookmark(BookmarkStart start, BookmarkEnd end)
        {
            BookmarkStart = start;
            BookmarkEnd = end;
        }

        public string Name
        {
            get { return BookmarkStart.Name; }
        }

        public BookmarkStart BookmarkStart { get; private set; }

        public BookmarkEnd BookmarkEnd { get; private set; }
    }

    /// <summary>The bookmarks of the document, in document order.</summary>
    public class BookmarkCollection : IEnumerable<Bookmark>
    {
        private readonly WordDocument _document;

        internal BookmarkCollection(WordDocument document)
        {
            _document = document;
        }

        private List<Bookmark> Items()
        {
            var ends = _document.Body.Descendants<W.BookmarkEnd>().ToList();
            return _document.Body.Descendants<W.BookmarkStart>().Select(s =>
            {
                var end = ends.FirstOrDefault(e => e.Id != null && s.Id != null && e.Id.Value == s.Id.Value);
                return new Bookmark((BookmarkStart)_document.Wrap(s), end == null ? null : (BookmarkEnd)_document.Wrap(end));
            }).ToList();
        }

        public int Count
        {
            get { return Items().Count; }
        }

        public Bookmark this[int index]
        {
            get { return Items()[index]; }
        }

        public Bookmark this[string name]
        {
            get { return FindByName(name); }
        }

        public Bookmark FindByName(string name)
        {
            return Items().FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Removes the bookmark's marks; what it enclosed stays.</summary>
        public void Remove(Bookmark bookmark)
        {
            bookmark.BookmarkStart.Element.Remove();
            if (bookmark.BookmarkEnd != null)
                bookmark.BookmarkEnd.Element.Remove();
        }

        public void RemoveAt(int index)
        {
            Remove(Items()[index]);
        }

        public IEnumerator<Bookmark> GetEnumerator()
        {
            return Items().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
