/*
 * Dialog that collects a password, optionally with a second entry to confirm it. The OK button and
 * the Return key both run DoVerify. On success the dialog closes with DialogResult true. On
 * failure it stays open and refocuses the first box with its text selected. Cancel closes with
 * DialogResult false without any check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : CustomWindow
    {
        public PasswordDialog()
        {
            InitializeComponent();
            // Focus is set on Loaded so the first box has the caret when the window appears.
            Loaded += delegate { passwordBox1.Focus(); };
        }

        public static readonly DependencyProperty MessageTextProperty =
            DependencyProperty.Register("MessageText", typeof(string), typeof(PasswordDialog), new FrameworkPropertyMetadata((string)null));

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the two entries must match unless a caller turns this off or
        /// supplies CustomVerifyCallback.
        /// </summary>
        public static readonly DependencyProperty ShowVerifyFieldProperty =
            DependencyProperty.Register("ShowVerifyField", typeof(bool), typeof(PasswordDialog), new FrameworkPropertyMetadata(true));
        
        public bool ShowVerifyField
        {
            get { return (bool)GetValue(ShowVerifyFieldProperty); }
            set { SetValue(ShowVerifyFieldProperty, value); }
        }

        public string EnteredPassword {get {return passwordBox1.Password;}}

        public string VerifyPassword { get { return passwordBox2.Password; } }

        public Func<bool> CustomVerifyCallback { get; set; }

        private void okayCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isOkayBtn = (sender == okayBtn);
            if (isOkayBtn)
            {
                // Marking the event handled on failure is what keeps the dialog open below.
                e.Handled = !DoVerify();
            }
            if (!e.Handled)
            {
                DialogResult = isOkayBtn;
                Close();
            }
        }

        private bool DoVerify()
        {
            bool pass = false;
            if (CustomVerifyCallback != null)
            {
                // A callback, when set, replaces the built-in match check entirely.
                pass = CustomVerifyCallback();
            }
            else
            {
                // With the verify field hidden, any entry passes, including an empty one.
                pass = !ShowVerifyField || EnteredPassword == VerifyPassword;
            }
            if (!pass)
            {
                // Background priority lets the current click or key handling finish before focus
                // moves back.
                this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    passwordBox1.Focus();
                    passwordBox1.SelectAll();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            return pass;
        }

        private void this_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && DoVerify())
            {
                DialogResult = true;
                Close();
            }
            else if (e.Key == Key.Tab && passwordBox2.IsKeyboardFocused)
            {
                // Tab is not marked handled, so the deferred call runs after the default Tab move
                // and sends focus back to the first box.
                this.Dispatcher.BeginInvoke(new Action(() => passwordBox1.Focus()));
            }
        }
    }
}
