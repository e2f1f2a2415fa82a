/*
 * Opens a TCP server or client stream from the address, port and buffer sizes typed into the
 * window. Each started stream is handed to a new TcpSendWindow, titled with its role and endpoint.
 */
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Communication.Streams;

namespace EVTARA.FIT.Engineering.IP
{
    /// <summary>
    /// Interaction logic for TcpCommTestWindow.xaml
    /// </summary>
    public partial class TcpCommTestWindow : Window
    {
        public TcpCommTestWindow()
        {
            InitializeComponent();
        }

        private void startServerBtn_Click(object sender, RoutedEventArgs e)
        {
            // 8888 is passed as the fallback port and 1024 as the fallback buffer size when the
            // text fields are parsed.
            var server = new TCPServerStream(ipAddress.Text, MiscUtils.TryParseInt(port.Text, 8888));
            server.ReceiveBufferSize = MiscUtils.TryParseInt(receiveSize.Text, 1024);
            server.SendBufferSize = MiscUtils.TryParseInt(sendSize.Text, 1024);
            // A false result from Start is reported as the port being in use, and no send window
            // is opened.
            if (server.Start())
            {
                var window = new TcpSendWindow(server);
                window.Title = "Server - " + server.IPAddress + ":" + server.Port;
                window.Show();
            }
            else
            {
                MessageBox.Show(string.Format("Port {0} already in use!", server.Port));
            }
        }

        private void startClientBtn_Click(object sender, RoutedEventArgs e)
        {
            var client = new TCPClientStream(ipAddress.Text, MiscUtils.TryParseInt(port.Text, 8888));
            client.ReceiveBufferSize = MiscUtils.TryParseInt(receiveSize.Text, 1024);
            client.SendBufferSize = MiscUtils.TryParseInt(sendSize.Text, 1024);
            // Start's result is not examined here, so the send window opens in every case.
            client.Start();
            var window = new TcpSendWindow(client);
            window.Title = "Client - " + client.IPAddress + ":" + client.Port;
            window.Show();
        }
    }
}
