/*
 * Dialog that shows a list of device init commands as text, one per line, and on OK writes the
 * edited lines back into the same list object the caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EVTARA.FIT.Engineering
{
    /// <summary>
    /// Interaction logic for DeviceInitCmdsDialog.xaml
    /// </summary>
    public partial class DeviceInitCmdsDialog : Window
    {
        public DeviceInitCmdsDialog(IList<string> deviceInitCommands)
        {
            InitializeComponent();
            Commands = deviceInitCommands;

            Loaded += this_Loaded;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            _textBox.Text = string.Join("\r\n", Commands);
        }
        
        public IList<string> Commands { get; set; }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Commands != null)
            {
                Commands.Clear();
                // Blank lines are dropped, and each remaining line is trimmed and upper-cased, so
                // " led on " becomes "LED ON".
                var cmds = _textBox.Text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var cmd in cmds)
                {
                    Commands.Add(cmd.Trim().ToUpperInvariant());
                }
            }

            Close();
        }
    }
}
