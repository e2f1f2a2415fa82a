/*
 * A user control that labels the shared table editor's wavelength, reference and limit columns
 * with localized text plus fixed units. Double-clicking a list item runs the view model's edit
 * command.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.ENI;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    public partial class OLTWavelengthTablesDeviceSetupPage : UserControl
    {
        public OLTWavelengthTablesDeviceSetupPage()
        {
            InitializeComponent();
            tableEditor.WavelengthColumnHeader = "Wavelength".Localize() + " (nm)";
            tableEditor.ReferenceColumnHeader = "Reference".Localize() + " (dBm)";
            tableEditor.LimitColumnHeader = "Limit".Localize() + " (dB)";
        }

        private void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If the DataContext is null or does not implement this interface, the double-click
            // does nothing.
            var vm = DataContext as IOLTWavelengthTablesPCSetup;
            if(vm != null)
            {
                vm.EditPCItem.Execute();
            }
        }
    }
}
