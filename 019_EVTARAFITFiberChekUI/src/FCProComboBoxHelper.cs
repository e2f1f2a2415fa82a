/*
 * Attached properties that open a combo box's PART_ToolTip popup after the pointer rests on it
 * while the helper's IsEnabled flag is false. Setting IsRegistered to true gives the element a 750
 * ms DispatcherTimer. The timer is stored in the private ToolTipTimer attached property and in
 * TimerMap, so the static Tick handler can find its element. Mouse-over changes start and stop
 * that timer and close the popup on leave. A Registration for each element watches its window and
 * sets IsRegistered back to false when the window closes, which undoes the hookup. WatermarkText
 * has no callback and is only a stored value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Windows.Threading;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Defines attached properties that are useful additions to the standard
    /// <see cref="ComboBox"/>.
    /// </summary>
    internal class FCProComboBoxHelper
    {
        /// <summary>
        /// Defaults to true. The tooltip timer only opens the popup when this is false, so setting
        /// it to false on a registered element is what makes the popup appear on hover.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FCProComboBoxHelper),
            new FrameworkPropertyMetadata(true));

        public static bool GetIsEnabled(DependencyObject d)
        {
            return (bool)d.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject d, bool value)
        {
            d.SetValue(IsEnabledProperty, value);
        }

        #region Target Properties Moved to DotNetCommons

        /// <summary>
        /// Descriptor for UIElement.IsMouseOver, used to subscribe to and unsubscribe from that
        /// property's changes on each registered element.
        /// </summary>
        private static readonly DependencyPropertyDescriptor MouseOverProperty =
            DependencyPropertyDescriptor.FromProperty(UIElement.IsMouseOverProperty, typeof(UIElement));

        /// <summary>
        /// Maps an internal <see cref="DispatcherTimer"/> to the containing <see
        /// cref="ComboBox"/>.  This works around a bug in the WPF ComboBox where it
        /// will fail to propagate the target PlacementTarget value after setting
        /// the IsDropDownOpen to false once.
        /// </summary>
        internal static readonly IDictionary<DispatcherTimer, FrameworkElement> TimerMap =
            new WeakReferenceDictionary<DispatcherTimer, FrameworkElement>();

        /// <summary>
        /// Registers the <see cref="ComboBox"/> with the tooltip mechanism and
        /// keeps track of the tooltip timer.
        /// </summary>
        public static readonly DependencyProperty IsRegisteredProperty =
            DependencyProperty.RegisterAttached("IsRegistered", typeof(bool), typeof(FCProComboBoxHelper),
            new FrameworkPropertyMetadata(false, OnIsRegisteredChanged));

        public static bool GetIsRegistered(DependencyObject d)
        {
            return (bool)d.GetValue(IsRegisteredProperty);
        }

        public static void SetIsRegistered(DependencyObject d, bool value)
        {
            d.SetValue(IsRegisteredProperty, value);
        }

        /// <summary>
        /// Ties a registered element to the lifetime of its window. It keeps only a WeakReference
        /// to the element and, when the window closes, turns IsRegistered off for it.
        /// </summary>
        private class Registration
        {
            private WeakReference _elementRef;

            public Registration(FrameworkElement element)
            {
                _elementRef = new WeakReference(element);

                // Window.GetWindow returns null until the element is in a window's tree, so an
                // element that isn't loaded yet defers the hookup to its Loaded event.
                var window = Window.GetWindow(element);
                if (window != null)
                {
                    window.Closed += window_Closed;
                }
                else
                {
                    // Try again when its loaded.
                    element.Loaded += element_Loaded;
                }
            }

            private void element_Loaded(object sender, RoutedEventArgs e)
            {
                var element = sender as FrameworkElement;
                if (element != null)
                {
                    // Unsubscribed on the first Loaded so later reloads don't attach a second
                    // Closed handler. If the element still has no window then, no Closed handler
                    // is attached.
                    element.Loaded -= element_Loaded;

                    var window = Window.GetWindow(element);
                    if (window != null)
                    {
                        window.Closed += window_Closed;
                    }
                }
            }

            private void window_Closed(object sender, EventArgs e)
            {
                var window = sender as Window;
                if (window != null)
                {
                    window.Closed -= window_Closed;
                }

                // The element may already have been collected. Only a live one is unregistered,
                // which runs the false branch of OnIsRegisteredChanged.
                var element = _elementRef.Target as UIElement;
                if (element != null)
                {
                    FCProComboBoxHelper.SetIsRegistered(element, false);
                }
            }

            /// <summary>
            /// <see cref="UIElement"/> for which a tooltip is displaying.
            /// </summary>
            public UIElement Element
            {
                get { return _elementRef.Target as UIElement; }
            }
        }

        /// <summary>
        /// Keeps Registration objects reachable so their window handlers stay alive. Entries are
        /// pruned only when some element is unregistered.
        /// </summary>
        private static List<Registration> _Registrations = new List<Registration>();

        private static void OnIsRegisteredChanged(DependencyObject d,
                    DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d))
            {
                return;
            }

            var element = d as FrameworkElement;
            if (element != null)
            {
                if ((bool)e.NewValue)
                {
                    // The timer is created stopped. element_IsMouseOverChanged enables it when the
                    // pointer enters, so the first tick comes about 750 ms after entry.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(750);
                    timer.Tick += timer_Tick;
                    SetToolTipTimer(element, timer);
                    MouseOverProperty.AddValueChanged(element, element_IsMouseOverChanged);
                    // TimerMap lets the static timer_Tick find the element from the timer that
                    // raised the tick.
                    TimerMap[timer] = element;

                    _Registrations.Add(new Registration(element));
                }
                else
                {
                    // Unregistering reverses each step of registration: the map entry, the
                    // attached timer and the mouse-over subscription.
                    var timer = GetToolTipTimer(element);
                    if (timer != null)
                    {
                        TimerMap.Remove(timer);
                    }

                    SetToolTipTimer(element, null);
                    MouseOverProperty.RemoveValueChanged(element, element_IsMouseOverChanged);

                    // Both passes copy the matches with ToArray first, because removing from a
                    // List while enumerating it throws. The first pass drops registrations whose
                    // element was collected, the second drops the ones for this element.
                    foreach (Registration reg in _Registrations.Where(r => r.Element == null).ToArray())
                    {
                        _Registrations.Remove(reg);
                    }
                    foreach (Registration reg in _Registrations.Where(r => r.Element == element).ToArray())
                    {
                        _Registrations.Remove(reg);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every tick while the pointer stays over the element, so the popup is reopened
        /// every 750 ms if something closed it.
        /// </summary>
        private static void timer_Tick(object sender, EventArgs e)
        {
            var timer = sender as DispatcherTimer;
            if (timer != null)
            {
                FrameworkElement presenter = null;
                TimerMap.TryGetValue(timer, out presenter);
                ItemsControl control = presenter as ItemsControl;
                // Elements that aren't ItemsControls count as having items, while an empty combo
                // box gets no tooltip.
                bool hasItems = true;
                if (control != null)
                {
                    hasItems = control.HasItems;
                }
                // A timer with no map entry leaves presenter null, and the tick does nothing.
                if (presenter != null && !GetIsEnabled(presenter) && hasItems)
                {
                    System.Windows.Controls.Primitives.Popup toolTip =
                        presenter.FindVisualChild<Popup>(p => p.Name == "PART_ToolTip");
                    if (toolTip != null)
                    {
                        // Do this so the tooltip perpective is consistent with the combo box.
                        if (toolTip.GetBindingExpression(Popup.PlacementTargetProperty) == null)
                        {
                            // Binds the placement target by ElementName to the template's
                            // SelectionBox. The guard above keeps later ticks from binding again.
                            toolTip.SetBinding(Popup.PlacementTargetProperty, new Binding { ElementName = "SelectionBox" });
                            // Also need to make the tooltip as wide has the combo box arrow.
                            Binding b = new Binding { ElementName = "SelectionBox", Path = new PropertyPath("ActualWidth"), Converter = new DoubleAddExtension(10) };
                            // MinWidth follows SelectionBox.ActualWidth through a
                            // DoubleAddExtension converter built with 10.
                            toolTip.SetBinding(Popup.MinWidthProperty, b);
                        }

                        toolTip.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shared handler for every registered element. Entering starts the element's timer;
        /// leaving stops it and closes the PART_ToolTip popup found in the element's visual tree.
        /// </summary>
        private static void element_IsMouseOverChanged(object sender, EventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element != null)
            {
                var timer = GetToolTipTimer(element);
                if (timer != null)
                {
                    // Setting IsEnabled starts or stops the DispatcherTimer, so the 750 ms wait
                    // begins again on each entry.
                    timer.IsEnabled = element.IsMouseOver;
                }

                if (!element.IsMouseOver)
                {
                    System.Windows.Controls.Primitives.Popup toolTip =
                        element.FindVisualChild<Popup>(p => p.Name == "PART_ToolTip");
                    if (toolTip != null)
                    {
                        toolTip.IsOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// Private per-element store for the timer created at registration. It is null when the
        /// element is not registered.
        /// </summary>
        private static readonly DependencyProperty ToolTipTimerProperty =
            DependencyProperty.RegisterAttached("ToolTipTimer", typeof(DispatcherTimer),
            typeof(FCProComboBoxHelper), new FrameworkPropertyMetadata(null));

        private static DispatcherTimer GetToolTipTimer(DependencyObject d)
        {
            return (DispatcherTimer)d.GetValue(ToolTipTimerProperty);
        }

        private static void SetToolTipTimer(DependencyObject d, DispatcherTimer value)
        {
            d.SetValue(ToolTipTimerProperty, value);
        }

        #endregion

        /// <summary>
        /// Provides tooltip and watermark text for disabled ComboBoxes.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.RegisterAttached("WatermarkText", typeof(string), typeof(FCProComboBoxHelper),
            new FrameworkPropertyMetadata(null));

        public static string GetWatermarkText(DependencyObject d)
        {
            return (string)d.GetValue(WatermarkTextProperty);
        }

        public static void SetWatermarkText(DependencyObject d, string value)
        {
            d.SetValue(WatermarkTextProperty, value);
        }
    }
}
