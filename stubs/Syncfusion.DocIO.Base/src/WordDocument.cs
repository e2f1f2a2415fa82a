// Stand-in for Syncfusion Essential DocIO (Syncfusion.DocIO.DLS.WordDocument): a DOCX document opened, changed
// and saved through DocumentFormat.OpenXml. The whole body is seen as one section.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : Entity, ICompositeEntity, IDisposable, IXmlSerializable
    {
        private const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        private readonly MemoryStream _stream;
        private WordprocessingDocument _package;
        private readonly Dictionary<OpenXmlElement, Entity> _entities = new Dictionary<OpenXmlElement, Entity>(new ReferenceComparer());
        private WSection _section;

        /// <summary>A new, empty document.</summary>
        public WordDocument()
            : base(null, null)
        {
            Document = this;
            _stream = new MemoryStream();
            _package = WordprocessingDocument.Create(_stream, WordprocessingDocumentType.Document);
            var main = _package.AddMainDocumentPart();
            // Unlike a new DocIO document, which has no sections until EnsureMinimal or AddSection
            // is called, a new document here already has one section holding an empty paragraph, a
            // 12240 by 15840 twip page (612 by 792 points) and 1440 twip (72 point) margins.
            main.Document = new W.Document(new W.Body(new W.Paragraph(), new W.SectionProperties(
                new W.PageSize { Width = 12240U, Height = 15840U },
                new W.PageMargin { Top = 1440, Bottom = 1440, Left = 1440U, Right = 1440U })));
            Init();
        }

        public WordDocument(Stream stream)
            : this(stream, FormatType.Automatic)
        {
        }

        /// <summary>Reads a DOCX document from the stream (Automatic is taken as DOCX).</summary>
        public WordDocument(Stream stream, FormatType type)
            : base(null, null)
        {
            // Only DOCX is read here, and any other format throws NotSupportedException, whereas
            // DocIO also opens formats such as DOC, RTF and plain text.
            if (type != FormatType.Docx && type != FormatType.Automatic)
                throw new NotSupportedException("Only DOCX documents can be opened.");
            Document = this;
            _stream = new MemoryStream();
            if (stream.CanSeek)
                stream.Position = 0;
            stream.CopyTo(_stream);
            _stream.Position = 0;
            _package = WordprocessingDocument.Open(_stream, true);
            Init();
        }

        public WordDocument(string fileName)
            : this(fileName, FormatType.Automatic)
        {
        }

        public WordDocument(string fileName, FormatType type)
            : this(new MemoryStream(File.ReadAllBytes(fileName)), type)
        {
        }

        private void Init()
        {
            var body = Body;
            var bodyEntity = new WTextBody(this, body);
            _entities[body] = bodyEntity;
            _section = new WSection(this, bodyEntity);
            SaveOptions = new SaveOptions();
            BuiltinDocumentProperties = new BuiltinDocumentProperties(this);
        }

        internal MainDocumentPart MainPart
        {
            get { return _package.MainDocumentPart; }
        }

        internal WordprocessingDocument Package
        {
            get { return _package; }
        }

        internal W.Body Body
        {
            get { return MainPart.Document.Body; }
        }

        public override EntityType EntityType
        {
            get { return EntityType.WordDocument; }
        }

        public override Entity Owner
        {
            get { return null; }
        }

        public WSectionCollection Sections
        {
            // There is always exactly one section here, and it spans the whole body even after
            // ImportContent or section breaks, while DocIO keeps one section per section break.
            get { return new WSectionCollection(new List<WSection> { _section }); }
        }

        public WSection LastSection
        {
            get { return _section; }
        }

        public EntityCollection ChildEntities
        {
            // Adding a child section throws here, while DocIO lets sections be added to a
            // document.
            get { return new EntityCollection(() => new List<Entity> { _section }, e => { throw new NotSupportedException("Sections cannot be added by this stand-in."); }); }
        }

        public BookmarkCollection Bookmarks
        {
            get { return new BookmarkCollection(this); }
        }

        public BuiltinDocumentProperties BuiltinDocumentProperties { get; private set; }

        public SaveOptions SaveOptions { get; private set; }

        public override Entity Clone()
        {
            using (var copy = new MemoryStream())
            {
                Save(copy, FormatType.Docx);
                return new WordDocument(copy, FormatType.Docx);
            }
        }

        /// <summary>Saves as DOCX, or as XHTML when the name ends in .htm or .html.</summary>
        public void Save(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            Save(fileName, ext == ".html" || ext == ".htm" ? FormatType.Html : FormatType.Docx);
        }

        public void Save(string fileName, FormatType type)
        {
            using (var file = File.Create(fileName))
                Save(file, type);
        }

        public void Save(Stream stream)
        {
            Save(stream, FormatType.Docx);
        }

        public void Save(Stream stream, FormatType type)
        {
            if (type == FormatType.Html)
            {
                new HTMLExport().SaveAsXhtml(this, stream);
                return;
            }
            // Only DOCX and HTML are written here, and other types such as DOC, RTF or text throw
            // NotSupportedException, unlike DocIO, which writes those formats too.
            if (type != FormatType.Docx && type != FormatType.Automatic)
                throw new NotSupportedException("Only DOCX and HTML output are written.");
            Normalize();
            using (var clone = (WordprocessingDocument)_package.Clone(stream, true))
            {
            }
        }

        /// <summary>Appends the other document's body as new sections after this one's.</summary>
        public void ImportContent(WordDocument document, ImportOptions options)
        {
            // The options argument is never read here. Imported blocks keep their style ids, and a
            // source style is copied only when no style with that id exists in this document, so
            // for a shared id the destination style wins. In DocIO, ImportOptions chooses how
            // source formatting is kept.
            var sourceBody = document.Body;
            var ownSectPr = Body.Elements<W.SectionProperties>().LastOrDefault();
            if (ownSectPr != null)
            {
                var breakParagraph = new W.Paragraph(new W.ParagraphProperties((W.SectionProperties)ownSectPr.CloneNode(true)));
                ownSectPr.InsertBeforeSelf(breakParagraph);
            }
            foreach (var block in sourceBody.ChildElements.Where(e => !(e is W.SectionProperties)))
            {
                var copy = block.CloneNode(true);
                CopyRelationships(document, copy);
                _section.Body.AppendBlock(copy);
            }
            var sourceSectPr = sourceBody.Elements<W.SectionProperties>().LastOrDefault();
            if (sourceSectPr != null)
            {
                var copy = (W.SectionProperties)sourceSectPr.CloneNode(true);
                CopyRelationships(document, copy);
                if (ownSectPr != null)
                    ownSectPr.Remove();
                Body.AppendChild(copy);
            }
            CopyMissingStyles(document);
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_package != null)
            {
                _package.Dispose();
                _package = null;
                _stream.Dispose();
            }
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        /// <summary>Writes the document's main part (w:document) as XML.</summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            MainPart.Document.WriteTo(writer);
        }

        /// <summary>The entity showing the element, the same object each time.</summary>
        internal Entity Wrap(OpenXmlElement element)
        {
            Entity entity;
            if (_entities.TryGetValue(element, out entity))
                return entity;
            if (element is W.Paragraph)
                entity = new WParagraph(this, (W.Paragraph)element);
            else if (element is W.Table)
                entity = new WTable(this, (W.Table)element);
            else if (element is W.TableRow)
                entity = new WTableRow(this, (W.TableRow)element);
            else if (element is W.TableCell)
                entity = new WTableCell(this, (W.TableCell)element);
            else if (element is W.BookmarkStart)
                entity = new BookmarkStart(this, (W.BookmarkStart)element);
            else if (element is W.BookmarkEnd)
                entity = new BookmarkEnd(this, (W.BookmarkEnd)element);
            else if (element is W.Run)
                entity = WrapRun((W.Run)element);
            else
                entity = new WOtherItem(this, element);
            _entities[element] = entity;
            return entity;
        }

        private Entity WrapRun(W.Run run)
        {
            if (run.Descendants<W.Drawing>().Any() || run.Descendants<W.Picture>().Any())
                return new WPicture(this, run);
            var fieldChar = run.GetFirstChild<W.FieldChar>();
            if (fieldChar != null)
            {
                if (fieldChar.Descendants<W.CheckBox>().Any())
                    return new WCheckBox(this, run);
                // Field characters that are not check boxes, including other form fields, all come
                // back as a generic WOtherItem here, whereas DocIO gives fields and form fields
                // their own entity types.
                return new WOtherItem(this, run);
            }
            var content = run.ChildElements.Where(c => !(c is W.RunProperties) && !(c is W.LastRenderedPageBreak)).ToList();
            if (content.Count == 1 && content[0] is W.Break && ((W.Break)content[0]).Type != null
                && (((W.Break)content[0]).Type.Value == W.BreakValues.Page || ((W.Break)content[0]).Type.Value == W.BreakValues.Column))
                return new Break(this, run);
            // Field codes, symbols and footnote or endnote references also become a generic
            // WOtherItem here, while DocIO models each of these as its own entity.
            if (run.ChildElements.Any(c => c is W.FieldCode || c is W.SymbolChar || c is W.FootnoteReference || c is W.EndnoteReference))
                return new WOtherItem(this, run);
            return new WTextRange(this, run);
        }

        internal Entity OwnerOf(OpenXmlElement element)
        {
            if (element == null)
                return null;
            if (ReferenceEquals(element, Body))
                return _section;
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is W.Paragraph || parent is W.Table || parent is W.TableRow || parent is W.TableCell || ReferenceEquals(parent, Body))
                    return Wrap(parent);
            }
            return null;
        }

        /// <summary>The paragraphs and tables of a body or cell, looking through content controls.</summary>
        internal IEnumerable<OpenXmlElement> BlockElements(OpenXmlElement container)
        {
            foreach (var child in container.ChildElements)
            {
                if (child is W.Paragraph || child is W.Table)
                    yield return child;
                else if (child is W.SdtBlock || child is W.CustomXmlBlock || child is W.SdtContentBlock)
                {
                    foreach (var inner in BlockElements(child))
                        yield return inner;
                }
            }
        }

        /// <summary>The runs and bookmark marks of a paragraph, looking through hyperlinks, fields and content controls.</summary>
        internal IEnumerable<OpenXmlElement> InlineElements(OpenXmlElement container)
        {
            foreach (var child in container.ChildElements)
            {
                if (child is W.Run || child is W.BookmarkStart || child is W.BookmarkEnd)
                    yield return child;
                else if (child is W.Hyperlink || child is W.SimpleField || child is W.SdtRun || child is W.SdtContentRun
                    || child is W.InsertedRun || child is W.CustomXmlRun)
                {
                    foreach (var inner in InlineElements(child))
                        yield return inner;
                }
            }
        }

        /// <summary>Makes the body valid before saving: each cell ends with a paragraph, drawings have distinct ids.</summary>
        private void Normalize()
        {
            foreach (var cell in Body.Descendants<W.TableCell>().ToList())
            {
                if (!(cell.LastChild is W.Paragraph))
                    cell.AppendChild(new W.Paragraph());
            }
            uint id = 1;
            foreach (var docPr in Body.Descendants<DW.DocProperties>())
                docPr.Id = id++;
        }

        /// <summary>Copies the parts and links the copied element refers to from the source document.</summary>
        private void CopyRelationships(WordDocument source, OpenXmlElement element)
        {
            foreach (var e in new[] { element }.Concat(element.Descendants()))
            {
                foreach (var attribute in e.GetAttributes().Where(a => a.NamespaceUri == RelationshipNamespace).ToList())
                {
                    string newId = CopyRelationship(source, attribute.Value);
                    if (newId != null)
                        e.SetAttribute(new OpenXmlAttribute(attribute.Prefix, attribute.LocalName, attribute.NamespaceUri, newId));
                }
            }
        }

        private string CopyRelationship(WordDocument source, string id)
        {
            var sourceMain = source.MainPart;
            var pair = sourceMain.Parts.FirstOrDefault(p => p.RelationshipId == id);
            if (pair.OpenXmlPart != null)
            {
                var copy = MainPart.AddPart(pair.OpenXmlPart);
                return MainPart.GetIdOfPart(copy);
            }
            var hyperlink = sourceMain.HyperlinkRelationships.FirstOrDefault(h => h.Id == id);
            if (hyperlink != null)
                return MainPart.AddHyperlinkRelationship(hyperlink.Uri, hyperlink.IsExternal).Id;
            var external = sourceMain.ExternalRelationships.FirstOrDefault(x => x.Id == id);
            if (external != null)
                return MainPart.AddExternalRelationship(external.RelationshipType, external.Uri).Id;
            return null;
        }

        private void CopyMissingStyles(WordDocument source)
        {
            var sourceStyles = source.MainPart.StyleDefinitionsPart;
            if (sourceStyles == null || sourceStyles.Styles == null)
                return;
            var ownPart = MainPart.StyleDefinitionsPart ?? MainPart.AddNewPart<StyleDefinitionsPart>();
            if (ownPart.Styles == null)
                ownPart.Styles = new W.Styles();
            var known = new HashSet<string>(ownPart.Styles.Elements<W.Style>().Where(s => s.StyleId != null).Select(s => s.StyleId.Value));
            foreach (var style in sourceStyles.Styles.Elements<W.Style>())
            {
                if (style.StyleId != null && known.Add(style.StyleId.Value))
                    ownPart.Styles.AppendChild(style.CloneNode(true));
            }
        }

        private sealed class ReferenceComparer : IEqualityComparer<OpenXmlElement>
        {
            public bool Equals(OpenXmlElement x, OpenXmlElement y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(OpenXmlElement obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }

    public class SaveOptions
    {
        /// <summary>Pictures go into the HTML as data URIs (this stand-in always does so).</summary>
        public bool HTMLExportImageAsBase64 { get; set; }

        public CssStyleSheetType HtmlExportCssStyleSheetType { get; set; }
    }

    /// <summary>Author and company, kept in the package's core and extended properties.</summary>
    public class BuiltinDocumentProperties
    {
        private readonly WordDocument _document;

        internal BuiltinDocumentProperties(WordDocument document)
        {
            _document = document;
        }

        public string Author
        {
            get { return _document.Package.PackageProperties.Creator; }
            set { _document.Package.PackageProperties.Creator = value; }
        }

        public string Company
        {
            get
            {
                var part = _document.Package.ExtendedFilePropertiesPart;
                return part == null || part.Properties == null || part.Properties.Company == null ? null : part.Properties.Company.Text;
            }
            set
            {
                var part = _document.Package.ExtendedFilePropertiesPart ?? _document.Package.AddExtendedFilePropertiesPart();
                if (part.Properties == null)
                    part.Properties = new DocumentFormat.OpenXml.ExtendedProperties.Properties();
                part.Properties.Company = new DocumentFormat.OpenXml.ExtendedProperties.Company(value ?? string.Empty);
            }
        }
    }
}
