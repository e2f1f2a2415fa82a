/*
 * Hosts the SCF connector definition lists: an available list and an on-device list, with copy
 * buttons between them. It also handles import name clashes for whatever setup model is the
 * DataContext. A clash opens a modal conflict dialog, and its choice is written back onto the
 * event arguments. Double-clicking an item runs the model's Edit command. The header and
 * button-text properties read and write the named XAML parts directly.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.DotNetCommons;
using System.Windows.Automation.Peers;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Connectors;

namespace EVTARA.FIT.FiberChek.UI.Connectors
{
    public partial class SCFConnectorSetupPage : UserControl
    {
        #region Constructor

        public SCFConnectorSetupPage()
        {
            InitializeComponent();
            // Labels are looked up in the translation tables once, at construction; both buttons
            // get the same text.
            LeftListHeader = TranslationTables.Lookup("Available:");
            RightListHeader = TranslationTables.Lookup("On Device:");
            MoveLeftButtonText = TranslationTables.Lookup("Copy");
            MoveRightButtonText = TranslationTables.Lookup("Copy");

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this_DataContextChanged);
        }

        /// <summary>
        /// Unhooks the old model before hooking the new one, so only the current model's import
        /// conflicts reach this page.
        /// </summary>
        void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var m = e.OldValue as SCFConnectorDefinitionSetup;
            if (m != null)
            {
                m.ImportConflict -= model_ImportConflict;
            }

            m = e.NewValue as SCFConnectorDefinitionSetup;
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
            // Owner is the nearest Window ancestor in the visual tree, or null if the page is not
            // inside a window.
            dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            dlg.ShowDialog();

            e.Resolution = dlg.Resolution;
            e.RepeatResolution = dlg.RepeatResolution;
        }
        #endregion Constructor

        #region Public Properties

        public string LeftListHeader
        {
            get { return _leftListHeader.Text; }
            set { _leftListHeader.Text = value; }
        }

        public string RightListHeader
        {
            get { return _rightListHeader.Text; }
            set { _rightListHeader.Text = value; }
        }

        public string MoveLeftButtonText
        {
            // Returns null when the button has no content, otherwise the content's string form.
            get { return _moveLeftBtn.Content == null ? null : _moveLeftBtn.Content.ToString(); }
            set { _moveLeftBtn.Content = value; }
        }

        public string MoveRightButtonText
        {
            get { return _moveRightBtn.Content == null ? null : _moveRightBtn.Content.ToString(); }
            set { _moveRightBtn.Content = value; }
        }

        public SCFConnectorDefinitionSetup Model
        {
            get
            {
                return DataContext as SCFConnectorDefinitionSetup;
            }
        }

        void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Model != null)
            {
                Model.Edit.Execute();
            }
        }

        #endregion Public Properties
    }
}
