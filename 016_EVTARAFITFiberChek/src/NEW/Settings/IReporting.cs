/*
 * Report settings: layout, format, what to show after archiving, when to report, the output
 * folder, and switches for extra content. On top of setting-changed notices, the node also raises
 * PropertyChanged, so UI bindings can follow changes directly.
 */
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface IReporting : INotifySettingChanged, ITreeSettingsNode, System.ComponentModel.INotifyPropertyChanged
    {
        ReportLayout Layout { get; set; }

        ReportFormat Format { get; set; }

        ReportDisplay DisplayAfterArchive { get; set; }

        ReportingMethod Method { get; set; }
 
        string Folder { get; set; }

        bool SaveSupportFiles { get; set; }

        bool EnableScratchView { get; set; }

        bool LinkOPMWithReport { get; set; }

        bool PasswordProtectPDF { get; set; }

        bool AutoIncrementFiberID { get; set; }

        bool GenerateDetailedReports { get; set; }

        bool MergeDetailsToOneDoc { get; set; }

        /// <summary>
        /// Whether to include the filter % > region info on endface profile charts.
        /// </summary>
        bool IncludeProfileCriteria { get; set; }

        bool EnableEldeLorXml { get; set; }

        bool IncludeConnectorImage { get; set; }
    }
    
    /// <summary>
    /// Values have no numbers set, so they count up from Manual = 0. Inserting a value shifts the
    /// number of every later value.
    /// </summary>
    public enum ReportingMethod
    {
        Manual,
        QuickSave,
        Auto,
        AutoIfPass,
        Never,
        Fail,
        AlmeTra,
    }

    /// <summary>
    /// FCPro is 0, the default. The rest count up in declaration order.
    /// </summary>
    public enum ReportDisplay
    {
        FCPro,
        IE,
        DefaultBrowser,
        None,
        New,
    }
}
