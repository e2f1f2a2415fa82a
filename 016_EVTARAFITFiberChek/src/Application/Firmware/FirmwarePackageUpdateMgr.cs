using System.Diagnostics.Contracts;
using System.Collections.Generic;
using System.Linq;
using System;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.NEW.Settings;
namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    public class FirmwarePackageUpdateMgr
    {
        private IFirmwareCatalogManager _catalogMgr;
        private IFCProAppSettings _appSettings;

        public FirmwarePackageUpdateMgr(IFirmwareCatalogManager catalogMgr, IFCProAppSettings appSettings)
        {
            _catalogMgr = catalogMgr;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Performs a check to determine if there is any firmware
        /// available that needs to be downloaded.  Then, it checks the user
        /// settings to determine if the user wants to be notified.  Finally, it could
        /// possibly display a dialog box notifying the user of any available updates.
        /// </summary>
        public void CheckForUpdates(Func<IFirmwarePackageUpdateDialog> dialogProvider)
        {
            _catalogMgr.CheckForUpdates();

            // Keyed by family, so ToDictionary throws if two packages that need downloading share
            // a family.
            var updates = _catalogMgr.PackageUpdateInfos.Where(p => p.NeedsDownload)
                .ToDictionary(p => p.Family);

            // Keys are copied to a list first because entries are removed inside the loop, and
            // removing from a dictionary while enumerating its keys throws.
            var families = updates.Keys.ToList();
            foreach (var family in families)
            {
                // A family with no stored skip version presumably yields a value that matches no
                // cloud version, so it stays in the list.
                var skipVersion = _appSettings.SkipNotifyFWDownloadMap.Get(family.ToString());
                // Check settings to determine if we should notify about availability of particular series of updates
                if (skipVersion == updates[family].CloudDisplayVersion)
                {
                    // User last said to skip, so remove from list to notify
                    updates.Remove(family);
                }
            }

            // No dialog is built or shown when every pending update was skipped or nothing needs
            // downloading.
            if (updates.Count > 0)
            {
                var dialog = dialogProvider();
                dialog.Updates = updates.Values.ToList();
                dialog.AutoCheckForUpdates = _appSettings.AutoCheckForFWDownloads;
                // Values are read from the dialog when it is dismissed, not captured now, so the
                // user's edits to skips and auto-check are what get saved.
                dialog.ShowDialog(() => DialogDismissed(dialog.Updates, dialog.AutoCheckForUpdates, dialog.ShouldDownloadNow));
            }
        }

        /// <summary>
        /// Stores the user's per-family skip choices and the auto-check setting, then reports the
        /// dialog outcome for usage statistics.
        /// </summary>
        private void DialogDismissed(IList<IFirmwarePackageUpdateInfo> updates, bool autoCheckForUpdates, bool shouldDownloadNow)
        {
            var skip = updates.Where(u => u.Skip);
            foreach (var u in skip)
            {
                // Overwrites any earlier skipped version for the family, so only the latest
                // skipped version is remembered.
                _appSettings.SkipNotifyFWDownloadMap[u.Family.ToString()] = u.CloudDisplayVersion;
            }
            _appSettings.AutoCheckForFWDownloads = autoCheckForUpdates;

            // Statistics reporting is best effort; any failure is swallowed so it cannot undo the
            // settings already saved above.
            try
            {
                // Log "New FW Version Download alert" properties
                var customProps = new Dictionary<string, string>();
                foreach (var update in updates)
                {
                    // Keys are built from the family's numeric value, e.g. family 3 gives "3-v0",
                    // "3-v1" and "3-skip".
                    var prefix = (int)update.Family + "-";
                    customProps.Add(prefix + "v0", update.LocalDisplayVersion);
                    customProps.Add(prefix + "v1", update.CloudDisplayVersion);
                    customProps.Add(prefix + "skip", update.Skip ? "1" : "0");
                }
                customProps.Add("download", shouldDownloadNow ? "1" : "0");
                customProps.Add("autoCheck", autoCheckForUpdates ? "1" : "0");
                ActivityMonitor.Instance.TrackEvent(
                    "Other",
                    "New Firmware Download Notification",
                    customProps,
                    false);
            }
            catch
            {
            }
        }
    }
}
