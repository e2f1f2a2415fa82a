/*
 * Code-behind for a WPF setup page. It labels the table editor's columns with localized headers
 * and units, and turns a double-click on a list item into the bound setup model's edit command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.DotNetCommons;


namespace EVTARA.FIT.FiberChek.UI.ENI
{
    /// <summary>
    /// Interaction logic for ORLWavelengthTablesDeviceSetupPage.xaml
    /// </summary>
    public partial class ORLWavelengthTablesDeviceSetupPage : UserControl
    {
        public ORLWavelengthTablesDeviceSetupPage()
        {
            this.InitializeComponent();
            tableEditor.WavelengthColumnHeader = "Wavelength".Localize() + " (nm)";
            tableEditor.LimitColumnHeader = "Limit".Localize() + " (dB)";
        }
        private void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The cast yields null when the DataContext is not an IORLWavelengthTablesPCSetup, and
            // the double-click then does nothing.
            IORLWavelengthTablesPCSetup model = this.DataContext as IORLWavelengthTablesPCSetup;
            if (model != null)
            {
                model.EditPCItem.Execute();
            }
        }
    }
}
