/*
 * A user control for OPM device setup that gives the table editor localized wavelength, reference,
 * limit and visibility headers with units. Double-clicking a list item runs EditPCItem on an
 * IOPMWavelengthTablesPCSetup DataContext.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.ENI;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    public partial class OPMWavelengthTablesDeviceSetupPage : UserControl
    {
        public OPMWavelengthTablesDeviceSetupPage()
        {
            InitializeComponent();
            tableEditor.WavelengthColumnHeader = "Wavelength".Localize() + " (nm)";
            tableEditor.ReferenceColumnHeader = "Reference".Localize() + " (dBm)";
            tableEditor.LimitColumnHeader = "Limit".Localize() + " (dBm)";
            tableEditor.VisibilityColumnHeader = "Show".Localize();
        }

        private void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If the DataContext is null or of another type, the double-click has no effect.
            var vm = DataContext as IOPMWavelengthTablesPCSetup;
            if (vm != null)
            {
                vm.EditPCItem.Execute();
            }
        }
    }
}
