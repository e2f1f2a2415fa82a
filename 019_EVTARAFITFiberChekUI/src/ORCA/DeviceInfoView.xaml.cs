/*
 * Code-behind for the device information view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI.ORCA
{
    public partial class DeviceInfoView : UserControl
    {
        #region constructor
        public DeviceInfoView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
