using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.Logging.Viewer
{
    /// <summary>
    /// Interaction logic for CellViewWindow.xaml
    /// </summary>
    public partial class CellViewWindow : Window
    {
        public CellViewWindow()
        {
            InitializeComponent();
        }
    }
}
