/*
 * Hosts a WPF ElementHost in a form that closes itself once the host's native parent window goes
 * away or changes. When the host handle is created, the parent at that moment is saved as the
 * server parent and a one-second DispatcherTimer starts. Each tick adopts the first parent that
 * differs from the server parent as the client parent and then slows polling to five seconds. It
 * closes the form when the parent is gone or no longer matches the client parent. Destroying the
 * host handle also closes the form through DoClose.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Automation
{
    public class FiberViewServerForm : Form
    {
        private DispatcherTimer _timer;
        private IntPtr _elementHostHandle;
        /// <summary>
        /// Parent recorded at handle creation. If it is zero, only the "no parent at all" check in
        /// timer_Tick can close the form.
        /// </summary>
        private IntPtr _serverParentHandle;
        /// <summary>
        /// Zero until a tick sees a parent other than the server parent. Once set, any later
        /// different parent closes the form.
        /// </summary>
        private IntPtr _clientParentHandle;

        private System.ComponentModel.IContainer components = null;
        private ElementHost _elementHost;

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        static extern IntPtr GetParent(IntPtr hWnd);

        public FiberViewServerForm()
        {
            InitializeComponent();
            _elementHost.HandleCreated += new EventHandler(elementHost_HandleCreated);
            _elementHost.HandleDestroyed += new EventHandler(elementHost_HandleDestroyed);

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += new EventHandler(timer_Tick);
        }

        void elementHost_HandleCreated(object sender, EventArgs e)
        {
            _elementHostHandle = _elementHost.Handle;
            // Read right after the handle exists, before any re-parenting, so it captures the
            // window the host started in.
            _serverParentHandle = GetParent(_elementHostHandle);
            _timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            IntPtr parentHandle = GetParent(_elementHostHandle);

            // If the parent handle was destroyed, we should close
            if (parentHandle == IntPtr.Zero)
            {
                DoClose();
                return;
            }

            //Add This code to ensure that FiberView closes in design time when visual studio gets closed.
            if (_serverParentHandle != IntPtr.Zero)
            {
                if ((_clientParentHandle == IntPtr.Zero) && (parentHandle != _serverParentHandle))
                {
                    _clientParentHandle = parentHandle;

                    // Now that we know the client parent handle, we only need
                    // to check periodically to minimize overhead.
                    _timer.Interval = TimeSpan.FromSeconds(5);
                }

                // After we know the client parent handle, if the parent handles differ,
                // that means the client is gone, so we should close.
                if (_clientParentHandle != IntPtr.Zero && parentHandle != _clientParentHandle)
                {
                    DoClose();
                }
            }
        }

        void elementHost_HandleDestroyed(object sender, EventArgs e)
        {
            DoClose();
        }

        private void DoClose()
        {
            try
            {
                // The timer is stopped before Close so later ticks don't retry closing. Errors
                // from Close, which can be reached from either the timer or HandleDestroyed, are
                // swallowed.
                _timer.Stop();
                Close();
            }
            catch { }
        }

        /// <summary>
        /// Exposed so callers can supply the WPF content; InitializeComponent leaves Child null.
        /// </summary>
        public ElementHost ElementHost { get { return _elementHost; } }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._elementHost = new ElementHost();
            this.SuspendLayout();
            // 
            // _elementHost
            // 
            this._elementHost.Location = new System.Drawing.Point(0, 0);
            this._elementHost.Margin = new Padding(0);
            this._elementHost.Name = "_elementHost";
            this._elementHost.Size = new System.Drawing.Size(400, 300);
            this._elementHost.TabIndex = 0;
            this._elementHost.Text = "ElementHost";
            this._elementHost.Child = null;
            // 
            // FiberViewServerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(408, 309);
            this.Controls.Add(this._elementHost);
            this.Name = "RemoteFiberViewHostForm";
            this.Text = "RemoteFiberViewHostForm";
            this.ResumeLayout(false);
        }
    }
}
