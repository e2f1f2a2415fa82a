/*
 * A user control whose list items, when double-clicked, run the EditPCItem command of a
 * DataContext implementing IOLTWavelengthTablesPCSetup. With any other DataContext, or none, the
 * click is ignored.
 */
using EVTARA.FIT.FiberChek.Application.ENI;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    public partial class OLTWavelengthTablesPCSetupPage : UserControl
    {
        public OLTWavelengthTablesPCSetupPage()
        {
            InitializeComponent();
        }

        private void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as IOLTWavelengthTablesPCSetup;
            if(vm != null)
            {
                vm.EditPCItem.Execute();
            }
        }
    }
}
