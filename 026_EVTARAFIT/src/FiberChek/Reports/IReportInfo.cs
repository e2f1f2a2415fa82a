/*
 * Fields shared by every report-info interface shown here: device and user info, file name and
 * format, a nullable timestamp, JSON and GPS text, app version, edition flags, PDF password and
 * project name.
 */
using System;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Reports
{
    public interface IReportInfo
    {
        IDeviceInfo DeviceInfo { get; }
        IUserInfo UserInfo { get; }
        string FileName { get; }
        ReportFormat Format { get; }
        DateTime? Timestamp { get; }
        string JSONData { get; }
        string GPSData { get; }
        Version FCProAppVersion { get; }
        bool IsATTEdition { get; }
        bool IsBTEdition { get; }
        string PDFPassword { get; }
        string ProjectName { get; }
        bool IncludeFCProUserInfo { get; }
    }
}
