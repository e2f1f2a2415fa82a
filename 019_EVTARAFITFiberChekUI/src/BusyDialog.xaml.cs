/*
 * Shows a window only after a delay and, from the moment it is scheduled, blocks mouse and
 * keyboard input to an owner window. Show(owner, delayMS) sets the owner, hooks the owner's
 * preview input events and starts a timer. The timer's tick shows the window unless it has already
 * loaded. Loaded disables a button named "CloseButton" and marks the dialog open. Closed stops the
 * timer and unhooks the owner's handlers. Message can be read or written from any thread because
 * it marshals to the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for BusyDialog.xaml
    /// </summary>
    public partial class BusyDialog : CustomWindow
    {
        /// <summary>
        /// Acts as a one-shot timer: the tick stops it, so each Show call displays the dialog at
        /// most once.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// True from Loaded until Closed, so a tick arriving while the dialog is visible does not
        /// call Show again.
        /// </summary>
        bool _open;

        public BusyDialog()
        {
            InitializeComponent();
            _timer = new DispatcherTimer();
            _timer.Tick += timer_Tick;
            this.Loaded += this_Loaded;
            Closed += this_Closed;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            if (!_open)
            {
                // Calls the Window's own parameterless Show; the Show(Window, int) overload in
                // this class only schedules the display.
                base.Show();
            }
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Disabling the close button means the user cannot dismiss the busy dialog; it closes
            // only from code.
            var closeBtn = this.FindVisualChild<System.Windows.Controls.Button>(b => b.Name == "CloseButton");

            if (closeBtn != null)
            {
                closeBtn.IsEnabled = false;
            }
            _open = true;
        }

        private void this_Closed(object sender, EventArgs e)
        {
            _timer.Stop();
            _open = false;
            if (Owner != null)
            {
                // Removal works with new delegate instances because delegates compare equal by
                // target and method; without it the owner would keep swallowing input after close.
                Owner.PreviewMouseDown -= new MouseButtonEventHandler(owner_PreviewMouseDown);
                Owner.PreviewKeyDown -= new KeyEventHandler(owner_PreviewKeyDown);
            }
        }

        public string Message
        {
            get
            {
                // Called off the UI thread, the get and set run synchronously on the dispatcher
                // thread, because the text block may only be touched there.
                if (!this.Dispatcher.CheckAccess())
                    return (string)this.Dispatcher.Invoke(new Func<string>(() => { return textBlock.Text; }));
                return textBlock.Text;
            }
            set
            {
                if (!this.Dispatcher.CheckAccess())
                    this.Dispatcher.Invoke(new Action<string>(s => { this.textBlock.Text = s; }), value);
                else
                    this.textBlock.Text = value;
            }
        }

        public void Show(Window owner, int delayMS)
        {
            Owner = owner;
            if (owner != null)
            {
                // The owner is blocked from here on, including during the delay before the dialog
                // appears.
                owner.PreviewMouseDown += new MouseButtonEventHandler(owner_PreviewMouseDown);
                owner.PreviewKeyDown += new KeyEventHandler(owner_PreviewKeyDown);
            }
            _timer.Interval = TimeSpan.FromMilliseconds(delayMS);
            _timer.Start();
        }

        void owner_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the preview event handled stops it from reaching any control inside the
            // owner.
            e.Handled = true;
        }

        void owner_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

    }
}
