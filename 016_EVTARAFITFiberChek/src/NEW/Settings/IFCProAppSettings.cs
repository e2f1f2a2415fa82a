using System.Collections.Generic;
using System.Collections.ObjectModel;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.FiberChek.Microscopes;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    /// <summary>
    /// Root of the application settings tree. The child nodes are get-only; their values are
    /// changed through their own properties.
    /// </summary>
    public interface IFCProAppSettings : INotifySettingChanged, ITreeSettingsNode
    {
        string SchemaVersion { get; set; }
        IMicroscope Microscope { get; }
        IOPM OPM { get; }
        ISelections Selections { get; }
        IReporting Reporting { get; }
        
        /// <summary>
        /// Maps a key to the firmware version to skip.
        /// </summary>
        IDictionary<string, string> SkipFWUpgradeMap { get; }
        ObservableCollection<string> RegistredDeviceModules { get; }

        /// <summary>
        /// Whether the App should automatically check for updates to the software/UI.
        /// </summary>
        bool AutoCheckForSoftwareUpdates { get; set; }
        /// <summary>
        /// The version to skip notifying about.
        /// </summary>
        string SkipNotifySWUpdateVersion { get; set; }
        
        /// <summary>
        /// Auto check for downloads to device firmware
        /// </summary>
        bool AutoCheckForFWDownloads { get; set; }

        /// <summary>
        /// The file version to skip notifying about
        /// </summary>
        IDictionary<string, string> SkipNotifyFWDownloadMap { get; }

        /// <summary>
        /// Per-key flag for not showing the no pass/fail notice again.
        /// </summary>
        IDictionary<string, bool> SkipNotifyNoPassFailMap { get; }

        /// <summary>
        /// The latest update options on the BT probe - True_False, True_Auto, False_Auto, etc.
        /// </summary>
        ObservableCollection<string> BTUpdatedProbes { get; }

        /// <summary>
        /// The latest update options on the BT probe V2.2.1 - True_False, True_Auto, False_Auto, etc.
        /// </summary>
        ObservableCollection<string> BTUpdatedProbes_221 { get; }

        /// <summary>
        /// List of paired access points kept in settings.
        /// </summary>
        ObservableCollection<string> PairedTantorWAPs { get; }

        /// <summary>
        /// Upon logging into FCPro, plugging in a device will automatically switch to Import Tab.
        /// </summary>
        bool PrioritizeImportTab { get; set; }

        /// <summary>
        /// Server selection for sync.
        /// </summary>
        IStrataSync StrataSync { get; }
    }
}
