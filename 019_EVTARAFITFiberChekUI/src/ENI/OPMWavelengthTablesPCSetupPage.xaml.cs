/*
 * A user control whose list items, when double-clicked, run the EditPCItem command of a
 * DataContext implementing IOPMWavelengthTablesPCSetup. With any other DataContext the click is
 * ignored.
 */
using EVTARA.FIT.FiberChek.Application.ENI;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    public partial class OPMWavelengthTablesPCSetupPage : UserControl
    {
        public OPMWavelengthTablesPCSetupPage()
        {
            InitializeComponent();
        }

        private void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as IOPMWavelengthTablesPCSetup;
            if (vm != null)
            {
                vm.EditPCItem.Execute();
            }
        }
    }
}
