using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    /// <summary>
    /// Runs one device firmware update: download, language packs, update and factory reset.
    /// </summary>
    public interface IFirmwareUpdateSetup : INotifyPropertyChanged
    {
        /// <summary>
        /// Version currently on the device.
        /// </summary>
        Version DeviceVersion { get; }

        /// <summary>
        /// Version of the local package; compared with DeviceVersion.
        /// </summary>
        Version AvailableVersion { get; }

        /// <summary>
        /// Set to true if <see cref="AvailableVersion" /> is greater than <see cref="DeviceVersion" />.
        /// </summary>
        bool CanUpdateFirmware { get; }

        /// <summary>
        /// The firmware family this manager is managing.
        /// </summary>
        FirmwareFamily FirmwareFamily { get; }

        /// <summary>
        /// Gets a value indicating whether this firmware package needs downloaded.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [needs download]; otherwise, <c>false</c>.
        /// </value>
        bool NeedsDownload { get; }

        /// <summary>
        /// Progress is reported through DownloadProgress.
        /// </summary>
        void BeginDownload();

        void CancelDownload();

        /// <summary>
        /// Represents the progress of downloading the current .firmware package.
        /// </summary>
        event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        /// <summary>
        /// Gets a value indicating whether this this device has language packs.
        /// </summary>
        bool HasLanguagePacks { get; }

        /// <summary>
        /// Gets a value indicating whether this update device supports selection of language packs.
        /// </summary>
        bool SupportsLanguagePackSelection { get; }

        /// <summary>
        /// LanguageSelections available for selection.  Modifies <see cref="NeedsDownload"/>.
        /// </summary>
        ReadOnlyCollection<ItemSelection<CultureInfo>> LanguageSelections { get; }

        /// <summary>
        /// Estimated time the update will take, shown to the user.
        /// </summary>
        double EstimatedUpdateTime { get; }

        /// <summary>
        /// Progress and the final result are reported through UpdateProgress.
        /// </summary>
        void BeginUpdate();

        /// <summary>
        /// Only has effect when SupportsCancelUpdate is true.
        /// </summary>
        void CancelUpdate();

        bool SupportsCancelUpdate { get; }

        /// <summary>
        /// Released on Completed
        /// </summary>
        event EventHandler<FirmwareUpdateProgressEventArgs> UpdateProgress;

        /// <summary>
        /// Gets the connection type of the hub. i.e. Serial0, XenDevice, etc.
        /// </summary>
        ConnectionType GetConnectionType();

        /// <summary>
        /// Version that a factory reset would install.
        /// </summary>
        Version FactoryResetVersion { get; }

        bool SupportsFactoryReset { get; }

        /// <summary>
        /// The factory reset package has to be downloaded before BeginFactoryReset.
        /// </summary>
        bool NeedsDownloadFRPackage { get; }

        void BeginDownloadFRPackage();

        /// <summary>
        /// Progress is reported through FactoryResetProgress.
        /// </summary>
        void BeginFactoryReset();

        event EventHandler<FirmwareUpdateProgressEventArgs> FactoryResetProgress;

        /// <summary>
        /// Called by the wizard itself when finished for disposing resources and raising Closed.
        /// </summary>
        void Close();

        /// <summary>
        /// Released when finished.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Released when the device is disconnected. The event argument Handled (default False), 
        /// will ALWAYS come back as False. So this should be treated as a one way (from handler to
        /// subscriber). This only means that the subscriber is aware, NOT that it has handled it. 
        /// Whether the event is fully "handled" or not needs to be tracked by the subscriber, if applicable.
        /// </summary>
        event HandledEventHandler DeviceDisconnected;
    }
}
