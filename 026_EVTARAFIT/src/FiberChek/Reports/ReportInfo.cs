/*
 * Property bag used by the report generators: device and user details, output file name and
 * format, timestamp, JSON payload, GPS text, app version, password, project name and several
 * flags. It performs no validation of its own.
 */
namespace EVTARA.FIT.FiberChek.Reports
{
    using System;
    using EVTARA.FIT.Devices;
    using EVTARA.FIT.FiberChek.Database;

    public class ReportInfo : IReportInfo
    {
        public IDeviceInfo DeviceInfo { get; set; }

        public IUserInfo UserInfo { get; set; }

        public string FileName { get; set; }

        public ReportFormat Format { get; set; }

        public DateTime? Timestamp { get; set; }

        public string JSONData { get; set; }

        public string GPSData { get; set; }

        public Version FCProAppVersion { get; set; }

        public bool IsATTEdition { get; set; }

        public bool IsBTEdition { get; set; }

        public string PDFPassword { get; set; }

        public string ProjectName { get; set; }

        public bool IncludeFCProUserInfo { get; set; }
    }
}
