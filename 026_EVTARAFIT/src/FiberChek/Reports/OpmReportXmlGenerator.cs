/*
 * Writes an OPM report as a one-page XML document in memory. GenerateXml opens an OpmReport root
 * and writes the JSON payload and current date before the shared header. WriteReadings then emits
 * one OpmReading element per record in list order, with each record field converted to text plus a
 * localized and a plain result word. Job comments are copied into ReportComments just before the
 * base header writer runs. The returned stream is flushed and positioned at its end.
 */
namespace EVTARA.FIT.FiberChek.Reports
{
    using EVTARA.FIT.DotNetCommons;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Xml;

    public class OpmReportXmlGenerator : ReportXmlGenerator
    {
        protected override void WriteHeaderInfo(XmlTextWriter xmlWriter, IReportInfo info)
        {
            // This is set first so the base header writer sees this report's job comments.
            ReportComments = info.UserInfo.JobComments;
            base.WriteHeaderInfo(xmlWriter, info);
        }

        /// <summary>
        /// Produces the UI culture's short date, a space, then a 24-hour HH:mm:ss time, both
        /// formatted with CurrentUICulture rather than CurrentCulture.
        /// </summary>
        protected static string FormatDate(System.DateTime timeStamp)
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append(timeStamp.ToString(Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentUICulture));
            buffer.Append(" ");
            buffer.Append(timeStamp.ToString("HH:mm:ss", Thread.CurrentThread.CurrentUICulture));

            return buffer.ToString();
        }

        public MemoryStream GenerateXml(IOpmReportInfo info)
        {
            MemoryStream stream = new MemoryStream();
            // No byte-order mark is written, and there is no XML declaration because
            // WriteStartDocument is not called.
            XmlTextWriter xmlWriter = new XmlTextWriter(stream, new UTF8Encoding(false));

            xmlWriter.WriteStartElement("OpmReport");

            xmlWriter.WriteElementString("JSONData", info.JSONData);
            xmlWriter.WriteElementString("Date", FormatDate(System.DateTime.Now));

            // Here the header follows JSONData and Date, whereas the loss and PON generators write
            // the header first.
            WriteHeaderInfo(xmlWriter, info);

            var resultTimestamp = System.DateTime.MinValue;
            WriteReadings(xmlWriter, info.Readings, ref resultTimestamp);

            xmlWriter.WriteElementString("PageNumber", "1");

            xmlWriter.WriteEndElement();
            xmlWriter.Flush();
            stream.Flush();

            // Callers must rewind Position to 0 before reading the XML back.
            return stream;
        }

        private void WriteReadings(XmlTextWriter xmlWriter, IList<EVTARA.FIT.USBPowerMeter.OPMRecord> readings, ref System.DateTime resultTimestamp)
        {
            xmlWriter.WriteStartElement("OpmReadings");

            // Records are written in the order the list holds them, with no sorting applied.
            foreach (var reading in readings)
            {
                if (reading.TimeStamp > resultTimestamp)
                    resultTimestamp = reading.TimeStamp;

                xmlWriter.WriteStartElement("OpmReading");

                xmlWriter.WriteElementString("Reading", reading.Reading.ToString());
                xmlWriter.WriteElementString("Wavelength", reading.Wavelength.ToString());
                xmlWriter.WriteElementString("Frequency", reading.Frequency.ToString());
                xmlWriter.WriteElementString("IsAutoWavelength", reading.IsAutoWavelength.ToString());
                xmlWriter.WriteElementString("IsRefMode", reading.IsRefMode.ToString());
                xmlWriter.WriteElementString("IsWattsMode", reading.IsWattsMode.ToString());
                xmlWriter.WriteElementString("IsThresholdExceeded", reading.IsThresholdExceeded.ToString());
                xmlWriter.WriteElementString("ReadingType", reading.ReadingType.ToString());
                xmlWriter.WriteElementString("ResistorValue", reading.ResistorValue.ToString());
                xmlWriter.WriteElementString("Temperature", reading.Temperature.ToString());
                xmlWriter.WriteElementString("Timestamp", reading.TimeStamp > System.DateTime.MinValue ? FormatDate(reading.TimeStamp) : "--");
                xmlWriter.WriteElementString("Units", reading.Units);
                // Reference uses the width-6, two-decimal pattern, while the other numeric fields
                // use their default ToString.
                xmlWriter.WriteElementString("Reference", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Reference));
                xmlWriter.WriteElementString("Limit", reading.Limit.ToString());
                xmlWriter.WriteElementString("Model", reading.Model.ToString());
                xmlWriter.WriteElementString("DeviceId", reading.DeviceId.ToString());
                xmlWriter.WriteElementString("Notes", reading.Notes);

                // The result word is chosen from IsThresholdExceeded alone.
                var result = reading.IsThresholdExceeded ? "PASS" : "FAIL";
                xmlWriter.WriteElementString("Result", result.Localize());
                xmlWriter.WriteElementString("NonLocalizedResult", result);

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
