/*
 * Builds a job status report as UTF-8 XML in memory and can render it to HTML through an XSLT
 * template. The XML holds the shared header, optional JSON data and job comments, the work order,
 * start and end times, tested and total fiber counts with a completion percentage, pass and fail
 * tallies, and one Fiber element per summary entry. The file overload of GenerateHtml creates or
 * overwrites the target and delegates to the stream overload.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Reports {
    public class JobStatusReportGenerator : ReportXmlGenerator {
        /// <summary>
        /// Generates the XML.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        public MemoryStream GenerateXml(IJobStatusReportInfo info) {
            var returnDoc = new MemoryStream();
            var xmlWriter = new XmlTextWriter(returnDoc, new UTF8Encoding(false));
            xmlWriter.WriteStartElement("JobReport");

            WriteHeaderInfo(xmlWriter, info);

            if (info.JSONData != null) {
                xmlWriter.WriteElementString("JSONData", info.JSONData);
            }

            if (info.UserInfo != null) {
                xmlWriter.WriteElementString("JobComments", info.UserInfo.JobComments);
            }


            // A null JobID, or no UserInfo at all, still writes an empty WorkOrderID element.
            xmlWriter.WriteElementString("WorkOrderID", info.UserInfo != null ? info.UserInfo.JobID : null);
            xmlWriter.WriteElementString("StartDate", FormatDate(info.JobStart));
            // DateTime.MinValue means the job has not ended, and EndDate is then left out.
            if (info.JobEnd != DateTime.MinValue) {
                xmlWriter.WriteElementString("EndDate", FormatDate(info.JobEnd));
            }
            xmlWriter.WriteElementString("TotalFibers", info.TotalFibers.ToInvariantString());
            xmlWriter.WriteElementString("TestedFibers", info.FiberSummary.Count.ToInvariantString());
            // The ratio is truncated, not rounded: 7 of 12 fibers tested gives 58.33, written as
            // 58%.
            xmlWriter.WriteElementString("PercentComplete",
                                         string.Format("{0}%", (int) (((double)info.FiberSummary.Count/info.TotalFibers)*100)));

            // Item2 of each summary tuple is the pass flag; Item1 is the label and Item3 the time.
            var passes = info.FiberSummary.Count(w => w.Item2);
            xmlWriter.WriteElementString("NumPasses", passes.ToInvariantString());
            xmlWriter.WriteElementString("NumFailures", (info.FiberSummary.Count - passes).ToInvariantString());

            xmlWriter.WriteStartElement("Fibers");
            foreach (var fiber in info.FiberSummary) {
                xmlWriter.WriteStartElement("Fiber");
                xmlWriter.WriteElementString("Label", fiber.Item1.ToString());
                xmlWriter.WriteElementString("LargePassFailColor", fiber.Item2 ? "#33A544" : "#FF0000");
                xmlWriter.WriteElementString("Result", fiber.Item2 ? "PASS".Localize() : "FAIL".Localize());
                xmlWriter.WriteElementString("TimeStamp", FormatDate(fiber.Item3));
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();


            xmlWriter.WriteEndElement();
            xmlWriter.Flush();
            returnDoc.Flush();
            return returnDoc;
        }

        /// <summary>
        /// Writes the UI culture's short date pattern, then a space and a 24-hour HH:mm:ss time,
        /// both formatted with the UI culture.
        /// </summary>
        protected string FormatDate(DateTime timeStamp) {
            var returnValue = new StringBuilder();
            returnValue.Append(timeStamp.ToString(
                System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern,
                System.Threading.Thread.CurrentThread.CurrentUICulture));
            returnValue.Append(" ");
            returnValue.Append(timeStamp.ToString("HH:mm:ss",
                                                  System.Threading.Thread.CurrentThread.CurrentUICulture));
            return returnValue.ToString();
        }

        public void GenerateHtml(Stream output, IJobStatusReportInfo info, string xsltTemplatePath) {

            using (var stream = GenerateXml(info)) {
                using (var transformed = ReportUtils.TransformToHtml(stream, xsltTemplatePath)) {
                    // EF BB BF is the UTF-8 byte order mark, written ahead of the transformed
                    // HTML.
                    output.WriteByte(0xef);
                    output.WriteByte(0xbb);
                    output.WriteByte(0xbf);
                    transformed.WriteTo(output);
                }
            }
        }

        public void GenerateHtml(String outputFile, IJobStatusReportInfo info, string xsltTemplatePath) {
            using (var s = File.Open(outputFile, FileMode.Create)) {
                GenerateHtml(s, info, xsltTemplatePath);
            }
        }
    }
}
