/*
 * A TCP client that connects to an address and port, then keeps one asynchronous read outstanding
 * at a time: each completed read copies the received bytes, raises DataReceived through the base
 * class, logs them as UTF-8 and starts the next read. A zero-byte read or an IOException stops the
 * client, closing socket and stream. Start stops a running client first, and an empty or
 * whitespace address becomes the loopback address 127.0.0.1.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;

namespace EVTARA.FIT.Engineering.IP
{    
    [Obsolete]
    public class BasicTcpClient : BasicTcpTransceiver
    {        
        #region Declarations

        private TcpClient _tcpClient;        

        #endregion

        #region Methods

        public override void Start(String ipAddress, int port, int readBufferSize, int writeBufferSize)
        {                       
            if (IsRunning)
            {                
                // The old connection is closed before the new settings overwrite the fields it
                // used.
                Stop();
            }
            
            _ipAddress = ipAddress;
            if (String.IsNullOrWhiteSpace(_ipAddress))
            {
                _ipAddress = "127.0.0.1";
            }
            _port = port;
            _readBufferSize = readBufferSize;
            _writeBufferSize = writeBufferSize;
            
            Connect();            

            // IsRunning is set only after Connect returns, so if Connect throws the client stays
            // not running.
            IsRunning = true;
        }

        protected void Connect()
        {
            _tcpClient = new TcpClient();
            // IPAddress.Parse accepts only literal addresses; a host name throws a
            // FormatException.
            _tcpClient.Connect(System.Net.IPAddress.Parse(_ipAddress), _port);
            
            _tcpClient.ReceiveBufferSize = _readBufferSize;
            _tcpClient.SendBufferSize = _writeBufferSize;            

            _networkStream = _tcpClient.GetStream();

            BeginAsyncRead();
        }

        private void BeginAsyncRead()
        {
            NetworkStream stream = _networkStream;
            if (stream != null)
            {
                // Each read gets a fresh buffer, passed as the async state so ReadCompleted can
                // find the bytes written into it.
                byte[] buffer = new byte[_readBufferSize];
                stream.BeginRead(buffer, 0, _readBufferSize, ReadCompleted, buffer);
            }
        }

        protected void ReadCompleted(IAsyncResult iResult)
        {
            try
            {
                NetworkStream stream = _networkStream;
                if (stream != null)
                {                    
                    int bytesRead = stream.EndRead(iResult);
                    // Zero bytes means the remote end closed the connection.
                    if (bytesRead == 0)
                    {
                        Stop();                      
                        return;
                    }

                    byte[] buffer = (byte[])iResult.AsyncState;
                    // Only the filled part is copied, e.g. 20 bytes read into a 1024-byte buffer
                    // gives a 20-byte array.
                    byte[] data = new byte[bytesRead];
                    Array.Copy(buffer, data, bytesRead);

                    OnDataReceived(data);
                    // The next read starts only after handlers return, so reads never overlap and
                    // data arrives in order.
                    BeginAsyncRead();
                }
            }
            catch (IOException)
            {
                Stop();
            }
            catch (ObjectDisposedException)
            {
                // The stream was closed by Stop while this read was completing.
            }
        }

        public override void Stop()
        {         
            // Stop does nothing when not running, so repeated or concurrent calls from a read
            // failure and a caller are harmless after the first.
            if (!IsRunning)
            {
                return;
            }

            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }

            if (_networkStream != null)
            {
                _networkStream.Close();
                _networkStream = null;
            }

            IsRunning = false;
        }

        protected override void OnDataReceived(byte[] data)
        {
            base.OnDataReceived(data);

            // A multi-byte UTF-8 character split across two reads shows as replacement characters
            // in this log line; the raw bytes passed to handlers are unaffected.
            string dataReceived = Encoding.UTF8.GetString(data);
            Logger.Debug("Client Read: " + dataReceived);            
           }

        #endregion
    }
}
