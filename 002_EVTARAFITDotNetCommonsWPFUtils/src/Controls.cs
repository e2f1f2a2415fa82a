using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// A group of radio buttons, one per item; SelectedItem is the checked one.
    /// </summary>
    public class RadioButtonGroup : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadioButtonGroupItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadioButtonGroupItem;
        }
    }

    /// <summary>
    /// An item of a <see cref="RadioButtonGroup"/>: a radio button bound to the item's selection.
    /// </summary>
    public class RadioButtonGroupItem : ListBoxItem
    {
        public RadioButtonGroupItem()
        {
            var factory = new FrameworkElementFactory(typeof(RadioButton));
            factory.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("IsSelected") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, Mode = System.Windows.Data.BindingMode.TwoWay });
            factory.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("Content") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            Template = new ControlTemplate(typeof(RadioButtonGroupItem)) { VisualTree = factory };
        }
    }

    /// <summary>
    /// A text box that can be focused with its text selected from code (FocusTextBox).
    /// </summary>
    public class PoppableTextBox : TextBox
    {
        public void FocusTextBox()
        {
            Focus();
            Keyboard.Focus(this);
            SelectAll();
        }
    }

    /// <summary>
    /// The container that holds a <see cref="PoppableTextBox"/> and is shown or hidden with it.
    /// </summary>
    public class PoppableTextBoxAux : ContentControl
    {
    }

    /// <summary>
    /// A text box that remembers the lines entered (Enter) and recalls them with the Up and Down keys.
    /// </summary>
    public class HistoryTextBox : TextBox
    {
        private readonly List<string> _history = new List<string>();
        private int _index;

        public IList<string> History
        {
            get { return _history; }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && !string.IsNullOrEmpty(Text))
            {
                _history.Remove(Text);
                _history.Add(Text);
                _index = _history.Count;
            }
            else if ((e.Key == Key.Up || e.Key == Key.Down) && _history.Count > 0)
            {
                _index = Math.Max(0, Math.Min(_history.Count - 1, _index + (e.Key == Key.Up ? -1 : 1)));
                Text = _history[_index];
                CaretIndex = Text.Length;
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>
    /// A combo box (kept as its own type for styles that target it).
    /// </summary>
    public class ComboBoxEx : ComboBox
    {
    }

    /// <summary>
    /// A border that keeps its width-to-height ratio (AspectRatio = width / height; 0 or less: no constraint).
    /// </summary>
    public class AspectRatioBorder : Border
    {
        public static readonly DependencyProperty AspectRatioProperty = DependencyProperty.Register("AspectRatio", typeof(double), typeof(AspectRatioBorder),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(Fit(constraint));
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return base.ArrangeOverride(Fit(arrangeSize));
        }

        private Size Fit(Size size)
        {
            double ratio = AspectRatio;
            if (ratio <= 0 || double.IsInfinity(size.Width) && double.IsInfinity(size.Height)) return size;
            double width = size.Width, height = size.Height;
            if (double.IsInfinity(width) || width > height * ratio) width = height * ratio;
            else height = width / ratio;
            return new Size(width, height);
        }
    }

    /// <summary>
    /// A decorator that fades its new child in whenever Child changes.
    /// </summary>
    public class TransitionPanel : Decorator
    {
        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                base.Child = value;
                if (value != null) value.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(200))));
            }
        }
    }

    /// <summary>
    /// Shows an image at its source size (SourcePixelSize at SourceDPI, in device-independent units) when there is room,
    /// keeping NonStretchMargin around it, and shrinks it uniformly when there is not.
    /// </summary>
    public class ImageStretcher : Decorator
    {
        public Thickness NonStretchMargin { get; set; }
        public Size SourcePixelSize { get; set; }
        public double SourceDPI { get; set; }

        private Size SourceSize
        {
            get
            {
                double dpi = SourceDPI > 0 ? SourceDPI : 96;
                return new Size(SourcePixelSize.Width * 96 / dpi, SourcePixelSize.Height * 96 / dpi);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size desired = base.MeasureOverride(constraint);
            Size source = SourceSize;
            if (source.Width <= 0 || source.Height <= 0) return desired;
            return Shrink(new Size(source.Width + NonStretchMargin.Left + NonStretchMargin.Right, source.Height + NonStretchMargin.Top + NonStretchMargin.Bottom), constraint);
        }

        private static Size Shrink(Size size, Size room)
        {
            double scale = Math.Min(1, Math.Min(room.Width / size.Width, room.Height / size.Height));
            return new Size(size.Width * scale, size.Height * scale);
        }
    }

    /// <summary>
    /// Parameters of an <see cref="ImageStretcher"/>, settable as one value.
    /// </summary>
    public class ImageStretcherParams
    {
        public Thickness NonStretchMargin { get; set; }
        public Size SourcePixelSize { get; set; }
        public double SourceDPI { get; set; }
    }

    /// <summary>
    /// Selection change that a handler may cancel before it takes effect.
    /// </summary>
    public class PreviewSelectionChangedEventArgs : EventArgs
    {
        public PreviewSelectionChangedEventArgs(object oldSelection, object newSelection)
        {
            OldSelection = oldSelection;
            NewSelection = newSelection;
        }

        public object OldSelection { get; private set; }
        public object NewSelection { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A selector that announces selection changes before they happen.
    /// </summary>
    public interface IPreviewSelectionChangedHelper
    {
        event EventHandler<PreviewSelectionChangedEventArgs> PreviewSelectionChanged;
        void RaisePreviewSelectionChangedEvent(object sender, PreviewSelectionChangedEventArgs args);
    }

    /// <summary>
    /// Arguments of a <see cref="CallbackValidationRule"/> callback: the handler checks Value and sets Result.
    /// </summary>
    public class ValidationRuleCallbackArgs : EventArgs
    {
        public ValidationRuleCallbackArgs(object value, System.Globalization.CultureInfo culture)
        {
            Value = value;
            Culture = culture;
            Result = ValidationResult.ValidResult;
        }

        public object Value { get; private set; }
        public System.Globalization.CultureInfo Culture { get; private set; }
        public ValidationResult Result { get; set; }
    }

    /// <summary>
    /// A validation rule whose check is done by event handlers.
    /// </summary>
    public class CallbackValidationRule : ValidationRule
    {
        public event EventHandler<ValidationRuleCallbackArgs> ValidationCallback;

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var args = new ValidationRuleCallbackArgs(value, cultureInfo);
            var handler = ValidationCallback;
            if (handler != null) handler(this, args);
            return args.Result;
        }
    }
}
