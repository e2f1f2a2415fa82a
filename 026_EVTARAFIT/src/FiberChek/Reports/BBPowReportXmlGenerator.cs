/*
 * Serializes a BBPow report to UTF-8 XML without a byte order mark, in memory: an OpticalReport
 * root holding the JSON data, the generation time, the shared header fields, one BBPOWReading
 * element per reading and a fixed page number of 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Reports {
    public class BBPowReportXmlGenerator : OpticalReportXmlGenerator {
        /// <summary>
        ///     Generates the XML.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        public MemoryStream GenerateXml(IBBPowReportInfo info) {

            // The writer is never closed, so the MemoryStream stays usable after return; the
            // flushes push all buffered output into it.
            var returnDoc = new MemoryStream();
            var xmlWriter = new XmlTextWriter(returnDoc, new UTF8Encoding(false));
            xmlWriter.WriteStartElement("OpticalReport");
            xmlWriter.WriteElementString("JSONData", info.JSONData);
            xmlWriter.WriteElementString("Date", FormatDate(DateTime.Now));
            WriteHeaderInfo(xmlWriter, info);

            DateTime resultTimestamp = DateTime.MinValue;
            WriteReadings(xmlWriter, info.Readings, ref resultTimestamp);

            xmlWriter.WriteElementString("PageNumber", "1");
            xmlWriter.WriteEndElement();
            xmlWriter.Flush();
            returnDoc.Flush();
            return returnDoc;
        }

        private void WriteReadings(XmlTextWriter xmlWriter, IList<BBPowReading> readings, ref DateTime resultTimestamp)
        {
            xmlWriter.WriteStartElement("BBPOWReadings");
            foreach (var reading in readings)
            {
                if (reading.Timestamp > resultTimestamp)
                {
                    resultTimestamp = reading.Timestamp;
                }

                // Each reading becomes one element; power values go through FormatReading, and the
                // watts value is the only one formatted with true.
                xmlWriter.WriteStartElement("BBPOWReading");
                xmlWriter.WriteElementString("FiberID", reading.FiberID);
                xmlWriter.WriteElementString("Wlen", reading.Wavelength.ToString());
                xmlWriter.WriteElementString("PowdBm", FormatReading(reading.PowerdBm, false));
                xmlWriter.WriteElementString("PowWatt", FormatReading(reading.PowerWatts, true));
                xmlWriter.WriteElementString("PowdB", FormatReading(reading.PowerdB, false));
                // Right-aligns to width 6 with two decimals in the current culture; 0.5 becomes "
                // .50" because the # digits drop the leading zero, and -3.5 becomes " -3.50".
                xmlWriter.WriteElementString("RefdBm", string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                     "{0,6:##.00}", reading.Reference));
                xmlWriter.WriteElementString("Auto",
                                             reading.AutoLambdaDetected
                                                 ? "Detected".Localize()
                                                 : "--");

                xmlWriter.WriteElementString("Tone", FormatTone(reading.Tone));

                xmlWriter.WriteElementString("Threshold", string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                        "{0,6:##.00}", reading.PassFailThreshold));

                // Result carries the localized word for display, while NonLocalizedResult keeps
                // the fixed PASS or FAIL text.
                string result = reading.Passes ? "PASS" : "FAIL";
                xmlWriter.WriteElementString("Result", result.Localize());
                xmlWriter.WriteElementString("NonLocalizedResult", result);

                // DateTime.MinValue marks a reading without a time, and it is shown as --.
                xmlWriter.WriteElementString("Timestamp",
                                             reading.Timestamp > DateTime.MinValue
                                                 ? FormatDate(reading.Timestamp)
                                                 : "--");
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }
    }
}
