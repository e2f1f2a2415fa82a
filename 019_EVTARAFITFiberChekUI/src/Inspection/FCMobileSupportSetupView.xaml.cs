/*
 * Code-behind for the mobile-support setup view: the activate button shows a modal key dialog and
 * passes the entered key to the FCMobileSupportSetup data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.FCMobile;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for FCMobileSupportSetupView.xaml
    /// </summary>
    public partial class FCMobileSupportSetupView : UserControl
    {
        public FCMobileSupportSetupView()
        {
            InitializeComponent();
        }

        private void activateBtn_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ActivationKeyDialog();
            dialog.Owner = this.GetParentWindow();
            var result = dialog.ShowDialog();
            if (result == true)
            {
                // If the DataContext is not an FCMobileSupportSetup, the key is discarded without
                // error.
                var model = DataContext as FCMobileSupportSetup;
                if (model != null)
                {
                    // Unlock is queued at Background priority, so it runs after this click handler
                    // and the closed dialog have returned.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            model.Unlock(dialog.ActivationKey);
                        }), DispatcherPriority.Background);
                }
            }

        }
    }
}
