/*
 * A user control edits one LoggingEventQuery held as its DataContext. Buttons add an empty child
 * query, clear all children or remove the one selected in the grid, and a check box picks how
 * children combine, checked meaning OR and unchecked AND. The check box is set from the query
 * whenever the DataContext changes, and the handlers write back to it through Model.
 */
using EVTARA.FIT.Logging;
using log4net.Core;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.Logging.Viewer
{// namespace EVTARA.FIT.Logging.Viewer

   public partial class CompositeFilterEditor : UserControl
   {
      public CompositeFilterEditor()
      {
         InitializeComponent();

         // Brings the check box in line with each newly bound query. If the new context is not a
         // LoggingEventQuery, the box keeps its previous state.
         this.DataContextChanged += (o, e) =>
         {
            if (e.NewValue is LoggingEventQuery)
            {
               this.booleanOpChkBx.IsChecked = (e.NewValue as LoggingEventQuery).ChildrenOperator == BooleanOperator.OR;
            }
         };
      }

      public LoggingEventQuery Model
      {
         // A plain cast, so a DataContext of another type throws here, and a null context makes
         // the handlers below fail on Model.
         get { return (LoggingEventQuery)this.DataContext; }
         set { this.DataContext = value; }
      }

      private void addIncFilterBtn_Click(object sender, RoutedEventArgs e)
      {
         Model.Children.Add(new LoggingEventQuery());
      }

      private void clearIncFilters_Click(object sender, RoutedEventArgs e)
      {
         Model.Children.Clear();
      }

      private void removeIncFilterBtn_Click(object sender, RoutedEventArgs e)
      {
         // A SelectedIndex of -1 means no row is selected. Otherwise the child at that same
         // position in Children is removed.
         if (this._dataGrid.SelectedIndex > -1)
         {
            Model.Children.RemoveAt(this._dataGrid.SelectedIndex);
         }
      }

      private void booleanOpChkBx_Checked(object sender, RoutedEventArgs e)
      {
         // IsChecked is a nullable bool, so only true gives OR; both false and null give AND.
         if (this.booleanOpChkBx.IsChecked == true)
         {
            Model.ChildrenOperator = BooleanOperator.OR;
         }
         else
         {
            Model.ChildrenOperator = BooleanOperator.AND;
         }
      }

   }// class CompositeFilterEditor

}// namespace EVTARA.FIT.Logging.Viewer
