/*
 * A modal prompt that collects an activation key as text and closes, with OK or Cancel reported as
 * the dialog result when it was opened modally.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for ActivationKeyDialog.xaml
    /// </summary>
    public partial class ActivationKeyDialog : CustomWindow
    {
        public ActivationKeyDialog()
        {
            InitializeComponent();
        }

        public string ActivationKey
        {
            get { return _textBox.Text; }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // WPF throws if DialogResult is set on a window not opened with ShowDialog, so the
            // result is only set while the thread is modal.
            if (ComponentDispatcher.IsThreadModal)
            {
                DialogResult = true;
            }
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ComponentDispatcher.IsThreadModal)
            {
                DialogResult = false;
            }
            Close();
        }
    }
}
