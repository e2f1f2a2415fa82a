/*
 * A WPF control that connects the DataContext model to the COM port chosen in its list, running
 * the connect on a pool thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Logging;
using System.Threading;

namespace EVTARA.FIT.Engineering
{
    /// <summary>Interaction logic for DiscoveryControls.xaml</summary>
    public partial class DiscoveryControls : UserControl
    {
        public DiscoveryControls()
        {
            InitializeComponent();           
        }

        public FITCommTest Model
        {
            get { return this.DataContext as FITCommTest; }
        }

        void usbComPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model == null)
            {
                return;
            }

            String comPort = _usbComPorts.SelectedItem as String;
            // A connect starts only when the selection is a string that differs from the model's
            // current connection string, so reselecting the port in use does nothing.
            if (comPort != null && Model.ConnectionString != comPort)
            {
                var m = Model;
                ThreadPool.QueueUserWorkItem(o => m.Connect(comPort));
            }
        }                                   
    }
}
