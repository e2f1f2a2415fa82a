using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Converts a number to true when it is greater than the given value (usable as a converter in code or
    /// as a markup extension in XAML).
    /// </summary>
    public class DoubleGreaterThanExtension : MarkupExtension, IValueConverter
    {
        public DoubleGreaterThanExtension()
        {
        }

        public DoubleGreaterThanExtension(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, culture) > Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    /// <summary>
    /// Converts a number to the number plus the given value, and back.
    /// </summary>
    public class DoubleAddExtension : MarkupExtension, IValueConverter
    {
        public DoubleAddExtension()
        {
        }

        public DoubleAddExtension(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, culture) + Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, culture) - Value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
