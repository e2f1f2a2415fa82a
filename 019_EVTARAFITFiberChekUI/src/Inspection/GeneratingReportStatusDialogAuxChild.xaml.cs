/*
 * Code-behind for a user control in the report-generation status dialog; its constructor only
 * loads the XAML content through InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for GeneratingReportStatusDialogAuxChild.xaml
    /// </summary>
    public partial class GeneratingReportStatusDialogAuxChild : UserControl
    {
        public GeneratingReportStatusDialogAuxChild()
        {
            InitializeComponent();
        }
    }
}
