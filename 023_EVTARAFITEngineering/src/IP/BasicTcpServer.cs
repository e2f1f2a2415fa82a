using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using log4net;
using System.Text;
using System.Threading;

namespace EVTARA.FIT.Engineering.IP
{
    /// <summary>
    /// Wraps a TCP Server in an easy to use package.
    /// </summary>
    /// <remarks>
    /// Basic example to test the comm classes.
    /// </remarks>
    [Obsolete]
    public class BasicTcpServer : BasicTcpTransceiver
    {
        private TcpClient _tcpClient;
        private TcpListener _tcpListener;

        /// <summary>
        /// Initiate the server to begin listening.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="readBufferSize"></param>
        /// <param name="writeBufferSize"></param>
        public override void Start(string ipAddress, int port, int readBufferSize, int writeBufferSize)
        {
            if (IsRunning)
            {
                // Calling Start again first tears down the previous listener and client.
                Stop();
            }
            _ipAddress = ipAddress;
            if (String.IsNullOrWhiteSpace(_ipAddress))
                _ipAddress = "127.0.0.1";
            _port = port;
            _readBufferSize = readBufferSize;
            _writeBufferSize = writeBufferSize;
            
            // AcceptTcpClient blocks, so the listener runs on a pool thread; IsRunning is set
            // before any client has connected.
            IsRunning = true;
            ThreadPool.QueueUserWorkItem((o) =>
            {
                Connect();
            });
        }

        protected void Connect()
        {
            try
            {
                // IPAddress.Parse throws FormatException for text that is not an address.
                _tcpListener = new TcpListener(IPAddress.Parse(_ipAddress), _port);
                _tcpListener.Start();
            }
            catch (FormatException)
            {
                // The address could not be used, so the server is not running.
                IsRunning = false;
                return;
            }
            catch (SocketException)
            {
                // The listener could not be bound, so the server is not running.
                IsRunning = false;
                return;
            }

            try
            {
                _tcpClient = _tcpListener.AcceptTcpClient();
                // The buffer sizes are applied to the accepted client only, after it connects.
                _tcpClient.ReceiveBufferSize = _readBufferSize;
                _tcpClient.SendBufferSize = _writeBufferSize;

                _networkStream = _tcpClient.GetStream();
                // Start reading data from the client.
                BeginAsyncRead();
            }
            catch (SocketException)
            {
                // This will happen when the listener is stopped.
            }
        }

        /// <summary>
        /// Prepare the async callback
        /// </summary>
        private void BeginAsyncRead()
        {
            NetworkStream stream = _networkStream;
            if (stream != null)
            {
                // Each read gets a new buffer, passed along as AsyncState, so the data handed to
                // OnDataReceived never shares storage with the next read.
                byte[] buffer = new byte[_readBufferSize];
                stream.BeginRead(buffer, 0, _readBufferSize, ReadCompleted, buffer);
            }
        }

        /// <summary>
        /// Called by the underlying BeginRead when something has been received in _networkStream.
        /// </summary>
        /// <param name="iResult"></param>
        protected void ReadCompleted(IAsyncResult iResult)
        {
            try
            {
                NetworkStream stream = _networkStream;
                if (stream != null)
                {
                    // This is where we would read the # of bytes that were received.
                    int bytesRead = stream.EndRead(iResult);
                    // A zero-byte read means the peer closed the connection; no further read is
                    // issued.
                    if (bytesRead == 0)
                    {
                        // Our client probably just went away, can't write to it, but can close it.
                        Stop();
                        return;
                    }

                    byte[] buffer = (byte[])iResult.AsyncState;
                    // Ready for next async read, but do anything with the data we just read first.
                    byte[] bytesToSend = new byte[bytesRead];
                    // Only the bytes actually read are copied, because the buffer may be only
                    // partly filled.
                    Array.Copy(buffer, bytesToSend, bytesRead);
                    OnDataReceived(bytesToSend);
                    BeginAsyncRead();
                }
            }
            catch (IOException)
            {
                // Our client probably just went away, can't write to it.
                Stop();
            }
            catch (ObjectDisposedException)
            {
                // The stream was closed by Stop while this read was completing.
            }
        }

        /// <summary>
        /// Stop the server from listening.  This will close the client currently connected.
        /// </summary>
        public override void Stop()
        {
            // IsRunning is set back to false here, so a later Start does not call Stop again.
            if (!IsRunning)
            {
                return;
            }
            IsRunning = false;

            if (_tcpListener != null)
            {
                // Stopping the listener makes a blocked AcceptTcpClient throw the SocketException
                // that Connect ignores.
                _tcpListener.Stop();
                _tcpListener = null;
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
        }

        protected override void OnDataReceived(byte[] data)
        {
            base.OnDataReceived(data);
            // Each read chunk is decoded by itself, so a multibyte UTF-8 character split across
            // reads decodes wrongly.
            string response = Encoding.UTF8.GetString(data);
            Logger.Debug("Server Read: " + response);
        }
    }
}
