/*
 * Shows the Cells of a FiberMapDefinitionEditModel built with arguments 4 and 3 in the window's
 * grid, as a fixed test layout.
 */
using System.Windows;
using EVTARA.FIT.FiberChek.Application.Jobs;

namespace EVTARA.FIT.FiberChek.UI.Jobs
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        public TestWindow()
        {
            InitializeComponent();

            var cells = new FiberMapDefinitionEditModel(4, 3);
            this._grid.DataSource = cells.Cells;
        }
    }
}
