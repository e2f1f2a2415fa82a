/*
 * Lets a setup screen download firmware packages and edit the automatic firmware-check option.
 * DownloadPackage hands the work to ThreadPoolHelper.Enqueue. The worker raises DownloadStarted,
 * then re-raises each progress value from the catalog manager as DownloadProgressChanged, then
 * raises DownloadCompleted with the result. For three failure results it also shows a warning box.
 * The auto-check flag is edited on a local copy and reaches the app settings only through
 * CommitChanges.
 */
using System;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Devices.Firmware;
using System.Collections.ObjectModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    public class FirmwareCatalogSetup : SetupGroup
    {
        private IFirmwareCatalogManager _catalogManager;
        private IMessageBoxService _msgBoxSvc;
        private IFCProAppSettings _appSettings;
        /// <summary>
        /// Pending value of the auto-check setting: read from settings once in the constructor and
        /// written back only by CommitChanges, so edits that are never committed leave the settings
        /// unchanged.
        /// </summary>
        private bool _autoCheckForUpdates;

		public event EventHandler DownloadStarted;
		public event EventHandler45<DownloadResult> DownloadCompleted;
        public event EventHandler45<double> DownloadProgressChanged;

        public FirmwareCatalogSetup(IFirmwareCatalogManager catalogMgr, IMessageBoxService msgBoxSvc, 
            IFCProAppSettings appSettings, IEventScope eventSvc, ILoggerFactory loggerFactory)
            : base(new LocalizedString("Firmware"),
                eventSvc, loggerFactory,
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed))
        {
            _catalogManager = catalogMgr;
            _msgBoxSvc = msgBoxSvc;
            _appSettings = appSettings;

            _autoCheckForUpdates = _appSettings.AutoCheckForFWDownloads;
        }

        public ReadOnlyCollection<IFirmwarePackageUpdateInfo> PackageUpdateInfos
        {
            get { return _catalogManager.PackageUpdateInfos; }
        }

        public void DownloadPackage(FirmwareFamily family)
        {
            // The call returns without waiting for DoDownloadPackage, so the three download events
            // are raised wherever ThreadPoolHelper runs the queued work, not on the caller's
            // thread.
            ThreadPoolHelper.Enqueue(() => DoDownloadPackage(family));
        }

        private void DoDownloadPackage(FirmwareFamily family)
        {
            RaiseDownloadStarted();
            // RaiseDownloadProgressChanged is passed as the progress callback, so each value the
            // manager reports reaches DownloadProgressChanged subscribers.
            var result = _catalogManager.DownloadPackage(family, RaiseDownloadProgressChanged);
            Logger.Debug("DownloadResult: {0}", result);
            // DownloadCompleted fires before any warning box is shown, so listeners get the result
            // even for failures that also produce a message.
            RaiseDownloadCompleted(result);

            string msg = null;

            // Only these three results get a localized warning; any other result leaves msg null
            // and shows nothing.
            switch(result)
            {
                case DownloadResult.DeviceNotVersionCompatible:
                case DownloadResult.InternetDownloadFailed:
                case DownloadResult.InternetNotAvailable:
                    msg = result.Localize();
                    break;
                default:
                    msg = null;
                    break;
            }

            if (msg != null)
                _msgBoxSvc.Show(msg, "", MessageBoxResponse.OK, MessageBoxType.Warning);

        }

        public void CancelDownload()
        {
            _catalogManager.CancelDownload();
        }

        public bool AutoCheckForUpdates
        {
            get { return _autoCheckForUpdates; }
            set
            {
                // Assigning the current value does nothing, so PropertyChanged is raised only on a
                // real change.
                if (_autoCheckForUpdates != value)
                {
                    _autoCheckForUpdates = value;
                    NotifyPropertyChanged("AutoCheckForUpdates");
                }
            }
        }

        public override void CommitChanges()
        {
            _appSettings.AutoCheckForFWDownloads = _autoCheckForUpdates;
        }

        private void RaiseDownloadStarted()
        {
            // With no subscribers the event is skipped; the same null check guards the other two
            // raise helpers.
            if (DownloadStarted != null)
                DownloadStarted(this, EventArgs.Empty);
        }

        private void RaiseDownloadCompleted(DownloadResult result)
        {
            if (DownloadCompleted != null)
                DownloadCompleted(this, result);
        }

        private void RaiseDownloadProgressChanged(double progress)
        {
            if (DownloadProgressChanged != null)
                DownloadProgressChanged(this, progress);
        }
    }
}
