/*
 * Code-behind for the USB settings user control; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for USBSettingsView.xaml
    /// </summary>
    public partial class USBSettingsView : UserControl
    {
        public USBSettingsView()
        {
            InitializeComponent();
        }
    }
}
