/*
 * Describes a syncable device: its identity, hardware and firmware details, the user linked to it,
 * when it last synced, and its import, base and sync directories. The two file methods store this
 * data in a file and load it back.
 */
using System;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncDevice
    {
        string Model { get; set; }
        string SerialNo { get; set; }
        string UniqueID { get; set; }
        string LicenseKey { get; set; }
        string MacAddress { get; set; }
        Version FirmwareVersion { get; set; }
        string HardwareAssembly { get; set; }
        string HardwareVersion { get; set; }
        string ManufacturingDate { get; set; }
        string CalibrationDate { get; set; }
        UserInfo UserInfo { get; set; }
        DateTimeOffset LastSuccessfulSync { get; set; }
        string LatestFirmwareDeployTime { get; set; }
        string ImportDirPath { get; set; }
        string BaseDirPath { get; set; }
        string SyncDirPath { get; set; }

        void writeToFile();
        /// <summary>
        /// Fills this instance from the file at filePath, the counterpart of writeToFile.
        /// </summary>
        void readFromFile(string filePath);
    }
}
