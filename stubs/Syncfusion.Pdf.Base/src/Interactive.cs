// Stand-in for Syncfusion Essential PDF (Syncfusion.Pdf.Interactive): files embedded in a PDF document.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.Pdf.Interactive
{
    /// <summary>A file embedded in a PDF: its name and bytes.</summary>
    public class PdfEmbeddedFileSpecification
    {
        public PdfEmbeddedFileSpecification(string fileName, byte[] data)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            FileName = fileName;
            Data = data ?? new byte[0];
        }

        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public string Description { get; set; }
    }

    /// <summary>A document-level attachment (entry of the document's EmbeddedFiles).</summary>
    public class PdfAttachment : PdfEmbeddedFileSpecification
    {
        public PdfAttachment(string fileName, byte[] data)
            : base(fileName, data)
        {
        }
    }

    public class PdfAttachmentCollection : IEnumerable<PdfAttachment>
    {
        private readonly List<PdfAttachment> _items = new List<PdfAttachment>();

        public int Count
        {
            get { return _items.Count; }
        }

        public PdfAttachment this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(PdfAttachment attachment)
        {
            if (attachment == null)
                throw new ArgumentNullException("attachment");
            _items.Add(attachment);
            return _items.Count - 1;
        }

        public void Remove(PdfAttachment attachment)
        {
            _items.Remove(attachment);
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<PdfAttachment> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
