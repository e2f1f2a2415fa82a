/*
 * Drives a FocusMeter from the focus metrics source found in the meter's DataContext. The behavior
 * follows DataContext changes and moves its event subscription to each new source. Each metrics
 * update becomes a reading, a high mark, a brush chosen by focus region and a high-mark flag.
 * These are queued to the dispatcher so the meter is only touched there. A null source resets the
 * meter to its blue, empty state.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Just a Interactivity version of the FocusMeterColorConverter to make this more MVVM friendly
    /// </summary>
    public class FocusMeterColorBehavior : Behavior<FocusMeter>
    {
        /// <summary>
        /// Brushes are static, so every attached behavior shares the same four brush instances.
        /// </summary>
        private static readonly SolidColorBrush Blue = new SolidColorBrush(new Color {A = 255, R = 0, G = 32, B = 192});
        private static readonly SolidColorBrush Red = new SolidColorBrush(new Color { A = 255, R = 240, G = 0, B = 0 });
        private static readonly SolidColorBrush Yellow = new SolidColorBrush(new Color { A = 255, R = 255, G = 219, B = 0 });
        private static readonly SolidColorBrush Green = new SolidColorBrush(new Color { A = 255, R = 0, G = 213, B = 0 });

        private IFocusMetricsSource _source;
        /// <summary>
        /// The delegate is created once in the constructor, so each Dispatcher.BeginInvoke call
        /// reuses it.
        /// </summary>
        private readonly Action<double, double, SolidColorBrush, bool> _updateViewAction;

        public FocusMeterColorBehavior()
        {
            _updateViewAction = UpdateView;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                // A DataContext that is not an IFocusMetricsSource sets Source to null, which
                // resets the meter.
                Source = AssociatedObject.DataContext as IFocusMetricsSource;
                AssociatedObject.DataContextChanged += associatedObject_DataContextChanged;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Clearing Source removes the NewFocusMetrics handler, so the old source stops calling
            // into a detached behavior.
            this.Source = null;
            if (AssociatedObject != null)
            {
                AssociatedObject.DataContextChanged -= associatedObject_DataContextChanged;
            }
        }

        private void associatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Source = e.NewValue as IFocusMetricsSource;
        }

        private IFocusMetricsSource Source
        {
            get { return _source; }
            set
            {
                // Assigning the same source again does nothing, so the handler is never subscribed
                // twice.
                if (!ReferenceEquals(value, _source))
                {
                    if (_source != null)
                    {
                        _source.NewFocusMetrics -= model_NewFocusMetrics;
                    }

                    _source = value;

                    if (_source != null)
                    {
                        _source.NewFocusMetrics += model_NewFocusMetrics;
                        // The current metrics are pushed right away, so the meter shows the new
                        // source's state without waiting for its next event.
                        model_NewFocusMetrics(null, new FocusMetricsEventArgs(_source.CurrentFocusQuality,
                            _source.CurrentFocusQualityMax, _source.CurrentFocusRegion));
                }
                    else
                    {
                        // Null event args make model_NewFocusMetrics post the defaults: blue,
                        // value 0, no high mark.
                        model_NewFocusMetrics(null, null);
                    }
                }
            }
        }

        private void model_NewFocusMetrics(object sender, FocusMetricsEventArgs e)
        {
            // These defaults are used when e is null; the Unknown region also keeps Blue.
            SolidColorBrush color = Blue;
            bool showHighMark = false;
            double value = 0;
            double highMark = 0;
            if (e != null)
            {
                switch (e.CurrentFocusRegion)
                {
                    case FocusRegion.Red:
                        color = Red;
                        break;
                    case FocusRegion.YELLOW:
                        color = Yellow;
                        break;
                    case FocusRegion.Unknown:
                        break;
                    // Any region other than Red, YELLOW and Unknown is shown as Green.
                    default:
                        color = Green;
                        break;
                }

                double focusQualityMax = e.CurrentFocusQualityMax;
                // The high mark is shown only when the maximum lies strictly between 0 and 1 and
                // is not below the current quality. For example, max 0.8 with quality 0.6 shows
                // it, max 1.0 hides it, and max 0.5 with quality 0.6 hides it.
                showHighMark = (0 < focusQualityMax && focusQualityMax < 1) && (focusQualityMax >= e.CurrentFocusQuality);
                value = e.CurrentFocusQuality;
                highMark = e.CurrentFocusQualityMax;
            }

            // The view is updated through the behavior's Dispatcher with BeginInvoke, so the
            // update runs asynchronously there whatever thread raised the event.
            Dispatcher.BeginInvoke(_updateViewAction, value, highMark, color, showHighMark);
        }

        private void UpdateView(double value, double highMark, SolidColorBrush color, bool showHighMark)
        {
            // The queued call can run after detaching, when AssociatedObject is null, so the
            // update is skipped then.
            FocusMeter view = AssociatedObject;
            if (view != null)
            {
                // Fractions are scaled to percent, so 0.73 becomes 73. A value that fails the
                // IsFinite check or is negative leaves the previous reading in place.
                if (MiscUtils.IsFinite(value) && value >= 0) view.Value = value*100;
                if (MiscUtils.IsFinite(highMark) && highMark >= 0) view.HighMarkValue = highMark*100;
                // The colour is applied as the attached TextElement.Foreground on the meter rather
                // than through a property of FocusMeter.
                TextElement.SetForeground(view, color);
                view.ShowHighMark = showHighMark;
            }
        }
    }
}
