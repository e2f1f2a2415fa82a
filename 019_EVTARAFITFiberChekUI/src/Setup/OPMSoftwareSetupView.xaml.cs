/*
 * Code-behind for an OPM software setup view that lets the user pick an archive folder in a
 * Windows Forms folder browser. The choice is logged and, if confirmed, written to the model's
 * ArchiveFolder.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public partial class OPMSoftwareSetupView : UserControl
    {
        public OPMSoftwareSetupView()
        {
            InitializeComponent();
        }

        public OPMSoftwareSetup Model
        {
            get { return (OPMSoftwareSetup)DataContext; }
            set { DataContext = value; }
        }

        private void chooseLogDirBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The browser opens on the current log directory when one is set, and at its own
            // default otherwise.
            if (!string.IsNullOrEmpty(Model.Settings.LogFileDir))
            {
                dialog.SelectedPath = Model.Settings.LogFileDir;
            }

            var result = dialog.ShowDialog();

            // Logged for every result, cancel included; only OK below changes the model.
            FTreeNode.Logger.Info("FolderBrowserDialog: Result={0}, Path=\"{1}\"", result, dialog.SelectedPath);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Model.ArchiveFolder = dialog.SelectedPath;
            }
        }
    }
}
