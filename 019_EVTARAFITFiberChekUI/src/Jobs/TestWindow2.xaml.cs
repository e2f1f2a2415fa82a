/*
 * Test window that loads one job definition file when it is built, wraps it in a
 * JobDefinitionEditModel, and binds that model's fiber map cells, column labels and row labels to
 * its grid. The member paths are set before the first load, so cells show TestName and headers
 * show Text.
 */
using System.Windows;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Application.Jobs;

namespace EVTARA.FIT.FiberChek.UI.Jobs
{
    /// <summary>
    /// Interaction logic for TestWindow2.xaml
    /// </summary>
    public partial class TestWindow2 : Window
    {
        private JobDefinition _jobDef;
        private JobDefinitionEditModel _editModel;

        public TestWindow2()
        {
            InitializeComponent();
            grid.CellMemberPath = "TestName";
            grid.HeaderMemberPath = "Text";
            // Called directly with null arguments so the grid is filled as soon as the window
            // exists; any load or parse exception propagates out of the constructor.
            Button_Click(null, null);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var doc = XDocument.Load(@"C:\ProgramData\EVTARA\FiberChekPRO 1.4 Debug\Database\JobDefinitions\Job1.fcjob");
            _jobDef = JobDefinition.LoadFromXElement(doc.Root);
            _editModel = new JobDefinitionEditModel(_jobDef);
            
            grid.CellData = _editModel.FiberMapDefinition.Cells;
            grid.ColumnHeaderData = _editModel.FiberMapDefinition.ColumnLabels;
            grid.RowHeaderData = _editModel.FiberMapDefinition.RowLabels;
        }
    }
}
