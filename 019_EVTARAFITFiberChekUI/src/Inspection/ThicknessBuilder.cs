/*
 * Converts a double into a Thickness whose two opposite sides are each minus half the value. It
 * works in one direction only, because ConvertBack throws.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    [ValueConversion(typeof(double), typeof(Thickness))]
    class ThicknessBuilder : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Thickness thickness;
            thickness = new Thickness();
            // Only a Horizontal Orientation parameter sets Top and Bottom; a null, non-Orientation
            // or Vertical parameter sets Left and Right. A value of 20 gives -10 on each side, and
            // a value that is not a boxed double makes the cast throw.
            if (parameter != null && parameter is Orientation && (Orientation)parameter == Orientation.Horizontal)
            {
                thickness.Top = thickness.Bottom = -0.5 * (double)value;
            }
            else
            {
                thickness.Left = thickness.Right = -0.5 * (double)value;
            }
            return thickness;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
