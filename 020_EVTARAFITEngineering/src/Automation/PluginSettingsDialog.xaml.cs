/*
 * Code-behind for a window that lets the user add plugin files and remove plugins listed in a
 * grid, passing each action to the shared PluginManager2 instance. Removal is reached through the
 * grid's context menu, and that menu only opens when the selected row is a plugin that is not
 * validated.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace EVTARA.FIT.Engineering.Automation
{
    /// <summary>
    /// Interaction logic for PluginSettingsDialog.xaml
    /// </summary>
    public partial class PluginSettingsDialog : Window
    {
        public PluginSettingsDialog()
        {
            InitializeComponent();
        }

        #region UI Events

        private void removePluginMI_Click(object sender, RoutedEventArgs e)
        {
            var plugin = _dataGrid.SelectedItem as PluginInfo;
            if (plugin != null)
            {
                PluginManager2.Instance.RemoveInactivePlugin(plugin);
            }
        }

        private void dataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var plugin = _dataGrid.SelectedItem as PluginInfo;
            if (plugin == null || plugin.Validated)
            {
                // Marking the event handled keeps the menu closed, so the remove item is offered
                // only for unvalidated plugins.
                e.Handled = true;
            }
        }

        private void addPluginBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Offers .dll and .exe as separate filter choices. The chosen path goes to the manager
            // as is.
            dlg.Filter = "dll files (*.dll)|*.dll|exe files (*.exe)|*.exe";

            if (dlg.ShowDialog() == true)
            {
                PluginManager2.Instance.AddPlugin(dlg.FileName);
            }
        }
        #endregion
    }
}
