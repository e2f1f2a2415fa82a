using EVTARA.FIT.Devices.Firmware;
using System;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    /// <summary>
    /// An interface that provides access to firmware catalogs on the local FC Pro
    /// filesystem. All file access is done on the UI thread.
    /// </summary>
    public interface IFirmwareCatalog
    {
        /// <summary>
        /// Description of the newest local package for the family.
        /// </summary>
        IFirmwarePackageInfo GetPackageInfo(FirmwareFamily family);

        /// <summary>
        /// Latest FirmwarePackage for the requested FirmwareFamily, null
        /// if not found.
        /// </summary>
        /// <param name="family"></param>
        /// <returns></returns>
        IFirmwarePackage GetPackage(FirmwareFamily family);

        /// <summary>
        /// Loads the package that matches the given description.
        /// </summary>
        IFirmwarePackage GetPackage(IFirmwarePackageInfo packageInfo);

        /// <summary>
        /// Gets a list of all package descriptions for a particular FirmwareFamily.
        /// Empty list of the requested family isn't dound.
        /// </summary>
        /// <param name="family"></param>
        /// <returns></returns>
        IFirmwarePackageInfo[] GetPackageInfos(FirmwareFamily family);

        /// <summary>
        /// Raised when the catalog has been read again from disk, so cached package infos may be
        /// out of date.
        /// </summary>
        event EventHandler Reloaded;
    }
}
