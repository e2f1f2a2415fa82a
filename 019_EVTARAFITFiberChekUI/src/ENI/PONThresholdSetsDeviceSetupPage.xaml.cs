/*
 * Code-behind for a WPF page where double-clicking a list item runs the edit command of the page's
 * threshold-set setup data context.
 */
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.ENI;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Applications;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    public partial class PONThresholdSetsDeviceSetupPage
    {
        public PONThresholdSetsDeviceSetupPage()
        {
            InitializeComponent();
        }

        void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The as-cast gives null when the DataContext is missing or of another type, so the
            // double-click then does nothing.
            var setup = this.DataContext as FiberChek.Application.ENI.IPONThresholdSetsSetup;
            if (setup != null)
                setup.EditItem.Execute();
        }
    }
}
