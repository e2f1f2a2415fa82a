/*
 * Code-behind for a WPF setup page whose only logic sends a list-item double-click to the bound
 * model's EditPCItem command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.DotNetCommons;


namespace EVTARA.FIT.FiberChek.UI.ENI
{
    /// <summary>
    /// Interaction logic for ORLWavelengthTablesPCSetupPage.xaml
    /// </summary>
    public partial class ORLWavelengthTablesPCSetupPage : UserControl
    {
        public ORLWavelengthTablesPCSetupPage()
        {
            this.InitializeComponent();
        }
        private void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If the DataContext does not implement IORLWavelengthTablesPCSetup, the cast gives
            // null and the double-click is ignored.
            IORLWavelengthTablesPCSetup model = this.DataContext as IORLWavelengthTablesPCSetup;
            if (model != null)
            {
                model.EditPCItem.Execute();
            }
        }
    }
}
