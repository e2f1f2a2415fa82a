/*
 * Code-behind for the device user info setup page; it adds no logic of its own and only loads the
 * layout defined in its XAML.
 */
using System.Windows.Controls;
using System.Windows;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.UI.Setup;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.ORCA
{
    /// <summary>
    /// Interaction logic for DeviceUserInfoSetupView.xaml
    /// </summary>
    public partial class DeviceUserInfoSetupView : UserControl
    {
        #region constructor
        public DeviceUserInfoSetupView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
