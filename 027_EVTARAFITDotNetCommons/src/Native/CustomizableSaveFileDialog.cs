using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EVTARA.FIT.DotNetCommons.Native
{
    /// <summary>
    /// A save file dialog with custom content: a derived control adds its controls to this one, which is shown
    /// below the dialog's file name field. The file name is typed or chosen with Browse (the wrapped
    /// <see cref="SaveFileDialog"/>); the content may hide the dialog's OK and Cancel buttons and close the
    /// dialog itself with <see cref="DoOkayClick"/> and <see cref="DoCancelClick"/>. On OK the wrapped dialog's
    /// FileName holds the chosen path.
    /// </summary>
    public class CustomizableSaveFileDialog : UserControl, INotifyPropertyChanged
    {
        private readonly SaveFileDialog _dialog;
        private Form _form;
        private TextBox _fileNameBox;
        private int _fileNameRightEdge;

        public CustomizableSaveFileDialog()
            : this(new SaveFileDialog())
        {
        }

        public CustomizableSaveFileDialog(SaveFileDialog dialog)
        {
            _dialog = dialog;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SaveFileDialog SaveFileDialog { get { return _dialog; } }

        public bool HideOkayBtn { get; set; }
        public bool HideCancelBtn { get; set; }

        /// <summary>The right edge of the file name field, in pixels from the left of this control (0 before it is shown).</summary>
        public int FileNameRightEdge
        {
            get { return _fileNameRightEdge; }
            private set
            {
                if (_fileNameRightEdge == value) return;
                _fileNameRightEdge = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("FileNameRightEdge"));
            }
        }

        /// <summary>Shows the dialog, owned by the window of the handle (none when zero).</summary>
        public DialogResult ShowDialog(IntPtr owner)
        {
            using (_form = new Form { Text = string.IsNullOrEmpty(_dialog.Title) ? "Save As" : _dialog.Title, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var top = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 3, Padding = new Padding(6) };
                top.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                top.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                top.Controls.Add(new Label { Text = "File name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
                _fileNameBox = new TextBox { Text = _dialog.FileName, Dock = DockStyle.Fill };
                top.Controls.Add(_fileNameBox, 1, 0);
                var browse = new Button { Text = "Browse...", AutoSize = true };
                browse.Click += (s, e) => Browse();
                top.Controls.Add(browse, 2, 0);

                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
                var cancel = new Button { Text = "Cancel", Visible = !HideCancelBtn };
                cancel.Click += (s, e) => DoCancelClick();
                var ok = new Button { Text = "Save", Visible = !HideOkayBtn };
                ok.Click += (s, e) => DoOkayClick();
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);

                Dock = DockStyle.Fill;
                _form.Controls.Add(this);
                _form.Controls.Add(buttons);
                _form.Controls.Add(top);
                _form.ClientSize = new Size(Math.Max(Width, 500), Height + 80);
                _form.Shown += (s, e) => FileNameRightEdge = PointToClient(_fileNameBox.PointToScreen(new Point(_fileNameBox.Width, 0))).X;

                var result = owner == IntPtr.Zero ? _form.ShowDialog() : _form.ShowDialog(new Win32Window(owner));
                _form.Controls.Remove(this);
                _form = null;
                return result;
            }
        }

        /// <summary>Closes the dialog with OK, taking the typed file name (with the default extension added when it has none).</summary>
        public void DoOkayClick()
        {
            string name = _fileNameBox == null ? _dialog.FileName : _fileNameBox.Text.Trim();
            if (string.IsNullOrEmpty(name)) return;
            if (_dialog.AddExtension && !string.IsNullOrEmpty(_dialog.DefaultExt) && !System.IO.Path.HasExtension(name))
                name += "." + _dialog.DefaultExt.TrimStart('.');
            if (!System.IO.Path.IsPathRooted(name) && !string.IsNullOrEmpty(_dialog.InitialDirectory))
                name = System.IO.Path.Combine(_dialog.InitialDirectory, name);
            _dialog.FileName = name;
            Close(DialogResult.OK);
        }

        public void DoCancelClick()
        {
            Close(DialogResult.Cancel);
        }

        private void Browse()
        {
            _dialog.FileName = _fileNameBox.Text;
            if (_dialog.ShowDialog(_form) == DialogResult.OK)
                _fileNameBox.Text = _dialog.FileName;
        }

        private void Close(DialogResult result)
        {
            if (_form == null) return;
            _form.DialogResult = result;
            _form.Close();
        }

        private class Win32Window : IWin32Window
        {
            public Win32Window(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; private set; }
        }
    }
}
