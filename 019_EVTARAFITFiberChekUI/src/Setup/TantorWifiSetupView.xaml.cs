using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Interaction logic for TantorWifiSetupView.xaml
    /// </summary>
    public partial class TantorWifiSetupView : UserControl
    {
        /// <summary>
        /// This view has no code-behind logic, and its lists are defined entirely in XAML.
        /// </summary>
        public TantorWifiSetupView() {
            InitializeComponent();
        }
    }
}
