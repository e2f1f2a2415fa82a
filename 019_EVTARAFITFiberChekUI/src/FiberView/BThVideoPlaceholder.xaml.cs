/*
 * Empty user control that holds a spot in the fiber view layout and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
    public partial class BThVideoPlaceholder : UserControl
    {
        public BThVideoPlaceholder()
        {
            InitializeComponent();
        }
    }
}
