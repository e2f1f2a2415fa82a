/*
 * The code-behind only loads the control's markup in its constructor and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    /// <summary>
    /// Interaction logic for PONThresholdSetEditTable.xaml
    /// </summary>
    public partial class PONThresholdSetEditTable : UserControl
    {
        public PONThresholdSetEditTable()
        {
            InitializeComponent();
        }
    }
}
