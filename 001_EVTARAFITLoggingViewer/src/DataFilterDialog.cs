/*
 * A dialog edits a working LoggingEventQuery together with the event-count limit, and writes them
 * to the ViewModel only when OK is pressed. The working query is built from the model's current
 * filter, or is new when there is none, and is bound to the embedded filter editor. The two count
 * controls start from the model's values.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.Logging.Viewer
{// namespace EVTARA.FIT.Logging.Viewer

   /// <summary>
   /// Interaction logic for DataFilterDialog.xaml
   /// </summary>
   public partial class DataFilterDialog : Window
   {
      ViewModel _model;
      LoggingEventQuery _filter;

      public DataFilterDialog(ViewModel model)
      {
         InitializeComponent();
         _model = model;

         if (_model.DataFilter != null)
         {
            // The editor works on a new query built from the current filter rather than on the
            // model's own DataFilter instance.
            _filter = new LoggingEventQuery(_model.DataFilter);
         }
         else
         {
            _filter = new LoggingEventQuery();
         }

         this._filterEditor.DataContext = _filter;
         this.maxCountChkBx.IsChecked = _model.EnableEventCountThreshold;
         this.maxCountNumBox.Value = _model.EventCountThreshold;
      }

      void syncToModel()
      {
         _model.DataFilter = _filter;
         _model.EnableEventCountThreshold = this.maxCountChkBx.IsChecked == true;
         // An empty number box gives a null Value, and in that case the model keeps its previous
         // EventCountThreshold.
         if (this.maxCountNumBox.Value.HasValue)
         {
            _model.EventCountThreshold = this.maxCountNumBox.Value.Value;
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
         // syncToModel is not called, so nothing is assigned to the model. DialogResult stays
         // unset, so ShowDialog returns false.
         this.Close();
      }
   }// class DataFilterDialog

}// namespace EVTARA.FIT.Logging.Viewer
