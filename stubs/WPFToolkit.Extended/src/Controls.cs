// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): plain WPF controls with only the members the
// callers' XAML and code use.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A text box that shows a hint while it is empty.</summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox),
            new PropertyMetadata(null));

        /// <summary>
        /// Watermark is only stored: nothing in this stub draws it, so the box looks like a plain
        /// TextBox, unlike the toolkit, which shows the watermark while the text is empty.
        /// </summary>
        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
    }

    /// <summary>Which of the spin buttons are enabled.</summary>
    [Flags]
    public enum ValidSpinDirections
    {
        None = 0,
        Increase = 1,
        Decrease = 2
    }

    /// <summary>Two stacked buttons beside the content that raise <see cref="Spinner.Spin"/>.</summary>
    public class ButtonSpinner : Spinner
    {
        private readonly Button _up = new Button { Content = "\u25B2", FontSize = 7 };
        private readonly Button _down = new Button { Content = "\u25BC", FontSize = 7 };
        private readonly DockPanel _panel = new DockPanel();
        private readonly ContentPresenter _presenter = new ContentPresenter();

        public ButtonSpinner()
        {
            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(_up);
            buttons.Children.Add(_down);
            DockPanel.SetDock(buttons, Dock.Right);
            _panel.Children.Add(buttons);
            _panel.Children.Add(_presenter);
            _up.Click += (s, e) => OnSpin(SpinDirection.Increase);
            _down.Click += (s, e) => OnSpin(SpinDirection.Decrease);
            // The buttons and content are laid out in code and _panel is the only visual child, so
            // no template is shown, including any restyling the toolkit's own template would
            // allow.
            Template = null;
            AddVisualChild(_panel);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            _presenter.Content = newContent;
        }

        protected override void OnValidSpinDirectionChanged()
        {
            _up.IsEnabled = (ValidSpinDirection & ValidSpinDirections.Increase) != 0;
            _down.IsEnabled = (ValidSpinDirection & ValidSpinDirections.Decrease) != 0;
        }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index) { return _panel; }

        protected override Size MeasureOverride(Size constraint)
        {
            _panel.Measure(constraint);
            return _panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _panel.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }

    /// <summary>An up/down editor of a nullable number, stepping by <see cref="Increment"/>, kept between Minimum and Maximum.</summary>
    public abstract class NumericUpDown<T> : UpDownBase<T?> where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T), typeof(NumericUpDown<T>),
            new PropertyMetadata(default(T)));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(NumericUpDown<T>),
            new PropertyMetadata(string.Empty, (d, e) => ((NumericUpDown<T>)d).Text = ((NumericUpDown<T>)d).ConvertValueToText()));

        protected NumericUpDown(T increment, T minimum, T maximum)
        {
            Increment = increment;
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        protected abstract T Add(T a, T b);

        protected abstract T Subtract(T a, T b);

        protected abstract T Parse(string text, IFormatProvider provider);

        protected override void OnIncrement()
        {
            Value = Value.HasValue ? Add(Value.Value, Increment) : (Minimum ?? default(T));
        }

        protected override void OnDecrement()
        {
            Value = Value.HasValue ? Subtract(Value.Value, Increment) : (Maximum ?? default(T));
        }

        protected override T? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            return Parse(text, CultureInfo.CurrentCulture);
        }

        protected override string ConvertValueToText()
        {
            return Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override object OnCoerceValue(object newValue)
        {
            if (newValue is T)
            {
                T value = (T)newValue;
                if (Minimum.HasValue && value.CompareTo(Minimum.Value) < 0)
                    return Minimum.Value;
                if (Maximum.HasValue && value.CompareTo(Maximum.Value) > 0)
                    return Maximum.Value;
            }
            return newValue;
        }

        protected override void SetValidSpinDirection()
        {
            ValidSpinDirections directions = ValidSpinDirections.None;
            if (!Value.HasValue || !Maximum.HasValue || Value.Value.CompareTo(Maximum.Value) < 0)
                directions |= ValidSpinDirections.Increase;
            if (!Value.HasValue || !Minimum.HasValue || Value.Value.CompareTo(Minimum.Value) > 0)
                directions |= ValidSpinDirections.Decrease;
            if (Spinner != null)
                Spinner.ValidSpinDirection = directions;
        }
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
        public DoubleUpDown() : base(1d, double.MinValue, double.MaxValue) { }

        protected override double Add(double a, double b) { return a + b; }

        protected override double Subtract(double a, double b) { return a - b; }

        protected override double Parse(string text, IFormatProvider provider) { return double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, provider); }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        public IntegerUpDown() : base(1, int.MinValue, int.MaxValue) { }

        protected override int Add(int a, int b) { return a + b; }

        protected override int Subtract(int a, int b) { return a - b; }

        protected override int Parse(string text, IFormatProvider provider) { return int.Parse(text, NumberStyles.Integer | NumberStyles.AllowThousands, provider); }
    }

    /// <summary>A colour editor: a text box holding the colour as #AARRGGBB, drawn over a swatch of it.</summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).OnSelectedColorChanged()));

        private readonly TextBox _text = new TextBox();

        public ColorPicker()
        {
            // Unlike the toolkit's drop-down with palettes and a colour canvas, a colour can only
            // be typed here as a string that ColorConverter reads, such as a name or a #-hex form;
            // it is taken when the box loses focus, and text that throws FormatException is
            // replaced by the current colour.
            _text.LostFocus += (s, e) =>
            {
                try
                {
                    SelectedColor = (Color)ColorConverter.ConvertFromString(_text.Text);
                }
                catch (FormatException)
                {
                    OnSelectedColorChanged();
                }
            };
            AddVisualChild(_text);
            OnSelectedColorChanged();
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private void OnSelectedColorChanged()
        {
            _text.Text = SelectedColor.ToString();
            _text.Background = new SolidColorBrush(SelectedColor);
        }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index) { return _text; }

        protected override Size MeasureOverride(Size constraint)
        {
            _text.Measure(constraint);
            return _text.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _text.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }

    /// <summary>A list whose items carry a check box; the ticked items are <see cref="Primitives.Selector.SelectedItems"/>.</summary>
    public class CheckListBox : Primitives.Selector
    {
    }
}
