/*
 * Turns report XML into a finished document by applying an XSLT template and returns it as a
 * read-only temporary file stream. The first overload asks a BaseXMLGenerator for the XML and
 * disposes that stream once the transform is done. The second rewinds the given stream, compiles
 * the template and transforms into a temporary file.
 */
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    public class XSLTReportGenerator
    {  
        public Stream CreateXSLTReport(CombinedInspectionResult result, BaseXMLGenerator xmlGenerator, string xsltTemplate, string reportName, bool saveSupportFiles, string reportFolder)
        {
            using (Stream xmlData = xmlGenerator.CreateXMLReportSource(result, reportName, saveSupportFiles, reportFolder))
            {
                return CreateXSLTReport(xmlData, xsltTemplate);
            }
        }
			
	    public Stream CreateXSLTReport(Stream xmlData, string xsltTemplate)
	    {
            // Load and compile the XSLT template
            XslCompiledTransform xslTransform = new XslCompiledTransform();

            // xsltTemplate is a path or URI of the stylesheet; a load or compile error is thrown
            // to the caller before any temp file is created.
            xslTransform.Load(xsltTemplate);

            // XML generators leave their stream positioned at the end after writing, so without
            // this rewind the document would be read as empty.
            xmlData.Seek(0x0, SeekOrigin.Begin);
            var xPathDoc = new XPathDocument(xmlData);

            // Generate the report (using the 'fragment' XSLT configuration)
            var writerSettings = new XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = false;
            writerSettings.Indent = true;
            writerSettings.Encoding = Encoding.UTF8;
            writerSettings.ConformanceLevel = ConformanceLevel.Fragment;

            // GetTempFileName creates an empty file, which is why FileMode.Open succeeds and the
            // transform writes from its start.
            string tempFilePath = Path.GetTempFileName();

            using (FileStream xsltResultsFs = System.IO.File.Open(tempFilePath, FileMode.Open, FileAccess.ReadWrite))
            {
                xslTransform.Transform(xPathDoc, null, xsltResultsFs);
            }

            // DeleteOnClose removes the temp file when the caller disposes the stream, and
            // FileShare.None keeps other openers out until then.
            return new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose);
	    }
    }
}
