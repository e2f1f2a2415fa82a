using System.Windows;
using System.Windows.Data;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// The attached property Property names the bound property of an element whose binding its code refreshes by
    /// hand (<see cref="GetBinding"/>, then UpdateTarget), e.g. a combo box's one-way SelectedItem after its item
    /// collection changed.
    /// </summary>
    public static class PseudoBinder
    {
        public static readonly DependencyProperty PropertyProperty = DependencyProperty.RegisterAttached(
            "Property", typeof(DependencyProperty), typeof(PseudoBinder), new PropertyMetadata(null));

        public static DependencyProperty GetProperty(DependencyObject obj)
        {
            return (DependencyProperty)obj.GetValue(PropertyProperty);
        }

        public static void SetProperty(DependencyObject obj, DependencyProperty value)
        {
            obj.SetValue(PropertyProperty, value);
        }

        /// <summary>The binding of the element's named property; null when none is named or bound.</summary>
        public static BindingExpressionBase GetBinding(DependencyObject obj)
        {
            DependencyProperty property = GetProperty(obj);
            return property == null ? null : BindingOperations.GetBindingExpressionBase(obj, property);
        }
    }
}
