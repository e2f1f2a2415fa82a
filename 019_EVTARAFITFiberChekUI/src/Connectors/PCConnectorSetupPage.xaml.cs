/*
 * Hosts the PC connector definition list and resolves import name clashes for whatever setup model
 * is the DataContext. It does this by opening a modal conflict dialog and writing the user's
 * choice back onto the event arguments. Double-clicking a list item runs the model's Edit command.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Connectors;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Connectors
{
    /// <summary>
    /// Interaction logic for PCConnectorSetupPage.xaml
    /// </summary>
    public partial class PCConnectorSetupPage : UserControl
    {
        public PCConnectorSetupPage()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this_DataContextChanged);
        }

        /// <summary>
        /// Moving the handler from the old model to the new one keeps a replaced model from still
        /// raising dialogs on this page.
        /// </summary>
        void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var m = e.OldValue as PCConnectorDefinitionSetup;
            if (m != null)
            {
                m.ImportConflict -= model_ImportConflict;
            }

            m = e.NewValue as PCConnectorDefinitionSetup;
            if (m != null)
            {
                m.ImportConflict += model_ImportConflict;
            }
        }

        void model_ImportConflict(object sender, NameConflictEventArgs e)
        {
            var dlg = new ImportConnectorNameConflictDialog();
            dlg.FileName = e.Name;
            dlg.FileNameRenamed = e.NameRenamed;
            dlg.RemainingConflictCount = e.RemainingConflictCount;
            // The owner is the nearest window above this page in the visual tree, or null when
            // there is none.
            dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            dlg.ShowDialog();

            // Resolution and RepeatResolution are read only after ShowDialog returns, once the
            // user has closed the dialog.
            e.Resolution = dlg.Resolution;
            e.RepeatResolution = dlg.RepeatResolution;
        }

        public PCConnectorDefinitionSetup Model
        {
            get
            {
                return DataContext as PCConnectorDefinitionSetup;
            }
        }
        void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Model != null)
            {
                Model.Edit.Execute();
            }
        }
    }
}
