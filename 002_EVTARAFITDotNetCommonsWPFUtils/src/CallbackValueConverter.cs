using System;
using System.Globalization;
using System.Windows.Data;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Arguments of a <see cref="CallbackValueConverter"/> callback: the handler reads Value and sets ConvertedValue.
    /// </summary>
    public class ValueConverterCallbackArgs : EventArgs
    {
        public ValueConverterCallbackArgs(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Value = value;
            ConvertedValue = value;
            TargetType = targetType;
            Parameter = parameter;
            Culture = culture;
        }

        public object Value { get; private set; }
        public object ConvertedValue { get; set; }
        public Type TargetType { get; private set; }
        public object Parameter { get; private set; }
        public CultureInfo Culture { get; private set; }
    }

    /// <summary>
    /// A value converter whose conversion is done by event handlers (wired in XAML, e.g. ConvertCallback="handler").
    /// Without a handler the value passes unchanged.
    /// </summary>
    public class CallbackValueConverter : IValueConverter
    {
        public event EventHandler<ValueConverterCallbackArgs> ConvertCallback;
        public event EventHandler<ValueConverterCallbackArgs> ConvertBackCallback;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var args = new ValueConverterCallbackArgs(value, targetType, parameter, culture);
            var handler = ConvertCallback;
            if (handler != null) handler(this, args);
            return args.ConvertedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var args = new ValueConverterCallbackArgs(value, targetType, parameter, culture);
            var handler = ConvertBackCallback;
            if (handler != null) handler(this, args);
            return args.ConvertedValue;
        }
    }
}
