/*
 * Drives one diagnostics run from a WPF window. Start finds the executing assembly's folder and
 * creates an FCProDiagnostics there, subscribes to Completed and sets a byte size limit from the
 * combo box. It then starts a run that writes FCProDiagnostics.zip to the desktop. The diagnostics
 * object is also the DataContext, so markup bindings read from it. While _isRunning is set the
 * window refuses to close, and both completion and Cancel clear it and swap the visible buttons.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Reflection;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
    /// <summary>
    /// Interaction logic for DiagnosticsWindow.xaml
    /// </summary>
    public partial class DiagnosticsWindow : Window
    {
        private FCProDiagnostics _diag;
        /// <summary>
        /// Set by Start and cleared on completion or cancel; OnClosing reads it to block closing.
        /// </summary>
        private bool _isRunning = false;

        public DiagnosticsWindow()
        {
            InitializeComponent();
        }

        private void startBtn_Click(object sender, RoutedEventArgs e)
        {
            string binPath = null;
            binPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Assembly.GetExecutingAssembly().Location));

            if (binPath != null)
            {
                _diag = FCProDiagnostics.Create(binPath, false);
                _diag.Completed += diag_Completed;
                int _size = 0;
                // Maps the combo index to megabytes. Index 3 gives 5, so the limit becomes 5 *
                // 1024 * 1024 = 5,242,880 bytes. No selection (-1) leaves 0.
                switch (this._sizeLimitCmbBx.SelectedIndex)
                {
                    case 0:
                        _size = 0;
                        break;
                    case 1:
                        _size = 1;
                        break;
                    case 2:
                        _size = 2;
                        break;
                    case 3:
                        _size = 5;
                        break;
                    case 4:
                        _size = 10;
                        break;
                    case 5:
                        _size = 20;
                        break;
                }
                _diag.LogsSizeLimit = _size * 1024 * 1024;

                // Disabled only after the limit is read, so the value in use cannot change during
                // the run.
                this._sizeLimitCmbBx.IsEnabled = false;
                this.DataContext = _diag;
                startBtn.Visibility = Visibility.Hidden;
                cancelBtn.Visibility = Visibility.Visible;
                progressBar.IsIndeterminate = true;
                _isRunning = true;
                _diag.RunFullDiagnostics(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "FCProDiagnostics.zip"));
            }
        }
        private void diag_Completed(object sender, DiagCompletedEventArgs e)
        {
            // BeginInvoke queues these control updates on the window's dispatcher thread,
            // whichever thread raises Completed, without blocking the raising thread.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    cancelBtn.Visibility = Visibility.Hidden;
                    closeBtn.Visibility = Visibility.Visible;
                    progressBar.IsIndeterminate = false;
                    _isRunning = false;
                    if (e.Success)
                    {
                        string success = "FiberChekPRO Diagnostics is finished. A file named FCProDiagnostics.zip is now on your desktop. Please send this file to Zalronex support to help resolve any issues."; 
                        MessageBox.Show(this, success);
                    }
                    else
                    {
                        // A failure with no message shows nothing.
                        if (e.ErrorMsg != null)
                            MessageBox.Show(this, e.ErrorMsg, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));

        }
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_diag != null)
            {
                _diag.Cancel();
                startBtn.Visibility = Visibility.Visible;
                cancelBtn.Visibility = Visibility.Collapsed;
                progressBar.IsIndeterminate = false;
                _isRunning = false;
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opened through the shell's associated program. The relative name resolves against
            // the current working directory, not binPath.
            System.Diagnostics.Process.Start("readme.rtf");
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Set after base.OnClosing, so it overrides any Closing handler's choice while a run
            // is active.
            e.Cancel = _isRunning;
        }

    }
}
