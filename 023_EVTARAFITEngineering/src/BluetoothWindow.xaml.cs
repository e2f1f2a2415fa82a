/*
 * Opens the given Bluetooth stream, wraps it in a binary message stream and a device object, and
 * lets the user send typed text to the device or request a still image. The capture button
 * subscribes to the device's still-image event, sends two commands and waits on a handle that the
 * event handler sets, then reports how long it took. Closing the window disposes the device and
 * the stream, and can queue removal of the Bluetooth pairing on a pool thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.Engineering
{
    /// <summary>
    /// Interaction logic for BluetoothWindow.xaml
    /// </summary>
    public partial class BluetoothWindow : Window
    {
        
        private BluetoothStream _btStream;
        private SCFGenericDevice2 _device;
        /// <summary>
        /// Created for each capture and set back to null afterwards; the event handler only signals
        /// while it is non-null, so images that arrive outside a capture are ignored.
        /// </summary>
        private PseudoWaitHandle _stillImageWait;

        public BluetoothWindow(BluetoothStream btStream)
        {
            InitializeComponent();

            _btStream = btStream;
            // The window takes ownership of the stream from here and disposes it in OnClosed.
            _btStream.Open();
            SCFBinaryMsgStream ss = SCFBinaryMsgStream.Get(_btStream);
            _device = new SCFGenericDevice2(ss);
        }

        private void sendTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops Return from reaching the text box; the text is
                // sent unchanged and the box is not cleared.
                e.Handled = true;

                if (_device != null)
                {
                    _device.Send(sendTxtBx.Text);
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            _device.Dispose();
            _btStream.Dispose();

            if (unpairChkBx.IsChecked == true )
            {
                // Unpairing runs on a pool thread so closing the window does not wait for it.
                ThreadPool.QueueUserWorkItem(
                    (o) =>
                    {
                        InTheHand.Net.Bluetooth.BluetoothSecurity.RemoveDevice(_btStream.DeviceInfo.DeviceAddress);
                    }
                    );
            }
        }

        private void capBtn_Click(object sender, RoutedEventArgs e)
        {
            // Subscribing and creating the handle before any command is sent means an image that
            // arrives at once still finds a handle to set.
            _device.NewStillImage += device_NewStillImage;
            _stillImageWait = new PseudoWaitHandle();

            // Show capture progress
            Cursor = Cursors.Wait;
            DateTime start = DateTime.Now;        

            _device.Send("USBAPP PCM");
            _device.Send("CAP");  

            // This blocks the UI thread until device_NewStillImage signals, for at most the 15
            // seconds the main program allows a still image, so the window does not respond
            // during the transfer and the wait cursor may not repaint.
            bool received = _stillImageWait.WaitOne(15000);
            double t = (DateTime.Now - start).TotalSeconds;

            Cursor = null;
            Console.WriteLine("Transfer time = {0:f1} ", t);
            _stillImageWait = null;
            
            // Unsubscribing here stops images that arrive later from reaching the handler.
            _device.NewStillImage -= device_NewStillImage;


            MessageBox.Show(received ? string.Format("Transfer time = {0:f1} ", t) : "No image received");
        }

        void device_NewStillImage(object sender, VideoImageEventArgs e)
        {
            if (_stillImageWait != null)
            {
                _stillImageWait.Set();
            }
        }
    }
}
