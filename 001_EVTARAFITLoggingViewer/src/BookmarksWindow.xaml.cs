/*
 * Shows the model's bookmarks in a grid and lets the user jump to, delete, load, save or export
 * them; the jump goes to MainWindow.GoToBookmark and the rest to ViewModel methods. The window
 * watches the bookmark collection to select each newly added bookmark, and keeps its position and
 * message-column choice in the model's persistent settings. Closing only hides it unless
 * ForceClose was called, so the same instance can be shown again.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;
using Flee.PublicTypes;

namespace EVTARA.FIT.Logging.Viewer
{
    /// <summary>
    /// Interaction logic for BookmarksWindow.xaml
    /// </summary>
    public partial class BookmarksWindow : Window
    {
        ViewModel _model = null;
        MainWindow _mainWindow = null;
        private bool _okayToClose = false;

        public BookmarksWindow(ViewModel model, MainWindow mainWindow)
        {
            InitializeComponent();

            _model = model;
            // The Bookmarks collection must implement INotifyCollectionChanged; the cast in the
            // next statement throws otherwise.
            this.DataContext = model;
            ((INotifyCollectionChanged)_model.Bookmarks).CollectionChanged += bookmarks_CollectionChanged;

            _mainWindow = mainWindow;

            // Position is restored only when both Top and Left were saved; otherwise the window
            // keeps its default placement.
            if(_model.PersistentSettings.HasProperty("BookmarksWindow.Top") && _model.PersistentSettings.HasProperty("BookmarksWindow.Left"))
            {
                this.Top = _model.PersistentSettings.GetDouble("BookmarksWindow.Top");
                this.Left = _model.PersistentSettings.GetDouble("BookmarksWindow.Left");
            }

            if(_model.PersistentSettings.HasProperty("BookmarksWindow.ShowMsgColumn"))
            {
                _showMsgColMI.IsChecked = _model.PersistentSettings.GetBool("BookmarksWindow.ShowMsgColumn");
            }
        }

        /// <summary>
        /// When bookmarks are added, the last of them is selected; the selection is queued on the
        /// dispatcher so it runs after the current collection change has been handled.
        /// </summary>
        private void bookmarks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                Bookmark b = e.NewItems.OfType<Bookmark>().LastOrDefault();
                if (b != null)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _bookmarksGrid.SelectedItem = b;
                    }));
                }
            }
        }

        /// <summary>
        /// Sets the flag that lets OnClosing really close the window instead of hiding it.
        /// </summary>
        public void ForceClose()
        {
            _okayToClose = true;
            this.Close();
        }

        /// <summary>
        /// Without ForceClose the close is cancelled and the window hidden; settings are written in
        /// both cases, so the last position and column choice are kept.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (!_okayToClose)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }

            _model.PersistentSettings.SetDouble("BookmarksWindow.Top", this.Top);
            _model.PersistentSettings.SetDouble("BookmarksWindow.Left", this.Left);
            _model.PersistentSettings.SetBool("BookmarksWindow.ShowMsgColumn", _showMsgColMI.IsChecked);
        }


        /// <summary>
        /// Does nothing when no main window was given or the selected item is not a Bookmark.
        /// </summary>
        private void GoToBookmark()
        {
            if (_mainWindow != null)
            {
                Bookmark b = _bookmarksGrid.SelectedItem as Bookmark;
                if (b != null)
                    _mainWindow.GoToBookmark(b);
            }
        }
        private void dataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)    
        {
            this.GoToBookmark();
        }

        private void goToMI_Click(object sender, RoutedEventArgs e)
        {
            this.GoToBookmark();
        }

        private void deleteMI_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list first because each removal changes SelectedItems
            // while it would otherwise be enumerated.
            foreach (Bookmark b in _bookmarksGrid.SelectedItems.OfType<Bookmark>().ToList())
            {
                _model.RemoveBookmark(b);
            }
        }

        private void deleteAllMI_Click(object sender, RoutedEventArgs e)
        {
            _model.RemoveAllBookmarks();
        }

        private void loadMI_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // Load and save use Windows Forms file dialogs limited to .json, and act only when the
            // user confirms with OK.
            dialog.Filter = "JSON Files (*.json)|*.json";

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _model.LoadBookmarks(dialog.FileName);
            }
        }

        private void saveMI_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = "JSON Files (*.json)|*.json";

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _model.SaveBookmarks(dialog.FileName);
            }
        }

        private void showMsgColMI_Checked(object sender, RoutedEventArgs e)
        {
            if (_messageColumn != null)
                _messageColumn.Visibility = System.Windows.Visibility.Visible;
        }

        private void showMsgColMI_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_messageColumn != null)
                _messageColumn.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void saveEnclosedMI_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveLogsDialog();
            dialog.Owner = this;
            // ShowDialog returns bool?, so comparing with true treats both false and null as
            // cancel.
            if (true == dialog.ShowDialog())
            {
                // Only the selected bookmarks are passed, with the dialog's path, format,
                // view-filter and bookmark options.
                _model.SaveLogs(_bookmarksGrid.SelectedItems.OfType<Bookmark>(),
                    dialog.FilePath, dialog.Format, dialog.UseViewFilter, dialog.IncludeBookmarks);
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // OrderBy uses Bookmark.CompareTo, so the selection is sorted by event time and the
            // span below is last minus first.
            var bms = _bookmarksGrid.SelectedItems.OfType<Bookmark>().OrderBy(b => b).ToList();
            if (bms.Count > 1)
            {
                //calculate time delta
                var date1 = bms.First().LoggingEvent.Time;
                var delta = bms.Last().LoggingEvent.Time - date1;
                // The format shows only minutes, seconds and milliseconds; hours and days are
                // dropped, so 1 h 2 min 3.5 s shows as 02:03.500.
                _deltaTimeTxtBx.Text = string.Format(@"{0:mm\:ss\.fff}", delta);


                // With two or more selected, Go To is hidden and the span and save-enclosed items
                // are shown; with one or none it is the reverse.
                _goToMI.Visibility = System.Windows.Visibility.Collapsed;
                _saveEnclosedMI.Visibility = System.Windows.Visibility.Visible;
                _deltaTimeMI.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _goToMI.Visibility = System.Windows.Visibility.Visible;
                _saveEnclosedMI.Visibility = System.Windows.Visibility.Collapsed;
                _deltaTimeMI.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
