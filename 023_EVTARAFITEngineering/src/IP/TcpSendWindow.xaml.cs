/*
 * Gives one stream a chat-style window. Received bytes are decoded as UTF-8 and appended to the
 * output box with a ">>" prefix. Pressing Return sends the trimmed input as UTF-8, and closing the
 * window disposes the stream.
 */
using System.Windows;
using System.Windows.Input;
using System.Text;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Engineering.IP
{
    /// <summary>
    /// Interaction logic for TcpSendWindow.xaml
    /// </summary>
    public partial class TcpSendWindow : Window
    {
        private SystemIOStreamWrapper _stream;

        public TcpSendWindow(SystemIOStreamWrapper stream)
        {
            InitializeComponent();
            _stream = stream;
            _stream.MessageReceived += stream_MessageReceived;
            _stream.Disposed += stream_Disposed;
        }

        private void stream_Disposed(object sender, System.EventArgs e)
        {
            // The output box is only touched through the dispatcher, so this handler works
            // whichever thread raises Disposed.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                output.AppendText(">> (stream disposed)\r\n");
            }));
        }

        private void stream_MessageReceived(object sender, byte[] data)
        {
            // The bytes are decoded before BeginInvoke, so the queued action captures only the
            // finished string.
            string msg = Encoding.UTF8.GetString(data);
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                output.AppendText(">> "+msg+"\r\n");
            }));
        }

        private void txtBx_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking Return handled stops the key from reaching the text box; the input is
                // not cleared after sending.
                e.Handled = true;
                var text = txtBx.Text;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    // Whitespace-only input sends nothing. For example, "  hi " is sent as the 2
                    // bytes of "hi".
                    byte[] data = Encoding.UTF8.GetBytes(text.Trim());
                    if (_stream != null)
                    {
                        _stream.Send(data);
                    }
                }
            }
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            if (_stream != null)
            {
                // The window takes ownership of the stream it was given and disposes it when
                // closed.
                _stream.Dispose();
            }
        }
    }
}
