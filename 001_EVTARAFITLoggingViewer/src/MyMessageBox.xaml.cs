using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EVTARA.FIT.Logging.Viewer
{
    /// <summary>
    /// Interaction logic for MyMessageBox.xaml
    /// </summary>
    public partial class MyMessageBox : Window
    {
        public MyMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any loss of focus closes the box. Reactivating the owner is queued at Background
        /// priority, so it runs after the close and deactivation have been processed.
        /// </summary>
        private void this_Deactivated(object sender, EventArgs e)
        {
            this.Close();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                // If running within a FeatureTest, Owner may not be set since referencing the window is blocked across assemblies
                if (Owner != null)
                {
                    this.Owner.Activate();
                }
            }));
        }
        public static void Show(string text, Window owner)
        {
            new MyMessageBox { textBlock = { Text = text }, Owner = owner }.Show();
        }
    }
}
