/*
 * Test window that builds a TCPServerStream or a TCPClientStream from the address, port and buffer
 * size fields, starts it, and opens a TcpSendWindow for it titled with the endpoint. The fields
 * are parsed with MiscUtils.TryParseInt, with 8888 given as the default port and 1024 as the
 * default for both buffers. A SocketException from starting the server is shown in a message box,
 * and no window opens.
 */
using System.Windows;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Engineering.IP
{
    public partial class TcpCommTestWindow : Window
    {
        public TcpCommTestWindow()
        {
            InitializeComponent();
        }

        #region UI events

        private void startServerBtn_Click(object sender, RoutedEventArgs e)
        {
            var tcpServer = new TCPServerStream(ipAddress.Text, MiscUtils.TryParseInt(port.Text, 8888))
            {
                ReceiveBufferSize = MiscUtils.TryParseInt(receiveSize.Text, 1024),
                SendBufferSize = MiscUtils.TryParseInt(sendSize.Text, 1024),
            };

            // A socket error from Start is reported as a port conflict, whatever the cause.
            try
            {
                tcpServer.Start();
            }
            catch (System.Net.Sockets.SocketException)
            {
                MessageBox.Show(string.Format("Port {0} already in use!", tcpServer.Port));
                return;
            }

            // The send window takes over the stream and disposes it when the window closes.
            var win = new TcpSendWindow(tcpServer);
            win.Title = "Server - " + tcpServer.IPAddress + ":" + tcpServer.Port;
            win.Show();
        }

        private void startClientBtn_Click(object sender, RoutedEventArgs e)
        {
            var tcpClient = new TCPClientStream(ipAddress.Text, MiscUtils.TryParseInt(port.Text, 8888))
            {
                ReceiveBufferSize = MiscUtils.TryParseInt(receiveSize.Text, 1024),
                SendBufferSize = MiscUtils.TryParseInt(sendSize.Text, 1024),
            };

            // An exception from Start is not caught here, so it leaves the handler and no window
            // opens.
            tcpClient.Start();

            var win = new TcpSendWindow(tcpClient);
            win.Title = "Client - " + tcpClient.IPAddress + ":" + tcpClient.Port;
            win.Show();
        }

        #endregion
    }
}
