/*
 * A diagnostics window that lists the model's trace messages in a data grid through a filtered
 * CollectionViewSource, sends typed text to the USB device, and copies or clears the log. The
 * constructor links the "messagesCVS" resource to model.Messages and tests each item against the
 * model's MessageFilter. It runs that filter again whenever the filter reports an update. It
 * scrolls to the newest row when the message count changes and AutoScroll is on. The grid's
 * ScrollViewer is looked up only once the window has loaded, so auto-scroll does nothing before
 * then.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons; 
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.OPM.Diagnostics;
using EVTARA.FIT.USBPowerMeter;


namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Interaction logic for PowerChekDiagnosticsWindow.xaml
    /// </summary>
    public partial class PowerChekDiagnosticsWindow : Window
    {
        /// <summary>
        /// Resource declared in the window's XAML; its View is refreshed whenever the message
        /// filter changes.
        /// </summary>
        private CollectionViewSource _cvs;
        private PowerChekDiagnosticsModel _model;
        /// <summary>
        /// Stays null until Loaded, because the grid's visual children do not exist before the
        /// window is laid out.
        /// </summary>
        private ScrollViewer _dataGridScrollViewer;

        public PowerChekDiagnosticsWindow(
            PowerChekDiagnosticsModel model)
        {
            InitializeComponent();

            _model = model;
            this.DataContext = model;

            _cvs = (CollectionViewSource)this.FindResource("messagesCVS");
            _cvs.Source = model.Messages;
            _cvs.Filter += cvs_Filter;

            ((INotifyPropertyChanged)model.Messages).PropertyChanged += message_PropertyChanged;
            model.MessageFilter.Updated += messageFilter_Updated;

            this.Loaded += this_Loaded;
        }

        private void cvs_Filter(object sender, FilterEventArgs e)
        {
            TraceMessageInfo msg = e.Item as TraceMessageInfo;
            // Items that are not TraceMessageInfo are always shown; only trace messages are tested
            // against the filter.
            if (msg != null)
            {
                e.Accepted = this.Model.MessageFilter.Passes(msg);
            }
            else
            {
                e.Accepted = true;
            }
        }

        public PowerChekDiagnosticsModel Model
        {
            get
            {
                return _model;
            }
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            _dataGridScrollViewer = _dataGrid.VisualChildren().OfType<ScrollViewer>().FirstOrDefault();
        }

        private void message_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Count changes, meaning messages added or removed, trigger scrolling; other
            // property changes are ignored.
            if (e.PropertyName == "Count")
            {
                if (this.Model.AutoScroll && _dataGridScrollViewer != null) {
                    _dataGridScrollViewer.ScrollToEnd();
                }
            }
        }

        private void messageFilter_Updated()
        {
            // The refresh is queued on the window's dispatcher at Background priority, so it runs
            // on the UI thread whatever thread raised Updated.
            Dispatcher.BeginInvoke((Action)( ()=> {
                // refresh the cvs's view, which will automatically update anything on-screen that's
                // associated with it
                
                _cvs.View.Refresh();

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void sendTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && this.Model != null)
            {
                // The whole text box content is sent, and SelectAll keeps that text selected so it
                // can be resent or typed over.
                this.Model.WriteToUSB(_sendTxtBx.Text);
                _sendTxtBx.SelectAll();
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // force the textbox to lose focus a little later on

                Dispatcher.BeginInvoke((Action)(() => {
                    // Making the window the focused element of its own focus scope takes logical
                    // focus away from the text box once the key handling has finished.
                    System.Windows.Input.FocusManager.SetFocusedElement(this, this);
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            _model.ClearMessages();
        }

        private void copyAllMI_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // _dataGrid.Items follows the filtered view, so only rows that pass the current filter
            // are copied.
            foreach (TraceMessageInfo message in _dataGrid.Items.OfType<TraceMessageInfo>())
            {
                // Each line is minutes:seconds.milliseconds, a tab, then the text; a time of 1 h
                // 03 min 07.250 s is written as 03:07.250, because hours are dropped.
                sb.AppendFormat("{0:mm\\:ss\\.fff}\t{1}", message.Timestamp, message.Message);
                sb.AppendLine();
            }
            Clipboard.SetText(sb.ToString());
        }
    }
}
