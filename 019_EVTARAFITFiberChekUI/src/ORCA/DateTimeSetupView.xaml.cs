using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.ORCA
{
    /// <summary>
    /// Interaction logic for DateTimeSetupView.xaml
    /// </summary>
    public partial class DateTimeSetupView : UserControl
    {
        /// <summary>
        /// Empty view; only InitializeComponent runs.
        /// </summary>
        public DateTimeSetupView()
        {
            InitializeComponent();
        }
    }
}
