using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Represents a control that indicates a focus progress.
    /// </summary>
    [TemplatePart(Name = "PART_Indicator", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Track", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_HighMark", Type = typeof(FrameworkElement))]
    public class FocusMeter : ProgressBar
    {
        /// <summary>
        /// Identifies the <see cref="HighMarkValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HighMarkValueProperty;

        /// <summary>
        /// Identifies the <see cref="ShowHighMark"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowHighMarkProperty;

        #region constructors

        static FocusMeter()
        {
            HighMarkValueProperty = DependencyProperty.Register(
                "HighMarkValue",
                typeof(Double),
                typeof(FocusMeter),
                new FrameworkPropertyMetadata(
                    50.0,
                    new PropertyChangedCallback(OnHighMarkValueChanged),
                    new CoerceValueCallback(CoerceHighMarkValueValue)));
            ShowHighMarkProperty = DependencyProperty.Register(
                "ShowHighMark",
                typeof(Boolean),
                typeof(FocusMeter),
                new FrameworkPropertyMetadata(
                    false,
                    new PropertyChangedCallback(OnShowHighMarkChanged)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FocusMeter), new FrameworkPropertyMetadata(typeof(FocusMeter)));
        }

        #endregion

        #region public properties

        /// <summary>
        /// A high mark value on the track of the focus meter.
        /// </summary>
        /// <value>
        /// Gets or a high mark value.
        /// <para/>
        /// The default value is <c>50.0</c>.
        /// </value>
        public Double HighMarkValue
        {
            get { return (Double)GetValue(HighMarkValueProperty); }
            set { SetValue(HighMarkValueProperty, value); }
        }
        private static void OnHighMarkValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FocusMeter)d).OnHighMarkValueChanged(e);
        }
        /// <summary>
        /// Raises the <see cref="HighMarkValueProperty"/> dependency property changed event.
        /// </summary>
        /// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.</param>
        protected virtual void OnHighMarkValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // Does nothing until the template is applied; OnApplyTemplate calls it again once the
            // parts exist.
            if (m_track != null)
            {
                // A NaN mark is Hidden, so it keeps its layout space, whereas ShowHighMark false
                // collapses it.
                if (double.IsNaN(HighMarkValue))
                    m_highMark.Visibility = Visibility.Hidden;
                else
                {
                    m_highMark.Visibility = ShowHighMark ? Visibility.Visible : Visibility.Collapsed;
                    var min = Minimum;
                    var max = Maximum;
                    // Fraction of the range times the track width. With Minimum 0, Maximum 200,
                    // mark 50 and width 400, left is 0.25, giving 100 px. If Maximum equals
                    // Minimum, the division yields a non-finite value.
                    var left = (HighMarkValue - min) / (max - min);
                    Canvas.SetLeft(m_highMark, Math.Round(left * m_track.ActualWidth));
                }

                // The track is hidden while Value is NaN; this is only re-checked when the mark or
                // the track size changes.
                m_track.Visibility = double.IsNaN(Value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private static object CoerceHighMarkValueValue(DependencyObject d, object value)
        {
            return ((FocusMeter)d).CoerceHighMarkValueValue((double)value);
        }
        /// <summary>
        /// Called when the <see cref="HighMarkValueProperty"/> dependency property coerce value.
        /// </summary>
        /// <param name="value">The target value to coerced at.</param>
        /// <returns>The coerced value.</returns>
        protected virtual double CoerceHighMarkValueValue(double value)
        {
            // NaN passes through uncoerced; it is the way to hide the mark.
            if (double.IsNaN(value))
                return value;
            // Clamped into [Minimum, Maximum], so the mark stays on the track.
            value = Math.Min(value, Maximum);
            value = Math.Max(Minimum, value);
            return value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the high mark indicator is shown.
        /// </summary>
        /// <value>
        /// Gets or sets a value indicating whether the high mark indicator is shown.
        /// <para/>
        /// The default value is <c>false</c>.
        /// </value>
        public bool ShowHighMark
        {
            get { return (bool)GetValue(ShowHighMarkProperty); }
            set { SetValue(ShowHighMarkProperty, value); }
        }
        private static void OnShowHighMarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FocusMeter)d).OnShowHighMarkChanged(e);
        }
        /// <summary>
        /// Raises the <see cref="ShowHighMarkProperty"/> dependency property changed event.
        /// </summary>
        /// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.</param>
        protected virtual void OnShowHighMarkChanged(DependencyPropertyChangedEventArgs e)
        {
            if (m_highMark != null)
                m_highMark.Visibility = ShowHighMark ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        private FrameworkElement m_highMark;
        private FrameworkElement m_track;

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes
        /// (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// In simplest terms, this means the method is called just before a UI element displays in an
        /// application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The old track's handler is detached before the template is replaced, so a previous
            // template's part does not keep updating the mark.
            if (m_track != null)
                m_track.SizeChanged -= OnTrackSizeChanged;
            m_track = GetTemplateChild("PART_Track") as FrameworkElement;
            if (m_track != null)
                m_track.SizeChanged += OnTrackSizeChanged;

            m_highMark = GetTemplateChild("PART_HighMark") as FrameworkElement;
            if (m_highMark != null)
                m_highMark.Visibility = ShowHighMark ? Visibility.Visible : Visibility.Collapsed;

            // Positions the mark right away, without waiting for the first size change.
            OnTrackSizeChanged(null, null);
        }

        private void OnTrackSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnHighMarkValueChanged(new DependencyPropertyChangedEventArgs());
        }
    }
}
