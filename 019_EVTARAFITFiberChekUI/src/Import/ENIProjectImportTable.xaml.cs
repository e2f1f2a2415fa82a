/*
 * Code-behind for a project list with two master toggles. One expands or collapses every item's
 * expander, and the other checks or clears every item's check box. Both work by walking the list
 * box's visual children and matching controls by name.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    /// <summary>
    /// Interaction logic for ENIProjectImportTable.xaml
    /// </summary>
    public partial class ENIProjectImportTable
    {

        public ENIProjectImportTable()
        {
            InitializeComponent();
        }

        private void expandAllBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Does nothing until the control is loaded, so a checked state applied during
            // initialization does not walk a tree that is not built yet.
            if (!IsLoaded)
                return;
            var expand = expandAllBtn.IsChecked == true;
            foreach (var b in _listBox.VisualChildren().OfType<ToggleButton>().Where(b=>b.Name=="expandBtn"))
                b.IsChecked = expand;
        }

        private void selectAllChkBx_Checked(object sender, RoutedEventArgs e)
        {
            bool select = selectAllChkBx.IsChecked == true;
            // Only check boxes named "checkBox" are touched, so any other check boxes inside the
            // item templates keep their state.
            foreach (var b in _listBox.VisualChildren().OfType<CheckBox>().Where(b => b.Name=="checkBox"))
                b.IsChecked = select;
        }

        /// <summary>
        /// Returns the inner list box's SelectedItems collection itself, not a copy.
        /// </summary>
        public System.Collections.IList SelectedItems { get { return _listBox.SelectedItems; } }

    }
}
