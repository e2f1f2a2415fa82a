/*
 * Converts LevelComparison values to operator symbols such as "<=" for WPF data binding, and turns
 * those symbols back into LevelComparison values when the bound value is edited.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace EVTARA.FIT.Logging.Viewer
{
    public class LevelComparisonConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The cast throws if value is null or not a LevelComparison; a value with no matching
            // case falls through and is returned unchanged.
            LevelComparison lc = (LevelComparison)value;
            switch (lc)
            {
                case LevelComparison.LessThan:
                    return "<";

                case LevelComparison.LessThanOrEqualTo:
                    return "<=";

                case LevelComparison.EqualTo:
                    return "==";

                case LevelComparison.NotEqualTo:
                    return "!=";

                case LevelComparison.GreaterThanOrEqualTo:
                    return ">=";

                case LevelComparison.GreaterThan:
                    return ">";
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Matching is exact; null or any other string, such as "=", matches no case and is
            // returned unchanged, so the binding source receives that value rather than a
            // LevelComparison.
            string operater = (string)value;
            switch (operater)
            {
                case "<":
                    return LevelComparison.LessThan;

                case "<=":
                    return LevelComparison.LessThanOrEqualTo;

                case "==":
                    return LevelComparison.EqualTo;

                case "!=":
                    return LevelComparison.NotEqualTo;

                case ">=":
                    return LevelComparison.GreaterThanOrEqualTo;

                case ">":
                    return LevelComparison.GreaterThan;
            }

            return value;
        }

        #endregion
    }
}
