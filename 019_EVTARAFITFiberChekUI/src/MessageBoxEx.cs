/*
 * Shows a modal message with a caption, a "do not show again" check box and one button per
 * response string, then returns the index of the response the user chose. The ShowDialog overload
 * fills the controls, builds the buttons and blocks in Window.ShowDialog. After the window closes,
 * it copies the check box state back through the ref parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for MessageBoxEx.xaml
    /// </summary>
    public partial class MessageBoxEx : CustomWindow
    {
        private string[] _possibleResponses;
        /// <summary>
        /// Stays -1 unless a response button is clicked, for example when the window is closed from
        /// its title bar.
        /// </summary>
        private int _response = -1;

        public MessageBoxEx()
        {
            InitializeComponent();
        }

        /// <returns>0-based index of the clicked button, or <code>-1</code> if the user did not click any button.</returns>
        public int ShowDialog(string message, string caption, string doNotShowAgainText,
            ref bool doNotShowAgain, params string[] possibleRespondes)
        {
            this.messageTxtBx.Text = message;
            this.Title = caption;
            this.doNotAskChkBx.Content = doNotShowAgainText;
            this.doNotAskChkBx.IsChecked = doNotShowAgain;

            _possibleResponses = possibleRespondes;
            foreach (var response in _possibleResponses)
            {
                AddResponseButton(response);
            }

            this.ShowDialog();

            // Read after the window closes, so the caller gets the final check box state however
            // the window was closed.
            doNotShowAgain = this.doNotAskChkBx.IsChecked == true;
            return _response;
        }

        private void AddResponseButton(string text)
        {
            Button btn = new Button() { Content = text };

            // Spacer columns go only between buttons: with three responses, the buttons land in
            // columns 0, 2 and 4, and the 10-pixel gaps take columns 1 and 3.
            if (btnGrid.ColumnDefinitions.Count > 0)
            {
                btnGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(10, GridUnitType.Pixel)
                });
            }

            // Putting all button columns in one shared size group gives them equal widths.
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                SharedSizeGroup = "A",
            });

            Grid.SetColumn(btn, btnGrid.ColumnDefinitions.Count - 1);
            this.btnGrid.Children.Add(btn);
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            var btnObj = e.Source as Button;
            // Matches by button text, so when response strings repeat, the first matching index is
            // returned.
            for (int i = 0; i < _possibleResponses.Length; i++)
            {
                if (btnObj.Content.ToString() == _possibleResponses[i])
                {
                    _response = i;
                    break;
                }
            }

            this.DialogResult = true;
            this.Close();
        }
    }
}
