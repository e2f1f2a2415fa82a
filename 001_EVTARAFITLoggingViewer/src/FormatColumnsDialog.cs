/*
 * A dialog edits each column's render pattern and visibility. It matches the TextBoxes and
 * CheckBoxes placed directly in _grid to ViewModel.ColumnProperties by their Tag. Values are
 * loaded on construction and written back only when OK is pressed. PatternsChanged lets the caller
 * tell whether any pattern text was edited.
 */
using EVTARA.FIT.DotNetCommons;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.Logging.Viewer
{// namespace EVTARA.FIT.Logging.Viewer

   /// <summary>
   /// Interaction logic for FormatColumnsDialog.xaml
   /// </summary>
   public partial class FormatColumnsDialog : Window
   {
      ViewModel _model;

      /// <summary>
      /// Set to true by any text change routed to grid_TextChanged, and never set back to false.
      /// </summary>
      public bool PatternsChanged { get; private set; }

      public FormatColumnsDialog(ViewModel model)
      {
         InitializeComponent();
         _model = model;
         syncFromModel();
      }

      void syncFromModel()
      {
         foreach (var txtBox in _grid.Children.OfType<TextBox>())
         {
            string tag = MiscUtils.TryToString(txtBox.Tag);
            // Controls whose Tag is not a column key are left at their XAML values.
            if (_model.ColumnProperties.ContainsKey(tag))
            {
               txtBox.Text = _model.ColumnProperties[tag].RenderPattern;
            }
         }

         foreach (var chkBox in _grid.Children.OfType<CheckBox>())
         {
            string tag = MiscUtils.TryToString(chkBox.Tag);
            if (_model.ColumnProperties.ContainsKey(tag))
            {
               chkBox.IsChecked = _model.ColumnProperties[tag].IsVisible;
            }
         }
      }

      void syncToModel()
      {
         foreach (var txtBox in _grid.Children.OfType<TextBox>())
         {
            string tag = MiscUtils.TryToString(txtBox.Tag);
            // The indexer is used without a key check, so every TextBox and CheckBox in _grid
            // needs a Tag that is a key in ColumnProperties.
            _model.ColumnProperties[tag].RenderPattern = txtBox.Text;
         }

         foreach (var chkBox in _grid.Children.OfType<CheckBox>())
         {
            string tag = MiscUtils.TryToString(chkBox.Tag);
            // A null IsChecked counts as hidden.
            _model.ColumnProperties[tag].IsVisible = chkBox.IsChecked == true;
         }
      }

      void okayBtn_Click(object sender, RoutedEventArgs e)
      {
         syncToModel();
         this.DialogResult = true;
         this.Close();
      }

      void cancelBtn_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
      }

      void grid_TextChanged(object sender, TextChangedEventArgs e)
      {
         PatternsChanged = true;
      }

   }// class FormatColumnsDialog

}// namespace EVTARA.FIT.Logging.Viewer
