/*
 * Selector whose static constructor makes WPF look up its default style by the SimpleSelector
 * type.
 */
using System.Windows.Controls.Primitives;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI
{
    public class SimpleSelector : Selector
    {
        static SimpleSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleSelector), new FrameworkPropertyMetadata(typeof(SimpleSelector)));
        }
     }
}
