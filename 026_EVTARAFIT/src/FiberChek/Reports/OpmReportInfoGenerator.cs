/*
 * Builds the data objects for an OPM report. BuildOpmReportInfo bundles readings, device and user
 * details into an OpmReportInfo and fills its JSONData by calling BuildOpmJSONData. That method
 * flattens user, device and timestamp fields into a PropertyMap. BuildOpmDataTable later reads the
 * JSONData to seed a header XML and lays the readings out as string rows under the OpmColumnNames
 * columns, so JSONData must be set before the table is built.
 */
namespace EVTARA.FIT.FiberChek.Reports
{
    using EVTARA.FIT.DotNetCommons;
    using log4net;
    using EVTARA.FIT.USBPowerMeter;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using EVTARA.FIT.SST;

    public class OpmReportInfoGenerator
    {
        private static ILog Logger = LogManager.GetLogger(typeof(OpmReportInfoGenerator));

        /// <summary>
        /// Column order here must match the order values are added to each row in
        /// BuildOpmDataTable; there are six of each.
        /// </summary>
        public static readonly string[] OpmColumnNames = {"Timestamp", "Power Reading", "Units", "Wavelength", "Frequency(Hz)", "Notes"};

        public static OpmReportInfo BuildOpmReportInfo(IList<OPMRecord> readings, Devices.IDeviceInfo deviceInfo, FiberChek.Database.IUserInfo userInfo)
        {
            var info = new OpmReportInfo
            {
                DeviceInfo = deviceInfo,
                UserInfo = userInfo,
                Readings = readings
            };

            // This runs after the initializer because BuildOpmJSONData reads UserInfo, DeviceInfo
            // and Readings from the finished object.
            info.JSONData = BuildOpmJSONData(info);
            return info;
        }

        /// <summary>
        /// UserInfo and DeviceInfo must be non-null, because members of both are read directly.
        /// </summary>
        public static string BuildOpmJSONData(IOpmReportInfo info)
        {
            var properties = new PropertyMap();
            properties.SetString("Version", "1.0.0.0");
            properties.SetString("FileType", "TESTDATA.Power");
            properties.SetString("CompanyName", info.UserInfo.Company);
            properties.SetString("CompanyAddress", info.UserInfo.Address);
            properties.SetString("Customer", info.UserInfo.Customer);
            properties.SetString("Location", info.UserInfo.Location);
            properties.SetString("OperatorName", info.UserInfo.Operator);
            properties.SetString("OperatorID", info.UserInfo.OperatorID);
            properties.SetString("JobID", info.UserInfo.JobID);
            properties.SetString("CableID", info.UserInfo.CableID);
            properties.SetString("ConnectorID", info.UserInfo.ConnectorID);
            properties.SetString("FiberID", info.UserInfo.FiberID.ToString());
            properties.SetString("JobComments", info.UserInfo.JobComments);

            // Sorting ascending and taking the last item yields the latest timestamp; with no
            // readings, LastOrDefault gives default(DateTime), which is DateTime.MinValue.
            var latestTimestamp = info.Readings.Select(r => r.TimeStamp)
                                              .OrderBy(t => t)
                                              .LastOrDefault();

            properties.SetDate("Timestamp", latestTimestamp.ToDateTimeOffset());

            properties.SetString("GPSLocation", "NA,NA,NA");
            properties.SetString("DeviceModel", info.DeviceInfo.Model);
            properties.SetString("DeviceSerialNo", info.DeviceInfo.SerialNumber);
            properties.SetString("DeviceUniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);
            properties.SetString("DeviceHardwareVer", "NA");

            // A missing firmware version is written as NA instead of being dereferenced.
            properties.SetString("DeviceFirmwareVer", info.DeviceInfo.FirmwareVersion != null
                                                    ? info.DeviceInfo.FirmwareVersion.ToString()
                                                    : "NA");
            properties.SetBool("Passes", true);
            properties.SetString("ProjectName", info.ProjectName);

            return properties.ToJSONString(false);
        }

        public static DataTable BuildOpmDataTable(IOpmReportInfo info)
        {
            var dataTable = new DataTable();

            var headerXml = FCProRecords.CreateDefaultHeaderXml(info.JSONData, info.FCProAppVersion);
            var recordType = headerXml.Root.Element("RecordDataType");

            // The header is retagged as OPM only when it actually has a RecordDataType element;
            // otherwise it is used unchanged.
            if (recordType != null)
                recordType.Value = "OPM";

            dataTable.ExtendedProperties["HeaderXml"] = headerXml;
            dataTable.ExtendedProperties["FieldSeparator"] = FCProRecords.GetCurrentFieldSepartor();

            foreach (var column in OpmColumnNames)
                dataTable.Columns.Add(column, typeof(string));

            foreach (var reading in info.Readings)
            {
                // The timestamp uses the sortable "s" pattern (year-month-day, a T, then
                // hour:minute:second), with MinValue shown as --. The power reading uses the
                // width-6, two-decimal pattern.
                var row = new List<string>
                {
                    reading.TimeStamp == DateTime.MinValue ? "--" : reading.TimeStamp.ToString("s", CultureInfo.CurrentCulture),
                    string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Reading),
                    reading.Units.ToString(),
                    reading.Wavelength.ToString(),
                    reading.Frequency.ToString(),
                    reading.Notes.ToString()
                };

                // ToArray yields a string array, which Rows.Add accepts as its object array, one
                // entry per column.
                dataTable.Rows.Add(row.ToArray());
            }

            return dataTable;
        }
    }
}
