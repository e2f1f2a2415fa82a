/*
 * Hosts a device settings view whose code only loads its XAML and exposes DateTime.MaxValue as a
 * string formatted with the current culture, static so markup can read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Automation;

namespace EVTARA.FIT.FiberChek.UI.ORCA
{
    /// <summary>
    /// Interaction logic for DeviceSettingsView.xaml
    /// </summary>
    public partial class DeviceSettingsView : UserControl
    {
        public DeviceSettingsView()
        {
            this.InitializeComponent();
        }

        public static string DateTimeMaxValue
        {
            get { return DateTime.MaxValue.ToString(); }
        }
    }
}
