using System;
using System.Windows.Data;
using System.Windows.Markup;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Shared converter instances, so bindings in markup can reference one static member instead of
    /// declaring a converter resource.
    /// </summary>
    public static class ValueConverters
    {
        public static readonly IValueConverter FiberType = new FiberTypeValueConverter();
        public static readonly IValueConverter ScopeType = new MicroscopeTypeConverter();
        public static readonly IValueConverter CriteriaConverter = new CriteriaValueConverter();
        public static readonly IValueConverter ResourceLookup = new ResourceLookupValueConverter();
    }

    [ValueConversion(typeof(FiberType), typeof(string))]
    class FiberTypeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string ret = "";
            // The cast assumes the bound value is a FiberType; any other type throws
            // InvalidCastException.
            if ((FiberType)value == FiberType.PcDuplex) //Special case for Duplex
            {
                // PcDuplex gets its own label here rather than the text from FiberTypeUtils.
                ret = "SFP Fiber Stub";
            }
            else
            {
                ret = FiberTypeUtils.ToString((FiberType)value);
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FiberTypeUtils.FromString((string)value);
        }
    }

    [ValueConversion(typeof(MicroscopeType), typeof(string))]
    class MicroscopeTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is already a string is shown as is; anything else must be a
            // MicroscopeType or the cast throws.
            if (value is System.String)
            {
                return value;
            }
            else
            {
                return MicroscopeUtils.GetFCProShortName((MicroscopeType)value);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return MicroscopeUtils.GetEnumFromFCProShortName((string)value);
        }
    }


}
