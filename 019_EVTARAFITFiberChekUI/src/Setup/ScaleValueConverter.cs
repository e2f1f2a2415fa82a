/*
 * Multi-value binding converter that scales the first bound number by ScaleFactor, or by its
 * reciprocal when IsInverse is set, but only while IsScaleEnabled is true; otherwise the number
 * passes through as a double. ConvertBack applies the opposite factor and also returns
 * IsScaleEnabled, so a two-source binding gets the unscaled number back in its first source and
 * the flag in its second. Being a DependencyObject lets its settings be set or bound in XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	[ValueConversion(typeof(double), typeof(double))]
	class ScaleValueConverter : DependencyObject, IMultiValueConverter
	{
        public static readonly DependencyProperty ScaleFactorProperty =
            DependencyProperty.Register("ScaleFactor", typeof(double), typeof(ScaleValueConverter),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnScaleFactorChanged)));

        public double ScaleFactor
        {
            get { return (double)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }

        private static void OnScaleFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleValueConverter)d).OnScaleFactorChanged(e);
        }

        protected virtual void OnScaleFactorChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty IsInverseProperty =
            DependencyProperty.Register("IsInverse", typeof(bool), typeof(ScaleValueConverter),
            new FrameworkPropertyMetadata(false));

        public bool IsInverse
        {
            get { return (bool)GetValue(IsInverseProperty); }
            set { SetValue(IsInverseProperty, value); }
        }

        public static readonly DependencyProperty IsScaleEnabledProperty =
            DependencyProperty.Register("IsScaleEnabled", typeof(bool), typeof(ScaleValueConverter),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsScaleEnabledChanged)));

        public bool IsScaleEnabled
        {
            get { return (bool)GetValue(IsScaleEnabledProperty); }
            set { SetValue(IsScaleEnabledProperty, value); }
        }

        private static void OnIsScaleEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleValueConverter)d).OnIsScaleEnabledChanged(e);
        }

        protected virtual void OnIsScaleEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty value array yields null. An unset first value is passed on as UnsetValue,
            // so the binding falls back instead of converting.
            if (values.Length == 0)
                return null;
            if (values[0] == DependencyProperty.UnsetValue)
                return DependencyProperty.UnsetValue;
            double scale = 1.0;
            if (IsScaleEnabled)
            {
                if (IsInverse)
                    scale = 1.0 / ScaleFactor;
                else
                    scale = ScaleFactor;
            }
            // Example: with ScaleFactor 2, enabled and not inverse, 10 becomes 20; with IsInverse
            // set, 10 becomes 5. Any values after the first are ignored.
            return System.Convert.ToDouble(values[0]) * scale;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object[] result = new object[2];
            double scale = 1.0;
            // The factors are swapped relative to Convert, so 20 with ScaleFactor 2 (not inverse)
            // comes back as 10.
            if (IsScaleEnabled)
            {
                if (IsInverse)
                    scale = ScaleFactor;
                else
                    scale = 1.0 / ScaleFactor;
            }
            result[0] = System.Convert.ToDouble(value) * scale;
            result[1] = IsScaleEnabled;
            return result;
        }
	}
}
