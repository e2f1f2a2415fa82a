/*
 * Fills a property map with the metadata shared by FiberChek files: file type, job and operator
 * details, a timestamp, GPS text, an optional file ID and the device's identity. The two shorter
 * overloads stamp the current local time and forward to the full overload, which does all the
 * writing. The four-argument one also supplies "NA,NA,NA" for GPS and an empty checksum.
 */
using System;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.SST;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// This class provides various static methods which should be common to all FiberChek application code.
    /// </summary>
    internal class AppUtils
    {
        /// <summary>
        /// Write metadata (that is metadata for which most all assembly code would need to reference)
        /// </summary>
        public static void WriteCommonMetadata(string fileType, IUserInfo userInfo, string gps , string checksum, StrataSyncDevice device, IPropertyMap dest)
        {
            // The timestamp is taken at call time, so it records when the metadata was written.
            AppUtils.WriteCommonMetadata(fileType, userInfo, DateTime.Now, gps , checksum, device, dest);
        }

        public static void WriteCommonMetadata(string fileType, IUserInfo userInfo, StrataSyncDevice device, IPropertyMap dest)
        {
            String gps_value = "NA,NA,NA";
            String checksum_value = "";
            AppUtils.WriteCommonMetadata(fileType, userInfo, DateTime.Now, gps_value, checksum_value,  device, dest);
        }

        /// <summary>
        /// Write metadata (that is metadata for which most all assembly code would need to reference)
        /// </summary>
        public static void WriteCommonMetadata(string fileType, IUserInfo userInfo, DateTime timestamp, string gps , string checksum, StrataSyncDevice device, IPropertyMap dest)
        {
            dest.SetString("Version", "1.0.0.0");
            dest.SetString("FileType", fileType);
            // A null userInfo is allowed: each job and operator field is then written as an empty
            // string, so these keys are present either way.
            dest.SetString("CompanyName", userInfo != null ? userInfo.Company : "");
            dest.SetString("CompanyAddress", userInfo != null ? userInfo.Address : "");
            dest.SetString("OperatorName", userInfo != null ? userInfo.Operator : "");
            dest.SetString("OperatorID", userInfo != null ? userInfo.OperatorID : "");
            dest.SetString("Customer", userInfo != null ? userInfo.Customer : "");
            dest.SetString("Location", userInfo != null ? userInfo.Location : "");
            dest.SetString("JobID", userInfo != null ? userInfo.JobID : "");
            dest.SetString("JobComments", userInfo != null ? userInfo.JobComments : "");
            dest.SetString("CableID", userInfo != null ? userInfo.CableID : "");
            dest.SetString("ConnectorID", userInfo != null ? userInfo.ConnectorID : "");
            dest.SetString("FiberID", userInfo != null ? userInfo.FiberID.ToString() : "");
            dest.SetDate("Timestamp", timestamp.ToDateTimeOffset());
            dest.SetString("GPSLocation", gps);
            // Only a null checksum skips FileID. The four-argument overload passes "", which is
            // still stored as an empty FileID.
            if (checksum != null)
            {
                dest.SetString("FileID", checksum);
            }

            // device is not null-checked, so callers must pass one. A null device throws here,
            // after the earlier keys have already been set on dest.
            dest.SetString("DeviceModel", device.Model);
            dest.SetString("DeviceSerialNo", device.SerialNo);
            dest.SetString("DeviceUniqueID", device.UniqueID);
            dest.SetString("DeviceHardwareAsm", device.HardwareAssembly);
            dest.SetString("DeviceHardwareVer", device.HardwareVersion);
            // A missing firmware version is recorded as "NA" rather than leaving the key out.
            String deviceFirmwareVer = (device.FirmwareVersion != null) ? device.FirmwareVersion.ToString() : "NA";
            dest.SetString("DeviceFirmwareVer", deviceFirmwareVer);
        }
    }
}
