/*
 * Code-behind for a modal dialog that asks for a group name, a base fiber name, a starting fiber
 * number and a field separator. Each property reads or writes its control directly, so values set
 * before ShowDialog fill the fields and values read afterwards reflect the user's edits. Okay and
 * Cancel set DialogResult to true or false and close the window.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for StartGroupDialog.xaml
    /// </summary>
    public partial class StartGroupDialog : CustomWindow
    {
        public StartGroupDialog()
        {
            InitializeComponent();
        }

        public string GroupName
        {
            get { return _groupName.Text; }
            set { _groupName.Text = value; }
        }
        public string FiberNameBase
        {
            get { return _fiberName.Text; }
            set { _fiberName.Text = value; }
        }

        public int FiberNumber
        {
            // Unwraps the control's Value a second time, so the field must hold a number when this
            // is read.
            get { return _fiberNumber.Value.Value; }
            set { _fiberNumber.Value = value; }
        }

        public string FieldSeparator
        {
            get { return _separator.Text; }
            set { _separator.Text = value; }
        }
        

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns this true to the caller, who then reads the properties above.
            DialogResult = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
