/*
 * Describes the tree of persisted UI settings: a root node holding window placement, inspection
 * view panel widths, the selected software setup group, and flat values such as the UI culture,
 * print settings, file filter index, recent files and global scaling. Every node raises both
 * property and setting change notifications and is a tree settings node.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    // Abstract node types

    public interface IFCProUISettings : INotifyPropertyChanged, INotifySettingChanged, ITreeSettingsNode
    {
        IWindow Window { get; }

        IInspectionView InspectionView { get; }

        ISoftwareSetup SoftwareSetup { get; }


        int OpenFileFilterIndex { get; set; }


        string PrintSettings { get; set; }

        /// <summary>
        /// An empty value means the PC default language; CultureInfoExCollection and
        /// LanguageSetupBase write and read it that way.
        /// </summary>
        string Culture { get; set; }

        ObservableCollection<string> RecentFiles { get; }

        //user defined scaling. every UI element must multiply its actual size  
        //by this value
        double GlobalUIScaling { get; set; }
    }

    public interface IInspectionView : INotifyPropertyChanged, INotifySettingChanged, ITreeSettingsNode
    {
        double LeftPanelWidth { get; set; }

        double CalibrationTileWidth { get; set; }

        double ProfileTileWidth { get; set; }

        double ConnectorTileWidth { get; set; }

    }

    public interface ISoftwareSetup : INotifyPropertyChanged, INotifySettingChanged, ITreeSettingsNode
    {
        string SelectedGroupName { get; set; }

    }

    //============leaves========================================

    public interface IWindow : INotifyPropertyChanged, INotifySettingChanged, ITreeSettingsNode
    {
        double Top { get; set; }
        double Left { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        bool IsMaximized { get; set; }
    }
}
