/*
 * Code-behind for the general setup page; it adds no logic of its own and only loads the layout
 * defined in its XAML.
 */
using System.Windows.Controls;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.UI.Setup;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.ORCA
{
    /// <summary>
    /// Interaction logic for ENIGeneralSetupView.xaml
    /// </summary>
    public partial class ENIGeneralSetupView : UserControl
    {
        #region constructor
        public ENIGeneralSetupView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
