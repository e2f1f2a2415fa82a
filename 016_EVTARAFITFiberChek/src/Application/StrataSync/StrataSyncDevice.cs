/*
 * Describes one synced device or app instance as a set of identity, hardware, date and user
 * fields, filled from one of several device sources, and saves it to or loads it from a hidden
 * DeviceInfo.json file. Each constructor copies the fields its source offers and then sets
 * ImportDirPath and BaseDirPath, whose setters both recompute SyncDirPath. writeToFile places the
 * JSON under BaseDirPath in a StrataSync folder. readFromFile recovers BaseDirPath from the
 * location of the file it reads. addAuxDataFromFile refreshes only the sync timestamps and the two
 * directory paths.
 */
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.SST;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// Fields that a given source does not supply stay null, apart from LicenseKey, MacAddress and
    /// the two directory paths, which most constructors set to defaults.
    /// </summary>
    public class StrataSyncDevice : IStrataSyncDevice
    {
        #region Properties
        public string Model { get; set; }
        public string SerialNo { get; set; }
        public string UniqueID { get; set; }
        public string LicenseKey { get; set; }
        public string MacAddress { get; set; }
        public Version FirmwareVersion { get; set; }
        public string HardwareAssembly { get; set; }
        public string HardwareVersion { get; set; }
        public string ManufacturingDate { get; set; }
        public string CalibrationDate { get; set; }
        public UserInfo UserInfo { get; set; }
        public DateTimeOffset LastSuccessfulSync { get; set; }
        public string LatestFirmwareDeployTime { get; set; }
        private string _importDirPath;
        public string ImportDirPath
        {
            get
            {
                return _importDirPath;
            }
            set
            {
                // SyncDirPath is recomputed only when the value really changes. The first
                // assignment of "" still counts as a change, because the backing field starts as
                // null.
                if (_importDirPath != value)
                {
                    _importDirPath = value;
                    DeriveSyncDirPath();
                }
            }
        }
        private string _baseDirPath;
        public string BaseDirPath
        {
            get
            {
                return _baseDirPath;
            }
            set
            {
                if (_baseDirPath != value)
                {
                    _baseDirPath = value;
                    DeriveSyncDirPath();
                }
            }
        }
        /// <summary>
        /// SyncDirPath can also be set directly, but the next change to ImportDirPath or
        /// BaseDirPath overwrites it.
        /// </summary>
        public string SyncDirPath { get; set; }
        #endregion Properties

        /// <summary>
        /// When both paths are blank, no branch assigns SyncDirPath, so it keeps its previous
        /// value, which is null for a new object. In the two-path case, the test is a plain string
        /// prefix match. For example, with import d:\data and base c:\base, if d:\data exists it
        /// wins. With import c:\base\sub, the base c:\base is chosen.
        /// </summary>
        private void DeriveSyncDirPath()
        {
            // if import dir path is non-empty and base path is empty, use import path
            // if base dir path is non-empty and import path is empty, use base path
            // if both are non-empty, use import path when it exists and is not under base path, otherwise base path
            if (!string.IsNullOrWhiteSpace(_importDirPath) && string.IsNullOrWhiteSpace(_baseDirPath))
            {
                SyncDirPath = _importDirPath;
            }
            else if (string.IsNullOrWhiteSpace(_importDirPath) && !string.IsNullOrWhiteSpace(_baseDirPath))
            {
                SyncDirPath = _baseDirPath;
            }
            // This branch can only run when neither earlier branch did, since their conditions
            // exclude each other.
            if (!string.IsNullOrWhiteSpace(_importDirPath) && !string.IsNullOrWhiteSpace(_baseDirPath))
            {
                // Lower-casing, trimming a trailing backslash and expanding to a full path lets
                // the prefix test ignore case, trailing separators and relative forms.
                // Directory.Exists still checks the path as it was given.
                var lowerCanonicalImportDirPath = Path.GetFullPath(_importDirPath.ToLowerInvariant().TrimEnd('\\'));
                var lowerCanonicalBaseDirPath = Path.GetFullPath(_baseDirPath.ToLowerInvariant().TrimEnd('\\'));
                if (!lowerCanonicalImportDirPath.StartsWith(lowerCanonicalBaseDirPath) && Directory.Exists(_importDirPath))
                {
                    SyncDirPath = _importDirPath;
                }
                else
                {
                    SyncDirPath = _baseDirPath;
                }
            }
        }

        /// <summary>
        /// ImportDirPath is assigned before BaseDirPath, and each setter recomputes SyncDirPath. So
        /// the copy's SyncDirPath comes from the copied paths rather than from other.SyncDirPath.
        /// </summary>
        public StrataSyncDevice(IStrataSyncDevice other)
        {
            // copy constructor
            this.Model = other.Model;
            this.SerialNo = other.SerialNo;
            this.UniqueID = other.UniqueID;
            this.LicenseKey = other.LicenseKey;
            this.MacAddress = other.MacAddress;
            this.FirmwareVersion = other.FirmwareVersion;
            this.HardwareAssembly = other.HardwareAssembly;
            this.HardwareVersion = other.HardwareVersion;
            this.ManufacturingDate = other.ManufacturingDate;
            this.CalibrationDate = other.CalibrationDate;
            this.UserInfo = other.UserInfo;
            this.LastSuccessfulSync = other.LastSuccessfulSync;
            this.LatestFirmwareDeployTime = other.LatestFirmwareDeployTime;
            this.ImportDirPath = other.ImportDirPath;
            this.BaseDirPath = other.BaseDirPath;
        }

        /// <summary>
        /// The given UserInfo is stored as is. A null argument leaves UserInfo null, which
        /// fillInUserInfo, writeToFile and readFromFile all dereference.
        /// </summary>
        public StrataSyncDevice(UserInfo userInfo)
        {
            UserInfo = userInfo;
            LicenseKey = "";
            MacAddress = "00:00:00:00:00:00";

            ImportDirPath = "";
            BaseDirPath = "";
        }

        public StrataSyncDevice()
        {
            LicenseKey = "";
            MacAddress = "00:00:00:00:00:00";
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        public StrataSyncDevice(IENIDevice2 device)
        {
            this.Model = device.Device.Model;
            this.SerialNo = device.Device.SerialNumber;
            // UniqueID joins model and serial with an underscore, so model X with serial 123 gives
            // X_123. The serial number also serves as the license key.
            this.UniqueID = this.Model + "_" + this.SerialNo;
            this.LicenseKey = device.Device.SerialNumber;
            this.MacAddress = device.Device.MacAddress;
            // TrimStart removes every leading 'V', so V1.2.3 becomes 1.2.3. The Version
            // constructor throws if what remains is not a valid version string.
            this.FirmwareVersion = new Version(device.Device.FirmwareVersion.TrimStart('V'));
            this.HardwareAssembly = device.Device.HardwareAssembly;
            this.HardwareVersion = device.Device.HardwareVersion;
            DateTime manufacturingdate = device.Device.ManufactureDate;
            // The date is written as a four-digit year, a two-digit month and a two-digit day
            // joined by hyphens, with zero padding, so month 3 becomes 03. All the date fields in
            // this class use this form.
            this.ManufacturingDate = string.Format("{0:D4}-{1:D2}-{2:D2}", manufacturingdate.Year, manufacturingdate.Month, manufacturingdate.Day);
            DateTime calibrationdate = device.Device.CalibrationDate;
            this.CalibrationDate = string.Format("{0:D4}-{1:D2}-{2:D2}", calibrationdate.Year, calibrationdate.Month, calibrationdate.Day);
            this.UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        public StrataSyncDevice(IOPMDevice opmDevice)
        {
            // Enum names become model strings by turning underscores into hyphens, so FIP_200B
            // becomes FIP-200B.
            Model = opmDevice.DeviceType.ToString().Replace('_', '-');
            if (opmDevice.DeviceType == USBPowerMeter.DeviceType.FIP_200B)
            {
                // This branch requires an FIP_200B device to implement IPowerChekDevice. If it
                // does not, the as-cast yields null and the next line throws.
                var powerCheckDevice = opmDevice as IPowerChekDevice;
                SerialNo = powerCheckDevice.Label;
                DateTime manufacturingdate = powerCheckDevice.ManufacturingDate;
                ManufacturingDate = string.Format("{0:D4}-{1:D2}-{2:D2}", manufacturingdate.Year, manufacturingdate.Month, manufacturingdate.Day);
            }
            else
            {
                // On this path ManufacturingDate is not set. CalibrationDate is never set by this
                // constructor.
                SerialNo = opmDevice.SerialNumberString;
            }
            UniqueID = opmDevice.UniqueID;
            LicenseKey = "";
            MacAddress = "00:00:00:00:00:00";
            FirmwareVersion = opmDevice.CurrentFirmwareVersion;
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        public StrataSyncDevice(IOrcaDevice orcaDevice)
        {
            Model = orcaDevice.DeviceType.ToString().Replace('_', '-');
            SerialNo = orcaDevice.Label;
            UniqueID = orcaDevice.UniqueID;
            // For this source the label becomes SerialNo and the device serial number becomes the
            // license key.
            LicenseKey = orcaDevice.SerialNumber;
            MacAddress = "00:00:00:00:00:00";
            HardwareAssembly = orcaDevice.DeviceHardwareAssembly;
            HardwareVersion = orcaDevice.DeviceHardwareVersion;
            FirmwareVersion = orcaDevice.DeviceFirmwareVersion;
            DateTime manufacturingdate = orcaDevice.ManufacturingDate;
            ManufacturingDate = string.Format("{0:D4}-{1:D2}-{2:D2}", manufacturingdate.Year, manufacturingdate.Month, manufacturingdate.Day);
            // The calibration date stored here is the OPM calibration expiry date.
            DateTime calibrationdate = orcaDevice.OPMCalExpDate;
            CalibrationDate = string.Format("{0:D4}-{1:D2}-{2:D2}", calibrationdate.Year, calibrationdate.Month, calibrationdate.Day);
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        public StrataSyncDevice(Microscopes.SCFMicroscope scfDevice)
        {
            // The checks run in order on the renamed value. For example, FiberChek_P5000i becomes
            // FiberChek-P5000i, then P5000i. The StartsWith test no longer matches after that, so
            // the first rule that fires decides the result.
            var model = scfDevice.ShortName.Replace('_', '-');
            if (model.Contains("P5000i")) { model = "P5000i"; }
            if (model.Contains("P1000i")) { model = "P1000i"; }
            if(model.StartsWith("FiberChek")) { model = "FiberChek"; }
            Model = model;
            SerialNo = scfDevice.Label;
            UniqueID = scfDevice.UniqueID;
            LicenseKey = scfDevice.SerialNumber;
            MacAddress = "00:00:00:00:00:00";
            HardwareAssembly = scfDevice.HardwareAssembly;
            HardwareVersion = scfDevice.HardwareVersion;
            FirmwareVersion = scfDevice.FirmwareVersion;
            DateTime manufacturingdate = scfDevice.ManufacturingDate;
            ManufacturingDate = string.Format("{0:D4}-{1:D2}-{2:D2}", manufacturingdate.Year, manufacturingdate.Month, manufacturingdate.Day);
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }
        public StrataSyncDevice(FCProAppInfo appInfo)
        {
            // Model and serial come from static members of FCProAppInfo. Only the version comes
            // from the instance passed in. LicenseKey and MacAddress are left null here.
            Model = FCProAppInfo.AppName;
            SerialNo = FCProAppInfo.MachineID.ToString();
            UniqueID = "FCP_"+SerialNo;
            FirmwareVersion = appInfo.AppVersion;
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }
        /// <summary>
        /// Only blank or whitespace fields are filled from userInfo, so values already present are
        /// kept. Both the stored UserInfo and the argument must be non-null.
        /// </summary>
        public void fillInUserInfo(UserInfo userInfo)
        {
            if (string.IsNullOrWhiteSpace(UserInfo.Company)) { UserInfo.Company = userInfo.Company; }
            if (string.IsNullOrWhiteSpace(UserInfo.Address)) { UserInfo.Address = userInfo.Address; }
            if (string.IsNullOrWhiteSpace(UserInfo.Customer)) { UserInfo.Customer = userInfo.Customer; }
            if (string.IsNullOrWhiteSpace(UserInfo.Location)) { UserInfo.Location = userInfo.Location; }
            if (string.IsNullOrWhiteSpace(UserInfo.Operator)) { UserInfo.Operator = userInfo.Operator; }
            if (string.IsNullOrWhiteSpace(UserInfo.OperatorID)) { UserInfo.OperatorID = userInfo.OperatorID; }
            if (string.IsNullOrWhiteSpace(UserInfo.JobID)) { UserInfo.JobID = userInfo.JobID; }
            if (string.IsNullOrWhiteSpace(UserInfo.CableID)) { UserInfo.CableID = userInfo.CableID; }
            if (string.IsNullOrWhiteSpace(UserInfo.ConnectorID)) { UserInfo.ConnectorID = userInfo.ConnectorID; }
            if (string.IsNullOrWhiteSpace(UserInfo.JobComments)) { UserInfo.JobComments = userInfo.JobComments; }
        }
        /// <summary>
        /// The map holds only string and date entries. A null FirmwareVersion is stored as NA, and
        /// UserInfo must be non-null.
        /// </summary>
        public void writeToFile()
        {
            IPropertyMap deviceinfo = new PropertyMap();
            // The file-format version is fixed here rather than taken from any device field.
            deviceinfo.SetString("Version", "1.0.0.0");
            deviceinfo.SetString("Model", Model);
            deviceinfo.SetString("SerialNo", SerialNo);
            deviceinfo.SetString("UniqueID", UniqueID);
            deviceinfo.SetString("LicenseKey", LicenseKey);
            deviceinfo.SetString("MacAddress", MacAddress);
            deviceinfo.SetString("FirmwareVersion", FirmwareVersion == null ? "NA" : FirmwareVersion.ToString());
            deviceinfo.SetString("HardwareAssembly", HardwareAssembly);
            deviceinfo.SetString("HardwareVersion", HardwareVersion);
            deviceinfo.SetString("ManufacturingDate", ManufacturingDate);
            deviceinfo.SetString("CalibrationDate", CalibrationDate);
            deviceinfo.SetString("Company", UserInfo.Company);
            deviceinfo.SetString("Address", UserInfo.Address);
            deviceinfo.SetString("Customer", UserInfo.Customer);
            deviceinfo.SetString("Location", UserInfo.Location);
            deviceinfo.SetString("Operator", UserInfo.Operator);
            deviceinfo.SetString("OperatorID", UserInfo.OperatorID);
            deviceinfo.SetString("JobID", UserInfo.JobID);
            deviceinfo.SetString("CableID", UserInfo.CableID);
            deviceinfo.SetString("ConnectorID", UserInfo.ConnectorID);
            deviceinfo.SetString("JobComments", UserInfo.JobComments);
            deviceinfo.SetDate("LastSuccessfulSync", LastSuccessfulSync);
            deviceinfo.SetString("LatestFirmwareDeployTime", LatestFirmwareDeployTime);
            // BaseDirPath and SyncDirPath are not written. readFromFile rebuilds BaseDirPath from
            // where the file sits.
            deviceinfo.SetString("ImportDirPath", ImportDirPath);

            // The target is BaseDirPath\StrataSync\DeviceInfo.json. If BaseDirPath is empty, this
            // becomes a path relative to the current directory.
            string filepath = Path.Combine(BaseDirPath, "StrataSync", "DeviceInfo.json");
            // The previous copy carries the Hidden attribute set below. Deleting it first means
            // the JSON is written to a new file rather than over an existing hidden one.
            if (File.Exists(filepath)) { File.Delete(filepath); }
            SSTUtils.WriteJSON(deviceinfo, filepath);

            FileInfo finfo = new FileInfo(filepath);
            // The OR keeps any attributes the file already has and only adds Hidden.
            finfo.Attributes |= FileAttributes.Hidden;
        }
        /// <summary>
        /// Each missing key falls back to an empty string. Any exception is logged and not
        /// rethrown. Fields assigned before the failure keep their new values, and the rest keep
        /// their old ones.
        /// </summary>
        public void readFromFile(string filePath)
        {
            IPropertyMap deviceinfo = new PropertyMap();
            try
            {
                SSTUtils.ReadJSON(filePath, deviceinfo);

                string version = deviceinfo.CanGetString("Version") ? deviceinfo.GetString("Version") : "";

                Model = deviceinfo.CanGetString("Model") ? deviceinfo.GetString("Model") : "";
                SerialNo = deviceinfo.CanGetString("SerialNo") ? deviceinfo.GetString("SerialNo") : "";
                UniqueID = deviceinfo.CanGetString("UniqueID") ? deviceinfo.GetString("UniqueID") : "";
                LicenseKey = deviceinfo.CanGetString("LicenseKey") ? deviceinfo.GetString("LicenseKey") : "";
                MacAddress = deviceinfo.CanGetString("MacAddress") ? deviceinfo.GetString("MacAddress") : "";
                FirmwareVersion = DotNetCommons.MiscUtils.TryParseVersion(deviceinfo.CanGetString("FirmwareVersion") ? deviceinfo.GetString("FirmwareVersion") : "");
                HardwareAssembly = deviceinfo.CanGetString("HardwareAssembly") ? deviceinfo.GetString("HardwareAssembly") : "";
                HardwareVersion = deviceinfo.CanGetString("HardwareVersion") ? deviceinfo.GetString("HardwareVersion") : "";
                ManufacturingDate = deviceinfo.CanGetString("ManufacturingDate") ? deviceinfo.GetString("ManufacturingDate") : "";
                CalibrationDate = deviceinfo.CanGetString("CalibrationDate") ? deviceinfo.GetString("CalibrationDate") : "";
                UserInfo.Company = deviceinfo.CanGetString("Company") ? deviceinfo.GetString("Company") : "";
                UserInfo.Address = deviceinfo.CanGetString("Address") ? deviceinfo.GetString("Address") : ""; 
                UserInfo.Customer = deviceinfo.CanGetString("Customer") ? deviceinfo.GetString("Customer") : ""; 
                UserInfo.Location = deviceinfo.CanGetString("Location") ? deviceinfo.GetString("Location") : ""; 
                UserInfo.Operator = deviceinfo.CanGetString("Operator") ? deviceinfo.GetString("Operator") : ""; 
                UserInfo.OperatorID = deviceinfo.CanGetString("OperatorID") ? deviceinfo.GetString("OperatorID") : ""; 
                UserInfo.JobID = deviceinfo.CanGetString("JobID") ? deviceinfo.GetString("JobID") : ""; 
                UserInfo.CableID = deviceinfo.CanGetString("CableID") ? deviceinfo.GetString("CableID") : ""; 
                UserInfo.ConnectorID = deviceinfo.CanGetString("ConnectorID") ? deviceinfo.GetString("ConnectorID") : ""; 
                UserInfo.JobComments = deviceinfo.CanGetString("JobComments") ? deviceinfo.GetString("JobComments") : ""; 
                try
                {
                    // A missing date, or one that GetDate cannot read, falls back to the Unix
                    // epoch (1970-01-01 UTC). That fallback is well before any real sync time.
                    LastSuccessfulSync = deviceinfo.CanGetDate("LastSuccessfulSync") ? deviceinfo.GetDate("LastSuccessfulSync") : DateTimeOffset.Parse("1970-01-01T00:00:00Z");
                }
                catch(Exception ex)
                {
                    FCProCore.Logger.Error(ex.Message.ToString());
                    LastSuccessfulSync = DateTimeOffset.Parse("1970-01-01T00:00:00Z");
                }

                // A missing firmware deploy time defaults to the string 0 rather than an empty
                // string.
                LatestFirmwareDeployTime = deviceinfo.CanGetString("LatestFirmwareDeployTime") ? deviceinfo.GetString("LatestFirmwareDeployTime") : "0";
                // ImportDirPath is set before BaseDirPath, and each setter recomputes SyncDirPath.
                // The final result therefore reflects both new values.
                ImportDirPath = deviceinfo.CanGetString("ImportDirPath") ? deviceinfo.GetString("ImportDirPath") : "";
                // BaseDirPath is everything in filePath before StrataSync\DeviceInfo.json, keeping
                // the trailing separator. So E:\StrataSync\DeviceInfo.json gives E:\. If that
                // suffix is absent, IndexOf returns -1 and Remove throws, which the outer catch
                // logs while BaseDirPath keeps its old value.
                var i = filePath.IndexOf(Path.Combine("StrataSync", "DeviceInfo.json"));
                BaseDirPath = filePath.Remove(i, filePath.Length - i);
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error(ex.Message.ToString());
            }
        }
        /// <summary>
        /// Unlike readFromFile, this method reads only the sync timestamps and the two paths. It
        /// takes BaseDirPath from a key inside the file rather than from the file's location, and
        /// an absent key sets it to an empty string.
        /// </summary>
        public void addAuxDataFromFile(string filePath)
        {
            IPropertyMap deviceinfo = new PropertyMap();
            try
            {
                SSTUtils.ReadJSON(filePath, deviceinfo);

                try
                {
                    LastSuccessfulSync = deviceinfo.CanGetDate("LastSuccessfulSync") ? deviceinfo.GetDate("LastSuccessfulSync") : DateTimeOffset.Parse("1970-01-01T00:00:00Z");
                }
                catch (Exception ex)
                {
                    FCProCore.Logger.Error(ex.Message.ToString());
                    LastSuccessfulSync = DateTimeOffset.Parse("1970-01-01T00:00:00Z");
                }
                LatestFirmwareDeployTime = deviceinfo.CanGetString("LatestFirmwareDeployTime") ? deviceinfo.GetString("LatestFirmwareDeployTime") : "0";
                ImportDirPath = deviceinfo.CanGetString("ImportDirPath") ? deviceinfo.GetString("ImportDirPath") : "";
                // As in readFromFile, the import path is applied first, so SyncDirPath ends up
                // derived from both values just read.
                BaseDirPath = deviceinfo.CanGetString("BaseDirPath") ? deviceinfo.GetString("BaseDirPath") : "";
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error(ex.Message.ToString());
            }
        }
    }
}
