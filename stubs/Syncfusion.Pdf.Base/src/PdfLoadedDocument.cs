// Stand-in for Syncfusion Essential PDF (Syncfusion.Pdf.Parsing): an existing PDF opened for change. PDFsharp
// reads and writes it (pages, embedded files, encryption); PdfPig reads the text of its pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Security;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : IDisposable
    {
        private readonly byte[] _originalBytes;
        private PdfSharp.Pdf.PdfDocument _document;
        private PdfLoadedPageCollection _pages;
        private PdfAttachmentCollection _attachments;
        private PdfSecurity _security;

        public PdfLoadedDocument(string filePath)
            : this(File.ReadAllBytes(filePath))
        {
        }

        /// <summary>Reads the whole stream from its start; the stream stays open and can be saved to.</summary>
        public PdfLoadedDocument(Stream file)
            : this(ReadAll(file))
        {
        }

        private PdfLoadedDocument(byte[] bytes)
        {
            _originalBytes = bytes;
            try
            {
                _document = PdfReader.Open(new MemoryStream(bytes, false), PdfDocumentOpenMode.Modify);
            }
            catch (PdfReaderException)
            {
                // Protected by an owner password only: it can still be read, not changed.
                _document = PdfReader.Open(new MemoryStream(bytes, false), PdfDocumentOpenMode.ReadOnly);
            }
            _pages = new PdfLoadedPageCollection(this);
            _attachments = ReadAttachments();
            Compression = PdfCompressionLevel.Normal;
        }

        public PdfLoadedPageCollection Pages
        {
            get { return _pages; }
        }

        /// <summary>The document's attachments, or null when it has none (see <see cref="CreateAttachment"/>).</summary>
        public PdfAttachmentCollection Attachments
        {
            get { return _attachments; }
        }

        public PdfSecurity Security
        {
            get { return _security ?? (_security = new PdfSecurity()); }
        }

        public PdfCompressionLevel Compression { get; set; }

        /// <summary>Makes the attachment collection if the document has none yet.</summary>
        public PdfAttachmentCollection CreateAttachment()
        {
            return _attachments ?? (_attachments = new PdfAttachmentCollection());
        }

        internal PdfSharp.Pdf.PdfDocument Document
        {
            get { return _document; }
        }

        internal byte[] OriginalBytes
        {
            get { return _originalBytes; }
        }

        public void Save(string filePath)
        {
            using (var buffer = new MemoryStream())
            {
                Save(buffer);
                File.WriteAllBytes(filePath, buffer.ToArray());
            }
        }

        /// <summary>Writes the document over the stream's content from its start.</summary>
        public void Save(Stream stream)
        {
            WriteAttachments();
            if (_security != null)
                _security.ApplyTo(_document);
            PdfCompression.Apply(_document, Compression);
            using (var buffer = new MemoryStream())
            {
                _document.Save(buffer, false);
                if (stream.CanSeek)
                {
                    stream.SetLength(0);
                    stream.Position = 0;
                }
                buffer.WriteTo(stream);
                stream.Flush();
            }
        }

        public void Close(bool completely)
        {
            Dispose();
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_document != null)
            {
                _document.Dispose();
                _document = null;
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("file");
            if (stream.CanSeek)
                stream.Position = 0;
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private PdfDictionary EmbeddedFilesTree(bool create)
        {
            var catalog = _document.Internals.Catalog;
            var names = catalog.Elements.GetDictionary("/Names");
            if (names == null)
            {
                if (!create)
                    return null;
                names = new PdfDictionary(_document);
                catalog.Elements["/Names"] = names;
            }
            var tree = names.Elements.GetDictionary("/EmbeddedFiles");
            if (tree == null && create)
            {
                tree = new PdfDictionary(_document);
                names.Elements["/EmbeddedFiles"] = tree;
            }
            return tree;
        }

        private PdfAttachmentCollection ReadAttachments()
        {
            var tree = EmbeddedFilesTree(false);
            if (tree == null)
                return null;
            var result = new PdfAttachmentCollection();
            ReadNameTree(tree, result);
            return result;
        }

        private static void ReadNameTree(PdfDictionary node, PdfAttachmentCollection result)
        {
            var kids = node.Elements.GetArray("/Kids");
            if (kids != null)
            {
                for (int i = 0; i < kids.Elements.Count; i++)
                {
                    var kid = kids.Elements.GetDictionary(i);
                    if (kid != null)
                        ReadNameTree(kid, result);
                }
            }
            var names = node.Elements.GetArray("/Names");
            if (names == null)
                return;
            for (int i = 0; i + 1 < names.Elements.Count; i += 2)
            {
                var spec = names.Elements.GetDictionary(i + 1);
                if (spec == null)
                    continue;
                string name = spec.Elements.GetString("/UF");
                if (string.IsNullOrEmpty(name))
                    name = spec.Elements.GetString("/F");
                if (string.IsNullOrEmpty(name))
                    name = names.Elements.GetString(i);
                byte[] data = new byte[0];
                var ef = spec.Elements.GetDictionary("/EF");
                var file = ef == null ? null : ef.Elements.GetDictionary("/F");
                if (file != null && file.Stream != null)
                    data = file.Stream.UnfilteredValue;
                result.Add(new PdfAttachment(name, data) { Description = spec.Elements.GetString("/Desc") });
            }
        }

        /// <summary>Replaces the document's EmbeddedFiles name tree by the attachments now in the collection.</summary>
        private void WriteAttachments()
        {
            if (_attachments == null)
                return;
            var tree = EmbeddedFilesTree(true);
            tree.Elements.Remove("/Kids");
            tree.Elements.Remove("/Limits");
            var array = new PdfArray(_document);
            foreach (var attachment in _attachments.OrderBy(a => a.FileName, StringComparer.Ordinal))
            {
                var file = new PdfDictionary(_document);
                file.Elements.SetName("/Type", "/EmbeddedFile");
                file.CreateStream(attachment.Data);
                var parameters = new PdfDictionary(_document);
                parameters.Elements.SetInteger("/Size", attachment.Data.Length);
                file.Elements["/Params"] = parameters;
                _document.Internals.AddObject(file);

                var ef = new PdfDictionary(_document);
                ef.Elements.SetReference("/F", file);
                var spec = new PdfDictionary(_document);
                spec.Elements.SetName("/Type", "/Filespec");
                spec.Elements.SetString("/F", attachment.FileName);
                spec.Elements.SetString("/UF", attachment.FileName);
                if (attachment.Description != null)
                    spec.Elements.SetString("/Desc", attachment.Description);
                spec.Elements["/EF"] = ef;
                _document.Internals.AddObject(spec);

                array.Elements.Add(new PdfString(attachment.FileName));
                array.Elements.Add(spec.Reference);
            }
            tree.Elements["/Names"] = array;
        }
    }

    /// <summary>A page of a loaded document.</summary>
    public class PdfLoadedPage
    {
        private readonly PdfLoadedDocument _owner;
        private readonly int _originalNumber;

        internal PdfLoadedPage(PdfLoadedDocument owner, PdfPage page, int originalNumber)
        {
            _owner = owner;
            Page = page;
            _originalNumber = originalNumber;
        }

        internal PdfPage Page { get; private set; }

        /// <summary>The text on the page, in the order it is drawn.</summary>
        public string ExtractText()
        {
            // This stub reads the text with PdfPig from the bytes as first loaded, at the page's
            // position then, so changes made since are not seen. It joins the words with single
            // spaces, so line breaks are lost, unlike Syncfusion's ExtractText, which keeps the
            // lines of the page.
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(_owner.OriginalBytes))
            {
                var page = pdf.GetPage(_originalNumber);
                return string.Join(" ", page.GetWords().Select(w => w.Text));
            }
        }
    }

    public class PdfLoadedPageCollection : IEnumerable<PdfLoadedPage>
    {
        private readonly PdfLoadedDocument _owner;
        private readonly List<PdfLoadedPage> _pages = new List<PdfLoadedPage>();

        internal PdfLoadedPageCollection(PdfLoadedDocument owner)
        {
            _owner = owner;
            var pages = owner.Document.Pages;
            for (int i = 0; i < pages.Count; i++)
                _pages.Add(new PdfLoadedPage(owner, pages[i], i + 1));
        }

        public int Count
        {
            get { return _pages.Count; }
        }

        public PdfLoadedPage this[int index]
        {
            get { return _pages[index]; }
        }

        public void Remove(PdfLoadedPage page)
        {
            if (_pages.Remove(page))
                _owner.Document.Pages.Remove(page.Page);
        }

        public void RemoveAt(int index)
        {
            Remove(_pages[index]);
        }

        public IEnumerator<PdfLoadedPage> GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
