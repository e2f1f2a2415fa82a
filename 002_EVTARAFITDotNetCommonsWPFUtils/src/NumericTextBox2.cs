using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// A text box for a number: the text is taken as the new Value when it parses (current culture) and the box
    /// loses focus; text that does not parse is put back to the Value. ValueChanged reports each change of Value.
    /// </summary>
    public class NumericTextBox2 : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(NumericTextBox2),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(NumericTextBox2));

        public NumericTextBox2()
        {
            Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            double value;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                Value = value;
            Text = Value.ToString(CultureInfo.CurrentCulture);
            base.OnLostFocus(e);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumericTextBox2)d;
            box.Text = ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue, ValueChangedEvent));
        }
    }
}
