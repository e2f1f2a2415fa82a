/*
 * A window that edits a caller's list of device init commands in place: on load it shows them one
 * per line, and the OK button replaces the list's contents with the box's non-empty lines, each
 * trimmed and upper-cased, then closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace EVTARA.FIT.Engineering
{
    /// <summary>Interaction logic for DeviceInitCmdsDialog.xaml</summary>
    public partial class DeviceInitCmdsDialog : Window
    {
        public DeviceInitCmdsDialog(IList<String> deviceInitCommands)
        {
            InitializeComponent();

            Commands = deviceInitCommands;

            this.Loaded += this_Loaded;
        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            _textBox.Text = String.Join("\r\n", Commands);
        }

        public IList<String> Commands { get; set; }

        void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Commands != null)
            {
                // The caller's list is changed in place, so the caller sees the edit; closing
                // without OK leaves it as it was.
                Commands.Clear();
                // For example "bt on\r\n\r\n  echo x " gives "BT ON" and "ECHO X"; a line of only
                // spaces is not removed here and is added as an empty string after trimming.
                var commandArray = _textBox.Text.Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var command in commandArray)
                {
                    Commands.Add(command.Trim().ToUpperInvariant());
                }
            }
            this.Close();
        }
    }
}
