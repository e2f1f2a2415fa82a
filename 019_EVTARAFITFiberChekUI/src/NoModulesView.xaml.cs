/*
 * Code-behind for a view defined in XAML; the constructor only loads the markup and adds no logic.
 */
using EVTARA.FIT.DotNetCommons;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Application;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for NoModulesView.xaml
    /// </summary>
    public partial class NoModulesView : UserControl
    {
        public NoModulesView()
        {
            InitializeComponent();
        }
    }
}
