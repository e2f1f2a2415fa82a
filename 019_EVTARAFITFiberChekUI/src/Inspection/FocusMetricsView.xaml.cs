/*
 * Shows the bound source's focus quality as a whole percentage, and a microscope setting can hide
 * it. Any IFocusMetricsSource set as DataContext is subscribed and redrawn at once. The settings
 * object is listened to only while the control is loaded, and the ShowNumberOnFQM leaf drives
 * ShowFocusNumber.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.NEW.Settings;

using EVTARA.FIT.DotNetCommons;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for FocusMetricsView.xaml
    /// </summary>
    public partial class FocusMetricsView : UserControl
    {
        private IMicroscope _micSettings;
        private bool _showFocusNumber = true;

        public FocusMetricsView(IMicroscope micSettings)
        {
            InitializeComponent();
            DataContextChanged += this_DataContextChanged;
            _micSettings = micSettings;
            // Because _showFocusNumber starts true, a true setting changes nothing here and a
            // false one collapses the number.
            ShowFocusNumber = _micSettings.ShowNumberOnFQM;
            Loaded += this_Loaded;
            Unloaded += this_Unloaded;
        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            ((INotifySettingChanged)_micSettings).SettingChanged += micSettings_SettingChanged;
        }

        void this_Unloaded(object sender, RoutedEventArgs e)
        {
            ((INotifySettingChanged)_micSettings).SettingChanged -= micSettings_SettingChanged;
        }

        void micSettings_SettingChanged(ITreeSettingsNode sender, string pathToLeaf)
        {
            if (pathToLeaf == "ShowNumberOnFQM")
            {
                ShowFocusNumber = _micSettings.ShowNumberOnFQM;
            }
        }

        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IFocusMetricsSource fqmSrc = e.OldValue as IFocusMetricsSource;
            if (fqmSrc != null)
            {
                fqmSrc.NewFocusMetrics -= model_NewFocusMetrics;
            }
            fqmSrc = e.NewValue as IFocusMetricsSource;
            if (fqmSrc != null)
            {
                fqmSrc.NewFocusMetrics += model_NewFocusMetrics;
            }
            // Redraw from the new Model at once; with no source the value stays -1 and the text is
            // cleared.
            model_NewFocusMetrics(null, null);
        }

        private void model_NewFocusMetrics(object sender, FocusMetricsEventArgs e)
        {
            // While hidden, updates are dropped, so the text keeps its last value until an update
            // arrives after it is shown again.
            if (!_showFocusNumber)
                return;

            if (!CheckAccess())
            {
                // Off the UI thread the call is repeated there with null arguments, so the value
                // is then read from Model rather than from e.
                Dispatcher.Invoke(new Action<object, FocusMetricsEventArgs>(model_NewFocusMetrics), new object[] { null, null });
                return;
            }

            double focusQual = -1;
            if (e != null)
            {
                focusQual = e.CurrentFocusQuality;
            }
            else if (Model != null)
            {
                focusQual = Model.CurrentFocusQuality;
            }
            // Only values in (0, 1] are shown: 0.873 becomes 87.3 and is formatted as 87, while 0,
            // negative values and values above 1 clear the text.
            if (0 < focusQual && focusQual <= 1)
                _focusValueTxtBlk.Text = (focusQual * 100).ToInvariantString("f0");
            else
                _focusValueTxtBlk.Text = "";
        }

        public IFocusMetricsSource Model
        {
            get { return DataContext as IFocusMetricsSource; }
            set { DataContext = value; }
        }

        public bool ShowFocusNumber
        {
            get { return _showFocusNumber; }
            set
            {
                if (_showFocusNumber != value)
                {
                    _showFocusNumber = value;
                    Visibility vis = _showFocusNumber ? Visibility.Visible : Visibility.Collapsed;
                    _colonTxtBlk.Visibility = vis;
                    _focusValueTxtBlk.Visibility = vis;
                }
            }
        }
    }
}
