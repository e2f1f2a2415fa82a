/*
 * A ListBox that fills its own Items with file paths from clipboard pastes and drag-and-drop. A
 * pasted or dropped directory is replaced by the files directly inside it. In single-file mode the
 * list is cleared first and keeps only the first path. While a drag is over the control, the
 * highlight brushes replace its background and border, and they are cleared again on leave or
 * drop. A triple click selects all items, and a plain Delete removes the selected ones. Because
 * items go straight into Items, ItemsSource must not be set, or WPF throws on Add.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace EVTARA.FIT.Logging.Viewer
{// namespace EVTARA.FIT.Logging.Viewer

   /// <summary>
   /// Listbox that supports drag/drop and copy/paste of files.
   /// </summary>
   public class FileSystemListBox : ListBox
   {
      /// <summary>
      /// Default AliceBlue; setting it to null turns the background highlight off.
      /// </summary>
      public static readonly DependencyProperty DragOverHighlightBackgroundProperty =
         DependencyProperty.Register("DragOverHighlightBackground", typeof(Brush), typeof(FileSystemListBox),
            new FrameworkPropertyMetadata(Brushes.AliceBlue));

      public static readonly DependencyProperty DragOverHighlightBorderBrushProperty =
         DependencyProperty.Register("DragOverHighlightBorderBrush", typeof(Brush), typeof(FileSystemListBox),
            new FrameworkPropertyMetadata(Brushes.Blue));

      /// <summary>
      /// When true, a paste or drop keeps exactly one path and directories are not expanded.
      /// </summary>
      public static readonly DependencyProperty DisableMultiFileModeProperty =
         DependencyProperty.Register("DisableMultiFileMode", typeof(bool), typeof(FileSystemListBox), new FrameworkPropertyMetadata(false));

      #region public properties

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

      public bool DisableMultiFileMode
      {
         get { return (bool)GetValue(DisableMultiFileModeProperty); }
         set { SetValue(DisableMultiFileModeProperty, value); }
      }

      #endregion

      public FileSystemListBox()
      {
         this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, paste_Executed));
         this.AllowDrop = true;
      }

      void paste_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // The clear happens before the clipboard is read, so in single-file mode a paste with no
         // usable content leaves the list empty.
         if (DisableMultiFileMode)
         {
            this.Items.Clear();
         }

         var fileDropList = Clipboard.GetFileDropList();
         if (fileDropList.Count > 0)
         {
            if (!DisableMultiFileMode)
            {
               foreach (string path in fileDropList)
               {
                  this.AddItem(path);
               }
            }
            else
            {
               // Only the first file of the drop list is kept; a directory is added as its own
               // path.
               this.Items.Add(fileDropList.OfType<string>().First());
            }
         }
         else
         {
            // With no files on the clipboard, any non-empty text is taken as a path without
            // checking that it exists.
            string path = Clipboard.GetText();
            if (!string.IsNullOrEmpty(path))
            {
               if (!DisableMultiFileMode)
               {
                  this.AddItem(path);
               }
               else
               {
                  this.Items.Add(path);
               }
            }
         }
      }

      /// <summary>
      /// Directory.GetFiles is not recursive, so files in subfolders are skipped. For example,
      /// dropping a folder with two files and one subfolder adds two paths. Paths already in the
      /// list are added again, with no de-duplication.
      /// </summary>
      void AddItem(string item)
      {
         if (Directory.Exists(item))
         {
            foreach (string path in Directory.GetFiles(item))
            {
               this.Items.Add(path);
            }
         }
         else
         {
            this.Items.Add(item);
         }
      }

      /// <summary>
      /// The drop ends the drag, so the highlight applied on drag enter is removed here as well.
      /// </summary>
      protected override void OnDrop(DragEventArgs e)
      {
         base.OnDrop(e);

         if (e.Data.GetDataPresent(DataFormats.FileDrop))
         {
            string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);

            if (DisableMultiFileMode)
            {
               this.Items.Clear();

               if (paths.Length > 0)
               {
                  this.Items.Add(paths[0]);
               }
            }
            else
            {
               foreach (string path in paths)
               {
                  AddItem(path);
               }
            }
         }

         // ClearValue drops the local value set on drag enter and restores the styled or default
         // brush. When the highlight brush is null nothing was set, so nothing is cleared.
         if (DragOverHighlightBackground != null)
         {
            this.ClearValue(Control.BackgroundProperty);
         }
         if (DragOverHighlightBorderBrush != null)
         {
            this.ClearValue(Control.BorderBrushProperty);
         }
      }

      protected override void OnPreviewDragEnter(DragEventArgs e)
      {
         base.OnPreviewDragEnter(e);
         if (DragOverHighlightBackground != null)
         {
            this.Background = DragOverHighlightBackground;
         }
         if (DragOverHighlightBorderBrush != null)
         {
            this.BorderBrush = DragOverHighlightBorderBrush;
         }
      }

      protected override void OnPreviewDragLeave(DragEventArgs e)
      {
         base.OnPreviewDragLeave(e);
         if (DragOverHighlightBackground != null)
         {
            this.ClearValue(Control.BackgroundProperty);
         }
         if (DragOverHighlightBorderBrush != null)
         {
            this.ClearValue(Control.BorderBrushProperty);
         }
      }

      protected override void OnPreviewDragOver(DragEventArgs e)
      {
         base.OnPreviewDragOver(e);
         // Marking the tunnelling drag-over as handled stops it from reaching handlers on child
         // elements.
         e.Handled = true;
      }

      protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnPreviewMouseLeftButtonDown(e);
         if (e.ClickCount == 3)
         {
            // Deferred at Background priority so it runs after the mouse-down finishes, and the
            // click's own selection change is applied before SelectAll.
            this.Dispatcher.BeginInvoke(new Action(this.SelectAll), DispatcherPriority.Background);
         }
      }

      protected override void OnPreviewKeyDown(KeyEventArgs e)
      {
         base.OnPreviewKeyDown(e);

         // Only a bare Delete triggers removal; Shift+Delete and Ctrl+Delete are left alone.
         if (e.Key == Key.Delete && e.KeyboardDevice.Modifiers == ModifierKeys.None)
         {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
               // The selection is copied with ToList first, because removing an item also changes
               // SelectedItems while it is being enumerated.
               foreach (var item in this.SelectedItems.OfType<object>().ToList())
               {
                  this.Items.Remove(item);
               }
            }), DispatcherPriority.Background);
         }
      }

   }// class FileSystemListBox

}// namespace EVTARA.FIT.Logging.Viewer
