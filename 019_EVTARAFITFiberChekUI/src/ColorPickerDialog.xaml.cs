/*
 * A modal window that passes Color straight through to its embedded picker and reports OK through
 * DialogResult.
 */
using System.Windows;
using System.Windows.Media;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for ColorPickerDialog.xaml
    /// </summary>
    public partial class ColorPickerDialog : Window
    {
        public ColorPickerDialog()
        {
            InitializeComponent();
        }

        public Color Color
        {
            get { return colorPicker.Color; }
            set { colorPicker.Color = value; }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog.
            DialogResult = true;
        }
    }
}
