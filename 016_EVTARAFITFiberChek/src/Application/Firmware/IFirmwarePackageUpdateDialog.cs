using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    /// <summary>
    /// An interface to abstract showing a dialog about firmware updates.
    /// Dialog forcely centers on main window.
    /// </summary>
    public interface IFirmwarePackageUpdateDialog
    {
        /// <summary>
        /// Set before ShowDialog; entries whose Skip is set are not downloaded.
        /// </summary>
        IList<IFirmwarePackageUpdateInfo> Updates { get; set; }

        bool AutoCheckForUpdates { get; set; }

        /// <summary>
        /// Read once the dialog closes, to learn whether the user chose to download now.
        /// </summary>
        bool ShouldDownloadNow { get; set; }

        /// <summary>
        /// The callback runs when the dialog is dismissed.
        /// </summary>
        void ShowDialog(Action dismissedCallback);
    }
}
