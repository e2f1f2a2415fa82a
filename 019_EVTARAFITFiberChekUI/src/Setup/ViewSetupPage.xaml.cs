/*
 * Lets the user choose a global UI scale with a slider and apply it to the application-wide
 * "GlobalUIScaling" resource. The slider works in percent while the resource holds a factor, and
 * Apply is enabled only while the slider differs from the applied value. When the root setup group
 * closes, one analytics event records the scale from page creation and the last applied scale, if
 * they differ.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Interaction logic for ViewSetupPage.xaml
    /// </summary>
    public partial class ViewSetupPage : UserControl
    {
        /// <summary>
        /// Last applied scale in percent; _originalScaling keeps the value from construction for
        /// the report sent on close.
        /// </summary>
        private double _currentScaling;
        private double _originalScaling;

        public ViewSetupPage()
        {
            InitializeComponent();
            // The scaling resource is a factor; the slider works in percent.
            _currentScaling = Math.Round((double)System.Windows.Application.Current.Resources["GlobalUIScaling"] * 100);
            _originalScaling = _currentScaling;
            _slider.Value = _currentScaling;

            _applyBtn.IsEnabled = false;
            Loaded += new RoutedEventHandler(this_Loaded);
        }

        /// <summary>
        /// The handler detaches itself only once a ViewSetup DataContext is found, so a later
        /// Loaded tries again if the context was not yet set.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            ViewSetup viewSetup = DataContext as ViewSetup;

            if (viewSetup != null)
            {
                viewSetup.FinalClosed.EventRaised += finalClosed_EventRaised;
                Loaded -= new RoutedEventHandler(this_Loaded);
            }
        }

        private void finalClosed_EventRaised(CATEventArgs<SetupCloseEventArgs> args)
        {
            // Closes of nested groups are ignored; only the root closing is reported.
            if (args.Arg.Source.Parent != null)
            {
                return;
            }

            if (_currentScaling != _originalScaling) // fires too often otherwise
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Example: a change from 100 to 125 is logged as "100.0" and "125.0"; the
                // invariant culture keeps the decimal point whatever the locale.
                dict.Add("oldVal", _originalScaling.ToString("f1", CultureInfo.InvariantCulture));
                dict.Add("newVal", _currentScaling.ToString("f1", CultureInfo.InvariantCulture));
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Change UI Scaling", dict);
            }
        }

        private void applyBtn_Click(object sender, RoutedEventArgs e)
        {
            _currentScaling = _slider.Value;
            // Example: a slider value of 125 stores a factor of 1.25.
            System.Windows.Application.Current.Resources["GlobalUIScaling"] = _currentScaling / 100;
            _applyBtn.IsEnabled = false;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Guards against ValueChanged arriving while _applyBtn is still unassigned, which can
            // happen during InitializeComponent.
            if (_applyBtn != null)
            {
                _applyBtn.IsEnabled = _currentScaling != _slider.Value;
            }
        }
    }
}
