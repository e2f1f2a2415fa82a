using System.ComponentModel;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Tells whether the code runs inside a XAML designer rather than in the program.
    /// </summary>
    public static class DesignerSupport
    {
        public static bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }
    }
}
