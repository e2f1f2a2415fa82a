/*
 * A WPF window that runs a Bluetooth device discovery while it is constructed and counts the
 * devices whose name starts with "TANTOR"; its button runs BTTest1 on a thread-pool thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Communication.Streams;
using System.Threading;
using InTheHand.Net.Sockets;


namespace EVTARA.FIT.Engineering
{  
    public partial class BTTestsForm : Window
    {
        private FITCommTest _model;

        public BTTestsForm(FITCommTest model)
        {
            InitializeComponent();
            _model = model;

            BluetoothClient client = new BluetoothClient();
            // The first argument caps the result at 255 devices; the call runs inside the
            // constructor, so the window is not ready until discovery returns.
            var devices = client.DiscoverDevices(255, false, true, false, false);
            int count = 0;
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i].DeviceName.StartsWith("TANTOR"))
                {
                    count++;
                }
            }
                               
        }                        
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(o => BTTest1());
        }

        private void BTTest1()
        {
            // The loop sleeps 1 s, then 2 s, up to 315 s, so it runs for 1+2+…+315 = 49,770
            // seconds in all, with txtMsg following the same values ("ECH 1000", "ECH 2000", …).
            for (int i = 1; i < 316; i++)
            {
                String txtMsg = "ECH " + Convert.ToString( i*1000 );
                System.Threading.Thread.Sleep(i*1000);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
