/*
 * Code-behind for the job definitions page: Model is the DataContext cast to
 * IJobDefinitionManager, and double-clicking a list item runs the model's Edit command when a
 * model is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Application.Jobs;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Interaction logic for JobDefinitionsPage.xaml
    /// </summary>
    public partial class JobDefinitionsPage : UserControl
    {
        public JobDefinitionsPage() {
            InitializeComponent();
        }
        public IJobDefinitionManager Model {
            get { return (IJobDefinitionManager)this.DataContext; }
            set { this.DataContext = value; }
        }

        private void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (Model != null) {
                Model.Edit.Execute();
            }
        }
    }
}
