/*
 * A Windows Forms window with one button that, on a thread-pool thread, asks the attached device
 * to turn Bluetooth on and report its Bluetooth address, then opens a Bluetooth stream to that
 * address and shows a BluetoothWindow over it. Each device request waits 1000 ms at most, and a
 * timeout, command error or unparsable address logs a warning and ends the attempt.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using InTheHand.Net.Sockets;
using System.Threading;
using EVTARA.FIT.Communication.Streams;
using InTheHand.Net;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.Engineering
{
    public class AuxControlsForm : Form
    {
        private FITCommTest _model;
        private System.ComponentModel.IContainer components;
        private Button bthConnectBtn;

        public AuxControlsForm(MainWindow mainWindow, FITCommTest model)
        {
            InitializeComponent();
            MainWindow = mainWindow;
                                     
            Model = model;
        }

        public const int TANTOR_COD = 2361092;

        public MainWindow MainWindow { get; set; }

        public FITCommTest Model
        {
            get { return _model; }
            private set { _model = value; }
        }

        /// <summary>
        /// BTConnect is queued on the thread pool so the blocking device requests and the Bluetooth
        /// connect do not hold the UI thread.
        /// </summary>
        private void bthConnectBtn_Click(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(o => 
                                             {
                                                 BTConnect();                                             
                                             });            
        }

        private void BTConnect()
        {
            var reply = Model.Device.SendAndReceive("BT ON", 1000);
            // The first reply must be exactly "TRUE"; for the address request below, only a
            // timeout or command error ends the attempt.
            if (reply.TimedOut || reply.Response != "TRUE")
            {
                FITCommTest.Logger.Warn("Failed to turn BT on");
                return;
            }
           
            reply = Model.Device.SendAndReceive("BTAddress", 1000);
            if (reply.TimedOut || reply.CmdError)
            {                
                FITCommTest.Logger.Warn("Failed to get BT address");
                return;
            }
                     
            BluetoothAddress address;
            if (!BluetoothAddress.TryParse(reply.Response, out address))
            {
                FITCommTest.Logger.Warn("Failed to get BT address");
                return;
            }
            var remoteDevice = new BluetoothDeviceInfo(address);
            // The constant above is passed as the only element of the array argument, with 256 as
            // the last argument.
            var btStream = new BluetoothStream(remoteDevice, new [] { TANTOR_COD }, 256);
            btStream.Connect();
           
            if (btStream.IsConnected)
            {                
                // BTConnect runs on a pool thread, so the window is created through BeginInvoke on
                // the form's thread; the stream is handed to that window and not disposed here.
                Action invokeAction = () => new BluetoothWindow(btStream).Show();
                this.BeginInvoke(invokeAction);                
            }
            else
            {
                MessageBox.Show("Failed to connect.");
                // Only on a failed connect is the stream disposed here.
                btStream.Dispose();
            }            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.bthConnectBtn = new Button();
            this.SuspendLayout();
            // 
            // bthConnectBtn
            // 
            this.bthConnectBtn.Location = new Point(13, 13);
            this.bthConnectBtn.Name = "bthConnectBtn";
            this.bthConnectBtn.Size = new Size(145, 23);
            this.bthConnectBtn.TabIndex = 0;
            this.bthConnectBtn.Text = "Tantor Bluetooth Connect";
            this.bthConnectBtn.UseVisualStyleBackColor = true;
            this.bthConnectBtn.Click += new EventHandler(this.bthConnectBtn_Click);
            // 
            // AuxControlsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(309, 362);
            this.Controls.Add(this.bthConnectBtn);
            this.Name = "AuxControlsForm";
            this.Text = "FIT Comm Test - Aux. Controls";
            this.ResumeLayout(false);
        }
    }
}
