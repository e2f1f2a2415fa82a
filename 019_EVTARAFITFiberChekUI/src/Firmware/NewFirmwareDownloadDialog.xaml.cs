/*
 * Asks whether to download available firmware updates and offers an auto-check option. The
 * window's width is taken from a resource and scaled. The window opens off-screen, and once it has
 * loaded and knows its real size, it is moved to the center of its owner. The download button is
 * the only path that gives a true dialog result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.Firmware;

namespace EVTARA.FIT.FiberChek.UI.Firmware
{
    /// <summary>
    /// Interaction logic for NewFirmwareDownloadDialog.xaml
    /// </summary>
    public partial class NewFirmwareDownloadDialog : CustomWindow
    {
        public static readonly object DesignerData;

        public NewFirmwareDownloadDialog()
        {
            InitializeComponent();

            // The resource must exist and hold a double, or the unboxing throws.
            double width = (double)TryFindResource("NewFWDownloadDialog_Width");

            // scale our width by the global ui scaling ratio
            object scalingRatio = TryFindResource("GlobalUIScaling");
            // A base width of 400 with scaling of 1.5 gives 600. A missing or non-double scaling
            // value leaves the width unscaled.
            if( scalingRatio != null &&
                scalingRatio is double )
            {
                width *= (double)scalingRatio;
            }
            Width = width;

            WindowStartupLocation = WindowStartupLocation.Manual;
            // The window starts off-screen so it is not seen at a wrong spot before the Loaded
            // handler places it.
            Left = -1000;
            Top = -1000;
            Loaded += this_Loaded;
        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner != null)
            {
                // The window is centered using its actual size. With the owner at Left 100 and
                // width 800 and this window 600 wide, Left becomes 100 + 0.5 × 200 = 200.
                Left = Owner.Left + 0.5 * (Owner.ActualWidth - ActualWidth);
                Top = Owner.Top + 0.5 * (Owner.ActualHeight - ActualHeight);
            }
            else
            {
                Left = 0;
                Top = 0;
            }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set here, so ShowDialog returns false and the caller treats this
            // as declining the download.
            Close();
        }

        private void downloadBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        public IList<IFirmwarePackageUpdateInfo> Updates
        {
            get
            {
                // The update list is kept as the DataContext so the XAML binds to it directly.
                return (IList<IFirmwarePackageUpdateInfo>)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public bool AutoCheckForUpdates
        {
            get
            {
                return (autoCheckForUpdates.IsChecked == true);
            }
            set
            {
                autoCheckForUpdates.IsChecked = value;
            }
        }
    }
}
