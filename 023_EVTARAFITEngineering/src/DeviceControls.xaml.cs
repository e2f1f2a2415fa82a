/*
 * A WPF control that reads its FITCommTest model from DataContext on each use: Return in the send
 * box sends the box's text to the device, and the unlock button runs the device's Unlock with 1000
 * on a pool thread and logs the result. Both do nothing while no model or no device is present.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.Engineering
{
    /// <summary>Interaction logic for DeviceControls.xaml</summary>
    public partial class DeviceControls : UserControl
    {
        public DeviceControls()
        {
            InitializeComponent();            
        }

        public FITCommTest Model
        {
            get { return this.DataContext as FITCommTest; }
        }

        void sendTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (Model != null && Model.Device != null)
                {
                    // The key is marked handled only when the text is actually sent, so Return
                    // without a device still reaches other handlers.
                    e.Handled = true;
                    Model.Device.Send(sendTxtBx.Text);
                }
            }
        }

        void unlockBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null && Model.Device != null)
            {
                // The model is captured on the UI thread so the pool thread never reads
                // DataContext itself.
                var m = Model;
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                                                                  {
                                                                      bool unlocked = m.Device.Unlock(1000);
                                                                      FITCommTest.Logger.Debug("Unlocked = " + unlocked);
                                                                  });
            }
        }
        
    }
}
