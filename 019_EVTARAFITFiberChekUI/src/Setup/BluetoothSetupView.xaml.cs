/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Interaction logic for BluetoothSetupView.xaml
    /// </summary>
    public partial class BluetoothSetupView : UserControl
    {
        public BluetoothSetupView() {
            InitializeComponent();
        }
    }
}
