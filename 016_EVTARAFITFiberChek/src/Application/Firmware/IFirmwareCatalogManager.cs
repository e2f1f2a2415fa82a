/*
 * Manages firmware catalogs. MasterCatalog gives package lookup, PackageUpdateInfos lists the
 * update status of each package, and DownloadPackage fetches a package by family or by package
 * info. DownloadPackage reports progress through a double callback and returns a DownloadResult.
 * CancelDownload and CheckForUpdates are the other entry points.
 */
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons;
using System;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    /// <summary>
    /// An interface that manages local and Cloud-based <see cref="IFirmwareCatalog"/>.
    /// </summary>
    public interface IFirmwareCatalogManager
    {
        IFirmwareCatalog MasterCatalog { get; }

        ReadOnlyCollection<IFirmwarePackageUpdateInfo> PackageUpdateInfos { get; }

        DownloadResult DownloadPackage(FirmwareFamily family, Action<double> progressCallback);

        DownloadResult DownloadPackage(IFirmwarePackageInfo packageInfo, Action<double> progressCallback);

        void CancelDownload();

        void CheckForUpdates();
    }
}
