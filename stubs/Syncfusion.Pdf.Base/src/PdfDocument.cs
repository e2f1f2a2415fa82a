// Stand-in for Syncfusion Essential PDF (Syncfusion.Pdf): a new PDF document, kept as a PDFsharp document.
using System;
using System.IO;

namespace Syncfusion.Pdf
{
    public enum PdfCompressionLevel
    {
        None = 0,
        BestSpeed = 1,
        BelowNormal = 3,
        Normal = 5,
        AboveNormal = 7,
        Best = 9
    }

    /// <summary>A PDF document made in memory (e.g. by the DOCX converter).</summary>
    public class PdfDocument : IDisposable
    {
        private PdfSharp.Pdf.PdfDocument _document;

        /// <summary>
        /// Syncfusion's PdfDocument is made empty with a parameterless constructor and given pages
        /// of its own. This stub has no such constructor: it only wraps a PDFsharp document handed
        /// to it, which Dispose then disposes.
        /// </summary>
        public PdfDocument(PdfSharp.Pdf.PdfDocument document)
        {
            _document = document;
            Compression = PdfCompressionLevel.Normal;
        }

        /// <summary>The PDFsharp document this one keeps.</summary>
        public PdfSharp.Pdf.PdfDocument Document
        {
            get { return _document; }
        }

        public PdfCompressionLevel Compression { get; set; }

        public void Save(Stream stream)
        {
            PdfCompression.Apply(_document, Compression);
            _document.Save(stream, false);
        }

        public void Save(string fileName)
        {
            using (var stream = File.Create(fileName))
                Save(stream);
        }

        public void Close(bool completely)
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
    }

    internal static class PdfCompression
    {
        /// <summary>
        /// In this stub the six levels fold into three PDFsharp flate modes. BestSpeed and
        /// BelowNormal both give BestSpeed, Normal gives Default, AboveNormal and Best both give
        /// BestCompression, and None turns compression off. Pairs of levels therefore write the
        /// same output, unlike Syncfusion, where each level is its own deflate level.
        /// </summary>
        public static void Apply(PdfSharp.Pdf.PdfDocument document, PdfCompressionLevel level)
        {
            document.Options.NoCompression = level == PdfCompressionLevel.None;
            document.Options.CompressContentStreams = level != PdfCompressionLevel.None;
            document.Options.FlateEncodeMode = level >= PdfCompressionLevel.AboveNormal ? PdfSharp.Pdf.PdfFlateEncodeMode.BestCompression
                : level <= PdfCompressionLevel.BelowNormal ? PdfSharp.Pdf.PdfFlateEncodeMode.BestSpeed : PdfSharp.Pdf.PdfFlateEncodeMode.Default;
        }
    }
}
