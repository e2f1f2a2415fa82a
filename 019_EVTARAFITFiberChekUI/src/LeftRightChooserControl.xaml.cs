/*
 * Code-behind for a user control defined in XAML; the constructor only loads that markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using MC = System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for LeftRightChooserControl.xaml
    /// </summary>
    public partial class LeftRightChooserControl : UserControl
    {
        public LeftRightChooserControl()
        {
            InitializeComponent();
        }
    }
}
