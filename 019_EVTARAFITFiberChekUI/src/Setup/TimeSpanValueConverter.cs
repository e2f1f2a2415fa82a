/*
 * One-way converter that turns a value's string form into display text through
 * TranslationTables.Lookup.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Translates a log interval selection into its display text
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    class TimeSpanValueConverter : IValueConverter
    {
        /// <summary>
        /// If the lookup throws any exception, the raw string form of the value is shown instead.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string log = "";
            try
            {
                log = TranslationTables.Lookup(value.ToString());
            }
            catch (Exception)
            {
                log = value.ToString();
            }
            return log;
        }

        /// <summary>
        /// Converting back is not supported, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
