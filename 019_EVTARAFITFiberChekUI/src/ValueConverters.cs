/*
 * Converts values for WPF data bindings between enums or numbers and the text shown in the UI.
 * ValueConverters holds one shared instance of each converter in static fields for bindings to
 * use. The fiber and microscope converters go to text and back through name lookups in their
 * utility classes. The criteria converter formats and parses doubles in the binding's culture. The
 * resource converter works only from value to text, through the translation tables.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Each converter class has no fields, so one instance can serve every binding that uses it.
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
            // The value must be a boxed FiberType, since the cast fails on null or on any other
            // type.
            if ((FiberType)value == FiberType.PcDuplex) //Special case for Duplex
            {
                // PcDuplex shows this fixed label instead of the name FiberTypeUtils would give
                // it.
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
            // A value that is already a string is shown as it is, without a lookup.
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

    /// <summary>
    /// Shows a criterion's numeric value as text in the UI culture and reads it back; text that is
    /// not a number leaves the source unchanged.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    class CriteriaValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value shows as empty text. Otherwise the number is formatted in the binding
            // culture, so 2.5 under a German culture shows as "2,5".
            return value == null ? "" : System.Convert.ToDouble(value, culture).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double d;
            // NumberStyles.Float accepts a sign, a decimal point and an exponent, so "1e3" gives
            // 1000. Text that does not parse, or a non-string value (which `as` turns into null),
            // returns Binding.DoNothing.
            return double.TryParse(value as string, System.Globalization.NumberStyles.Float, culture, out d) ? (object)d : Binding.DoNothing;
        }
    }

    /// <summary>
    /// Shows the translated text whose key is the bound value (an enum member or a string key).
    /// </summary>
    [ValueConversion(typeof(object), typeof(string))]
    class ResourceLookupValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The key is value.ToString(), so an enum member is looked up by its member name.
            return value == null ? "" : EVTARA.FIT.DotNetCommons.TranslationTables.Lookup(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any binding that writes back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
