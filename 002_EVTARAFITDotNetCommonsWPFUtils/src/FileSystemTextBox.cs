/*
 * Text box that takes a file path by paste or by drag and drop, putting the first path into Text
 * in place of the whole content. While a drag is over it, the two brush properties replace
 * Background and BorderBrush. Leaving or dropping clears those local values so the styled ones
 * return, and a null brush turns that highlight off. A triple click selects all the text.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    public class FileSystemTextBox : TextBox
    {
        public static readonly DependencyProperty DragOverHighlightBackgroundProperty =
            DependencyProperty.Register("DragOverHighlightBackground", typeof(Brush), typeof(FileSystemTextBox),
            new FrameworkPropertyMetadata(Brushes.AliceBlue));

        public static readonly DependencyProperty DragOverHighlightBorderBrushProperty =
            DependencyProperty.Register("DragOverHighlightBorderBrush", typeof(Brush), typeof(FileSystemTextBox),
            new FrameworkPropertyMetadata(Brushes.Blue));

        public Brush DragOverHighlightBackground
        {
            get { return (Brush)GetValue(DragOverHighlightBackgroundProperty); }
            set { SetValue(DragOverHighlightBackgroundProperty, value); }
        }

        public Brush DragOverHighlightBorderBrush
        {
            get { return (Brush)GetValue(DragOverHighlightBorderBrushProperty); }
            set { SetValue(DragOverHighlightBorderBrushProperty, value); }
        }

        public FileSystemTextBox()
            : base()
        {
            // paste command handler
            CommandBinding cb = new CommandBinding(ApplicationCommands.Paste);
            // Replaces the default paste handling: Text is overwritten rather than having the
            // clipboard content inserted at the caret.
            cb.Executed += new ExecutedRoutedEventHandler(paste_Executed);
            this.CommandBindings.Add(cb);

            // drag & drop
            AllowDrop = true;
        }

        void paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A file drop list on the clipboard takes precedence over plain text, and only its
            // first entry is used.
            StringCollection sc = Clipboard.GetFileDropList();
            if (sc.Count > 0)
            {
                ((TextBox)sender).Text = sc[0];
            }
            else
            {
                var s = Clipboard.GetText();
                if (s != null)
                {
                    ((TextBox)sender).Text = s;
                }
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (filePaths.Length > 0)
                    Text = filePaths[0];
            }

            // Cleared on the same null test that OnPreviewDragEnter used to set it, so with the
            // highlight off a Background set elsewhere survives the drop.
            if (DragOverHighlightBackground != null)
                this.ClearValue(BackgroundProperty);

            if (DragOverHighlightBorderBrush != null)
                this.ClearValue(BorderBrushProperty);
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);

            if (DragOverHighlightBackground != null)
                this.Background = DragOverHighlightBackground;

            if (DragOverHighlightBorderBrush != null)
                this.BorderBrush = DragOverHighlightBorderBrush;
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);

            if (DragOverHighlightBackground != null)
                this.ClearValue(BackgroundProperty);

            if (DragOverHighlightBorderBrush != null)
                this.ClearValue(BorderBrushProperty);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);

            // Marking the preview as handled keeps the text box's own drag-over handling, which is
            // aimed at text, from deciding the drop effect for file drags.
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (e.ClickCount == 3)
            {
                // Queued at background priority so SelectAll runs after the click's own selection
                // handling has finished.
                Dispatcher.BeginInvoke(new Action(SelectAll), DispatcherPriority.Background);
            }
        }
    }
}
