using EVTARA.FIT.Applications.Events;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Notes:
    /// ========================================
    /// 1) A key pattern on WPF
    ///    a) This interface models the per window model for tabs
    ///    b) The whole point is too allow binding to the list of available tabs.
    ///       this could have just been a regular ViewModel interface if not for the fact
    ///       that the boolean property doesn't work as a target for:
    ///         <IsSelected>{Binding TestTabSelected, Mode=TwoWay}</IsSelected>
    /// 2) Note that ITabsViewModelImpl and IGlobalTabs separates the
    ///    regular context/global domain from the window specific domain.
    /// </summary>
    public interface ITabsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the selected tab.
        /// </summary>
        TabView SelectedTab { get; set; }

        /// <summary>
        /// Gets the selected tab changed.
        /// </summary>
        IEvent<TabView> SelectedTabChanged { get; }
    }

    //Note: I need this for the enum to be discoverable by Visual Studio.
    public enum TabView
    {
        /// <summary>
        /// None means no tab is selected.
        /// </summary>
        None,
        Inspection,
        /// <summary>
        /// Tab for optical power meter readings.
        /// </summary>
        OPM,
        Import
    }
}
