/*
 * Writes a PON report as a one-page XML document in memory, with the same root, header, JSON, date
 * and page layout as the loss report. WriteReadings flattens each PONReadingTuple into its
 * readings and writes one PONReading element per reading. Each element has power columns passed
 * through FormatReading, plus the evaluation result and its three threshold values. The stream is
 * flushed and left positioned at its end.
 */
namespace EVTARA.FIT.FiberChek.Reports
{
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.ENI;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Globalization;
    using System.Text;
    using System.Xml;

    public class PONReportXmlGenerator : OpticalReportXmlGenerator
    {
        public MemoryStream GenerateXml(IPONReportInfo info)
        {
            MemoryStream stream = new MemoryStream();
            // No byte-order mark and no XML declaration are written.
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

            return stream;
        }
        private void WriteReadings(XmlTextWriter xmlWriter, IList<PONReadingTuple> readings, ref System.DateTime resultTimestamp)
        {
            xmlWriter.WriteStartElement("PONReadings");

            // Tuples keep their list order, and within each tuple readings run from highest
            // wavelength to lowest, so wavelengths 1490, 1625 and 1550 come out as 1625, 1550,
            // 1490.
            var flatReadings = readings.SelectMany(t => t.Readings.OrderByDescending(w => w.Wavelength));

            foreach(var reading in flatReadings)
            {
                if(reading.Timestamp > resultTimestamp)
                    resultTimestamp = reading.Timestamp;

                xmlWriter.WriteStartElement("PONReading");
                xmlWriter.WriteElementString("FiberID", reading.FiberID);
                xmlWriter.WriteElementString("Wlen", reading.Wavelength.ToString());

                xmlWriter.WriteElementString("PowdBm", FormatReading(reading.PowerdBm, false));
                xmlWriter.WriteElementString("PowWatt", FormatReading(reading.PowerWatts, true));
                xmlWriter.WriteElementString("PowdB", FormatReading(reading.PowerdB, false));
                xmlWriter.WriteElementString("RefdBm", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Reference));

                // The evaluation's ToString is upper-cased with the invariant culture, so
                // NonLocalizedResult does not vary by locale, while Result gets the localized
                // form.
                var result = reading.ThresholdEval.ToString().ToUpperInvariant();
                xmlWriter.WriteElementString("Result", result.Localize());
                xmlWriter.WriteElementString("NonLocalizedResult", result);
                xmlWriter.WriteElementString("ThresholdSet", reading.ThresholdSetName);
                // The Over, Pass and Warn thresholds share the width-6, two-decimal pattern, so 20
                // prints as " 20.00".
                xmlWriter.WriteElementString("ThresholdOver", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Thresholds.Over));
                xmlWriter.WriteElementString("ThresholdPass", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Thresholds.Pass));
                xmlWriter.WriteElementString("ThresholdWarn", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Thresholds.Warn));
                // Readings at DateTime.MinValue print -- instead of a date.
                xmlWriter.WriteElementString("Timestamp", reading.Timestamp > System.DateTime.MinValue ? FormatDate(reading.Timestamp) : "--");
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
