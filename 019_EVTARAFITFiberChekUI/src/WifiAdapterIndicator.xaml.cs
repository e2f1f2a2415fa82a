/*
 * Shows an adapter's connection, wifi and battery state from a PacuIndicatorVM. Initialize
 * subscribes to PropertyChanged and then replays the three watched properties so the display
 * matches the current state at once. The handler re-posts itself to the UI thread when raised
 * elsewhere. It then sets the control's visibility, the wifi icon's visibility or the battery
 * image. A tooltip shows adapter text, and touch opens it briefly.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for WifiAdapterIndicator.xaml
    /// </summary>
    public partial class WifiAdapterIndicator : UserControl
    {
        public WifiAdapterIndicator()
        {
            InitializeComponent();
            // Hidden rather than Collapsed, so the control keeps its layout space until a
            // connection is reported.
            Visibility = Visibility.Hidden;
            _wifiImage.Visibility = Visibility.Visible;
            _batteryImage.Source = null;
        }

        PacuIndicatorVM _viewModel;

        /// <summary>
        /// Must run before the tooltip opens, since toolTip_Opened reads _viewModel without
        /// checking it.
        /// </summary>
        public void Initialize(PacuIndicatorVM viewModel)
        {
            viewModel.PropertyChanged += viewModel_PropertyChanged;
            _viewModel = viewModel;
            // A null sender works here because the handler only reads PropertyName and the view
            // model field.
            viewModel_PropertyChanged(null, new PropertyChangedEventArgs("IsConnected"));
            viewModel_PropertyChanged(null, new PropertyChangedEventArgs("IsWifiConnected"));
            viewModel_PropertyChanged(null, new PropertyChangedEventArgs("BatteryLevel"));
        }

        void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Calls from another thread are posted to the dispatcher with the same sender and
            // arguments and handled there later.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(viewModel_PropertyChanged), sender, e);
                return;
            }
            // Property names other than these three are ignored.
            switch (e.PropertyName)
            {
                case "IsConnected":
                    if (_viewModel.IsConnected)
                    {
                        Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Visibility = Visibility.Hidden;
                    }
                    break;
                case "IsWifiConnected":
                    if (_viewModel.IsWifiConnected)
                    {
                        _wifiImage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _wifiImage.Visibility = Visibility.Hidden;
                    }
                    break;
                case "BatteryLevel":
                    // Each enum value picks an image resource named after its bar count. For
                    // example, _3Bars loads "3bar" from this control's Resources, and any other
                    // value clears the image.
                    switch (_viewModel.BatteryLevel)
                    {
                        case BatteryLevel._0Bars:
                            _batteryImage.Source = (ImageSource)Resources["0bar"];
                            break;
                        case BatteryLevel._1Bars:
                            _batteryImage.Source = (ImageSource)Resources["1bar"];
                            break;
                        case BatteryLevel._2Bars:
                            _batteryImage.Source = (ImageSource)Resources["2bar"];
                            break;
                        case BatteryLevel._3Bars:
                            _batteryImage.Source = (ImageSource)Resources["3bar"];
                            break;
                        case BatteryLevel._4Bars:
                            _batteryImage.Source = (ImageSource)Resources["4bar"];
                            break;
                        case BatteryLevel._5Bars:
                            _batteryImage.Source = (ImageSource)Resources["5bar"];
                            break;
                        default:
                            _batteryImage.Source = null;
                            break;
                    }
                    break;
            }
        }

        private void toolTip_Opened(object sender, RoutedEventArgs e)
        {
            string text = "FBPP Wireless Adapter";
            // With a negative BatteryValue the fixed text stays. Otherwise the text comes from the
            // localized "WifiAdapterTooltip" resource, with the value passed in.
            if (_viewModel.BatteryValue >= 0)
            {
                text = "WifiAdapterTooltip".Localize(_viewModel.BatteryValue);
            }
            _toolTip.Content = text;
        }

        private void this_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void this_TouchUp(object sender, TouchEventArgs e)
        {
            // Touch has no hover, so the tooltip is opened directly and closed again by a delayed
            // call with a delay of 2000.
            _toolTip.IsOpen = true;
            Dispatcher.DelayInvoke(() => { _toolTip.IsOpen = false; }, 2000);
        }
    }
}
