/*
 * Builds a DataTable from two OPM records, writes it as CSV lines through FCProRecords, reads the
 * file back and checks the header XML, the column and row counts and the cell text. The first
 * record is a full reading; the second has DateTime.MinValue and the Low value type, to show how
 * those are written.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.USBPowerMeter;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// OPM readings exported to a CSV file the way the OPM import writes them, and read back.
    /// </summary>
    public class OPMExportTests
    {
        [Fact]
        public void OPMRecordsAreWrittenToCsvWithHeaderAndReadBack()
        {
            TestEnvironment.Ensure();
            var records = new[]
            {
                new OPMRecord(new DateTime(2024, 5, 6, 7, 8, 9), -12.5, "dBm", -10.0, double.NaN,
                    1310, 1000, false, "POWERPRO X", "PC-1", ReadingValueType.Reading),
                new OPMRecord(DateTime.MinValue, 0.0, "dBm", double.NaN, double.NaN,
                    1550, 270, false, "POWERPRO", "PC-1", ReadingValueType.Low),
            };
            DataTable table = OPMRecords.ToDataTable(records, "{}");

            string file = Path.Combine(Path.GetTempPath(), "opm-" + Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                File.WriteAllLines(file, FCProRecords.DataTableToCSVFile(table, false));
                DataTable read = FCProRecords.CSVToDataTable(File.ReadAllLines(file));

                Assert.Equal("OPM", ((XDocument)read.ExtendedProperties["HeaderXml"]).Root.Element("RecordDataType").Value);
                Assert.Equal(OPMRecords.ColumnNames.Length, read.Columns.Count);
                Assert.Equal(2, read.Rows.Count);
                DataRow first = read.Rows[0], second = read.Rows[1];
                // Dates are written as yyyyMMdd: 6 May 2024 gives 20240506.
                Assert.Equal("20240506", first["Date"]);
                Assert.Equal("POWERPRO", first["Device Model"]);
                // -12.5 is written with two decimals and padded, hence the Trim.
                Assert.Equal("-12.50", ((string)first["Measurement"]).Trim());
                // 1000 Hz is written as 1k.
                Assert.Equal("1k", first["Frequency (Hz)"]);
                Assert.Equal("", first["Pass/Fail"]);
                // DateTime.MinValue is written as --, and the Low type replaces the number 0.0
                // with the word Low.
                Assert.Equal("--", second["Date"]);
                Assert.Equal("Low", second["Measurement"]);
                Assert.Equal("1550", second["Wavelength (nm)"]);
            }
            finally
            {
                // Runs even when an assert fails.
                File.Delete(file);
            }
        }
    }
}
