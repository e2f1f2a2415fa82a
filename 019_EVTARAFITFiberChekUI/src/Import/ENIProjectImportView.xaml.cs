/*
 * View for choosing, deleting, refreshing and importing projects through an injected import
 * workflow that is also its DataContext. Importing opens ENIProjectImportDialog for the first
 * selected project. Afterwards, if a remembered checkbox is ticked and no unexpected error
 * occurred, it opens the imported project's folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.Logging;


namespace EVTARA.FIT.FiberChek.UI.Import
{
    /// <summary>
    /// Interaction logic for ENIProjectImportView.xaml
    /// </summary>
    public partial class ENIProjectImportView : System.Windows.Controls.UserControl
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(ENIProjectImportView));

        private IENIProjectImportWorkflow _model;
        private IMessageBoxService _msgBoxSvc;
        private IRuntimePropertyScope _runtimeProps;
        private INotificationService _noteSvc;
        private IUnityContainer _container;
        private Window _window;

        public ENIProjectImportView(
            IMessageBoxService msgBoxSvc,
            IRuntimePropertyScope runtimeProps,
            INotificationService noteSvc,
            IUnityContainer container)
        {
            ReferenceCounter.AddReference(this);
            this.InitializeComponent();
            _msgBoxSvc = msgBoxSvc;
            // Both checkboxes default to checked only when PersistentProperties holds no saved
            // IsChecked value for their key.
            if (PersistentProperties.GetValue("ENIShowAfterImportChkBx", ToggleButton.IsCheckedProperty) == DependencyProperty.UnsetValue)
            {
                _showAfterImportChkBx.IsChecked = true;
            }
            if (PersistentProperties.GetValue("ENIIncludeFCProUserInfoChkBx", ToggleButton.IsCheckedProperty) == DependencyProperty.UnsetValue)
            {
                _showLocalUserInfoChkBx.IsChecked = true;
            }
            _runtimeProps = runtimeProps;
            _noteSvc = noteSvc;
            _container = container;
        }

        /// <summary>
        /// Set by Unity property injection. Assigning a different workflow also makes it the
        /// DataContext, while assigning the same instance again does nothing.
        /// </summary>
        [Dependency]
        public IENIProjectImportWorkflow Model
        {
            get { return _model; }
            set 
            { 
                if (_model != value)
                {
                    _model = value;
                    this.DataContext = value;
                }
            }
        }

        private void chooseFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            // GetFullPath resolves a relative destination against the current directory, and the
            // browser starts there only if that folder exists.
            var currentPath = Path.GetFullPath(Model.ImportDestinationPath);
            if (Directory.Exists(currentPath))
            {
                dlg.SelectedPath = currentPath;
            }
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                Model.ImportDestinationPath = dlg.SelectedPath;
            }
        }

        private void deleteDataBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the first selected ProjectInfo is used, and with no selection nothing happens.
            var selectedProjectName = _projectTable.SelectedItems.OfType<ProjectInfo>().Select(p => p.Name).FirstOrDefault();
            if (selectedProjectName == null) return;
            var warning = "DeleteProjectWarning".Localize(selectedProjectName);
            if (_msgBoxSvc.Show(warning, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Confirmation) == MessageBoxResponse.Yes)
            {
                Model.DeleteProject(selectedProjectName);
            }
        }


        private void refreshBtn_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshAsync();
        }


        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            var selectedProjectName = _projectTable.SelectedItems.OfType<ProjectInfo>().Select(p => p.Name).FirstOrDefault();
            if (selectedProjectName != null)
            {
                // The user-info choice is written to the shared workflow before the dialog starts
                // the import.
                Model.IncludeFCProUserInfo = _showLocalUserInfoChkBx.IsChecked == true;
                var dlg = new ENIProjectImportDialog(Model, selectedProjectName, _noteSvc, _msgBoxSvc);
                dlg.Owner = Window.GetWindow(this);
                dlg.ShowDialog();

                // Process.Start passes the combined destination and project name to the shell. Any
                // failure, such as a missing folder, is ignored.
                if (_showAfterImportChkBx.IsChecked == true && !dlg.UnexpectedError)
                {
                    try
                    {
                        Process.Start(Path.Combine(Model.ImportDestinationPath, selectedProjectName));
                    }
                    catch
                    {
                        // swallow error
                    }
                }
            }
        }

        private void RefreshAsync()
        {
            // Model.Refresh runs at Background priority after the click handler returns. The Model
            // instance is captured when the delegate is created.
            this.Dispatcher.BeginInvoke(new Action(Model.Refresh), DispatcherPriority.Background);
        }

        private void cmbBx_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handling the wheel in the preview phase means the ComboBox never receives it.
            e.Handled = true;
        }
    }
}
