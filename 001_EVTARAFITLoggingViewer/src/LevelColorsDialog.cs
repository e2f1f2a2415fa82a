/*
 * A dialog edits the display colour of each log4net Level through Xceed colour pickers in _grid,
 * keyed by the Level stored in each picker's Tag. Colours are loaded from ViewModel.LevelColors
 * when the dialog is built and copied back only when OK is pressed; Cancel only closes.
 */
using log4net.Core;
using log4net.Repository.Hierarchy;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.Logging.Viewer
{// namespace EVTARA.FIT.Logging.Viewer

   /// <summary>
   /// Interaction logic for LevelColorsDialog.xaml
   /// </summary>
   public partial class LevelColorsDialog : Window
   {
      ViewModel _model;

      public LevelColorsDialog(ViewModel model)
      {
         InitializeComponent();
         _model = model;
         syncFromModel();
      }

      void syncFromModel()
      {
         // Each picker's Tag must be a distinct Level. The cast throws on any other Tag, and
         // ToDictionary throws on a duplicate level.
         var colorPickers = _grid.Children.OfType<Xceed.Wpf.Toolkit.ColorPicker>().ToDictionary(c => (Level)c.Tag);

         foreach (var level in _model.LevelColors.Keys)
         {
            // Levels in the model that have no picker are skipped.
            if (colorPickers.ContainsKey(level))
            {
               colorPickers[level].SelectedColor = _model.LevelColors[level];
            }
         }
      }

      void syncToModel()
      {
         var colorPickers = _grid.Children.OfType<Xceed.Wpf.Toolkit.ColorPicker>().ToDictionary(c => (Level)c.Tag);

         foreach (var level in colorPickers.Keys)
         {
            // The write is driven by the pickers, so every picker's colour is assigned, including
            // levels the model did not list when the dialog opened.
            _model.LevelColors[level] = colorPickers[level].SelectedColor;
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

   }// class LevelColorsDialog

}// namespace EVTARA.FIT.Logging.Viewer
