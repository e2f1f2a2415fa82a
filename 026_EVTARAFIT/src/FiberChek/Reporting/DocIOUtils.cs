/*
 * Loads Word documents into memory with Syncfusion DocIO, walks and edits their entity trees, and
 * converts them to HTML, PDF or XML files. Descendants and DescendantsAndSelf give a depth-first
 * traversal that the text, image, micro-sign and range-joining helpers build on; most of these
 * copy the results with ToList before editing the tree. Each converter opens its source through
 * OpenDoc and, when no target is given, writes next to it under a changed extension. The PDF
 * helpers reopen an existing PDF file to read its text or drop a blank final page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using EVTARA.FIT.DotNetCommons;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Reporting
{
    public static class DocIOUtils
    {
        public static WordDocument OpenDoc(string docPath)
        {
            // The document is built from an in-memory copy of the file's bytes rather than from a
            // stream on the file itself.
            Stream doc = new MemoryStream(docPath.FileReadAllBytes());
            return new WordDocument(doc, GetFormatFromPath(docPath));
        }

        /// <summary>
        /// Only a ".docx" extension, in any letter case, is mapped to Docx. Anything else, such as
        /// ".doc" or no extension, is left for DocIO to detect.
        /// </summary>
        public static FormatType GetFormatFromPath(string docPath)
        {
            if (Path.GetExtension(docPath).ToLower() == ".docx")
            {
                return FormatType.Docx;
            }
            else
            {
                return FormatType.Automatic;
            }
        }

        public static void SaveEntityTree(IEntity root, string filePath)
        {
            // FileMode.Create replaces any existing file at the path.
            using (FileStream fs = File.Open(filePath, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    PrintEntityTree(root, 0, sw);
                }
            }
        }

        public static void PrintEntityTree(IEntity root)
        {
            PrintEntityTree(root, 0, Console.Out);
        }

        /// <summary>
        /// Writes one line per entity, indented two spaces per level. Text ranges add their text
        /// and bookmark markers add their name, and then composites recurse into their children.
        /// For example, a paragraph at level 1 holding the text "Hi" prints "  WParagraph" and then
        /// "    WTextRange : Hi".
        /// </summary>
        public static void PrintEntityTree(IEntity entity, int level, TextWriter writer)
        {
            var indent = "";
            for (var i = 0; i < level; i++)
            {
                indent = indent + "  ";
            }

            writer.Write("{0}{1}", indent, entity.GetType().Name);
            if (entity is WTextRange)
            {
                writer.Write(" : " + ((WTextRange)entity).Text);
            }
            if (entity is BookmarkStart)
            {
                writer.Write(" : " + ((BookmarkStart)entity).Name);
            }
            if (entity is BookmarkEnd)
            {
                writer.Write(" : " + ((BookmarkEnd)entity).Name);
            }

            writer.WriteLine();

            var composite = entity as ICompositeEntity;
            if (composite != null)
            {
                foreach (IEntity child in composite.ChildEntities)
                {
                    PrintEntityTree(child, level + 1, writer);
                }
            }
        }

        /// <summary>
        /// Pre-order and lazy: each child is yielded before its own subtree, and a non-composite
        /// entity yields nothing. The tree is walked as the caller enumerates.
        /// </summary>
        public static IEnumerable<IEntity> Descendants(this IEntity entity)
        {
            var composite = entity as ICompositeEntity;
            if (composite != null)
            {
                foreach (IEntity child1 in composite.ChildEntities)
                {
                    yield return child1;
                    foreach (var child2 in child1.Descendants())
                    {
                        yield return child2;
                    }
                }
            }
        }

        public static IEnumerable<IEntity> DescendantsAndSelf(this IEntity entity)
        {
            yield return entity;
            foreach (var child in entity.Descendants())
            {
                yield return child;
            }
        }

        /// <summary>
        /// Yields the owner chain nearest first, up to the root, and excludes the entity itself.
        /// </summary>
        public static IEnumerable<IEntity> Ancestors(this IEntity entity)
        {
            while (entity.Owner != null)
            {
                yield return entity.Owner;
                entity = entity.Owner;
            }
        }

        /// <summary>
        /// Does nothing when the owner is null or is not a composite.
        /// </summary>
        public static void RemoveFromParent(this IEntity entity)
        {
            var collection = entity.Owner as ICompositeEntity;
            if (collection != null)
            {
                collection.ChildEntities.Remove(entity);
            }
        }

        /// <summary>
        /// Each text range is matched on its own, so a tag is found only when it lies wholly inside
        /// one range. Tags whose key is missing, or whose value is null, are left as they are.
        /// </summary>
        public static void DoTextReplacements(this IEntity entity, IDictionary<string, string> replacements)
        {
            // Matches an angle-bracketed run of word characters and hyphens, for example "<Name>"
            // or "<port-2>".
            var regex = new Regex(@"(?<match><[\w\d_-]+>)");
            foreach (WTextRange range in entity.DescendantsAndSelf().OfType<WTextRange>().ToList())
            {
                var match = false;
                var text = regex.Replace(range.Text, delegate(Match m)
                {
                    if (m.Value.Length > 2)
                    {
                        // Strips the brackets, so "<Name>" becomes the key "Name".
                        var tagName = m.Value.Substring(1, m.Value.Length - 2);
                        string tagValue;
                        // With {"Name": "Probe A"}, the text "Port <Name> ok" becomes "Port Probe
                        // A ok", while "<Other>" is returned unchanged.
                        if (replacements.TryGetValue(tagName, out tagValue) && tagValue != null)
                        {
                            match = true;
                            return tagValue;
                        }
                    }
                    return m.Value;
                });

                // Text is reassigned only when at least one tag was replaced.
                if (match)
                {
                    range.Text = text;
                }
            }
        }

        /// <summary>
        /// Pictures are matched by Title. A null ImageInfo removes the picture. Otherwise the image
        /// data is swapped only when it is non-empty, but the width and height are always applied.
        /// The ToList snapshot keeps removals from disturbing the traversal.
        /// </summary>
        public static void DoImageReplacements(IEntity entity, IDictionary<string, ImageInfo> images)
        {
            foreach (var picture in entity.DescendantsAndSelf().OfType<WPicture>().ToList())
            {
                ImageInfo imageInfo;
                if (picture.Title != null && images.TryGetValue(picture.Title, out imageInfo))
                {
                    if (imageInfo == null)
                    {
                        // Delete the wpicture object
                        ((ICompositeEntity)picture.Owner).ChildEntities.Remove(picture);
                    }
                    else
                    {
                        if (imageInfo.ImageData != null && imageInfo.ImageData.Length > 0)
                        {
                            picture.LoadImage(imageInfo.ImageData);
                        }
                        picture.Width = imageInfo.Width;
                        picture.Height = imageInfo.Height;
                    }
                }
            }
        }

        public static void ConvertDocToHtml(string docFilePath)
        {
            // For example, "out/report.docx" becomes "out/report.html".
            string htmlFilePath = Path.ChangeExtension(docFilePath, "html");
            ConvertDocToHtml(docFilePath, htmlFilePath);
        }

        public static void ConvertDocToHtml(string docFilePath, string htmlFilePath)
        {
            using (WordDocument document = OpenDoc(docFilePath))
            {
                using (FileStream outFile = File.Create(htmlFilePath))
                {
                    // Embedding images as base64 and keeping the CSS internal makes the HTML a
                    // single self-contained file.
                    document.SaveOptions.HTMLExportImageAsBase64 = true;
                    document.SaveOptions.HtmlExportCssStyleSheetType = CssStyleSheetType.Internal;
                    HTMLExport exporter = new HTMLExport();
                    exporter.SaveAsXhtml(document, outFile);
                }
            }

            // Re-reads the XHTML output as XML to indent it. This step throws if the output is not
            // well-formed XML.
            FormatXmlDoc(htmlFilePath);
        }

        /// <summary>
        /// Overwrites the file in place with four-space indentation in UTF-8. CloseOutput makes
        /// writer.Close release the file.
        /// </summary>
        private static void FormatXmlDoc(string xmlFilePath)
        {
            var doc = XDocument.Load(xmlFilePath);
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.CloseOutput = true;
            settings.IndentChars = "    ";
            settings.Encoding = System.Text.Encoding.UTF8;
            var writer = XmlWriter.Create(xmlFilePath, settings);
            doc.Save(writer);
            writer.Close();
        }

        public static void ConvertDocToPDF(string docFilePath)
        {
            string pdfFilePath = Path.ChangeExtension(docFilePath, "pdf");
            ConvertDocToPDF(docFilePath, pdfFilePath);
        }

        public static void ConvertDocToPDF(string docFilePath, string pdfFilePath)
        {
            // An image quality of 0 keeps the converter's default, with normal compression and no
            // font embedding.
            ConvertDocToPDF(docFilePath, pdfFilePath, 0, PdfCompressionLevel.Normal, PdfFontEmbedding.None);
        }


        public static void ConvertDocToPDF(string docFilePath, string pdfFilePath, Int32 imageQuality, PdfCompressionLevel compressionLevel, PdfFontEmbedding fontEmbeding)
        {
            using (WordDocument document = OpenDoc(docFilePath))
            {
                using (FileStream outFile = File.Create(pdfFilePath))
                {
                    // Author and company are blanked in the loaded copy before conversion, and the
                    // source file is not saved back.
                    document.BuiltinDocumentProperties.Author = "";
                    document.BuiltinDocumentProperties.Company = "";
                    DocToPDFConverter converter = new DocToPDFConverter();
                    converter.Settings.EnableFastRendering = false;

                    // Only a positive quality overrides the converter's default.
                    if (imageQuality > 0)
                    {
                        converter.Settings.ImageQuality = imageQuality;
                    }

                    // Just to set the font names correectly to show the characters perfectly on all kinds of devices like mobile.
                    if (fontEmbeding == PdfFontEmbedding.EmbedComplete)
                    {
                        // EmbedComplete sets both flags and Embed sets only EmbedFonts. None
                        // leaves the converter defaults.
                        converter.Settings.EmbedFonts = converter.Settings.EmbedCompleteFonts = true;
                    }
                    else if (fontEmbeding == PdfFontEmbedding.Embed)
                    {
                        converter.Settings.EmbedFonts = true;
                    }
                  
                    PdfDocument pdf = converter.ConvertToPDF(document);
                    // Compression must be set before Save so that it applies to the written file.
                    pdf.Compression = compressionLevel;
                    pdf.Save(outFile);
                    pdf.Dispose();
                }
            }
        }

        public static void ConvertDocToXml(string docFilePath)
        {
            string xmlFilePath = Path.ChangeExtension(docFilePath, "xml");
            ConvertDocToXml(docFilePath, xmlFilePath);
        }

        /// <summary>
        /// Writes DocIO's own XML serialization of the document through IXmlSerializable.
        /// CloseOutput lets writer.Close also close the file.
        /// </summary>
        public static void ConvertDocToXml(string docFilePath, string xmlFilePath)
        {
            using (WordDocument document = OpenDoc(docFilePath))
            {
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.CloseOutput = true;
                settings.IndentChars = "    ";
                settings.Encoding = Encoding.UTF8;
                var writer = XmlWriter.Create(xmlFilePath, settings);
                ((System.Xml.Serialization.IXmlSerializable)document).WriteXml(writer);
                writer.Close();
            }
        }

        /// <summary>
        /// Compares only font name, size, bold, italic, text color, background color and highlight.
        /// Ranges that differ in any other formatting still count as equal.
        /// </summary>
        public static bool AreEqual(WCharacterFormat f0, WCharacterFormat f1)
        {
            if (f0.FontName != f1.FontName)
            {
                return false;
            }
            if (f0.FontSize != f1.FontSize)
            {
                return false;
            }
            if (f0.Bold != f1.Bold)
            {
                return false;
            }
            if (f0.Italic != f1.Italic)
            {
                return false;
            }
            if (f0.TextColor != f1.TextColor)
            {
                return false;
            }
            if (f0.TextBackgroundColor != f1.TextBackgroundColor)
            {
                return false;
            }
            if (f0.HighlightColor != f1.HighlightColor)
            {
                return false;
            }
            return true;
        }

        public static bool JoinSimilarTextRanges(WordDocument doc)
        {
            // The "_GoBack" bookmark is removed first, since its start and end markers are
            // paragraph children that sit between text ranges.
            var result = RemGobackBookmark(doc);
            foreach (WParagraph paragraph in doc.Descendants().OfType<WParagraph>())
            {
                // The call is placed before "|| result" so that short-circuiting never skips a
                // paragraph. The result is true if anything changed.
                result = JoinSimilarTextRanges(paragraph) || result;
            }
            return result;
        }

        public static bool RemGobackBookmark(WordDocument doc)
        {
            var bm = doc.Bookmarks.FindByName("_GoBack");
            if (bm != null)
            {
                doc.Bookmarks.Remove(bm);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the children from last to first, so removing child i never shifts the indices
        /// still to be visited. Each equally formatted neighbour pair is folded into the left
        /// range. For example, with "A", "B" and "C" formatted alike, i=2 gives "A", "BC" and i=1
        /// then gives "ABC".
        /// </summary>
        private static bool JoinSimilarTextRanges(WParagraph paragraph)
        {
            bool paraChanged = false;
            // The loop stops at 1 because each step also reads the child at i - 1.
            for (int i = paragraph.ChildEntities.Count - 1; i >= 1; i--)
            {
                WTextRange r = paragraph.ChildEntities[i] as WTextRange;
                if (r != null)
                {
                    WTextRange r2 = paragraph.ChildEntities[i - 1] as WTextRange;
                    if (r2 != null && DocIOUtils.AreEqual(r2.CharacterFormat, r.CharacterFormat))
                    {
                        r.RemoveFromParent();

                        r2.Text += r.Text;
                        paraChanged = true;
                    }
                }
            }
            return paraChanged;
        }

        /// <summary>
        /// Page texts are concatenated in page order with no separator, and a PDF without pages
        /// yields "".
        /// </summary>
        public static string ExtractAllPDFText(string pdfFilePath)
        {
            string text = "";

            using (FileStream pdfFileStream = File.OpenRead(pdfFilePath))
            {
                using (PdfLoadedDocument pdf = new PdfLoadedDocument(pdfFileStream))
                {
                    foreach (PdfLoadedPage page in pdf.Pages)
                    {
                        text += page.ExtractText();
                    }
                }
            }

            return text;
        }

        public static void RemovePdfBlankLastPage(string pdfFilePath)
        {
            using (FileStream pdfFileStream = File.Open(pdfFilePath, FileMode.Open, FileAccess.ReadWrite))
            {
                using (PdfLoadedDocument pdfDoc = new PdfLoadedDocument(pdfFileStream))
                {
                    var pages = pdfDoc.Pages;
                    // A single-page document is never emptied.
                    if (pages.Count > 1)
                    {
                        var lastPage = pages[pages.Count - 1];
                        // Only text is checked, so a last page that holds only images or drawings
                        // counts as blank.
                        if (String.IsNullOrWhiteSpace(lastPage.ExtractText()))
                        {
                            pages.Remove(lastPage);
                            // Saves back into the same read-write stream that the PDF was loaded
                            // from.
                            pdfDoc.Save(pdfFileStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the micro sign U+00B5 with the Greek small letter mu U+03BC in every text
        /// range. Only ranges that contained it have their text reassigned.
        /// </summary>
        public static void ReplaceMicroWithMu(IEntity entity)
        {
            var regex = new Regex("µ");
            foreach (WTextRange range in entity.DescendantsAndSelf().OfType<WTextRange>().ToList())
            {
                var match = false;
                var text = regex.Replace(range.Text, delegate(Match m)
                {
                    match = true;
                    return "μ";
                });

                if (match)
                {
                    range.Text = text;
                }
            }
        }
    }
}
