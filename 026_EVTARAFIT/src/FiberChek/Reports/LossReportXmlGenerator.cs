/*
 * Turns a loss report into a one-page XML document held in memory. GenerateXml writes the
 * OpticalReport root, the shared header from the optical base class, the JSON payload and the
 * current date. It then hands the readings to WriteReadings, which emits one LossReading element
 * per reading, newest first. Power columns go through the base class's FormatReading, so
 * out-of-range values print as HIGH, LOW or --. The stream comes back flushed but not rewound.
 */
namespace EVTARA.FIT.FiberChek.Reports
{
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.ENI;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;

    public class LossReportXmlGenerator : OpticalReportXmlGenerator
    {
        public MemoryStream GenerateXml(ILossReportInfo info)
        {
            MemoryStream stream = new MemoryStream();
            // UTF8Encoding(false) keeps a byte-order mark out of the stream, and with no
            // WriteStartDocument call the output has no XML declaration.
            XmlTextWriter xmlWriter = new XmlTextWriter(stream, new UTF8Encoding(false));

            xmlWriter.WriteStartElement("OpticalReport");
            WriteHeaderInfo(xmlWriter, info);

            xmlWriter.WriteElementString("JSONData", info.JSONData);
            xmlWriter.WriteElementString("Date", FormatDate(System.DateTime.Now));

            var resultTimestamp = System.DateTime.MinValue;
            WriteReadings(xmlWriter, info.Readings, ref resultTimestamp);

            xmlWriter.WriteElementString("PageNumber", "1");
            xmlWriter.WriteEndElement();
            
            xmlWriter.Flush();
            stream.Flush();

            // The writes leave Position at the end of the data, so callers must seek to 0 before
            // reading it back.
            return stream;
        }

        private void WriteReadings(XmlTextWriter xmlWriter, IList<LossReading> readings, ref System.DateTime resultTimestamp)
        {
            xmlWriter.WriteStartElement("LossReadings");

            // Newest reading comes first, and readings that share a timestamp fall back to the
            // higher InternalID first.
            foreach(LossReading reading in readings.OrderByDescending(r => r.Timestamp).ThenByDescending(r => r.InternalID))
            {
                if(reading.Timestamp > resultTimestamp)
                    resultTimestamp = reading.Timestamp;

                xmlWriter.WriteStartElement("LossReading");
                xmlWriter.WriteElementString("FiberID", reading.FiberID);
                xmlWriter.WriteElementString("Wlen", reading.Wavelength.ToString());
                xmlWriter.WriteElementString("MeasurementMode", reading.MeasurementMode.ToString());
                // Width 6 with two decimals and no forced leading zero, so 3.456 gives "  3.46"
                // and 0.5 gives "   .50", using the current culture's decimal separator.
                xmlWriter.WriteElementString("ThresholdPass", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PassFailThreshold));
                xmlWriter.WriteElementString("PowdBm", FormatReading(reading.PowerdBm, false));
                xmlWriter.WriteElementString("PowWatt", FormatReading(reading.PowerWatts, true));
                xmlWriter.WriteElementString("PowdB", FormatReading(reading.PowerdB, false));
                xmlWriter.WriteElementString("RefdBm", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Reference));
                
                var result = reading.Passes ? "PASS" : "FAIL";
                // Result carries the localized word for display, while NonLocalizedResult keeps
                // the plain PASS or FAIL for matching.
                xmlWriter.WriteElementString("Result", result.Localize());
                xmlWriter.WriteElementString("NonLocalizedResult", result);

                // Timestamps at DateTime.MinValue print as -- instead of a date.
                xmlWriter.WriteElementString("Timestamp", reading.Timestamp > System.DateTime.MinValue ? FormatDate(reading.Timestamp) : "--");
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
