/*
 * Modal window that shows firmware download progress; its cancel button only closes it, and the
 * owning view decides what the close means.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Firmware
{
    /// <summary>
    /// Interaction logic for DownloadProgressDialog.xaml
    /// </summary>
    public partial class DownloadProgressDialog : CustomWindow
    {
        public DownloadProgressDialog()
        {
            InitializeComponent();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The owning view sets this before closing the window, so its Closed handler counts the
        /// close as completion rather than cancellation.
        /// </summary>
        public bool DownloadFinished { get; set; }
    }
}
