using System;
using System.Windows;
using System.Windows.Data;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Converts an int to a horizontal margin: 4 or fewer gives a right margin of -3, and more
    /// gives -1, with a left margin of -1 in both cases.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Thickness))]
    class TableMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, 3 yields (-1,0,-3,0) and 5 yields (-1,0,-1,0). A null or non-int value
            // throws at the cast.
            if ((int)value <= 4)
            {
                return new Thickness(-1, 0, -3, 0);
            }
            else
            {
                return new Thickness(-1, 0, -1, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
