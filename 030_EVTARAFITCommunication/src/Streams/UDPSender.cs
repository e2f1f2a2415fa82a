using System.Net;
using System.Net.Sockets;

namespace EVTARA.FIT.Communication.Streams
{
    /// <summary>
    /// Sends datagrams to <see cref="DefaultEndpoint"/>.
    /// </summary>
    public class UDPSender
    {
        private readonly UdpClient _client = new UdpClient();

        /// <summary>
        /// Where <see cref="Send"/> sends to; null sends nothing.
        /// </summary>
        public IPEndPoint DefaultEndpoint { get; set; }

        public void Send(byte[] data)
        {
            var endpoint = DefaultEndpoint;
            if (endpoint != null)
            {
                _client.Send(data, data.Length, endpoint);
            }
        }
    }
}
