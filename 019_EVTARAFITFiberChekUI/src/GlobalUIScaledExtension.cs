/*
 * Multiplies Value by a "GlobalUIScaling" double resource, looked up from the target element and
 * then from the application, and falls back to the bare Value. For example, Value 10 with scaling
 * 1.5 yields 15.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace EVTARA.FIT.FiberChek.UI
{
    //This allows us to set values that are dependent on the global application scaling.
    public class GlobalUIScaledExtension : MarkupExtension
    {
        public GlobalUIScaledExtension() { }
        public GlobalUIScaledExtension(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            object scaleResource = null;

            // If the target is not a FrameworkElement, such as a setter or freezable, the element
            // lookup is skipped.
            FrameworkElement fe = ((IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget))).TargetObject as FrameworkElement;
            if (fe != null)
            {
                scaleResource = fe.TryFindResource("GlobalUIScaling");
            }
            if (scaleResource == null && System.Windows.Application.Current != null)
            {
                scaleResource = System.Windows.Application.Current.TryFindResource("GlobalUIScaling");
            }
            // A resource that is not a double, such as an int, is ignored and Value is returned
            // unscaled.
            if (scaleResource != null && scaleResource is double)
            {
                return ((double)scaleResource) * Value;
            }
            else return Value;
        }
    }
}
