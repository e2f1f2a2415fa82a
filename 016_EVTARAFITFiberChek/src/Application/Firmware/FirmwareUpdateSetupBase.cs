/*
 * Provides the shared base for a firmware setup group. Subclasses supply the device version,
 * available version, update eligibility, firmware family, connection type and the background
 * update and factory-reset work. This class caches those values, looks up package infos in the
 * master catalog and queues downloads through ThreadPoolHelper. Package infos are loaded by
 * Initialize and loaded again whenever the master catalog raises Reloaded; that subscription is
 * made in the constructor and removed in DoDispose. Progress for downloads, updates and factory
 * resets is reported through events raised from the queued work. A device disconnection becomes a
 * DeviceDisconnected event, and the event's Handled flag is returned as the answer.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    public abstract class FirmwareUpdateSetupBase : SetupGroup, IFirmwareUpdateSetup, INotifyPropertyChanged, IDeviceDisconnectedHandler
    {
        /// <summary>
        /// Cached family; Undefined means it has not been resolved yet, so the FirmwareFamily
        /// getter asks GetFirmwareFamily.
        /// </summary>
        private FirmwareFamily _firmwareFamily;

        /// <summary>
        /// A null value means the version has not been fetched yet; the public getters fill these
        /// lazily from the abstract hooks.
        /// </summary>
        private Version _deviceVersion;
        private Version _availableVersion;
        private bool _canUpdateFirmware;

        protected IFirmwareCatalogManager _catalogMgr;
        protected IFirmwarePackageInfo _firmwarePackageInfo;
        protected IFactoryResetPackageInfo _factoryResetPackageInfo;
        protected IMessageBoxService _msgBoxSvc;
        protected INotificationService _noteSvc;

        protected bool _handleDisconnection;
        /// <summary>
        /// Set to true by OnDeviceDisconnectedOverride and never cleared in this class, so
        /// subclasses can check it from their background work.
        /// </summary>
        protected bool _deviceDisconnected;

        #region Constructor/Initialization Methods

        /// <summary>
        /// Initialize calls these hooks, and the lazy getters call them again whenever their cache
        /// is still null or Undefined.
        /// </summary>
        protected abstract Version GetDeviceVersion();
        protected abstract Version GetAvailableVersion();
        protected abstract bool GetCanUpdateFirmware();
        protected abstract FirmwareFamily GetFirmwareFamily();

        /// <summary>
        /// The Reloaded subscription keeps this instance referenced by the catalog until DoDispose
        /// removes it.
        /// </summary>
        protected FirmwareUpdateSetupBase(IFirmwareCatalogManager catalogMgr, IMessageBoxService msgBoxSvc, INotificationService noteSvc,
            IEventScope eventScope, ILoggerFactory loggerFactory)
            : base((LocalizedString)"Firmware", eventScope, loggerFactory,
                EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _catalogMgr = catalogMgr;
            _msgBoxSvc = msgBoxSvc;
            _noteSvc = noteSvc;

            _catalogMgr.MasterCatalog.Reloaded += masterCatalog_Reloaded;
        }

        /// <summary>
        /// This runs only when a subclass calls it, so any subclass state read by the abstract
        /// getters must be set first. LoadPackageInfos comes first because it resolves
        /// FirmwareFamily, and the getters may depend on the package infos it loads.
        /// </summary>
        protected void Initialize()
        {
            LoadPackageInfos();

            // These go through the protected setters, so bound views get change notifications when
            // the values differ from the cached ones.
            DeviceVersion = GetDeviceVersion();
            AvailableVersion = GetAvailableVersion();
            CanUpdateFirmware = GetCanUpdateFirmware();
        }

        private void masterCatalog_Reloaded(object sender, EventArgs e)
        {
            LoadPackageInfos();
        }

        private void LoadPackageInfos()
        {
            // The factory-reset package is the first package info of this family that implements
            // IFactoryResetPackageInfo, or null if there is none.
            _firmwarePackageInfo = _catalogMgr.MasterCatalog.GetPackageInfo(FirmwareFamily);
            _factoryResetPackageInfo = _catalogMgr.MasterCatalog.GetPackageInfos(FirmwareFamily).OfType<IFactoryResetPackageInfo>().FirstOrDefault();
        }

        public override void CommitChanges()
        {
        }

        #endregion

        #region IFirmwareUpdateSetup Members

        public Version DeviceVersion
        {
            get
            {
                if (_deviceVersion == null)
                {
                    _deviceVersion = GetDeviceVersion();
                }
                return _deviceVersion;
            }
            protected set
            {
                // System.Version overloads !=, so this is a value comparison: assigning an equal
                // version raises no notification.
                if (_deviceVersion != value)
                {
                    _deviceVersion = value;
                    NotifyPropertyChanged("DeviceVersion");
                }
            }
        }

        public Version AvailableVersion
        {
            get
            {
                if (_availableVersion == null)
                {
                    _availableVersion = GetAvailableVersion();
                }
                return _availableVersion;
            }
            protected set
            {
                if (_availableVersion != value)
                {
                    _availableVersion = value;
                    NotifyPropertyChanged("AvailableVersion");
                }
            }
        }

        public bool CanUpdateFirmware
        {
            get { return _canUpdateFirmware; }
            protected set
            {
                if (_canUpdateFirmware != value)
                {
                    _canUpdateFirmware = value;
                    NotifyPropertyChanged("CanUpdateFirmware");
                }
            }
        }

        public FirmwareFamily FirmwareFamily
        {
            get
            {
                // If a subclass returns Undefined, the hook is called again on every access.
                if (_firmwareFamily == FirmwareFamily.Undefined)
                {
                    _firmwareFamily = GetFirmwareFamily();
                }
                return _firmwareFamily;
            }
        }

        public IFirmwarePackageInfo FirmwarePackageInfo
        {
            get
            {
                // Only the firmware package is loaded lazily here; the factory-reset package is
                // loaded only by LoadPackageInfos.
                if (_firmwarePackageInfo == null)
                {
                    _firmwarePackageInfo = _catalogMgr.MasterCatalog.GetPackageInfo(FirmwareFamily);
                }
                return _firmwarePackageInfo;
            }
        }

        public bool NeedsDownload
        {
            get
            {
                // Reads the field rather than FirmwarePackageInfo, so this stays false until the
                // package infos have been loaded.
                return _firmwarePackageInfo != null && _firmwarePackageInfo.NeedsDownload;
            }
        }

        public void BeginDownload()
        {
            if (NeedsDownload)
            {
                // When no download is needed, nothing is queued and no progress event is raised.
                ThreadPoolHelper.Enqueue(DownloadBackground);
            }
        }

        public void CancelDownload()
        {
            _catalogMgr.CancelDownload();
        }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        /// <summary>
        /// Sends Started with no fraction, then Running for each fraction the catalog manager
        /// reports, and finally Finished with fraction 1 and the catalog's result.
        /// </summary>
        private void DownloadBackground()
        {
            RaiseDownloadProgressEvent(DownloadState.Started, null, DownloadResult.Unknown);

            DownloadResult result = _catalogMgr.DownloadPackage(FirmwareFamily, d =>
                RaiseDownloadProgressEvent(DownloadState.Running, d, DownloadResult.Unknown));

            RaiseDownloadProgressEvent(DownloadState.Finished, 1, result);
        }

        protected void RaiseDownloadProgressEvent(DownloadState state, double? fractionComplete, DownloadResult result)
        {
            if (DownloadProgress != null)
            {
                DownloadProgress(this, new DownloadProgressEventArgs(state, fractionComplete, result));
            }
        }

        #endregion

        #region Language Pack Members

        public bool HasLanguagePacks { get; protected set; }

        public bool SupportsLanguagePackSelection { get; protected set; }

        public ReadOnlyCollection<ItemSelection<System.Globalization.CultureInfo>> LanguageSelections { get; protected set; }

        #endregion

        #region Update Members

        public abstract ConnectionType GetConnectionType();

        public double EstimatedUpdateTime { get; protected set; }

        public void BeginUpdate()
        {
            if (CanUpdateFirmware)
            {
                ThreadPoolHelper.Enqueue(UpdateFirmwareBackground);
            }
        }

        public virtual void CancelUpdate()
        {
        }

        public bool SupportsCancelUpdate { get; protected set; }

        public event EventHandler<FirmwareUpdateProgressEventArgs> UpdateProgress;

        protected abstract void UpdateFirmwareBackground();

        /// <summary>
        /// Does nothing when there are no subscribers; subclasses call this from
        /// UpdateFirmwareBackground to report progress.
        /// </summary>
        protected void RaiseUpdateProgressEvent(FirmwareUpdateState state, double? fractionComplete, FirmwareUpdateResult result)
        {
            if (UpdateProgress != null)
            {
                UpdateProgress(this, new FirmwareUpdateProgressEventArgs(state, fractionComplete, result));
            }
        }

        /// <summary>
        /// The statusText given here is shown by the wizard in place of its own success or failure
        /// message.
        /// </summary>
        protected void RaiseUpdateProgressEvent(FirmwareUpdateState state, double? fractionComplete, FirmwareUpdateResult result, string statusText)
        {
            if (UpdateProgress != null)
            {
                UpdateProgress(this, new FirmwareUpdateProgressEventArgs(state, fractionComplete, result, statusText));
            }
        }

        #endregion

        #region Factory Reset Members

        public Version FactoryResetVersion { get; protected set; }

        public bool SupportsFactoryReset { get; protected set; }

        public bool NeedsDownloadFRPackage
        {
            // The cast reaches NeedsDownload through IFirmwarePackageInfo.
            get { return _factoryResetPackageInfo != null && ((IFirmwarePackageInfo)_factoryResetPackageInfo).NeedsDownload; }
        }

        public void BeginDownloadFRPackage()
        {
            if (NeedsDownloadFRPackage)
            {
                ThreadPoolHelper.Enqueue(DownloadFRPackageBackground);
            }
        }

        private void DownloadFRPackageBackground()
        {
            // Factory-reset package downloads reuse the DownloadProgress event, so subscribers
            // receive the same state sequence as for the firmware package.
            RaiseDownloadProgressEvent(DownloadState.Started, null, DownloadResult.Unknown);

            DownloadResult result = _catalogMgr.DownloadPackage((IFirmwarePackageInfo)_factoryResetPackageInfo, d =>
                RaiseDownloadProgressEvent(DownloadState.Running, d, DownloadResult.Unknown));

            RaiseDownloadProgressEvent(DownloadState.Finished, 1, result);
        }

        public void BeginFactoryReset()
        {
            // This is gated only on SupportsFactoryReset, not on whether the factory-reset package
            // still needs downloading.
            if (SupportsFactoryReset)
            {
                ThreadPoolHelper.Enqueue(FactoryResetBackground);
            }
        }

        public event EventHandler<FirmwareUpdateProgressEventArgs> FactoryResetProgress;

        protected abstract void FactoryResetBackground();

        protected void RaiseFactoryResetProgressEvent(FirmwareUpdateState state, double? fractionComplete, FirmwareUpdateResult result, string statusText)
        {
            if (FactoryResetProgress != null)
            {
                FactoryResetProgress(this, new FirmwareUpdateProgressEventArgs(state, fractionComplete, result, statusText));
            }
        }

        #endregion

        #region IGroupEditor Implementation

        /// <summary>
        /// With a parent, closing is delegated to the parent's Close command. Without one, Closed
        /// is raised directly, because no final close will follow.
        /// </summary>
        void IFirmwareUpdateSetup.Close()
        {
            if (Parent != null)
            {                
                Parent.Close.ExecuteNow(false);
            }
            else
            {
                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler Closed;

        public event HandledEventHandler DeviceDisconnected;

        /// <summary>
        /// Closed is raised after the base class finishes its final close.
        /// </summary>
        public override void DoFinalClose(bool changesCommitted)
        {
            base.DoFinalClose(changesCommitted);

            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        protected override void DoDispose()
        {
            // This undoes the constructor's subscription so that later catalog reloads no longer
            // reach a disposed instance.
            _catalogMgr.MasterCatalog.Reloaded -= masterCatalog_Reloaded;
        }

        #endregion

        #region IDeviceDisconnectedHandler Implementation

        bool IDeviceDisconnectedHandler.OnDeviceDisconnected()
        {
            return OnDeviceDisconnectedOverride();
        }

        /// <summary>
        /// Handled stays false when no one subscribes; the wizard sets it to true once an update
        /// has started.
        /// </summary>
        protected virtual bool OnDeviceDisconnectedOverride()
        {
            _deviceDisconnected = true;
            HandledEventArgs e = new HandledEventArgs();
            if (DeviceDisconnected != null)
            {
                DeviceDisconnected(this, e);
            }
            return e.Handled;
        }

        #endregion
    }
}
